/*
 * Pairs a layout project item with the name, Url and ID strings set beside it.
 */
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
  public class MyLayoutPrjItem
  {
    public string Name { get; set; } = "";
    public string Url { get; set; } = "";
    public string ID { get; set; } = "";
    public LayoutProjectItem LayoutProjectItem { get; set; }
  }
}
