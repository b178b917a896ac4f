/*
 * Shows a window for deactivating and reactivating projects stored in the seed database. When the
 * window loads, it checks that a source database is configured, fills the project combo box and
 * selects the project flagged as last used. Toggling a project writes its new Active flag through
 * GlobalFunctions.ExecuteCommand and then reloads the whole list, so the combo box always shows
 * the flags as stored. Each change of selection relabels the toggle button, so the button always
 * names the action that applies to the selected project.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ADODB;
using Field = ADODB.Field;
using Window = System.Windows.Window;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndRestoreDeleteProject
    /// </summary>
    public partial class wndRestoreDeleteProject
    {
        /// <summary>
        /// Holds the projects returned by GlobalFunctions.LoadProjects and is the combo box's
        /// ItemsSource; a new collection replaces it after every toggle rather than the old one
        /// being edited.
        /// </summary>
        public ObservableCollection<LightningProject> lstProjects { get; set;}

        public wndRestoreDeleteProject()
        {
            InitializeComponent();

            // Database work waits for Loaded, so the settings check and the project load run only
            // once the window is shown.
            Loaded += wndRestoreDeleteProject_Loaded;

            cmdActivateDeactivate.Click += cmdActivateDeactivate_Click;
            cboProject.SelectedIndexChanged += cboProject_SelectedIndexChanged;

            cmdOK.Click += cmdOK_Click;
        }

        private void wndRestoreDeleteProject_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The first branch applies only to Access setups, which need a seed file path; the
                // next branch applies only to SQL setups, which need a server name.
                if (!Properties.Settings.Default.DBTypeSQL & string.IsNullOrEmpty(Properties.Settings.Default.LastSeedFileLocation))
                {
                    MessageBox.Show(
                        "Could not get the seed file location.  Please set up your source Access database before continuing.  Now exiting...",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);                  
                    Close();
                }
                else if(Properties.Settings.Default.DBTypeSQL & string.IsNullOrEmpty(Properties.Settings.Default.Server))
                {
                    MessageBox.Show(
                        "Could not get the server location.  Please set up your source SQL database before continuing.  Now exiting...",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                }
                // The seed file path is shown even when it is empty, which happens in the SQL
                // case.
                txtCurrentSeedFile.Text = Properties.Settings.Default.LastSeedFileLocation;

            }
            catch (Exception)
            {
                // Any exception while reading the settings gets the same message and closes the
                // window.
                MessageBox.Show(
                    "Could not get the seed file location.  Please set up your source database before continuing.  Now exiting...",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);              
                Close();
            }


            try
            {
                var conn = new ConnectionClass();
                var rst = new Recordset();
                // Projects come from SeedConnectionString, the same connection string the toggle
                // updates use.
                lstProjects = GlobalFunctions.LoadProjects(Properties.Settings.Default.SeedConnectionString);

                cboProject.ItemsSource = lstProjects;
                // The combo box shows each project's ProjectName and uses ProjID as its value.
                cboProject.DisplayMember = "ProjectName";
                cboProject.ValueMember = "ProjID";
                cboProject.AutoComplete = true;

                // FirstOrDefault picks the first project flagged LastUsed, or null if none is
                // flagged; null leaves the combo box with no selection.
                var typical = lstProjects.Where(x => x.LastUsed).FirstOrDefault();
                cboProject.SelectedItem = typical;
             


            }
            catch (Exception)
            {
            }
        }

        private void cmdActivateDeactivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, SelectedIndex is -1 and the click does nothing.
                if (cboProject.SelectedIndex == -1) return;

                var selectedproject = (LightningProject)cboProject.SelectedItem;

                if (selectedproject != null)
                {
                    if (selectedproject.Active)
                    {
                        // Only deactivation asks for confirmation, because a deactivated project's
                        // data can no longer be viewed; reactivation runs straight away.
                        if (MessageBox.Show(
                                "You will not be able to view any data associated with this project, are you sure you want to continue?",
                                "Lightning NexGen", MessageBoxButton.YesNo, MessageBoxImage.Warning) ==
                            MessageBoxResult.Yes)
                        {
                            try
                            {
                                // Writing 0 clears the project's Active flag.
                                GlobalFunctions.ExecuteCommand(
                                    $"Update [Project] SET [Active] = 0 WHERE [ProjID] = {selectedproject.ProjID}",
                                    Properties.Settings.Default.SeedConnectionString);

                                MessageBox.Show("Project " + selectedproject.ProjectName + " has been Deactivated.","Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);

                                // Reloading from the database, rather than flipping
                                // selectedproject.Active in memory, keeps the list in step with
                                // the stored flags.
                                lstProjects = GlobalFunctions.LoadProjects(Properties.Settings.Default.SeedConnectionString);
                                cboProject.ItemsSource = lstProjects;
                            }
                            catch (Exception ex)
                            {
                                // A failed update is shown with its message, and the list is not
                                // reloaded.
                                MessageBox.Show("Update Record Failed: " + ex.Message);
                            }
                        }
                    }
                    else if(!selectedproject.Active)
                    {
                        try
                        {
                            // Writing -1 sets the Active flag, which is how Access stores a true
                            // Yes/No value.
                            GlobalFunctions.ExecuteCommand(
                                $"Update [Project] SET [Active] = -1 WHERE [ProjID] = {selectedproject.ProjID}",
                                Properties.Settings.Default.SeedConnectionString);

                            MessageBox.Show("Project " + selectedproject.ProjectName + " has been Reactivated.","Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                            lstProjects = GlobalFunctions.LoadProjects(Properties.Settings.Default.SeedConnectionString);
                            cboProject.ItemsSource = lstProjects;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Update Record Failed: " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // After the list is replaced, selection moves back to the last-used project; if none
            // is flagged, the selection is left alone.
            try
            {
                var typical = lstProjects.Where(x => x.LastUsed).FirstOrDefault();
                if (typical != null)
                {
                    cboProject.SelectedItem = typical;
                }
            }
            catch (Exception)
            {
            }
        }

        private void cboProject_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboProject.SelectedIndex == -1) return;

                var selectedproject = (LightningProject) cboProject.SelectedItem;

                if (selectedproject != null)
                {
                    // The caption names the action a click will take: an active project offers
                    // Deactivate, and an inactive one offers Activate.
                    if (selectedproject.Active)
                    {
                        cmdActivateDeactivate.Content = "Deactivate Project";
                    }
                    else if(!selectedproject.Active)
                    {
                        cmdActivateDeactivate.Content = "Activate Project";
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // Toggles are saved as soon as they are made, so OK only closes the window.
            Close();
        }
    }
}
