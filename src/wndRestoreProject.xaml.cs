/*
 * Points a project's Path and MDBFile at a new folder and file, in both the Access seed database
 * and the project's own .mdb. Load stops unless SQL mode is off and the seed file from settings
 * exists, then fills the project list. Update checks that the file exists and finds which ProjID
 * the .mdb holds. It copies that [Project] row into the seed when the seed lacks it, then runs one
 * UPDATE against both databases. Finally it reloads the list to confirm the seed now holds the new
 * path.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Dialogs;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndRestoreProject.xaml ("Update Project Information"):
    /// restores the path information of a project in the Access seed file and in the project database, and adds the
    /// project database's own [Project] row to the seed when the seed has none.
    /// </summary>
    public partial class wndRestoreProject : ThemedWindow
    {
        public ObservableCollection<LightningProject> lstProjects { get; set; }

        public wndRestoreProject()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);

            Loaded += wndRestoreProject_Loaded;
            cboProject.SelectedIndexChanged += cboProject_SelectedIndexChanged;
            cmdBrowse.Click += cmdBrowse_Click;
            cmdUpdate.Click += cmdUpdate_Click;
            cmdClose.Click += cmdClose_Click;
        }

        private void wndRestoreProject_Loaded(object sender, RoutedEventArgs e)
        {
            // The restore only works on an Access seed. SQL mode or a missing seed file closes the
            // window.
            if (Properties.Settings.Default.DBTypeSQL || !File.Exists(Properties.Settings.Default.LastSeedFileLocation))
            {
                MessageBox.Show("Could not get the seed file location.  Please set up your source Access database before continuing.  Now exiting...",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }

            txtCurrentSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;
            // -1 matches no project, so the last-used one is selected.
            LoadProjectList(-1);
        }

        private void LoadProjectList(long iProjID)
        {
            try
            {
                lstProjects = GlobalFunctions.LoadProjects(Properties.Settings.Default.SeedConnectionString);
                cboProject.ItemsSource = lstProjects;

                // If neither a matching nor a last-used project exists, nothing is selected.
                var selected = lstProjects.FirstOrDefault(x => x.ProjID == iProjID) ?? lstProjects.FirstOrDefault(x => x.LastUsed);
                cboProject.SelectedItem = selected;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading the projects of the seed file:  " + ex.Message, false);
            }
        }

        private void cboProject_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var selectedproject = cboProject.SelectedItem as LightningProject;
            if (selectedproject == null)
            {
                cmdUpdate.IsEnabled = false;
                return;
            }

            // Shows the stored location, which the user can then edit or replace by browsing.
            txtProjectFolder.Text = selectedproject.ProjectPath;
            txtMDBFile.Text = selectedproject.MDBFile;
            cmdUpdate.IsEnabled = true;
        }

        private void cmdBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFilter = new DXOpenFileDialog
                {
                    Filter = "Project Databases (*.mdb)|*.mdb",
                    Multiselect = false
                };
                // Cancelling the dialog returns false and leaves the fields unchanged.
                if (openFilter.ShowDialog().Value && File.Exists(openFilter.FileName))
                {
                    // Ends with a backslash, like the folder normalised in cmdUpdate_Click, so
                    // folder plus file forms the full path.
                    txtProjectFolder.Text = Path.GetDirectoryName(openFilter.FileName) + "\\";
                    txtMDBFile.Text = Path.GetFileName(openFilter.FileName);
                    cmdUpdate.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error browsing for the project database:  " + ex.Message, false);
            }
        }

        private void cmdUpdate_Click(object sender, RoutedEventArgs e)
        {
            var selectedproject = cboProject.SelectedItem as LightningProject;
            string folder = txtProjectFolder.Text;
            // Normalised so the concatenation below is a valid path. It must also match the stored
            // Path compared after the reload.
            if (!folder.EndsWith("\\"))
                folder += "\\";
            string mdbFile = txtMDBFile.Text;

            if (!File.Exists(folder + mdbFile))
            {
                MessageBox.Show("Could not find the project database " + folder + mdbFile + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The project database is a copy of the seed made when its [Project] row was added, so both rows share the ProjID.
            long iProjID = selectedproject?.ProjID ?? -1;
            // Reuses the seed's connection string with only the file path swapped. This relies on
            // the seed path appearing literally in that string.
            string projectConnection = Properties.Settings.Default.SeedConnectionString.Replace(Properties.Settings.Default.LastSeedFileLocation, folder + mdbFile);
            DataTable dtOwn = GlobalFunctions.QueryDataTable($"SELECT [ProjID] FROM [Project] WHERE [ProjID] = {iProjID}", projectConnection);
            // A failed query returns null, which skips this branch and keeps the selected ProjID.
            if (dtOwn != null && dtOwn.Rows.Count == 0)
            {
                // The database is not the selected project's: use its own row, the newest of its [Project] table, and add it when the seed has none.
                dtOwn = GlobalFunctions.QueryDataTable("SELECT TOP 1 [ProjID] FROM [Project] ORDER BY [ProjID] DESC", projectConnection);
                if (dtOwn != null && dtOwn.Rows.Count == 1)
                {
                    iProjID = Convert.ToInt64(dtOwn.Rows[0]["ProjID"]);
                    DataTable dtSeed = GlobalFunctions.QueryDataTable($"SELECT [ProjID] FROM [Project] WHERE [ProjID] = {iProjID}", Properties.Settings.Default.SeedConnectionString);
                    // The row is copied only when the seed lacks that ProjID. The IN clause reads
                    // it straight from the project database, and single quotes are doubled for the
                    // SQL literal.
                    if (dtSeed != null && dtSeed.Rows.Count == 0)
                        GlobalFunctions.ExecuteCommand($"INSERT INTO [Project] SELECT * FROM [Project] IN '{(folder + mdbFile).Replace("'", "''")}' WHERE [ProjID] = {iProjID}",
                            Properties.Settings.Default.SeedConnectionString);
                }
            }

            // The same SET clause, with quotes doubled, is applied to the seed and to the project
            // database.
            string setPath = $"SET [Path] = '{folder.Replace("'", "''")}', [MDBFile] = '{mdbFile.Replace("'", "''")}' WHERE [ProjID] = {iProjID}";
            GlobalFunctions.ExecuteCommand("UPDATE [Project] " + setPath, Properties.Settings.Default.SeedConnectionString);
            GlobalFunctions.ExecuteCommand("UPDATE [Project] " + setPath, projectConnection);

            // Reloading selects the updated project and gives the read-back below fresh data.
            LoadProjectList(iProjID);

            var updated = lstProjects?.FirstOrDefault(x => x.ProjID == iProjID);
            // Success is judged only by reading the seed back. Both the path and the file must
            // equal exactly what was written.
            if (updated != null && updated.ProjectPath == folder && updated.MDBFile == mdbFile)
                MessageBox.Show("The path information of project " + updated.ProjectName + " has been updated.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            else
                MessageBox.Show("The project information could not be updated in the seed file.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
