using static LightningNexGen.Globals;

namespace LightningNexGen
{
  /// <summary>
  /// A little helper class
  /// </summary>
  public class dLyr
  {
    /// <summary>
    /// LayerName starts empty rather than null.
    /// </summary>
    public string LayerName { get; set; } = "";
    public CrossingLayerType LayerType { get; set; }
  }
}
