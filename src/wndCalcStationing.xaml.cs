/*
 * Writes route station values into the fields of a layer that the user picks in the map, measuring
 * each feature against route polylines that the window is given. The radio buttons reset the field
 * boxes and fill the layer box with layers of the matching geometry kind. Choosing a layer fills
 * the field boxes with that layer's editable fields. Continue reads the station kind (horizontal,
 * slope or equation, coded 0, 1 or 2), builds a query filter for the chosen mode and runs one
 * DoWork method on the ArcGIS Pro main thread (QueuedTask). Each DoWork method walks a row cursor,
 * projects the feature into the horizontal route's spatial reference, converts positions along the
 * route into stations through GlobalFunctions, stores the row, and steps a cancelable progressor.
 * The route polylines, AID and ATYPE are read by the work methods but are not assigned in this
 * file.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndCalcStationing.xaml
    /// </summary>
    public partial class wndCalcStationing : Window
    {
        public LightningProject project { get; set; }
        public Polyline pRouteline { get; set; }
        public FeatureLayer pOriginalRouteLayer { get; set; }
        /// <summary>
        /// The route that every feature is measured against. Its spatial reference is the one each
        /// feature shape is projected into, and Continue does nothing at all while it is null.
        /// </summary>
        public Polyline pRouteHorizontal { get; set; }
        /// <summary>
        /// Route used for slope stations. DoWorkPolygons intersects polygons with it, and the point
        /// and line-event methods measure positions on it directly.
        /// </summary>
        public Polyline pRouteSlope { get; set; }
        /// <summary>
        /// Route used for equation stations, handled the same way as pRouteSlope.
        /// </summary>
        public Polyline pRouteEquation { get; set; }
        /// <summary>
        /// Starts at -1 and is passed unchanged to GlobalFunctions.GetMeasureAtDistance by the
        /// polyline and polygon work methods.
        /// </summary>
        public int AID { get; set; } = -1;
        /// <summary>
        /// Passed to GetMeasureAtDistance only by DoWorkPolylines; DoWorkPolygons always passes
        /// Globals.AlignmentType.Horizontal.
        /// </summary>
        public Globals.AlignmentType ATYPE { get; set; }
        public string Units { get; set; }
        /// <summary>
        /// Attaches every event handler after InitializeComponent. Checked events raised while the
        /// XAML is still loading therefore reach no handler, and the first layer list is filled
        /// from Window_Loaded instead.
        /// </summary>
        public wndCalcStationing()
        {
            InitializeComponent();
            // Converts the embedded resource image into an ImageSource so it can serve as the
            // window icon.
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);
            Loaded += Window_Loaded;
            cmdClose.Click += cmdClose_Click;
            cmdContinue.Click += cmdContinue_Click;
            radPoint.Checked += this.rdopoint_Checked;
            radPolylineCrossings.Checked += this.rdolinecrossing_Checked;
            radPolygonCrossings.Checked += this.rdopolygon_Checked;
            radlineEvents.Checked += this.rdoLineEvent_Checked;
            chkoffset.Checked += this.chkoffset_Checked;
            chkoffset.Unchecked += this.chkoffset_Unchecked;
            cbolayers.SelectedIndexChanged += cbolayers_SelectedIndexChanged;
        }

        /// <summary>
        /// Sets the units label from the active map and then sets up the dialog for point layers.
        /// This runs once the window is loaded, so populateLayerBox passes its IsLoaded check at
        /// this point.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var pMap = ArcGIS.Desktop.Mapping.MapView.Active.Map;
                var sr = ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference;
                // A geographic (unprojected) spatial reference leaves the units label as it is.
                if (sr.IsProjected)
                {
                    // The unit of a projected spatial reference is linear, so the cast succeeds
                    // there; the UnitType test is kept as a further check.
                    var pUnit = (LinearUnit)sr.Unit;
                    if (pUnit.UnitType == UnitType.Linear)
                    {
                        // The unit name is upper-cased before it is compared. For example "Meters"
                        // becomes "METERS" and matches, while an international foot, whose name is
                        // not FOOT_US, matches neither branch and leaves the label unchanged.
                        if (pUnit.Name.ToString().ToUpper() == "METERS")
                        {
                            txtUnits.Content = "Meters";
                        }
                        else if (pUnit.Name.ToString().ToUpper() == "FOOT_US")
                        {
                            txtUnits.Content = "Feet";
                        }
                    }

                }
                // Called with null arguments because the handler uses neither of them. It sets up
                // point mode and fills the layer box whether or not radPoint is the checked
                // button.
                rdopoint_Checked(null, null);
            }
            catch (Exception ex)
            {
                // Load errors are only written to the progress box; the window still opens.
                Globals.ProgressBox.WriteLine(@"Error while loading window:  " + ex.ToString(), false);
            }
        }
        /// <summary>
        /// Point mode: a single station field, and only point layers in the layer box.
        /// </summary>
        private void rdopoint_Checked(object sender, RoutedEventArgs e)
        {
            configureCalcType(1);
            populateLayerBox(cbolayers, ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint);

        }
        /// <summary>
        /// Line-crossing mode: a single station field, and polyline layers.
        /// </summary>
        private void rdolinecrossing_Checked(object sender, RoutedEventArgs e)
        {
            configureCalcType(2);
            populateLayerBox(cbolayers, ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline);
        }
        /// <summary>
        /// Polygon mode: begin and end station fields, and polygon layers.
        /// </summary>
        private void rdopolygon_Checked(object sender, RoutedEventArgs e)
        {
            configureCalcType(3);
            populateLayerBox(cbolayers, ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolygon);
        }
        /// <summary>
        /// Line-event mode uses the begin/end field layout of mode 3 but lists polyline layers, the
        /// same layers as line-crossing mode.
        /// </summary>
        private void rdoLineEvent_Checked(object sender, RoutedEventArgs e)
        {
            configureCalcType(3);
            populateLayerBox(cbolayers, ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline);
        }
        /// <summary>
        /// Clears every combo box and the text typed in it, then sets up the station-field controls
        /// for the mode. Any mode value other than 3 gives the single-field layout. The offset
        /// controls are not changed here, so their enabled state carries over from the checkbox.
        /// </summary>
        private void configureCalcType(int whichtype)
        {
            try
            {
                // The end-station controls are disabled first so that only mode 3 turns them back
                // on below.
                lblendstation.IsEnabled = false;
                cboEndStationField.IsEnabled = false;
                cboBeginStationfield.Items.Clear();
                cboEndStationField.Items.Clear();
                // Clearing the layer items drops the current selection. The caller then refills
                // the list through populateLayerBox.
                cbolayers.Items.Clear();
                cbolayers.Text = "";
                cboBeginStationfield.Text = "";
                cboEndStationField.Text = "";

                // Mode 3 covers both polygon crossings and line events, and both write a begin and
                // an end station.
                if (whichtype == 3)//polygons/lines
                {
                    lblBeginStation.Content = "Begin Station Field";
                    lblendstation.IsEnabled = true;
                    cboEndStationField.IsEnabled = true;
                }
                else
                {
                    lblBeginStation.Content = "Station Field";
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Enables the offset field picker. Continue reads cboOffsetField's selection whether or
        /// not this box is checked.
        /// </summary>
        private void chkoffset_Checked(object sender, RoutedEventArgs e)
        {
            lbloffset.IsEnabled = true;
            cboOffsetField.IsEnabled = true;

        }
        /// <summary>
        /// Disables the offset picker but does not clear its selection.
        /// </summary>
        private void chkoffset_Unchecked(object sender, RoutedEventArgs e)
        {
            lbloffset.IsEnabled = false;
            cboOffsetField.IsEnabled = false;
        }
        /// <summary>
        /// Resets the field selections so that field names from the previous layer cannot be sent
        /// to the work methods. It then reloads the field lists for the new layer.
        /// </summary>
        private void cbolayers_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            
            try
            {
              
                cboBeginStationfield.SelectedIndex = -1;
                cboEndStationField.SelectedIndex = -1;
                cboOffsetField.SelectedIndex = -1;
                string sLayer = "";
                // The index is -1 after the items are cleared (for example when the mode changes),
                // and in that case there is nothing to load.
                if (cbolayers.SelectedIndex > -1)
                {
                    sLayer = cbolayers.SelectedItem.ToString();
                }
                else
                {
                    return;
                }

                populateFields(sLayer);
            }
            catch (Exception exptc)
            {
                Globals.ProgressBox.WriteLine("An error occured while selecting a layer.  " + exptc.Message, false);
            }
        }


        /// <summary>
        /// Checks the inputs, works out the station kind and the layer, then runs the work method
        /// for the checked mode on QueuedTask. A missing layer, a missing begin field or a null
        /// horizontal route ends the method without any message.
        /// </summary>
        private async void cmdContinue_Click(object sender, RoutedEventArgs e)
        {
            if (cbolayers.SelectedIndex == -1)
            {
                return;
            }
            if (cboBeginStationfield.SelectedIndex == -1)
            {
                return;
            }

            // Stays -1 if no stationing radio button is checked. That value matches none of the
            // iType branches in the work methods, so they write whatever their station variable
            // already held.
            int iType = -1;
            if (radStationingHorizontal.IsChecked.Value)
            {
                iType = 0; //horizontal
            }
            else if (radStationingSlope.IsChecked.Value)
            {
                iType = 1; // slope
            }
            else if (radStationingEquation.IsChecked.Value)
            {
                iType = 2; //equations
            }

            // stationField and beginStationField both come from cboBeginStationfield. Point and
            // line-crossing modes use the first, polygon and line-event modes use the begin/end
            // pair.
            string sLayer = cbolayers.SelectedItem.ToString();
            string stationField = cboBeginStationfield.SelectedItem.ToString();
            string beginStationField = "";
            string endStationField = "";
            if (cboBeginStationfield.SelectedIndex > -1)
            {
                beginStationField = cboBeginStationfield.SelectedItem.ToString();
            }
            // endStationField stays empty when no end field is chosen.
            if (cboEndStationField.SelectedIndex > -1)
            {
                endStationField = cboEndStationField.SelectedItem.ToString();
            }

            try
            {
                

                //*************    FIND THE LAYER   *********************
                var map = ArcGIS.Desktop.Mapping.MapView.Active.Map;
                // Looks the layer up in the active map by the name shown in the combo box; if no
                // layer is found, the method returns quietly.
                FeatureLayer flayer = GlobalFunctions.FindLayerByName(map, sLayer);
                if (flayer == null)
                {
                    return;
                }

                try
                {
                    // Opening the feature class on the main thread and disposing it at once checks
                    // that the data source can be reached. An exception here is reported and ends
                    // the run before any query, dialog or cursor is created.
                    await QueuedTask.Run((() =>
                    {
                        using (var fc = flayer.GetFeatureClass())
                        {

                        }


                    }), System.Threading.Tasks.TaskCreationOptions.None);
                }
                catch (Exception exget)
                {
                    Globals.ProgressBox.WriteLine("Error getting feature class for " + flayer.Name + ").  " + exget.Message, false);
                    System.Windows.MessageBox.Show("Error getting feature class for " + flayer.Name + ".  " + exget.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // Every mode below measures against pRouteHorizontal, so a null route means none
                // of them runs.
                if (this.pRouteHorizontal != null)
                {
                    //*************    POINTS   *********************
                    if (radPoint.IsChecked.Value)
                    {
                        // Point mode searches for points that fall inside a buffer around the
                        // route. iOffs is the buffer distance in whole units.
                        int iOffs = 1;
                        string offsetField = "";
                        // An empty offsetField tells DoWorkPoints and DoWorkPointEvents to skip
                        // writing the perpendicular offset.
                        if (cboOffsetField.SelectedIndex > -1)
                        {
                            offsetField = cboOffsetField.SelectedItem.ToString();
                        }
                        else
                        {
                            offsetField = "";
                        }

                        iOffs = 1;
                        try
                        {
                            // Convert.ToInt32 rounds to the nearest integer, with halves going to
                            // the even number. For example 2.6 gives 3 and 2.5 gives 2. A null
                            // EditValue converts to 0, so it reaches the warning and stops the
                            // run.
                            if (System.Convert.ToInt32(numOffset.EditValue) > 0)
                            {
                                iOffs = System.Convert.ToInt32(numOffset.EditValue);
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("You must have an offset value for point layers.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                return;
                            }

                        }
                        catch (Exception)
                        {
                            // A value that cannot be converted falls back to a buffer distance of
                            // 1 instead of stopping the run.
                            iOffs = 1;
                        }

                        Geometry g = null;

                        try
                        {

                            // The buffer distance is in the units of the route's spatial
                            // reference. With a route in feet and an offset of 50, the polygon
                            // covers everything within 50 feet of the route.
                            g = GeometryEngine.Instance.Buffer(pRouteHorizontal, iOffs);

                        }
                        catch (Exception exbuffer)
                        {
                            // If buffering fails, the error is logged, g stays null, and the query
                            // below is still built with it.
                            Globals.ProgressBox.WriteLine("Error creating buffer polygon: " + exbuffer.Message, false);
                        }




                        try
                        {

                            SpatialQueryFilter pQF = new SpatialQueryFilter();
                            pQF.FilterGeometry = g;

                            // Contains selects only features that lie inside the buffer polygon,
                            // so points farther than iOffs from the route are not touched.
                            pQF.SpatialRelationship = SpatialRelationship.Contains;
                            // Copying the layer's definition query into the filter keeps features
                            // that the layer hides out of the count and the edits.
                            if (flayer.ActiveDefinitionQuery != null && flayer.ActiveDefinitionQuery.WhereClause.Length > 0)
                            {
                                pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                            }

                            // The dialog is created with a maximum of 0 because the count is not
                            // known yet. cps.Max is set from the real count inside the main-thread
                            // block.
                            long featureCount = 0;
                            var pProgress = new ProgressDialog("Calculating stations for layer " + flayer.Name + ". Please Wait...", "Cancelling...", (uint)featureCount, false);
                            var cps = new CancelableProgressorSource(pProgress);

                            await QueuedTask.Run((() =>
                            {
                                // The data connection type picks the work method: route-event and
                                // XY-event layers go to DoWorkPointEvents, and any other layer
                                // goes to DoWorkPoints.
                                CIMDataConnection dc = flayer.GetDataConnection();
                                using (var fc = flayer.GetFeatureClass())
                                {
                                    // A layer that cannot be edited gets a logged message and a
                                    // message box, and no rows are counted or written.
                                    if (flayer.IsEditable == true)
                                    {

                                        if (dc is CIMRouteEventDataConnection)
                                        {
                                            // The count uses the same filter the work method
                                            // searches with, so the progressor maximum matches the
                                            // rows that method visits.
                                            featureCount = fc.GetCount(pQF);
                                            pProgress.Show();
                                            cps.Value = 0;
                                            cps.Max = (uint)featureCount;
                                            // The work method runs inside this same QueuedTask and
                                            // is given the progressor source created above, so it
                                            // steps this dialog and checks its cancellation.
                                            DoWorkPointEvents(flayer, stationField, offsetField, iType, pQF, cps, featureCount);
                                            if (pProgress != null)
                                            {
                                                pProgress.Hide();
                                            }
                                        }
                                        else if (dc is CIMXYEventDataConnection)
                                        {
                                            featureCount = fc.GetCount(pQF);
                                            pProgress.Show();
                                            cps.Value = 0;
                                            cps.Max = (uint)featureCount;
                                            DoWorkPointEvents(flayer, stationField, offsetField, iType, pQF, cps, featureCount);
                                            if (pProgress != null)
                                            {
                                                pProgress.Hide();
                                            }
                                        }
                                        else
                                        {

                                            featureCount = fc.GetCount(pQF);
                                            pProgress.Show();
                                            cps.Value = 0;
                                            cps.Max = (uint)featureCount;
                                            DoWorkPoints(flayer, stationField, offsetField, iType, pQF, cps, featureCount);
                                            if (pProgress != null)
                                            {
                                                pProgress.Hide();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Globals.ProgressBox.WriteLine(flayer.Name + " is not editable.  It may have changes that should be saved before continuing.", false);
                                        System.Windows.MessageBox.Show(flayer.Name + " is not editable.  It may have changes that should be saved before continuing.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);

                                    }
                                }
                            }), System.Threading.Tasks.TaskCreationOptions.None);
                            // Hides the dialog after the task has finished, including the
                            // non-editable case where it was never shown.
                            pProgress.Hide();
                        }
                        catch (Exception exp)
                        {
                            MessageBox.Show("Error calculating for point layer " + flayer.Name + ":  " + exp.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else if (radPolylineCrossings.IsChecked.Value)   //******************    LINE CROSSINGS  *****************
                    {
                        try
                        {
                            SpatialQueryFilter pQF = new SpatialQueryFilter();
                            // Line-crossing mode filters on the route itself, not on a buffer, so
                            // only lines that touch or cross the horizontal route are processed.
                            pQF.FilterGeometry = this.pRouteHorizontal;
                            pQF.SpatialRelationship = SpatialRelationship.Intersects;
                            if (flayer.ActiveDefinitionQuery != null && flayer.ActiveDefinitionQuery.WhereClause.Length > 0)
                            {
                                pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                            }

                            // DoWorkPolylines reads geometry and stores rows, so the whole method
                            // runs on the main thread.
                            await QueuedTask.Run((() =>
                            {
                                DoWorkPolylines(flayer, stationField, iType, pQF);
                            }), System.Threading.Tasks.TaskCreationOptions.None);
                        }
                        catch (Exception expl)
                        {
                            MessageBox.Show("Error calculating for polyline layer " + flayer.Name + ":  " + expl.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }

                    //*************    POLYGONS   *********************
                    else if (radPolygonCrossings.IsChecked.Value)
                    {
                        try
                        {
                            SpatialQueryFilter pQF = new SpatialQueryFilter();
                            // Polygon mode likewise keeps only polygons that the horizontal route
                            // intersects.
                            pQF.FilterGeometry = this.pRouteHorizontal;
                            pQF.SpatialRelationship = SpatialRelationship.Intersects;

                            if (flayer.ActiveDefinitionQuery != null && flayer.ActiveDefinitionQuery.WhereClause.Length > 0)
                            {
                                pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                            }

                            await QueuedTask.Run((() =>
                            {
                                // The begin and end fields receive the stations where the route
                                // enters and leaves each polygon.
                                DoWorkPolygons(flayer, beginStationField, endStationField, iType, pQF);
                            }), System.Threading.Tasks.TaskCreationOptions.None);



                        }
                        catch (Exception expp)
                        {
                            MessageBox.Show("Error calculating for polygon layer " + flayer.Name + ":  " + expp.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                    }

                    //*************    LINEs   *********************
                    else if (radlineEvents.IsChecked.Value)
                    {
                        try
                        {
                            await QueuedTask.Run((() =>
                            {
                                // Line-event mode builds a plain attribute filter inside the
                                // main-thread block. There is no spatial restriction, so every
                                // feature allowed by the definition query (or by the selection) is
                                // processed.
                                QueryFilter pQF = new QueryFilter();

                                if (flayer.ActiveDefinitionQuery != null && flayer.ActiveDefinitionQuery.WhereClause.Length > 0)
                                {
                                    pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                                }

                                DoWorkLineEvent(flayer, beginStationField, endStationField, iType, pQF);
                            }), System.Threading.Tasks.TaskCreationOptions.None);



                        }
                        catch (Exception expp)
                        {
                            MessageBox.Show("Error calculating for polygon layer " + flayer.Name + ":  " + expp.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors raised outside the per-mode handlers, such as a failed layer
                // lookup.
                System.Windows.MessageBox.Show("There was an error calculating the stations for layer " + sLayer + ":  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Writes, for each polyline that crosses the route, the station of its crossing point. It
        /// must be called on the main thread. It owns its progress dialog and shows a summary
        /// message when it finishes.
        /// </summary>
        private void DoWorkPolylines(FeatureLayer flayer, string stationField, int iType, SpatialQueryFilter pQF)
        {
            RowCursor pc = null;
            long featureCount = 0;
            long objectId = 0;
            var pProgress = new ProgressDialog("Calculating stations for layer " + flayer.Name + ". Please Wait...", "Cancelling...", (uint)featureCount, false);
            var cps = new CancelableProgressorSource(pProgress);
            using (var fc = flayer.GetFeatureClass())
            {
                using (Selection sel = flayer.GetSelection())
                {
                    // A selection on the layer limits the run to selected features. In that case
                    // featureCount is the number of selected features, not the number that also
                    // pass pQF, and both the progressor maximum and the completion message use
                    // that figure.
                    if (sel.GetCount() > 0)
                    {

                        featureCount = sel.GetCount();
                        // A non-recycling cursor hands out a separate Row object for each feature,
                        // so each one can be edited, stored and disposed on its own.
                        pc = sel.Search(pQF, false);
                    }
                    else
                    {
                        featureCount = fc.GetCount(pQF);
                        pc = fc.Search(pQF, false);
                    }
                    cps.Value = 0;
                    cps.Max = (uint)featureCount;
                }
                pProgress.Show();

                using (pc)
                {
                    try
                    {

                        while (pc.MoveNext())
                        {
                            using (Row row = pc.Current)
                            {
                                if (row == null)
                                {
                                    continue;
                                }

                                using (Feature feat = (Feature)row)
                                {

                                    objectId = row.GetObjectID();

                                    // The line is projected into the route's spatial reference so
                                    // that the intersection and the distances below are computed
                                    // in the route's units.
                                    Polyline plinePT = (Polyline)feat.GetShape();
                                    Polyline newPlineGeo = (Polyline)GeometryEngine.Instance.Project(plinePT, pRouteHorizontal.SpatialReference);

                                    Multipoint ptcoll = null;
                                    try
                                    {
                                        // A zero-dimension intersection returns only the points
                                        // where the two lines cross, as a Multipoint. A line
                                        // crossing the route twice gives two points.
                                        ptcoll = (Multipoint)GeometryEngine.Instance.Intersection(pRouteHorizontal, newPlineGeo, GeometryDimensionType.EsriGeometry0Dimension);

                                    }
                                    catch (Exception ex1)
                                    {
                                        // A failed intersection skips the feature. It also skips
                                        // the cancel check and the progress step at the bottom of
                                        // the loop.
                                        continue;
                                    }



                                    double distance = 0;
                                    LeftOrRightSide whichside;
                                    int i;
                                    double outoffset = 0;
                                    // Each crossing point is written to the same field and stored,
                                    // so a line with several crossings ends up holding the station
                                    // of the last point in the multipoint's order.
                                    for (i = 0; i <= ptcoll.PointCount - 1; i++)
                                    {
                                        var pt1 = ptcoll.Points[i];
                                        MapPoint pt = (MapPoint)GeometryEngine.Instance.Project(pt1, pRouteHorizontal.SpatialReference);
                                        double offset;
                                        double horizStation = 0;
                                        double slopeStation = 0;
                                        double eqStation = 0;
                                        // distance is the length along the horizontal route,
                                        // measured from its start, to the position nearest the
                                        // crossing point; the curves are not extended. The offset
                                        // and side values are not used here.
                                        GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, pt1, AsRatioOrLength.AsLength, out distance, out offset, out whichside);
                                        // Converts the distance along the route into horizontal,
                                        // slope and equation stations, returned through ref
                                        // arguments. outoffset is passed in as well and may be
                                        // changed by the call.
                                        GlobalFunctions.GetMeasureAtDistance(distance, pRouteHorizontal, pRouteSlope, pRouteEquation, ref horizStation, ref slopeStation, ref eqStation, ref outoffset, AID, ATYPE, true);

                                        // outoffset is reused to hold the station chosen by iType
                                        // before it is written.
                                        if (iType == 0)
                                        {
                                            outoffset = horizStation;

                                        }
                                        else if (iType == 1)
                                        {
                                            outoffset = slopeStation;
                                        }
                                        else if (iType == 2)
                                        {
                                            outoffset = eqStation;
                                        }

                                        // The station field must accept a double value. A failure
                                        // here drops to the catch below the loop and ends the
                                        // whole run.
                                        row[stationField] = outoffset;
                                        row.Store();
                                    }

                                }
                            }
                            // Cancellation is checked after each feature. Rows already stored keep
                            // their new values.
                            if (cps.CancellationTokenSource.IsCancellationRequested == true)
                            {
                                MessageBox.Show("Cancelled ccalculating.");
                                break;
                            }
                            cps.Value = cps.Value + 1;
                        }
                        // The completion summary appears only when the run was not cancelled.
                        if (cps.CancellationTokenSource.IsCancellationRequested == false)
                        {
                            MessageBox.Show($"Completed calculating stations for layer {flayer.Name}.\n\n{featureCount} Features Updated.",
            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    catch (Exception exrow)
                    {
                        // objectId holds the last feature reached, so the message names the row
                        // where processing stopped. Because this catch is outside the loop, one
                        // failing row ends the run for all rows after it.
                        Globals.ProgressBox.WriteLine($"Error calculating stations for {flayer.Name}  (OID: {objectId}).  {exrow.Message}", false);
                        MessageBox.Show($"Error calculating stations for {flayer.Name} (OID: {objectId}).  {exrow.Message}");
                    }

                }
            }
            pProgress.Hide();
        }

        /// <summary>
        /// Writes, for each polygon, the stations where the route enters and leaves it. It clips
        /// the routes to the polygon and measures the first and last vertex of each clipped piece.
        /// Unlike DoWorkPolylines, an error inside one feature is logged and the loop moves on to
        /// the next feature.
        /// </summary>
        public void DoWorkPolygons(FeatureLayer flayer, string beginStationField, string endStationField, int iType, SpatialQueryFilter pQF)
        {
            RowCursor pc = null;
            long featureCount = 0;

            var pProgress = new ProgressDialog("Calculating stations for layer " + flayer.Name + ". Please Wait...", "Cancelling...", (uint)featureCount, false);

            var cps = new CancelableProgressorSource(pProgress);

            using (var fc = flayer.GetFeatureClass())
            {
                using (Selection sel = flayer.GetSelection())
                {
                    // As in DoWorkPolylines, an existing selection limits the run, and
                    // featureCount then counts the selected features.
                    if (sel.GetCount() > 0)
                    {

                        featureCount = sel.GetCount();
                        pc = sel.Search(pQF, false);
                    }
                    else
                    {
                        featureCount = fc.GetCount(pQF);
                        pc = fc.Search(pQF, false);
                    }
                }

                try
                {

                    cps.Value = 0;
                    cps.Max = (uint)featureCount;
                    pProgress.Show();

                    using (pc)
                    {
                        while (pc.MoveNext())
                        {
                            using (Row row = pc.Current)
                            {
                                if (row == null)
                                {
                                    continue;
                                }
                                long objectid = row.GetObjectID();
                                using (Feature feat = (Feature)row)
                                {
                                    try
                                    {
                                        Polygon fshape = (Polygon)feat.GetShape();
                                        Polygon pPolygonPT = (Polygon)GeometryEngine.Instance.Project(fshape, pRouteHorizontal.SpatialReference);
                                        // A one-dimension intersection keeps the pieces of the
                                        // route that lie inside the polygon. A route passing
                                        // through a polygon once gives one part; a polygon the
                                        // route enters twice gives two parts.
                                        Multipart pNewGeometry = (Multipart)GeometryEngine.Instance.Intersection(pPolygonPT, pRouteHorizontal, GeometryDimensionType.EsriGeometry1Dimension);

                                        Multipart sPolyLine = (Multipart)GeometryEngine.Instance.Intersection(pPolygonPT, pRouteSlope, GeometryDimensionType.EsriGeometry1Dimension);
                                        Multipart ePolyLine = (Multipart)GeometryEngine.Instance.Intersection(pPolygonPT, pRouteEquation, GeometryDimensionType.EsriGeometry1Dimension);
                                        int i;

                                        // Each part writes to the same begin and end fields and
                                        // stores the row, so for a polygon crossed more than once
                                        // the stored values come from the last part.
                                        for (i = 0; i <= pNewGeometry.PartCount - 1; i++)
                                        {
                                            var hPart = pNewGeometry.Parts[i];
                                            // The slope and equation intersections are indexed
                                            // with the horizontal part number. A feature whose
                                            // slope or equation intersection has fewer parts
                                            // throws here, and the catch below logs it and moves
                                            // to the next feature.
                                            var sPart = sPolyLine.Parts[i];
                                            var ePart = ePolyLine.Parts[i];

                                            IEnumerable<Segment> hSegment = hPart;
                                            IEnumerable<Segment> sSegment = sPart;

                                            // Turns the part's segments back into a polyline so
                                            // its vertices can be read as a multipoint.
                                            Polyline hLine = PolylineBuilder.CreatePolyline(hSegment, pRouteHorizontal.SpatialReference);
                                            Polyline sLine = PolylineBuilder.CreatePolyline(sSegment, pRouteSlope.SpatialReference);

                                            Multipoint hMP = MultipointBuilder.CreateMultipoint(hLine, pRouteHorizontal.SpatialReference);
                                            Multipoint sMP = MultipointBuilder.CreateMultipoint(sLine, pRouteHorizontal.SpatialReference);

                                            // The first and last vertex of the clipped piece mark
                                            // where the route enters and leaves the polygon.
                                            MapPoint hPtBegin = hMP.Points[0];
                                            MapPoint hPtEnd = hMP.Points[hMP.PointCount - 1];

                                            _ = sMP.Points[0];
                                            _ = sMP.Points[sMP.PointCount - 1];

                                            double hStation = 0;
                                            double sStation = 0;
                                            double eStation = 0;

                                            double hStation2 = 0;
                                            double sStation2 = 0;
                                            double eStation2 = 0;

                                            double length = hLine.Length;
                                            double length1 = sLine.Length;

                                            double poffset = 0;
                                            double pdistance = 0;
                                            double pdistance1 = 0;
                                            LeftOrRightSide pwhichside;

                                            LeftOrRightSide pwhichside1;
                                            // Length along the route to the entry point. For a
                                            // route that enters at 1,200 and leaves at 1,450 in
                                            // route units, pdistance is 1,200 here and pdistance1
                                            // is 1,450 below.
                                            GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, hPtBegin, AsRatioOrLength.AsLength, out pdistance, out poffset, out pwhichside);//gets station on route

                                            GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, hPtEnd, AsRatioOrLength.AsLength, out pdistance1, out poffset, out pwhichside1);

                                            double offset = 0;
                                            // The distance is converted with the alignment type
                                            // fixed to Horizontal and the last flag set to false,
                                            // unlike DoWorkPolylines, which passes ATYPE and true.
                                            GlobalFunctions.GetMeasureAtDistance(pdistance, pRouteHorizontal, pRouteSlope, pRouteEquation, ref hStation, ref sStation, ref eStation, ref offset, AID, Globals.AlignmentType.Horizontal, false); // convert to measures
                                            double offset1 = 0;
                                            GlobalFunctions.GetMeasureAtDistance(pdistance1, pRouteHorizontal, pRouteSlope, pRouteEquation, ref hStation2, ref sStation2, ref eStation2, ref offset1, AID, Globals.AlignmentType.Horizontal, false);

                                            // offset and offset1 are reused to hold the begin and
                                            // end stations of the kind iType selects.
                                            if (iType == 0)
                                            {
                                                offset = hStation;
                                                offset1 = hStation2;
                                            }
                                            else if (iType == 1)
                                            {
                                                offset = sStation;
                                                offset1 = sStation2;
                                            }
                                            else if (iType == 2)
                                            {
                                                offset = eStation;
                                                offset1 = eStation2;
                                            }

                                            row[beginStationField] = offset;
                                            row[endStationField] = offset1;
                                            row.Store();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logs the failure together with the method information
                                        // from GlobalFunctions. The row is left as it was, and the
                                        // loop carries on to the cancel check and the progress
                                        // step.
                                        Globals.ProgressBox.WriteLine("Exception in " + LightningNexGen.GlobalFunctions.GetInfoFromException(System.Reflection.MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);

                                    }
                                }


                            }
                            if (cps.CancellationTokenSource.IsCancellationRequested == true)
                            {
                                // On cancel, this method only logs the message, while the other
                                // work methods show a message box.
                                Globals.ProgressBox.WriteLine("Cancelled calculating stations.", false);
                                break;
                            }
                            cps.Progressor.Value = cps.Progressor.Value + 1;
                            cps.Value = cps.Value + 1;
                        }
                        if (cps.CancellationTokenSource.IsCancellationRequested == false)
                        {
                            MessageBox.Show($"Completed calculating stations for layer {flayer.Name}.\n\n{featureCount} Features Updated.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only errors raised outside the per-feature try, such as a cursor failure,
                    // end the loop here.
                    Globals.ProgressBox.WriteLine("There was an error writing polygons to the project database:  " + ex.Message + ".", false);
                }
            }
            pProgress.Hide();
        }


        /// <summary>
        /// Writes begin and end stations for each line feature, taken from its first and last
        /// vertices, measured directly on each of the three routes. There is no crossing test, so
        /// lines that do not meet the route are still measured against it. It must be called on the
        /// main thread.
        /// </summary>
        public void DoWorkLineEvent(FeatureLayer flayer, string stationField1, string stationField2, int iType, QueryFilter pQF)
        {
            RowCursor pc = null;
            long featureCount = 0;
            long objectId = -1;
            var pProgress = new ProgressDialog("Calculating stations for layer " + flayer.Name + ". Please Wait...", "Cancelling...", (uint)featureCount, false);
            var cps = new CancelableProgressorSource(pProgress);
            using (var fc = flayer.GetFeatureClass())
            {
                using (Selection sel = flayer.GetSelection())
                {
                    if (sel.GetCount() > 0)
                    {

                        featureCount = sel.GetCount();
                        pc = sel.Search(pQF, false);
                    }
                    else
                    {
                        featureCount = fc.GetCount(pQF);
                        pc = fc.Search(pQF, false);
                    }
                    cps.Value = 0;
                    cps.Max = (uint)featureCount;
                }

                using (pc)
                {
                    try
                    {

                        while (pc.MoveNext())
                        {
                            using (Row row = pc.Current)
                            {
                                if (row == null)
                                {
                                    continue;
                                }
                                double offset = 0;
                                double offset2 = 0;
                                using (Feature feat = (Feature)row)
                                {
                                    objectId = row.GetObjectID();

                                    Polyline pPolyline = (Polyline)feat.GetShape();
                                    // Lines with fewer than two vertices or no length are skipped.
                                    // An example is a two-vertex line whose vertices coincide.
                                    // Like the other skips, this also passes over the cancel check
                                    // and the progress step.
                                    if (pPolyline.PointCount <= 1)
                                    {
                                        continue;
                                    }
                                    if (pPolyline.Length == 0)
                                    {
                                        continue;
                                    }


                                    // Points[0] and Points[PointCount - 1] are the first and last
                                    // vertex across all parts of a multipart line. Both are
                                    // projected into the route's spatial reference before they are
                                    // measured.
                                    var pPtBegin = (MapPoint)GeometryEngine.Instance.Project(pPolyline.Points[0], pRouteHorizontal.SpatialReference);
                                    var pPtEnd = (MapPoint)GeometryEngine.Instance.Project(pPolyline.Points[pPolyline.PointCount - 1], pRouteHorizontal.SpatialReference);

                                    double eStationHoriz = 0;
                                    double eStationHoriz1 = 0;
                                    double eStationSlope = 0;
                                    double eStationSlope1 = 0;
                                    double eStationEquation = 0;
                                    double eStationEquation1 = 0;

                                    // GetMeasureAtPoint is called separately for each route, so
                                    // each kind of station comes from the position on its own
                                    // route rather than from the horizontal distance.
                                    eStationHoriz = GlobalFunctions.GetMeasureAtPoint(pPtBegin, pRouteHorizontal);
                                    eStationHoriz1 = GlobalFunctions.GetMeasureAtPoint(pPtEnd, pRouteHorizontal);
                                    eStationSlope = GlobalFunctions.GetMeasureAtPoint(pPtBegin, pRouteSlope);
                                    eStationSlope1 = GlobalFunctions.GetMeasureAtPoint(pPtEnd, pRouteSlope);
                                    eStationEquation = GlobalFunctions.GetMeasureAtPoint(pPtBegin, pRouteEquation);
                                    eStationEquation1 = GlobalFunctions.GetMeasureAtPoint(pPtEnd, pRouteEquation);

                                    if (iType == 0)
                                    {
                                        offset = eStationHoriz;
                                        offset2 = eStationHoriz1;

                                    }
                                    else if (iType == 1)
                                    {
                                        offset = eStationSlope;
                                        offset2 = eStationSlope1;
                                    }
                                    else if (iType == 2)
                                    {
                                        offset = eStationEquation;
                                        offset2 = eStationEquation1;
                                    }
                                    // A row that fails to store is logged with its object ID and
                                    // skipped, and the loop goes on to the next row.
                                    try
                                    {
                                        row[stationField1] = offset;
                                        row[stationField2] = offset2;
                                        row.Store();
                                    }
                                    catch (Exception exrow)
                                    {
                                        Globals.ProgressBox.WriteLine($"Error updating row with OID {objectId}: {exrow.Message}.", false);
                                        continue;
                                    }
                                }
                            }
                            if (cps.CancellationTokenSource.IsCancellationRequested == true)
                            {
                                MessageBox.Show("Cancelled ccalculating.");
                                break;
                            }
                            cps.Progressor.Value = cps.Progressor.Value + 1;
                            cps.Value = cps.Value + 1;
                        }
                        if (cps.CancellationTokenSource.IsCancellationRequested == false)
                        {
                            MessageBox.Show($"Completed calculating stations for layer {flayer.Name}.\n\n{featureCount} Features Updated.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    catch (Exception exrow)
                    {
                        // Errors raised outside the per-row try end the run and name the last
                        // object ID reached.
                        Globals.ProgressBox.WriteLine($"Error calculating stations for {flayer.Name}  (OID: {objectId}).  {exrow.Message}", false);
                        MessageBox.Show($"Error calculating stations for {flayer.Name} (OID: {objectId}).  {exrow.Message}");
                    }

                }
            }

        }
        /// <summary>
        /// Writes a station, and optionally a perpendicular offset, for each point that the filter
        /// selects. It is called from inside Continue's QueuedTask, which already shows the dialog
        /// behind cps and hides it afterwards. featureCount is used only in the completion message.
        /// </summary>
        public void DoWorkPoints(FeatureLayer flayer, string stationField, string offsetField, int iType, SpatialQueryFilter pQF, CancelableProgressorSource cps, long featureCount = 0)
        {
            // Searching through the layer applies the filter built in Continue, including the
            // copied definition query, and ignores any selection on the layer.
            using (RowCursor pc = flayer.Search(pQF))
            {
                try
                {
                    while (pc.MoveNext())
                    {
                        using (Row row = pc.Current)
                        {
                            if (row == null)
                            {
                                continue;
                            }
                            using (Feature feat = (Feature)row)
                            {
                                double offset = 0;
                                MapPoint pPointPT = (MapPoint)feat.GetShape();
                                // Projecting first means the station and the offset come out in
                                // the route's units.
                                MapPoint pPoint = (MapPoint)GeometryEngine.Instance.Project(pPointPT, pRouteHorizontal.SpatialReference);
                                double distance;
                                double joffset;
                                // joffset is the distance from the point to its nearest position
                                // on the route. For a point 12 units from the route's centerline
                                // it is 12, and that value goes to the offset field.
                                GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, pPoint, AsRatioOrLength.AsLength, out distance, out joffset, out LeftOrRightSide whichside);
                                double horizStation = 0;
                                double slopeStation = 0;
                                double eqStation = 0;

                                // Each station is measured on its own route from the same
                                // projected point.
                                horizStation = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteHorizontal);
                                slopeStation = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteSlope);
                                eqStation = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteEquation);

                                if (iType == 0)
                                {
                                    offset = horizStation;

                                }
                                else if (iType == 1)
                                {
                                    offset = slopeStation;
                                }
                                else if (iType == 2)
                                {
                                    offset = eqStation;
                                }

                                try
                                {
                                    row[stationField] = offset;
                                    // An empty offsetField means no offset column was chosen, so
                                    // only the station field is written.
                                    if (offsetField.Length > 0)
                                    {
                                        row[offsetField] = joffset;
                                    }
                                    row.Store();
                                }
                                catch (Exception exrow)
                                {
                                    // A row whose fields cannot be set or stored is logged and
                                    // skipped, and it does not advance the progressor.
                                    Globals.ProgressBox.WriteLine("Error updating a row: " + exrow.Message + ".", false);
                                    continue;
                                }

                            }
                        }
                        // Rows stored before cancellation keep their values.
                        if (cps.CancellationTokenSource.IsCancellationRequested == true)
                        {
                            MessageBox.Show("Cancelled ccalculating.");
                            break;
                        }
                        cps.Progressor.Value = cps.Progressor.Value + 1;
                        cps.Value = cps.Value + 1;
                    }
                    if (cps.CancellationTokenSource.IsCancellationRequested == false)
                    {
                        MessageBox.Show($"Completed calculating stations for layer {flayer.Name}.\n\n{featureCount} Features Updated.",
            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error calculating stations for " + flayer.Name + ".  " + ex.Message, false);
                    MessageBox.Show("Error calculating stations for " + flayer.Name + ".  " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Does the same per-point work as DoWorkPoints. Continue uses it for route-event and
        /// XY-event layers, and it differs only in its cancel text and the formatting of the count
        /// in the summary.
        /// </summary>
        public void DoWorkPointEvents(FeatureLayer flayer, string stationField, string offsetField, int iType, SpatialQueryFilter pQF, CancelableProgressorSource cps, long featureCount = 0)
        {
            using (RowCursor pc = flayer.Search(pQF))
            {
                try
                {
                    while (pc.MoveNext())
                    {
                        using (Row row = pc.Current)
                        {
                            if (row == null)
                            {
                                continue;
                            }
                            using (Feature feat = (Feature)row)
                            {
                                double offset = 0;
                                MapPoint pPointPT = (MapPoint)feat.GetShape();
                                MapPoint pPoint = (MapPoint)GeometryEngine.Instance.Project(pPointPT, pRouteHorizontal.SpatialReference);
                                double distance;
                                double joffset;
                                GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, pPoint, AsRatioOrLength.AsLength, out distance, out joffset, out LeftOrRightSide whichside);
                                double horizStation = 0;
                                double slopeStation = 0;
                                double eqStation = 0;

                                horizStation = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteHorizontal);
                                slopeStation = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteSlope);
                                eqStation = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteEquation);

                                if (iType == 0)
                                {
                                    offset = horizStation;

                                }
                                else if (iType == 1)
                                {
                                    offset = slopeStation;
                                }
                                else if (iType == 2)
                                {
                                    offset = eqStation;
                                }

                                try
                                {
                                    row[stationField] = offset;
                                    if (offsetField.Length > 0)
                                    {
                                        row[offsetField] = joffset;
                                    }
                                    row.Store();
                                }
                                catch (Exception exrow)
                                {
                                    Globals.ProgressBox.WriteLine("Error updating a row: " + exrow.Message + ".", false);
                                    continue;
                                }

                            }
                        }
                        if (cps.CancellationTokenSource.IsCancellationRequested == true)
                        {
                            MessageBox.Show("Canceled Calculating.");
                            break;
                        }
                        cps.Progressor.Value = cps.Progressor.Value + 1;
                        cps.Value = cps.Value + 1;
                    }
                    if (cps.CancellationTokenSource.IsCancellationRequested == false)
                    {
                        // The custom format adds thousands separators, so 12345 becomes "12,345",
                        // and a count of 0 prints as empty text.
                        MessageBox.Show($"Completed calculating stations for layer {flayer.Name}.\n\n{featureCount.ToString("###,###,###")} Features Updated.",
            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error calculating stations for " + flayer.Name + ".  " + ex.Message, false);
                    MessageBox.Show("Error calculating stations for " + flayer.Name + ".  " + ex.Message);
                }
            }
        }
        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Fills the layer combo with the sorted, de-duplicated names of map layers that have the
        /// given geometry type. It returns early before the window has loaded, which is why
        /// Window_Loaded calls it again. Although declared async, it contains no await, so it runs
        /// to the end synchronously on the UI thread.
        /// </summary>
        public async void populateLayerBox(ComboBoxEdit cbo, ArcGIS.Core.CIM.esriGeometryType shapetype)
        {
            if (!this.IsLoaded)
            {
                return;
            }
            var pMap = ArcGIS.Desktop.Mapping.MapView.Active.Map;

            cbo.Items.Clear();
            try
            {
                // Distinct keeps one entry when several layers share a name. Layers are later
                // found by name alone through FindLayerByName.
                List<string> layers = GlobalFunctions.populateLayer(shapetype, pMap, false).Distinct().ToList();
                if (layers.Count > 0)
                {
                    layers.Sort();
                }
                foreach (string sLayer in layers)
                {
                    cbo.Items.Add(sLayer);
                }
            }
            catch (Exception ex)
            {
                // A failure leaves the combo empty, because its items were cleared before the try.
                Globals.ProgressBox.WriteLine("Error while loading layer drop-down:  " + ex.ToString(), false);
            }
        }


        /// <summary>
        /// Reads the selected layer's editable fields on the main thread, then, after the await,
        /// fills the begin, end and offset combos with the same sorted list on the UI thread.
        /// layername is only checked for null; the layer itself is looked up again from
        /// cbolayers.SelectedItem.
        /// </summary>
        public async void populateFields(string layername)
        {
            List<string> lstFields = new List<string>();
            try
            {

                if (layername != null)
                {
                    string sLayer = cbolayers.SelectedItem.ToString();
                    FeatureLayer pflayer = GlobalFunctions.FindLayerByName(ArcGIS.Desktop.Mapping.MapView.Active.Map, sLayer);
                    await QueuedTask.Run((() =>
                    {
                        // Route-event and XY-event layers read their fields from the layer's
                        // table, and other layers read them from the feature class. Each branch
                        // leaves out geometry fields, object ID fields and fields that cannot be
                        // edited.
                        CIMDataConnection dc = pflayer.GetDataConnection();
                        if (dc is CIMRouteEventDataConnection)
                        {
                            var listFields = pflayer.GetTable().GetDefinition().GetFields().ToList().Where(x => x.FieldType != FieldType.Geometry & x.FieldType != FieldType.OID & x.IsEditable);

                            foreach (Field item in listFields)
                            {
                                if (item.FieldType != FieldType.Geometry)
                                {
                                    lstFields.Add(item.Name);
                                }
                            }


                        }
                        else if (dc is CIMXYEventDataConnection)
                        {
                            var ptEvent = pflayer.GetTable().GetDefinition();
                            // The table definition is checked for null before its fields are read.
                            if (ptEvent != null)
                            {
                                var listFields = ptEvent.GetFields().ToList().Where(x => x.FieldType != FieldType.Geometry & x.FieldType != FieldType.OID & x.IsEditable);
                                foreach (Field item in listFields)
                                {
                                    if (item.FieldType != FieldType.Geometry)
                                    {
                                        lstFields.Add(item.Name);
                                    }
                                }
                            }
                        }
                        else
                        {
                            var listFields = pflayer.GetFeatureClass().GetDefinition().GetFields().ToList().Where(x => x.FieldType != FieldType.Geometry & x.FieldType != FieldType.OID & x.IsEditable);
                            foreach (Field item in listFields)
                            {
                                if (item.FieldType != FieldType.Geometry)
                                {
                                    lstFields.Add(item.Name);
                                }
                            }
                        }
                    }), System.Threading.Tasks.TaskCreationOptions.None);
                    // The combos are refilled only when at least one field was found. A layer with
                    // no editable fields leaves the previous items in place.
                    if (lstFields.Count > 0)
                    {
                        lstFields.Sort();
                        this.cboBeginStationfield.Items.Clear();
                        this.cboEndStationField.Items.Clear();
                        this.cboOffsetField.Items.Clear();
                        foreach (string sFld in lstFields)
                        {
                            this.cboBeginStationfield.Items.Add(sFld);
                            this.cboEndStationField.Items.Add(sFld);
                            this.cboOffsetField.Items.Add(sFld);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is logged with the layer name passed in, and the field combos keep
                // whatever they held before.
                Globals.ProgressBox.WriteLine("Could not load field list for " + layername + ": " + ex.Message, false);
            }
        }
    }
}
