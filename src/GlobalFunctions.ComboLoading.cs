/*
 * Fills and selects items in DevExpress combo boxes, loads surface definitions and text styles
 * from data tables, deletes surface features from the project database, and converts between
 * colors, strings and numbers. LoadSurfDefData turns DataTable rows into rounded SurfDef points.
 * BulkDeleteAsync deletes rows in a background OleDb transaction and only then updates the bound
 * collection on the UI thread. The Load* methods build collections from the current ArcGIS Pro
 * project or the text style table. The Select* methods look up an item by name or id and set
 * SelectedItem, mostly logging to Globals.ProgressBox instead of throwing. Globals.AllTextStyles
 * is filled by LoadAllTextStyles and is read by LoadTextStylesComboBox and both text style
 * selectors, so it must be loaded first.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using LightningNexGen;
using LightningNexGen.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;



namespace LightningNexGen
{
    public static partial class GlobalFunctions
    {
        /// <summary>
        /// Builds SurfDef points from dtSurfDef, with Station, Elevation, DOC and EQSta rounded to
        /// two decimals and a null elevation stored as NaN. Non-GraphFeature surfaces read the
        /// fixed columns SDID, Station, Elevation and optionally DOC, so sElevationCol only appears
        /// in the log line. GraphFeature surfaces with a feature table read elevation from
        /// sElevationCol. Any exception on any row returns null and discards the rows already read,
        /// so callers must handle null. Example: a Station of 12.3456 is stored as 12.35.
        /// </summary>
        private static ObservableCollection<SurfDef> LoadSurfDefData(DataTable dtSurfDef, string sElevationCol, Surface surface, bool loadDOC = false) 
        {
            ObservableCollection<SurfDef> surfDefData = new ObservableCollection<SurfDef>();
            // Only GraphFeature surfaces use the feature-table layout with FTID, EQSta and a
            // caller-chosen elevation column; every other type uses the plain
            // SDID/Station/Elevation layout.
            if (surface.Type != (int)Globals.SurfaceType.GraphFeature)
            {
                foreach (DataRow dr in dtSurfDef.Rows)
                {
                    try
                    {
                        SurfDef item = new SurfDef();
                         

                        if (!(dr["SDID"] is DBNull))
                        {
                            // The direct (int) cast needs an Int32 column. Any other stored type
                            // throws InvalidCastException, which is caught below and makes the
                            // whole call return null.
                            item.SDID = (int)dr["SDID"];
                        }

                        // A row with a null Station is dropped entirely here, including its SDID
                        // and elevation.
                        if (!(dr["Station"] is DBNull))
                        {
                            item.Station = Math.Round((double)dr["Station"], 2);

                            // DOC is read only on request, so tables without a DOC column can be
                            // loaded with loadDOC false. With loadDOC true, a missing DOC column
                            // throws and the method returns null.
                            if (loadDOC == true)
                            {
                                if (!(dr["DOC"] is DBNull))
                                {
                                    item.DOC = Math.Round((double)dr["DOC"], 2);
                                }
                            }

                            if (!(dr["Elevation"] is DBNull))
                            {
                                item.Elevation = Math.Round((double)dr["Elevation"], 2);
                            }
                            else
                            {
                                // Points with no elevation stay in the list as NaN rather than
                                // being dropped, so station positions are preserved.
                                item.Elevation = double.NaN;
                            }

                            surfDefData.Add(item);

                        }
                        



                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error collecting Surface Definition: " + ex.Message);
                        // Returning from inside the loop abandons the partially filled collection
                        // and skips the min/max log.
                        return null;
                    }

                }
            }
            else
            {
                foreach (DataRow dr in dtSurfDef.Rows)
                {
                    try
                    {
                        // This branch keeps every row, even one with a null Station, because
                        // SurfDef is added regardless; Station then keeps its default value.
                        if ((surface.FT_Table == ""))
                        {
                            // No Feature Table Interpolation
                            if (dtSurfDef.Rows.Count > 0)
                            {
                                SurfDef item = new SurfDef();

                                if (!(dr["SDID"] is DBNull))
                                {
                                    item.SDID = (int)dr["SDID"];
                                }


                                if (!(dr["Station"] is DBNull))
                                {
                                    item.Station = Math.Round((double)dr["Station"], 2);
                                }

                                if (!(dr["Elevation"] is DBNull))
                                {
                                    item.Elevation = Math.Round((double)dr["Elevation"], 2);
                                }
                                else
                                {
                                    item.Elevation = double.NaN;
                                }

                                surfDefData.Add(item);
                            }
                        }
                        else
                        {
                            // In the feature-table branch a null Station skips the row, as in the
                            // non-graph branch.
                            if (!(dr["Station"] is DBNull))
                            {
                                SurfDef item = new SurfDef();

                                item.Station = Math.Round(Convert.ToDouble(dr["Station"]), 2);

                                // Checking IndexOf first lets feature tables without an FTID
                                // column still load. EQSta has no such check, so that column must
                                // exist or the call returns null.
                                if (dtSurfDef.Columns.IndexOf("FTID") > (-1) && !(dr["FTID"] is DBNull))
                                {
                                    item.FTID = Convert.ToInt32(dr["FTID"]);
                                }

                                if (!(dr["EQSta"] is DBNull))
                                {
                                    item.EQStation = Math.Round((double)dr["EQSta"], 2);
                                }


                                // sElevationCol picks which feature-table column supplies the
                                // elevation. For example, a stored 101.236 becomes 101.24.
                                if (!(dr[sElevationCol] is DBNull))
                                {
                                    item.Elevation = Math.Round(Convert.ToDouble(dr[sElevationCol]), 2);
                                }
                                else
                                {
                                    item.Elevation = double.NaN;
                                }

                                surfDefData.Add(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error collecting Surface Definition: " + ex.Message);
                        return null;
                    }

                }

            
            }
            // Min and Max feed only the log message. On an empty list they throw
            // InvalidOperationException, which is swallowed, so the empty collection is still
            // returned.
            try
            {
                double dMax = surfDefData.Max(x => x.Elevation);
                double dMin = surfDefData.Min(x => x.Elevation);

                Globals.ProgressBox.WriteLine($"Loaded Surface Definition for \"" + sElevationCol + $"\".  Min: {dMin}, Max: {dMax}.");


            }
            catch (Exception)
            {
            }
            return surfDefData;
        }

        /// <summary>
        /// Deletes the given surface features from the SurfaceFeature table, then removes them from
        /// the bound collection only if the database work succeeded. Being async void, callers
        /// cannot await it or see failures; every exception is logged to ProgressBox instead.
        /// Callers therefore cannot assume the items are gone when this method returns.
        /// </summary>
        public async static void BulkDeleteAsync(List<SurfaceFeature> itemsToDelete, ObservableCollection<SurfaceFeature> originalSurfaceFeatures)
        {
            try
            {
            
                // 1. Extract the IDs we actually need to delete from the list
                var ids = itemsToDelete.Select(i => i.SFID).Distinct().ToList();
                // An empty id list returns before touching either the database or the collection.
                if (!ids.Any()) return;

                    // 2. Perform a batched SQL "DELETE ... WHERE ID IN (...)"
            await Task.Run(() =>
            {
                using (OleDbConnection connection = new OleDbConnection(Properties.Settings.Default.ProjectConnectionString))
                {
                    connection.Open();

                    // Use a transaction for safety
                    using (OleDbTransaction transaction = connection.BeginTransaction())
                    using (OleDbCommand cmd = connection.CreateCommand())
                    {
                        cmd.Transaction = transaction;

                        // Ids are sent 100 at a time to keep each IN list short. For example, 250
                        // ids run as three statements with 100, 100 and 50 placeholders.
                        for (int i = 0; i < ids.Count; i += 100)
                        {
                            var batch = ids.Skip(i).Take(100).ToList();
                            // Use a standard DELETE statement for OleDb
                            cmd.Parameters.Clear();

                            // Manually create the parameter placeholders: ?, ?, ?...
                            string paramList = string.Join(",", Enumerable.Range(0, batch.Count).Select(_ => "?"));

                            cmd.CommandText = "DELETE FROM [SurfaceFeature] WHERE SFID IN (" + paramList + ")";

                            // Add the parameters in the order they appear in the list above
                            for (int j = 0; j < batch.Count; j++)
                            {
                                // The ids are passed as parameter values; only the "?"
                                // placeholders are concatenated into the SQL text.
                                cmd.Parameters.AddWithValue("?", batch[j]);
                            }

                            cmd.ExecuteNonQuery();
                        }

                        

                        // Commit the transaction to the database
                        transaction.Commit();
                    }
                    }
                });


                // The bound ObservableCollection is changed through the dispatcher because WPF
                // collection views reject changes made from a background thread.
                await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    // This runs on the UI Thread
                    foreach (var item in itemsToDelete.ToList())
                    {
                        // Remove matches by Equals; items that are not in the collection are
                        // ignored.
                        originalSurfaceFeatures.Remove(item);
                    }
                });
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error deleting surface features: " + ex.Message);
            }

        }


        /// <summary>
        /// Rebuilds the window's list of layout project items from Project.Current and binds it to
        /// cboTemplatePane. The existing collection instance is reused when present, so anything
        /// bound to it keeps working. SelectItemInTemplateDropDownByName relies on the
        /// ObservableCollection&lt;MyLayoutPrjItem&gt; set here. Errors are logged rather than
        /// thrown.
        /// </summary>
        public static void LoadLayoutItems(wndAlignmentSheetGeneration mainform)
        {
            try
            {
                if (mainform.lstLayoutPrjItems == null)
                {
                    mainform.lstLayoutPrjItems = new System.Collections.ObjectModel.ObservableCollection<MyLayoutPrjItem>();
                }

                mainform.lstLayoutPrjItems.Clear();

                foreach (LayoutProjectItem item in ArcGIS.Desktop.Core.Project.Current.GetItems<LayoutProjectItem>())
                {
                    // Null entries are skipped so every wrapper holds a real LayoutProjectItem.
                    if (item != null)
                    {
                        MyLayoutPrjItem aitem = new MyLayoutPrjItem()
                        {
                            Name = item.Name,
                            Url = item.Path,
                            LayoutProjectItem = item
                        };
                        mainform.lstLayoutPrjItems.Add(aitem);
                    }
                }
                // Assigning the same instance again is harmless; on the first call this connects
                // the combo to the new collection.
                mainform.cboTemplatePane.ItemsSource = mainform.lstLayoutPrjItems;

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading layout surfDefs. " + ex.Message);
            }

        }

        /// <summary>
        /// Rebuilds the window's map project item list from Project.Current and binds it to
        /// cboKeyMap, reusing the collection when present. Unlike LoadLayoutItems, it does not skip
        /// null items.
        /// </summary>
        public static void LoadMapItems(wndAlignmentSheetGeneration mainform)
        {
            try { 
                if (mainform.lstMapPrjItems == null)
                {
                    mainform.lstMapPrjItems = new ObservableCollection<MyMapPrjItem>();
                }
                else
                {
                    mainform.lstMapPrjItems.Clear();
                }
                var mapCol = ArcGIS.Desktop.Core.Project.Current.GetItems<MapProjectItem>();

                foreach (MapProjectItem item in mapCol)
                {
                    MyMapPrjItem mapItem = new MyMapPrjItem()
                    {
                        Name = item.Name,
                        MapProjectItem = item
                    };
                    mainform.lstMapPrjItems.Add(mapItem);
                }

                mainform.cboKeyMap.ItemsSource = mainform.lstMapPrjItems;
                

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading map surfDefs. " + ex.Message);
            }

            

        }

        /// <summary>
        /// Wraps every MapFrame element of the layout in a MyMapFrame for a combo box.
        /// SelectItemInMapFrameDropDownByName expects this collection type as ItemsSource. On an
        /// exception it shows a warning box and returns null, so callers must handle null.
        /// </summary>
        public static ObservableCollection<MyMapFrame> LoadMapFrames(Layout lyt)
        {
            try {
                ObservableCollection<MyMapFrame> mapFrames = new ObservableCollection<MyMapFrame>();

                if (mapFrames != null)
                {

                    // OfType keeps only map frames, so text, graphic and other element types are
                    // left out.
                    var elements = lyt.Elements.OfType<MapFrame>().ToList();
                    MapFrame[] mfs = elements.ToArray<MapFrame>();

                    foreach (var mapFrame in mfs)
                    {
                        MyMapFrame item = new MyMapFrame()
                        {
                            Name = mapFrame.Name,
                            MapFrame = mapFrame
                        };
                        mapFrames.Add(item);
                    }

                    return mapFrames;
                }
                else
                {
                    System.Windows.MessageBox.Show("There was an issue loading map frames.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }

                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("There was an issue loading map frames:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            
            
            }
            return null;

        }

        /// <summary>
        /// Reloads Globals.AllTextStyles from TSYMTable rows with Class 1, in name order, so the
        /// collection is alphabetical. A new collection is created on each call. Combos bound to
        /// the old instance keep showing it until LoadTextStylesComboBox runs again. If a row
        /// fails, the rows added before it stay in the new collection.
        /// </summary>
        public static void LoadAllTextStyles()
        {
            
            try {
                // The new instance is assigned before the query runs, so even a failed query
                // leaves an empty or partly filled collection rather than the previous one.
                Globals.AllTextStyles = new ObservableCollection<TextStyle>();

                DataTable dtTextStyles = new DataTable();

                dtTextStyles = GlobalFunctions.QueryDataTable("Select * FROM [TSYMTable] WHERE [Class] = 1 ORDER BY [NAME] ASC");

                foreach (DataRow dr in dtTextStyles.Rows)
                {
                    TextStyle textStyle = new TextStyle(true);

                    
                    if (!(dr["TSYMID"] is DBNull)) { textStyle.TSYMID = (int)dr["TSYMID"]; }

                    if (!(dr["Name"] is DBNull)) { textStyle.TextStyleName = dr["Name"].ToString(); }

                    
                    if (!(dr["FontSize"] is DBNull)) { textStyle.FontSize = Convert.ToDouble(dr["FontSize"]); }

                    if (!(dr["Color"] is DBNull))
                    {
                        // An opaque ARGB int is negative because alpha 0xFF sets the sign bit; for
                        // example, black is -16777216. A positive value therefore has alpha below
                        // 0x80 and is replaced with opaque black, while zero or negative values
                        // are kept as stored.
                        if ((int)dr["Color"] > 0)
                        {
                            textStyle.FontColor = System.Drawing.Color.Black.ToArgb();
                        }
                        else
                        {
                            textStyle.FontColor = (int)dr["Color"];
                        }

                    }
                    else
                    {
                        textStyle.FontColor = System.Drawing.Color.Black.ToArgb();
                    }


                    // Missing hot dog, halo and fill colors default to Transparent, whereas a
                    // missing font color defaults to black.
                    if (!(dr["HotDogColor"] is DBNull)) { textStyle.HotDogColor = (int)dr["HotDogColor"]; }
                    else { textStyle.HotDogColor = System.Drawing.Color.Transparent.ToArgb(); }

                    if (!(dr["HaloColor"] is DBNull)) { textStyle.HaloColor = (int)dr["HaloColor"]; }
                    else { textStyle.HaloColor = System.Drawing.Color.Transparent.ToArgb(); }

                    if (!(dr["HotDogFillColor"] is DBNull)) { textStyle.HotDogFillColor = (int)dr["HotDogFillColor"]; }
                    else { textStyle.HotDogFillColor = System.Drawing.Color.Transparent.ToArgb(); }

                    // Null flags are not assigned, so they keep whatever defaults the
                    // TextStyle(true) constructor sets.
                    if (!(dr["Bold"] is DBNull)) { textStyle.Bold = (Boolean)dr["Bold"]; }
                    if (!(dr["Italic"] is DBNull)) { textStyle.Italic = (Boolean)dr["Italic"]; }
                    if (!(dr["Underline"] is DBNull)) { textStyle.Underline = (Boolean)dr["Underline"]; }
                    if (!(dr["Halo"] is DBNull)) { textStyle.Halo = (Boolean)dr["Halo"]; }
                    if (!(dr["HotDog"] is DBNull)) { textStyle.HotDog = (Boolean)dr["HotDog"]; }
                    if (!(dr["HotDogRounded"] is DBNull)) { textStyle.HotDogRounded = (Boolean)dr["HotDogRounded"]; }
                    if (!(dr["FillHotDog"] is DBNull)) { textStyle.FillHotDog = (Boolean)dr["FillHotDog"]; }
                    if (!(dr["Font"] is DBNull)) { textStyle.FontName = dr["Font"].ToString(); }

                    if (!(dr["HaloSize"] is DBNull)) { textStyle.HaloSize = (double)dr["HaloSize"]; }
                    if (!(dr["HotDogSize"] is DBNull)) { textStyle.HotDogSize = (double)dr["HotDogSize"]; }


                    Globals.AllTextStyles.Add(textStyle);
                }


                
            }
            catch (Exception ex)
            {
                // The error is shown to the user and also logged, and the partly filled collection
                // stays in place.
                System.Windows.MessageBox.Show("Error Loading All Text Styles: " + ex.Message);
                Globals.ProgressBox.WriteLine("Error Loading All Text Styles: " + ex.Message);
            }

        }

        /// <summary>
        /// Binds the combo to the shared Globals.AllTextStyles instance, so it reflects later
        /// additions to that collection. It does not pick up a collection that a later
        /// LoadAllTextStyles call puts in its place.
        /// </summary>
        public static void LoadTextStylesComboBox(DevExpress.Xpf.Editors.ComboBoxEdit cbo)
        {
            
            try
            {
                
                cbo.Items.Clear();

                cbo.ItemsSource = Globals.AllTextStyles;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error loading text styles for " + cbo.Name);
            }
        }

        /// <summary>
        /// Collects field names from element names that have exactly four dot-separated parts and
        /// contain both sTableName and ".Header". For example, with sTableName "Grid.Profile", the
        /// element "Grid.Profile.Depth.Header" yields "Depth". Contains is a substring test, so any
        /// name embedding sTableName also matches. Returns null after logging if the layout's
        /// elements cannot be read.
        /// </summary>
        public static List<string> GetLayoutColumnNames(string sTableName, Layout pGC)
        {
            try
            {
                List<string> availableProfileColumns = new List<string>();
                foreach (Element element in pGC.Elements)
                {
                    if (element.Name.Split(".").Count() == 4)
                    {
                        if (element.Name.Contains(sTableName) & element.Name.Contains(".Header"))
                        {
                            string fieldName = element.Name.Replace(".Header", "");

                            availableProfileColumns.Add(fieldName.Replace(sTableName + ".", ""));
                        }
                    }

                }

                return availableProfileColumns;

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting LNX Template Information  " + ex.Message);
            }

            return null;
        }



        /// <summary>
        /// Floors to a multiple of dMultipleOf, toward negative infinity. For example, (47.3, 5)
        /// becomes Floor(9.46) * 5 = 45, and (-47.3, 5) becomes -50. A multiple of zero gives NaN.
        /// </summary>
        public static double RoundDownToNearestValue(double dValue, double dMultipleOf)
        {
            return Math.Floor(dValue / dMultipleOf) * dMultipleOf;
        }
        /// <summary>
        /// Rounds up to a multiple of dMultipleOf. For example, (47.3, 5) becomes Ceiling(9.46) * 5
        /// = 50, while an exact multiple such as 45 stays 45.
        /// </summary>
        public static double RoundUpToNearestValue(double dValue, double dMultipleOf)
        {
            return Math.Ceiling(dValue / dMultipleOf) * dMultipleOf;
        }

        

        /// <summary>
        /// Appends the Station and sFieldName values of FTTable to pElevationTable in ascending
        /// station order, skipping rows whose sFieldName is null. It fills and returns the caller's
        /// own table, which must already have both columns. On an error the rows already added
        /// remain, and null is returned.
        /// </summary>
        public static DataTable PopulateFT_DT(DataTable FTTable, DataTable pElevationTable, string sFieldName)
        {
            try
            {
                // Select with no filter expression returns every row, sorted here by Station. The
                // loop therefore adds rows in station order whatever order FTTable holds.
                foreach (DataRow dr in FTTable.Select("", "Station ASC"))
                {
                    DataRow drNewRow = pElevationTable.NewRow();

                    // The new row is created before this check, but it is only added to the table
                    // after a value is known, so skipped rows leave nothing behind.
                    if (dr[sFieldName] is DBNull) { continue; }


                    // Both casts need Double columns; an integer column throws and the call
                    // returns null.
                    double dElev = (double)dr[sFieldName];
                    double dSta = (double)dr["Station"];

                    drNewRow["Station"] = dSta;
                    drNewRow[sFieldName] = dElev;
                    pElevationTable.Rows.Add(drNewRow);

                    
                }
                return pElevationTable;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting Elevation Table:  " + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Unpacks a packed ARGB int into a WPF color. For example, -16777216 gives A=255, R=G=B=0,
        /// which is opaque black. This is the inverse of mediacolortoint, so stored colors
        /// round-trip unchanged. Returns Colors.Black if the conversion throws.
        /// </summary>
        public static System.Windows.Media.Color mediacolorfromint(int iColor)
        {

            try
            {
                System.Drawing.Color pColor = System.Drawing.Color.FromArgb(iColor);
                return System.Windows.Media.Color.FromArgb((byte)pColor.A, (byte)pColor.R, (byte)pColor.G, (byte)pColor.B);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message);

                return Colors.Black;
            }
        }
        /// <summary>
        /// Packs a WPF color into the signed ARGB int stored in the text style colors. Opaque
        /// colors come out negative because alpha fills the top byte.
        /// </summary>
        public static int mediacolortoint(System.Windows.Media.Color mediacolor)
        {

            try
            {
                System.Drawing.Color pColor = System.Drawing.Color.FromArgb(mediacolor.A, mediacolor.R, mediacolor.G, mediacolor.B);
                return pColor.ToArgb();
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message);

                return 0;
            }
        }

        /// <summary>
        /// True becomes "-1", the value boolfromstr maps back to true, so settings written here
        /// read back correctly.
        /// </summary>
        public static string booltostr(bool value)
        {
            try
            {
                return value ? "-1" : "0";
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error converting setting from boolean to string: value: " + value + ", ex: " + ex.Message);

            }
            return "0";
        }

        /// <summary>
        /// Matches case-insensitively through ToLower. "-1", "1" and "true" are true, and
        /// everything else is false, including "0", "false", unknown text and padded values such as
        /// " true". A null value throws on ToLower, which is caught and logged, and the result is
        /// false.
        /// </summary>
        public static bool boolfromstr(string value)
        {
            try
            {
                switch (value.ToLower())
                {
                    case "-1": return true;


                    case "1": return true;

                    case "true": return true;

                    case "0": return false;

                    case "false": return false;

                    default: break;


                }


            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error converting setting from boolean to string: value: " + value + ", ex: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// TryParse always assigns its out value and sets it to DateTime.MinValue on failure. An
        /// unparsable or null string therefore returns MinValue, not the DateTime.Now that was
        /// assigned at the start. Parsing uses the current culture.
        /// </summary>
        public static DateTime datefromstr(string value)
        {
            DateTime dateResult = DateTime.Now;
            try
            {
                if (DateTime.TryParse(value, out dateResult))
                {
                    return dateResult;
                }
                else if (DateTime.TryParse(value, out dateResult))
                {
                    return dateResult;
                }
                else
                {
                    return dateResult;
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error converting setting from date to string: value: " + value + ", ex: " + ex.Message);
            }
            return dateResult;
        }


        /// <summary>
        /// Exceptions are not caught: null throws ArgumentNullException and bad text throws
        /// FormatException to the caller. Parsing uses the current culture.
        /// </summary>
        public static decimal decfromstr(string value)
        {    
            return decimal.Parse(value);
        }
        /// <summary>
        /// Removes every '+' before parsing, so a station written as "12+50.5" parses as 1250.5.
        /// Null input throws on Contains, and bad text throws FormatException; neither is caught.
        /// </summary>
        public static double doublefromstr(string value)
        {
            if (value.Contains("+"))
            {
                value = value.Replace("+", "");
            }
            return double.Parse(value);
        }

        /// <summary>
        /// Exceptions for null, bad or out-of-range text reach the caller.
        /// </summary>
        public static int intfromstr(string value)
        {
            return int.Parse(value);
        }

        /// <summary>
        /// Looks the key up in Globals.LinearSyms first. If nothing is found or that lookup throws,
        /// it scans the combo's ItemsSource as a Collection&lt;SymbolStyleItem&gt;. That second
        /// scan is outside the try, so a null ItemsSource or one of another type throws to the
        /// caller. When nothing matches, the selection is left unchanged.
        /// </summary>
        public static void SelectItemInLinearSymbolDropDown(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string SymbolKey)
        {
            try
            {

                // Null and empty keys are treated as equal on both sides.
                var value = Globals.LinearSyms.FirstOrDefault(x => (x.Key ?? "") == (SymbolKey ?? ""));

                if (value != null)
                {
                    cbo.SelectedItem = value;

                    return;
                }

            }
            catch (Exception)
            {

                
            }


            foreach (ArcGIS.Desktop.Mapping.SymbolStyleItem item in (Collection<ArcGIS.Desktop.Mapping.SymbolStyleItem>)cbo.ItemsSource)
            {
                if ((item.Key ?? "") == (SymbolKey ?? ""))
                {
                    cbo.SelectedItem = item;
                    return;
                }
            }
        }

        /// <summary>
        /// Selects the Globals.PointSyms entry with the matching key, or else the first PointSyms
        /// entry as a default. It never looks at cbo.ItemsSource. When PointSyms is null,
        /// FirstOrDefault throws, and the exception is swallowed silently, leaving the selection
        /// unchanged.
        /// </summary>
        public static void SelectItemInPointSymbolDropDown(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string SymbolKey)
        {
            try
            {

                var value = Globals.PointSyms.FirstOrDefault(x => (x.Key ?? "") == (SymbolKey ?? ""));

                if (value != null)
                {
                    cbo.SelectedItem = value;
                    return;
                }
                else
                {
                    if (Globals.PointSyms != null)
                    {
                        if (Globals.PointSyms.Count > 0)
                        {
                            cbo.SelectedItem = Globals.PointSyms[0];

                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns true only when a layout item with exactly this Name, compared case-sensitively,
        /// is found and selected. ItemsSource must be the
        /// ObservableCollection&lt;MyLayoutPrjItem&gt; set by LoadLayoutItems; any other type
        /// throws inside the try and is logged. A null or empty source returns false.
        /// </summary>
        public static bool SelectItemInTemplateDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string Name)
        {
            try
            {
                var items = (ObservableCollection<MyLayoutPrjItem>)cbo.ItemsSource;
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        var item = items.FirstOrDefault(x => x.Name == Name);
                        {
                            if (item != null)
                            {
                                cbo.SelectedItem = item;
                                return true;
                            }

                            if (item == null) { return false; }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting layout for " + Name + ", combobox: " + cbo.Name);
            }
            return false;

        }

        /// <summary>
        /// Selects the map project item whose name equals Name, treating null and empty as equal.
        /// If there is no match or no items, the selection is left unchanged, and the caller gets
        /// no signal.
        /// </summary>
        public static void SelectItemInMapDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string Name)
        {
            try
            {
                var items = (ObservableCollection<MyMapPrjItem>)cbo.ItemsSource;
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        var item = items.FirstOrDefault(x => (x.Name ?? "") == (Name ?? ""));
                        {
                            if (item != null)
                            {
                                cbo.SelectedItem = item;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting map for " + Name + ", combobox: " + cbo.Name);
            }

        }

        /// <summary>
        /// Expects the ObservableCollection&lt;MyMapFrame&gt; that LoadMapFrames returns as
        /// ItemsSource. A null source is logged, and a missing name leaves the selection unchanged.
        /// </summary>
        public static void SelectItemInMapFrameDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string Name)
        {
            try
            {

                if (cbo.ItemsSource == null)
                {
                    Globals.ProgressBox.WriteLine("Map Frame combobox is empty! " + cbo.Name + ", " + Name);
                    return;
                }

                var item = ((ObservableCollection<MyMapFrame>)cbo.ItemsSource).FirstOrDefault(x => (x.Name ?? "") == (Name ?? ""));
                {
                    if (item != null)
                    {
                        cbo.SelectedItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting mapframe for " + Name + ", combobox: " + cbo.Name);
            }
        }

        /// <summary>
        /// Matches on GroupID, not on name, and logs each successful selection.
        /// </summary>
        public static void SelectItemInGroupDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, int ID)
        {
            try
            {
                if (cbo.ItemsSource == null)
                {
                    Globals.ProgressBox.WriteLine("Group combobox is empty! " + cbo.Name + ", Group ID: " + ID);
                    return;
                }

                var item = ((ObservableCollection<Group>)cbo.ItemsSource).FirstOrDefault(x => x.GroupID == ID);
                {
                    if (item != null)
                    {
                        cbo.SelectedItem = item;
                        Globals.ProgressBox.WriteLine("Group selected Group ID: " + ID);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting group for groupid " + ID);
            }
        }

        /// <summary>
        /// Checks that the combo has a source but searches Globals.AllTextStyles. The chosen object
        /// only matches the combo's contents when LoadTextStylesComboBox bound that same instance.
        /// A null AllTextStyles throws, which is caught and logged.
        /// </summary>
        public static void SelectItemInTextStylesDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string TextStyleName)
        {
            try
            {
                if (cbo.ItemsSource == null)
                {
                    Globals.ProgressBox.WriteLine("Could not select Text Style by Name! " + cbo.Name + ", Text Style Name: " + TextStyleName);
                    return;
                }


                var item = Globals.AllTextStyles.FirstOrDefault(x => (x.TextStyleName ?? "") == (TextStyleName ?? ""));
                {
                    if (item != null)
                    {
                        cbo.SelectedItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error setting text style.");
            }
        }

        /// <summary>
        /// A null ItemsSource returns silently, and a missing name leaves the selection unchanged.
        /// The source must be an ObservableCollection&lt;SymbolBox&gt;.
        /// </summary>
        public static void SelectItemInNorthArrowDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string NorthArrowName)
        {
            try
            {
                if (cbo.ItemsSource == null)
                {
                    return;
                }
                var item = ((ObservableCollection<SymbolBox>)cbo.ItemsSource).FirstOrDefault(x => (x.Name ?? "") == (NorthArrowName ?? ""));
                {
                    if (item != null)
                    {
                        cbo.SelectedItem = item;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error setting North Arrow by Name.");
            }
        }

        /// <summary>
        /// Searches Globals.AllTextStyles by TSYMID, so it depends on LoadAllTextStyles having run
        /// and on the combo being bound to that same collection.
        /// </summary>
        public static void SelectItemInTextStylesDropDownByTSYMID(DevExpress.Xpf.Editors.ComboBoxEdit cbo, int TSYMID)
        {
            try
            {

                if (cbo.ItemsSource == null)
                {
                    return;
                }
                var item = Globals.AllTextStyles.FirstOrDefault(x => x.TSYMID==TSYMID);
                {
                    if (item != null)
                    {
                        cbo.SelectedItem = item;
                    }
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting text style for " + TSYMID);
            }
        }

        public static void SelectItemInBandDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string BandName)
        {
            try {
                // A null ItemsSource makes the cast yield null, so Count throws. That exception is
                // caught and logged instead of returning quietly as the other selectors do.
                if (((ObservableCollection<Band>)cbo.ItemsSource).Count > 0)
                {

                    var items = (ObservableCollection<Band>)cbo.ItemsSource;

                    var item = items.FirstOrDefault(x => x.BandName == BandName);
                    {
                        if (item != null)
                        {
                            cbo.SelectedItem = item;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting band for " + BandName + ", combobox: " + cbo.Name);
            }

        }

        /// <summary>
        /// The items are Surface objects matched on SurfaceName, with null and empty names treated
        /// as equal.
        /// </summary>
        public static void SelectItemInDOCDropDownByName(DevExpress.Xpf.Editors.ComboBoxEdit cbo, string Name)
        {
            try
            {
                var items = (ObservableCollection<Surface>)cbo.ItemsSource;
                if (items != null)
                {
                    if (items.Count > 0)
                    {
                        var item = items.FirstOrDefault(x => (x.SurfaceName ?? "") == (Name ?? ""));
                        {
                            if (item != null)
                            {
                                cbo.SelectedItem = item;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting DOC item '" + Name + "'.");
            }

        }


    }



}
