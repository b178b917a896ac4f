/*
 * Declares a private delegate type on the alignment sheet window, a typeScale pairing an integer
 * scale with a string form, and an empty DeleteMaterials class.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
  public partial class wndAlignmentSheetGeneration : ThemedWindow
  {
    private delegate void AnimationInOutDelegate(double MinVal, double MaxVal);
  }

  public class typeScale
  {
    public int Scale { get; set; }
    public string sScale { get; set; }
  }
  public class DeleteMaterials
  {

  }
}
