/*
 * Pairs a map frame with a name that is set separately.
 */
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
  public class MyMapFrame
  {
    public string Name { get; set; } = "";
    public MapFrame MapFrame { get; set; }
  }
}
