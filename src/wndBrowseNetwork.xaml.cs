/*
 * Lets the user pick a SQL Server instance, database and schema, builds an OLE DB connection
 * string that uses Windows authentication, and stores the choices in the application settings. On
 * load, the SqlClient data source enumerator fills the instance list. Choosing an instance, or
 * pressing Select, lists its user databases with sp_databases and its schemas through an ADODB
 * recordset, then enables Test Connection. Database and schema changes rewrite the connection
 * string box. A successful test saves the settings and enables Continue, which saves again and
 * closes with DialogResult true. The combo boxes and the connection string box are the state every
 * handler reads and writes.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using ADODB;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndBrowseNetwork.xaml
    /// </summary>
    public partial class wndBrowseNetwork : Window
    {
        #region Class Properties
        public bool DialogResultTrue
        {
            get; set;
        }
        #endregion

        public wndBrowseNetwork()
        {
            InitializeComponent();

            // Handlers are attached after InitializeComponent because the named controls are only
            // assigned once the XAML has been loaded.
            this.Loaded += wndBrowseNetwork_Loaded;
            this.cmdClose.Click += cmdClose_Click;
            this.cmdContinue.Click += cmdContinue_Click;
            this.cboSQLInstance.SelectedIndexChanged += cboSQLInstance_SelectedIndexChanged;
            this.cboDB.EditValueChanged += cboDB_EditValueChanged;
            this.cmdSelect.Click += cmdSelect_Click;
            this.cboSchema.EditValueChanged += cboSchema_EditValueChanged;
            this.cmdTestConnection.Click += cmdTestConnection_Click;
            // IsEnabledChanged fires on both enabling and disabling, so the connection string box
            // is rebuilt each time Test Connection changes state.
            this.cmdTestConnection.IsEnabledChanged += cmdTestConnection_IsEnabledChanged;
        }

        /// <summary>
        /// Window Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wndBrowseNetwork_Loaded(object sender, RoutedEventArgs e)
        {
            //Check factory instance for potential SQL Server connection
            var factory = System.Data.SqlClient.SqlClientFactory.Instance;

            // When SqlClientFactory.Instance is null, the instance list is simply left empty.
            if (factory != null)
            {
                GetSQL(factory);
            }
        }

        /// <summary>
        /// Close button Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            // A false DialogResult tells a caller that used ShowDialog that no connection was
            // chosen.
            this.DialogResult = false;
            this.Close();
        }
        /// <summary>
        /// Continue button Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdContinue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only a non-empty connection string box counts as input. If any combo box has no
                // EditValue, the ToString calls below throw, and the catch logs the error and
                // leaves the window open.
                if (this.txtConnectionString.Text.Length > 0)
                {
                    Properties.Settings.Default.SeedConnectionString = this.txtConnectionString.Text;
                    Properties.Settings.Default.ProjectConnectionString = this.txtConnectionString.Text;
                    Properties.Settings.Default.Database = this.cboDB.EditValue.ToString();
                    Properties.Settings.Default.Server = this.cboSQLInstance.EditValue.ToString();
                    Properties.Settings.Default.sSchemaName = this.cboSchema.EditValue.ToString();
                    // Save persists the values so that the rest of the program, and later runs,
                    // can read them.
                    Properties.Settings.Default.Save();

                    this.DialogResult = true;
                    this.Close();
                }
                else
                {
                    MessageBox.Show("There is nothing input for Database!", "Lightning NexGen",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting SQL Database Connection String.    " + ex.Message, false);
            }
        }
        /// <summary>
        /// SQL Instance combobox selection changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboSQLInstance_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.cboSQLInstance.EditValue.ToString().Length > -1)
                {
                    // Reloads the database and schema lists for the newly chosen instance. A null
                    // EditValue makes ToString throw, and the message box shows the error.
                    this.GetDatabaseNames(this.cboSQLInstance.EditValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Database combobox value changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboDB_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // A single & evaluates both sides, so a null EditValue on either combo throws into
                // the catch and the box keeps its old text.
                if (this.cboDB.EditValue.ToString().Length > 0 & this.cboSQLInstance.EditValue.ToString().Length > 0)
                {
                    string sSQLInstance = this.cboSQLInstance.EditValue.ToString();
                    string sDatabase = this.cboDB.EditValue.ToString();

                    // With instance "HOST\SQLEXPRESS" and database "Sales", this gives
                    // "Provider=SQLNCLI11;Server=HOST\SQLEXPRESS;Database=Sales;
                    // Trusted_Connection=yes;", which logs in with the current Windows account.
                    this.txtConnectionString.Text = $"Provider=SQLNCLI11;Server={sSQLInstance};Database={sDatabase}; Trusted_Connection=yes;";

                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Select Button Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdSelect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Lets the user reload the databases for the current instance without changing the
                // selection, but only when the instance text is non-empty.
                if (this.cboSQLInstance.EditValue.ToString().Length > 0)
                {
                    this.GetDatabaseNames(this.cboSQLInstance.EditValue.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Schema combobox value changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cboSchema_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                // & binds tighter than &&, so this reads as (three SelectedIndex checks) && (three
                // EditValue checks). The EditValue reads run only after every combo has a
                // selection.
                if (this.cboSQLInstance.SelectedIndex > -1 & this.cboDB.SelectedIndex > -1 & this.cboSchema.SelectedIndex > -1 &&
                        this.cboDB.EditValue.ToString().Length > 0 & this.cboSQLInstance.EditValue.ToString().Length > 0 &
                        this.cboSchema.EditValue.ToString().Length > 0)
                {
                    string sSQLInstance = this.cboSQLInstance.EditValue.ToString();
                    string sDatabase = this.cboDB.EditValue.ToString();

                    this.txtConnectionString.Text = $"Provider=SQLNCLI11;Server={sSQLInstance};Database={sDatabase}; Trusted_Connection=yes;";
                    // Enabling the button also raises IsEnabledChanged if it was disabled, and
                    // that handler writes the same string again.
                    this.cmdTestConnection.IsEnabled = true;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Test Connection Button Click event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdTestConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sConnection = this.txtConnectionString.Text;

                // The string that is opened and saved is rebuilt from the instance and database
                // combo values, not taken from the text box.
                sConnection = $"Provider=SQLNCLI11;Server={this.cboSQLInstance.EditValue.ToString()};" +
                    $"Database={this.cboDB.EditValue.ToString()}; Trusted_Connection=yes;";

                // Opening and closing an ADODB connection checks that the provider, server,
                // database and Windows login all work. Any failure, including a null combo value,
                // goes to the catch, which disables Continue.
                var oConn = new ADODB.ConnectionClass();
                oConn.Open(sConnection);
                oConn.Close();

                System.Windows.MessageBox.Show($"Connected to SQL Server Successfully.",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);

                Properties.Settings.Default.SeedConnectionString = sConnection;
                Properties.Settings.Default.ProjectConnectionString = sConnection;
                // The schema is stored in square brackets, so "dbo" becomes "[dbo]". Continue, by
                // contrast, stores the bare name.
                Properties.Settings.Default.sSchemaName = $"[{this.cboSchema.EditValue.ToString()}]";
                Properties.Settings.Default.LastSeedFileLocation = this.cboDB.EditValue.ToString();
                Properties.Settings.Default.DBTypeSQL = true;
                Properties.Settings.Default.Save();

                // Continue becomes usable only after a test succeeds.
                this.cmdContinue.IsEnabled = true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show($"Could not Connect to SQL Server.",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);

                this.cmdContinue.IsEnabled = false;
            }
        }

        /// <summary>
        /// Test Connection button IsEnabled changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmdTestConnection_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Without a selected instance, no string is built. A missing database value still
                // throws, and the error is logged instead.
                if (this.cboSQLInstance.SelectedIndex == -1)
                {
                    return;
                }

                string sSQLInstance = this.cboSQLInstance.EditValue.ToString();
                string sDatabase = this.cboDB.EditValue.ToString();

                this.txtConnectionString.Text = $"Provider=SQLNCLI11;Server={sSQLInstance};Database={sDatabase}; Trusted_Connection=yes;";
            }
            catch (Exception ex)
            {
                // Errors here are only logged to the progress box; no message is shown to the
                // user.
                Globals.ProgressBox.WriteLine("Error Testing SQL Connection String.    " + ex.Message, false);
            }
        }


        #region Private Methods

        /// <summary>
        /// Gets the SQL Server database instances
        /// </summary>
        /// <param name="factory"></param>
        private void GetSQL(System.Data.Common.DbProviderFactory factory)
        {
            try
            {
                //Check and grab data sources
                if (factory.CanCreateDataSourceEnumerator)
                {
                    //Create DataSourceEnumerator object
                    System.Data.Common.DbDataSourceEnumerator dataSourceEnumerator = factory.CreateDataSourceEnumerator();

                    //Create data sources table
                    DataTable dataSources = dataSourceEnumerator.GetDataSources();

                    // The using block disposes the DataTable once every row has been read.
                    using (dataSources)
                    {
                        // The enumerator table has ServerName and InstanceName columns, and index
                        // 1 is InstanceName. Rows are appended without clearing the list first,
                        // and the list is filled only from the Loaded handler.
                        foreach (DataRow dtRow in dataSources.Rows)
                        {
                            string server;

                            //Get the server name, with the instance name if there is one
                            if (dtRow[1].ToString().Length == 0)
                            {
                                // A default instance has an empty InstanceName, so "HOST" is used
                                // as is. A named instance "SQLEXPRESS" instead gives
                                // "HOST\SQLEXPRESS".
                                server = $"{dtRow["ServerName"]}";
                            }
                            else
                            {
                                server = $"{dtRow["ServerName"]}\\{dtRow["InstanceName"]}";
                            }

                            //Add SQL server instance name to combo control
                            cboSQLInstance.Items.Add(server);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // If enumeration fails, the instance list stays empty or partly filled, and the
                // error is only logged.
                Globals.ProgressBox.WriteLine("Error getting sql server instances!" + ex.Message, false);
            }
        }

        /// <summary>
        /// Gets the database names based on the SQL Server location
        /// </summary>
        /// <param name="sLocation"></param>
        private void GetDatabaseNames(string sLocation)
        {
            try
            { 
                //Clear the combobox
                this.cboDB.Items.Clear();

                // No database is named here, so the login's default database is used; sp_databases
                // still lists every database on the server.
                using (SqlConnection connection = new SqlConnection(String.Format("Data Source = {0}; Trusted_Connection=yes;", sLocation)))
                {
                    try
                    {
                        //Open the connection
                        connection.Open();

                        //Build the gather database query
                        SqlCommand command = new SqlCommand();

                        //Set the command
                        command.Connection = connection;
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        // sp_databases returns one row per database, with the name in the first
                        // column.
                        command.CommandText = "sp_databases";

                        using (SqlCommand cmd = command)
                        {
                            using (SqlDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    //Don't add Master Databases
                                    if (reader.GetString(0) != "master" & reader.GetString(0) != "model" & reader.GetString(0) != "msdb"
                                         & reader.GetString(0) != "tempdb")
                                    {
                                        //Add to DB combobox
                                        cboDB.Items.Add(reader.GetString(0));
                                    }
                                }
                                ;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure to list databases is logged, but the method still goes on to
                        // load schemas and enable Test Connection.
                        Globals.ProgressBox.WriteLine("Error connecting to " + sLocation + ".\n" + ex.Message, false);
                    }
                    finally
                    {
                        //Close the connection
                        connection.Close();
                    }

                }

                //Bind to SQL
                var oConn = new ADODB.ConnectionClass();
                // A newly created ADODB connection starts closed, so this check normally lets the
                // open go ahead.
                if (oConn.State == (int)ObjectStateEnum.adStateClosed)
                {
                    // The schemas come from the database saved in Settings.Default.Database, not
                    // from the cboDB selection. So they reflect the database last stored by
                    // Continue.
                    oConn.Open(
                        $"Provider=SQLNCLI11;Server={sLocation};" +
                                $"Database={Properties.Settings.Default.Database}; Trusted_Connection=yes;");
                }

                //SQL
                string sSQL = "SELECT name FROM sys.schemas";

                //Count of listed schemas
                int i = 0;

                //Create new recordset
                var oRecordset = new ADODB.RecordsetClass();
                // A keyset cursor makes RecordCount report the real row count. A forward-only
                // cursor reports -1, which would skip the loop below.
                oRecordset.Open(sSQL, oConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                this.cboSchema.Items.Clear();

                if (oRecordset.RecordCount > 0)
                {
                    while (!oRecordset.EOF)
                    {
                        string sSchemaName = oRecordset.Fields["name"].Value.ToString();

                        // Skips guest, INFORMATION_SCHEMA, sys and every schema whose name starts
                        // with "db_". Only the schemas that are kept are counted in i.
                        if (sSchemaName != "guest" & sSchemaName != "INFORMATION_SCHEMA" &
                                sSchemaName != "sys" & !sSchemaName.StartsWith("db_"))
                        {
                            this.cboSchema.Items.Add(oRecordset.Fields["name"].Value.ToString());
                            i++;
                        }

                        //Goto next record
                        oRecordset.MoveNext();
                    }
                }

                //Set to the only schema
                if (i == 1)
                {
                    // When exactly one schema survives the filter, i is 1 and index 0 is selected,
                    // so the user does not have to pick it.
                    this.cboSchema.SelectedIndex = i - 1;
                }

                // Test Connection is enabled even if both lists came back empty.
                this.cmdTestConnection.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // Errors from the schema query, or from opening the ADODB connection, are shown to
                // the user and also logged.
                System.Windows.MessageBox.Show($"Error Getting Database Names:  " + ex.Message,
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error Getting Database Names:  " + ex.Message, false);
            }
        }

        #endregion
    }
}
