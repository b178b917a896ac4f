/*
 * A point sketch tool that picks a route feature near the clicked point and opens the project
 * selection window for it. OnSketchCompleteAsync hands the point to HaveGeo, which finds the route
 * layer by the name saved in the settings and searches it inside a QueuedTask. If a feature is
 * found, HaveGeo opens the window modally with that feature. The tool then clears the current tool
 * and restores the arrow cursor.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
    internal class MapTool_SelectAlignment : MapTool
    {
        public MapTool_SelectAlignment()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Point;
            SketchOutputMode = SketchOutputMode.Map;
            // The cursor is built from embedded resource bytes and rebuilt on every activation,
            // because the sketch-complete handler sets it back to the arrow.
            Cursor = new System.Windows.Input.Cursor(new MemoryStream(LightningNexGen.Properties.Resources.NewAlignmentTool));
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            Cursor = new System.Windows.Input.Cursor(new MemoryStream(LightningNexGen.Properties.Resources.NewAlignmentTool));
            return base.OnToolActivateAsync(active);
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            try
            {
                // HaveGeo is async void, so it returns at its first await and this catch only sees
                // errors raised before then. Later errors are handled inside HaveGeo.
                HaveGeo(geometry);
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: " + ex.Message);
            }

            ApplicationOptions.LayoutOptions.KeepLastToolActive = true;
            // Clears the active tool after the click is handled, without waiting for the switch to
            // finish.
            FrameworkApplication.SetCurrentToolAsync(null);
            Cursor = System.Windows.Input.Cursors.Arrow;
            return base.OnSketchCompleteAsync(geometry);
        }

        private async void HaveGeo(Geometry geometry)
        {
            if (MapView.Active != null)
            {
                FeatureLayer routelayer = GlobalFunctions.FindLayerByName(MapView.Active.Map, LightningNexGen.Properties.Settings.Default.RouteLayerName);
                if (routelayer == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Could not find your Route Layer (" + LightningNexGen.Properties.Settings.Default.RouteLayerName + ").  Set Route Layer button after selecting your route layer in the Contents pane.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                Feature pFeature = null;

                await QueuedTask.Run(() =>
                {
                    try
                    {
                        // The point is projected to the map's spatial reference, so the buffer
                        // distance is in map units: 25 means 25 feet in a foot-based projection or
                        // 25 metres in a metre-based one.
                        MapPoint pt = (MapPoint)GeometryEngine.Instance.Project(geometry, MapView.Active.Map.SpatialReference);
                        Polygon buffer = (Polygon)GeometryEngine.Instance.Buffer(pt, 25);
                        SpatialQueryFilter filter = new SpatialQueryFilter
                        {
                            FilterGeometry = buffer,
                            SpatialRelationship = SpatialRelationship.Intersects
                        };

                        using (RowCursor rowCursor = routelayer.GetFeatureClass().Search(filter, false))
                        {
                            try
                            {
                                // The loop stops after the first intersecting feature, so when
                                // several routes fall inside the buffer, only the first one the
                                // cursor returns is flashed and kept.
                                while (rowCursor.MoveNext())
                                {
                                    pFeature = (Feature)rowCursor.Current;
                                    long featureOid = pFeature.GetObjectID();
                                    MapView.Active.FlashFeature(routelayer, featureOid);
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine(ex.Message, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine(ex.Message, false);
                    }
                });

                // pFeature is set inside the queued task and read here after the await. It stays
                // null when the layer has no feature near the point, and then no window opens.
                if (pFeature != null)
                {
                    try
                    {
                        wndSelectProject wnd = new wndSelectProject();
                        wnd.SentFromTool = Globals.SelectAlignmentSenderType.NewAlignmentTool;
                        wnd.Owner = Application.Current.MainWindow;
                        wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        wnd.pFeature = pFeature;
                        wnd.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine(ex.Message, false);
                    }
                }
            }
        }
    }
}
