/*
 * Adds a surface to the current alignment from one of two sources chosen by radio button. One
 * source is the project tables whose names start with FT_ and that have Station and AID columns;
 * the other is the standalone tables of the active map. Picking a table fills the station and
 * elevation field lists. OK checks the name, writes a [Surface] row and, for a map table, reads
 * its station/elevation pairs and writes them as [SurfDef] rows under the new SID. It then calls
 * MainForm.AddSurface, so MainForm must be set before the window is shown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using ADODB;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndElevationSource.xaml: adds a profile surface to the alignment, either bound to an FT point
    /// table of the project and its elevation field (surface type 15) or with its station/elevation points ([SurfDef])
    /// read from a table of the map.
    /// </summary>
    public partial class wndElevationSource : ThemedWindow
    {
        public wndAlignmentSheetGeneration MainForm { get; set; }
        public LightningProject LNXProj { get; set; }

        public wndElevationSource()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndElevationSource_Loaded;
            radFTTable.Checked += radSource_Checked;
            radMapTable.Checked += radSource_Checked;
            cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
        }

        private void wndElevationSource_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSources();
        }

        private void radSource_Checked(object sender, RoutedEventArgs e)
        {
            // Before the window has loaded, filling the list is left to the Loaded handler.
            if (IsLoaded)
                LoadSources();
        }

        private void LoadSources()
        {
            // Clearing all three lists also drops any earlier selections, so a change of source
            // starts from nothing selected.
            cboSource.Items.Clear();
            cboStationField.Items.Clear();
            cboElevationField.Items.Clear();
            try
            {
                if (radFTTable.IsChecked == true)
                {
                    // A project table qualifies only if its name starts with FT_ and a one-row
                    // query shows Station and AID columns, the columns wndElevationEdit filters
                    // and sorts by.
                    foreach (string sTable in GlobalFunctions.QuerySchema("").Where(x => x.StartsWith("FT_")))
                    {
                        DataTable dt = GlobalFunctions.QueryDataTable($"SELECT TOP 1 * FROM [{sTable}]", "");
                        if (dt != null && dt.Columns.Contains("Station") && dt.Columns.Contains("AID"))
                            cboSource.Items.Add(sTable);
                    }
                }
                else
                {
                    foreach (StandaloneTable tbl in MapView.Active.Map.StandaloneTables)
                        cboSource.Items.Add(tbl.Name);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading the surface sources: " + ex.Message, false);
            }
        }

        private async void cboSource_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            cboStationField.Items.Clear();
            cboElevationField.Items.Clear();
            // SelectedIndex is -1 after the lists are reloaded, and then there is nothing to read.
            if (cboSource.SelectedIndex == -1) return;
            string sSource = cboSource.SelectedItem.ToString();

            try
            {
                IEnumerable<string> fields;
                if (radFTTable.IsChecked == true)
                {
                    // For a project table, the field names are the column names of a one-row
                    // query.
                    fields = GlobalFunctions.QueryDataTable($"SELECT TOP 1 * FROM [{sSource}]", "").Columns.Cast<DataColumn>().Select(c => c.ColumnName);
                }
                else
                {
                    StandaloneTable tbl = MapView.Active.Map.StandaloneTables.FirstOrDefault(x => x.Name == sSource);
                    fields = await GlobalFunctions.getfieldnamesStandaloneTable(tbl);
                }

                foreach (string item in fields)
                {
                    cboStationField.Items.Add(item);
                    cboElevationField.Items.Add(item);
                }

                // A project table's station field is fixed to Station and the list is locked; a
                // map table leaves both choices open.
                if (radFTTable.IsChecked == true)
                    cboStationField.SelectedItem = "Station";
                cboStationField.IsEnabled = radFTTable.IsChecked != true;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading the fields of " + sSource + ": " + ex.Message, false);
            }
        }

        private async void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            string sName = txtSurfaceName.Text?.Trim();
            // A name, a table and both fields are all required before anything is written.
            if (string.IsNullOrEmpty(sName) || cboSource.SelectedIndex == -1 || cboStationField.SelectedIndex == -1 || cboElevationField.SelectedIndex == -1)
            {
                MessageBox.Show("Enter a surface name and select its source table and fields.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The name must differ from every surface already in Globals.SurfaceList.
            if (Globals.SurfaceList != null && Globals.SurfaceList.Any(x => x.SurfaceName == sName))
            {
                MessageBox.Show("A surface named " + sName + " already exists.  Please choose another name.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string sSource = cboSource.SelectedItem.ToString();
            string sStationField = cboStationField.SelectedItem.ToString();
            string sElevationField = cboElevationField.SelectedItem.ToString();
            bool bFT = radFTTable.IsChecked == true;

            // Station/elevation points of a surface read from a table of the map
            var lstPoints = new List<Tuple<double, double, string>>();
            // Pairs from the map table are read before the connection opens; ReadTableRows skips
            // rows with either value null, and no text field is read.
            if (!bFT)
            {
                StandaloneTable tbl = MapView.Active.Map.StandaloneTables.FirstOrDefault(x => x.Name == sSource);
                await wndImportMaterials.ReadTableRows(tbl, sStationField, sElevationField, null, lstPoints);
            }

            Connection cnn = new Connection();
            Recordset rst = new Recordset();
            try
            {
                cnn.Open(Properties.Settings.Default.ProjectConnectionString);
                rst.Open("SELECT top 1 * FROM [Surface]", cnn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                rst.AddNew();
                rst.Fields["AID"].Value = MainForm.AID;
                rst.Fields["Name"].Value = sName;
                // A bound-table surface gets the GraphFeature type; a point-list surface gets 0.
                rst.Fields["Type"].Value = bFT ? (int)Globals.SurfaceType.GraphFeature : 0;
                // Priority goes one past the current surface count, so a fourth surface gets 4,
                // and the first gets 1 when the list is null.
                rst.Fields["Priority"].Value = (Globals.SurfaceList?.Count ?? 0) + 1;
                rst.Fields["GenLine"].Value = true;
                rst.Fields["FT_Table"].Value = bFT ? sSource : "";
                rst.Fields["FT_FieldName"].Value = bFT ? sElevationField : "";
                rst.Update();
                rst.Close();

                if (!bFT)
                {
                    // The new SID is found by alignment and name, newest first, with apostrophes
                    // doubled, so a'b is matched as 'a''b'. This query throws if no row comes
                    // back, and the catch below handles it.
                    DataTable dtSID = GlobalFunctions.QueryDataTable($"SELECT TOP 1 [SID] FROM [Surface] WHERE [AID] = {MainForm.AID} AND [Name] = '{sName.Replace("'", "''")}' ORDER BY [SID] DESC", "");
                    int SID = Convert.ToInt32(dtSID.Rows[0]["SID"]);

                    rst.Open("SELECT top 1 * FROM [SurfDef]", cnn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                    // The points are written in ascending station order.
                    foreach (var pt in lstPoints.OrderBy(x => x.Item1))
                    {
                        rst.AddNew();
                        rst.Fields["SID"].Value = SID;
                        rst.Fields["Station"].Value = pt.Item1;
                        rst.Fields["Elevation"].Value = pt.Item2;
                        rst.Update();
                    }
                    rst.Close();
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error adding surface " + sName + ": " + ex.Message, false);
                MessageBox.Show("Error adding surface: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            finally
            {
                // Runs on success and on failure. After a failure, a [Surface] row that was
                // already updated stays written.
                if (rst.State == (int)ObjectStateEnum.adStateOpen)
                    rst.Close();
                if (cnn.State == (int)ObjectStateEnum.adStateOpen)
                    cnn.Close();
            }

            // This is reached only when every write succeeded; a failure returns earlier and
            // leaves the window open.
            MainForm.AddSurface(this);
            DialogResult = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
