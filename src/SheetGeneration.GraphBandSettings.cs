/*
 * Holds several related pieces of code. SheetGeneration helpers walk from a surfaces list box up a
 * fixed chain of WPF parents and then down fixed child indices to reach particular checkboxes,
 * returning null when that walk fails. genGraphBand is a plain holder for one graph band's
 * settings. OpenEditTiles opens the project selection window for tile editing. TileSelectTool
 * takes a map click, finds a polygon graphic near it in a graphics layer whose name contains
 * "Tiles", briefly outlines it in yellow, restores its symbol and shows the element's custom
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Shapes;
using System.Printing;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Microsoft.VisualBasic;
using System.Windows.Controls;
using System.Security.Cryptography;
using System.Xml.Serialization;
using static LightningNexGen.SheetGeneration;
using WinForms = System.Windows.Forms;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm;

using DevExpress.Xpf.Editors;

namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        public string sUnits { get; set; } = "US";




        string sOutputLocation = "";

        /// <summary>
        /// Explicit values pin each placement to a fixed integer, so stored or compared integers
        /// keep their meaning even if the members are reordered.
        /// </summary>
        private enum MatchLinePlacement
        {
            Top = 0,
            Middle = 1,
            Bottom = 2,
        }

        /// <summary>
        /// Goes up from the list box through three StackPanel parents to a ScrollViewer, into its
        /// content StackPanel, then takes child 3, that panel's child 1 and its child 1, a GroupBox
        /// whose content is a Grid. The checkbox is child 0 of the second child of the Grid's first
        /// StackPanel. The path is purely positional, so adding or reordering elements in the
        /// layout changes what is found. Any null parent, wrong cast or missing index throws, and
        /// the catch turns that into a null return that callers must handle.
        /// </summary>
        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditConstantRange_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                System.Windows.Controls.Grid parentGrid = (System.Windows.Controls.Grid)((System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                System.Windows.Controls.StackPanel sp1 = (System.Windows.Controls.StackPanel)parentGrid.Children[0];
                System.Windows.Controls.StackPanel sp2 = (System.Windows.Controls.StackPanel)parentGrid.Children[1];


                System.Windows.Controls.StackPanel sp1SearchDistanceSP = (System.Windows.Controls.StackPanel)sp1.Children[1];

                return (DevExpress.Xpf.Editors.CheckEdit)sp1SearchDistanceSP.Children[0];
            }
            catch (Exception ex) { }







            return null;
        }

        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditOverride_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                // Same upward path as the constant-range lookup, but it stops at the GroupBox
                // itself instead of its content.
                System.Windows.Controls.HeaderedContentControl parentGrid = (System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1];


                // The checkbox lives in the GroupBox header, which must be a StackPanel; it is the
                // header's third child (index 2).
                System.Windows.Controls.StackPanel headerStack = (System.Windows.Controls.StackPanel)((System.Windows.Controls.GroupBox)parentGrid).Header;

                return (DevExpress.Xpf.Editors.CheckEdit)headerStack.Children[2];

            }
            catch (Exception ex) { }







            return null;
        }
        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditInvertYAxis_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                // Shares the upward path but takes child 3 of the fourth panel rather than child
                // 1. That leads to a different GroupBox whose Grid's first StackPanel holds the
                // band options. Its child 5 is the y-axis row, and the checkbox is that row's
                // first element.
                System.Windows.Controls.StackPanel parentStack = (System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.Grid)((System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[3]).Children[1]).Content).Children[0]).Children[5];


                return (DevExpress.Xpf.Editors.CheckEdit)parentStack.Children[0];

            }
            catch (Exception ex) { }







            return null;
        }








        /// <summary>
        /// Uses the same band-options StackPanel as the y-axis lookup. Index 1 is the stations row,
        /// 3 the labels row and 5 the y-axis row. The top-stations checkbox is the first element of
        /// the stations row.
        /// </summary>
        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditTopStations_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                System.Windows.Controls.StackPanel parentStack = (System.Windows.Controls.StackPanel)((System.Windows.Controls.Grid)((System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[3]).Children[1]).Content).Children[0];
                System.Windows.Controls.StackPanel stationsStack = (System.Windows.Controls.StackPanel)parentStack.Children[1];
                System.Windows.Controls.StackPanel labelsStack = (System.Windows.Controls.StackPanel)parentStack.Children[3];
                System.Windows.Controls.StackPanel yAxisStack = (System.Windows.Controls.StackPanel)parentStack.Children[5];
                return (DevExpress.Xpf.Editors.CheckEdit)stationsStack.Children[0];

            }
            catch (Exception ex) { }







            return null;
        }

        /// <summary>
        /// Same walk as the top-stations lookup; the bottom-stations checkbox is index 2 of the
        /// stations row, so one element sits between the two station checkboxes.
        /// </summary>
        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditBottomStations_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                System.Windows.Controls.StackPanel parentStack = (System.Windows.Controls.StackPanel)((System.Windows.Controls.Grid)((System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[3]).Children[1]).Content).Children[0];
                System.Windows.Controls.StackPanel stationsStack = (System.Windows.Controls.StackPanel)parentStack.Children[1];
                System.Windows.Controls.StackPanel labelsStack = (System.Windows.Controls.StackPanel)parentStack.Children[3];
                System.Windows.Controls.StackPanel yAxisStack = (System.Windows.Controls.StackPanel)parentStack.Children[5];

                return (DevExpress.Xpf.Editors.CheckEdit)stationsStack.Children[2];

            }
            catch (Exception ex) { }







            return null;
        }


        /// <summary>
        /// Returns index 2 of the labels row, the right-hand counterpart of the index-0 checkbox
        /// used for left-side values.
        /// </summary>
        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditValuesOnRight_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                System.Windows.Controls.StackPanel parentStack = (System.Windows.Controls.StackPanel)((System.Windows.Controls.Grid)((System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[3]).Children[1]).Content).Children[0];
                System.Windows.Controls.StackPanel stationsStack = (System.Windows.Controls.StackPanel)parentStack.Children[1];
                System.Windows.Controls.StackPanel labelsStack = (System.Windows.Controls.StackPanel)parentStack.Children[3];
                System.Windows.Controls.StackPanel yAxisStack = (System.Windows.Controls.StackPanel)parentStack.Children[5];

                return (DevExpress.Xpf.Editors.CheckEdit)labelsStack.Children[2];

            }
            catch (Exception ex) { }







            return null;
        }


        /// <summary>
        /// Returns index 0 of the labels row. Like the other lookups, any layout mismatch yields
        /// null rather than an exception.
        /// </summary>
        public DevExpress.Xpf.Editors.CheckEdit GetCheckEditValuesOnLeft_From_lstbxSurfaces(DevExpress.Xpf.Editors.ListBoxEdit lstbx)
        {
            try
            {

                System.Windows.Controls.StackPanel parentStack = (System.Windows.Controls.StackPanel)((System.Windows.Controls.Grid)((System.Windows.Controls.GroupBox)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.ScrollViewer)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)((System.Windows.Controls.StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[3]).Children[1]).Content).Children[0];
                System.Windows.Controls.StackPanel stationsStack = (System.Windows.Controls.StackPanel)parentStack.Children[1];
                System.Windows.Controls.StackPanel labelsStack = (System.Windows.Controls.StackPanel)parentStack.Children[3];
                System.Windows.Controls.StackPanel yAxisStack = (System.Windows.Controls.StackPanel)parentStack.Children[5];

                return (DevExpress.Xpf.Editors.CheckEdit)labelsStack.Children[0];

            }
            catch (Exception ex) { }







            return null;
        }
    }
    /// <summary>
    /// Data-only container for one graph band's options, with no validation or logic. The
    /// left-label and top-station flags default to true and their right and bottom counterparts to
    /// false, so a new instance starts with labels on the left and stations on top.
    /// </summary>
    public class genGraphBand
    {
        #region Default Constructor
        public genGraphBand() { }
        #endregion Default Constructor

        public string sTabName { get; set; }
        public string sBand { get; set; }
        /// <summary>
        /// Not initialized, so it is null until a caller assigns a list.
        /// </summary>
        public List<Surface> lstFTSurface { get; set; }

        public double dVerticalScale { get; set; }
        public double dHorizSpacing { get; set; }
        public double dVertSpacing { get; set; }
        public double dBottomValue { get; set; }


        public int iMinorHorizontalLines { get; set; }
        public int iMinorVerticalLines { get; set; }
        public double dOffsetPercentage { get; set; }

        public bool bCenterGraphOnly { get; set; }
        public bool bConstantRange { get; set; }
        public bool bFlipData { get; set; }
        public int ElevationRotation { get; set; }

        public TextStyle ElevationTS { get; set; }
        public TextStyle StationsTextStyle { get; set; }

        public string sFormatStation { get; set; } = "";


        public int iDecimalPlaces { get; set; }
        public bool bLabelsOnRight { get; set; }
        public bool bStationsOnBottom { get; set; }

        /// <summary>
        /// Defaults to 35 so station labels start out rotated without the caller setting it.
        /// </summary>
        public int StationRotation { get; set; } = 35;
        public bool bLabelsOnLeft { get; set; } = true;
        public bool bStationsOnTop { get; set; } = true;

        public CIMLineSymbol MajorLinesSymbol { get; set; }

        public CIMLineSymbol MinorLinesSymbol { get; set; }



    }
    #region "Tiles map tools"
    /// <summary>
    /// Ribbon button that opens the project selection window, tagged as coming from the edit-tiles
    /// tool.
    /// </summary>
    internal class OpenEditTiles : ArcGIS.Desktop.Framework.Contracts.Button
    {
        protected override void OnClick()
        {
            // The sender type tells the shared selection window which workflow started it.
            wndSelectProject frmWin = new wndSelectProject { SentFromTool = Globals.SelectAlignmentSenderType.EditTilesTool };
            // Owning it to the main application window keeps the window above it and lets it be
            // centred on it.
            frmWin.Owner = Application.Current.MainWindow;
            frmWin.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Show is non-modal, so OnClick returns at once and the user can keep working in the
            // map.
            frmWin.Show();
        }
    }

    internal class TileSelectTool : MapTool
    
    {

        /// <summary>
        /// Configured as a point sketch in map coordinates, so each click completes a sketch and
        /// passes a MapPoint to OnSketchCompleteAsync.
        /// </summary>
        public TileSelectTool()
        {
            this.IsSketchTool = true;
            this.SketchType = SketchGeometryType.Point;
            this.SketchOutputMode = SketchOutputMode.Map;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        /// <summary>
        /// The first QueuedTask run searches for a matching element, swaps its symbol for a
        /// highlight and builds the message text. The second run puts the saved symbol back. The
        /// highlight stays visible only during the short pause between the two. Returns true
        /// whether or not anything was hit, and false only when an exception reaches the outer
        /// catch.
        /// </summary>
        protected override async Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            try
            {
                MapView activeMapView = MapView.Active;
                if (activeMapView == null)
                    return true;

                MapPoint clickPoint = geometry as MapPoint;
                if (clickPoint == null)
                    return true;

                // We’ll store the results here:
                bool foundElements = false;
                // These three locals are captured by both QueuedTask lambdas; the second run needs
                // the graphic, element and original symbol that the first one recorded.
                CIMPolygonGraphic elementGraphic = null;
                GraphicElement elm = null;
                CIMPolygonSymbol oldSym = null;
                System.Text.StringBuilder resultText = new System.Text.StringBuilder();

                // 1) Find the graphic layer named "Tiles" and any elements that intersect the mouse-click buffer.
                await QueuedTask.Run(() =>
                {
                    // Get all GraphicLayers in the flattened Layers list
                    var graphicLayers = activeMapView.Map
                        .GetLayersAsFlattenedList()
                        .OfType<GraphicsLayer>()
                        .ToList()
                        .Where(x => x.Name.Contains("Tiles"));

                    // Measured in the map's units. For a map in metres, a click up to 50 m outside
                    // a tile's edge still counts as hitting that tile.
                    int bufferDistance = 50;  // Distance in map units for “on widget” detection
                                              // Build a buffer around the click point using GeometryEngine.Instance
                    var clickBuffered = GeometryEngine.Instance.Buffer(clickPoint, bufferDistance);

                    // Check each layer
                    foreach (var gLayer in graphicLayers)
                    {
                        try
                        {
                            // Each layer can have many child GraphicElements
                            var allElements = gLayer.GetElementsAsFlattenedList();
                            foreach (var element in allElements)
                            {

                                // Only polygon elements are tested; points, lines and text
                                // graphics in the layer are skipped.
                                if ((element != null) && (element.GetGeometry().GeometryType == GeometryType.Polygon))
                                {
                                    // Overwritten for each polygon scanned; because the loops
                                    // break on the first hit, the value left afterwards belongs to
                                    // the matched element.
                                    elementGraphic = (CIMPolygonGraphic)element.GetGraphic();
                                    var elementGeom = elementGraphic.Polygon;

                                    // Does the element geometry intersect our buffer?
                                    if (GeometryEngine.Instance.Intersects(clickBuffered, elementGeom) && elementGeom != null)
                                    {
                                        // The original symbol is saved before it is replaced, so
                                        // the restore step can put it back.
                                        oldSym = (CIMPolygonSymbol)elementGraphic.Symbol.Symbol;
                                        elm = element;
                                        // Null fill with a 2-point yellow outline: CreateRGBColor
                                        // takes alpha as a 0 to 100 percentage, so 100 is fully
                                        // opaque. The tile's interior stays see-through while its
                                        // edge is marked.
                                        CIMPolygonSymbol pgSym = SymbolFactory.Instance.ConstructPolygonSymbol(
                                            color: null,
                                            SimpleFillStyle.Null,
                                            SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.CreateRGBColor(255, 255, 0, 100), 2, SimpleLineStyle.Solid));

                                        elementGraphic.Symbol.Symbol = pgSym;
                                        // The graphic is edited as a CIM copy, so nothing changes
                                        // on the map until it is written back with SetGraphic.
                                        element.SetGraphic(elementGraphic);

                                        // Parse out the custom properties
                                        string projID = element.GetCustomProperty("ProjID");
                                        string aid = element.GetCustomProperty("AID");
                                        string groupID = element.GetCustomProperty("GroupID");
                                        string sid = element.GetCustomProperty("SID");
                                        string pageNo = element.GetCustomProperty("PageNo");

                                        // Append to the text we want to display
                                        resultText.AppendLine($"Group Name: {gLayer.Name}");
                                        resultText.AppendLine();

                                        foreach (var kvp in element.CustomProperties)
                                        {
                                            resultText.AppendLine($"{kvp.Key}:  {kvp.Value}");
                                        }
                                        foundElements = true;
                                        // Only the first matching element is highlighted and
                                        // reported; any overlapping tiles within the buffer are
                                        // ignored.
                                        break; // no need to check more elements if we found one
                                    }
                                }
                                if (foundElements) break;
                            }
                        }
                        catch (Exception exLayer)
                        {
                            // A failure in one layer is noted in the text and the scan moves on to
                            // the next layer. The text is only displayed if some layer does
                            // produce a match.
                            resultText.AppendLine($"Error querying graphics layer {gLayer.Name}: {exLayer.Message}");
                            resultText.AppendLine();
                        }

                        // Stops at the first layer with a hit, so layer order decides which tile
                        // wins when tiles from several layers overlap the click.
                        if (foundElements) break; // no need to check more layers if we found something
                    }
                });

                // 2) Show the info in a message box
                if (foundElements)
                {
                    // A brief pause to allow selection highlight to show
                    System.Threading.Thread.Sleep(500);
                    // Revert back to normal
                    await QueuedTask.Run(() =>
                    {
                        // Reuses the same CIMPolygonGraphic with its saved symbol put back. This
                        // runs only when foundElements is true, which guarantees that both elm and
                        // oldSym were set.
                        elementGraphic.Symbol.Symbol = oldSym;
                        elm.SetGraphic(elementGraphic);
                    });

                    // Shown after the symbol has been restored, so the tile is back to normal by
                    // the time the dialog appears.
                    System.Windows.MessageBox.Show(resultText.ToString(),"Tile Element Properties", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-layer handler, including the restore step,
                // reports them in an ArcGIS Pro dialog and signals failure by returning false.
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: " + ex.Message,"Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
    }



    #endregion

}
