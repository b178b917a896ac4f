using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Dialogs;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndRestoreProject.xaml ("Update Project Information"):
    /// restores the path information of a project in the Access seed file.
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
            if (Properties.Settings.Default.DBTypeSQL || !File.Exists(Properties.Settings.Default.LastSeedFileLocation))
            {
                MessageBox.Show("Could not get the seed file location.  Please set up your source Access database before continuing.  Now exiting...",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Close();
                return;
            }

            txtCurrentSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;
            LoadProjectList(-1);
        }

        private void LoadProjectList(long iProjID)
        {
            try
            {
                lstProjects = GlobalFunctions.LoadProjects(Properties.Settings.Default.SeedConnectionString);
                cboProject.ItemsSource = lstProjects;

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
                if (openFilter.ShowDialog().Value && File.Exists(openFilter.FileName))
                {
                    txtProjectFolder.Text = Path.GetDirectoryName(openFilter.FileName) + "\\";
                    txtMDBFile.Text = Path.GetFileName(openFilter.FileName);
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
            if (selectedproject == null) return;

            string folder = txtProjectFolder.Text;
            if (!folder.EndsWith("\\"))
                folder += "\\";
            string mdbFile = txtMDBFile.Text;

            if (!File.Exists(folder + mdbFile))
            {
                MessageBox.Show("Could not find the project database " + folder + mdbFile + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            GlobalFunctions.ExecuteCommand(
                $"UPDATE [Project] SET [Path] = '{folder.Replace("'", "''")}', [MDBFile] = '{mdbFile.Replace("'", "''")}' WHERE [ProjID] = {selectedproject.ProjID}",
                Properties.Settings.Default.SeedConnectionString);

            LoadProjectList(selectedproject.ProjID);

            var updated = lstProjects?.FirstOrDefault(x => x.ProjID == selectedproject.ProjID);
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
