namespace LightningNexGen
{
  public class Props
  {
    // One property of a feature table row, as a line of the properties list
    public string Prop { get; set; } = "";
    /// <summary>
    /// Both strings default to empty, so a new row never holds null text.
    /// </summary>
    public string Value { get; set; } = "";
  }
}
