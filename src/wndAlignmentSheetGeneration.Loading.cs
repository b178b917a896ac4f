/*
 * Loads one alignment's data from the project database into window state and controls, and builds
 * the PDF file name for each generated sheet. Surfaces are reloaded into Globals.SurfaceList and
 * rebound to the surface controls. Crossing layers and summary tables are read with one query for
 * the parent table and one more query per parent row for its attribute rows.
 * SetMinimumVerticalScale reads the selected band's bounds on the ArcGIS QueuedTask thread before
 * it computes the scale. GetFileName expands the tokens in a name format against the sheet,
 * alignment and project rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using DevExpress.Xpf.Core;

namespace LightningNexGen;

public partial class wndAlignmentSheetGeneration : ThemedWindow
{
    /// <summary>
    /// The project's data is versioned (passed on to GlobalFunctions.ExecuteCommand).
    /// </summary>
    public bool bVersioned { get; set; }

    /// <summary>
    /// Reloads the surfaces (elevation data) of this alignment from the project database and shows them in the surface controls.
    /// </summary>
    public void ReLoadMyElevationData()
    {
        // LoadSurfaces gets the current list as well as AID, and its result replaces
        // Globals.SurfaceList, so the controls are bound only after this assignment.
        Globals.SurfaceList = GlobalFunctions.LoadSurfaces(AID, Globals.SurfaceList);

        // All six controls share the same list instance, so each must be rebound whenever
        // Globals.SurfaceList is reassigned.
        GridViewSurfaces.ItemsSource = Globals.SurfaceList;
        lstbxSurfaceFeaturesSurfaces.ItemsSource = Globals.SurfaceList;
        cboNaturalGroundSurface.ItemsSource = Globals.SurfaceList;
        cboTopOfPipeSurface.ItemsSource = Globals.SurfaceList;
        cboTopSurface.ItemsSource = Globals.SurfaceList;
        cboBottomSurface.ItemsSource = Globals.SurfaceList;
        GridViewSurfaces.RefreshData();

        // With at least one surface the window fades to transparent and reruns the chart handler.
        // That handler is called with a null sender and null arguments, so it must not rely on
        // them.
        if (Globals.SurfaceList.Count > 0)
        {
            FadeToTransparent();
            chart_BoundDataChanged(null, null);
        }
        else
        {
            FadeFromTransparent();
        }
    }

    /// <summary>
    /// Sets the profile's vertical scale to the smallest one at which the given surfaces fit in the profile band.
    /// </summary>
    public async void SetMinimumVerticalScale(List<Surface> lstSurfaces)
    {
        // With no profile band selected or no layout, the method returns and the vertical scale
        // keeps its current value.
        if (cboProfileBand.SelectedIndex == -1 || ThisLayout == null)
        {
            return;
        }
        var pBandElement = ThisLayout.FindElement(((Band)cboProfileBand.SelectedItem).BandName);
        if (pBandElement == null)
        {
            return;
        }
        Envelope EnvBand = null;
        // Layout element calls must run on the QueuedTask thread. Because the method is async
        // void, callers cannot await it, and the scale is set some time after the call returns.
        await QueuedTask.Run(() => EnvBand = pBandElement.GetBounds());

        double dblMinScale = GlobalFunctions.GetMinimumVerticalScale((double)numProfSpacingMajorHorizontalLines.Value, (double)numProfBottomValue.Value,
            EnvBand, chkProfConstantRange.IsChecked.Value, chkProfFlipData.IsChecked.Value, (double)numProfOffset.Value, lstSurfaces);

        // An infinite result is not written, so the control keeps its previous scale.
        if (!double.IsInfinity(dblMinScale))
        {
            numProfVerticalScale.Value = Convert.ToDecimal(dblMinScale);
        }
    }

    /// <summary>
    /// File name (.pdf) of a tile's sheet, as wndSheetNames.cmdApplyFileNames_Click builds it.  The format holds tokens &lt;s.Field&gt;
    /// (the tile's [Sheet] row), &lt;a.Field&gt; ([Alignment], drAlignment) and &lt;p.Field&gt; ([Project]); with no format the name
    /// is Project_Alignment.  The page number follows, as -001.
    /// </summary>
    public string GetFileName(TileGeneration shtGen, Tile tile, string format, ADODB.Fields sheet, DataRow drProject)
    {
        string sFileName = format;
        // An empty or null format falls back to Project_Alignment, which contains no tokens.
        if (string.IsNullOrEmpty(sFileName))
        {
            sFileName = sProject + "_" + sAlignmentName;
        }

        // Each pass replaces one <...> token with its value. For example, "<p.Name>_<a.Line>" with
        // Name "Alpha" and Line "L1" becomes "Alpha_L1".
        int iStart = sFileName.IndexOf('<');
        while (iStart > -1)
        {
            int iEnd = sFileName.IndexOf('>', iStart);
            // A '<' with no closing '>' ends the expansion, and the rest of the name is kept
            // literally.
            if (iEnd == -1)
            {
                break;
            }
            string sToken = sFileName.Substring(iStart + 1, iEnd - iStart - 1);
            string sValue = "";
            // The field name is whatever follows the two-character prefix. A token of two
            // characters or fewer gives an empty field, which matches nothing.
            string sField = sToken.Length > 2 ? sToken.Substring(2) : "";

            if (sToken.StartsWith("s.", StringComparison.OrdinalIgnoreCase))
            {
                // Every sheet field is checked, so if two fields have the same name ignoring case,
                // the last one with a value wins.
                foreach (ADODB.Field field in sheet)
                {
                    if (string.Equals(field.Name, sField, StringComparison.OrdinalIgnoreCase) && field.Value is not DBNull)
                    {
                        sValue = field.Value.ToString();
                    }
                }
                if (sToken.ToLower().Contains("_sta") && sValue.Length > 0)
                {
                    sValue = Convert.ToDouble(sValue).ToString(LNXProj.StationFormat).Replace("·", ".");
                }
            }
            else if (sToken.StartsWith("a.", StringComparison.OrdinalIgnoreCase))
            {
                if (drAlignment != null && drAlignment.Table.Columns.Contains(sField) && drAlignment[sField] is not DBNull)
                {
                    sValue = drAlignment[sField].ToString();
                }
            }
            else if (sToken.StartsWith("p.", StringComparison.OrdinalIgnoreCase))
            {
                if (drProject != null && drProject.Table.Columns.Contains(sField) && drProject[sField] is not DBNull)
                {
                    sValue = drProject[sField].ToString();
                }
            }

            // An unknown prefix, a missing column or a DBNull value all replace the token with an
            // empty string.
            sFileName = sFileName.Substring(0, iStart) + sValue + sFileName.Substring(iEnd + 1);
            // The search resumes after the inserted value, so a '<' inside a field value is never
            // expanded as a token.
            iStart = sFileName.IndexOf('<', iStart + sValue.Length);
        }

        // Characters that are invalid in file names, including any that came from field values,
        // become '_'. Spaces are then replaced with '_' as well.
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            sFileName = sFileName.Replace(c, '_');
        }
        sFileName = sFileName.Replace(" ", "_");

        // The page number has at least three digits, or more when there are more tiles. With 1500
        // tiles and page 7, the suffix is "-0007". With 40 tiles it is "-007", giving for example
        // "Alpha_L1-007.pdf".
        int iDigits = Math.Max(3, shtGen.MyGroup.pTiles.Count.ToString().Length);
        return sFileName + "-" + tile.iPage.ToString().PadLeft(iDigits, '0') + ".pdf";
    }

    /// <summary>
    /// Shows the tiles of the current sheet group in the tiles grid.
    /// </summary>
    public void RefreshGridViewTiles()
    {
        // Clearing the source first makes the grid rebind even when MyGroup.pTiles is the same
        // list as before. With no group, the grid stays empty.
        GridViewTiles.ItemsSource = null;
        if (ShtGen?.MyGroup != null)
        {
            GridViewTiles.ItemsSource = ShtGen.MyGroup.pTiles;
        }
        GridViewTiles.RefreshData();
    }

    /// <summary>
    /// Reads the crossing / event layers of this project ([Layer] and [LayerAttributes]) into CrossingLayers.
    /// </summary>
    public void LoadLayersEventsFromDatabase()
    {
        // Existing entries are kept and the layers read here are appended to them.
        CrossingLayers ??= [];
        DataTable dtLayers = GlobalFunctions.QueryDataTable($"SELECT * FROM [Layer] WHERE [ProjID] = {ProjID}", "");
        foreach (DataRow dr in dtLayers.Rows)
        {
            CrossingLayer cl = new CrossingLayer
            {
                lstDescriptionFields = [],
                lstPrefixes = [],
                lstSuffixes = [],
                lstNewLines = []
            };
            if (dr["LID"] is not DBNull) cl.LID = Convert.ToInt32(dr["LID"]);
            if (dr["LayerName"] is not DBNull) cl.LayerName = dr["LayerName"].ToString();
            // The stored integer is cast directly to the enum, and the cast is not checked against
            // the defined values.
            if (dr["CrossingType"] is not DBNull) cl.thisLayerType = (CrossingLayerType)Convert.ToInt32(dr["CrossingType"]);
            if (dr["Offset"] is not DBNull) cl.Offset = Convert.ToInt32(dr["Offset"]);
            if (dr["StationLabels"] is not DBNull) cl.StationLabels = Convert.ToBoolean(dr["StationLabels"]);
            if (dr["RotateVertically"] is not DBNull) cl.RotateLabelsHorizontally = Convert.ToBoolean(dr["RotateVertically"]);
            if (dr["DogLegs"] is not DBNull) cl.DogLegs = Convert.ToBoolean(dr["DogLegs"]);
            if (dr["DogLegType"] is not DBNull) cl.thisDogLegType = (DogLegType)Convert.ToInt32(dr["DogLegType"]);
            if (dr["BreakLines"] is not DBNull) cl.BreakLines = Convert.ToBoolean(dr["BreakLines"]);
            if (dr["BandName"] is not DBNull) cl.BandName = dr["BandName"].ToString();
            // A layer with no TSYMID, or one that matches no loaded text style, falls back to the
            // style named "Default".
            if (dr["TSYMID"] is not DBNull) cl.TextStyle = Globals.AllTextStyles.FirstOrDefault(x => x.TSYMID == Convert.ToInt32(dr["TSYMID"]));
            cl.TextStyle ??= GlobalFunctions.GetTextStyleByName("Default");
            if (dr["SymPlacement"] is not DBNull) cl.SymbolLineLocation = Convert.ToInt32(dr["SymPlacement"]);
            if (dr["TextPlacement"] is not DBNull) cl.LabelLocation = Convert.ToInt32(dr["TextPlacement"]);
            if (dr["WordWrap"] is not DBNull) cl.WordWrap = Convert.ToBoolean(dr["WordWrap"]);
            if (dr["Visible"] is not DBNull) cl.Visible = Convert.ToBoolean(dr["Visible"]);
            if (dr["LeaderLines"] is not DBNull) cl.LeaderLines = Convert.ToBoolean(dr["LeaderLines"]);
            if (dr["RouteEventID"] is not DBNull) cl.RouteEventID = dr["RouteEventID"].ToString();
            if (dr["DrawNoText"] is not DBNull) cl.DrawNoText = Convert.ToBoolean(dr["DrawNoText"]);
            if (dr["ColorizeDescriptions"] is not DBNull) cl.ColorizeDescriptions = Convert.ToBoolean(dr["ColorizeDescriptions"]);
            if (dr["ColorizeBreaklines"] is not DBNull) cl.ColorizeBreaklines = Convert.ToBoolean(dr["ColorizeBreaklines"]);
            if (dr["ColorizeStations"] is not DBNull) cl.ColorizeStations = Convert.ToBoolean(dr["ColorizeStations"]);
            if (dr["SymbolKey"] is not DBNull) cl.SymbolKey = dr["SymbolKey"].ToString();
            if (dr["SymbolType"] is not DBNull) cl.thisSymbolType = (SymbolType)Convert.ToInt32(dr["SymbolType"]);
            if (dr["BeginMeasure"] is not DBNull) cl.BeginMeasure = dr["BeginMeasure"].ToString();
            if (dr["EndMeasure"] is not DBNull) cl.EndMeasure = dr["EndMeasure"].ToString();
            if (dr["SlopeStation1"] is not DBNull) cl.SlopeStation1 = dr["SlopeStation1"].ToString();
            if (dr["SlopeStation2"] is not DBNull) cl.SlopeStation2 = dr["SlopeStation2"].ToString();
            if (dr["EQStation1"] is not DBNull) cl.EQStation1 = dr["EQStation1"].ToString();
            if (dr["EQStation2"] is not DBNull) cl.EQStation2 = dr["EQStation2"].ToString();
            if (dr["UseStationTextStyle"] is not DBNull) cl.UseStationTextStyle = Convert.ToBoolean(dr["UseStationTextStyle"]);

            // Runs one query per layer row, keyed by the LID just read.
            DataTable dtAttributes = GlobalFunctions.QueryDataTable($"SELECT * FROM [LayerAttributes] WHERE [LID] = {cl.LID}", "");
            foreach (DataRow drAttr in dtAttributes.Rows)
            {
                // The four lists are parallel, with one entry per attribute row. Nulls become ""
                // or false, so the lists always stay the same length and index i refers to the
                // same attribute in each.
                cl.lstDescriptionFields.Add(drAttr["DescriptionField"] is DBNull ? "" : drAttr["DescriptionField"].ToString());
                cl.lstPrefixes.Add(drAttr["Prefix"] is DBNull ? "" : drAttr["Prefix"].ToString());
                cl.lstSuffixes.Add(drAttr["Suffix"] is DBNull ? "" : drAttr["Suffix"].ToString());
                cl.lstNewLines.Add(drAttr["NewLine"] is not DBNull && Convert.ToBoolean(drAttr["NewLine"]));
            }

            CrossingLayers.Add(cl);
        }
    }

    /// <summary>
    /// Reads the summary (custom) tables of this project ([CustomTables] and [CTAttributes]) into CustomTables.
    /// </summary>
    public void LoadSummaryTablesFromDatabase()
    {
        // Unlike CrossingLayers, this list is replaced on every call, so tables loaded earlier are
        // dropped.
        CustomTables = [];
        DataTable dtTables = GlobalFunctions.QueryDataTable($"SELECT * FROM [CustomTables] WHERE [ProjID] = {ProjID}", "");
        foreach (DataRow dr in dtTables.Rows)
        {
            // ProjID and RouteEventID come from the window rather than from the row, so every
            // table gets this project and this PIPELINEID.
            CustomTable ct = new CustomTable
            {
                ProjID = ProjID,
                RouteEventID = PIPELINEID,
                lstFieldMap = []
            };
            if (dr["CTID"] is not DBNull) ct.CTID = Convert.ToInt32(dr["CTID"]);
            if (dr["LayoutTable"] is not DBNull) ct.LayoutTableName = dr["LayoutTable"].ToString();
            if (dr["CustomTable"] is not DBNull) ct.MapTableName = dr["CustomTable"].ToString();
            if (dr["Visible"] is not DBNull) ct.Visible = Convert.ToBoolean(dr["Visible"]);
            if (dr["RouteIDField"] is not DBNull) ct.RouteIDField = dr["RouteIDField"].ToString();
            if (dr["AddKey"] is not DBNull) ct.AddKeyField = Convert.ToBoolean(dr["AddKey"]);
            if (dr["KeyField"] is not DBNull) ct.KeyFieldName = dr["KeyField"].ToString();
            if (dr["KeyAlphabetic"] is not DBNull) ct.KeyFieldAlphabetic = Convert.ToBoolean(dr["KeyAlphabetic"]);
            if (dr["FromStationField"] is not DBNull) ct.BeginMeasureField = dr["FromStationField"].ToString();
            if (dr["ToStationField"] is not DBNull) ct.EndMeasureField = dr["ToStationField"].ToString();
            if (dr["SortBy"] is not DBNull) ct.SortByField = Convert.ToBoolean(dr["SortBy"]);
            if (dr["SortByField"] is not DBNull) ct.SortFieldName = dr["SortByField"].ToString();
            if (dr["UniqueBy"] is not DBNull) ct.UniqueRowsOnly = Convert.ToBoolean(dr["UniqueBy"]);

            // Runs one query per table row, keyed by the CTID just read.
            DataTable dtFields = GlobalFunctions.QueryDataTable($"SELECT * FROM [CTAttributes] WHERE [CTID] = {ct.CTID}", "");
            foreach (DataRow drField in dtFields.Rows)
            {
                string strDBField = drField["DatabaseField"] is DBNull ? "" : drField["DatabaseField"].ToString();
                string strLayerField = drField["LayerField"] is DBNull ? "" : drField["LayerField"].ToString();
                bool bFormatStation = drField["StationFormat"] is not DBNull && Convert.ToBoolean(drField["StationFormat"]);
                // Each mapping is stored as "DatabaseField|LayerField|True" or "...|False", for
                // example "STA|Station|True". Code that reads lstFieldMap has to split on '|' in
                // that same order.
                ct.lstFieldMap.Add($"{strDBField}|{strLayerField}|{bFormatStation}");
            }

            CustomTables.Add(ct);
        }
    }
}
