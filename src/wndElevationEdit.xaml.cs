/*
 * Edits, in a grid, the station and elevation points of one surface and writes the changes back.
 * The caller sets surface, ConnString and formatStation, and for a surface bound to a point table
 * also TypeFT, sFTTable and sFTFieldName, before showing the window. On load the points are read
 * into dtPoints. OK walks each row's state to issue delete, insert or update commands, reloads the
 * saved points, and replaces surface.SurfaceDef with them before closing with a true result.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndElevationEdit.xaml: edits the station/elevation points of a profile surface, in [SurfDef]
    /// or, for a surface bound to an FT point table (TypeFT), in that table's station and elevation fields.
    /// </summary>
    public partial class wndElevationEdit : ThemedWindow
    {
        public Surface surface { get; set; }
        public string ConnString { get; set; } = "";
        public wndAlignmentSheetGeneration MainForm { get; set; }
        public string formatStation { get; set; } = "";
        public bool TypeFT { get; set; }
        public string sFTTable { get; set; } = "";
        public string sFTFieldName { get; set; } = "";

        /// <summary>
        /// The grid's source; its row states record the edits made since the last load, and OK
        /// turns them into commands.
        /// </summary>
        private DataTable dtPoints;

        public wndElevationEdit()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndElevationEdit_Loaded;
            cmdAddPoint.Click += cmdAddPoint_Click;
            cmdDeletePoint.Click += cmdDeletePoint_Click;
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
        }

        private void wndElevationEdit_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Edit Surface " + surface.SurfaceName;
            // Adding and deleting are off for a bound table, so there only modified rows can reach
            // OK.
            cmdAddPoint.IsEnabled = !TypeFT;
            cmdDeletePoint.IsEnabled = !TypeFT;
            LoadPoints();
        }

        private string PointsQuery()
        {
            if (TypeFT)
                return $"SELECT [FTID], [Station], [{sFTFieldName}] FROM [{sFTTable}] WHERE [AID] = {surface.AID} AND [Active] <> 0 ORDER BY [Station]";
            return $"SELECT [SDID], [Station], [Elevation] FROM [SurfDef] WHERE [SID] = {surface.SID} ORDER BY [Station]";
        }

        private void LoadPoints()
        {
            dtPoints = GlobalFunctions.QueryDataTable(PointsQuery(), ConnString);
            // If the query returns no table, the grid stays empty and the buttons do nothing.
            if (dtPoints == null) return;

            // Column 0 is the key (FTID or SDID); it is read-only so an edit cannot change which
            // row an UPDATE targets.
            dtPoints.Columns[0].ReadOnly = true;
            gridPoints.ItemsSource = dtPoints.DefaultView;

            // Stations that are null are left out of the range. For example, stations 10, 250 and
            // 40 give "3 points from station 10 to 250", formatted with formatStation.
            var stations = dtPoints.Rows.Cast<DataRow>().Where(r => r["Station"] is not DBNull).Select(r => Convert.ToDouble(r["Station"])).ToList();
            lblRange.Text = stations.Count == 0
                ? "No points."
                : $"{stations.Count} points from station {stations.Min().ToString(formatStation)} to {stations.Max().ToString(formatStation)}.";
        }

        private void cmdAddPoint_Click(object sender, RoutedEventArgs e)
        {
            if (dtPoints == null) return;
            DataRow dr = dtPoints.NewRow();
            // A new row starts at station 0 and elevation 0; its key column stays empty until it
            // is saved and reloaded.
            dr["Station"] = 0d;
            dr["Elevation"] = 0d;
            dtPoints.Rows.Add(dr);
        }

        private void cmdDeletePoint_Click(object sender, RoutedEventArgs e)
        {
            // Deleting a loaded row only marks it Deleted for OK, while deleting a row added since
            // the load removes it at once.
            if (gridPoints.GetFocusedRow() is DataRowView drv)
                drv.Row.Delete();
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            if (dtPoints == null) return;
            string sElevationField = TypeFT ? sFTFieldName : "Elevation";

            try
            {
                // The rows are copied to a list first because AcceptChanges removes deleted rows
                // from the table during the loop.
                foreach (DataRow dr in dtPoints.Rows.Cast<DataRow>().ToList())
                {
                    if (dr.RowState == DataRowState.Deleted)
                    {
                        // A deleted row's values can be read only through its Original version.
                        GlobalFunctions.ExecuteCommand($"DELETE FROM [SurfDef] WHERE [SDID] = {dr["SDID", DataRowVersion.Original]}", ConnString);
                    }
                    else if (dr.RowState == DataRowState.Added)
                    {
                        // Invariant formatting keeps a decimal point whatever the culture, so 12.5
                        // is written as 12.5 and not 12,5.
                        GlobalFunctions.ExecuteCommand(FormattableString.Invariant(
                            $"INSERT INTO [SurfDef] ([SID], [Station], [Elevation]) VALUES ({surface.SID}, {Convert.ToDouble(dr["Station"])}, {Convert.ToDouble(dr["Elevation"])})"), ConnString);
                    }
                    else if (dr.RowState == DataRowState.Modified)
                    {
                        string sKey = TypeFT ? "FTID" : "SDID";
                        string sTable = TypeFT ? sFTTable : "SurfDef";
                        GlobalFunctions.ExecuteCommand(FormattableString.Invariant(
                            $"UPDATE [{sTable}] SET [Station] = {Convert.ToDouble(dr["Station"])}, [{sElevationField}] = {Convert.ToDouble(dr[sElevationField])} WHERE [{sKey}] = {dr[sKey]}"), ConnString);
                    }
                    // Each saved row becomes Unchanged, so if a later row fails, the rows already
                    // written are not sent again on the next OK.
                    dr.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                // On failure the window stays open and surface keeps its old points.
                Globals.ProgressBox.WriteLine("Error saving the points of surface " + surface.SurfaceName + ": " + ex.Message, false);
                MessageBox.Show("Error saving the surface points: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Hand the saved points back to the surface, as LoadSurfaces reads them
            LoadPoints();
            var surfDefs = new ObservableCollection<SurfDef>();
            foreach (DataRow dr in dtPoints.Rows)
            {
                if (dr["Station"] is DBNull) continue;
                // A null elevation becomes NaN so the station still produces a point.
                double dElevation = dr[sElevationField] is DBNull ? double.NaN : Convert.ToDouble(dr[sElevationField]);
                // Stations are rounded to two places, so 1234.567 becomes 1234.57. A bound-table
                // point carries its FTID, and a [SurfDef] point carries -1 and its SDID.
                if (TypeFT)
                    surfDefs.Add(new SurfDef(Math.Round(Convert.ToDouble(dr["Station"]), 2), dElevation, Convert.ToInt32(dr["FTID"])));
                else
                    surfDefs.Add(new SurfDef(Math.Round(Convert.ToDouble(dr["Station"]), 2), dElevation, -1, Convert.ToInt32(dr["SDID"])));
            }
            surface.SurfaceDef = surfDefs;

            DialogResult = true;
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
