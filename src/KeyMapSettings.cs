/*
 * Plain holder for the key map options, with no behaviour of its own. String options start empty
 * and the others start at false or 0.
 */
namespace LightningNexGen
{
  public class KeyMapSettings
  {
    // Key map options of the alignment sheets (Defaults category KeyMapOptions)
    public bool DrawKeyMap { get; set; }
    public string KeyMapFrame { get; set; } = "";
    public string KeyMap { get; set; } = "";
    public int InactiveColor { get; set; }
    public int ActiveColor { get; set; }
    public bool DrawInactive { get; set; }
    /// <summary>
    /// ZoomToPercentage, ZoomToConstantScale and ZoomToCenterlineExtent are separate flags; nothing
    /// here prevents more than one from being set.
    /// </summary>
    public bool ZoomToPercentage { get; set; }
    public int PercentScale { get; set; }
    public bool ZoomToConstantScale { get; set; }
    public int ConstantScale { get; set; }
    public bool ZoomToCenterlineExtent { get; set; }
    public bool RotateMapToCurentAngle { get; set; }
  }
}
