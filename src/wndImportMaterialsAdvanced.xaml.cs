/*
 * Imports materials for an alignment from the features of a point or polyline layer of the map. On
 * load the window lists those layers and the material categories. Picking a layer fills the
 * description-field list from that layer's fields. On import, every row of the layer's feature
 * class is read on the ArcGIS worker thread and projected into the horizontal route's spatial
 * reference. Its begin and end points become horizontal, slope and equation stations, and features
 * too far from the route are counted as skipped. The collected rows are then inserted through
 * wndImportMaterials back on the UI thread, and the owner's list is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndImportMaterialsAdvanced.xaml: imports materials of the alignment from the features of a
    /// point or line layer of the map, stationed by their location along the route (within a maximum offset).
    /// </summary>
    public partial class wndImportMaterialsAdvanced : ThemedWindow
    {
        /// <summary>
        /// Alignment key, passed both to the station lookup and to every inserted material.
        /// </summary>
        public int AID { get; set; } = -1;
        public Globals.AlignmentType ATYPE { get; set; }
        /// <summary>
        /// Fallback key handed to wndImportMaterials.GetMatKey with each feature's description.
        /// </summary>
        public int iDefaultMaterial { get; set; }
        public Map map { get; set; }
        public int ProjID { get; set; } = -1;
        /// <summary>
        /// Features are located along this polyline and projected into its spatial reference. The
        /// slope and equation routes only feed the station conversion.
        /// </summary>
        public Polyline pRouteHorizontal { get; set; }
        public Polyline pRouteSlope { get; set; }
        public Polyline pRouteEquation { get; set; }
        public double dBeginStation { get; set; }
        public bool bMetricProjectUnits { get; set; }
        /// <summary>
        /// Written with every inserted material.
        /// </summary>
        public string PIPELINEID { get; set; } = "";

        public wndImportMaterialsAdvanced()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndImportMaterialsAdvanced_Loaded;
            cboLayer.SelectedIndexChanged += cboLayer_SelectedIndexChanged;
            cmdImport.Click += cmdImport_Click;
            cmdClose.Click += cmdClose_Click;
        }

        private void wndImportMaterialsAdvanced_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the label follows the units; the number entered is compared as is with the
                // offset from QueryPointAndDistance.
                lblMaxOffset.Text = bMetricProjectUnits ? "Maximum Offset (m):" : "Maximum Offset (ft):";
                // Only point and polyline layers are offered, because the import reads either the
                // point itself or a polyline's end vertices. Layer names are the only link back to
                // the layer.
                foreach (FeatureLayer fl in map.GetLayersAsFlattenedList().OfType<FeatureLayer>()
                             .Where(l => l.ShapeType == ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint || l.ShapeType == ArcGIS.Core.CIM.esriGeometryType.esriGeometryPolyline))
                    cboLayer.Items.Add(fl.Name);
                cboCategory.ItemsSource = MaterialFunctions.MaterialCategoryList;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading the layers of the map: " + ex.Message, false);
            }
        }

        private FeatureLayer SelectedLayer()
        {
            // Resolves the layer by name again, so with duplicate names the first match in the
            // flattened list wins. Returns null when nothing is selected.
            return map.GetLayersAsFlattenedList().OfType<FeatureLayer>().FirstOrDefault(l => l.Name == cboLayer.SelectedItem?.ToString());
        }

        private async void cboLayer_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            // Cleared before the null check, so a previous layer's fields never linger.
            cboDescriptionField.Items.Clear();
            FeatureLayer fl = SelectedLayer();
            if (fl == null) return;

            var listitems = await GlobalFunctions.getfieldnamesFeatureLayer(fl);
            foreach (string item in listitems)
                cboDescriptionField.Items.Add(item);
        }

        private async void cmdImport_Click(object sender, RoutedEventArgs e)
        {
            MaterialCategory category = cboCategory.SelectedItem as MaterialCategory;
            FeatureLayer fl = SelectedLayer();
            if (fl == null || category == null)
            {
                MessageBox.Show("Select a layer and a material category first.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Null when no field is chosen, and then every description is an empty string.
            string sDescField = cboDescriptionField.SelectedItem?.ToString();
            double dMaxOffset = Convert.ToDouble(numMaxOffset.Value);
            int iImported = 0;
            int iSkipped = 0;

            Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // Stations: horizontal, slope and equation at the begin and at the end of each feature, and its description.
                var lstRows = new List<Tuple<double[], double[], string>>();
                // Feature access runs on the worker thread; rows are only collected here and
                // inserted after the await.
                await QueuedTask.Run(() =>
                {
                    using (RowCursor rowCursor = fl.GetFeatureClass().Search())
                    {
                        while (rowCursor.MoveNext())
                        {
                            using (Feature feat = (Feature)rowCursor.Current)
                            {
                                // Projecting makes the distance and offset below come out in the
                                // horizontal route's units.
                                Geometry shape = GeometryEngine.Instance.Project(feat.GetShape(), pRouteHorizontal.SpatialReference);
                                // A polyline starts at its first vertex; any other shape is cast
                                // to a point.
                                MapPoint ptBegin = shape is Polyline pline ? pline.Points.First() : (MapPoint)shape;
                                // A category with MatEVENT equal to 1 reuses the begin point, so
                                // the material gets equal begin and end stations. Otherwise a
                                // polyline ends at its last vertex.
                                MapPoint ptEnd = shape is Polyline pline2 && category.MatEVENT != 1 ? pline2.Points.Last() : ptBegin;

                                double[] begin = StationsAtPoint(ptBegin, dMaxOffset);
                                double[] end = StationsAtPoint(ptEnd, dMaxOffset);
                                // If either end is beyond the maximum offset, the whole feature is
                                // skipped.
                                if (begin == null || end == null)
                                {
                                    iSkipped++;
                                    continue;
                                }

                                // A null field value gives a null description.
                                string sDesc = sDescField == null ? "" : feat[sDescField]?.ToString();
                                // Orders each row by horizontal station, swapping all three
                                // stations together. A line digitized against the route, with
                                // begin 250.00 and end 100.00, is stored as 100.00 to 250.00.
                                if (begin[0] <= end[0])
                                    lstRows.Add(Tuple.Create(begin, end, sDesc));
                                else
                                    lstRows.Add(Tuple.Create(end, begin, sDesc));
                            }
                        }
                    }
                });

                // An exception in one insert stops the rest. Earlier inserts stay and remain
                // counted.
                foreach (var r in lstRows)
                {
                    int iMatKey = wndImportMaterials.GetMatKey(r.Item3, category.MatCategory, iDefaultMaterial);
                    wndImportMaterials.InsertMaterial(AID, iMatKey, r.Item1[0], r.Item2[0], r.Item1[1], r.Item2[1], r.Item1[2], r.Item2[2], PIPELINEID);
                    iImported++;
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error importing materials: " + ex.Message, false);
                MessageBox.Show("Error importing materials: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Reached after the catch too, so the cursor is restored even on errors.
            Cursor = System.Windows.Input.Cursors.Arrow;

            // The refresh and the summary also run after an error, reporting whatever was
            // imported.
            wndImportMaterials.RefreshMaterials(Owner);
            MessageBox.Show($"{iImported} materials imported, {iSkipped} features farther than {dMaxOffset} from the route skipped.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Returns the horizontal, slope and equation stations of the route at the point, or null when the point lies farther from the route than the maximum offset.
        /// </summary>
        private double[] StationsAtPoint(MapPoint pt, double dMaxOffset)
        {
            // Gives the distance along the route to the nearest point, without extending its ends,
            // and the offset from the route. The offset carries a sign for the side, hence the
            // absolute value. With a maximum of 10, an offset of -12.5 returns null.
            GeometryEngine.Instance.QueryPointAndDistance(pRouteHorizontal, SegmentExtensionType.NoExtension, pt, AsRatioOrLength.AsLength, out double distance, out double offset, out _);
            if (Math.Abs(offset) > dMaxOffset)
                return null;

            double hStation = 0, sStation = 0, eStation = 0, calculated = 0;
            // Converts that distance into the three stations through the ref arguments. The
            // calculated value is not used.
            GlobalFunctions.GetMeasureAtDistance(distance, pRouteHorizontal, pRouteSlope, pRouteEquation, ref hStation, ref sStation, ref eStation, ref calculated, AID, ATYPE);
            // Rounded to two decimals, so 1234.5678 is stored as 1234.57.
            return new[] { Math.Round(hStation, 2), Math.Round(sStation, 2), Math.Round(eStation, 2) };
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
