/*
 * Prepares the per-sheet data and graphics for a route drawing layout. PrepareData configures the
 * profile, ownership and material band generators for one tile and collects revision rows from the
 * revision list controls. DrawKeyMap redraws tile outlines on a graphics layer and sets a map
 * frame's camera around the active tile or the whole route. AppendPointsToLabelTable turns station
 * points into page X positions inside a band rectangle and writes label rows, plus optional
 * station table rows for PI points. PrepareData and AppendPointsToLabelTable report errors through
 * message boxes or Globals.ProgressBox instead of rethrowing, so callers get partly filled results
 * rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;
using Image = System.Drawing.Image;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;


namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        /// <summary>
        /// Fills the ref generators and the revision table for one tile. genProfileBand and
        /// genMaterialsBand are replaced with new objects, but genOwnershipBand is only updated, so
        /// the caller must pass an existing instance. Any error outside the ownership block ends
        /// the method early with a message box, which leaves later steps undone.
        /// </summary>
        private void PrepareData(Layout Layout_, int lScale, Tile pTile, ref ProfileBandGeneration genProfileBand, ref CrossSectionBandGeneration genCrossSections, bool bDrawScrossSectionBand, Element pCrossSectionBand, ref OwnershipBandGeneration genOwnershipBand, ref MaterialBandGeneration genMaterialsBand, int iTotalPages, LinearUnit Unit, ObservableCollection<TextStyle> lstTextStyles, CancelableProgressorSource cps, bool bDrawStationBand, bool bDrawProfileBand, bool bDrawOwnershipBand, string sOutputFolder, string sPageNumberText, int iProfileStationRotation, List<Surface> lstSurfaces, Globals.GroupType GTYPE, Globals.AlignmentType ATYPE, Polyline pRouteHorizontal, Polyline pRouteSlope, bool bDrawOwnership, List<string> lstOwnershipAndTextStyle, double dProfVertScale, int AID, int ProjID, Element pProfileBand, Element pOwnershipBand, Polyline pRouteEquation, TextStyle tsStationsTextStyle, TextStyle PITextStyle, int iDefaultMaterial, StyleProjectItem SymbolStyles, string sDefaultMaterialDescription, TextStyle tsDimensionsTextStyle, TextStyle tsPointLabelsTextStyle, int iStationDecimalPlaces, int iPointMaterialOffset, int iLinearMaterialOffset, int iLinearMaterialTextOffset, int iPointMaterialTextOffset, int iHorizontalAlignmentStations, TextStyle tsLineLabelsTextStyle, System.Data.DataTable dtBillOfMaterials, bool bReplaceFTwithSingleQuote, bool bMaterialStationsShow, bool bMaterialLeader, bool bDrawDimensionLines, bool bBubbleAroundMatNum, Element pMaterialBandElement, StyleProjectItem Styles, bool bDrawBOM, bool bMaterialBandMatchLines, bool bDrawMaterialBreakLines, bool bDrawDimensionText, bool bDoNotDrawMarkerSymbols, int iStationLabelPlacementY, bool bDoNotOverlapNumbers, List<ListBoxItem> lstRevisions, ref System.Data.DataTable dtRevisions, ref string sLastRevisionNo, bool bStationsOnTop, bool bStationsOnBottom, bool bElevationsLeft, bool bElevationsRight, string stationFormat, bool rightToLeft)
        {
            try
            {
                TextStyle txtDefault;

                //if the profile band is being drawn and there is at least one surface...
                if (bDrawProfileBand)
                {
                    // The Default style is looked up whenever the profile band is drawn, even if
                    // no surface follows. It becomes the elevation text style.
                    txtDefault = GlobalFunctions.GetTextStyleByName("Default");

                    // If the surface list is null or empty, genProfileBand is not assigned and
                    // keeps whatever the caller passed in.
                    if (lstSurfaces != null && lstSurfaces.Count > 0)
                        genProfileBand = new ProfileBandGeneration
                        {
                            Units = sUnits,
                            ElevationRotation = 0,
                            StationRotation = iProfileStationRotation,
                            MatchlineWidth = 0,
                            ElevationTS = txtDefault,
                            pStationsTextStyle = tsStationsTextStyle,
                            bLabelsOnLeft = bElevationsLeft,
                            bLabelsOnRight = bElevationsRight,
                            bStationsOnTop = bStationsOnTop,
                            bStationsOnBottom = bStationsOnBottom,
                            BandRectangle = pProfileBand
                        };
                }

                GC.Collect();

                //Create profile stamp text for drawing profiles dynamically on the sheet, if needed.
                if (Unit.Name == "Foot")
                {
                    // lScale is an int, so lScale / 12 uses integer division: a scale of 1200
                    // gives 100 ft and 1250 gives 104 ft.
                    string strHVert = "Vertical: " + "1" + '"' + " = " + dProfVertScale + " ft";
                    string strH2D = "2D: " + "1" + '"' + " = " + (lScale / 12) + " ft";
                    // Begin and end equation stations are formatted with the caller's station
                    // format string, the same way in both unit branches.
                    string strBegStaPlus = pTile.dBeginEquationStation.ToString(stationFormat);
                    string strEndStaPlus = pTile.dEndEquationStation.ToString(stationFormat);
                }
                else if (Unit.Name == "Meter")
                {
                    string strHVert = "Vertical: " + "1 cm = " + dProfVertScale + " m";
                    // Integer division again: a scale of 2500 gives 25 m and 2550 also gives 25 m.
                    // Units named anything other than Foot or Meter skip both branches.
                    string strH2D = "2D: " + "1 cm = " + (lScale / 100) + " m";
                    string strBegStaPlus = pTile.dBeginEquationStation.ToString(stationFormat);
                    string strEndStaPlus = pTile.dEndEquationStation.ToString(stationFormat);
                }

                try
                {
                    // This block has its own catch, so an ownership failure, such as a null
                    // genOwnershipBand, shows a message and PrepareData still goes on to the
                    // materials and revisions.
                    if (bDrawOwnership)
                    {
                        genOwnershipBand.Units = sUnits;
                        genOwnershipBand.pRouteLine = pRouteHorizontal;
                        genOwnershipBand.tsStationsTextStyle = tsStationsTextStyle;
                        // The field list is replaced with a new empty list on every call, so
                        // entries from an earlier tile do not build up.
                        genOwnershipBand.lstFieldsTextStyles = new List<string>();
                        genOwnershipBand.BandRectangle = pOwnershipBand;

                        // Properties are selected by project and property locations by alignment;
                        // the ids are concatenated into the SQL text, and an empty connection
                        // string argument is passed.
                        DataTable dtProps = GlobalFunctions.QueryDataTable("SELECT * FROM [Property] WHERE [ProjID] = " + ProjID, "");
                        genOwnershipBand.dtProperties = dtProps;

                        DataTable dtPropLoc = GlobalFunctions.QueryDataTable("SELECT * FROM [PropLocation] Where [AID] = " + AID, "");
                        genOwnershipBand.dtProplocation = dtPropLoc;

                        foreach (string sOTS in lstOwnershipAndTextStyle)
                        {
                            // Each entry is expected as "field;style". An entry with no semicolon
                            // makes sArray[1] throw, which the ownership catch reports.
                            string[] sArray = sOTS.Split(";");
                            string sField = sArray[0];
                            string sTS = sArray[1];
                            // The pair is stored again with a double dagger as the separator in
                            // place of the semicolon.
                            genOwnershipBand.lstFieldsTextStyles.Add(sField + "‡" + sTS);
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error prepping Ownership data:  " + ex.Message);
                }

                List<BOMPageData> lstPipeLineMaterials = new List<BOMPageData>();
                List<BOMPageData> lstNonPipeLineMaterials = new List<BOMPageData>();
                List<BOMPageData> lstPointMaterials = new List<BOMPageData>();
                // The three lists start empty and are filled by GetMaterialsWithDefaults from the
                // tile, the default material and the three route polylines. They are then handed
                // unchanged to the material band generator.
                GetMaterialsWithDefaults(pTile, iDefaultMaterial, pRouteEquation, pRouteSlope, pRouteHorizontal,
                    ref lstPipeLineMaterials,
                    ref lstNonPipeLineMaterials,
                    ref lstPointMaterials);

                // All material drawing options are copied into a new generator. The horizontal
                // route is its reference line, and the class field sUnits supplies the units, as
                // it does for the other bands.
                genMaterialsBand = new MaterialBandGeneration()
                {
                    iDefaultMaterial = iDefaultMaterial,
                    BandRectangle = pMaterialBandElement,
                    bDrawBubbleAroundMatNum = bBubbleAroundMatNum,
                    bDrawDimensionLines = bDrawDimensionLines,
                    bDrawDimensionText = bDrawDimensionText,
                    bDrawMaterialLeader = bMaterialLeader,
                    bDrawStations = bMaterialStationsShow,
                    bReplaceFTwithSingleQuote = bReplaceFTwithSingleQuote,
                    dtBillOfMaterials = dtBillOfMaterials,
                    iHorizontalAlignmentStations = iHorizontalAlignmentStations,
                    iLinearMaterialTextOffset = iLinearMaterialTextOffset,
                    iLineMaterialOffset = iLinearMaterialOffset,
                    iPointMaterialOffset = iPointMaterialOffset,
                    iPointMaterialTextOffset = iPointMaterialTextOffset,
                    iStationDecimalPlaces = iStationDecimalPlaces,
                    lstPipeLineMaterials = lstPipeLineMaterials,
                    lstNonPipeLineMaterials = lstNonPipeLineMaterials,
                    lstPointMaterials = lstPointMaterials,
                    tsLineLabelsTextStyle = tsLineLabelsTextStyle,
                    tsDimensionsTextStyle = tsDimensionsTextStyle,
                    tsPointLabelsTextStyle = tsPointLabelsTextStyle,
                    pRouteLine = pRouteHorizontal,
                    tsStationsTextStyle = tsStationsTextStyle,
                    sDefaultMaterial = sDefaultMaterialDescription,
                    Styles = SymbolStyles,
                    Units = sUnits,
                    bDrawBOM = bDrawBOM,
                    bDrawMatchLines = bMaterialBandMatchLines,
                    bDrawBeaklines = bDrawMaterialBreakLines,
                    bDoNotDrawMarkerSymbols = bDoNotDrawMarkerSymbols,
                    bDoNotOverlapMaterialLabels = bDoNotOverlapNumbers,
                    iStationLabelPlacementY = iStationLabelPlacementY,
                };

                //get the revisions information
                foreach (ListBoxItem revisionItem in lstRevisions)
                {
                    // One row is created for each revision list item and added even if some of its
                    // fields were never found, so those columns stay at their defaults.
                    DataRow drRevision = dtRevisions.NewRow();
                    
                    // The item's content must be a StackPanel whose child StackPanels hold the
                    // editors. Any other shape fails the cast, and the outer catch then ends the
                    // whole method.
                    foreach (UIElement ctrl in ((StackPanel)revisionItem.Content).Children)
                    {
                        if (ctrl is StackPanel)
                        {
                            foreach (UIElement RCtrl in ((StackPanel)ctrl).Children)
                            {
                                if (RCtrl is TextEdit)
                                {
                                    TextEdit txtBox = (TextEdit)RCtrl;

                                    // Editors are matched by Tag: no, revision, by and date go to
                                    // columns 0 to 3. An editor with a null Tag throws here.
                                    if (txtBox.Tag.ToString() == "no")
                                    {
                                        drRevision[0] = txtBox.Text;
                                        // sLastRevisionNo is overwritten by every item, so after
                                        // the loop it holds the number from the last item in list
                                        // order.
                                        sLastRevisionNo = txtBox.Text;
                                        continue;
                                    }
                                    else if (txtBox.Tag.ToString() == "revision")
                                    {
                                        drRevision[1] = txtBox.Text;
                                        continue;
                                    }
                                    else if (txtBox.Tag.ToString() == "by")
                                    {
                                        drRevision[2] = txtBox.Text;
                                        continue;
                                    }
                                    else if (txtBox.Tag.ToString() == "date")
                                    {
                                        // A date-tagged editor is cast to DateEdit, and only its
                                        // date part is stored, as a short date string in the
                                        // current culture.
                                        DateEdit dtBox = (DateEdit)RCtrl;
                                        drRevision[3] = dtBox.DateTime.ToShortDateString();
                                        continue;
                                    }
                                }
                                else if (RCtrl is DateEdit)
                                {
                                    // An untagged DateEdit is also treated as the revision date
                                    // and fills column 3.
                                    var dte = (DateEdit)RCtrl;
                                    drRevision[3] = dte.DateTime.ToShortDateString();
                                }
                            }
                        }
                    }
                    
                    // Rows are added to the caller's table, so calling this more than once with
                    // the same table appends duplicate revisions.
                    dtRevisions.Rows.Add(drRevision);
                }
            }
            catch (Exception ex)
            {
                // Outer failures, such as an unknown unit object or a bad revision layout, show a
                // message box and leave the remaining outputs as they were.
                MessageBox.Show("Error Preparing Data: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }



        /// <summary>
        /// async void, so callers cannot await it, and exceptions do not reach them. The tile layer
        /// is rebuilt, and then the camera is set on the MCT through QueuedTask.Run. Each stage has
        /// its own catch, so a failed layer step still lets the camera step run.
        /// </summary>
        public async void DrawKeyMap
            (MapFrame mf, Map map, Layout layout_, 
            string originalMapFrameName, string mapFrameName, MapFrame MapFrame_,
            bool zoomToConstantScale, bool zoomToFullExtent, bool zoomOutByPercentage, int ZoomPercent,
            int Scale, bool drawInactiveTiles, bool rotate, Polyline pRouteHorizontal, System.Windows.Media.Color clrInactive, System.Windows.Media.Color clrActive, ObservableCollection<Tile> lstTiles, 
            Tile ActiveTile)
        {
            try
            {
                // The frame is pointed at the given map before the map's layers are changed, so
                // the key map shows the rebuilt tile layer.
                mf.SetMap(map);
                string strLayerName = "TilesLayer";

                try
                {
                    // Every existing layer with this name is removed first, so repeated calls do
                    // not stack tile layers. Failures are ignored.
                    map.RemoveLayers(map.Layers.Where(l => l.Name == strLayerName).ToList());
                }
                catch (Exception ex) { }

                try
                {
                    var glcp = new GraphicsLayerCreationParams { Name = strLayerName };

                    // A fresh graphics layer is created in the map each call to hold the tile
                    // outlines.
                    var lyr = LayerFactory.Instance.CreateLayer<GraphicsLayer>(glcp, map);

                    lyr.ClearDisplayCache();

                    // The WPF alpha byte 0 to 255 is rescaled to 0 to 100 for CreateRGBColor. For
                    // example, alpha 255 gives 100, and alpha 128 gives about 50.2.
                    double Transparency1 = ((double)clrInactive.A / (double)255) * (double)100;

                    CIMSolidStroke SS0 = new();
                    SS0.CapStyle = LineCapStyle.Square;
                    SS0.Color = ColorFactory.Instance.CreateRGBColor(clrInactive.R, clrInactive.G, clrInactive.B, Transparency1);
                    SS0.JoinStyle = LineJoinStyle.Miter;
                    // Inactive outlines are 1.25 wide and the active outline 1.75, so the current
                    // page stands out.
                    SS0.Width = 1.25;

                    double Transparency2 = ((double)clrActive.A / (double)255) * (double)100;

                    CIMSolidStroke SS1 = new();
                    SS1.CapStyle = LineCapStyle.Square;
                    SS1.Color = ColorFactory.Instance.CreateRGBColor(clrActive.R, clrActive.G, clrActive.B, Transparency2);
                    SS1.JoinStyle = LineJoinStyle.Miter;
                    SS1.Width = 1.75;
                    
                    // Both symbols use a null fill with an all-zero color, so only the outline
                    // strokes are drawn and the map under the tiles stays visible.
                    CIMPolygonSymbol Opaque = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0), SimpleFillStyle.Null, (CIMStroke)SS1);
                    CIMPolygonSymbol Opaque2 = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0), SimpleFillStyle.Null, (CIMStroke)SS0);
                    List<GraphicElement> elements = new List<GraphicElement>();

                    if (drawInactiveTiles)
                    {
                        foreach (Tile t in lstTiles)
                        {
                            // Tiles are told apart by page number, so any tile sharing the active
                            // tile's iPage is treated as active and skipped here.
                            if (t.iPage != ActiveTile.iPage)
                            {
                                CIMPolygonGraphic pg = new();
                                pg.Polygon = t.pPolygon;
                                pg.Symbol = Opaque2.MakeSymbolReference();
                                elements.Add(lyr.AddElement(pg));
                            }
                        }
                    }

                    // The active tile is added last, after the inactive ones, even when inactive
                    // tiles are not drawn.
                    CIMPolygonGraphic pg2 = new();
                    pg2.Polygon = ActiveTile.pPolygon;
                    pg2.Symbol = Opaque.MakeSymbolReference();
                    elements.Add(lyr.AddElement(pg2));

                    lyr.ClearSelection();
                }
                catch (Exception ex) { }

                try
                {
                    map.ClearSelection();
                }
                catch(Exception ex) { }


                try
                {
                    // The full extent is the route polyline's extent, read before the queued task
                    // starts.
                    Envelope FullExtent = pRouteHorizontal.Extent;

                    await QueuedTask.Run(() =>
                    {
                        // Only one zoom mode applies, checked in this order: percentage, constant
                        // scale, then full extent. If none is set, the camera is left as it was
                        // but the frame is still locked.
                        if (zoomOutByPercentage)
                        {
                            Envelope envPoly = ActiveTile.pPolygon.Extent;

                            double Percentage = ZoomPercent / 100.0;

                            // With asRatio true, the tile extent is scaled by the factor. For
                            // example, ZoomPercent 150 gives 1.5 and an extent 50% larger, while
                            // 80 shrinks it to 80%.
                            Envelope envVisible = envPoly.Expand(Percentage,Percentage, true);

                            mf.SetCamera(envVisible);

                            // The camera is set from the envelope first and then read back, so
                            // heading changes start from the fitted view.
                            Camera camera__ = mf.Camera;

                            if (rotate)
                            {
                                // With rotate on, the key map heading follows the tile's rotation
                                // angle; otherwise it is reset to north up with heading 0.
                                camera__.Heading = ActiveTile.dRotationAngle;
                            }
                            else
                            {
                                camera__.Heading = 0;
                            }

                            mf.SetCamera(camera__);
                        }
                        else if (zoomToConstantScale)
                        {
                            Envelope envelope = ActiveTile.pPolygon.Extent;
                            // Fitting to the tile first centres the view on it; the scale is then
                            // replaced with the fixed Scale value.
                            mf.SetCamera(envelope);

                            Camera camera = mf.Camera;
                            camera.Scale = Scale;

                            if (rotate)
                            {
                                camera.Heading = ActiveTile.dRotationAngle;
                            }
                            else
                            {
                                camera.Heading = 0;
                            }

                            mf.SetCamera(camera);
                        }
                        else if (zoomToFullExtent)
                        {
                            // The frame is fitted to the whole horizontal route before its scale
                            // is enlarged.
                            mf.SetCamera(FullExtent);

                            Camera camera = mf.Camera;

                            //zoom out to make sure we can see the whole route
                            camera.Scale = camera.Scale * 1.5;

                            if (rotate)
                            {
                                camera.Heading = ActiveTile.dRotationAngle;
                            }
                            else
                            {
                                camera.Heading = 0;
                            }

                            mf.SetCamera(camera);
                        }

                        // The frame is locked after the camera is set.
                        mf.SetLocked(true);
                    });                                        

                    Globals.ProgressBox.WriteLine("Completed setting key map camera for page " + ActiveTile.iPage.ToString(), false);
                }
                catch (Exception ex)
                {
                    // Camera errors are written to the progress box and also shown in a message
                    // box. The layer work already done stays in place.
                    Globals.ProgressBox.WriteLine("Error setting key map camera...Now exiting.  " + ex.Message, false);
                    MessageBox.Show("Error setting camera:  " + ex.Message + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Appends one label row per qualifying point on the tile to LabelTable. PI rows can also
        /// go to LayoutStationTable. Rows are only added, never cleared, so the caller owns
        /// resetting both tables between tiles.
        /// </summary>
        public void AppendPointsToLabelTable(ref System.Data.DataTable LabelTable, System.Data.DataTable dtPoints, Tile tile, 
            TextStyle txtStyle, Element BandRectangle, string Units, bool bWordWrap, bool bAllUpperCase, int AID, 
            ref System.Data.DataTable LayoutStationTable, string formatStation,
            double factorPI, bool showStation, bool leaderLine = false, SymbolType symbolType = SymbolType.NoSymbol, 
            string symbolKey = "", bool rightToLeft = false, double symbolPlacement = 0)
        {
            // With no label table nothing is done. A null LayoutStationTable is allowed and only
            // skips the station table rows.
            if (LabelTable == null)
                return;

            try
            {
                // The band's bounds are the drawing area for converting stations to page X.
                Envelope outputEnvelope = BandRectangle.GetBounds();
                Coordinate2D BottomLeft = new Coordinate2D(outputEnvelope.XMin, outputEnvelope.YMin);
                Coordinate2D BottomRight = new Coordinate2D(outputEnvelope.XMax, outputEnvelope.YMin);
                Coordinate2D TopRight = new Coordinate2D(outputEnvelope.XMax, outputEnvelope.YMax);
                Coordinate2D TopLeft = new Coordinate2D(outputEnvelope.XMin, outputEnvelope.YMax);
                // The usable height leaves 7.5% of the band height at top and bottom. For example,
                // a height of 2 page units gives 0.15 per side.
                double PerEachSide = ((TopRight.Y - BottomLeft.Y) *  .01) * 7.5;
                // Both sides are pulled in by the tile's match line width, so labels stay between
                // the match lines.
                BottomLeft.X = BottomLeft.X + tile.dEngineerMatchLineWidth;
                BottomLeft.Y = BottomLeft.Y + PerEachSide;
                TopLeft.X = TopLeft.X + tile.dEngineerMatchLineWidth;
                TopLeft.Y = TopLeft.Y - PerEachSide;
                BottomRight.X = BottomRight.X - tile.dEngineerMatchLineWidth;
                BottomRight.Y = BottomRight.Y + PerEachSide;
                TopRight.X = TopRight.X - tile.dEngineerMatchLineWidth;
                TopRight.Y = TopRight.Y - PerEachSide;
                double OriginalHeight = outputEnvelope.Height;
                // The usable width between the inset corners is what the tile's station range is
                // spread across.
                double WidthOF1ft = BottomRight.X - BottomLeft.X;
                // Stations are rounded before subtracting, so 1000.4 to 1999.6 gives 1000. If both
                // round to the same value this is 0, and the double division below gives infinity
                // or NaN instead of throwing.
                int StationDifference = (int)(Math.Round(tile.dEndStation) - Math.Round(tile.dBeginStation));
                double FirstPointof1ft = BottomLeft.X;

                // For right-to-left layouts the origin moves to the right edge, and X positions
                // are later subtracted from it.
                if (rightToLeft)
                    FirstPointof1ft = BottomRight.X;


                // An empty point table leaves both tables unchanged.
                if (dtPoints.Rows.Count == 0)
                    return;


                // Sort order follows the drawing direction, so rows are added in the order they
                // appear from the origin edge.
                string ascending = "ASC";

                if (rightToLeft)
                    ascending = "DESC";


                DataRow firstRow = dtPoints.Rows[0];


                // Points within 0.1 of the tile's station range are taken, so points sitting on a
                // tile boundary appear on both neighbouring tiles. The invariant culture keeps a
                // dot as the decimal separator in the filter expression.
                DataRow[] dr = dtPoints.Select("Station >= " + (tile.dBeginStation - 0.1).ToString(System.Globalization.CultureInfo.InvariantCulture) + 
                    " AND Station <= " + (tile.dEndStation + 0.1).ToString(System.Globalization.CultureInfo.InvariantCulture), "Station " + ascending);
                DataRow lastRow = dtPoints.Rows[dtPoints.Rows.Count - 1];
                

                if (rightToLeft)
                {
                    lastRow = dtPoints.Rows[dtPoints.Rows.Count - 1];
                    firstRow = dtPoints.Rows[0];
                }

                // Each point has its own try, so one bad row is reported and the loop goes on with
                // the next.
                foreach (DataRow sPoint in dr)
                {
                    try
                    {
                        // Rows of Type 0 on this alignment are treated as PI points; every other
                        // row, including Type 0 rows from other alignments, uses the event branch.
                        // The non-short-circuit & means both conversions always run.
                        if (Convert.ToInt32(sPoint["Type"]) == 0 & Convert.ToInt32(sPoint["AID"]) == AID)
                        {
                            try
                            {
                                DataRow drStart = LabelTable.NewRow();
                                string sName = sPoint["Desc"].ToString().ToUpper();
                                double dCode = (double)sPoint["DefAngle"];
                                // A PI is labelled only when the absolute deflection angle is at
                                // least factorPI. For example, with a factorPI of 1, angles of
                                // -0.5 are skipped and -1.2 are kept.
                                if (Math.Abs(dCode) >= factorPI)
                                {
                                    double dStart = (double)sPoint["Station"];
                                    double dEqStae = (double)sPoint["EQStation"];
                                    string strStation = dEqStae.ToString(formatStation);
                                    string strStationPlus = "";
                                    // Mile post and plus footage are combined only when both are
                                    // present; a plus footage of 345.6 at mile post 12 gives
                                    // 12+0346.
                                    if (!(sPoint["MilePost"] is DBNull) & !(sPoint["PlusFootage"] is DBNull))
                                        strStationPlus = ((int)sPoint["MilePost"]).ToString() + "+" + ((double)sPoint["PlusFootage"]).ToString("0000");

                                    Double xx = dStart - tile.dBeginStation;
                                    // Linear interpolation across the tile. With begin 1000, end
                                    // 2000, a width of 10 and a point at 1250, xx is 250 and x is
                                    // the left edge plus 2.5.
                                    Double x = FirstPointof1ft + xx / StationDifference * WidthOF1ft;

                                    // In right-to-left layouts the same offset is taken from the
                                    // right edge, so 1250 lands 2.5 units left of it.
                                    if (rightToLeft)
                                        x = FirstPointof1ft - xx / StationDifference * WidthOF1ft;

                                    // The PI label is the formatted equation station followed by
                                    // the upper-cased description. Spaced less-than signs become a
                                    // single angle quote.
                                    string sAllText = (strStation + " " + sName.Replace(" < ", " ‹ ")).ToString();

                                    // A missing style is replaced once with Default. Because the
                                    // parameter itself is reassigned, later rows reuse that style
                                    // without another lookup.
                                    if (txtStyle == null)
                                    {
                                        txtStyle = GlobalFunctions.GetTextStyleByName("Default");
                                    }

                                    drStart["MilePostPlusFootage"] = strStationPlus;
                                    drStart["LayerName"] = "PI";
                                    drStart["Station"] = dStart;
                                    drStart["PageX"] = x;
                                    drStart["TextStyle"] = txtStyle.TextStyleName;
                                    drStart["Type"] = "PI";
                                    // bAllUpperCase only affects case here; sName is already
                                    // upper-cased, though the station part may still change.
                                    drStart["AllText"] = bAllUpperCase ? sAllText.ToUpper() : sAllText;
                                    drStart["WordWrap"] = bWordWrap;
                                    drStart["EQStation"] = dEqStae;
                                    drStart["LeaderLine"] = leaderLine;
                                    drStart["SymbolKey"] = symbolKey;
                                    drStart["SymbolLocation"] = symbolPlacement;

                                    LabelTable.Rows.Add(drStart);

                                    // PI points also feed the station table. Its rows are keyed by
                                    // the numeric station for sorting, while the display station
                                    // is the formatted text.
                                    if (LayoutStationTable != null)
                                    {
                                        DataRow drs = LayoutStationTable.NewRow();

                                        drs["SortField"] = dStart;
                                        drs["Station"] = strStation;
                                        // The deflection angle is rounded to two decimals and
                                        // shown with a degree sign. Latitude and longitude keep 6
                                        // decimals, and easting and northing keep 2.
                                        drs["DefAngle"] = Math.Round(dCode, 2).ToString() + "°";

                                        drs["Latitude"] = Math.Round((double)sPoint["Lat"], 6);
                                        drs["Longitude"] = Math.Round((double)sPoint["Long"], 6);
                                        drs["Easting"] = Math.Round((double)sPoint["X"], 2);
                                        drs["Northing"] = Math.Round((double)sPoint["Y"], 2);

                                        LayoutStationTable.Rows.Add(drs);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // PI row failures show a blocking message box for each bad row,
                                // unlike event rows, which are only logged.
                                System.Windows.MessageBox.Show("Error preparing data for label event band: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            try
                            {
                                DataRow drStart = LabelTable.NewRow();
                                string CatNum = "";
                                // A pipe in the description becomes a line break in the label
                                // text.
                                string sName = sPoint["Desc"].ToString().Replace("|", "\n");
                                double dCode = (double)sPoint["DefAngle"];
                                double dStart = (double)sPoint["Station"];
                                double dEqStae = (double)sPoint["EQStation"];
                                string strStation = string.Format(dEqStae.ToString(), formatStation).ToString();
                                
                                string strStationPlus = "";

                                // Same mile post plus footage text as for PIs, built from the raw
                                // column values with the footage padded to four digits.
                                if (!(sPoint["MilePost"] is DBNull) & !(sPoint["PlusFootage"] is DBNull))
                                    strStationPlus = sPoint["MilePost"].ToString() + "+" +
                                        string.Format("{0:0000}", sPoint["PlusFootage"]).ToString();

                                // Points with StaDisplay 0 are skipped entirely: continue moves to
                                // the next point before any row is added.
                                if (Convert.ToInt32(sPoint["StaDisplay"]) != 0)
                                {
                                    // When showStation is true, the formatted equation station is
                                    // put in front of the description, with less-than signs
                                    // swapped for angle quotes.
                                    sName = showStation == true ? (dEqStae.ToString(formatStation).ToString().Replace("<", "‹") + " " + sName) : sName;
                                }
                                else
                                {
                                    continue;
                                }

                                Double xx = dStart - tile.dBeginStation;
                                // Same interpolation as the PI branch: the station offset from the
                                // tile start is scaled by width over station span.
                                Double x = FirstPointof1ft + xx / StationDifference * WidthOF1ft;

                                
                                if (rightToLeft)
                                    x = FirstPointof1ft - xx / StationDifference * WidthOF1ft;

                                // A catalog number is read only when symbols come from the map and
                                // the column is not null; otherwise an empty string is stored.
                                if (symbolType == SymbolType.UseFromMap && sPoint["CatNum"] is not DBNull)
                                {
                                    CatNum = sPoint["CatNum"].ToString();
                                }

                                if (txtStyle == null)
                                {
                                    txtStyle = GlobalFunctions.GetTextStyleByName("Default");
                                }

                                drStart["MilePostPlusFootage"] = strStationPlus;
                                drStart["Station"] = dStart;
                                drStart["PageX"] = x;
                                drStart["TextStyle"] = txtStyle.TextStyleName;
                                // The point's CODE value becomes both the row type and the layer
                                // name, where PI rows use the fixed text PI.
                                drStart["Type"] = sPoint["CODE"];
                                drStart["AllText"] = bAllUpperCase ? sName.ToUpper() : sName;
                                drStart["WordWrap"] = bWordWrap;
                                drStart["EQStation"] = dEqStae;
                                drStart["LeaderLine"] = leaderLine;
                                // Exactly one of the two symbol flags can be true, or neither when
                                // symbolType is NoSymbol.
                                drStart["SymbolFromKey"] = symbolType == SymbolType.UseFromKey;
                                drStart["SymbolFromMap"] = symbolType == SymbolType.UseFromMap;
                                drStart["LayerName"] = sPoint["CODE"];

                                // CatNum and SymbolKey are written only for their matching symbol
                                // mode, so in other modes those columns keep their defaults.
                                if (symbolType == SymbolType.UseFromMap)
                                {
                                    drStart["CatNum"] = CatNum;
                                }

                                if (symbolType == SymbolType.UseFromKey)
                                {
                                    drStart["SymbolKey"] = symbolKey;
                                }

                                // Symbol placement is stored on every event row, whatever the
                                // symbol mode.
                                drStart["SymbolLocation"] = symbolPlacement;

                                LabelTable.Rows.Add(drStart);
                            }
                            catch (Exception ex)
                            {
                                // Event row failures, such as a missing column or null value, are
                                // written to the progress box with the band name, and the next
                                // point is tried.
                                Globals.ProgressBox.WriteLine($"Error preparing data for label event band: {ex.Message}.\n\n" +
                                                          $"(Have you selected all of your bands and text styles? Check the {BandRectangle.Name} Band.)", false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures in the type and alignment check itself, such as a null
                        // Type or AID, and goes on with the next point.
                        Globals.ProgressBox.WriteLine($"Error preparing data for stationing band: {ex.Message}.\n\n" +
                                                   $"(Have you selected all of your bands and text styles? Check the {BandRectangle.Name} Band.)", false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures before the loop, such as a bad band rectangle or filter expression, end
                // the call with a progress message and no rows added.
                Globals.ProgressBox.WriteLine($"Error preparing data for stationing band: {ex.Message}.\n\n" +
                                          $"(Have you selected all of your bands and text styles? Check the {BandRectangle.Name} Band.)", false);
            }
        }
    }
}
