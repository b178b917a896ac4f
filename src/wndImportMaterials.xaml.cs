/*
 * Imports materials for one alignment from a standalone table of the map. The caller sets AID, the
 * three route polylines, map, iDefaultMaterial and PIPELINEID before showing the window. Choosing
 * a table fills the begin, end and description field lists. Import reads the begin/end/description
 * triples with ReadTableRows, maps each description to a MatKey with GetMatKey, converts the
 * stations against the slope and equation routes, and inserts one [Material] row for each triple.
 * The owner window's materials grid is then reloaded. ReadTableRows is also used by
 * wndElevationSource.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndImportMaterials.xaml: imports materials of the alignment from a standalone table
    /// of the map (begin and end horizontal stations, description) into [MatDesc] and [Material].
    /// </summary>
    public partial class wndImportMaterials : ThemedWindow
    {
        public int AID { get; set; } = -1;
        public Polyline pRouteHorizontal { get; set; }
        public Polyline pRouteSlope { get; set; }
        public Polyline pRouteEquation { get; set; }
        public Map map { get; set; }
        public int iDefaultMaterial { get; set; }
        public string PIPELINEID { get; set; } = "";

        public wndImportMaterials()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndImportMaterials_Loaded;
            cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
            cmdImport.Click += cmdImport_Click;
            cmdClose.Click += cmdClose_Click;
        }

        private void wndImportMaterials_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (StandaloneTable tbl in map.StandaloneTables)
                    cboSource.Items.Add(tbl.Name);
                // The category chosen here decides the category of each new description and
                // whether an end field is needed.
                cboCategory.ItemsSource = MaterialFunctions.MaterialCategoryList;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading the tables of the map: " + ex.Message, false);
            }
        }

        private async void cboSource_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            cboBeginField.Items.Clear();
            cboEndField.Items.Clear();
            cboDescriptionField.Items.Clear();
            // With nothing selected, or a name no longer in the map, the lists stay cleared.
            StandaloneTable tbl = map.StandaloneTables.FirstOrDefault(x => x.Name == cboSource.SelectedItem?.ToString());
            if (tbl == null) return;

            var listitems = await GlobalFunctions.getfieldnamesStandaloneTable(tbl);
            foreach (string item in listitems)
            {
                cboBeginField.Items.Add(item);
                cboEndField.Items.Add(item);
                cboDescriptionField.Items.Add(item);
            }
        }

        private async void cmdImport_Click(object sender, RoutedEventArgs e)
        {
            MaterialCategory category = cboCategory.SelectedItem as MaterialCategory;
            StandaloneTable tbl = map.StandaloneTables.FirstOrDefault(x => x.Name == cboSource.SelectedItem?.ToString());
            // A category whose MatEVENT is 1 needs no end field; the description field is optional
            // in every case.
            if (tbl == null || category == null || cboBeginField.SelectedIndex == -1 || (category.MatEVENT != 1 && cboEndField.SelectedIndex == -1))
            {
                MessageBox.Show("Select a table, a material category and the station fields first.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string sBeginField = cboBeginField.SelectedItem.ToString();
            // For such a category the begin field is read twice, so each row's end station equals
            // its begin station.
            string sEndField = category.MatEVENT == 1 ? sBeginField : cboEndField.SelectedItem.ToString();
            string sDescField = cboDescriptionField.SelectedItem?.ToString();
            var lstRows = new List<Tuple<double, double, string>>();

            Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                // All rows are read before any insert, so a read error inserts nothing.
                await ReadTableRows(tbl, sBeginField, sEndField, sDescField, lstRows);

                foreach (var r in lstRows)
                {
                    // An empty description takes iDefaultMaterial, and a description new to the
                    // category is added to [MatDesc].
                    int iMatKey = GetMatKey(r.Item3, category.MatCategory, iDefaultMaterial);
                    // The horizontal stations are written as read. The slope and equation stations
                    // are converted against pRouteSlope and pRouteEquation and rounded to two
                    // places, so 101.236 becomes 101.24.
                    InsertMaterial(AID, iMatKey, r.Item1, r.Item2,
                        Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure(r.Item1, pRouteHorizontal, pRouteSlope), 2),
                        Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure(r.Item2, pRouteHorizontal, pRouteSlope), 2),
                        Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure(r.Item1, pRouteHorizontal, pRouteEquation), 2),
                        Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure(r.Item2, pRouteHorizontal, pRouteEquation), 2),
                        PIPELINEID);
                }
            }
            catch (Exception ex)
            {
                // An error stops the remaining rows, but rows already inserted stay.
                Globals.ProgressBox.WriteLine("Error importing materials: " + ex.Message, false);
                MessageBox.Show("Error importing materials: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            Cursor = System.Windows.Input.Cursors.Arrow;

            // The grid is refreshed even after an error. The count shown is of rows read, not of
            // rows inserted.
            RefreshMaterials(Owner);
            MessageBox.Show(lstRows.Count + " materials imported.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Adds to lstRows the values of the two number fields of every row of the map table that holds both, with the text
        /// of the text field ("" with no text field).
        /// </summary>
        internal static Task ReadTableRows(StandaloneTable tbl, string sField1, string sField2, string sTextField, List<Tuple<double, double, string>> lstRows)
        {
            // The geodatabase rows are read inside QueuedTask.Run, as ArcGIS Pro requires. lstRows
            // is filled there, so callers await the task before reading it.
            return QueuedTask.Run(() =>
            {
                using (RowCursor rowCursor = tbl.GetTable().Search())
                {
                    while (rowCursor.MoveNext())
                    {
                        using (Row row = rowCursor.Current)
                        {
                            // A row is skipped when either number field is null or DBNull.
                            if (row[sField1] == null || row[sField1] is DBNull || row[sField2] == null || row[sField2] is DBNull)
                                continue;
                            // With no text field the text is ""; a DBNull text value also becomes
                            // "".
                            string sText = sTextField == null ? "" : row[sTextField]?.ToString();
                            // A value that cannot convert to double throws out of the task to the
                            // awaiting caller, and rows read before it stay in lstRows.
                            lstRows.Add(Tuple.Create(Convert.ToDouble(row[sField1]), Convert.ToDouble(row[sField2]), sText));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Returns the MatKey of the material description in the category, adding the description to [MatDesc] if it is new.
        /// An empty description takes the default material of the alignment.
        /// </summary>
        internal static int GetMatKey(string sDesc, string sCategory, int iDefaultMaterial)
        {
            // A blank or whitespace description maps to the default material without touching
            // [MatDesc].
            if (string.IsNullOrWhiteSpace(sDesc))
                return iDefaultMaterial;

            // A description is matched together with its category, with apostrophes doubled in
            // both.
            string sQuery = $"SELECT [MatKey] FROM [MatDesc] WHERE [MatDesc] = '{sDesc.Replace("'", "''")}' AND [MatCategory] = '{sCategory?.Replace("'", "''")}'";
            DataTable dt = GlobalFunctions.QueryDataTable(sQuery, "");
            // A description is inserted only when the query worked and found no match; the query
            // is then run again to get the new key.
            if (dt != null && dt.Rows.Count == 0)
            {
                GlobalFunctions.ExecuteCommand($"INSERT INTO [MatDesc] ([MatDesc], [MatCategory]) VALUES ('{sDesc.Replace("'", "''")}', '{sCategory?.Replace("'", "''")}')", "");
                dt = GlobalFunctions.QueryDataTable(sQuery, "");
            }

            // If a query failed and returned no table, the default material is returned.
            if (dt != null && dt.Rows.Count > 0)
                return Convert.ToInt32(dt.Rows[0]["MatKey"]);
            return iDefaultMaterial;
        }

        /// <summary>
        /// Inserts one material of the alignment, with its horizontal, slope and equation stations, into [Material].
        /// </summary>
        internal static void InsertMaterial(int AID, int iMatKey, double dBeginStation, double dEndStation, double dBeginStationSlope, double dEndStationSlope,
                                            double dBeginStationEquation, double dEndStationEquation, string PIPELINEID)
        {
            // Invariant formatting keeps decimal points whatever the culture, and a null
            // PIPELINEID is written as an empty string.
            GlobalFunctions.ExecuteCommand(FormattableString.Invariant(
                $"INSERT INTO [Material] ([AID], [MatKey], [BegSta], [EndSta], [BegSlopeSta], [EndSlopeSta], [BegEquationSta], [EndEquationSta], [PIPELINEID]) VALUES ({AID}, {iMatKey}, {dBeginStation}, {dEndStation}, {dBeginStationSlope}, {dEndStationSlope}, {dBeginStationEquation}, {dEndStationEquation}, '{(PIPELINEID ?? "").Replace("'", "''")}')"), "");
        }

        /// <summary>
        /// Reloads the material data and hands the new list to the materials grid of the alignment sheet window.
        /// </summary>
        internal static void RefreshMaterials(Window owner)
        {
            MaterialFunctions.LoadAllMaterialData();
            // The material list is always reloaded, but a grid is updated only when the owner is
            // the alignment sheet window.
            if (owner is wndAlignmentSheetGeneration wndASG)
            {
                wndASG.gridMaterials.ItemsSource = MaterialFunctions.MaterialList;
                wndASG.gridMaterials.RefreshData();
            }
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
