/*
 * Scans one crossing layer from the active map against the route geometry and passes the matching
 * features to a worker chosen by layer type, which receives the ADODB recordsets opened here.
 * ScanCrossingLayer first checks that description fields are chosen, that a map is active and that
 * the named layer is in it. It then opens the project connection and four recordsets. The layer's
 * type selects a polyline, point, polygon, point-event or line-event path. A path that proceeds
 * deletes earlier rows for this layer, builds a spatial filter from pRouteHorizontal or an
 * attribute filter on the route field, counts matches on ArcGIS Pro's queued thread, shows a
 * progress dialog sized by that count and awaits DoWorkLines, DoWorkPoints, DoWorkPolygons,
 * DoWorkPointEvents or DoWorkLineEvents through QueuedTask.Run. A finally block closes whichever
 * recordsets are open, whatever path was taken.
 */
#region Using directives

using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;
using Microsoft.VisualBasic.FileIO;
using Microsoft.VisualBasic;
using System;
using System.Windows;
using System.Security.Cryptography;
using System.Linq;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

#endregion

namespace LightningNexGen
{
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {

        /// <summary>
        /// Being async void, the scan cannot be awaited by its caller: control goes back to the
        /// caller at the first await and the rest runs as continuations. ProjectDBC may arrive
        /// closed and is opened here from the ProjectConnectionString setting. CrossingLayer
        /// supplies the layer name, type, offset, route field and description fields used below.
        /// </summary>
        public async void ScanCrossingLayer(ADODB.Connection ProjectDBC, CrossingLayer CrossingLayer)
        {
            // First make sure this layer is in the map and still there.
            FeatureLayer flayer = null;
            // Each guard below shows a message box, writes to the progress log and returns before
            // any database work, so nothing is deleted when the layer cannot be scanned.
            try
            {
                // Validate that there is at least one description field.
                if (CrossingLayer.lstDescriptionFields.Count == 0)
                {
                    MessageBox.Show("Please select at least one Description Field before scanning Crossing Layer \"" + CrossingLayer.LayerName + "\".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Globals.ProgressBox.WriteLine("Please select at least one Description Field before scanning.", false);
                    return;
                }

                // MapView.Active is null when no map view is active, so reading Map then throws
                // instead of yielding null; that exception reaches the catch below, which reports
                // the same no-active-map text as this branch.
                if (MapView.Active.Map == null)
                {
                    Globals.ProgressBox.WriteLine("An error occurred before scanning Crossing Layer \"" + CrossingLayer.LayerName + "\":  " +
                                "There is no active map.  This is usually caused by not having the map with the layer open and active. " +
                                "To solve this, keep your map open while scanning the layers that are in that map.", false);
                                MessageBox.Show("An error occurred before scanning Crossing Layer \"" + CrossingLayer.LayerName + "\":  " +
                                "There is no active map.  To solve this, keep your map open while scanning the layers that are in the map.");
                    return;
                }

                // The layer is found by its stored name. flayer is captured by the QueuedTask
                // lambdas later on, and every path that continues past this block has a non-null
                // flayer.
                flayer = GlobalFunctions.FindLayerByName(MapView.Active.Map, CrossingLayer.LayerName);
                if (flayer == null)
                {
                    MessageBox.Show("You must select a layer that exists in the map before scanning a Crossing Layer.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    Globals.ProgressBox.WriteLine("You must select a layer that exists in the map before scanning a Crossing Layer.", false);
                    return;
                }
            }
            catch (System.Exception)
            {
                Globals.ProgressBox.WriteLine("An error occurred before scanning Crossing Layer \"" + CrossingLayer.LayerName + "\":  " +
                                "There is no active map.  This is usually caused by not having the map with the layer open and active. " +
                                "To solve this, keep your map open while scanning the layers that are in that map.", false);
                MessageBox.Show("An error occurred before scanning Crossing Layer \"" + CrossingLayer.LayerName + "\":  " +
                                "There is no active map.  To solve this, keep your map open while scanning the layers that are in the map.");
                return;
            }

            // Create ADODB recordsets to export the results to the database.
            Recordset pointRST = new Recordset();
            // All four recordsets are created on every path, although each branch uses only some
            // of them: the line, point and point-event branches pass pointRST, while the polygon
            // and line-event branches pass the Wetlands, Wet_Type and WetLocation recordsets.
            Recordset WetlandRST = new Recordset();
            Recordset WetLocationLocationRST = new Recordset();
            Recordset Wet_TypeRST = new Recordset();

            // Holds the match count returned by GetCount. It is written inside QueuedTask lambdas
            // and cast to uint for the progress dialog maximum, and it keeps its starting value of
            // 0 when a count is skipped or fails.
            long iTotal = 0;

            try
            {
                // The caller may pass a closed connection, so it is opened from the stored
                // setting; the same closed-state check is repeated before each worker call.
                if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ProjectDBC.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                // Open the recordset counterparts
                pointRST.Open("SELECT * FROM [Point]", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockPessimistic);
                // Keyset cursors with pessimistic locking make the recordsets editable. Point and
                // WetLocation load their whole tables, while Wetlands and Wet_Type are limited to
                // rows of the current ProjID.
                WetlandRST.Open($"SELECT * FROM [Wetlands]  WHERE [ProjID] = {ProjID}", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockPessimistic);
                WetLocationLocationRST.Open("SELECT * FROM [WetLocation]", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockPessimistic);
                Wet_TypeRST.Open($"SELECT * FROM [Wet_Type] WHERE [ProjID] = {ProjID}", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockPessimistic);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Error accessing the database:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                // The connection is closed only if it is open, because a failure inside Open
                // itself leaves it closed. The method returns before any layer is scanned.
                if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    ProjectDBC.Close();
                }
                return;
            }

            // Both flags are fixed values. They are handed to the workers as parameters[0] and,
            // for polygon and line-event scans, as parameters[8].
            bool bMetric = false;
            bool bProjectFeature = true;

            // Layer name as a quoted SQL literal value.
            string sqlLayerName = (CrossingLayer.LayerName ?? "").Replace("'", "''");

            // sqlLayerName, built just above, doubles every single quote so the name can sit
            // inside a quoted SQL literal; for example Mill's Run becomes Mill''s Run, and a null
            // name becomes an empty string. This try has only a finally block, so the recordsets
            // are closed even when a branch returns early.
            try
            {
                #region Process Crossing Layer Polyline
                // The branch is picked by thisLayerType. A value that matches none of the five
                // types falls through without any scan, and only the finally block runs.
                if (CrossingLayer.thisLayerType == CrossingLayerType.Polyline)
                {
                    // Now run a query to pull up any items for this line.
                    try
                    {
                        object oNumberAffected;
                        // Removes Point rows whose AID equals the window's AID and whose CODE
                        // equals the layer name before DoWorkLines runs. If the delete throws, the
                        // method returns without scanning.
                        ProjectDBC.Execute($"DELETE FROM [Point] Where [AID] = {AID} And [CODE] = '{sqlLayerName}'", out oNumberAffected);
                    }
                    catch (System.Exception)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while deleting from Point itm for crossing layer '" + CrossingLayer.LayerName + "'.", false);
                        MessageBox.Show("An error occurred while deleting from Point itm for crossing layer '" + CrossingLayer.LayerName + "'.");
                        return;
                    }

                    // Line features are kept where they intersect the route geometry
                    // pRouteHorizontal itself, with no buffer, unlike in the point branch.
                    QueryFilter pQF = new SpatialQueryFilter { FilterGeometry = pRouteHorizontal, SpatialRelationship = SpatialRelationship.Intersects };
                    // The layer's definition query is copied into the filter so that the count and
                    // the scan see only the features the layer itself shows; an empty clause is
                    // ignored.
                    if ((flayer.ActiveDefinitionQuery != null) && (flayer.ActiveDefinitionQuery.WhereClause.Length > 0))
                    {
                        pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                    }

                    // Seven positional arguments follow: the project flag, the layer, the Point
                    // recordset, the filter, the station format, the crossing layer and its
                    // Visible setting. The point and point-event branches build the same layout.
                    object[] parameters = new object[7];

                    try
                    {
                        parameters[0] = bProjectFeature;
                        parameters[1] = flayer;
                        parameters[2] = pointRST;
                        parameters[3] = pQF;
                        parameters[4] = LNXProj.StationFormat;
                        parameters[5] = CrossingLayer;
                        parameters[6] = CrossingLayer.Visible;
                        
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("An error occurred while scanning Crossing Layer \"" + CrossingLayer.LayerName + ex.Message,
                            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer \"" + CrossingLayer.LayerName + ex.Message, false);
                    }

                    // Now count the number of points.
                    try
                    {
                        // GetTable and GetCount are run through QueuedTask.Run, ArcGIS Pro's
                        // queued worker thread. If the count fails, the method returns before any
                        // progress dialog is created.
                        await QueuedTask.Run(() =>
                        {
                            iTotal = flayer.GetTable().GetCount(pQF);
                        });
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer " + CrossingLayer.LayerName + ":  " + ex.Message, false);
                        MessageBox.Show("An error occurred while scanning Crossing Layer " + CrossingLayer.LayerName + ":  " + ex.Message);
                        return;
                    }

                    

                    ProgressDialog pProgress;
                    // The dialog maximum is the match count; for example, 42 intersecting lines
                    // give 42 steps. The CancelableProgressorSource wraps this dialog and is
                    // handed to the worker as its progressor.
                    pProgress = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Scanning " + CrossingLayer.LayerName + " - Please Wait...", "Cancelling...", (uint)iTotal, false);
                    pProgress.Show();
                    CancelableProgressorSource cps;
                    cps = new CancelableProgressorSource(pProgress);

                    try
                    {
                        if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                        {
                            ProjectDBC.Open(Properties.Settings.Default.ProjectConnectionString);
                        }

                        // Now make the items.
                        await QueuedTask.Run(() =>
                        {
                            // DoWorkLines receives this window, the parameter array and the
                            // progressor, and runs on the queued thread. Any exception it throws
                            // comes back at this await and is caught below.
                            DoWorkLines(this, parameters, cps);
                        });
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer " + CrossingLayer.LayerName + ":  " + ex.Message, false);
                        MessageBox.Show("An error occurred while scanning Crossing Layer " + CrossingLayer.LayerName + ":  " + ex.Message);
                        
                    }
                    // Hide is reached both after success and after a worker error, because the
                    // catch above does not return.
                    pProgress.Hide();
                }


                #endregion

                #region Process Crossing Layer Point
                else if (CrossingLayer.thisLayerType == CrossingLayerType.Point)
                {
                    // Now run a query to pull up any items for this Point.
                    try
                    {
                        object oNumberAffected;
                        // This is the same Point cleanup, keyed on AID and CODE, as in the
                        // polyline branch.
                        ProjectDBC.Execute($"DELETE FROM [Point] Where [AID] = {AID} And [CODE] = '{sqlLayerName}'", out oNumberAffected);

                    }
                    catch (System.Exception)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while deleting from Point itm for crossing layer '" + CrossingLayer.LayerName + "'.", false);
                        MessageBox.Show("An error occurred while deleting from Point itm for crossing layer '" + CrossingLayer.LayerName + "'.");
                        return;
                    }


                    // Buffers the route by CrossingLayer.Offset, in the route geometry's units,
                    // and casts the result to a polygon, so points within that distance of the
                    // route are selected; for example, an Offset of 50 picks points up to 50 units
                    // on either side of the route line.
                    ArcGIS.Core.Geometry.Polygon BufferedPolyline = (ArcGIS.Core.Geometry.Polygon)GeometryEngine.Instance.Buffer(pRouteHorizontal, CrossingLayer.Offset);
                    QueryFilter pQF = new SpatialQueryFilter { FilterGeometry = BufferedPolyline, SpatialRelationship = SpatialRelationship.Intersects };

                    if ((flayer.ActiveDefinitionQuery != null) && (flayer.ActiveDefinitionQuery.WhereClause.Length > 0))
                    {
                        pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                    }

                    object[] parameters = new object[7];

                    try
                    {
                        parameters[0] = bProjectFeature;
                        parameters[1] = flayer;
                        parameters[2] = pointRST;
                        parameters[3] = pQF;
                        parameters[4] = LNXProj.StationFormat;
                        parameters[5] = CrossingLayer;
                        parameters[6] = CrossingLayer.Visible;

                        // Now count the number of points.
                        await QueuedTask.Run(() =>
                        {
                            // In this branch the count, the dialog and the worker share one outer
                            // try, so a failed count skips the dialog entirely and is reported by
                            // the outer catch.
                            iTotal = flayer.GetTable().GetCount(pQF);

                        });

                        ProgressDialog pProgress;
                        pProgress = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Scanning " + CrossingLayer.LayerName + " - Please Wait...", "Cancelling...", (uint)iTotal, false);
                        pProgress.Show();
                        CancelableProgressorSource cps;
                        cps = new CancelableProgressorSource(pProgress);

                        try
                        {
                            if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                            {
                                ProjectDBC.Open(Properties.Settings.Default.ProjectConnectionString);
                            }
                            // Now make the items.
                            await QueuedTask.Run(() =>
                            {
                                // DoWorkPoints is handed the same seven-element layout as
                                // DoWorkLines, only with the buffered filter.
                                DoWorkPoints(this, parameters, cps);
                            });
                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("An error occurred while scanning Layer \"" + CrossingLayer.LayerName + ":  " + ex.Message, false);
                            MessageBox.Show("An error occurred while scanning Layer \"" + CrossingLayer.LayerName + ":  " + ex.Message);
                            return;
                        }
                        pProgress.Hide();
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("An error occurred while scanning Crossing Layer \"" + CrossingLayer.LayerName + ex.Message,
                            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer \"" + CrossingLayer.LayerName + ex.Message, false);
                    }

                }


                #endregion
                #region Process Crossing Layer Polygon
                else if (CrossingLayer.thisLayerType == CrossingLayerType.Polygon)
                {

                    // Get rid of any duplicates based on this.
                    try
                    {
                        object recordsAffected;
                        // Polygon scans clear Wet_Type rows whose Description equals the layer
                        // name within this ProjID, instead of Point rows keyed on AID.
                        ProjectDBC.Execute($"DELETE FROM [Wet_Type] Where [Description] = '{sqlLayerName}' AND [ProjID] = {ProjID}", out recordsAffected);
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while attempting to delete a row from the Wet_Type itm for layer \"" + CrossingLayer.LayerName + ":  " + ex.Message, false);
                        MessageBox.Show("An error occurred while attempting to delete a row from the Wet_Type itm for layer \"" + CrossingLayer.LayerName + ":   " + ex.Message);
                        return;
                    }

                    // Polygons are kept where they intersect the unbuffered route geometry.
                    QueryFilter pQF = new SpatialQueryFilter { FilterGeometry = pRouteHorizontal, SpatialRelationship = SpatialRelationship.Intersects };

                    if ((flayer.ActiveDefinitionQuery != null) && (flayer.ActiveDefinitionQuery.WhereClause.Length > 0))
                    {
                        pQF.WhereClause = flayer.ActiveDefinitionQuery.WhereClause;
                    }

                    // Nine positional arguments follow: the project flag, the layer, the Wetlands,
                    // Wet_Type and WetLocation recordsets, the filter, the station format, the
                    // crossing layer and the metric flag. The line-event branch builds the same
                    // layout.
                    object[] parameters = new object[9];

                    try
                    {
                        parameters[0] = bProjectFeature;
                        parameters[1] = flayer;
                        parameters[2] = WetlandRST;
                        parameters[3] = Wet_TypeRST;
                        parameters[4] = WetLocationLocationRST;
                        parameters[5] = pQF;
                        parameters[6] = LNXProj.StationFormat;
                        parameters[7] = CrossingLayer;
                        parameters[8] = bMetric;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("An error occurred while scanning Crossing Layer \"" + CrossingLayer.LayerName + ":  " + ex.Message,
                            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer \"" + CrossingLayer.LayerName + ":  " + ex.Message, false);
                        return;
                    }


                    // Now count the number of polygons.
                    try
                    {
                        await QueuedTask.Run(() =>
                        {
                            iTotal = flayer.GetTable().GetCount(pQF);
                        });
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer " + CrossingLayer.LayerName + ":  " + ex.Message, false);
                        MessageBox.Show("An error occurred while scanning Crossing Layer " + CrossingLayer.LayerName + ":  " + ex.Message);
                        return;
                    }


                    ProgressDialog pProgress;
                    pProgress = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Scanning " + CrossingLayer.LayerName + " - Please Wait...", "Cancelling...", (uint)iTotal, false);
                    pProgress.Show();
                    CancelableProgressorSource cps;
                    cps = new CancelableProgressorSource(pProgress);


                    try
                    {

                        if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                        {
                            ProjectDBC.Open(Properties.Settings.Default.ProjectConnectionString);
                        }

                        // Now make the items.
                        await QueuedTask.Run(() =>
                        {
                            // DoWorkPolygons runs on the queued thread. Afterwards this branch
                            // closes the connection, which no other branch does; a later scan
                            // reopens it through the closed-state checks.
                            DoWorkPolygons(this, parameters, cps);
                        });
                        if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        {
                            ProjectDBC.Close();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + ":  " + ex.Message, false);
                        MessageBox.Show("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + ":  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                        return;
                    }
                    pProgress.Hide();
                }


                #endregion
                #region Process Crossing Layer Point Events
                else if (CrossingLayer.thisLayerType == CrossingLayerType.PointEvent)
                {
                    // Check for the pipelineID.
                    if (PIPELINEID.Length == 0)
                    {
                        // Event layers are matched by route ID text instead of by geometry, so an
                        // empty PIPELINEID stops this branch before any delete. The method then
                        // ends through the finally block.
                        MessageBox.Show("You MUST have a PIPELINEID set in order to scan event layers.  This unique ID was set when you created your project.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                        Globals.ProgressBox.WriteLine("You MUST have a PIPELINEID set in order to scan event layers.  This unique ID was set when you created your project.", false);
                    }
                    else
                    {
                        // Get rid of any duplicates based on this.
                        try
                        {
                            object result;
                            // Clears Point rows for this AID and layer name, just as the point and
                            // polyline branches do.
                            ProjectDBC.Execute($"DELETE FROM [Point] Where [AID] = {AID} AND [CODE] = '{sqlLayerName}'", out result);
                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("An error occurred while attempting to delete a row from the Wet_Type itm for layer \"" + CrossingLayer.LayerName + ":  " + ex.Message, false);
                            MessageBox.Show("An error occurred while attempting to delete a row from the Wet_Type itm for layer \"" + CrossingLayer.LayerName + ":   " + ex.Message);
                            return;
                        }

                        string? fld = null;

                        fld = "";

                        // First check that they entered an route identifier field.
                        if (CrossingLayer.RouteEventID.Length > 0)
                        {

                            // fld holds the route field name chosen on the crossing layer. When
                            // RouteEventID is empty, the branch does nothing after the delete.
                            fld = CrossingLayer.RouteEventID;
                            string filter = "";

                            // Check the route field and build the filter for this route.
                            await QueuedTask.Run(() => {
                                // The field must exist under exactly that name, since == compares
                                // case-sensitively. The return leaves only the lambda, so filter
                                // stays empty and the check after the await ends the method.
                                if (flayer.GetTable().GetDefinition().GetFields().Count(r => r.Name == fld) == 0)
                                {
                                    MessageBox.Show("The designated unique route field name of " + fld + " was not found. Please verify that your field name is correct.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                                    Globals.ProgressBox.WriteLine("The designated unique route field name of " + fld + " was not found. Please verify that your field name is correct.", false);
                                    return;
                                }
                                // Builds an attribute filter that quotes PIPELINEID as text; for
                                // example, field ROUTE_ID with PIPELINEID P100 gives ROUTE_ID =
                                // 'P100'.
                                filter = fld + " = " + "'" + PIPELINEID.ToString() + "'";
                            });
                            if (filter.Length == 0)
                            {
                                return;
                            }

                            // Now we can do the search by filter.
                            QueryFilter pQF = new QueryFilter();
                            // This is a plain QueryFilter with no geometry, so every event row
                            // carrying this pipeline's ID is a candidate wherever it lies.
                            pQF.WhereClause = filter;

                            if ((flayer.ActiveDefinitionQuery != null) && (flayer.ActiveDefinitionQuery.WhereClause.Length > 0))
                            {
                                // The definition query is appended with AND; with a definition
                                // query of STATUS = 1, the clause becomes ROUTE_ID = 'P100' AND
                                // STATUS = 1.
                                pQF.WhereClause += " AND " + flayer.ActiveDefinitionQuery.WhereClause;
                            }

                            object[] parameters = new object[7];

                            try
                            {
                                parameters[0] = bProjectFeature;
                                parameters[1] = flayer;
                                parameters[2] = pointRST;
                                parameters[3] = pQF;
                                parameters[4] = LNXProj.StationFormat;
                                parameters[5] = CrossingLayer;
                                parameters[6] = CrossingLayer.Visible;
                            }
                            catch (System.Exception)
                            {
                                MessageBox.Show("preparing to scan Crossing Layer '" + CrossingLayer.LayerName + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                                Globals.ProgressBox.WriteLine("An error occurred preparing to scan Crossing Layer '" + CrossingLayer.LayerName + ".", false);
                                return;
                            }

                            // Now count the number of points.
                            try
                            {
                                // A failed count is ignored here. iTotal then keeps its starting
                                // 0, and the dialog is created with a maximum of 0 while the scan
                                // still runs.
                                await QueuedTask.Run(() =>
                                {
                                    iTotal = flayer.GetTable().GetCount(pQF);
                                });
                            }
                            catch (System.Exception)
                            {
                            }

                            ProgressDialog pProgress;
                            pProgress = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Scanning " + CrossingLayer.LayerName + " - Please Wait...", "Cancelling...", (uint)iTotal, false);
                            pProgress.Show();
                            CancelableProgressorSource cps;
                            cps = new CancelableProgressorSource(pProgress);

                            try
                            {
                                if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                                {
                                    ProjectDBC.Open(Properties.Settings.Default.ProjectConnectionString);
                                }

                                // Now make the items.
                                await QueuedTask.Run(() =>
                                {
                                    // DoWorkPointEvents is handed the seven-element layout. A
                                    // worker error is logged without the exception text, and the
                                    // dialog is hidden afterwards.
                                    DoWorkPointEvents(this, parameters, cps);
                                });
                            }
                            catch (System.Exception)
                            {
                                Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + "'.", false);
                                MessageBox.Show("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + "'.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                            }
                            pProgress.Hide();
                        }
                    }
                }
                #endregion
                #region Process Crossing Layer Line Events
                else if (CrossingLayer.thisLayerType == CrossingLayerType.LineEvent)
                {
                    // Check for the pipelineID.
                    if (PIPELINEID.Length == 0)
                    {
                        MessageBox.Show("You MUST have a PIPELINEID set in order to scan event layers.  This ID was set when you created your project.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                        Globals.ProgressBox.WriteLine("You MUST have a PIPELINEID set in order to scan event layers.  This ID was set when you created your project.", false);
                    }
                    else
                    {
                        // Get rid of any duplicates based on this.
                        try
                        {
                            // Line events clear Wet_Type rows for this layer name and ProjID
                            // through GlobalFunctions.ExecuteCommand, whereas the other branches
                            // delete through ProjectDBC.
                            GlobalFunctions.ExecuteCommand($"DELETE FROM [Wet_Type] Where [Description] = '{sqlLayerName}' AND [ProjID] = {ProjID}", "");
                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("An error occurred while attempting to delete a row from the Wet_Type itm for layer '" + CrossingLayer.LayerName + "':  " + ex.Message, false);
                            MessageBox.Show("An error occurred while attempting to delete a row from the Wet_Type itm for layer '" + CrossingLayer.LayerName + "':   " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                            return;
                        }

                        string? fld = null;

                        // filter stays empty when RouteEventID is empty or the field is missing;
                        // the block below then skips the scan without any further message.
                        string filter = "";
                        
                        try
                        {

                            // First check that they entered an route identifier field.
                            if (CrossingLayer.RouteEventID.Length > 0)
                            {
                                fld = CrossingLayer.RouteEventID.ToString();
                                if (fld.Length == 0)
                                {
                                    Globals.ProgressBox.WriteLine("Could not retrieve route Identifier.  Make sure that your crossing layer has a route idenifier set, and that it is the correct one.", false);
                                    return;
                                }
                                // Get the list of fields and build the filter for this route.
                                await QueuedTask.Run(() => {
                                    // This is the same exact-name field check as in the
                                    // point-event branch, and a missing field leaves filter empty.
                                    if (flayer.GetTable().GetDefinition().GetFields().Count(r => r.Name == fld) == 0)
                                    {
                                        MessageBox.Show("The designated unique route field name of " + fld + " was not found. Please verify that your field name is correct.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                                        Globals.ProgressBox.WriteLine("The designated unique route field name of " + fld + " was not found. Please verify that your field name is correct.", false);
                                        return;
                                    }
                                    filter = fld + " = " + "'" + PIPELINEID.ToString() + "'";
                                });
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("An error occurred while attempting to delete a row from the Wet_Type itm for layer '" + CrossingLayer.LayerName + "':  " + ex.Message, false);
                            MessageBox.Show("An error occurred while attempting to delete a row from the Wet_Type itm for layer '" + CrossingLayer.LayerName + "':   " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                            return;
                        }

                        try
                        {
                            // Also do a filter determined by the select box.
                            if (filter.Length > 0)
                            {
                                // Now we can do the search by filter.
                                QueryFilter pQF = new QueryFilter();
                                pQF.WhereClause = filter;

                                if ((flayer.ActiveDefinitionQuery != null) && (flayer.ActiveDefinitionQuery.WhereClause.Length > 0))
                                {
                                    pQF.WhereClause += " AND " + flayer.ActiveDefinitionQuery.WhereClause;
                                }

                                // Now we have to count the number that we have to process.
                                object[] parameters = new object[9];

                                // Uses the same nine-element layout as the polygon branch, with
                                // the attribute filter in place of a spatial one.
                                parameters[0] = bProjectFeature;
                                parameters[1] = flayer;
                                parameters[2] = WetlandRST;
                                parameters[3] = Wet_TypeRST;
                                parameters[4] = WetLocationLocationRST;
                                parameters[5] = pQF;
                                parameters[6] = LNXProj.StationFormat;
                                parameters[7] = CrossingLayer;
                                parameters[8] = bMetric;

                                // Now count the number of points.
                                await QueuedTask.Run(() =>
                                {
                                    // The count runs inside the outer try, so a failure here is
                                    // reported by the outer catch and no dialog appears.
                                    iTotal = flayer.GetTable().GetCount(pQF);
                                });

                                ProgressDialog pProgress;
                                pProgress = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Scanning " + CrossingLayer.LayerName + " - Please Wait...", "Cancelling...", (uint)iTotal, false);
                                pProgress.Show();
                                CancelableProgressorSource cps;
                                cps = new CancelableProgressorSource(pProgress);

                                try
                                {
                                    if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                                    {
                                        ProjectDBC.Open(Properties.Settings.Default.ProjectConnectionString);
                                    }

                                    // Now make the items.
                                    await QueuedTask.Run(() =>
                                    {
                                        // DoWorkLineEvents runs on the queued thread with the
                                        // wetland recordsets and the progressor.
                                        DoWorkLineEvents(this, parameters, cps);
                                    });
                                }
                                catch (System.Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine($"An error occurred while scanning Crossing Layer {CrossingLayer.LayerName}. {ex.Message}.", false);
                                    MessageBox.Show("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + "':  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                                    return;
                                }
                                pProgress.Hide();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            MessageBox.Show("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + "':  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Stop);
                            Globals.ProgressBox.WriteLine("An error occurred while scanning Crossing Layer '" + CrossingLayer.LayerName + "':  " + ex.Message, false);
                        }
                    }
                }
                #endregion
            }
            finally
            {
                // Close the recordset counterparts
                try
                {
                    // Each recordset is closed only if it is open, since Close on a closed ADODB
                    // recordset raises an error, and recordsets that were never opened are
                    // skipped. Errors while closing are swallowed so they do not escape the
                    // finally block.
                    if (pointRST.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        pointRST.Close();
                    }
                    if (WetlandRST.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        WetlandRST.Close();
                    }
                    if (WetLocationLocationRST.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        WetLocationLocationRST.Close();
                    }
                    if (Wet_TypeRST.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        Wet_TypeRST.Close();
                    }
                }
                catch (System.Exception)
                {
                }
            }

        }//End of the ScanCrossingLayer function

    }//End of the partial class
}//End of the Namespace for the project.
