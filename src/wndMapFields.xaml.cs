/*
 * Collects column definitions as display strings in a list and, once confirmed, creates a table
 * named CT_ plus the entered name with those columns. cmdAddFieldMapping_Click writes each entry
 * as "name (type)" with an optional ", DEFAULT = value" suffix, and cmdOK_Click parses that text
 * back into a name, a type and a default. The DDL form is picked from the connection string: one
 * containing ":" or "\\" gets AUTOINCREMENT and LONG with ADD COLUMN, any other gets a
 * schema-qualified Identity form. Each column is then added on the same open connection through
 * AddField, with names bracketed by QuoteIdentifier, defaults built by DefaultLiteral and types
 * mapped by TranDataType_SQL.
 */
using ADODB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndMapFields.xaml
    /// </summary>
    public partial class wndMapFields : Window
    {
        public int AID { get; set; }
        public int ProjID { get; set; }

        public wndAlignmentSheetGeneration Mainform { get; set; }

        public wndMapFields()
        {
            InitializeComponent();

            //Set the icon for the window
            this.Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            cmdAddFieldMapping.Click += cmdAddFieldMapping_Click;
            cmdRemoveFieldMapping.Click += cmdRemoveFieldMapping_Click;
            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
            txtTableName.EditValueChanged += txtTableName_EditValueChanged;
            chkDefVal.Checked += chkDefVal_Checked;
            cboDataType.SelectedIndexChanged += cboDataType_SelectedIndexChanged;
        }

        /// <summary>
        /// Builds one entry in the exact text shape that cmdOK_Click parses back. For example
        /// column Depth, type NUMBER, box checked and default 0 gives "Depth (NUMBER), DEFAULT =
        /// 0"; cmdOK_Click takes everything before the first space as the column name and the text
        /// between the first and any second comma as the default.
        /// </summary>
        private void cmdAddFieldMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string entryval = string.Empty;

                if (txtColName.Text.Length > 0)
                {
                    entryval = txtColName.Text + " (" + cboDataType.Text + ")";

                    // The default suffix is added only when the box is checked and the default
                    // text is non-empty, so a prefilled default in an unchecked box stays out of
                    // the entry.
                    if (chkDefVal.IsChecked.Value & txtDefault.Text.ToString().Length > 0)
                    {
                        entryval = entryval + ", DEFAULT = " + txtDefault.Text.ToString();
                    }
                }

                // A blank column name leaves entryval empty, so nothing is added to the list.
                if (!string.IsNullOrEmpty(entryval))
                {
                    lstbxMapItems.Items.Add(entryval);                  
                    txtColName.Text = "";
                }

                // OK is enabled once at least one entry exists; this handler only ever enables it.
                if (lstbxMapItems.Items.Count > 0)
                {
                    cmdOK.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Removes the selected entry, if there is one; the list entries are the only input
        /// cmdOK_Click reads for columns.
        /// </summary>
        private void cmdRemoveFieldMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxMapItems.SelectedItem != null)
                {
                    lstbxMapItems.Items.Remove(lstbxMapItems.SelectedItem);
                }

                if (lstbxMapItems.Items.Count > 0)
                {
                    cmdOK.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// After a Yes answer, opens one connection from the project settings, creates the table
        /// with a CTID key and an SID column, then adds one nullable column per list entry. A
        /// failure to create the table lands in the outer catch, so no columns are attempted; a
        /// failure on one column does not stop the rest.
        /// </summary>
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Are you sure you would like to create the table CT_" + txtTableName.Text + "?", "Create Custom Table", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.Yes);

            if (result == MessageBoxResult.Yes)
            {
                Connection cn = new Connection();

                try
                {
                    cn.Open(Properties.Settings.Default.ProjectConnectionString);

                    string sql = string.Empty;
                    string datatype = string.Empty;
                    string tablename = txtTableName.EditValue.ToString();
                    // The same connection-string test appears in TranDataType_SQL and AddField, so
                    // all three agree on which DDL form is used for one run.
                    if (cn.ConnectionString.Contains(":") | cn.ConnectionString.Contains(@"\\"))
                    {
                        sql = "CREATE TABLE " + QuoteIdentifier("CT_" + tablename) + " (CTID AUTOINCREMENT PRIMARY KEY, SID LONG)";
                        object recordsAffected3;
                        cn.Execute(sql, out recordsAffected3, -1);
                    }
                    else
                    {
                        // The schema name comes from settings and is bracketed separately, giving
                        // [schema].[CT_name].
                        sql = string.Format("CREATE TABLE {0}.{1} (CTID int Identity(1,1) PRIMARY KEY, SID int)", QuoteIdentifier(Properties.Settings.Default.sSchemaName), QuoteIdentifier("CT_" + tablename));
                        object recordsAffected3;
                        cn.Execute(sql, out recordsAffected3, -1);
                    }

                    // Each entry is parsed by position. Tracing "Name (TEXT[50]), DEFAULT =
                    // UNKNOWN": the bracket text 50 gives TEXT(50), the second space-separated
                    // token "(TEXT[50])," matches neither NUMBER nor DateTime, the name is Name,
                    // and the default becomes 'UNKNOWN'.
                    foreach (string item in lstbxMapItems.Items)
                    {
                        string fieldname = "";
                        string txtdatatype = "";
                        // datatype holds the default value, not the column type; it is reset per
                        // entry so one entry's default cannot carry into the next.
                        datatype = string.Empty;
                        try
                        {
                            if (item.Contains("TEXT["))
                            {
                                string sTextLength = item.Split('[')[1].Split(']')[0];
                                // NumberStyles.None accepts only plain digits, so a length of 50
                                // becomes TEXT(50) and anything else leaves the type empty, which
                                // TranDataType_SQL maps to int on the schema-qualified path.
                                txtdatatype = int.TryParse(sTextLength, NumberStyles.None, CultureInfo.InvariantCulture, out int textlen) ? $"TEXT({textlen})" : "";
                            }
                        }
                        catch (Exception)
                        {
                            txtdatatype = "";                            
                        }
                        // For "Depth (NUMBER)" the second token is "(NUMBER)", so the type becomes
                        // double; these two checks run after the TEXT check and override it when
                        // they match.
                        if (item.Split(' ')[1].Contains("NUMBER"))
                        {
                            txtdatatype = "double";
                        }
                        if (item.Split(' ')[1].Contains("DateTime"))
                        {
                            txtdatatype = "DateTime";
                        }
                        try
                        {
                            fieldname = item.Split(' ')[0];
                        }
                        catch (Exception)
                        {
                        }
                        // For "Depth (NUMBER), DEFAULT = 0" the second comma-separated part is "
                        // DEFAULT = 0", which trims and strips to 0, and DefaultLiteral with type
                        // double returns 0 unquoted.
                        if (item.Contains(","))
                        {
                            var entryParts = item.Split(',');

                            datatype = entryParts[1].Trim().Replace("DEFAULT = ","").Replace(",", "");
                            if (datatype.Trim().Length > 0)
                            {
                                datatype = DefaultLiteral(datatype, txtdatatype);
                            }
                        }                       
                        try
                        {                            
                            // Columns are always added as nullable; the type is translated for the
                            // backend here, so double becomes Float on the schema-qualified path
                            // and stays double on the other.
                            AddField(cn, tablename, fieldname, datatype,TranDataType_SQL(txtdatatype, cn), true);                            
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error Adding Field:  " + fieldname);
                        }
                    }
                    // Reached after the loop even when some columns failed, since AddField reports
                    // its own errors and returns.
                    DevExpress.Xpf.WindowsUI.WinUIMessageBox.Show("Completed Creating Custom Table!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    if (!ex.Message.Contains("already"))
                    {
                        MessageBox.Show(ex.Message);
                    }
                    else
                    {
                        MessageBox.Show(ex.Message);
                    }
                }
                // The connection is closed on both the success and the failure path whenever it
                // reached the open state.
                if (cn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    cn.Close();
                }
            }
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Wraps a name in square brackets and doubles any closing bracket inside it, so a]b
        /// becomes [a]]b]; null gives [].
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Turns the user's default text into a SQL literal. One pair of surrounding single quotes
        /// is removed and doubled quotes inside are undone first, so 'it''s' and it's both end as
        /// 'it''s'. For type double, text that parses in the current culture is rewritten in
        /// invariant form, so 1,5 under a comma-decimal culture becomes 1.5; everything else,
        /// including unparsable numbers, is returned quoted.
        /// </summary>
        private static string DefaultLiteral(string value, string typename)
        {
            string v = value.Trim();
            // The length check keeps a lone ' character from reaching Substring with a negative
            // length.
            if (v.Length > 1 && v.StartsWith("'") && v.EndsWith("'"))
            {
                v = v.Substring(1, v.Length - 2).Replace("''", "'");
            }
            if (typename == "double" && double.TryParse(v, NumberStyles.Float, CultureInfo.CurrentCulture, out double d))
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }
            return "'" + v.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Maps the type names produced by cmdOK_Click to a column type for the connection. On the
        /// path whose connection string contains ":" or "\\" the name passes through unchanged.
        /// Otherwise TEXT(n) becomes nvarchar(n), the listed names map case-insensitively, and any
        /// other name, including the empty string, becomes int.
        /// </summary>
        public string TranDataType_SQL(string typename, ADODB.Connection conn)
        {
            if (conn.ConnectionString.Contains(":") | conn.ConnectionString.Contains(@"\\"))
            {
                return typename;
            }
            else if (typename.ToLower().StartsWith("text"))
            {
                return typename.ToLower().Replace("text", "nvarchar");
            }
            else
            {
                switch (typename.ToLower())
                {
                    case "double":
                        return "Float";
                    case "single":
                        return "Real";
                    case "integer":
                        return "Int";
                    case "long":
                        return "BigInt";
                    case "byte":
                        return "TinyInt";
                    case "date":
                        return "datetime2";
                    case "datetime":
                        return "datetime";
                    case "yesno":
                        return "Bit";
                    default:
                        return "int";
                }
            }
        }

        /// <summary>
        /// Adds one column to the CT_ table with a single ALTER TABLE statement, NULL or NOT NULL
        /// from bNullable and an optional DEFAULT clause appended last. TxtDefault must be
        /// non-null, since it is trimmed. Errors from building or running the statement are caught
        /// here, so callers do not see them.
        /// </summary>
        public void AddField(ADODB.Connection Conn, string txtTableName, string Txtfieldname, string TxtDefault,string FieldDatatype, bool bNullable = true)
        {

            // Lets the UI process pending messages between columns while the loop in cmdOK_Click
            // runs on the UI thread.
            System.Windows.Forms.Application.DoEvents();

            string CreateSql = "";

            try
            {
                string chkNull = "NOT NULL";

                try
                {
                    if (bNullable)
                    {
                        chkNull = "NULL";
                    }
                    else
                    {
                        chkNull = "NOT NULL";
                    }
                }
                catch (Exception)
                {

                }

                // With ":" or "\\" in the connection string the statement uses ADD COLUMN and no
                // schema; otherwise it uses ADD and the schema from settings, e.g. Depth as Float
                // with default 0 gives ALTER TABLE [schema].[CT_name] ADD [Depth] Float NULL
                // DEFAULT 0.
                if (Conn.ConnectionString.Contains(":") | Conn.ConnectionString.Contains(@"\\"))
                {
                    CreateSql = $"ALTER TABLE {QuoteIdentifier("CT_" + txtTableName)} ADD COLUMN {QuoteIdentifier(Txtfieldname)} {FieldDatatype} {chkNull}";
                    if (TxtDefault.Trim().Length > 0)
                    {
                        CreateSql = CreateSql + $" DEFAULT {TxtDefault}";
                    }
                }
                else
                {
                    CreateSql = "ALTER TABLE " + QuoteIdentifier(Properties.Settings.Default.sSchemaName) + $".{QuoteIdentifier("CT_" + txtTableName)} ADD {QuoteIdentifier(Txtfieldname)} {FieldDatatype} {chkNull}";
                    if (TxtDefault.Trim().Length > 0)
                    {
                        CreateSql = CreateSql + $" DEFAULT {TxtDefault}";
                    }
                }
                object recordsAffected3;
                Conn.Execute(CreateSql, out recordsAffected3, -1);
            }
            catch (Exception ex)
            {
                // Messages containing any of these four phrases are dropped silently; any other
                // failure is shown, and the column is skipped either way.
                if (!ex.Message.Contains("already") & !ex.Message.Contains("unique") & !ex.Message.Contains("Cannot find") & !ex.Message.Contains("Attempted to read or write protected memory"))
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Editing the table name re-enables OK when entries exist; the name itself is not
        /// validated here.
        /// </summary>
        private void txtTableName_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (lstbxMapItems.Items.Count > 0)
            {
                cmdOK.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checking the box prefills a default for the current type: 0 for NUMBER, UNKNOWN for
        /// either TEXT size, and today's local date as month/day/year without zero padding for
        /// DateTime. Other types leave the box as is, and a null type value raises an exception
        /// that is ignored.
        /// </summary>
        private void chkDefVal_Checked(object sender, RoutedEventArgs e)
        {
            try
            {

                if (cboDataType.EditValue.ToString() == "NUMBER")
                {
                    txtDefault.EditValue = "0";
                }
                else if (cboDataType.EditValue.ToString() == "TEXT[50]")
                {
                    txtDefault.EditValue = "UNKNOWN";
                }
                else if (cboDataType.EditValue.ToString() == "TEXT[255]")
                {
                    txtDefault.EditValue = "UNKNOWN";
                }
                else if (cboDataType.EditValue.ToString() == "DateTime")
                {
                    txtDefault.EditValue = DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString() + "/" + DateTime.Now.Year.ToString();
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Applies the same prefill whenever the type changes, whether or not the default box is
        /// checked; the text only reaches an entry when the box is checked.
        /// </summary>
        private void cboDataType_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {

                if (cboDataType.EditValue.ToString() == "NUMBER")
                {
                    txtDefault.EditValue = "0";
                }
                else if (cboDataType.EditValue.ToString() == "TEXT[50]")
                {
                    txtDefault.EditValue = "UNKNOWN";
                }
                else if (cboDataType.EditValue.ToString() == "TEXT[255]")
                {
                    txtDefault.EditValue = "UNKNOWN";
                }
                else if (cboDataType.EditValue.ToString() == "DateTime")
                {
                    txtDefault.EditValue = DateTime.Now.Month.ToString() + "/" + DateTime.Now.Day.ToString() + "/" + DateTime.Now.Year.ToString();
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
