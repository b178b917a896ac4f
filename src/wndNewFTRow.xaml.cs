/*
 * Adds one manually entered row to the feature table named in lblTableName, then optionally links
 * it to a material description and logs the insert. The add button checks the station inputs and
 * any required editors, which are marked by a LightSalmon background. Unless Overlap is set, it
 * looks for active rows at the same station or station pair and, once the user confirms, sets
 * those rows to inactive. AddRecordIntoFTTableMatDescMaterial writes the new row from the editors
 * in stkAddNew, where each editor's Tag names its column. When WriteToMaterial is set, it runs the
 * chain InsertIntoMatDesc → GetMatKeyFromMatDesc → InsertIntoMaterialTable → GetLastInsertedMID →
 * UpdateFTTableMID, passing one connection down the chain, and then records a TriggerEvents row.
 */
using ADODB;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;

namespace LightningNexGen
{
    public partial class wndNewFTRow : Window
    {

        
        /// <summary>
        /// Written into the AID column of the new feature row, the Material row and the
        /// TriggerEvents row; -1 means no value has been assigned.
        /// </summary>
        public long AID { get; set; } = -1;
        public long ProjID { get; set; } = -1;

        private int AttributeCount;
        private string currentVEDSelection = string.Empty;
        private List<string> DictionaryList = new List<string>();
        private List<string> RequiredList = new List<string>();
        internal string strTableName { get; set; }
        /// <summary>
        /// Exactly "FT LINE EVENT" selects line handling, which uses begin and end station and
        /// measure columns; any other value selects point handling, which uses single Station and
        /// Measure columns.
        /// </summary>
        internal string strFTType { get; set; }
        /// <summary>
        /// When true, the add button skips the lookup and deactivation of existing rows at the same
        /// station and inserts straight away.
        /// </summary>
        internal bool Overlap { get; set; }

        /// <summary>
        /// Gates the MatDesc/Material chain after the feature row is written; the TriggerEvents
        /// entry is written either way.
        /// </summary>
        public bool WriteToMaterial { get; set; }
        /// <summary>
        /// Set to true only when exactly one matching active row was found and the user chose to
        /// deactivate it.
        /// </summary>
        public bool materialExists;
        /// <summary>
        /// Receives the MID of the first matching active row when that MID is not null; otherwise
        /// it keeps its earlier value.
        /// </summary>
        public long lastFTMID;

        /// <summary>
        /// Event handlers are attached here in code, so the XAML has to supply every control named
        /// below.
        /// </summary>
        public wndNewFTRow()
        {
            InitializeComponent();
            Icon = LightningNexGen.Properties.Resources.Lightning_Icon.ToImageSource();
            Loaded += wndNewFTRow_Loaded;
            btnAdd.Click += btnAdd_Click;
            tbStation.LostFocus += lblBeginStation_LostFocus;
            tbEndStation.LostFocus += tbEndStation_LostFocus;
            btnClose.Click += btnClose_Click;
        }
        private void wndNewFTRow_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Validates the inputs, deactivates existing rows when needed and then inserts the new
        /// row. The window closes after a successful insert and also after any caught exception.
        /// The local connection is opened only on the lookup path; the insert method opens its own
        /// connection.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            Connection dbs = new Connection();

            int ftid = 0;

