/*
 * Lets the user pick a project from the seed database's Project table, then hands a fully loaded
 * LightningProject to the next window chosen by SentFromTool. On load it checks that a seed file
 * or a SQL Server or cloud connection is set up, fills the combo box with active projects and
 * preselects the one flagged LastUsed. In file mode, choosing a project derives and saves
 * Settings.Default.ProjectConnectionString and runs the schema version check on the seed and
 * project databases through UpdateDB. Continue marks the chosen project as LastUsed in the seed,
 * reads its full Project row into a new LightningProject, closes this window and opens the
 * follow-on window. The other buttons open the project or seed file with the shell, manage which
 * projects are active, or rerun the version checks.
 */
using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using bsd_database_updates;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using LightningNexGen.Properties;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using static LightningNexGen.Globals;
using static LightningNexGen.GlobalFunctions;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndSelectProject.xaml
    /// </summary>
    public partial class wndSelectProject : Window
    {
        private bool bError = false;
        
        public string EventID { get; set; } = "";
        public Polyline pPolyline { get; set; }
        /// <summary>
        /// Chooses which window cmdContinue_Click opens after the project is loaded; a value that
        /// matches none of its branches closes this window without opening another.
        /// </summary>
        public SelectAlignmentSenderType SentFromTool { get; set; }
        /// <summary>
        /// Passed on to wndNewAlignment only when SentFromTool is NewAlignmentTool, so it must be
        /// set before Continue is clicked.
        /// </summary>
        public Feature pFeature { get; set; }
        public Geometry geo { get; set; }
        /// <summary>
        /// Passed on to wndSelectAlignmentNew only when SentFromTool is LabelStationTool.
        /// </summary>
        public MapPoint labelPt { get; set; }

        /// <summary>
        /// Holds every project returned by LoadProjects, inactive ones included; the combo box
        /// hides inactive entries through its filter rather than by removing them here. This full
        /// list is handed to the activate/deactivate dialog and rebuilt after that dialog closes.
        /// </summary>
        public ObservableCollection<LightningProject> lstProjects { get; set; }

        /// <summary>
        /// Wires the button and combo box events to the handlers below; setup that needs settings
        /// and data waits for Window_Loaded, so nothing is queried here.
        /// </summary>
        public wndSelectProject()
        {
            InitializeComponent();
            Icon = Properties.Resources.Lightning_Icon.ToImageSource();
            Loaded += new RoutedEventHandler(Window_Loaded);
            cmdOpenProject.Click += new RoutedEventHandler(cmdOpenProject_Click);
            cmdOpenSeed.Click += new RoutedEventHandler(cmdOpenSeed_Click);
            cmdContinue.Click += new RoutedEventHandler(cmdContinue_Click);
            cboProject.SelectedIndexChanged += new RoutedEventHandler(cboProject_SelectedIndexChanged);
            cmdClose.Click += new RoutedEventHandler(cmdClose_Click);
            cboProject.Spin += new SpinEventHandler(cboProject_Spin);
            cmdActivateDeactivate.Click += new RoutedEventHandler(cmdActivateDeactivate_Click);
            cmdUpdateDBs.Click += new RoutedEventHandler(UpdateButton_Click);
        }

        /// <summary>
        /// Checks the configured database source, loads the project list and preselects the last
        /// used project. Any path that finds the setup incomplete closes the window and returns
        /// before the list is loaded.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Tag stays cancel unless cmdContinue_Click replaces it, so closing this window by
                // any other route leaves cancel as the result.
                Tag = "cancel";

                // A SQL Server source has no seed or project file to open with the shell, so both
                // file buttons are disabled.
                if (Settings.Default.DBTypeSQL == true)
                {
                    cmdOpenSeed.IsEnabled = false;
                    cmdOpenProject.IsEnabled = false;
                }
                // Continue stays off until a project is selected; the last line of this method
                // turns it back on if a last used project was preselected.
                cmdContinue.IsEnabled = false;
                txtSeedFile.Text = Settings.Default.LastSeedFileLocation;
                if (Settings.Default.DBTypeSQL == true)
                {
                    cmdOpenSeed.IsEnabled = false;
                    if (Settings.Default.bCloudConnection == true)
                    {
                        // The seed box only shows a label here; cmdOpenSeed stays disabled, so
                        // this text is never handed to the shell.
                        txtSeedFile.Text = "<Cloud-Based Server>";
                        // A cloud connection with no database name cannot list projects, so the
                        // user is made to pick one first.
                        if (Settings.Default.CloudDatabaseName.Length == 0)
                        {
                            try
                            {
                                wndBrowseCloud wndCloud = new wndBrowseCloud
                                {
                                    Owner = this,
                                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                                };
                                // The single | evaluates both sides; the window closes if the
                                // dialog was cancelled or if it returned without storing a
                                // database name.
                                if (wndCloud.ShowDialog().Value == false | Settings.Default.CloudDatabaseName.Length == 0)
                                {
                                    Close();
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure in the browse dialog is shown but does not close this
                                // window, and loading goes on with whatever settings are present.
                                MessageBox.Show(ex.Message.ToString());
                            }
                        }
                    }
                    else
                    {
                        cmdOpenSeed.IsEnabled = false;
                    }
                }
                else
                {
                    //// Seed file
                    if (File.Exists(Settings.Default.LastSeedFileLocation) == false)
                    {
                        // File mode needs an existing seed file and a seed connection string; a
                        // missing file closes the window after two messages.
                        MessageBox.Show("Could not find seed file.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        MessageBox.Show("Please set up your seed file or SQL Server connection before beginning.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        Close();
                        return;
                    }
                    else
                    {
                        // A seed file that exists but has no connection string built for it is
                        // just as unusable, so the window closes here too.
                        if (Settings.Default.SeedConnectionString.Length == 0)
                        {
                            MessageBox.Show("Please set up your seed file or SQL Server connection before beginning.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                            Close();
                            return;
                        }
                    }
                }

                // If LoadProjects throws, this empty collection stays in place, so the LastUsed
                // lookup below runs on an empty list instead of null.
                lstProjects = new ObservableCollection<LightningProject>();

                // Project
                try
                {
                    // LoadProjects may return null; then the combo box gets no source and the
                    // buttons that need a selection stay disabled.
                    lstProjects = GlobalFunctions.LoadProjects(Settings.Default.SeedConnectionString);
                    if (lstProjects != null)
                    {
                        cboProject.ItemsSource = lstProjects;
                        var activeItems = CriteriaOperator.FromLambda<LightningProject>(x => x.Active == true);

                        // The filter hides projects whose Active flag is false while lstProjects
                        // still holds them all, and that full list is what
                        // cmdActivateDeactivate_Click passes on.
                        cboProject.FilterCriteria = CriteriaOperator.Parse("Active=True");

                        // The combo box shows ProjectName and uses ProjID as its value; the
                        // handlers still read SelectedItem and cast it to LightningProject.
                        cboProject.DisplayMember = "ProjectName";
                        cboProject.ValueMember = "ProjID";
                        cboProject.AutoComplete = true;
                    }
                }
                catch (Exception ex)
                {
                }
                try
                {
                    if (lstProjects != null)
                    {
                        // Takes the first project flagged LastUsed; cmdContinue_Click clears the
                        // flag on every row before setting it on one, so at most one row is
                        // normally flagged.
                        var lstTmp = lstProjects.Where(x => x.LastUsed == true);
                        var valueAtIndexZero = lstTmp.FirstOrDefault();
                        if (valueAtIndexZero != null)
                        {
                            // Setting SelectedItem raises SelectedIndexChanged, so in file mode
                            // the version checks in cboProject_SelectedIndexChanged run during
                            // load.
                            cboProject.SelectedItem = valueAtIndexZero;
                        }
                    }
                    // SelectedIndex -1 means nothing is selected, either because no project is
                    // flagged LastUsed or because the list was empty or null.
                    if (cboProject.SelectedIndex == -1)
                    {
                        cmdOpenProject.IsEnabled = false;
                    }
                    else
                    {
                        cmdOpenProject.IsEnabled = true;
                    }
                }
                catch (Exception ex)
                {
                }
                // The activate/deactivate button is enabled whether or not a project was selected
                // or any project loaded.
                cmdActivateDeactivate.IsEnabled = true;
                // Set again here because the selection handler may have changed it; this final
                // value follows the selection that actually took.
                cmdContinue.IsEnabled = cboProject.SelectedIndex > -1;
            }
            catch (Exception ex)
            {
                // Unexpected failures are written to the progress log and shown with the stack
                // trace, and the window stays open.
                ProgressBox.WriteLine(ex.Message);
                MessageBox.Show("Error " + ex.Message + " /n/n " + ex.StackTrace, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens the selected project's database file with the program associated with its
        /// extension.
        /// </summary>
        private void cmdOpenProject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboProject.SelectedIndex > -1)
                {
                    var cboItem = (LightningProject)cboProject.SelectedItem;
                    if (cboItem != null)
                    {
                        // ProjectPath and MDBFile are joined with no separator, so ProjectPath
                        // must end in one; for example D:\Jobs\ plus Job1.mdb gives
                        // D:\Jobs\Job1.mdb.
                        var st = cboItem.ProjectPath + cboItem.MDBFile;
                        // UseShellExecute true lets the operating system choose the program from
                        // the file extension, as a double click would; a missing file throws and
                        // reaches the message below.
                        Process.Start(new ProcessStartInfo { FileName = st, UseShellExecute = true });
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open " + cboProject.DisplayText + ".  Please check the path.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return;
        }

        /// <summary>
        /// Opens the file named in the seed box only if it exists; for a path that does not exist
        /// nothing happens and no message is shown.
        /// </summary>
        private void cmdOpenSeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(txtSeedFile.Text) == true)
                {
                    Process.Start(new ProcessStartInfo { FileName = txtSeedFile.Text, UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Could not open " + txtSeedFile.Text + ".  Please check the path.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Records the selection as LastUsed in the seed, reads the full Project row into a new
        /// LightningProject, closes this window and opens the follow-on window for SentFromTool.
        /// Every early return comes before the Close call, so on any failure this window stays
        /// open.
        /// </summary>
        private void cmdContinue_Click(object sender, RoutedEventArgs e)
        {
            // Tag is set before any check, so it reads continue on every path through this method,
            // including the early returns.
            Tag = "continue";
            var cboItem = (LightningProject)cboProject.SelectedItem;
            LightningProject project;
            try
            {
                // The index check catches an empty selection; the null check below catches a
                // SelectedItem of null while an index is still set.
                if (cboProject.SelectedIndex == -1)
                {
                    MessageBox.Show("There is no project selected!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (cboItem == null)
                {
                    MessageBox.Show("Could not load project!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                ADODB.Connection cn = new ADODB.ConnectionClass();
                //  Update last used project in seed file
                try
                {
                    // Clearing every row before flagging the chosen ProjID leaves a single
                    // LastUsed row, which Window_Loaded reads to preselect the project next time.
                    // Errors here are swallowed, so a seed that cannot be written does not stop
                    // the project from loading.
                    GlobalFunctions.ExecuteCommand("UPDATE [Project] SET [LastUsed] = 0",
Settings.Default.SeedConnectionString);

                    // The ProjID goes into the SQL as a bare number; for ProjID 7 the statement
                    // ends with WHERE [ProjID] = 7.
                    string cmd = $"UPDATE [Project] SET [LastUsed] = 1 WHERE [ProjID] = {cboItem.ProjID}";
                    GlobalFunctions.ExecuteCommand(cmd, Settings.Default.SeedConnectionString);
                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error updating the seed file:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Get Data
            project = new LightningProject(true);
            try
            {
                System.Data.DataTable rs = null;
                // In SQL mode the row is read by ProjID; in file mode it comes from the project's
                // own database, matched by Path and MDBFile.
                if (Settings.Default.DBTypeSQL == true)
                {
                    try
                    {
                        rs = GlobalFunctions.QueryDataTable($"Select * FROM [Project] WHERE [ProjID] = {cboItem.ProjID}", "");
                    }
                    catch (Exception ex)
                    {
                    }
                }
                else
                {
                    try
                    {
                        // The project connection string is the seed string with the seed file path
                        // swapped for the project file path: with LastSeedFileLocation
                        // C:\Seed\seed.mdb and a project at D:\Jobs\ plus Job1.mdb, Data
                        // Source=C:\Seed\seed.mdb becomes Data Source=D:\Jobs\Job1.mdb. If the
                        // seed string does not contain LastSeedFileLocation exactly, Replace
                        // changes nothing and the seed string is reused.
                        var NewCon = cboItem.ProjectPath + cboItem.MDBFile; 
                        Settings.Default.ProjectConnectionString = Settings.Default.SeedConnectionString.Replace(Settings.Default.LastSeedFileLocation, NewCon);
                        // Saving persists the derived string, so later reads of
                        // Settings.Default.ProjectConnectionString point at this project's
                        // database.
                        Settings.Default.Save();

                        // Single quotes in the path and file name are doubled so the values stay
                        // inside the SQL string literals; a file named North's.mdb is written as
                        // 'North''s.mdb'.
                        string selectStatement = $"SELECT TOP 1 * FROM [Project] WHERE [Path] = '{cboItem.ProjectPath?.Replace("'", "''")}' AND [MDBFile] = '{cboItem.MDBFile?.Replace("'", "''")}'";
                        var dtSeed = GlobalFunctions.QueryDataTable(selectStatement, Settings.Default.SeedConnectionString);

                        // Get the project information from the project database
                        rs = GlobalFunctions.QueryDataTable(selectStatement, Settings.Default.ProjectConnectionString);
                    }
                    catch (Exception ex)
                    {
                    }
                }
                // A failed query leaves rs null and the method returns silently, with this window
                // still open.
                if (rs == null) return;
                if (rs.Rows.Count == 0)
                {
                    // The message names the file and ProjID that were searched; the window stays
                    // open so another project can be chosen.
                    MessageBox.Show($"There are no projects in the database \"{cboItem.ProjectPath}{cboItem.MDBFile}\" with ProjID {cboItem.ProjID}.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else if (rs.Rows.Count >= 1)
                {
                    // Only the first row is used when several match.
                    DataRow rw = rs.Rows[0];

                    // These defaults stay in place for any column that is DBNull; for example a
                    // null StationFormat keeps ###0+00 and a null Units keeps 0, which maps to
                    // Feet.
                    int iProjID = -1;
                    string sName = "";
                    string sDescription = "";
                    bool bActive = true;
                    bool bLastUsed = false;
                    string sPath = "";
                    string sMDBFile = "";
                    string sFileNameFormat = "";
                    int iProjectionNo = 0;
                    string sProjection = "";
                    string sProjDesc = "";
                    string sProjDatum = "";
                    string sProjXML = "";
                    string sMXD = "";
                    string sSDEPath = "";
                    string sGDBPath = "";
                    string sTemplatePath = "";
                    string sStyleFile = "";
                    int iUnits = 0;
                    string sUnits = "Feet";
                    string sMapFrame = "";
                    string sStationFormat = "###0+00";

                    // The (int) and (bool) casts unbox, so ProjID, Projection_No and Units must
                    // come back as Int32 and Active and LastUsed as Boolean; any other stored type
                    // throws InvalidCastException, which the outer catch turns into the generic
                    // warning. A missing column makes the indexer throw into the same catch.
                    if (!(rw["ProjID"] is System.DBNull)) iProjID = (int)rw["ProjID"];
                    if (!(rw["Name"] is System.DBNull)) sName = Convert.ToString(rw["Name"]);
                    if (!(rw["Description"] is System.DBNull)) sDescription = Convert.ToString(rw["Description"]);
                    if (!(rw["Active"] is System.DBNull)) bActive = (bool)rw["Active"];
                    if (!(rw["LastUsed"] is System.DBNull)) bLastUsed = (bool)rw["LastUsed"];
                    if (!(rw["Path"] is System.DBNull)) sPath = Convert.ToString(rw["Path"]);
                    if (!(rw["MDBFile"] is System.DBNull)) sMDBFile = Convert.ToString(rw["MDBFile"]);
                    if (!(rw["FileNameFormat"] is System.DBNull)) sFileNameFormat = Convert.ToString(rw["FileNameFormat"]);
                    if (!(rw["Projection_No"] is System.DBNull)) iProjectionNo = (int)rw["Projection_No"];
                    if (!(rw["Projection_FileName"] is System.DBNull)) sProjection = Convert.ToString(rw["Projection_FileName"]);
                    if (!(rw["Projection_Desc"] is System.DBNull)) sProjDesc = Convert.ToString(rw["Projection_Desc"]);
                    if (!(rw["Projection_Datum"] is System.DBNull)) sProjDatum = Convert.ToString(rw["Projection_Datum"]);
                    if (!(rw["Projection_Param"] is System.DBNull)) sProjXML = Convert.ToString(rw["Projection_Param"]);
                    if (!(rw["MXD"] is System.DBNull)) sMXD = Convert.ToString(rw["MXD"]);
                    if (!(rw["GDBPath"] is System.DBNull)) sGDBPath = Convert.ToString(rw["GDBPath"]);
                    if (!(rw["SDEPath"] is System.DBNull)) sSDEPath = Convert.ToString(rw["SDEPath"]);
                    if (!(rw["TemplatePath"] is System.DBNull)) sTemplatePath = Convert.ToString(rw["TemplatePath"]);
                    if (!(rw["StyleFile"] is System.DBNull)) sStyleFile = Convert.ToString(rw["StyleFile"]);
                    if (!(rw["Units"] is System.DBNull)) iUnits = (int)rw["Units"];
                    if (!(rw["MapFrame"] is System.DBNull)) sMapFrame = Convert.ToString(rw["MapFrame"]);

                    // Units 0 gives Feet and 1 gives Meters; any other number keeps the Feet
                    // default while iUnits keeps the stored number.
                    if (iUnits == 0) { sUnits = "Feet"; }
                    else if (iUnits == 1) { sUnits = "Meters"; }

                    if (!(rw["StationFormat"] is System.DBNull)) sStationFormat = Convert.ToString(rw["StationFormat"]);

                    // Every value is copied onto the new object rather than onto the combo box
                    // item, so the item in lstProjects keeps its own values.
                    project.ProjID = iProjID;
                    project.ProjectName = sName;
                    project.ProjectDescription = sDescription;
                    project.Active = bActive;
                    project.LastUsed = bLastUsed;
                    project.ProjectPath = sPath;
                    project.MDBFile = sMDBFile;
                    project.FileNameFormat = sFileNameFormat;
                    project.ProjectionNo = iProjectionNo;
                    project.Projection = sProjection;
                    project.ProjectionDesc = sProjDesc;
                    project.ProjectionDatum = sProjDatum;
                    project.StyleName = sStyleFile;
                    project.MapFrame = sMapFrame;
                    project.TemplatePath = sTemplatePath;
                    project.ProjectionXML = sProjXML;
                    project.MXD = sMXD;
                    project.SDEPath = sSDEPath;
                    project.GDBPath = sGDBPath;
                    project.iUnits = iUnits;
                    project.Units = sUnits;
                    project.StationFormat = sStationFormat;
                    // IsLoading is cleared only after every property has been assigned.
                    project.IsLoading = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or mapping the row ends here and leaves this window
                // open.
                MessageBox.Show("There was an error getting project information", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // This window closes before the next one opens; the next window is owned by the
            // application's main window, so it outlives this one.
            Close();
            try
            {
                // Each branch passes the loaded project to the follow-on window and shows it
                // modelessly, so this method returns as soon as it appears. Six tools go to
                // wndSelectAlignmentNew with SentFromTool passed through, while NewAlignmentTool
                // and ImportCodesTool open their own windows.
                if(SentFromTool == SelectAlignmentSenderType.CreateTilesTool)
                {
                    var wndSetAlignment = new wndSelectAlignmentNew
                    {
                        project = project,
                        SentFromTool = SentFromTool,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    wndSetAlignment.Show();
                }

                else if (SentFromTool == SelectAlignmentSenderType.NewAlignmentTool)
                {
                    // The new alignment window gets the map feature from pFeature and is not told
                    // which tool sent it.
                    var wndNewAlign = new wndNewAlignment
                    {
                        project = project,
                        pFeature = pFeature,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    wndNewAlign.Show();
                }
                else if (SentFromTool == SelectAlignmentSenderType.EditTilesTool)
                {
                    var wndSetAlignment = new wndSelectAlignmentNew
                    {
                        SentFromTool = SentFromTool,
                        project = project,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    wndSetAlignment.Show();
                }
                else if (SentFromTool == SelectAlignmentSenderType.ImportMaterialsTool)
                {
                    var window = new wndSelectAlignmentNew
                    {
                        SentFromTool = SentFromTool,
                        project = project,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    window.Show();
                }
                else if (SentFromTool == SelectAlignmentSenderType.CalculateStationTool)
                {
                    // Select Alignment New Window
                    var wndCalculateStations = new wndSelectAlignmentNew
                    {
                        SentFromTool = SentFromTool,
                        project = project,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    wndCalculateStations.Show();
                }
                else if (SentFromTool == SelectAlignmentSenderType.ImportCodesTool)
                {
                    // wndFTSubcodes receives only the project, and no alignment window is shown
                    // for this tool.
                    var wndLib = new wndFTSubcodes
                    {
                        project = project,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    wndLib.Show();
                }
                else if (SentFromTool == SelectAlignmentSenderType.FTTablesTool)
                {
                    var window = new wndSelectAlignmentNew
                    {
                        SentFromTool = SentFromTool,
                        project = project,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    window.Show();
                }
                else if (SentFromTool == SelectAlignmentSenderType.LabelStationTool)
                {
                    // wndSetAlignment will need labelpoint
                    var wndSetAlignment = new wndSelectAlignmentNew
                    {
                        SentFromTool = SentFromTool,
                        project = project,
                        labelPt = labelPt,
                        Owner = Application.Current.MainWindow,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    };
                    this.Close();
                    wndSetAlignment.Show();

                }
            }
            catch (Exception ex)
            {
                // Errors while creating or showing the next window show up here, after this window
                // has already closed.
                MessageBox.Show("There may have been an error.  Please check your settings and try again:  " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a new selection: in file mode it runs the version checks on the seed and project
        /// databases and saves the project connection string, then sets the Open and Continue
        /// buttons from the selection.
        /// </summary>
        private void cboProject_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                LightningProject project = null;

                try
                {
                    // A cleared selection or an item of another type returns at once, leaving the
                    // buttons as they were.
                    if (   cboProject.SelectedItem != null
                        && cboProject.SelectedItem is LightningProject)
                    {
                        project = (LightningProject)cboProject.SelectedItem;
                        if (project == null)
                        {
                            MessageBox.Show("Could not obtain project information!", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        if (Settings.Default.DBTypeSQL == false)
                        {
                            //Check version of seed db
                            ProgressBox.WriteLine("Checking database version...");

                            // The seed is checked first, and its result does not gate the rest; a
                            // failed check shows its own warning and the project check still runs.
                            UpdateDB(Settings.Default.SeedConnectionString);
                            cmdOpenProject.IsEnabled = true;
                            cmdContinue.IsEnabled = true;

                            // Same substitution as in cmdContinue_Click: LastSeedFileLocation
                            // inside the seed string is replaced by ProjectPath plus MDBFile.
                            string NewCon = project.ProjectPath + project.MDBFile;
                            Settings.Default.ProjectConnectionString = Settings.Default.SeedConnectionString.Replace(Settings.Default.LastSeedFileLocation, NewCon) ??"";
                            Settings.Default.Save();
                            // The project database is checked with the derived string; that saved
                            // string is replaced again further down by one built directly for the
                            // ACE provider.
                            UpdateDB(Settings.Default.ProjectConnectionString);
                        }
                        else
                        {
                            // SQL mode has no project file, so Open is disabled, while Continue
                            // needs only a selection.
                            cmdOpenProject.IsEnabled = false;
                            cmdContinue.IsEnabled = true;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    ProgressBox.WriteLine(ex.Message);
                }

                // File mode enables Open and SQL mode disables it, whatever happened in the block
                // above.
                cmdOpenProject.IsEnabled = !Settings.Default.DBTypeSQL;

                try
                {
                    string strSQL = "";
                    if (Settings.Default.DBTypeSQL == true)
                    {
                        // project is non-null here because every null or non-project selection
                        // returned above.
                        strSQL = $"SELECT * FROM [Project] WHERE [ProjID] = {project.ProjID}";
                    }
                    else
                    {
                        strSQL = $"SELECT * FROM [Project] WHERE [Path] = '{project.ProjectPath}' AND [MDBFile] = '{project.MDBFile}'";
                        // The saved project connection string ends up in this fixed form built
                        // straight from ProjectPath and MDBFile, replacing the value derived from
                        // the seed string; D:\Jobs\ and Job1.mdb give
                        // Provider=Microsoft.ACE.OLEDB.12.0;Data Source=D:\Jobs\Job1.mdb;.
                        Settings.Default.ProjectConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + project.ProjectPath + project.MDBFile + ";";
                        Settings.Default.Save();
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    //if project id > -1 then it's found else it's not a project
                    //so in that case we should disable clicking "Continue"
                    if (cboProject.SelectedIndex > -1)
                    {
                        if (Settings.Default.DBTypeSQL == false)
                            cmdOpenProject.IsEnabled = true;
                        
                        cmdContinue.IsEnabled = true;
                    }
                    else
                    {
                        if (Settings.Default.DBTypeSQL == false)
                            cmdOpenProject.IsEnabled = false;
                        
                        cmdContinue.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                }
                // Restores the arrow cursor after the checks, whichever branch ran.
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closing here leaves Tag as cancel.
        /// </summary>
        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Setting Handled stops the editor from acting on the spin, so the selected project does
        /// not change.
        /// </summary>
        private void cboProject_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                ////most of the time when user hits spin arrow it's a mistake
                ////also if spin is used, usually the box opens up and stuff gets messed up
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the activate/deactivate dialog modally with the full project list, then reloads
        /// the list from the seed so changes made there appear, and reselects the LastUsed project.
        /// </summary>
        private void cmdActivateDeactivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // the call resumes only after the modal window is closed
                var wndRD = new wndRestoreDeleteProject
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    lstProjects = lstProjects
                };
                wndRD.ShowDialog();
            }
            catch (Exception ex)
            {
            }
            try
            {
                // Clearing the editor first drops the old selection before a new ItemsSource is
                // bound.
                cboProject.Clear();

                lstProjects = new ObservableCollection<LightningProject>();
                // The list is read again from the seed rather than reusing the collection the
                // dialog was given.
                lstProjects = LoadProjects(Settings.Default.SeedConnectionString);

                if (lstProjects != null)
                {
                    cboProject.ItemsSource = lstProjects;
                    cboProject.FilterCriteria = CriteriaOperator.Parse("Active=True");
                    cboProject.DisplayMember = "ProjectName";
                    cboProject.ValueMember = "ProjID";
                    cboProject.AutoComplete = true;
                }
            }
            catch (Exception ex)
            {
            }
            try
            {
                // If the reload returned null, this lookup throws into the empty catch below and
                // the buttons keep their previous state.
                LightningProject lastUsedProj = lstProjects.Where(x => x.LastUsed == true).FirstOrDefault();
                if (lastUsedProj != null)
                {
                    // As in Window_Loaded, setting SelectedItem raises SelectedIndexChanged, which
                    // reruns the file-mode version checks.
                    cboProject.SelectedItem = lastUsedProj;
                } 
                if (cboProject.SelectedIndex == -1)
                {
                    cmdOpenProject.IsEnabled = false;
                }
                else
                {
                    cmdOpenProject.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Maps a column type name to a SQL type name for the target of the given connection. A
        /// connection string that contains a colon or a double backslash counts as file based, and
        /// there only memo is changed.
        /// </summary>
        public string TranDataType_SQL(string typename, ADODB.Connection conn)
        {
            // Check if file-based database
            if (conn.ConnectionString.Contains(":") | conn.ConnectionString.Contains(@"\\"))
            {
                // For a connection string with Data Source=C:\db.mdb, memo becomes LONGTEXT and
                // text(50) comes back unchanged.
                switch (typename)
                {
                    case "memo":
                        return "LONGTEXT";

                    default:
                        return typename;
                }
            }

            // Text types keep their size: text(50) becomes nvarchar(50). This check runs before
            // the list below, so any name starting with text, in any case, is handled here.
            if (typename.ToLower().StartsWith("text") == true)
            {
                return typename.ToLower().Replace("text", "nvarchar");
            }
            // Comparisons use the lowercased name, so Double and DOUBLE both give Float; a name
            // not in the list falls through to int.
            string result = typename.ToLower();
            if (result == "double") { return "Float"; }
            else if (result == "single") { return "Real"; }
            else if (result == "integer") { return "Int"; }
            else if (result == "long") { return "BigInt"; }
            else if (result == "byte") { return "TinyInt"; }
            else if (result == "date") { return "datetime2"; }
            else if (result == "datetime") { return "datetime"; }
            else if (result == "yesno") { return "Bit"; }
            else if (result == "memo") { return "nvarchar(max)"; }
            else { return "int"; }
        }

        /// <summary>
        /// Reports whether the project named in wndNewProject already exists: true if the seed has
        /// a Project row for that folder and name, or if the .mdb file is on disk without a seed
        /// row and the user chooses Yes to restore it; false otherwise, including on errors.
        /// </summary>
        private bool ProjectExists(wndNewProject wnd)
        {
            string sProjName = wnd.txtProjectName.Text;
            System.Data.DataTable rs = null;
            try
            {
                // MDBFile is the typed project name plus .mdb, so name Job1 in folder D:\Jobs
                // searches for Path 'D:\Jobs' and MDBFile 'Job1.mdb', with single quotes doubled.
                string strExist = $"SELECT * FROM [Project] WHERE [Path] = '{wnd.txtProjectFolder.Text?.Replace("'", "''")}' AND [MDBFile] = '{sProjName?.Replace("'", "''")}.mdb'";
                // Only file mode queries the seed; in SQL mode rs stays null, so the disk check
                // below cannot pass and the result is false.
                if (Settings.Default.DBTypeSQL == false)
                {
                    ADODB.Connection conn = new ADODB.ConnectionClass();
                    ADODB.Recordset rsAccess = new ADODB.RecordsetClass();
                    try
                    {
                        rs = GlobalFunctions.QueryDataTable(strExist, Settings.Default.SeedConnectionString);
                    }
                    catch (Exception ex)
                    {
                    }
                    // A failed query returns false here, before the disk check is reached.
                    if (rs == null)
                        return false;
                    if (rs.Rows.Count > 0)
                    {
                        return true; 
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error connecting to the seed file, or " + ex.Message);
                ProgressBox.WriteLine("There was an error connecting to the seed file:  " + ex.Message);
                return false;
            }

            // If file exists but missing records
            try
            {
                // The disk path puts a backslash between folder and name, so D:\Jobs and Job1 give
                // D:\Jobs\Job1.mdb. The rs checks limit this case to a seed query that ran and
                // found no row.
                if (System.IO.File.Exists(wnd.txtProjectFolder.Text + "\\" + wnd.txtProjectName.Text + ".mdb")
                    && rs != null && rs.Rows.Count == 0)
                {
                    // Yes counts as an existing project to restore; No and Cancel both fall
                    // through to false.
                    if (MessageBox.Show("This project already exists in this location, but not in your seed file.\n\nWould you like to restore this project to your seed file?", "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        try
                        {
                            return true;
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Error Connection to Seed File", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Checking on existence of current project:  " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Runs the schema version check outside the selection handler. In SQL mode it checks only
        /// ProjectConnectionString and returns; in file mode it checks the seed and then the
        /// project database, each on its own connection, and reports each outcome in a message box
        /// and the progress log.
        /// </summary>
        public void UpdateProjectAndSeedDB()
        {
            try
            {
                if (Settings.Default.DBTypeSQL)
                {
                    Cursor = System.Windows.Input.Cursors.Wait;
                    Connection conn = new ConnectionClass();
                    try
                    {
                        try
                        {
                            DbUpdates dbu = new DbUpdates
                            {
                                Platform = DbUpdates.BSD_Platform.bsdplatform_SQLServer
                            };
                            // The code treats PorFstatus false after CheckVersion as a failed
                            // update and true as success.
                            dbu.CheckVersion(conn, Settings.Default.ProjectConnectionString, "", "dbo");
                            string sError = "";
                            string errCon = "";
                            if (dbu.PorFstatus == false)
                            {
                                MessageBox.Show("There was an error while updating the database.  See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                ProgressBox.WriteLine($"There was an error while updating the database:  The error occurred when {errCon}: {sError}\n Connection String:  {MaskPassword(Settings.Default.ProjectConnectionString)}");
                            }
                            else
                            {
                                MessageBox.Show("Completed Updating the Database Successfully.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                ProgressBox.WriteLine("Completed Updating Database Successfully.");
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("There was an error (103) updating the database.  See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                            ProgressBox.WriteLine("There was an error (103) updating the database:  " + ex.Message);
                        }
                    }
                    finally { if (conn.State == (int)ObjectStateEnum.adStateOpen) { conn.Close(); } }
                    // The SQL branch returns here, so the file-based seed and project checks below
                    // never run for a SQL source.
                    Cursor = System.Windows.Input.Cursors.Arrow;
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("There may have been an error updating the database.  " + ex.Message);
                Cursor = System.Windows.Input.Cursors.Arrow;
                return;
            }

            // Seed
            try
            {
                // Each database is checked only if its connection string is non-empty, so a file
                // setup with no project chosen yet checks the seed alone.
                if (Settings.Default.SeedConnectionString.Length > 0)
                {
                    Cursor = System.Windows.Input.Cursors.Wait;
                    Connection conn = new ConnectionClass();
                    try
                    {
                        try
                        {
                            // The connection is opened before CheckVersion and closed in the
                            // finally block, even when the check throws.
                            conn.Open(Settings.Default.SeedConnectionString);
                            DbUpdates dbu = new DbUpdates
                            {
                                Platform = DbUpdates.BSD_Platform.bsdplatform_SQLServer
                            };
                            dbu.CheckVersion(conn, Settings.Default.SeedConnectionString, "", "dbo");
                            if (dbu.PorFstatus == false)
                            {
                                MessageBox.Show("There was an error while updating the database.  See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                ProgressBox.WriteLine("There was an error while updating the database: \n Connection String:  " + MaskPassword(Settings.Default.ProjectConnectionString));
                            }
                            else
                            {
                                MessageBox.Show("Completed Updating the Database Successfully.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                ProgressBox.WriteLine("Completed Updating Database Successfully.");
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("An error occurred (202) while updating the database.  See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                            ProgressBox.WriteLine("There was an error (202) updating database:  " + ex.Message + " \nConnection String:  " + MaskPassword(Settings.Default.ProjectConnectionString));
                        }
                    }
                    finally { if (conn.State == (int)ObjectStateEnum.adStateOpen) { conn.Close(); } }
                }

                // The project check runs after the seed check whatever the seed result was.
                if (Settings.Default.ProjectConnectionString.Length > 0)
                {
                    Cursor = System.Windows.Input.Cursors.Wait;
                    Connection conn = new ConnectionClass();
                    try
                    {
                        try
                        {
                            conn.Open(Settings.Default.ProjectConnectionString);
                            DbUpdates dbu = new DbUpdates
                            {
                                Platform = DbUpdates.BSD_Platform.bsdplatform_SQLServer
                            };
                            dbu.CheckVersion(conn, Settings.Default.ProjectConnectionString, "", "dbo");
                            string sError = "";
                            string errCon = "";
                            if (dbu.PorFstatus == false)
                            {
                                MessageBox.Show("There was an error while updating the database.  See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                ProgressBox.WriteLine($"There was an error while updating the database:  The error occurred when {errCon}: {sError}\n Connection String:  {MaskPassword(Settings.Default.ProjectConnectionString)}");
                            }
                            else
                            {
                                MessageBox.Show("Completed Updating the Database Successfully.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                                ProgressBox.WriteLine("Completed Updating Database Successfully.");
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("There was an error updating the database.  See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                            ProgressBox.WriteLine("An error occurred updating the database:  " + ex.Message);
                        }
                    }
                    finally { if (conn.State == (int)ObjectStateEnum.adStateOpen) { conn.Close(); } }
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show("Error updating databases (505): " + ex.Message);
            }
            // The cursor is reset once at the end, since each branch only sets Wait.
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

		/// <summary>
		/// Reruns the version checks on the seed and then the project database using the strings
		/// saved in settings; a failure in the first does not stop the second, because UpdateDB
		/// catches its own errors.
		/// </summary>
		private void UpdateButton_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                Cursor = System.Windows.Input.Cursors.Wait;
                UpdateDB(Settings.Default.SeedConnectionString);
                UpdateDB(Settings.Default.ProjectConnectionString);
            }
			catch (Exception ex)
			{
                MessageBox.Show("Error: " + ex.Message);
            }
            finally
			{
                // The finally block restores the cursor even if something outside UpdateDB throws.
                Cursor = System.Windows.Input.Cursors.Arrow;
            }
		}

        /// <summary>
        /// Opens an ADODB connection with the given string, runs the version check and returns true
        /// only when CheckVersion finishes with PorFstatus true. An empty or unreachable connection
        /// string makes Open throw, which is caught, logged with the password masked, and gives
        /// false.
        /// </summary>
        private bool UpdateDB(string connectionString)
        {
            Connection conn = new ConnectionClass();
            bool bReturn = false;
            try
            {
                // User and password are passed empty, so any credentials must be in the connection
                // string itself.
                conn.Open(connectionString, "", "", 0);
                DbUpdates dbu = new DbUpdates
                {
                    Platform = DbUpdates.BSD_Platform.bsdplatform_SQLServer
                };
                dbu.CheckVersion(conn, connectionString, "", "dbo");
                // A failure here goes only to a message box, and a success is written only to the
                // progress log.
                if (dbu.PorFstatus == false)
                {
                    MessageBox.Show("Failed to update the database due to an unspecified error (101). See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                else
                {
                    ProgressBox.WriteLine("Updated the Database Successfully.");
                    bReturn = true;
                } 
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error updating the database. See the progress log for details.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                ProgressBox.WriteLine("There was an error (301) updating the database: " + ex.Message + ".\nConnection string for update: " + MaskPassword(connectionString));
            }
            finally
            {
                // Closing only when the state is open avoids the error ADO raises when closing a
                // connection that never opened.
                if (conn.State == (int)ObjectStateEnum.adStateOpen) { conn.Close(); }
            }
            return bReturn;
        }

        /// <summary>
        /// Returns the connection string with the values of Password, Pwd and Jet OLEDB:Database
        /// Password replaced by *****, as used in the log messages above. DbConnectionStringBuilder
        /// matches keys without regard to case, so pwd is masked too, and a string the builder
        /// cannot parse gives an empty string rather than the original.
        /// </summary>
        private static string MaskPassword(string connectionString)
        {
            try
            {
                // For Server=db1;Password=abc the password value becomes ***** and the Server
                // value is kept.
                var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (string key in new[] { "Password", "Pwd", "Jet OLEDB:Database Password" })
                {
                    if (builder.ContainsKey(key)) { builder[key] = "*****"; }
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "";
            }
        }
	}
}
