/*
 * Holds the display settings for one crossing layer drawn in a band: label and symbol placement,
 * station ranges, text style, colour options and which fields make up its description text. By
 * default station labels, break lines, dog legs, merging of matching descriptions and visibility
 * are on.
 */
using ArcGIS.Desktop.Layouts;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using static LightningNexGen.Globals;

namespace LightningNexGen
{
  public class CrossingLayer
  {
    public string LayerName { get; set; } = "";
    public int Offset { get; set; } = 1;
    public int LabelLocation { get; set; } = 90;
    public int SymbolLineLocation { get; set; }
    public bool StationLabels { get; set; } = true;
    public bool DrawNoText { get; set; } = true;
    public bool RotateLabelsHorizontally { get; set; }
    public bool BreakLines { get; set; } = true;
    public bool MergeMatchingDescriptions { get; set; } = true;
    public bool LeaderLines { get; set; }
    public string BandName { get; set; } = "";
    public string RouteEventID { get; set; } = "";
    public string SymbolKey { get; set; } = "";
    public Band band { get; set; }
    public bool DogLegs { get; set; } = true;
    public bool Visible { get; set; } = true;
    public string BeginMeasure { get; set; } = "";
    public string EndMeasure { get; set; } = "";
    public string SlopeStation1 { get; set; } = "";
    public string SlopeStation2 { get; set; } = "";
    public string EQStation1 { get; set; } = "";
    public string EQStation2 { get; set; } = "";
    /// <summary>
    /// LID stays -1 until an identifier is assigned.
    /// </summary>
    public int LID { get; set; } = -1;
    public TextStyle TextStyle { get; set; }
    public bool WordWrap { get; set; }
    /// <summary>
    /// New layers count as polylines unless set otherwise.
    /// </summary>
    public CrossingLayerType thisLayerType { get; set; } = CrossingLayerType.Polyline;
    /// <summary>
    /// These four lists carry the same prefix, field name, suffix and new-line values that each
    /// DescriptionField item holds; none is created here, so each is null until assigned.
    /// </summary>
    public List<string> lstDescriptionFields { get; set; }
    public List<string> lstPrefixes { get; set; }
    public List<string> lstSuffixes { get; set; }
    public List<bool> lstNewLines { get; set; }
    public bool UseStationTextStyle {  get; set; }
    public ObservableCollection<DescriptionField> DescriptionFields {  get; set; } 
    public DogLegType thisDogLegType { get; set; }
    public SymbolType thisSymbolType { get; set; }
    public bool ColorizeBreaklines { get; set; } 
    public bool ColorizeStations { get; set; } 
    public bool ColorizeDescriptions { get; set; }

  }
}
