/*
 * Signs a user in against a cloud user-management database and lets them pick one of their
 * assigned databases. The USA/International radio buttons choose which server connection string is
 * used, and that string is written into the SeedConnectionString setting before each connect.
 * cmdSelect_Click checks the user name and BCrypt password hash, then fills cboDB with the user's
 * active databases and enables the database panel. Picking an item enables Continue.
 * cmdContinue_Click then saves the choice to the application settings, writes a UsageLog row
 * through InsertintoEventLogTable, and closes with DialogResult true.
 */
using ADODB;
using BCrypt.Net;
using Microsoft.VisualBasic;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndBrowseCloud.xaml
    /// </summary>
    public partial class wndBrowseCloud : Window
    {
        private delegate void UpdateDelegate(string s);

        public wndBrowseCloud()
        {
            InitializeComponent();
            this.Loaded += wndBrowseNetwork_Loaded;
            this.cmdClose.Click += cmdClose_Click;
            this.cmdContinue.Click += cmdContinue_Click;
            this.cboDB.SelectedIndexChanged += cboDB_SelectedIndexChanged;
            this.cmdSelect.Click += cmdSelect_Click;
        }

        /// <summary>
        /// The seed connection string is chosen from the radio state as it stands before the saved
        /// region is restored below. The restore only runs when the last connection was a cloud
        /// one. The database panel starts disabled until a successful sign-in fills it. Any
        /// exception here is swallowed, and the finally block still resets the cursor.
        /// </summary>
        private void wndBrowseNetwork_Loaded(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.Wait;
            try
            {
                if ((bool)this.radUSA.IsChecked)
                {
                    Properties.Settings.Default.SeedConnectionString = "Provider=SQLNCLI11;Data Source=db-us.example;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                }
                else
                {
                    if ((bool)this.radInternational.IsChecked)
                    {
                        Properties.Settings.Default.SeedConnectionString = "Provider=SQLNCLI11;Data Source=203.0.113.10;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                    }

                }
                this.txtUserName.Text = Properties.Settings.Default.LastUserName.ToString();
                this.stkDB.IsEnabled = false;
                if (Properties.Settings.Default.bCloudConnection)
                {
                    if (Properties.Settings.Default.bInternational)
                    {
                        this.radInternational.IsChecked = true;
                    }
                    else
                        this.radUSA.IsChecked = true;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                this.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Closing reports DialogResult false, so the caller can tell a cancel from a completed
        /// selection.
        /// </summary>
        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void cmdContinue_Click(object sender, RoutedEventArgs e)
        {
            // An empty combo value shows a message and leaves the window open with no settings
            // changed.
            if (this.cboDB.EditValue.ToString().Length > 0)
            {
                // The chosen name is stored both as the cloud database name and as the last seed
                // file location.
                Properties.Settings.Default.CloudDatabaseName = this.cboDB.EditValue.ToString();
                Properties.Settings.Default.LastSeedFileLocation = this.cboDB.EditValue.ToString();
                Properties.Settings.Default.bCloudConnection = true;
                Properties.Settings.Default.LastUserName = this.txtUserName.EditValue.ToString();
                // If neither radio is checked, bInternational keeps its previous value.
                if ((bool)this.radInternational.IsChecked)
                {
                    Properties.Settings.Default.bInternational = true;
                }
                else
                {
                    if ((bool)this.radUSA.IsChecked)
                    {
                        Properties.Settings.Default.bInternational = false;
                    }
                }

                if ((bool)this.radUSA.IsChecked)
                {
                    Properties.Settings.Default.SeedConnectionString = "Provider=SQLNCLI11;Data Source=db-us.example;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                }
                else
                {
                    if ((bool)this.radInternational.IsChecked)
                    {
                        Properties.Settings.Default.SeedConnectionString = "Provider=SQLNCLI11;Data Source=203.0.113.10;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                    }
                }
                // The settings are saved before the usage log insert, so they persist even if
                // logging fails. The log reads the still-open window's radio, user name and combo
                // values.
                Properties.Settings.Default.Save();
                this.Tag = "<Cloud-Based Server>";
                InsertintoEventLogTable();
                this.DialogResult = true;
                this.Close();

            }
            else
            {
                MessageBox.Show("There is nothing input for Database!", "Lightning Enterprise", MessageBoxButton.OK, MessageBoxImage.Information);
            }

        }



        /// <summary>
        /// Continue is enabled only while cboDB has a selected item (SelectedIndex above -1).
        /// </summary>
        private void cboDB_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.cboDB.SelectedIndex > -1)
            {
                this.cmdContinue.IsEnabled = true;
            }
            else
            {
                this.cmdContinue.IsEnabled = false;
            }
        }

        /// <summary>
        /// Appends an input parameter for the next positional ? placeholder, so call order must
        /// match placeholder order in the SQL. Null becomes an empty string. The size is clamped to
        /// at least 1, so "" gets size 1 and "abc" gets size 3.
        /// </summary>
        private static void AddTextParameter(ADODB.Command oCmd, string name, string value)
        {
            value = value ?? string.Empty;
            oCmd.Parameters.Append(oCmd.CreateParameter(name, DataTypeEnum.adVarWChar, ParameterDirectionEnum.adParamInput, Math.Max(1, value.Length), value));
        }

        /// <summary>
        /// Authenticates in two queries on one connection. The first reads the active user's id and
        /// stored hash by user name. The second lists active databases linked to that id through
        /// CUDBConfiguration, sorted by name. An unknown user, a wrong password and no databases
        /// each show a different message. Any other exception is shown as its message in the outer
        /// catch.
        /// </summary>
        private void cmdSelect_Click(object sender, RoutedEventArgs e)
        {
            ADODB.Connection oCon = new ADODB.ConnectionClass();
            try
            {
                Recordset oLogIn = new Recordset();
                Recordset oRS = new Recordset();
                string ConnectionString = string.Empty;
                if((bool)this.radUSA.IsChecked)
                {
                    Properties.Settings.Default.SeedConnectionString = "Provider=SQLNCLI11;Data Source=db-us.example;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                }
                else
                {
                    if((bool)this.radInternational.IsChecked)
                    {
                        Properties.Settings.Default.SeedConnectionString = "Provider=SQLNCLI11;Data Source=203.0.113.10;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                    }

                }
                ConnectionString = Properties.Settings.Default.SeedConnectionString;
                try
                {
                    // Only a failure whose message mentions not opening a SQL Server connection
                    // stops here. Other open failures fall through to the queries, whose errors
                    // reach the outer catch.
                    if (oCon.State == (int)ObjectStateEnum.adStateClosed) { (oCon).Open(ConnectionString, "", "", -1); }
                    Application.Current.MainWindow.Cursor = Cursors.Arrow;
                }
                catch (Exception exp)
                {
                    Application.Current.MainWindow.Cursor = Cursors.Arrow;
                    if (exp.Message.Contains("Could not open a connection to SQL Server"))
                    {
                        MessageBox.Show("Could not establish a connection to the server. \n\nServer may be offline.", "Connection issue", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                
                ADODB.Command oLogInCmd = new ADODB.CommandClass();
                oLogInCmd.ActiveConnection = oCon;
                oLogInCmd.CommandText = "Select [UserId], [password] From [Users] Where [UserName] = ? And Active = 1";
                AddTextParameter(oLogInCmd, "UserName", this.txtUserName.Text);
                // The keyset cursor lets RecordCount report the real number of rows, which the
                // checks below rely on.
                oLogIn.Open(oLogInCmd, Type.Missing, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                if (oLogIn.RecordCount > 0)
                {
                    // Field 1 is the stored hash and field 0 the user id, following the column
                    // order in the SELECT.
                    if (BCrypt.Net.BCrypt.Verify(this.txtPassword.Text, oLogIn.Fields[1].Value.ToString()))
                    {
                        string strUserID = oLogIn.Fields[0].Value.ToString();
                        ADODB.Command oDBCmd = new ADODB.CommandClass();
                        oDBCmd.ActiveConnection = oCon;
                        oDBCmd.CommandText = "SELECT db.DBName FROM Users u INNER JOIN CUDBConfiguration cudbdc ON cudbdc.UserId = u.UserId INNER JOIN [Database] db ON db.DatabaseId = cudbdc.DatabaseId WHERE u.UserId = ? And db.Active = 1 ORDER BY db.DBName";
                        AddTextParameter(oDBCmd, "UserId", strUserID);
                        oRS.Open(oDBCmd, Type.Missing, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                        // The list is cleared before refilling, so repeated sign-ins do not
                        // duplicate entries.
                        this.cboDB.Items.Clear();
                        if (oRS.RecordCount > 0)
                        {
                            oRS.MoveFirst();
                            while (!(oRS.EOF))
                            {
                                this.cboDB.Items.Add(oRS.Fields[0].Value.ToString());
                                oRS.MoveNext();
                            }
                            this.stkDB.IsEnabled = true;
                        }
                        else
                    if (oRS.RecordCount == 0)
                        {
                            MessageBox.Show("No Database found!", "Authentication");
                            this.stkDB.IsEnabled = false;
                        }
                    }
                    else
                    {

                        MessageBox.Show("The password you entered is wrong!", "Authentication");
                        this.stkDB.IsEnabled = false;
                    }
                }
                else
                {
                    MessageBox.Show("Either username and/or password is wrong Or access is denied.", "Authentication", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                if (oCon.State == (int)ObjectStateEnum.adStateOpen) { oCon.Close(); }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Inserts one UsageLog row per CUDBConfiguration row that matches the typed user name and
        /// selected database name and joins to an existing Company. If nothing matches, no row is
        /// written and no error is raised. The connection string comes straight from the radio
        /// buttons, not from the settings. Failures are shown as a warning and do not stop the
        /// caller from closing the window.
        /// </summary>
        public void InsertintoEventLogTable()
        {
            ADODB.Connection oCon = new ADODB.ConnectionClass();
            try
            {
                string hostName = Dns.GetHostName();
                // Uses the first address returned for the local host name.
                string IPAddress = Dns.GetHostByName((hostName)).AddressList[0].ToString();

                if (oCon.State == (int)ObjectStateEnum.adStateOpen) { oCon.Close(); }
                string ConnectionString = string.Empty;
                if((bool)this.radUSA.IsChecked)
                {
                    ConnectionString = "Provider=SQLNCLI11;Data Source=db-us.example;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                }
              else
                    if((bool)this.radInternational.IsChecked)
                {
                    ConnectionString = "Provider=SQLNCLI11;Data Source=203.0.113.10;Initial Catalog=DBUserManagement;User ID=<user-id>;Password=<password>;";
                }

                if (oCon.State == (int)ObjectStateEnum.adStateClosed) { oCon.Open(ConnectionString, "", "", -1); }
                string strSQL = "INSERT INTO UsageLog (CompanyId, DatabaseId, UserId, LoggedInBy, ApplicationName, IPAddress, [LogInDT]) ";
                strSQL += "SELECT cudbdc.CompanyId, cudbdc.DatabaseId, cudbdc.UserId, ?, 'Lightning', ?, ? ";
                strSQL += "FROM Users u INNER JOIN CUDBConfiguration cudbdc ON cudbdc.UserId = u.UserId ";
                strSQL += "INNER JOIN [Database] db ON db.DatabaseId = cudbdc.DatabaseId ";
                strSQL += "INNER JOIN Company c On c.CompanyId = cudbdc.CompanyId ";
                strSQL += "WHERE u.UserName = ? ";
                strSQL += "And db.DBName = ?";
                ADODB.Command oCmd = new ADODB.CommandClass();
                oCmd.ActiveConnection = oCon;
                oCmd.CommandText = strSQL;
                // These five parameters must stay in this order, matching the ?s for LoggedInBy,
                // IPAddress, LogInDT, UserName and DBName.
                AddTextParameter(oCmd, "LoggedInBy", Environment.UserName);
                AddTextParameter(oCmd, "IPAddress", IPAddress);
                // The time is sent as text in the VB general date format, which follows the
                // current culture.
                AddTextParameter(oCmd, "LogInDT", Microsoft.VisualBasic.Strings.FormatDateTime(DateTime.Now, DateFormat.GeneralDate));
                AddTextParameter(oCmd, "UserName", this.txtUserName.Text);
                AddTextParameter(oCmd, "DBName", this.cboDB.SelectedItem.ToString());
                object RecordsAffected;
                object oParameters = Type.Missing;
                oCmd.Execute(out RecordsAffected, ref oParameters, -1);

                if (oCon.State == (int)ObjectStateEnum.adStateOpen) { oCon.Close(); }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Log insert fail", MessageBoxButton.OK, MessageBoxImage.Warning);
                if (oCon.State == (int)ObjectStateEnum.adStateOpen) { oCon.Close(); }
            }
        }
    }
}
