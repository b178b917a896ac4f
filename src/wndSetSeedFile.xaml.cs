/*
 * A WPF dialog lets the user pick an Access .mdb seed file and builds an ACE OLEDB connection
 * string from its path. Loading restores the last path, and browsing or typing rebuilds the string
 * and saves the path to user settings. Test Connection runs a schema version check through
 * DbUpdates, then reads the Project table into lstProjects and shows the active project's name.
 * Continue saves the connection string, marks the database type as not SQL, and closes with
 * DialogResultTrue set to true.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ADODB;
using bsd_database_updates;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Editors;
using Microsoft.Win32;

namespace LightningNexGen
{
    /// <summary>
    ///     Interaction logic for wndSetSeedFile.xaml
    /// </summary>
    public partial class wndSetSeedFile : Window
    {
        /// <summary>
        /// Replaced with a new list on each successful test, holding one entry per Project row.
        /// GetProjectFromName searches it.
        /// </summary>
        private List<Projects> lstProjects = new List<Projects>();

        /// <summary>
        /// Per-row scratch values reset in cmdTestConnection_Click. After a test they hold the last
        /// row's Name and Path.
        /// </summary>
        private string sProjectFolder = "";
        private string sProjectName = "";
        /// <summary>
        /// It is not reset per row, so it keeps the last non-null MDBFile value seen across all
        /// rows. It is never copied into a Projects entry.
        /// </summary>
        private string MDBFile = "";
        /// <summary>
        /// This is separate from Window.DialogResult. cmdContinue_Click sets it true and
        /// cmdClose_Click sets it false; any other way of closing leaves its previous value.
        /// </summary>
        public bool DialogResultTrue { get; set; }

        public wndSetSeedFile()
        {
            InitializeComponent();
            Loaded += wndSetSeedFile_Loaded;
            cmdBrowseForSeed.Click += cmdBrowseForSeed_Click;
            // TextChanged fires on programmatic assignments as well as typing, so the Loaded and
            // browse handlers also trigger this handler and its settings save.
            txtSeedFile.TextChanged += txtSeedFile_EditValueChanged;
            cmdContinue.Click += cmdContinue_Click;
            cmdTestConnection.Click += cmdTestConnection_Click;
            cmdClose.Click += cmdClose_Click;
            cmdSetOriginal.Click += cmdSetOriginal_Click;
        }

        private void wndSetSeedFile_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting Text here already runs txtSeedFile_EditValueChanged. The next line then
                // rewrites the same connection string.
                txtSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;
                // The raw path is appended to the provider prefix. For example, C:\Data\seed.mdb
                // becomes "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=C:\Data\seed.mdb".
                txtConnectionString.Text = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + txtSeedFile.Text;
                cmdTestConnection.IsEnabled = true;
            }
            catch (Exception E)
            {
            }
        }

        private void cmdBrowseForSeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFilter = new DXOpenFileDialog
                {
                    Filter = "Project Databases (*.mdb)|*.mdb",
                    Multiselect = false
                };
                // Cancelling yields false and leaves both text boxes unchanged. A chosen path that
                // no longer exists is also ignored.
                if (openFilter.ShowDialog().Value)
                    if (File.Exists(openFilter.FileName))
                    {
                        txtSeedFile.Text = openFilter.FileName;
                        txtConnectionString.Text = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + txtSeedFile.Text;
                    }
            }
            catch (Exception ex)
            {
            }

            // The test button depends only on the connection string being non-empty, not on
            // whether the seed file exists.
            if (txtConnectionString.Text.Length == 0)
                cmdTestConnection.IsEnabled = false;
            else cmdTestConnection.IsEnabled = true;
        }

        private void txtSeedFile_EditValueChanged(object sender, EventArgs e)
        {
            try
            {
                // An empty path leaves the previous connection string in place, so the test button
                // can stay enabled.
                if (txtSeedFile.Text.Length > 0)
                {
                    txtConnectionString.Text =
                        "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + txtSeedFile.Text;
                    cmdTestConnection.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
            }

            if (txtConnectionString.Text.Length == 0)
                cmdTestConnection.IsEnabled = false;
            else cmdTestConnection.IsEnabled = true;

            // The path is saved on every change, including partial typing and an empty value.
            Properties.Settings.Default.LastSeedFileLocation = txtSeedFile.Text;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Opens an ADODB connection and has DbUpdates check and upgrade the schema for the Access
        /// platform. Success is read from PorFstatus. Returns true only when the update reports
        /// success. Failures show a message box and are logged, not rethrown.
        /// </summary>
        private bool UpdateDB(string connectionString)
        {
            var cnn = new ADODB.ConnectionClass();
            var Result = false;

            try
            {
                cnn.Open(connectionString, "", "", 0);
                var pnl_UpdateLauncher = new DbUpdates();
                pnl_UpdateLauncher.Platform = DbUpdates.BSD_Platform.Access;
                pnl_UpdateLauncher.CheckVersion(cnn, connectionString, "", "dbo");
                if (!pnl_UpdateLauncher.PorFstatus)
                {
                    MessageBox.Show("Failed to update the database due to an unspecified error (101). See the progress log for details.",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    Globals.ProgressBox.WriteLine("Updated the Database Successfully.");
                    Result = true;
                }
            }
            catch (Exception E)
            {
                MessageBox.Show("There was an error updating the database. See the progress log for details.",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                Globals.ProgressBox.WriteLine("There was an error (301) updating the database: " + E.Message +
                                              ".\nConnection string for update: " + connectionString);
            }
            finally
            {
                // If Open threw, the connection is not open and Close is skipped.
                if (cnn.State == (int)ObjectStateEnum.adStateOpen)
                    cnn.Close();
            }

            return Result;
        }


        /// <summary>
        /// Saves whatever the boxes hold, without requiring a passed test.
        /// </summary>
        private void cmdContinue_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.SeedConnectionString = txtConnectionString.Text;
            Properties.Settings.Default.LastSeedFileLocation = txtSeedFile.Text;
            Properties.Settings.Default.DBTypeSQL = false;
            Properties.Settings.Default.Save();
            
            DialogResultTrue = true;
            Close();
        }

        private void cmdTestConnection_Click(object sender, RoutedEventArgs e)
        {
            var sAlias = "";
            var sDescription = "";
            var sMXD = "";
            // Stays -1 for rows whose ProjID is null.
            var iProjectID = -1;
            var bActive = false;

            try
            {
                txtActiveProject.Text = "";
                // A missing file stops the handler before any database work. An exception in this
                // block is only shown, and execution continues to the next block.
                if (File.Exists(txtSeedFile.Text) == false)
                {
                    MessageBox.Show("Please select a valid seed file.", "Lightning NexGen", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                //Update database for columns, if needed
                try
                {
                    Globals.ProgressBox.WriteLine("Checking database version...");
                    // The result is ignored, so a failed update still goes on to query the Project
                    // table.
                    UpdateDB(txtConnectionString.Text);
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error updating the database: " + ex.Message);
                }

                // A null table is treated as a connection failure. A non-null table saves the
                // settings and enables Continue.
                var dtProject = GlobalFunctions.QueryDataTable("Select * FROM [Project]", txtConnectionString.Text);
                if (dtProject != null)
                {
                    MessageBox.Show("Connected to Access Database Successfully.", "Lightning NexGen", MessageBoxButton.OK,
                        MessageBoxImage.Information);
                    Properties.Settings.Default.SeedConnectionString = txtConnectionString.Text;
                    Properties.Settings.Default.LastSeedFileLocation = txtSeedFile.Text;
                    Properties.Settings.Default.Save();
                    cmdContinue.IsEnabled = true;

                    lstProjects = new List<Projects>();
                    // Null columns fall back to an empty string, -1 or false. A ProjID whose text
                    // is not an integer makes int.Parse throw. The outer catch then shows the
                    // message and leaves lstProjects partly filled.
                    foreach (DataRow dr in dtProject.Rows)
                    {
                        sMXD = "";
                        sAlias = "";
                        sDescription = "";
                        sProjectName = "";
                        sProjectFolder = "";
                        iProjectID = -1;
                        bActive = false;
                        if (dr["MXD"] is DBNull == false) sMXD = dr["MXD"].ToString();
                        if (dr["Alias"] is DBNull == false) sAlias = dr["Alias"].ToString();
                        if (dr["Description"] is DBNull == false)
                            sDescription = dr["Description"].ToString();
                        if (dr["Name"] is DBNull == false) sProjectName = dr["Name"].ToString();
                        if (dr["Path"] is DBNull == false) sProjectFolder = dr["Path"].ToString();
                        if (dr["MDBFile"] is DBNull == false) MDBFile = dr["MDBFile"].ToString();
                        if (dr["ProjID"] is DBNull == false)
                            iProjectID = int.Parse(dr["ProjID"].ToString());
                        if (dr["Active"] is DBNull == false) bActive = GlobalFunctions.boolfromstr(dr["Active"].ToString());

                        var p = new Projects
                        {
                            ProjectMXD = sMXD,
                            ProjectAlias = sAlias,
                            ProjectDescription = sDescription,
                            ProjectLocation = sProjectFolder,
                            ProjectName = sProjectName,
                            ProjID = iProjectID,
                            Active = bActive
                        };
                        lstProjects.Add(p);
                        // When several rows are active, the last one read wins. The box was
                        // cleared at the start of the test.
                        if (bActive) txtActiveProject.Text = sProjectName;
                    }
                }
                else
                {
                    MessageBox.Show(
                        "Could not connect to specified seed file.  Check your local Access Database Engine, or connect to a SQL Server, if possible.",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    cmdContinue.IsEnabled = false;
                }
            }
            catch (Exception exAccess)
            {
                MessageBox.Show(exAccess.Message);
                iProjectID = -1;
            }
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResultTrue = false;
            Close();
        }

        /// <summary>
        /// Applies the same enable rule as the browse and path-change handlers.
        /// </summary>
        private void chkAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            if (txtConnectionString.Text.Length == 0)
                cmdTestConnection.IsEnabled = false;
            else cmdTestConnection.IsEnabled = true;
        }

        /// <summary>
        /// Rebuilds the string from the current path, discarding manual edits to
        /// txtConnectionString.
        /// </summary>
        private void cmdSetOriginal_Click(object sender, RoutedEventArgs e)
        {
            txtConnectionString.Text = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + txtSeedFile.Text;
        }

        /// <summary>
        /// Linear search that returns the first project whose name matches, treating null and empty
        /// names as equal. Returns null if nothing matches, or before any successful test has
        /// filled the list.
        /// </summary>
        private Projects GetProjectFromName(string sProjectName)
        {
            foreach (var p in lstProjects)
                if ((p.ProjectName ?? "") == (sProjectName ?? ""))
                    return p;
            return null;
        }
    }

    /// <summary>
    /// Holds one Project row's values as read by cmdTestConnection_Click.
    /// </summary>
    internal class Projects
    {
        public string MDBFile { get; set; }
        public string ProjectName { get; set; }
        public string ProjectAlias { get; set; }
        public string ProjectDescription { get; set; }
        public string ProjectLocation { get; set; }
        public string ProjectMXD { get; set; }
        public int ProjID { get; set; }
        public bool Active { get; set; }
    }
}
