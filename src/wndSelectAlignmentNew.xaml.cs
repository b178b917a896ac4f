/*
 * Lets the user pick one alignment of the current project from a lookup list, loads its route
 * geometry, and passes it on to whichever tool opened the window. On load, the window checks for
 * an active map view and fills the list from the Alignment table, preselecting the row marked as
 * last used. Each selection change reads that alignment's horizontal, slope and equation polylines
 * on the map thread into three shared fields and briefly flashes the horizontal line. Continue
 * records the chosen alignment as last used, then, depending on SentFromTool, opens the
 * sheet-generation, subcode or stationing window with those fields, or places a station-label
 * callout at labelPt. Draw Centerline adds the horizontal route to a new graphics layer, so a
 * selection must have finished loading before either button uses the polylines.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndSelectAlignmentNew.xaml
    /// </summary>
    public partial class wndSelectAlignmentNew
    {
        /// <summary>
        /// Supplies ProjID, paths, units and StationFormat to nearly every handler, so it must be
        /// set before the window loads.
        /// </summary>
        public LightningProject project { get; set; }
        /// <summary>
        /// Map point the user clicked; the station-label branch measures its position against the
        /// horizontal route and anchors the label there.
        /// </summary>
        public MapPoint labelPt { get; set; }
        /// <summary>
        /// Decides in cmdContinue_Click which follow-up window or action runs after an alignment is
        /// chosen.
        /// </summary>
        public Globals.SelectAlignmentSenderType SentFromTool { get; set; }
        /// <summary>
        /// Filled by GlobalFunctions.ReadAlignment when the selection changes and handed unchanged
        /// to the follow-up windows; null until a selection has loaded.
        /// </summary>
        private Polyline pRouteHorizontal { get; set; }
        private Polyline pRouteSlope { get; set; }
        private Polyline pRouteEquation { get; set; }
        /// <summary>
        /// Not written by cmdContinue_Click, which keeps the begin station in a local of the same
        /// name instead.
        /// </summary>
        public double dStart { get; set; }
        private DateTime FlashTime = DateTime.Now;
        /// <summary>
        /// Set true when activation or alignment loading throws, and reset to false after a
        /// successful LoadAlignments.
        /// </summary>
        private bool bError = false;
        /// <summary>
        /// Wires every button and lookup event in code; the Draw Centerline button is routed to
        /// cmdGeoExport_ClickAsync.
        /// </summary>
        public wndSelectAlignmentNew()
        {
            InitializeComponent();
            this.Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);
            this.Activated += wndSelectAlignment_Activated;
            this.Loaded += Window_Loaded;
            this.cmdOpenProject.Click += cmdOpenProject_Click;
            this.cboAlignment.PopupOpened += cboAlignment_PopupOpened;
            this.cboAlignment.SelectedIndexChanged += CboAlignment_SelectedIndexChanged;
            this.cmdClose.Click += cmdClose_Click;
            this.cmdContinue.Click += cmdContinue_Click;
            this.cmdDrawCenterline.Click += cmdGeoExport_ClickAsync;
            this.cboAlignment.Spin += CboAlignment_Spin;

        }

        /// <summary>
        /// Hands the project database path to the shell, so it opens in whatever program the
        /// operating system associates with that file type.
        /// </summary>
        private void cmdOpenProject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sDBPath = this.project.ProjectPath + this.project.MDBFile;
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = sDBPath;
                info.UseShellExecute = true;
                Process.Start(info);
            }
            catch (Exception)
            {
                string sDB = this.project.ProjectPath + " " + this.project.MDBFile;
                // Any failure to launch, such as a missing file or no associated program, ends up
                // here and shows the project name from txtProject.
                MessageBox.Show("Could not open " + this.txtProject.EditValue + ".  Please check the path.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Recomputes the button state on each activation, so Continue and Draw Centerline stay
        /// disabled until an alignment is selected.
        /// </summary>
        private void wndSelectAlignment_Activated(object sender, EventArgs e)
        {
            try
            {
                this.cmdContinue.IsEnabled = (this.cboAlignment.SelectedIndex > -1);
                this.cmdDrawCenterline.IsEnabled = (this.cboAlignment.SelectedIndex > -1);

            }
            catch (Exception ex)
            {
                bError = true;
                MessageBox.Show(ex.Message);
            }
            // Runs even after an exception, so the wait cursor left by LoadEverything is always
            // cleared once the window is activated.
            this.Cursor = Cursors.Arrow;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {

                // Both the alignment flash and the label and centerline drawing rely on
                // MapView.Active, so without a loaded map view the window warns and closes.
                if (MapView.Active == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You must be in a map view that has been loaded.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    this.Close();

                }
                // Exceptions from loading are swallowed here, so a failed load only shows the
                // messages raised inside LoadEverything or LoadAlignments.
                LoadEverything();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Resizes the drop-down grid's columns to fit their contents each time the list opens,
        /// because the columns come from whatever fields the Alignment table returns.
        /// </summary>
        private void cboAlignment_PopupOpened(object sender, RoutedEventArgs e)
        {
            try
            {

                DevExpress.Xpf.Grid.LookUp.LookUpEdit cbo = (DevExpress.Xpf.Grid.LookUp.LookUpEdit)sender;
                DevExpress.Xpf.Grid.TableView tv = (DevExpress.Xpf.Grid.TableView)cbo.GetGridControl().View;
                tv.BestFitColumns();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private async void CboAlignment_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // A cleared selection skips the read and only disables the buttons.
                if (this.cboAlignment.SelectedIndex > -1)
                {


                    DataRowView dr = (DataRowView)this.cboAlignment.SelectedItem;
                    int AID = (int)dr.Row["AID"];
                    DataTable dtS = new DataTable();

                    // Counts the alignment's Type 0 points from the Point table; the count only
                    // sizes the progress bar.
                    dtS = GlobalFunctions.QueryDataTable($"SELECT * FROM [Point] WHERE [AID] = {AID} AND [Type] = 0", "");

                    // With no matching rows iCnt becomes -1, and the unchecked cast to uint below
                    // turns that into 4294967295.
                    int iCnt = dtS.Rows.Count - 1;


                    var pProgress = new ProgressDialog("Reading Alignment...", "Cancelling...", (uint)(iCnt), false);
                    // Create the ProgressorSource
                    var status = new CancelableProgressorSource(pProgress);
                    // initialize the progress bar
                    status.Progressor.Max = (uint)(iCnt);
                    status.Progressor.Value = 0;
                    status.Message = "Loading Alignment...";

                    // Returns before the dialog is shown if cancellation has already been
                    // requested on the new token.
                    if (status.Progressor.CancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    pProgress.Show();


                    // ReadAlignment takes ref parameters, and properties cannot be passed by ref,
                    // so the three polylines are copied into locals, read, and then written back
                    // to the fields on the map thread.
                    await QueuedTask.Run(() =>
                    {
                        Polyline routeHorizontal = pRouteHorizontal;
                        Polyline routeSlope = pRouteSlope;
                        Polyline routeEquation = pRouteEquation;
                        GlobalFunctions.ReadAlignment(AID, ref routeHorizontal, ref routeSlope, ref routeEquation, status, pProgress);
                        pRouteHorizontal = routeHorizontal;
                        pRouteSlope = routeSlope;
                        pRouteEquation = routeEquation;
                        // Flashes only in a 2D map view; a scene view or a closed view skips the
                        // flash but keeps the loaded geometry.
                        if ((MapView.Active != null) && (MapView.Active.ViewingMode == ArcGIS.Core.CIM.MapViewingMode.Map))
                        {
                            FlashLine(pRouteHorizontal);

                        }

                    }, status.Progressor);

                    // Runs back on the UI thread after the await, so hiding the dialog and
                    // toggling the buttons touch WPF controls safely.
                    pProgress.Hide();
                    this.cmdContinue.IsEnabled = (this.cboAlignment.SelectedIndex > -1);
                    this.cmdDrawCenterline.IsEnabled = (this.cboAlignment.SelectedIndex > -1);


                }
                else
                {
                    this.cmdContinue.IsEnabled = (this.cboAlignment.SelectedIndex > -1);
                    this.cmdDrawCenterline.IsEnabled = (this.cboAlignment.SelectedIndex > -1);

                }


                this.cmdContinue.IsEnabled = (this.cboAlignment.SelectedIndex > -1);
                this.cmdDrawCenterline.IsEnabled = (this.cboAlignment.SelectedIndex > -1);


            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("There was an error selecting the alignment:  " + ex.Message);

            }
        }
        /// <summary>
        /// Tags the window "cancel" so a caller that checks Tag after closing can tell it apart
        /// from Continue.
        /// </summary>
        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "cancel";
            this.Close();
        }
        private void cmdContinue_Click(object sender, RoutedEventArgs e)
        {
            this.Tag = "continue";
            Globals.AlignmentType ATYPE = Globals.AlignmentType.Horizontal;
            // If there is no selected row or a column read fails, the empty catch below keeps the
            // defaults, AID -1, empty strings and begin station 0.
            DataRowView dr = (DataRowView)this.cboAlignment.SelectedItemValue;
            bool bMetric = (this.project.iUnits == 1);
            double dStart = 0;
            int AID = -1;
            string sEventID = "";
            string PipelineID = "";
            int iMatKey = -1;
            string sAlignmentName = "";
            int iProjectUnits = this.project.iUnits;

            try
            {
                AID = (int)dr.Row["AID"];
                sEventID = dr.Row["PIPELINEID"].ToString();
                PipelineID = sEventID;
                dStart = (double)dr["Beg_Station"];
                iMatKey = (int)dr.Row["MatKey"];

                sAlignmentName = dr.Row["Name"].ToString();
            }
            catch (Exception) { }

            try
            {
                // Set this one to the last used alignment
                GlobalFunctions.ExecuteCommand($"UPDATE [Alignment] SET [LastUsed] = -1 WHERE [AID] = {AID}", "");
                GlobalFunctions.ExecuteCommand($"UPDATE [Alignment] SET [LastUsed] = 0 WHERE [AID] <> {AID}", "");
            }
            catch (Exception) { }


            // Each branch closes this window before opening its follow-up window or queuing the
            // label work, so this window never stays open alongside the next one.
            if (SentFromTool == Globals.SelectAlignmentSenderType.AlignmentSheetTool || SentFromTool == Globals.SelectAlignmentSenderType.EditTilesTool)
            {
                this.Close();
                // Gets the selected alignment's IDs, begin station, default material and the three
                // loaded polylines; its geometry is only present if the selection change finished
                // reading.
                wndAlignmentSheetGeneration wndASG = new wndAlignmentSheetGeneration();
                wndASG.Owner = Application.Current.MainWindow;
                wndASG.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wndASG.ShowInTaskbar = true;

                wndASG.EventID = sEventID;
                wndASG.AID = AID;
                wndASG.dBeginStation = dStart;
                wndASG.iDefaultMaterial = iMatKey;
                wndASG.pRouteHorizontal = this.pRouteHorizontal;
                wndASG.pRouteSlope = this.pRouteSlope;
                wndASG.pRouteEquation = this.pRouteEquation;
                wndASG.sAlignmentName = sAlignmentName;
                wndASG.bMetricProjectUnits = (iProjectUnits == 1);
                wndASG.ProjID = this.project.ProjID;
                wndASG.sProject = this.project.ProjectName;
                wndASG.tbProjectName.Text = this.project.ProjectName;
                wndASG.txtSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;
                try
                {
                    // Fills in a default station format only when the project has none: with
                    // iUnits 1 (metric) it uses "0+000", otherwise "0+00".
                    if (String.IsNullOrEmpty(this.project.StationFormat))
                    {
                        wndASG.txtStationFormat.Text = ((bMetric) ? "0+000" : "0+00");
                        wndASG.txtStationFormat.EditValue = ((bMetric) ? "0+000" : "0+00");
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error setting station format:  " + ex.Message);
                }
                wndASG.LNXProj = project;
                this.Visibility = Visibility.Hidden;
                if (PipelineID.Length > 0)
                {
                    wndASG.PIPELINEID = PipelineID;
                }

                //Set the DB and Seed file location
                try
                {
                    // Overrides the seed file set above. For SQL storage the configured server
                    // name wins, then the last seed location if non-empty. Otherwise the last seed
                    // file is used only if it still exists on disk, and the box is cleared if not.
                    if (Properties.Settings.Default.DBTypeSQL)
                    {
                        if (!String.IsNullOrEmpty(Properties.Settings.Default.Server))
                        {
                            wndASG.txtSeedFile.Text = Properties.Settings.Default.Server;
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(Properties.Settings.Default.LastSeedFileLocation))
                                wndASG.txtSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;
                        }
                    }
                    else
                    {
                        if (System.IO.File.Exists(Properties.Settings.Default.LastSeedFileLocation))
                        {
                            Globals.ProgressBox.WriteLine("Seed file: " + Properties.Settings.Default.LastSeedFileLocation + ".");
                            wndASG.txtSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;
                        }
                        else
                        {
                            Globals.ProgressBox.WriteLine("No last used seed file found.");
                            wndASG.txtSeedFile.Text = "";
                        }

                    }

                    // The project box is filled only when the database file exists; otherwise a
                    // message is logged and the box keeps its default.
                    if (System.IO.File.Exists(this.project.ProjectPath + this.project.MDBFile))
                    {
                        Globals.ProgressBox.WriteLine("Using project found in " + this.project.ProjectPath + this.project.MDBFile);
                        wndASG.txtProject.Text = this.project.ProjectPath + this.project.MDBFile;
                    }
                    else
                    {
                        Globals.ProgressBox.WriteLine("No project file was not found.");

                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    this.Close();
                    return;
                }


                // Load the cad seed preview data
                GlobalFunctions.LoadAllTextStyles();

                // Maps the stored geometry type to an alignment type: a 2D polyline gives
                // Horizontal, a 3D polyline gives Slope, and any other text keeps Horizontal. A
                // null EType leaves the sheet window's own ATYPE untouched.
                if (dr.Row["EType"] != System.DBNull.Value)
                {
                    if (dr.Row["EType"].ToString() == "esriGeometry2DPolyline")
                    {
                        ATYPE = Globals.AlignmentType.Horizontal;
                    }
                    else if (dr.Row["EType"].ToString() == "esriGeometry3DPolyline")
                    {
                        ATYPE = Globals.AlignmentType.Slope;
                    }
                    wndASG.ATYPE = ATYPE;
                }

                // Set the project location
                if (Properties.Settings.Default.DBTypeSQL)
                {
                    Globals.ProgressBox.WriteLine("SQL Server Project Location: " + this.project.ProjectPath + ").");
                    wndASG.sProjectLocation = this.project.ProjectPath;
                }
                else
                {
                    Globals.ProgressBox.WriteLine("Project Database Location: " + this.project.ProjectPath + " " + this.project.MDBFile);
                    wndASG.sProjectLocation = this.project.ProjectPath + this.project.MDBFile;
                }

                // Load the style
                try
                {
                    Globals.ProgressBox.WriteLine("Loading Style " + this.project.StyleName + ".");
                    wndASG.tbStyleName.Text = this.project.StyleName;
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"Error Loading Style {this.project.StyleName}. ({ex.Message}).");
                }

                // Forces a full garbage collection just before the sheet-generation window is
                // shown.
                GC.Collect();


                wndASG.Show();

            }
            else if (SentFromTool == Globals.SelectAlignmentSenderType.FTTablesTool)
            {
                this.Close();
                wndFTSubcodes wndFTS = new wndFTSubcodes();
                wndFTS.AID = AID;
                wndFTS.project = this.project;
                wndFTS.Owner = Application.Current.MainWindow;
                wndFTS.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wndFTS.Show();
            }
            else if (SentFromTool == Globals.SelectAlignmentSenderType.CalculateStationTool)
            {
                this.Close();
                wndCalcStationing wndCS = new wndCalcStationing();
                wndCS.AID = AID;
                wndCS.project = this.project;
                wndCS.pRouteHorizontal = this.pRouteHorizontal;
                wndCS.pRouteSlope = this.pRouteSlope;
                wndCS.pRouteEquation = this.pRouteEquation;
                wndCS.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wndCS.Show();
            }
            else if (SentFromTool == Globals.SelectAlignmentSenderType.LabelStationTool)    //LabelStationTool
            {
                this.Close();

                Map map = MapView.Active.Map;
                // The task is not awaited; the label is built on the map thread after this window
                // has already closed.
                QueuedTask.Run(() =>
                               {
                                   string strLayerName = "Station Labels";

                                   // Reuses the "Station Labels" graphics layer if one exists, so
                                   // repeated labels gather in a single layer, and creates it in
                                   // the captured map otherwise.
                                   GraphicsLayer graphicsLayer = MapView.Active.Map.GetLayersAsFlattenedList().OfType<GraphicsLayer>().Where(x => x.Name == strLayerName).FirstOrDefault();
                                   if (graphicsLayer == null)
                                   {
                                       GraphicsLayerCreationParams gLayerCreatParams = new GraphicsLayerCreationParams
                                       {
                                           Name = strLayerName
                                       };
                                       graphicsLayer = LayerFactory.Instance.CreateLayer<GraphicsLayer>(gLayerCreatParams, map);
                                   }


                                   graphicsLayer.ClearSelection();

                                   CIMSolidStroke callUpStroke = new CIMSolidStroke();
                                   ArcGIS.Core.CIM.CIMColor haloColor = ColorFactory.Instance.CreateRGBColor(115, 175, 255, 50);
                                   CIMPolygonSymbol haloSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(haloColor, SimpleFillStyle.Solid);
                                   CIMPointSymbol pointSymbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(150, 200, 255, 90), 12, SimpleMarkerStyle.Circle);
                                   CIMTextSymbol textSymbol = SymbolFactory.Instance.ConstructTextSymbol(ColorFactory.Instance.BlackRGB, 11, "Arial", "Bold");
                                   textSymbol.HaloSymbol = haloSymbol;
                                   textSymbol.HaloSize = .75;

                                   // Only the first part of the route is searched, and the nearest
                                   // segment's direction sets the label orientation.
                                   var nearest = GeometryEngine.Instance.NearestPoint(this.pRouteHorizontal, this.labelPt);
                                   ArcGIS.Core.Geometry.LineSegment segment = this.pRouteHorizontal.Parts.First()[nearest.SegmentIndex.Value] as ArcGIS.Core.Geometry.LineSegment;
                                   // Turns the segment angle from radians to degrees and adds 90
                                   // to point the callout across the route; a segment heading east
                                   // (0 rad) gives 90, so the callout runs north.
                                   double Rotation = (float)((float)segment.Angle * (180.0 / Math.PI) + 90.0);

                                   double routePosition = 0;
                                   double offSet = 0;
                                   // routePosition is the distance along the horizontal route to
                                   // the label point's projection, without extending past the
                                   // ends; offset and side are not used afterward.
                                   GeometryEngine.Instance.QueryPointAndDistance(this.pRouteHorizontal, SegmentExtensionType.NoExtension, this.labelPt, AsRatioOrLength.AsLength, out routePosition, out offSet, out LeftOrRightSide whichSide);
                                   MapPoint pPointOnClose = GeometryEngine.Instance.QueryPoint(this.pRouteHorizontal, SegmentExtensionType.NoExtension, routePosition, AsRatioOrLength.AsLength);
                                   // Places the text 200 units of the route's spatial reference
                                   // away from the on-route point, in the perpendicular direction
                                   // computed above.
                                   MapPoint pPointCalloutEnd = GeometryEngine.Instance.ConstructPointFromAngleDistance(pPointOnClose, Rotation * Math.PI / 180.0, 200, this.pRouteHorizontal.SpatialReference);
                                   double Horizpos, Horizstation, Vertpos, Equationpos;
                                   Horizpos = Horizstation = Vertpos = Equationpos = 0;
                                   // Converts the along-route distance into the horizontal
                                   // station, slope position and equation station that are printed
                                   // below.
                                   GlobalFunctions.GetMeasureAtDistance(routePosition, this.pRouteHorizontal, this.pRouteSlope, this.pRouteEquation, ref Horizstation, ref Vertpos, ref Equationpos, ref Horizpos, AID, ATYPE);
                                   // StationFormat is a custom numeric format in which '+' is a
                                   // literal, so 1234.5 formatted with "0+00" rounds to 1235 and
                                   // prints as "12+35".
                                   string strHText = Horizstation.ToString(this.project.StationFormat);
                                   string strSText = Vertpos.ToString(this.project.StationFormat);
                                   string strEText = Equationpos.ToString(this.project.StationFormat);
                                   string strText = $"H: {strHText}\nS: {strSText}\nE: {strEText}";

                                   CIMBalloonCallout callout = new CIMBalloonCallout();
                                   callout.BalloonStyle = BalloonCalloutStyle.Rectangle;
                                   CIMPolygonSymbol polyBallon = null;


                                   // Defines the black, 1 pt, round-capped outline used as the
                                   // stroke of the balloon and dart background.
                                   callUpStroke.CapStyle = LineCapStyle.Round;
                                   callUpStroke.Color = ColorFactory.Instance.BlackRGB;
                                   callUpStroke.JoinStyle = LineJoinStyle.Round;
                                   callUpStroke.Width = 1;

                                   // Create simple polygon with fill for background symbol
                                   polyBallon = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.WhiteRGB, SimpleFillStyle.Solid, callUpStroke);
                                   polyBallon.SetOutlineColor(ColorFactory.Instance.BlackRGB);
                                   polyBallon.SetColor(ColorFactory.Instance.WhiteRGB);
                                   polyBallon.AngleAlignment = AngleAlignment.Map;
                                   // Apply the symbols and settings to balloon callout
                                   callout.Margin = new CIMTextMargin { Left = 2.5, Right = 2.5, Bottom = 2, Top = 2 };
                                   callout.BackgroundSymbol = polyBallon;
                                   // The balloon is a white rectangle with a black outline, and
                                   // its dart uses the same polygon symbol, so the pointer matches
                                   // the box.
                                   callout.LeaderOffset = 40;
                                   callout.LeaderTolerance = 1;
                                   callout.UseDartSymbol = true;
                                   callout.DartSymbol = polyBallon;
                                   callout.UseFixedDartWidth = false;
                                   textSymbol.Callout = callout;
                                   // Turns the text 180 degrees from the callout direction; with a
                                   // rotation of 90 the text angle is -90.
                                   textSymbol.Angle = Rotation - 180;

                                   CIMLeaderPoint myLeaderPoint = new CIMLeaderPoint();
                                   myLeaderPoint.Point = this.labelPt;


                                   CIMTextGraphic textElm = new CIMTextGraphic();
                                   textElm.Text = strText;
                                   textElm.Placement = ArcGIS.Core.CIM.Anchor.CenterPoint;
                                   textElm.Symbol = textSymbol.MakeSymbolReference();
                                   // The text box sits at the offset point while its leader points
                                   // back to the spot on the route, not to the clicked point.
                                   textElm.Shape = pPointCalloutEnd;
                                   textElm.Leaders = new CIMLeader[] { new CIMLeaderPoint { Point = pPointOnClose } };



                                   // Adds the translucent circle marker at the on-route point
                                   // first, then the callout text.
                                   graphicsLayer.AddElement(pPointOnClose, pointSymbol, "");
                                   graphicsLayer.AddElement(textElm, "", true);

                               });
            }
        }
        /// <summary>
        /// The Draw Centerline button runs this; it adds the horizontal route to a new graphics
        /// layer named after the selected alignment.
        /// </summary>
        private void cmdGeoExport_ClickAsync(object sender, RoutedEventArgs e)
        {
            try
            {
                Map map = MapView.Active.Map;

                DataRowView dr = (DataRowView)this.cboAlignment.SelectedItemValue;

                // Stops for any map that is not a 2D map, for example a scene.
                if (map.MapType != MapType.Map) { return; }
                string strLayerName = dr.Row["Name"].ToString();

                QueuedTask.Run(() =>
                {

                    CIMSolidStroke polyBackOutline = new CIMSolidStroke
                    {
                        Color = ColorFactory.Instance.WhiteRGB,
                        CapStyle = LineCapStyle.Butt,
                        JoinStyle = LineJoinStyle.Bevel,
                        Width = 3
                    };

                    CIMSolidStroke polyRouteOutline = new CIMSolidStroke
                    {
                        Color = ColorFactory.Instance.BlackRGB,
                        CapStyle = LineCapStyle.Butt,
                        JoinStyle = LineJoinStyle.Bevel,
                        Width = 1.5
                    };


                    // The first symbol layer draws on top, so the 1.5 pt black line sits over a 3
                    // pt white line and appears with a white edge.
                    CIMSymbolLayer[] lines = new CIMSymbolLayer[2] { polyRouteOutline, polyBackOutline };
                    CIMLineSymbol ls = new CIMLineSymbol() { SymbolLayers = lines };
                    CIMLineGraphic lineGraphic = new CIMLineGraphic { Line = this.pRouteHorizontal, Symbol = ls.MakeSymbolReference() };

                    // Creates a new layer on every click without checking for an existing one, so
                    // repeated clicks add more layers with the same name.
                    GraphicsLayer createdLayer = LayerFactory.Instance.CreateLayer<GraphicsLayer>(new GraphicsLayerCreationParams { Name = strLayerName }, map);
                    createdLayer.AddElement(lineGraphic, "", true);


                });

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error:  " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Marks spin events as handled so that spinning on the lookup does not step through the
        /// alignments and start a fresh geometry read.
        /// </summary>
        private void CboAlignment_Spin(object sender, DevExpress.Xpf.Editors.SpinEventArgs e)
        {
            e.Handled = true;
        }


        /// <summary>
        /// Loads only when a project connection string is configured; otherwise the window's
        /// visibility is left unchanged and the wait cursor stays until the next activation.
        /// </summary>
        public void LoadEverything()
        {
            try
            {
                this.Cursor = Cursors.Wait;


                if (Properties.Settings.Default.ProjectConnectionString.Length > 0)
                {
                    this.txtProject.Text = project.ProjectName;
                    LoadAlignments();

                    this.Cursor = Cursors.Arrow;
                    this.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Binds the project's alignments, sorted by name, to the lookup, showing Name and keying
        /// on AID.
        /// </summary>
        public void LoadAlignments()
        {
            try
            {
                this.Cursor = Cursors.Wait;


                DataTable dtA = GlobalFunctions.QueryDataTable($"Select * FROM [Alignment] WHERE [ProjID] = {project.ProjID} ORDER BY [Name]", "");
                this.cboAlignment.ItemsSource = dtA.DefaultView;
                this.cboAlignment.DisplayMember = "Name";
                this.cboAlignment.ValueMember = "AID";
                this.cboAlignment.AutoComplete = true;
                try
                {
                    var grid = this.cboAlignment.GetGridControl();
                    // Both 1 and -1 count as last used; the row is restored only when exactly one
                    // row matches, so zero or several marked rows leave the list unselected.
                    var matches = dtA.Select("LastUsed = 1 or LastUsed = -1");
                    if (matches.Length == 1)
                    {
                        try
                        {
                            // An unsorted, unfiltered DefaultView lists rows in table order, so
                            // the row's index in the table is also its index in the lookup.
                            this.cboAlignment.SelectedIndex = dtA.Rows.IndexOf(matches[0]);
                        }
                        catch (Exception) { }
                    }
                }
                catch (Exception) { }

                this.bError = false;
            }
            catch (Exception ex)
            {
                this.bError = true;
                MessageBox.Show("Error loading alignments: \n\n " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Resets the cursor whether loading succeeded or failed.
                this.Cursor = Cursors.Arrow;
            }
        }

        #region geoproc
        /// <summary>
        /// Shows the geometry as a temporary map overlay for half a second, then removes it; a null
        /// geometry is ignored.
        /// </summary>
        private void FlashLine(ArcGIS.Core.Geometry.Geometry geo)
        {
            if (geo != null)
            {
                try
                {
                    ArcGIS.Core.CIM.CIMStroke strokeBeg = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 5, SimpleLineStyle.Solid);
                    ArcGIS.Core.CIM.CIMStroke strokeEnd = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.CreateRGBColor(255, 255, 0, 100), 3.5, SimpleLineStyle.Solid);
                    // The first symbol layer draws on top, so the 3.5 pt translucent yellow stroke
                    // shows over the 5 pt black stroke.
                    ArcGIS.Core.CIM.CIMLineSymbol lineSym = new ArcGIS.Core.CIM.CIMLineSymbol() { SymbolLayers = new ArcGIS.Core.CIM.CIMSymbolLayer[2] { strokeEnd, strokeBeg } };

                    var red = MappingExtensions.AddOverlay(MapView.Active, geo, lineSym.MakeSymbolReference());
                    // The sleep blocks the calling thread, which is the map thread when called
                    // from the selection handler, and the overlay stays only until it is disposed.
                    System.Threading.Thread.Sleep(500);
                    red.Dispose();

                }
                catch (Exception) { }

            }
        }
        #endregion

    }
}
