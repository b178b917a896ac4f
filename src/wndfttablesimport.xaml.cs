/*
 * Copies rows from a standalone table in the active ArcGIS map into the project database table
 * named by FTTableName, writing through an ADODB connection. When the window loads, the source
 * combo is filled with the map's standalone table names, and the station controls are laid out by
 * FTTypeEvent: 2 for begin/end ranges, 3 for single stations. Choosing a source fills the six
 * field combos and loads every row of that map table into GridImport as a DataTable view. The
 * import button walks the grid rows and appends each one. When MatCategory enables WriteMaterial,
 * each new record is also linked to a material entry through InsertIntoMatDesc,
 * GetMatKeyFromMatDesc, InsertIntoMaterialTable, GetLastInsertedMID and UpdateFTTableMID, called
 * in that order on one shared connection.
 */
using ADODB;
using LightningNexGen.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Grid;
using Field = ArcGIS.Core.Data.Field;
using MessageBoxImage = System.Windows.MessageBoxImage;
namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndFTTablesImport.xaml
    /// </summary>
    public partial class wndFTTablesImport : Window
    {
        /// <summary>
        /// Chooses the layout and the station mapping: 2 writes begin/end station pairs and 3
        /// writes a single station. The import button does nothing for any other value.
        /// ImportFTtable overwrites it with MatEvent from MatCategory before any rows are written.
        /// </summary>
        public int FTTypeEvent { get; set; }

        /// <summary>
        /// Written into each new record's AID field only when it is greater than -1. It is also
        /// passed unchanged to the Material and TriggerEvents inserts.
        /// </summary>
        public long AID { get; set; }

        /// <summary>
        /// Read only when the TriggerEvents row is written after an import into an SQL-backed
        /// project.
        /// </summary>
        public long ProjID { get; set; }

        /// <summary>
        /// Name of the destination table. It is also the key for the MatCategory and Attribute
        /// lookups. The text after its first three characters becomes the material category.
        /// </summary>
        public string FTTableName { get; set; }

        public wndFTTablesImport()
        {

            InitializeComponent();
            // Handlers are attached here in code, so Loaded fills the source list only once
            // InitializeComponent has created the controls.
            Loaded += Ximport_Loaded;
            btnImport.Click += btnImportFile_Click;
            cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
            btnClose.Click += btnClose_Click;
            cboFromField.SelectedIndexChanged += cboFromField_SelectedIndexChanged;
            cboToField.SelectedIndexChanged += cboToField_SelectedIndexChanged;

        }

        /// <summary>
        /// Fills the source combo and then adjusts the layout. Type 2 only makes stkEnd and sepEnd
        /// visible; the slope and equation end rows keep their XAML visibility. Type 3 collapses
        /// every end row and relabels the begin labels as plain station labels. With any other
        /// value the layout is left untouched.
        /// </summary>
        private void Ximport_Loaded(object sender, RoutedEventArgs e)
        {
            AddTables(this.cboSource);
            if (FTTypeEvent == 2)
            {
                stkEnd.Visibility = Visibility.Visible;
                sepEnd.Visibility = Visibility.Visible;

            }
            else if (FTTypeEvent == 3)
            {
                stkEnd.Visibility = Visibility.Collapsed;
                sepEnd.Visibility = Visibility.Collapsed;
                stkEndSlope.Visibility = Visibility.Collapsed;
                sepEndSlope.Visibility = Visibility.Collapsed;
                stkEndEq.Visibility = Visibility.Collapsed;
                lblBeginStationLabel.Content = "Station Field";
                lblBeginStationLabelSlope.Content = "Slope Station Field";
                lblBeginStationLabelEq.Content = "Equation Station Field";
            }
        }

        /// <summary>
        /// Appends the name of every standalone table in the active map to cbo. Items are never
        /// cleared, so calling this twice lists each table twice. A view that is not a map shows a
        /// message and adds nothing. Any other failure, such as having no active view, is caught
        /// and its message is shown.
        /// </summary>
        public void AddTables(DevExpress.Xpf.Editors.ComboBoxEdit cbo)
        {
            try
            {
                MapView mapView = MapView.Active;
                if (mapView.Map.MapType != MapType.Map)
                {
                    MessageBox.Show("Please switch you view to the map that contains the data your are going to import.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Map map = mapView.Map;

                if (map.StandaloneTables.Count > 0)
                {
                    for (int i = 0; i <= map.StandaloneTables.Count - 1; i++)
                    {
                        StandaloneTable _tbl = map.StandaloneTables[i];
                        cbo.Items.Add(_tbl.Name);
                    }
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the grid's scroll animation with a single DoubleAnimation that runs from the
        /// old offset to the new offset over 600 ms.
        /// </summary>
        private void Table_CustomScrollAnimation(object sender, CustomScrollAnimationEventArgs e)
        {
            e.Storyboard = new Storyboard();
            DoubleAnimation anim = new DoubleAnimation()
            {
                From = e.OldOffset,
                To = e.NewOffset,
                Duration = new Duration(TimeSpan.FromMilliseconds(600)),
                EasingFunction = new ExponentialEase() { Exponent = 0 }
            };
            e.Storyboard.Children.Add(anim);
        }

        /// <summary>
        /// Both accepted event types run the same import, and any other FTTypeEvent value does
        /// nothing. Exceptions that escape the import are caught here without a message.
        /// </summary>
        private void btnImportFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FTTypeEvent == 3)
                {
                    ImportFTtable();
                }
                else if (FTTypeEvent == 2)
                {
                    ImportFTtable();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Appends every row the grid shows to FTTableName through one keyset recordset, then
        /// records the FTID range that was written. The whole run shares the dbs connection with
        /// the material helpers, and every helper reopens dbs when it finds it closed.
        /// </summary>
        public void ImportFTtable()
        {
            // fb and lb hold the first and last FTID written, with -1 meaning nothing is written
            // yet. ctr counts committed rows. flds and suffix are parallel lists, so entry i in
            // each describes the same attribute. lstColumns collects the material pieces for one
            // row.
            Recordset RS = new Recordset();
            Recordset rsAtts = new Recordset();
            long ctr = 0;
            int fb = -1;
            int lb = -1;
            List<string> flds = new List<string>();
            List<string> suffix = new List<string>();
            List<string> lstColumns = new List<string>();
            string colText;
            bool WriteMaterial = false;
            Recordset rsCat = new Recordset();
            Connection dbs = new Connection();
            var countOfRecords = 0;
            bool importFailed = false;

            try
            {
                // A freshly created Connection starts closed, so this open always runs on entry.
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }

                try
                {

                    // Single quotes in the table name are doubled before it goes into the literal.
                    // MatEvent replaces the FTTypeEvent set by the caller. If this lookup throws,
                    // a message is shown, FTTypeEvent keeps its earlier value and WriteMaterial
                    // stays false.
                    colText = $"select [MatEvent], [WriteMaterial] from [MatCategory] where [MatCode] = '{FTTableName?.Replace("'", "''")}'";
                    rsCat.Open(colText, dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                    FTTypeEvent = Convert.ToInt32(rsCat.Fields["MatEvent"].Value);
                    // A null WriteMaterial is treated as false, so no material rows are produced
                    // for that table.
                    if (rsCat.Fields["WriteMaterial"].Value is System.DBNull == false)
                    {
                        WriteMaterial = (bool)rsCat.Fields["WriteMaterial"].Value;
                    }
                    else
                    {
                        WriteMaterial = false;
                    }
                    rsCat.Close();
                }
                catch (Exception ex)
                {
                    rsCat.Close();
                    MessageBox.Show(ex.Message);
                }

                // The number of rows to import is taken from the grid's VisibleRowCount. Rows are
                // later fetched by handle from 0 up to that count minus one.
                countOfRecords = GridImport.VisibleRowCount;

                string s = "";
                string colName = "";
                // Attributes with Display above zero, ordered by Display, become the columns whose
                // values are joined into the material description for each row.
                string attQuery = $"SELECT [Attribute], [Suffix] FROM [Attribute] WHERE (([Attribute].[Display] > 0) AND ([Attribute].[Code] ='{FTTableName?.Replace("'", "''")}')) ORDER BY [Attribute].[Display]";
                rsAtts.Open(attQuery, dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                // With no display attributes, the description is built from [Code] alone with an
                // empty suffix. This keeps flds and suffix the same length.
                if (rsAtts.RecordCount == 0)
                {
                    flds.Add("[Code]");
                    suffix.Add("");
                }
                else
                {
                    rsAtts.MoveFirst();
                    while (!rsAtts.EOF)
                    {
                        // A null Attribute leaves colName unchanged from the previous row, so the
                        // earlier name is added again. On the first row the unchanged value is the
                        // empty string.
                        if (rsAtts.Fields["Attribute"].Value is System.DBNull == false)
                        {
                            colName = "[" + rsAtts.Fields["Attribute"].Value + "]";
                        }
                        if (colName.Contains("'"))
                        {
                            colName = colName.Replace("'", @"''");
                        }
                        flds.Add(colName);

                        // Single quotes in a suffix become double-quote characters. A null suffix
                        // becomes empty, so suffix[i] always exists for flds[i].
                        if (!(rsAtts.Fields["Suffix"].Value is System.DBNull))
                        {
                            s = rsAtts.Fields["Suffix"].Value.ToString();
                            if (s.Contains("'"))
                            {
                                s = s.Replace("'", "\"");
                            }
                        }
                        else
                        {
                            s = "";
                        }
                        suffix.Add(s);

                        rsAtts.MoveNext();
                    }
                }
                Cursor = System.Windows.Input.Cursors.Wait;
                // For example, flds [Size] and [Type] give "[Size], [Type]". This is the column
                // list of the per-row material query.
                string strF = String.Join(", ", flds.ToArray());
                ProgressDialog progDialog = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Importing Data - Please Wait...", "Cancelling...", (uint)countOfRecords, false);
                progDialog.Show();
                CancelableProgressorSource cps = new CancelableProgressorSource(progDialog);
                try
                {
                    // Above 20000 rows the user must answer Yes. Any other answer returns, and the
                    // finally block still closes the recordset and the connection.
                    if (countOfRecords > 20000)
                    {
                        MessageBoxResult result = MessageBox.Show($"There are {countOfRecords} records to import.  Continue?",
                            "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                        if (result != MessageBoxResult.Yes)
                        {
                            Cursor = System.Windows.Input.Cursors.Arrow;
                            return;
                        }
                    }
                    if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                    {
                        dbs.Open(Settings.Default.ProjectConnectionString);
                    }
                    // A keyset cursor with optimistic locking on the whole destination table is
                    // what allows AddNew and Update to append rows.
                    RS.Open("Select * From [" + FTTableName + "]", dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                    //Create a progress bar
                    cps.Max = (uint)countOfRecords;
                    cps.Value = 0;
                    progDialog.Show();
                    cps.Message = "Importing Data...";
                    for (int r = 0; r <= countOfRecords - 1; r++)
                    {
                        RS.AddNew();
                        lstColumns.Clear();
                        // GetRow yields a DataRowView because AddAllRecordsToView binds the grid
                        // to a DataTable's DefaultView.
                        DataRowView rowView = (DataRowView)GridImport.GetRow(r);
                        if (AID > -1)
                        { RS.Fields["AID"].Value = AID; }

                        // For a point event, Station and Measure both take the From field. Slope
                        // and equation stations are written only when the source value is not
                        // null, so a null leaves the destination field unset.
                        if (FTTypeEvent == 3)
                        {

                            RS.Fields["Station"].Value = rowView.Row[this.cboFromField.SelectedItem.ToString()];
                            if (!(rowView.Row[this.cboFromFieldSlope.SelectedItem.ToString()] is System.DBNull))

                                RS.Fields["SlopeSta"].Value = rowView.Row[this.cboFromFieldSlope.SelectedItem.ToString()];
                            if (!(rowView.Row[this.cboFromFieldEq.SelectedItem.ToString()] is System.DBNull))

                                RS.Fields["EQSta"].Value = rowView.Row[this.cboFromFieldEq.SelectedItem.ToString()];
                            RS.Fields["Measure"].Value = rowView.Row[this.cboFromField.SelectedItem.ToString()];

                        }
                        else if (FTTypeEvent == 2)
                        {
                            double val1 = (double)rowView.Row[this.cboFromField.SelectedItem.ToString()];
                            // For a range event, the From field fills both Beg_Sta and Beg_Mea,
                            // and the To field fills End_Sta and End_Mea. The slope and equation
                            // pairs are again skipped when their source value is null.
                            RS.Fields["Beg_Sta"].Value = rowView.Row[this.cboFromField.SelectedItem.ToString()];
                            RS.Fields["End_Sta"].Value = rowView.Row[this.cboToField.SelectedItem.ToString()];
                            RS.Fields["Beg_Mea"].Value = rowView.Row[this.cboFromField.SelectedItem.ToString()];
                            RS.Fields["End_Mea"].Value = rowView.Row[this.cboToField.SelectedItem.ToString()];
                            if (!(rowView.Row[this.cboFromFieldSlope.SelectedItem.ToString()] is System.DBNull))
                            { RS.Fields["BegSlopeSta"].Value = rowView.Row[this.cboFromFieldSlope.SelectedItem.ToString()]; }
                            if (!(rowView.Row[this.cboToFieldSlope.SelectedItem.ToString()] is System.DBNull))
                            { RS.Fields["EndSlopeSta"].Value = rowView.Row[this.cboToFieldSlope.SelectedItem.ToString()]; }
                            if (!(rowView.Row[this.cboFromFieldEq.SelectedItem.ToString()] is System.DBNull))
                            { RS.Fields["BegEQSta"].Value = rowView.Row[this.cboFromFieldEq.SelectedItem.ToString()]; }
                            if (!(rowView.Row[this.cboToFieldEq.SelectedItem.ToString()] is System.DBNull))
                            { RS.Fields["EndEQSta"].Value = rowView.Row[this.cboToFieldEq.SelectedItem.ToString()]; }

                        }
                        // Every record is stamped with the source table name, the destination
                        // code, the Windows user name, the current time and a Source of 5.
                        RS.Fields["FileName"].Value = this.cboSource.SelectedItem.ToString();
                        RS.Fields["Code"].Value = this.FTTableName;
                        RS.Fields["User"].Value = Environment.UserName;
                        RS.Fields["LastModifiedDate"].Value = DateTime.Now;
                        RS.Fields["Source"].Value = 5;
                        // Copies every grid column whose FieldName exactly matches a destination
                        // field name. This runs after the mapped fields above, so a source column
                        // named, for example, Station or Code overwrites the value already set.
                        // Int32, double and Decimal values are stored as double, other values as
                        // they are, and nulls as DBNull.
                        for (var i = 0; i <= GridImport.Columns.Count - 1; i++)
                        {
                            foreach (ADODB.Field cf in RS.Fields)
                            {
                                try
                                {
                                    if (cf.Name == this.GridImport.Columns[i].FieldName)
                                    {
                                        string colN = cf.Name;
                                        if (!(rowView.Row[colN] is System.DBNull))
                                        {
                                            var val = rowView.Row[colN];
                                            if (val is Int32 || val is double || val is Decimal)
                                            {
                                                double dVal = Convert.ToDouble(val);
                                                RS.Fields[colN].Value = dVal;
                                            }
                                            else
                                            {
                                                RS.Fields[colN].Value = val;
                                            }
                                        }
                                        else
                                        {
                                            RS.Fields[colN].Value = System.DBNull.Value;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Rethrowing ends the row loop and sends control to the
                                    // import's catch. Rows already updated stay in the table.
                                    throw;
                                }
                            }
                        }

                        // Update commits the new row. FTID is then read from that same record, and
                        // fb keeps only the first value read.
                        RS.Update();
                        if (fb == -1)
                        {
                            fb = (int)RS.Fields["FTID"].Value;
                        }
                        if (WriteMaterial)
                        {
                            Recordset recordset5 = new Recordset();
                            // The category is the table name minus its first three characters, for
                            // example "FT_Pipe" gives "Pipe".
                            string mc = FTTableName.Substring(3);
                            double begSta = 0.0;
                            double endSta = 0.0;
                            string material;
                            if (FTTypeEvent == 2)
                            {
                                // Re-reads the row with the highest FTID, which is the one just
                                // written when FTIDs increase. The attribute columns sit at
                                // positions 0 to flds.Count-1, and Beg_Sta and End_Sta sit at
                                // flds.Count and flds.Count+1.
                                recordset5.Open(
                                    $"SELECT Top 1 {strF}, Beg_Sta, End_Sta FROM  [{FTTableName}] ORDER BY FTID DESC", dbs,
                                    CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                                if (recordset5.RecordCount > 0)
                                {

                                    for (int i = 0; i <= flds.Count - 1; i++)
                                    {
                                        var items = "";
                                        // A value starting with "FT_" loses that prefix, and each
                                        // value is followed by its trimmed suffix. For example,
                                        // "FT_Steel" with suffix "" and "12" with suffix " in"
                                        // give the pieces "Steel" and "12in".
                                        if (recordset5.Fields[i].Value.ToString().StartsWith("FT_"))
                                        {
                                            items = recordset5.Fields[i].Value.ToString().Substring(3);
                                        }
                                        else
                                        {
                                            items = recordset5.Fields[i].Value.ToString();
                                        }

                                        var sfx = suffix[i].ToString().Trim();
                                        lstColumns.Add(items + sfx);
                                    }

                                    // The stations are parsed from their text form, so a null
                                    // station gives an empty string and the parse throws.
                                    begSta = double.Parse(recordset5.Fields[flds.Count].Value.ToString());
                                    endSta = double.Parse(recordset5.Fields[flds.Count + 1].Value.ToString());
                                }
                            }
                            else if (FTTypeEvent == 3)
                            {
                                recordset5.Open(
                                    $"SELECT Top 1 {strF}, Station FROM  [{FTTableName}] ORDER BY FTID DESC", dbs,
                                    CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                                if (recordset5.RecordCount > 0)
                                {

                                    for (int i = 0; i <= flds.Count - 1; i++)
                                    {
                                        var items = "";
                                        if (recordset5.Fields[i].Value.ToString().StartsWith("FT_"))
                                        {
                                            items = recordset5.Fields[i].Value.ToString().Substring(3);
                                        }
                                        else
                                        {
                                            items = recordset5.Fields[i].Value.ToString();
                                        }

                                        var sfx = suffix[i].ToString().Trim();
                                        lstColumns.Add(items + sfx);
                                    }

                                    // A point event uses its single Station for both ends, so its
                                    // material spans zero length.
                                    begSta = (double)recordset5.Fields[flds.Count].Value;
                                    endSta = (double)recordset5.Fields[flds.Count].Value;
                                }
                            }
                            recordset5.Close();
                            // Pieces are joined with no separator, so the example pieces become
                            // "Steel12in". This string is the MatDesc that is looked up or
                            // inserted.
                            material = String.Join("", lstColumns.ToArray());
                            InsertIntoMatDesc(material, mc, begSta, endSta, dbs, FTTableName, AID, Convert.ToInt64(RS.Fields["FTID"].Value));
                        }
                        // lb is overwritten on every row and ends up as the FTID of the last
                        // committed row.
                        ctr++;
                        lb = (int)RS.Fields["FTID"].Value;
                        // Cancellation is checked only after a row is committed, so the row in
                        // progress is kept and the loop stops before the next one.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            break;
                        }
                        cps.Progressor.Value = (uint)ctr;
                    }

                    progDialog.Hide();
                }
                catch (Exception ex)
                {
                    importFailed = true;
                    if (ex.Message.ToLower().Contains("type mismatch"))
                    {
                        RS.CancelUpdate();
                    }
                    MessageBox.Show(ex.Message, "Import", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                finally
                {
                    if (RS.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        RS.Close();
                    }

                    if (dbs.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        dbs.Close();
                    }
                }
                // When at least one row was written to an SQL-backed project, the range fb to lb
                // is logged, for example FTIDs 101 and 150 give "101-150". A failed or cancelled
                // run clears the grid instead of reporting success, and so does a run that wrote
                // nothing.
                if (ctr != 0)
                {
                    if (Settings.Default.DBTypeSQL)
                    {
                        InsertRecordForTriggerEvent(false, dbs, FTTableName, fb, lb, AID, ProjID);
                    }
                    if (!importFailed && !cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        // The format groups thousands, so 12345 is shown as "12,345".
                        ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show((ctr.ToString("###,###,###") + " Records Imported into " + FTTableName + " Table"), "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        this.GridImport.ItemsSource = null;
                    }
                }
                else
                {
                    this.GridImport.ItemsSource = null;
                }
                ReadAtts();
                // The trigger insert may have reopened the connection, so it is closed again here.
                if (dbs.State == (int)ObjectStateEnum.adStateOpen)
                {
                    dbs.Close();
                }
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                MessageBox.Show(ex.Message ?? "", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                if (dbs.State == (int)ObjectStateEnum.adStateOpen)
                {
                    dbs.Close();
                }

            }
        }

        /// <summary>
        /// Finds or creates the MatDesc row for matDesc and then continues the material chain. The
        /// Exists flag tells GetMatKeyFromMatDesc whether to look up the key by description or take
        /// the newest key. A failure at any step shows a message and stops the chain for this row
        /// only, so the import goes on.
        /// </summary>
        private void InsertIntoMatDesc(string matDesc, string matcategory, double begsta, double endsta, ADODB.Connection dbs, string FTTableName, long AID, long FTID)
        {
            Recordset recordset = new Recordset();
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }
                string query = "SELECT MatDesc FROM MatDesc WHERE MatDesc = '" + matDesc.Replace("'", "''") + "'";
                recordset.Open(query, dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                // An exact description match reuses the existing entry, so identical descriptions
                // share one MatKey.
                if (recordset.RecordCount > 0)
                {
                    GetMatKeyFromMatDesc(matDesc, true, begsta, endsta, dbs, FTTableName, AID, FTID);
                    recordset.Close();
                }
                else
                {
                    string sql = $"INSERT INTO MatDesc (MatDesc, MatCategory) VALUES ('{matDesc.Replace("'", "''")}', '{matcategory.Replace("'", "''")}')";
                    try
                    {
                        dbs.Execute(sql, out object insertCount);
                        // The chain continues only when the insert reports exactly one affected
                        // row.
                        if ((int)insertCount == 1)
                        {
                            GetMatKeyFromMatDesc(matDesc, false, begsta, endsta, dbs, FTTableName, AID, FTID);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "MatDesc Insert Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (COMException comException)
            {
                MessageBox.Show(comException.Message, "MatDesc Insert Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MatDesc Insert Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Resolves the MatKey and passes it to InsertIntoMaterialTable. For a newly inserted
        /// description it takes the largest MatKey in the table, relying on the new row holding the
        /// highest key. The value is cast to int, so a missing key ends in the Exception catch with
        /// a message.
        /// </summary>
        private void GetMatKeyFromMatDesc(string matdesc, bool Exists, double begsta, double endsta, ADODB.Connection dbs, string FTTableName, long AID, long FTID)
        {
            Recordset recordset = new Recordset();
            string query = "";
            int matkey = 0;
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }
                if (Exists == true)
                {
                    query = $"SELECT MatKey FROM MatDesc WHERE MatDesc = '{matdesc.Replace("'", "''")}'";
                }
                else
                {
                    query = "SELECT Top 1 MatKey FROM MatDesc ORDER BY MatKey DESC";
                }
                recordset.Open(query, dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                matkey = (int)recordset.Fields["MatKey"].Value;
                recordset.Close();
                InsertIntoMaterialTable(matkey, begsta, endsta, dbs, FTTableName, AID, FTID);
            }
            catch (COMException comException)
            {
                MessageBox.Show(comException.Message, "Retrieve MatKey COMEXE", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Retrieve MatKey", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a Material row tying AID and the station span to matKey. The numbers are written
        /// into the SQL text as C# formats them. Only a one-row insert leads on to
        /// GetLastInsertedMID.
        /// </summary>
        private void InsertIntoMaterialTable(int matKey, double begsta, double endsta, ADODB.Connection dbs, string FTTableName, long AID, long FTID)
        {
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }
                string sql = $"INSERT INTO Material (AID, BegSta, EndSta, MatKey) VALUES ({AID}, {begsta}, {endsta}, {matKey})";
                dbs.Execute(sql, out object insertCount);
                if ((int)insertCount == 1)
                {
                    GetLastInsertedMID(FTID, dbs, FTTableName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Insert Material", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Takes the largest MID as the Material row just added and writes it onto the imported
        /// record. On failure it shows a message and closes the shared connection.
        /// </summary>
        private void GetLastInsertedMID(long FTID, ADODB.Connection dbs, string FTTableName)
        {
            Recordset recordset = new Recordset();
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }
                string query = "";
                query = "SELECT Top 1 MID FROM Material ORDER BY MID DESC";
                recordset.Open(query, dbs, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                int mid = (int)recordset.Fields["MID"].Value;
                recordset.Close();
                UpdateFTTableMID(FTID, mid, dbs, FTTableName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Retrieve MID", MessageBoxButton.OK, MessageBoxImage.Error);
                if (dbs.State == (int)ObjectStateEnum.adStateOpen)
                {
                    dbs.Close();
                }
            }
        }

        /// <summary>
        /// Sets MID on the destination row whose FTID is the one just imported, which completes the
        /// link from the record to its Material entry. The affected-row count is read but leads to
        /// no further action.
        /// </summary>
        private void UpdateFTTableMID(long FTID, int mid, ADODB.Connection dbs, string FTTableName)
        {
            string sql = "";
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }
                sql = $"UPDATE [{FTTableName}] SET [MID] = {mid} WHERE ([FTID]={FTID})";
                dbs.Execute(sql, out object insertCount);
                if ((int)insertCount == 1)
                {
                    //don't need to do anything
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Update FT_Table", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Logs the imported FTID range, the user, the short date and the replace flag in
        /// TriggerEvents. Any error is shown and not rethrown.
        /// </summary>
        private void InsertRecordForTriggerEvent(bool replace, ADODB.Connection dbs, string FTTableName, long FirstFTID, long LastFTID, long AID, long ProjID)
        {
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Settings.Default.ProjectConnectionString);
                }

                string newIds = FirstFTID + "-" + LastFTID;

                string sql = $"INSERT INTO [TriggerEvents] ([EventName], [AID], [IDRange], [Triggered_By], [Date_Triggered], [Replace], [ProjID]) VALUES ('{FTTableName?.Replace("'", "''")}', {AID.ToString()}, '{newIds}', '{Environment.UserName.Replace("'", "''")}', '{DateTime.Now.ToShortDateString()}', {replace.ToString()}, {ProjID.ToString()})";
                // Every "True" and "False" in the statement text becomes 1 or 0, which turns the
                // boolean into a numeric literal.
                sql = sql.Replace("False", 0.ToString()).Replace("True", 1.ToString());  //need the Replace to be a byte value of 1 =True and zero=False
                dbs.Execute(sql, out object insertCount);
                if ((int)insertCount == 1)
                {
                    FirstFTID = -1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "TriggerEvent Table entry", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Reads the attribute names defined for FTTableName, ordered by Column, together with the
        /// schema list from QuerySchema. For type 2 or type 3 it checks that the required
        /// attributes exist and that the table appears in the schema. Only then does it load the
        /// whole table and check the same names against its columns, and a successful match takes
        /// no further action. Errors are shown with a fixed prefix.
        /// </summary>
        public void ReadAtts()
        {
            List<string> _atts = new List<string>();
            try
            {
                DataTable dt = GlobalFunctions.QueryDataTable("select [Attribute] from [Attribute] where [Code] = '" + FTTableName?.Replace("'", "''") + "' order by [Column]",
                    "");
                List<string> srs = GlobalFunctions.QuerySchema("");
                if (dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        _atts.Add(dr["Attribute"].ToString());
                    }
                    if (FTTypeEvent == 2)
                    {
                        // The single & evaluates every Contains call rather than stopping at the
                        // first false one.
                        if (_atts.Contains("FTID") & _atts.Contains("AID") & _atts.Contains("MID") & _atts.Contains("Code") & _atts.Contains("Beg_Sta") & _atts.Contains("Beg_Mea") &
                            _atts.Contains("BegSlopeSta") & _atts.Contains("BegEQSta") & srs.Contains(FTTableName))
                        {
                            DataTable dtFT = GlobalFunctions.QueryDataTable("Select * from " + FTTableName, "");
                            if (dtFT.Columns.IndexOf("FTID") > -1 & dtFT.Columns.IndexOf("AID") > -1 & dtFT.Columns.IndexOf("MID") > -1 & dtFT.Columns.IndexOf("Code") > -1 &
                                dtFT.Columns.IndexOf("Beg_Sta") > -1 & dtFT.Columns.IndexOf("Beg_Mea") > -1 & dtFT.Columns.IndexOf("BegSlopeSta") > -1 & dtFT.Columns.IndexOf("BegEQSta") > -1)
                            {
                            }
                        }
                    }
                    else if (FTTypeEvent == 3)
                    {
                        if (_atts.Contains("FTID") & _atts.Contains("AID") & _atts.Contains("MID") & _atts.Contains("Code") & _atts.Contains("Station") & _atts.Contains("SlopeSta") &
                            _atts.Contains("EQSta") & _atts.Contains("Measure") & srs.Contains(FTTableName))
                        {
                            DataTable dtFT = GlobalFunctions.QueryDataTable("Select * from " + FTTableName, "");
                            if (dtFT.Columns.IndexOf("FTID") > -1 & dtFT.Columns.IndexOf("AID") > -1 & dtFT.Columns.IndexOf("MID") > -1 & dtFT.Columns.IndexOf("Code") > -1 &
                                dtFT.Columns.IndexOf("Station") > -1 & dtFT.Columns.IndexOf("SlopeSta") > -1 & dtFT.Columns.IndexOf("EQSta") > -1 & dtFT.Columns.IndexOf("Measure") > -1)
                            {
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error querying the FT table for errors:  " + ex.Message);
            }
        }

        /// <summary>
        /// Appends the chosen table's field names to all six field combos in the same order, which
        /// the index mirroring in the From and To handlers depends on. The combos are not cleared,
        /// so picking another source adds to the existing lists. Exceptions thrown after the await
        /// are still caught here because they surface inside this try.
        /// </summary>
        private async void cboSource_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                string tblname = this.cboSource.SelectedItem.ToString();
                MapView mapView = MapView.Active;
                if (mapView.Map.MapType != MapType.Map)
                {
                    MessageBox.Show("Please switch you view to the map that contains the data your are going to import.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                Map map = mapView.Map;
                foreach (StandaloneTable tbl in map.StandaloneTables)
                {
                    if (tbl.Name == tblname)
                    {
                        if (tbl == null)
                            return;
                        var listitems = await GlobalFunctions.getfieldnamesStandaloneTable(tbl);
                        foreach (string item in listitems)
                        {
                            this.cboFromField.Items.Add(item);
                            this.cboToField.Items.Add(item);
                            this.cboFromFieldSlope.Items.Add(item);
                            this.cboToFieldSlope.Items.Add(item);
                            this.cboFromFieldEq.Items.Add(item);
                            this.cboToFieldEq.Items.Add(item);
                        }
                    }
                }
                // The grid is reloaded on every source change. The import button is enabled
                // whenever the source list has any items.
                ReadAtts();
                AddAllRecordsToView();
                this.btnImport.IsEnabled = this.cboSource.Items.Count > 0;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds GridImport from every row of the selected map table. Numeric fields become
        /// Double columns and every other type becomes a String column. Unlike AddTables, a non-map
        /// view only shows the message and execution continues. If no table with the selected name
        /// is found, indexing the empty result throws and its message is shown.
        /// </summary>
        public async void AddAllRecordsToView()
        {
            try
            {
                MapView mapView = MapView.Active;
                if (mapView.Map.MapType != MapType.Map)
                {
                    MessageBox.Show("Please switch you view to the map that contains the data your are going to import.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                Map map = mapView.Map;
                var tableName = this.cboSource.SelectedItem.ToString();
                IReadOnlyList<StandaloneTable> tblX = map.FindStandaloneTables(tableName);
                StandaloneTable psatbl = tblX[0];
                Table tbl = null;
                if (this.cboSource.SelectedIndex > -1)
                {
                    int Fmid = this.cboFromField.SelectedIndex;
                    int Tmid = this.cboToField.SelectedIndex;

                    DataTable dtFTT = GlobalFunctions.QueryDataTable("Select * FROM [" + FTTableName + "]", "");
                    List<Field> lstFields = new List<Field>();
                    // Reading the table and its definition runs inside QueuedTask.Run, because
                    // ArcGIS core data calls must run on its worker thread.
                    await QueuedTask.Run(() =>
                    {
                        tbl = psatbl.GetTable();
                        foreach (var itemfield in tbl.GetDefinition().GetFields())
                        {
                            lstFields.Add(itemfield);
                        }

                    });
                    DataTable DT = new DataTable();
                    var ctrf = 0;
                    // ctrf advances in every branch, so it always equals i and the DataTable
                    // columns follow the field order exactly.
                    for (var i = 0; i <= lstFields.Count - 1; i++)
                    {
                        if (lstFields[i].FieldType == FieldType.Double || lstFields[i].FieldType == FieldType.Single || lstFields[i].FieldType == FieldType.Integer || lstFields[i].FieldType == FieldType.SmallInteger)
                        {
                            DT.Columns.Add(lstFields[ctrf].Name.ToString(), System.Type.GetType("System.Double"));
                            DT.Columns[ctrf].ColumnName = lstFields[ctrf].Name.ToString();
                            ctrf++;
                        }
                        else if (lstFields[i].FieldType == FieldType.Date || lstFields[i].FieldType == FieldType.String || lstFields[i].FieldType == FieldType.GUID)
                        {
                            DT.Columns.Add(lstFields[ctrf].Name.ToString(), System.Type.GetType("System.String"));
                            DT.Columns[ctrf].ColumnName = lstFields[ctrf].Name.ToString();
                            ctrf++;
                        }
                        else
                        {
                            DT.Columns.Add(lstFields[ctrf].Name.ToString(), System.Type.GetType("System.String"));
                            DT.Columns[ctrf].ColumnName = lstFields[ctrf].Name.ToString();
                            ctrf++;
                        }
                    }

                    await QueuedTask.Run(() =>
                    {

                        // The loop reads Current after the first MoveNext and ends when Current is
                        // null. A row that throws while being copied is dropped before
                        // DT.Rows.Add, so only complete rows reach the grid.
                        using (RowCursor rowCursor = tbl.Search())
                        {
                            if (rowCursor.MoveNext())
                            {
                                while (rowCursor.Current != null)
                                {
                                    try
                                    {
                                        Row row = rowCursor.Current;
                                        DataRow dr = DT.NewRow();  //create a new row in data table
                                        for (var i = 0; i <= lstFields.Count - 1; i++)
                                        {
                                            if (!(row[i] is System.DBNull))
                                            {
                                                // Nullness is tested by index but the value is
                                                // copied by column name, and both refer to the same
                                                // field because the columns were created in field
                                                // order.
                                                dr[DT.Columns[i].ColumnName] = row[DT.Columns[i].ColumnName];
                                            }
                                            else
                                            {
                                                dr[i] = System.DBNull.Value;

                                            }

                                        }
                                        DT.Rows.Add(dr);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    rowCursor.MoveNext();
                                }
                            }
                        }

                    });
                    // This runs after the await, back on the window's thread, so it can set the
                    // grid's ItemsSource directly.
                    this.GridImport.ItemsSource = DT.DefaultView;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Refills lst with the field names of pTable, but only while the window is loaded. A null
        /// table just empties the list. Any item that fails to add is skipped.
        /// </summary>
        public async void populateFieldList(ListBox lst, Table pTable)
        {
            if (this.IsLoaded)
            {
                lst.Items.Clear();
                if (pTable != null)
                {
                    lst.Items.Clear();
                    var listitems = await GlobalFunctions.getfieldnamesFromTable(pTable);
                    foreach (string item in listitems)
                    {
                        try
                        {
                            lst.Items.Add(item);

                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }

        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// For type 2 or 3, choosing a From field makes the slope and equation From combos select
        /// the same index. This works because all six combos hold the same list in the same order.
        /// </summary>
        private void cboFromField_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FTTypeEvent == 2)
                {
                    this.cboFromFieldSlope.SelectedIndex = this.cboFromField.SelectedIndex;
                    this.cboFromFieldEq.SelectedIndex = this.cboFromField.SelectedIndex;
                }
                else if (FTTypeEvent == 3)
                {
                    this.cboFromFieldSlope.SelectedIndex = this.cboFromField.SelectedIndex;
                    this.cboFromFieldEq.SelectedIndex = this.cboFromField.SelectedIndex;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Mirrors the To field's index onto the slope and equation To combos. The type 2 branch
        /// sets each one twice to the same value.
        /// </summary>
        private void cboToField_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (FTTypeEvent == 2)
                {
                    this.cboToFieldSlope.SelectedIndex = this.cboToField.SelectedIndex;
                    this.cboToFieldEq.SelectedIndex = this.cboToField.SelectedIndex;
                    this.cboToFieldSlope.SelectedIndex = this.cboToField.SelectedIndex;
                    this.cboToFieldEq.SelectedIndex = this.cboToField.SelectedIndex;
                }
                else if (FTTypeEvent == 3)
                {
                    this.cboToFieldSlope.SelectedIndex = this.cboToField.SelectedIndex;
                    this.cboToFieldEq.SelectedIndex = this.cboToField.SelectedIndex;
                }
            }
            catch (Exception ex)
            {
            }
        }
    }

}
