/*
 * Pairs a map project item with a name and an ID.
 */
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
  public class MyMapPrjItem
  {
    public string Name { get; set; } = "";
    public string ID { get; set; } = "";
    public MapProjectItem MapProjectItem { get; set; }
  }
}
