/*
 * Handles several button actions in the alignment sheet generation window. The profile spacing
 * handler reads the selected profile band's bounds on the QueuedTask thread. It then asks helper
 * routines for a major horizontal line spacing and a minimum vertical scale, based on the surfaces
 * drawn in profile, and picks a vertical line spacing from the sheet length. The import handler
 * rebuilds ShtGen from the selected sheet group's database row, marks that group as last used,
 * captures the map frame bounds, generates tiles from points, and reloads elevation, band and
 * chart data. Other handlers draw the group's tiles as graphics with custom properties, clear
 * station table field choices, recalculate the match line, and add a crossing layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Application = System.Windows.Forms.Application;
using ArcGISMapping = ArcGIS.Desktop.Mapping;
using CheckEdit = DevExpress.Xpf.Editors.CheckEdit;
using ComboBoxEdit = DevExpress.Xpf.Editors.ComboBoxEdit;
using DevExpress.Xpf.Editors;
using FieldType = ArcGIS.Core.Data.FieldType;
using MessageBox = System.Windows.MessageBox;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using ArcGIS.Desktop.Core;
using static LightningNexGen.GlobalFunctions;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        #region Profile Spacing Functions

        /// <summary>
        /// Computes profile grid spacing from the selected band and the profile surfaces. It
        /// returns quietly if there is no template, group, surface, band or band height. An
        /// exception in the first block ends the method before the vertical line step, leaving the
        /// cursor as it was.
        /// </summary>
        public async void cmdOptimalScaleHorizontalSpacing_Click(object sender, RoutedEventArgs e)
        {
            if (ShtGen == null) return;
            // Of the early exits here, only the missing template resets the cursor to Arrow.
            if (cboTemplatePane.SelectedIndex == -1) { Cursor = Cursors.Arrow; return; }
            try
            {
                BandInfo bandInfo = new BandInfo();
                if (ShtGen.MyGroup == null) return;
                if (Globals.SurfaceList == null) return;
                if (Globals.SurfaceList.Count == 0) return;

                // The limits are opened from .01 up to decimal.MaxValue, and the value is reset to
                // that minimum, so the spacing computed later falls inside the editor's range.
                numProfSpacingMajorHorizontalLines.MaxValue = decimal.MaxValue;
                numProfSpacingMajorHorizontalLines.MinValue = .01m;
                numProfSpacingMajorHorizontalLines.Value = .01m;
                numProfSpacingMajorHorizontalLines.EditValue = .01m;
                numProfSpacingMajorHorizontalLines.Increment = .01m;
                // Lets pending Windows messages run so the reset editors repaint before the slower
                // work below.
                Application.DoEvents();

                numProfVerticalScale.MaxValue = decimal.MaxValue;
                numProfVerticalScale.MinValue = .01m;
                numProfVerticalScale.Value = .01m;
                numProfVerticalScale.EditValue = .01m;
                numProfVerticalScale.Increment = .01m;
                Application.DoEvents();

                if (cboProfileBand.SelectedIndex == -1) return;

                string sVal = "";
                if (cboProfileBand.SelectedIndex > -1)
                    sVal = ((Band)cboProfileBand.SelectedItem).BandName;
                else return;
                // Looks up the layout element named after the selected band. EnvBand is cleared so
                // that it only ever holds bounds that ReadBounds read on the QueuedTask thread.
                bandInfo.pBandElement = ThisLayout.FindElement(sVal);
                bandInfo.EnvBand = null;
                await QueuedTask.Run(bandInfo.ReadBounds);
                // A zero-height band leaves no vertical room for the profile, so nothing is
                // computed. If EnvBand is still null, this access throws and the outer catch ends
                // the method.
                if (bandInfo.EnvBand.Height == 0.00) return;

                int nDecimals = 0;
                // Only surfaces flagged DrawInProfile feed the calculation. nDecimals is passed by
                // ref, but it is replaced below by the decimal count of the returned spacing.
                double dVal = GetHorizontalSpacingWithoutMap(bandInfo.EnvBand,
                    (double)numProfBottomValue.Value,
                    chkProfConstantRange.IsChecked.Value,
                    chkProfFlipData.IsChecked.Value,
                    (double)numProfOffset.Value,
                    ref nDecimals,
                    Globals.SurfaceList.Where(x => x.DrawInProfile).ToList());

                numProfSpacingMajorHorizontalLines.Value = (decimal)dVal;

                Application.DoEvents();
                // The minimum vertical scale depends on the spacing just computed, so this call
                // must follow that one. It uses the same bottom value, constant range, flip and
                // offset settings.
                double dcVal = GetMinimumVerticalScale(dVal, (double)numProfBottomValue.Value, bandInfo.EnvBand,
                    chkProfConstantRange.IsChecked.Value,
                    chkProfFlipData.IsChecked.Value,
                    (double)numProfOffset.Value,
                    Globals.SurfaceList.Where(x => x.DrawInProfile).ToList());
                numProfVerticalScale.Value = (decimal)dcVal;

                try
                {
                    // Decimal places are counted from the invariant-culture text, so a comma
                    // separator in the user's culture does not affect the split. For example, 2.5
                    // splits into "2" and "5" and sets one elevation decimal place, while 10 gives
                    // one part and leaves the setting unchanged.
                    string[] vals = dVal.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(".");
                    if(vals.Count() > 1)
                    {
                        nDecimals = vals[1].Length;
                        numElevationDecimalPlaces.Value = nDecimals;
                    }
                }
                catch (Exception) { }
            }
            catch (Exception) { return; }

            try
            {
                // Derives the vertical grid line spacing from the sheet length in linear units.
                // This runs only when the group has a positive length, and errors here are
                // ignored.
                if (ShtGen.MyGroup.LinearUnitsPerSheet > 0)
                {
                    int y = (int)Math.Round(ShtGen.MyGroup.LinearUnitsPerSheet);
                    int z = 0;
                    int x = 0;
                    if (y > 0)
                    {
                        // For feet, the sheet length is divided by 12 and then halved; for meters,
                        // it is divided by 100. For example, 1200 ft gives x = 50, and 3000 m
                        // gives x = 30.
                        if (!bMetricProjectUnits) x = (int)Math.Round(y / 12.00 * .5);
                        else x = (int)Math.Round(y / 100.00);

                        // The first matching range wins. For example, x = 25 gives 20, x = 35
                        // gives 25, x = 50 gives 50 and x = 1000 gives 1000. A short sheet that
                        // rounds x to 0, such as 10 ft, leaves z at 0.
                        if (x > 0 && x <= 15) z = 10;
                        else if (x > 15 && x <= 30) z = 20;
                        else if (x > 20 && x <= 40) z = 25;
                        else if (x > 40 && x <= 75) z = 50;
                        else if (x > 75 && x <= 150) z = 100;
                        else if (x > 150 && x <= 300) z = 200;
                        else if (x > 300 && x <= 400) z = 250;
                        else if (x > 400 && x <= 750) z = 500;
                        else if (x > 750 && x <= 3000) z = 1000;
                        else if (x > 3000 && x <= 5000) z = 2500;
                        else if (x > 5000) z = 5000;

                        numProfSpacingVerticalLines.Value = z;
                    }
                }
            }
            catch (Exception) { }
            Cursor = Cursors.Arrow;
        }

        #endregion

        /// <summary>
        /// Recomputes the match line whenever the tile generation button is enabled or disabled.
        /// Errors are ignored, so the state change itself is never interrupted.
        /// </summary>
        private void cmdGenerateTiles_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                CalculateSetMatchLine();
            }
            catch (Exception) { }
        }

        #region Import Sheets

        /// <summary>
        /// Loads an existing sheet group and its tiles into a fresh TileGeneration, then refreshes
        /// the grid, elevations, bands and chart. Failures while reading the group, the map frame
        /// or the tiles show a message and stop. Failures in the later steps are reported and the
        /// import continues.
        /// </summary>
        public async void cmdImportSheets_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataTable dtTiles = new DataTable();
                DataTable dtGroup = new DataTable();

                if (cboSheetGroup.SelectedIndex > -1)
                {
                    try
                    {
                        // A new TileGeneration replaces any earlier one, so tiles and settings
                        // from a previously loaded group are dropped.
                        ShtGen = new TileGeneration();
                        GroupID = ((Group)cboSheetGroup.SelectedItem).GroupID;
                        ShtGen.MyGroup = (Group)cboSheetGroup.SelectedItem;
                        ShtGen.SurfaceList = Globals.SurfaceList;

                        // Group fields are copied only when exactly one row matches. A DBNull
                        // column keeps the value already on the selected Group object.
                        dtGroup = GlobalFunctions.QueryDataTable($"SELECT * FROM [Group] WHERE [GroupID] = {GroupID}");
                        if(dtGroup.Rows.Count == 1)
                        {
                            if(!(dtGroup.Rows[0]["GroupID"] is DBNull)) ShtGen.MyGroup.GroupID = Convert.ToInt32(dtGroup.Rows[0]["GroupID"]);
                            if(!(dtGroup.Rows[0]["Gr_Name"] is DBNull)) ShtGen.MyGroup.ThisGroupName = dtGroup.Rows[0]["Gr_Name"].ToString();
                            if(!(dtGroup.Rows[0]["Gr_Description"] is DBNull)) ShtGen.MyGroup.MergedFileName = dtGroup.Rows[0]["Gr_Description"].ToString();
                            // Scale is unboxed as a double, so the column must hold a double
                            // value. Convert.ToInt32 then rounds to the nearest integer with
                            // halves going to even, so 2500.5 becomes 2500.
                            if(!(dtGroup.Rows[0]["Scale"] is DBNull)) ShtGen.MyGroup.GroupScale = Convert.ToInt32((double)dtGroup.Rows[0]["Scale"]);
                            if(!(dtGroup.Rows[0]["SheetLength"] is DBNull)) ShtGen.MyGroup.LinearUnitsPerSheet = Convert.ToDouble(dtGroup.Rows[0]["SheetLength"]);
                            if(!(dtGroup.Rows[0]["AID"] is DBNull)) ShtGen.MyGroup.AID = Convert.ToInt32(dtGroup.Rows[0]["AID"]);
                            if(!(dtGroup.Rows[0]["CreatedBy"] is DBNull)) ShtGen.MyGroup.CreatedBy = dtGroup.Rows[0]["CreatedBy"].ToString();
                            if(!(dtGroup.Rows[0]["Date_Created"] is DBNull)) ShtGen.MyGroup.DateCreated = Convert.ToDateTime(dtGroup.Rows[0]["Date_Created"]);
                            if(!(dtGroup.Rows[0]["LastUsed"] is DBNull)) ShtGen.MyGroup.LastUsed = (bool)dtGroup.Rows[0]["LastUsed"];
                            if(!(dtGroup.Rows[0]["PageRange"] is DBNull)) ShtGen.MyGroup.PageRange = dtGroup.Rows[0]["PageRange"].ToString();
                            if(!(dtGroup.Rows[0]["LeftRight"] is DBNull)) ShtGen.MyGroup.LeftToRight = Convert.ToBoolean(dtGroup.Rows[0]["LeftRight"]);
                            // GR_Type is unboxed with no DBNull check. Values 0, 1 and 2 map to
                            // horizontal, slope and equation groups, with black, black and red
                            // brushes. Any other value leaves GTYPE and the brush unchanged.
                            int nType = (int)dtGroup.Rows[0]["GR_Type"];
                            if(nType == 0)
                            {
                                ShtGen.MyGroup.GTYPE = Globals.GroupType.HorizontalGroup;
                                ShtGen.MyGroup.brush = new SolidColorBrush(Colors.Black);
                            }
                            else if(nType == 1)
                            {
                                ShtGen.MyGroup.GTYPE = Globals.GroupType.SlopeGroup;
                                ShtGen.MyGroup.brush = new SolidColorBrush(Colors.Black);
                            }
                            else if(nType == 2)
                            {
                                ShtGen.MyGroup.GTYPE = Globals.GroupType.EquationGroup;
                                ShtGen.MyGroup.brush = new SolidColorBrush(Colors.Red);
                            }
                        }

                        try
                        {
                            // LastUsed is cleared on every other group of this AID before it is
                            // set on this group, which leaves one last-used group per AID. Errors
                            // here are shown, but the import goes on.
                            ExecuteCommand($"UPDATE [Group] SET [LastUsed] = {false} WHERE [GroupID] <> {ShtGen.MyGroup.GroupID} AND [AID] = {AID}");
                            ExecuteCommand($"UPDATE [Group] SET [LastUsed] = {true} WHERE [GroupID] = {ShtGen.MyGroup.GroupID} AND [AID] = {AID}");
                        }
                        catch (Exception ex) { MessageBox.Show("Error Updating Group Table: " + ex.Message); }

                        GroupID = ShtGen.MyGroup.GroupID;
                        int nGroupScale = ShtGen.MyGroup.GroupScale;

                        // The right-to-left box shows the inverse of the stored LeftRight flag.
                        chkRightToLeft.IsChecked = !ShtGen.MyGroup.LeftToRight;

                        // The group's unit follows the project units: feet unless the project is
                        // metric.
                        if (bMetricProjectUnits == false) ShtGen.MyGroup.Unit = ArcGIS.Core.Geometry.LinearUnit.Feet;
                        else ShtGen.MyGroup.Unit = ArcGIS.Core.Geometry.LinearUnit.Meters;
                    }
                    catch (Exception ex)
                    {
                        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show($"Error Retrieving Sheets for Group: {sDBGroupName}, GroupID: {GroupID}" +
                                               $"\n\n{ex.Message}", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        Globals.ProgressBox.WriteLine($"Error Retrieving Sheets for Group: {sDBGroupName}, GroupID: {GroupID}:  {ex.Message}", false);
                        return;
                    }
                    Cursor = Cursors.Wait;
                    // Tiles start empty, and GenerateFromPoints fills this collection. Its count
                    // then drives the page label, the cut button and the stored spacing values
                    // below. The route geometries are handed to the group before generation.
                    ShtGen.MyGroup.pTiles = new ObservableCollection<Tile>();
                    ShtGen.MyGroup.pRouteHorizontal = pRouteHorizontal;
                    ShtGen.MyGroup.pRouteSlope = pRouteSlope;
                    ShtGen.MyGroup.pRouteEquation = pRouteEquation;

                    ShtGen.MyGroup.LinearUnitsPerSheet = ShtGen.MyGroup.LinearUnitsPerSheet;
                    // ToList takes a separate list of the current surfaces, so later additions to
                    // or removals from Globals.SurfaceList do not change the group's list.
                    ShtGen.MyGroup.lstSurfaces = Globals.SurfaceList.ToList();
                    ShtGen.MyGroup.PIPELINEID = PIPELINEID;

                    
                }
                else
                {
                    MessageBox.Show("Select a Sheet Group before importing.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The map frame bounds are read on the QueuedTask thread. They are kept on the
                // window as EnvMapFrame and on the group as its data frame width, height and
                // envelope before tiles are generated.
                MapFrame mf = ((MyMapFrame)cboMapFrame.SelectedItem).MapFrame;
                try
                {
                    await QueuedTask.Run(() =>
                    {
                        return EnvMapFrame = mf.GetBounds();
                    });
                    ShtGen.MyGroup.dDataFrameHeight = EnvMapFrame.Height;
                    ShtGen.MyGroup.dDataFrameWidth = EnvMapFrame.Width;
                    ShtGen.MyGroup.EnvMap = EnvMapFrame;
                }
                catch(Exception ex) 
                {
                    MessageBox.Show("Error creating envelope for map frame: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }
                
                try
                {
                    // Tiles are built on the QueuedTask thread. After the await, the tile grid is
                    // refreshed back on the calling thread.
                    await QueuedTask.Run(() =>
                    {
                        ShtGen.GenerateFromPoints(ShtGen.MyGroup);
                    
                    });
                    RefreshGridViewTiles();
                }
                catch (Exception ex) 
                {
                    MessageBox.Show("Error importing tiles from Sheet Table: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    return;
                }

                try
                {
                    // Elevation data is reloaded only after the tiles exist. A failure here is
                    // shown but does not stop the import.
                    ReLoadMyElevationData();
                }
                catch (Exception ex) 
                {
                    MessageBox.Show("Error loading elevation data: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

                // When tiles exist, the tile count is shown as the page maximum, for example
                // "(Max: 12)". With no tiles, the cut sheets button is disabled.
                if (ShtGen.MyGroup.pTiles.Count > 0)
                {
                    tbTotalPages.Text = "(Max: " + ShtGen.MyGroup.pTiles.Count.ToString() + ")";
                    tbTotalPages.Foreground = new SolidColorBrush(Colors.Black);
                    tbShtGenRun.Visibility = Visibility.Visible;
                }
                else
                {
                    cmdCutSheets.IsEnabled = false;
                }

                if (ShtGen.MyGroup.pTiles.Count() > 0)
                {
                    // Stored profile spacing and vertical scale are applied only when tiles were
                    // generated. A value of -1 or less means nothing is stored, and the editor
                    // keeps its current value.
                    if (ProfileHorizontalSpacing > -1)
                    {
                        numProfSpacingMajorHorizontalLines.Value = (decimal)ProfileHorizontalSpacing;
                    }
                    if(ProfileVerticalScale > -1)
                    {
                        numProfVerticalScale.Value = (decimal)ProfileVerticalScale;
                    }
                }

                try
                {
                    // Band tabs are cleared before reloading so tabs from the previous group are
                    // not kept. Each band load writes its own error to the progress box, and the
                    // import continues.
                    tcGraphEventBands.Items.Clear();
                    LoadGraphEventBands();
                    Globals.ProgressBox.WriteLine("Loading Graph Band Data...");
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error Loading Graph Band Data: " + ex.Message);
                }
                try
                {
                    Globals.ProgressBox.WriteLine("Loading User Band Data...");
                    tcUserEventBands.Items.Clear();
                    LoadMaterialEventBands();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error Loading User Band Data: " + ex.Message);
                }

                try
                {
                    tbTilesList.Text = ShtGen.MyGroup.ThisGroupName;
                }
                catch (Exception) { }
                try
                {
                    if(Globals.SurfaceList.Count > 0)
                    {
                        // Calls the chart's bound-data handler directly with null arguments to
                        // redraw the profile, but only when surfaces exist.
                        chart_BoundDataChanged(null, null);
                    }
                }
                catch (Exception) { }
            }
            catch (Exception ex)
            {
                MessageBox.Show("General exception importing tiles: " + ex.Message);
            }
            // Forces a garbage collection after the import, then restores the Arrow cursor. Both
            // run after normal completion and after the outer catch.
            GC.Collect();
            Cursor = Cursors.Arrow;
        }

        #endregion

        #region Draw Tiles Generated

        /// <summary>
        /// Draws every tile polygon of the current group into a new graphics layer named after the
        /// group plus " Tiles", with optional page labels. It returns unless the active view holds
        /// a map rather than a scene. Errors are ignored.
        /// </summary>
        private async void cmdDrawTilesGenerated_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ShtGen == null) return;
                Map map = MapView.Active.Map;
                if (map.MapType != ArcGIS.Core.CIM.MapType.Map) return;
                bool bWithPageNumbers = (bool)chkLabelTiles.IsChecked;

                await QueuedTask.Run(() =>
                {
                    //Create a polygon graphic element in the active graphics layer
                    //Create the graphics layer
                    string layerName = ShtGen.MyGroup.ThisGroupName + " Tiles";;
                    var graphicsLayerParams = new GraphicsLayerCreationParams { Name = layerName };
                    GraphicsLayer graphicsLayer = ArcGIS.Desktop.Mapping.LayerFactory.Instance.CreateLayer<GraphicsLayer>(graphicsLayerParams, map);

                    // The fill has alpha 0, so only the outline shows. The same polygon symbol
                    // also serves as the label halo when page numbers are drawn.
                    var polyFillColor = ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(255, 255, 255, 0);
                    var lineSymbol = new CIMSolidStroke();
                    lineSymbol.CapStyle = LineCapStyle.Square;
                    lineSymbol.Color = ArcGIS.Desktop.Mapping.ColorFactory.Instance.CreateRGBColor(255,255,255,100);
                    lineSymbol.JoinStyle = LineJoinStyle.Miter;
                    lineSymbol.Width = 2;
                    var polygonCIMSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(polyFillColor, SimpleFillStyle.Solid, lineSymbol);

                    CIMTextSymbol mySymbol = SymbolFactory.Instance.ConstructTextSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), 9, "Arial", "Bold");
                    // The outline colour marks the group type: blue for slope groups, green for
                    // horizontal groups and red for equation groups. None of them has a fill.
                    var haloPolygonSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0),
                                                                                                                    SimpleFillStyle.Null,
                                                                                                                    ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(ArcGIS.Desktop.Mapping.ColorFactory.Instance.BlueRGB, 1.0, SimpleLineStyle.Solid));
                    CIMPolygonSymbol hptSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0),
                                                                                                                    SimpleFillStyle.Null,
                                                                                                                    ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(ArcGIS.Desktop.Mapping.ColorFactory.Instance.GreenRGB, 1.0, SimpleLineStyle.Solid));

                    CIMPolygonSymbol hpeSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0),
                                                                                                                SimpleFillStyle.Null,
                                                                                                                ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructStroke(ArcGIS.Desktop.Mapping.ColorFactory.Instance.RedRGB, 1.0, SimpleLineStyle.Solid));



                    if (bWithPageNumbers)
                    {
                        mySymbol.HaloSymbol = polygonCIMSymbol;
                        mySymbol.HaloSize = .5;
                    }

                    foreach (Tile t in ShtGen.MyGroup.pTiles)
                    {
                        // Create the CIMPolygon and set the rings
                        var polygon = new CIMPolygonGraphic();
                        polygon.Polygon = t.pPolygon;

                        //Assign the symbol to the polygon's graphic
                        if(ShtGen.MyGroup.GTYPE == Globals.GroupType.SlopeGroup) polygon.Symbol = haloPolygonSymbol.MakeSymbolReference();
                        else if(ShtGen.MyGroup.GTYPE == Globals.GroupType.HorizontalGroup) polygon.Symbol = hptSymbol.MakeSymbolReference();
                        else if(ShtGen.MyGroup.GTYPE == Globals.GroupType.EquationGroup) polygon.Symbol = hpeSymbol.MakeSymbolReference();

                        Tile myTile = t;
                        // Tile properties are sorted by name and appended after the fixed ProjID,
                        // AID, GroupID, PageNo and SID entries. A property that throws when read
                        // is skipped, and a null value is stored as "<null>".
                        IOrderedEnumerable<PropertyInfo> properties = from p in myTile.GetType().GetProperties() orderby p.Name select p;
                        ElementInfo elm = new ElementInfo();
                        IList<CIMStringMap> props = new List<CIMStringMap>();
                        props.Add(new CIMStringMap { Key = "ProjID", Value = ProjID.ToString() });
                        props.Add(new CIMStringMap { Key = "AID", Value = AID.ToString() });
                        props.Add(new CIMStringMap { Key = "GroupID", Value = ShtGen.MyGroup.GroupID.ToString() });
                        props.Add(new CIMStringMap { Key = "PageNo", Value = t.iPage.ToString() });
                        props.Add(new CIMStringMap { Key = "SID", Value = t.SID.ToString() });
                        foreach (PropertyInfo p in properties)
                        {
                            try
                            {
                                string strValue = "";
                                var getter = p.GetGetMethod(true);
                                var value = getter.IsStatic ? p.GetValue(null) : p.GetValue(myTile);
                                strValue = getter == null ? "<no getter>" : (value?.ToString() ?? "<null>");
                                props.Add(new CIMStringMap { Key = p.Name, Value = strValue });
                            }
                            catch (Exception) { }
                        }
                        elm.CustomProperties = props;
                        // The element is named with the page number and is created without being
                        // selected.
                        ElementFactory.Instance.CreateGraphicElement(graphicsLayer, polygon, t.iPage.ToString(), false, elm);

                        if (bWithPageNumbers)
                        {
                            //Get a map point using the extent of the polygon.
                            MapPoint mapPoint = GeometryEngine.Instance.Centroid(t.pPolygon);

                            // mySymbol2 is the same object as mySymbol. The angle is set just
                            // before MakeSymbolReference builds the reference for this label.
                            CIMTextSymbol mySymbol2 = mySymbol;
                            mySymbol2.Angle = t.dRotationAngle;

                            var oNote = new CIMTextGraphic()
                            {
                                Symbol = mySymbol2.MakeSymbolReference(),
                                Shape = mapPoint,
                                Text = t.iPage.ToString()
                            };
                            graphicsLayer.AddElement(oNote);
                        }
                    }
                    // Clears any selection in the new layer once all tiles and labels have been
                    // added.
                    ArcGISMapping.GraphicsLayerExtensions.ClearSelection(graphicsLayer);
                });
            }
            catch (Exception) { }
        }

        #endregion

        #region Station Table Functions

        /// <summary>
        /// Sets the PI station table and each of its field choices to -1, which means no selection.
        /// </summary>
        private void cmdClearAllStationTableFields_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                cboTablePI.SelectedIndex = -1;
                cboPITableStationField.SelectedIndex = -1;
                cboPITableTypeField.SelectedIndex = -1;
                cboPITableDefAngleField.SelectedIndex = -1;
                cboPITableLatitudeField.SelectedIndex = -1;
                cboPITableLongitudeField.SelectedIndex = -1;
                cboPITableNorthingField.SelectedIndex = -1;
                cboPITableEastingField.SelectedIndex = -1;
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Adds a new crossing layer, passing null, and shows any error in a message box.
        /// </summary>
        private void cmdNewCL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddNewCrossingLayerX(null);
            }
            catch (Exception ex) { MessageBox.Show("Error Creating New Crossing Layer " + ex.Message); }
        }

    }
}
