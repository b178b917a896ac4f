/*
 * A point sketch tool that takes the clicked location as a station label point and passes it to
 * the project selection window. That window opens non-modally and is tagged as coming from the
 * label station tool. After each sketch the current tool is switched to the layout rectangle
 * selection tool.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
    internal class MapTool_StationLocation : MapTool
    {
        public MapTool_StationLocation()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Point;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = new System.Windows.Input.Cursor(new MemoryStream(LightningNexGen.Properties.Resources.StationLocationTool));
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            // The cursor is rebuilt from the embedded resource bytes on each activation.
            Cursor = new System.Windows.Input.Cursor(new MemoryStream(LightningNexGen.Properties.Resources.StationLocationTool));
            return base.OnToolActivateAsync(active);
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            try
            {
                HaveGeo(geometry);
            }
            catch (Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error: " + ex.Message);
            }

            // The tool switch is requested without waiting for it to finish.
            FrameworkApplication.SetCurrentToolAsync("esri_layouts_selectByRectangleTool");
            return base.OnSketchCompleteAsync(geometry);
        }

        private void HaveGeo(Geometry geometry)
        {
            if (MapView.Active != null)
            {
                Enabled = true;
                // For a point sketch, the centre of the sketch extent is the clicked point itself.
                // It is projected to the map's spatial reference before being handed to the
                // window.
                MapPoint center = geometry.Extent.Center;
                MapPoint labelPoint = (MapPoint)GeometryEngine.Instance.Project(center, MapView.Active.Map.SpatialReference);

                try
                {
                    wndSelectProject wnd = new wndSelectProject();
                    wnd.SentFromTool = Globals.SelectAlignmentSenderType.LabelStationTool;
                    wnd.Owner = Application.Current.MainWindow;
                    wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    wnd.labelPt = labelPoint;
                    wnd.Show();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine(ex.Message, false);
                }
            }
        }
    }
}
