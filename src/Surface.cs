using System.Collections.ObjectModel;

namespace LightningNexGen
{
  public class Surface
  {
    // A profile surface: a row of [Surface], its points ([SurfDef]) and its features ([SurfaceFeature])
    public Surface(bool isLoading)
    {
      // Set IsLoading before GraphType and SymbolKey. While it is true their setters only store
      // the value. Otherwise each set updates the [Surface] row with this SID.
      IsLoading = isLoading;
    }

    private LNXGraphType graphType;
    private string symbolKey = "";

    public bool IsLoading { get; set; }
    /// <summary>
    /// -1 until the surface has a row, and updates before SID is set target SID -1.
    /// </summary>
    public int SID { get; set; } = -1;
    public int AID { get; set; } = -1;
    public string SurfaceName { get; set; } = "";
    public int Type { get; set; }
    /// <summary>
    /// Only GraphType and SymbolKey write to the database. The other properties stay in memory.
    /// </summary>
    public LNXGraphType GraphType { get => graphType; set { graphType = value; if (!IsLoading) GlobalFunctions.UpdateNumberFieldUsingInt("Surface", "GraphType", "SID", SID, (int)value); } }
    public int Priority { get; set; }
    public double BarWidth { get; set; }
    public double BarInterval { get; set; }
    public bool EqualInterval { get; set; }
    public bool Label { get; set; }
    public int TSYMID { get; set; } = -1;
    public int LabelAngle { get; set; }
    public string FT_Table { get; set; } = "";
    public string FT_Field { get; set; } = "";
    public bool DrawInProfile { get; set; }
    public string SymbolKey { get => symbolKey; set { symbolKey = value; if (!IsLoading) GlobalFunctions.UpdateStringFieldUsingInt("Surface", "SymbolKey", "SID", SID, value); } }
    public bool ConnectBetweenSheets { get; set; }
    public ObservableCollection<SurfDef> SurfaceDef { get; set; }
    public ObservableCollection<SurfaceFeature> SurfaceFeatures { get; set; }
  }
}
