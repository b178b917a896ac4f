/*
 * Holds a table name and its record count; Name starts empty.
 */
namespace LightningNexGen
{
  public class FTTableItem
  {
    public string Name { get; set; } = "";
    public int RecordCount { get; set; }
  }
}
