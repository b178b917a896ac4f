/*
 * Pairs a style project item with a name and an ID.
 */
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
  public class MyStylePrjItem
  {
    public string Name { get; set; } = "";
    public string ID { get; set; } = "";
    public StyleProjectItem StyleProjectItem { get; set; }
  }
}