            try
            {
                // A line event needs both stations, while a point event needs only the begin
                // station box; a missing value stops the method before any database work is done.
                if (strFTType == "FT LINE EVENT")
                {
                    if (tbStation.Text == "" | tbEndStation.Text == "")
                    {
                        MessageBox.Show("'Begin Station' and 'End Station' must have values.", "Required");
                        return;
                    }
                }
                else
                {
                    if (tbStation.Text == "")
                    {
                        MessageBox.Show("Station must have value.", "Required");
                        return;
                    }
                }

                //Check if required fields is inputed or no
                if (RequiredFieldIsEmpty() == true)
                {
                    System.Windows.MessageBox.Show("One or more required fields is/are empty.", "Required");
                    return;
                }

                //Mark active record to 0 if the Station Value exists and check if it has already an enty in the material table.
                if (Overlap == false)
                {

                    // A Connection created just above is always closed here, so this check always
                    // leads to Open.
                    if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                    {
                        dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                    }
                    Recordset rstCurrentState = new Recordset();
                    string Sql = "";
                    if (strFTType == "FT LINE EVENT")
                    {
                        // double.Parse throws on text that is not numeric, for example "12+00".
                        // The outer catch then shows the message and closes the window without
                        // inserting anything.
                        Sql = $"Select FTID, MID From [{lblTableName.Text}] Where Beg_Sta = {double.Parse(tbStation.Text)} And End_Sta = {double.Parse(tbEndStation.Text)} And Active <> 0";
                    }
                    else
                    {
                        Sql = $"Select FTID, MID From [{lblTableName.Text}] Where Station = {double.Parse(tbStation.Text)} And Active <> 0";
                    }
                
                    // A static cursor gives an accurate RecordCount, and the branches below depend
                    // on that count.
                    rstCurrentState.Open(Sql, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                    string upSql = "";
                    // One matching row: its FTID is kept and passed on to the insert, where it
                    // becomes the start of the TriggerEvents ID range unless WriteToMaterial later
                    // replaces it with the new row's FTID.
                    if (rstCurrentState.RecordCount == 1)
                    {
                        ftid = (int)rstCurrentState.Fields["FTID"].Value;
                        if (!(rstCurrentState.Fields["MID"].Value is DBNull)) lastFTMID = Convert.ToInt64(rstCurrentState.Fields["MID"].Value);
                        if (MessageBox.Show("Station values aleady exists. Do you want to deactivate the old record and add the new record into " + lblTableName.Text + "?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            // Only the Active flag and date of the old row change; its data stays
                            // in the table.
                            upSql = $"UPDATE {lblTableName.Text} SET Active = 0, LastModifiedDate = '{DateTime.Now.ToShortDateString()}' WHERE (FTID = {ftid})";
                            materialExists = true;
                            dbs.Execute(upSql, out object objAdd);
                            AddRecordIntoFTTableMatDescMaterial(ftid);
                        }
                        else
                        {
                            // Declining leaves both the table and the window as they were.
                            return;
                        }
                    }
                    else if (rstCurrentState.RecordCount > 1)
                    {
                        ftid = (int)rstCurrentState.Fields["FTID"].Value;
                        if (!(rstCurrentState.Fields["MID"].Value is DBNull)) lastFTMID = Convert.ToInt64(rstCurrentState.Fields["MID"].Value);
                        if (MessageBox.Show("Station value exists more that once. Do you want to deactivate the old records and add the new record into " + lblTableName.Text + "?", "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                        // Returns to the first record so that the loop below sets every matching
                        // row to inactive.
                        rstCurrentState.MoveFirst();
                        while (!rstCurrentState.EOF)
                        {
                            upSql = $"UPDATE {lblTableName.Text} SET Active = 0, LastModifiedDate = '{DateTime.Now.ToShortDateString()}' WHERE (FTID = {rstCurrentState.Fields["FTID"].Value})";
                            dbs.Execute(upSql, out object objMulti);
                            rstCurrentState.MoveNext();
                        }                       
                        AddRecordIntoFTTableMatDescMaterial(ftid);
                    }
                    else
                    {
                        // No matching active row: ftid is still 0 here, so 0 is passed through as
                        // the start of the ID range.
                        AddRecordIntoFTTableMatDescMaterial(ftid);
                    }
                }
                else
                    AddRecordIntoFTTableMatDescMaterial(ftid);

                Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Update Active", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
            }
            finally
            {
                // Closes only the connection this handler opened; the insert method manages its
                // own.
                if (dbs.State == (int)ObjectStateEnum.adStateOpen) { dbs.Close(); }
            }
        }

        /// <summary>
        /// Copies the begin station into the measure box whenever the station box loses focus. This
        /// gives the measure a default value, which the insert later parses as a number.
        /// </summary>
        private void lblBeginStation_LostFocus(object sender, RoutedEventArgs e)
        {
            tbMeasure.Text = tbStation.Text;
        }

        /// <summary>
        /// Does the same for the end station, filling the end measure used for line events.
        /// </summary>
        private void tbEndStation_LostFocus(object sender, RoutedEventArgs e)
        {
            tbEndMeasure.Text = tbEndStation.Text;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Scans every panel in stkAddNew without stopping early and returns true if any required
        /// editor is blank. An editor counts as required when the string form of its Background
        /// equals the string form of LightSalmon.
        /// </summary>
        private bool RequiredFieldIsEmpty()
        {
            bool empty = false;

            foreach (StackPanel stackpanelOne in stkAddNew.Children)
            {
                try
                {
                    // The editor is expected to be the second child of each panel; a panel with
                    // fewer children throws, and the empty catch below skips that panel.
                    if (stackpanelOne.Children[1] is ComboBoxEdit || stackpanelOne.Children[1] is TextEdit)
                    {
                        // The `as` cast gives null for a combo box, but the variable is used only
                        // in the plain text branch below.
                        TextEdit myTextEdit = stackpanelOne.Children[1] as TextEdit;

                        if (stackpanelOne.Children[1] is ComboBoxEdit)
                        {
                            ComboBoxEdit myComboBoxEdit = (ComboBoxEdit)stackpanelOne.Children[1];

                            System.Windows.Media.SolidColorBrush color = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightSalmon);
                            if (myComboBoxEdit.Background.ToString() == color.Color.ToString())
                            {
                                // A combo box counts as empty when nothing is selected
                                // (SelectedIndex -1) or when the selected item's text is empty.
                                if (myComboBoxEdit.SelectedIndex > -1)
                                {
                                    if (myComboBoxEdit.SelectedItem.ToString().Length == 0) { empty = true; }
                                }
                                else
                                {
                                    empty = true;
                                }
                            }
                        }
                        else
                        {
                            System.Windows.Media.SolidColorBrush color = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightSalmon);
                            if (myTextEdit.Background.ToString() == color.Color.ToString())
                            {
                                if (myTextEdit.Text.Length == 0) { empty = true; };
                            }
                        }

                    }

                }

                catch (Exception) { }
            }
            // The result stays false when no panel carries the required colour.
            return empty;

        }

        /// <summary>
        /// Appends to the given WinForms combo box every MenuItems value whose Code matches the
        /// current table name and whose Attribute matches the given name. Single quotes are doubled
        /// so that they survive inside the SQL literals.
        /// </summary>
        private void GetAllMenuItems(DevExpress.XtraEditors.ComboBoxEdit cboAttribute, string attribute)
        {
            string SQL;
            Connection conn = new Connection();
            Recordset rst = new Recordset();

            try
            {
                SQL = $"select [Value] FROM [MenuItems] where ([Code] = '{lblTableName.Text?.Replace("'", "''")}' AND [Attribute] = '{attribute?.Replace("'", "''")}')";

                if (conn.State == (int)ObjectStateEnum.adStateClosed)
                {
                    conn.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                rst.Open(SQL, conn, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                // No matching rows means no items are added, but the recordset is still closed in
                // both branches.
                if (rst.RecordCount > 0)
                {
                    rst.MoveFirst();

                    while (!rst.EOF)
                    {
                        cboAttribute.Properties.Items.Add(rst.Fields[0].Value);
                        rst.MoveNext();
                    }
                    rst.Close();
                }
                else
                {
                    rst.Close();
                }

            }
            catch (Exception ex)
            {
                // The connection is closed only on the error path.
                rst.Close();
                MessageBox.Show(ex.Message);
                if (conn.State == (int)ObjectStateEnum.adStateOpen) { conn.Close(); }
            }
        }

        /// <summary>
        /// Inserts the new feature row using an AddNew recordset. When WriteToMaterial is set, it
        /// then builds the material description by joining the row's attribute values with their
        /// suffixes. Finally it logs the insert. Errors are reported in a message box and are not
        /// rethrown, so the caller closes the window either way.
        /// </summary>
        public void AddRecordIntoFTTableMatDescMaterial(int ftid)
        {
            Connection dbs = new Connection();

            try
            {
                Recordset rstFT = new Recordset();

                //Using Lists for string concat down below to make a row for MatDesc
                List<string> FTList = new List<string>();
                // Kept index-aligned with FTList so that each attribute value can be paired with
                // its own suffix.
                List<string> FTSuffixList = new List<string>();
                List<string> FTValuesList = new List<string>();

                //List of Values for MatDesc
                string strSuffix = "";
                string strMatDesc = "";
                // Attributes with Display above 0 for this table code, in Display order. That
                // order fixes both the column order of the later SELECT and the order in which
                // values are concatenated.
                string strSQLattribute = "SELECT [Attribute], [Suffix] FROM [Attribute] WHERE (([Attribute].[Display] > 0) AND ([Attribute].[Code] ='" + lblTableName.Text?.Replace("'", "''") + "')) ORDER BY [Attribute].[Display]";

                //check if database connection is open
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                Recordset rst = new Recordset();
                rst.Open(strSQLattribute, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                // A table with no displayed attributes falls back to the Code column with no
                // suffix, so the description becomes the code itself.
                if (rst.RecordCount == 0)
                {
                    FTList.Add(@"[Code]");
                    FTSuffixList.Add("");
                }
                else
                {
                    rst.MoveFirst();
                    while (!rst.EOF)
                    {
                        strMatDesc = rst.Fields["Attribute"].Value.ToString();
                        if (strMatDesc.Contains("'"))
                        {
                            // Quotes are doubled here because these names and suffixes are later
                            // embedded in SQL text.
                            strMatDesc = strMatDesc.Replace("'", "''");
                        }
                        FTList.Add(strMatDesc);

                        if (rst.Fields["Suffix"].Value is not System.DBNull)
                        {
                            strSuffix = rst.Fields["Suffix"].Value.ToString();
                            if (strSuffix.Contains("'"))
                            {
                                strSuffix = strSuffix.Replace("'", "''");
                            }
                        }
                        else
                        {
                            strSuffix = "";
                        }
                        FTSuffixList.Add(strSuffix);

                        rst.MoveNext();
                    }
                }

                // Example: attributes Size and Type give "Size, Type", which is placed directly
                // into the SELECT list.
                string strFTList = string.Join(", ", FTList.ToArray());

                FTValuesList.Clear();

                // TOP 1 loads the table's column schema, which AddNew needs, without reading the
                // whole table.
                rstFT.Open("Select TOP 1 * From [" + lblTableName.Text + "]", dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);
                rstFT.AddNew();

                rstFT.Fields["AID"].Value = AID;
                rstFT.Fields["FileName"].Value = "Manual Entry";
                rstFT.Fields["Code"].Value = lblTableName.Text;
                rstFT.Fields["User"].Value = Environment.UserName;
                rstFT.Fields["LastModifiedDate"].Value = DateTime.Now.ToShortDateString();
                // A fixed code written into the Source column for rows created in this window.
                rstFT.Fields["Source"].Value = 6;

                // The same line/point switch as the add button; each branch fills only the columns
                // its table type has.
                if (strFTType == "FT LINE EVENT")
                {
                    rstFT.Fields["Beg_Sta"].Value = double.Parse(tbStation.Text);
                    rstFT.Fields["End_Sta"].Value = double.Parse(tbEndStation.Text);
                    rstFT.Fields["Beg_Mea"].Value = double.Parse(tbMeasure.Text);
                    rstFT.Fields["End_Mea"].Value = double.Parse(tbEndMeasure.Text);
                }
                else
                {

                    rstFT.Fields["Station"].Value = double.Parse(tbStation.Text);
                    rstFT.Fields["Measure"].Value = double.Parse(tbMeasure.Text);
                }

                // Each editor's Tag must match a column name; an unknown column raises the ADO
                // "Item cannot be found in the collection" error, which the catch below turns into
                // a missing-columns message.
                foreach (StackPanel stackpanelOne in stkAddNew.Children)
                {
                    if (stackpanelOne.Children[1] is ComboBoxEdit || stackpanelOne.Children[1] is TextEdit)
                    {
                        TextEdit myTextEdit = stackpanelOne.Children[1] as TextEdit;

                        if (stackpanelOne.Children[1] is ComboBoxEdit)
                        {
                            ComboBoxEdit myComboBoxEdit = (ComboBoxEdit)stackpanelOne.Children[1];
                            // A combo box with no selection leaves its column unset on the new
                            // row.
                            if (myComboBoxEdit.SelectedItem != null) rstFT.Fields[myComboBoxEdit.Tag.ToString()].Value = myComboBoxEdit.SelectedItem.ToString();
                        }
                        else
                        {
                            // Any numeric column type is filled by parsing the text as a double,
                            // and a blank box leaves the column unset. Text that is not numeric
                            // throws and stops the whole insert before Update is called.
                            if (rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adDouble | rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adInteger | rstFT.Fields[myTextEdit.Tag].Type == DataTypeEnum.adNumeric | rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adSmallInt | rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adTinyInt)
                            {
                                if (!string.IsNullOrWhiteSpace(myTextEdit.Text)) rstFT.Fields[myTextEdit.Tag].Value = double.Parse(myTextEdit.Text);
                            }
                            else if (rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adDate | rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adDBTime | rstFT.Fields[myTextEdit.Tag.ToString()].Type == DataTypeEnum.adDBTimeStamp)
                            {
                                try
                                {
                                    // Date and time text that cannot be parsed is ignored, and the
                                    // column stays unset.
                                    rstFT.Fields[myTextEdit.Tag.ToString()].Value = DateTime.Parse(myTextEdit.Text);
                                }
                                catch (Exception) { }
                            }
                            else
                            {
                                // Every other column type receives the raw text, including an
                                // empty string.
                                rstFT.Fields[myTextEdit.Tag.ToString()].Value = myTextEdit.Text;
                            }
                        }
                    }
                }

                // The row is committed here, before any material work, so a later failure in the
                // chain does not undo it.
                rstFT.Update();
                rstFT.Close();

                if (WriteToMaterial)
                {
                    Recordset rstGetRecord = new Recordset();
                    double BegSta = 0;
                    double EndSta = 0;
                    string newCurrentRecord;
                    if (strFTType == "FT LINE EVENT")
                    {
                        // Reads back the row with the highest FTID as the one just added. The
                        // attribute columns come first, then Beg_Sta, End_Sta and FTID. With two
                        // attributes, fields 0 and 1 are the attributes, field 2 is Beg_Sta, field
                        // 3 is End_Sta and field 4 is FTID.
                        string strQuey = "SELECT Top 1 " + strFTList + ", Beg_Sta, End_Sta, FTID FROM  [" + lblTableName.Text + "] ORDER BY FTID DESC";
                        rstGetRecord.Open(strQuey, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                        if (rstGetRecord.RecordCount > 0)
                        {
                            for (int i = 0; i <= FTList.Count - 1; i++)
                            {
                                string FTval = "";
                                // A leading "FT_" is removed, so "FT_Steel" becomes "Steel". A
                                // null value's ToString is empty, so nulls reach the next branch
                                // and become "".
                                if (rstGetRecord.Fields[i].Value.ToString().StartsWith("FT_"))
                                {
                                    FTval = rstGetRecord.Fields[i].Value.ToString().Substring(3);
                                }
                                //This is here to account for a NULL value
                                else if (rstGetRecord.Fields[i].Value is System.DBNull)
                                {
                                    FTval = "";
                                }
                                else
                                {
                                    FTval = rstGetRecord.Fields[i].Value.ToString();
                                }
                                
                                string FTsuffix = FTSuffixList[i].ToString();
                                // Each piece is the value with its quotes doubled, followed by its
                                // suffix. For example, Size "6" with suffix "in" and Type
                                // "FT_Steel" with no suffix give "6in" and "Steel".
                                FTValuesList.Add(FTval.Replace("'", "''") + FTsuffix);
                            }
                            BegSta = double.Parse(rstGetRecord.Fields[FTList.Count].Value.ToString());
                            EndSta = double.Parse(rstGetRecord.Fields[FTList.Count + 1].Value.ToString());
                            // ftid now holds the new row's FTID, which replaces the value passed
                            // in from the add button.
                            ftid = int.Parse(rstGetRecord.Fields[FTList.Count + 2].Value.ToString());
                        }
                    }
                    else
                    {
                        // For point events the SELECT adds Station and FTID after the attributes,
                        // so the positions shift by one compared with the line case.
                        string strQuey = "SELECT Top 1 " + strFTList + ", Station, FTID FROM  [" + lblTableName.Text + "] ORDER BY FTID DESC";
                        rstGetRecord.Open(strQuey, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                        if (rstGetRecord.RecordCount > 0)
                        {

                            for (int i = 0; i <= FTList.Count - 1; i++)
                            {
                                string FTval = "";
                                if (rstGetRecord.Fields[i].Value.ToString().StartsWith("FT_"))
                                {
                                    FTval = rstGetRecord.Fields[i].Value.ToString().Substring(3);
                                }
                                //This is here to account for a NULL value
                                else if (rstGetRecord.Fields[i].Value is System.DBNull)
                                {
                                    FTval = "";
                                }
                                else
                                {
                                    FTval = rstGetRecord.Fields[i].Value.ToString();
                                }

                                string FTsuffix = FTSuffixList[i].ToString();
                                FTValuesList.Add(FTval.Replace("'", "''") + FTsuffix);
                            }
                            BegSta = double.Parse(rstGetRecord.Fields[FTList.Count].Value.ToString());
                            // The single Station value is read into both BegSta and EndSta, so the
                            // Material row gets the same begin and end station.
                            EndSta = double.Parse(rstGetRecord.Fields[FTList.Count].Value.ToString());
                            ftid = int.Parse(rstGetRecord.Fields[FTList.Count + 1].Value.ToString());
                        }
                    }

                    rstGetRecord.Close();

                    // The pieces are joined with no separator; the example above gives "6inSteel".
                    newCurrentRecord = string.Join("", FTValuesList.ToArray());
                    // The category label is passed along for use only when a new MatDesc row has
                    // to be created.
                    InsertIntoMatDesc(newCurrentRecord, lblCategory.Text, BegSta, EndSta, dbs, lblTableName.Text, AID, ftid);

                }

                // If WriteToMaterial is false, ftid is still the value from the add button: the
                // FTID of an old matching row, or 0.
                InsertRecordForTriggerEvent(false, dbs, lblTableName.Text, ftid, AID);

                System.Windows.MessageBox.Show("Added new record into " + lblTableName.Text, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // ADO reports an unknown field name with this text, and that case gets its own
                // message.
                if (ex.Message.Contains("Item cannot be found in the collection"))
                    System.Windows.MessageBox.Show("One or more columns is missing from " + lblTableName.Text, "Missing Columns", MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (dbs.State == (int)ObjectStateEnum.adStateOpen) { dbs.Close(); }
            }

        }

        //Insert new MatDesc into the Table
        private void InsertIntoMatDesc(string matDesc, string matcategory, double begsta, double endsta, Connection dbs, string FTTableName, long AID, long FTID)
        {

            Recordset rst = new Recordset();

            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                string Sql = string.Format("SELECT MatDesc FROM MatDesc WHERE MatDesc = '{0}'", matDesc);

                rst.Open(Sql, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                // A match skips the insert and looks up the MatKey of the existing description.
                if (rst.RecordCount > 0)
                {
                    GetMatKeyFromMatDesc(matDesc, true, begsta, endsta, dbs, FTTableName, AID, FTID);
                    rst.Close();
                }
                else
                {

                    // Insert statement without parameters
                    string insertSQL = $"INSERT INTO MatDesc (MatDesc, MatCategory) VALUES ('{matDesc}', '{matcategory?.Replace("'", "''")}')";
                    try
                    {
                        dbs.Execute(insertSQL, out object objThree);

                        // The chain continues only when exactly one row was inserted; otherwise it
                        // stops without a message.
                        if (int.Parse(objThree.ToString()) == 1)
                        {
                            GetMatKeyFromMatDesc(matDesc, false, begsta, endsta, dbs, FTTableName, AID, FTID);
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "MatDesc Insert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }

                }
            }
            catch (COMException ex)
            {
                MessageBox.Show(ex.Message, "MatDesc Insert", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "MatDesc Insert", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Runs after the whole synchronous chain below has finished and closes the shared
            // connection, so the later trigger-event step has to reopen it.
            if (dbs.State == (int)ObjectStateEnum.adStateOpen) { dbs.Close(); }
        }

        //Retrieve the MatKey from the duplicate MatDesc
        private void GetMatKeyFromMatDesc(string matdesc, bool Exists, double begsta, double endsta, Connection dbs, string FTTableName, long AID, long FTID)
        {

            Recordset rst = new Recordset();

            string Sql = "";
            int matKey = 0;

            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                if (Exists == true)
                {
                    Sql = string.Format("SELECT MatKey FROM MatDesc WHERE MatDesc = '{0}'", matdesc);
                }
                else
                {
                    Sql = "SELECT Top 1 MatKey FROM MatDesc ORDER BY MatKey DESC";
                }

                rst.Open(Sql, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                // If the text matches several rows, the key comes from the first row returned.
                matKey = int.Parse(rst.Fields["MatKey"].Value.ToString());
                rst.Close();

                //Insert the nwew record into the Material Table
                InsertIntoMaterialTable(matKey, begsta, endsta, dbs, FTTableName, AID, FTID);

            }
            catch (COMException ex)
            {
                MessageBox.Show(ex.Message, "Retrieve MatKey", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Retrieve MatKey", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Inserts a Material row that ties the AID and the station range to the MatKey. Only when
        /// exactly one row is affected does it go on to fetch the new MID.
        /// </summary>
        private void InsertIntoMaterialTable(int matKey, double begsta, double endsta, Connection dbs, string FTTableName, long AID, long FTID)
        {
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                // Both numbers are placed into the SQL as unquoted literals in their default
                // string form.
                string insertSQL = $"INSERT INTO Material (AID, BegSta, EndSta, MatKey) VALUES ({AID}, {begsta}, {endsta}, {matKey})";
                dbs.Execute(insertSQL, out object objFour);

                if (((int)objFour) == 1)
                {
                    GetLastInsertedMID(FTID, dbs, FTTableName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Material Insert", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Takes the highest MID in Material as the row just inserted and writes it back to the
        /// feature row.
        /// </summary>
        private void GetLastInsertedMID(long FTID, Connection dbs, string FTTableName)
        {
            Recordset rst = new Recordset();

            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                string Sql = "";

                Sql = "SELECT Top 1 MID FROM Material ORDER BY MID DESC";

                rst.Open(Sql, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                int mid = int.Parse(rst.Fields["MID"].Value.ToString());
                rst.Close();

                //Update FTTable
                UpdateFTTableMID(FTID, mid, dbs, FTTableName);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Retrieve MID", MessageBoxButton.OK, MessageBoxImage.Error);
                // The shared connection is closed on failure; on success it stays open for the
                // caller's later close.
                if (dbs.State == (int)ObjectStateEnum.adStateOpen) { dbs.Close(); }

            }
        }

        /// <summary>
        /// Stores the new Material MID on the feature row identified by FTID, which completes the
        /// link from the feature table to Material.
        /// </summary>
        private void UpdateFTTableMID(long FTID, int mid, Connection dbs, string FTTableName)
        {
            int rows = 0;
            string Sql = "";
            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                Sql = $"UPDATE [{FTTableName}] SET [MID] = {mid} WHERE ([FTID]={FTID})";

                dbs.Execute(Sql, out object objFive);

                rows = (int)objFive;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Update FT_Table", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Logs the insert in TriggerEvents. IDRange runs from FirstFTID to the table's current
        /// highest FTID. For example, 0 and 57 give "0-57", and when WriteToMaterial has already
        /// set ftid to the new row, both ends match, as in "57-57".
        /// </summary>
        private void InsertRecordForTriggerEvent(bool replace, Connection dbs, string FTTableName, long FirstFTID, long AID)
        {

            string Sql = "";

            Recordset rst = new Recordset();

            try
            {
                if (dbs.State == (int)ObjectStateEnum.adStateClosed)
                {
                    // Needed because InsertIntoMatDesc may already have closed the connection it
                    // shares with this method.
                    dbs.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                Sql = "Select Top 1 FTID From " + FTTableName + " Order By FTID Desc";
                rst.Open(Sql, dbs, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic);

                string IDrange = $"{FirstFTID}-{rst.Fields[0].Value.ToString()}";

                string insertSql = $"INSERT INTO [TriggerEvents] ([EventName], [AID], [IDRange], [Triggered_By], [Date_Triggered], [Replace]) VALUES ('{FTTableName?.Replace("'", "''")}', {AID}, '{IDrange}', '{Environment.UserName.Replace("'", "''")}', '{DateTime.Now.ToShortDateString()}', {replace})";
                // A C# bool is written into the string as "False" or "True", and this replacement
                // turns it into 0 or 1 for the Replace column.
                insertSql = insertSql.Replace("False", 0.ToString()).Replace("True", 1.ToString());
                dbs.Execute(insertSql, out object objRow);
                int rowsCount = (int)objRow;
                rst.Close();

                FirstFTID = -1;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "TriggerEventTable entry", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Closes the connection on both success and failure; this is the last step of the
            // insert.
            if (dbs.State == (int)ObjectStateEnum.adStateOpen) { dbs.Close(); }
        }



    }
}
