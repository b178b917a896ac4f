/*
 * Creates a new project. A modal dialog collects the name, description, alias, folder, units and
 * the map, layout, frame and style choices. A project row is then appended to the seed database,
 * and the seed file is copied into the project folder as the project's own Access file.
 * CreateProject drives the flow and calls ProjectExists before InsertProjectRecord, so in Access
 * mode a project already in the seed or already on disk gets no new row. iUOM, set from the
 * dialog, is read by InsertProjectRecord, while ProjectPath and MDBFile feed the copy step. In SQL
 * mode the folder box is disabled and the existence check is skipped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Windows;
using ADODB;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
    internal class CreateNewProject : ArcGIS.Desktop.Framework.Contracts.Button
    {
        private bool bError;

        public Polyline pPolyline { get; set; }

        public int iUOM { get; set; }

        public Globals.SelectAlignmentSenderType SentFromTool { get; set; }

        public List<string> flds { get; set; }

        /// <summary>
        /// Puts the id, path and file properties back to empty before starting, because they live
        /// on the button and would otherwise keep the values of the last run.
        /// </summary>
        protected override void OnClick()
        {
            try
            {
                bError = false;
                ProjID = -1;
                ProjectPath = "";
                ProjectName = "";
                GDBPath = "";
                SDEPath = "";
                MDBFile = "";
                TemplatePath = "";
                CreateProject();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Shows the new-project dialog and acts only on a true result: it checks for an existing
        /// project, inserts the seed row, copies the seed file and trims the copy. A cancelled
        /// dialog only forces a garbage collection.
        /// </summary>
        public void CreateProject()
        {
            try
            {
                wndNewProject wnd = new wndNewProject();
                wnd.Owner = Application.Current.MainWindow;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // In SQL mode there is no project folder, so the folder box is disabled and shows
                // <N/A> as its placeholder.
                if (LightningNexGen.Properties.Settings.Default.DBTypeSQL)
                {
                    wnd.txtProjectFolder.IsEnabled = false;
                    wnd.txtProjectFolder.NullText = "<N/A>";
                }

                wnd.ShowDialog();

                if (wnd.DialogResult.Value)
                {
                    try
                    {
                        // Units are stored as a code: 1 when the metric option is checked and 0
                        // otherwise. InsertProjectRecord writes this code to the Units field.
                        if (wnd.radMetricUnits.IsChecked.Value)
                            iUOM = 1;
                        else
                            iUOM = 0;

                        ProjectName = wnd.txtProjectName.Text;
                        ProjectDescription = wnd.txtProjectDescription.Text;
                        ProjectAlias = wnd.txtProjectAlias.Text;
                        ProjectPath = wnd.txtProjectFolder.Text;
                        // The database file takes the project name plus .mdb, so a project named
                        // Route12 becomes Route12.mdb in the chosen folder.
                        MDBFile = ProjectName + ".mdb";

                        if (!ProjectExists(wnd))
                        {
                            // The row is added to the seed before the copy below. If the seed
                            // connection string points at the seed file location, the copied file
                            // therefore already contains the new row.
                            if (InsertProjectRecord(wnd, LightningNexGen.Properties.Settings.Default.SeedConnectionString))
                            {
                                Thread.Sleep(2000);
                                if (File.Exists(LightningNexGen.Properties.Settings.Default.LastSeedFileLocation))
                                {
                                    // File.Copy without overwrite throws when the target exists,
                                    // and the inner catch reports that error. In Access mode
                                    // ProjectExists has already turned back a name whose file is
                                    // present.
                                    File.Copy(LightningNexGen.Properties.Settings.Default.LastSeedFileLocation, ProjectPath + "\\" + MDBFile);
                                    Thread.Sleep(2000);
                                    if (File.Exists(ProjectPath + "\\" + MDBFile))
                                    {
                                        // The copy's connection string is made by swapping the
                                        // seed file path inside the seed connection string for the
                                        // new file's path. If the seed path does not appear there,
                                        // the string is unchanged.
                                        string connString = LightningNexGen.Properties.Settings.Default.SeedConnectionString.Replace(LightningNexGen.Properties.Settings.Default.LastSeedFileLocation, ProjectPath + "\\" + MDBFile);
                                        // Deletes from the copy every project row whose Path and
                                        // MDBFile both differ from the new project's, doubling
                                        // single quotes for the SQL literals. A row that matches
                                        // either value stays.
                                        GlobalFunctions.ExecuteCommand($"Delete * FROM [Project] WHERE [Path] <> '{ProjectPath?.Replace("'", "''")}' AND [MDBFile] <> '{MDBFile.Replace("'", "''")}'", connString);
                                    }
                                    // The success message follows the copy call and is shown
                                    // whether or not the cleanup above ran.
                                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Project Created Successfully.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                        else
                        {
                            ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("This project already exists in this location.  You will need to create a project with a different name or delete the existing one.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        GC.Collect();
                    }
                }
                else
                {
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when the new project is already known. In Access mode that means exactly
        /// one seed row has the same folder and file name, or the target .mdb file already exists.
        /// SQL mode always returns false.
        /// </summary>
        private bool ProjectExists(wndNewProject wnd)
        {
            if (!LightningNexGen.Properties.Settings.Default.DBTypeSQL)
            {
                string mdbFile = "";
                DataTable dt = null;
                string query = "";
                string fullPath = "";
                string folder = "";

                try
                {
                    mdbFile = wnd.txtProjectName.Text + ".mdb";
                    folder = wnd.txtProjectFolder.Text + "\\";
                    // Path is compared with a trailing backslash, the same form
                    // InsertProjectRecord stores. For example, folder C:\Proj and name Line1 look
                    // for Path 'C:\Proj\' and MDBFile 'Line1.mdb'.
                    query = $"Select * FROM [Project] WHERE [Path] = '{folder.Replace("'", "''")}' AND [MDBFile] = '{mdbFile.Replace("'", "''")}'";
                    fullPath = folder + mdbFile;
                }
                catch (Exception)
                {
                }

                try
                {
                    try
                    {
                        // A failed query is swallowed here and leaves dt null. Reading its rows
                        // then throws, and the outer handler reports a seed-file error and returns
                        // false.
                        dt = GlobalFunctions.QueryDataTable(query, LightningNexGen.Properties.Settings.Default.SeedConnectionString);
                    }
                    catch (Exception)
                    {
                    }

                    // Only a count of exactly one is treated as a match; zero or several rows fall
                    // through to the file check.
                    if (dt.Rows.Count == 1)
                    {
                        MessageBox.Show("This project already exist in your seed file.\n\nPlease use the \"Update Project Information\" tool to restore your project path information in your seed file.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was an error connecting to the seed file: " + ex.Message);
                    Globals.ProgressBox.WriteLine("There was an error connecting to the seed file:  " + ex.Message, false);
                    return false;
                }

                try
                {
                    // The file check catches a database left in the folder even when no seed row
                    // names it.
                    if (File.Exists(fullPath))
                    {
                        MessageBox.Show("This project already exists in the seed file and the database exists this location (" + fullPath + ").\n\nPlease use the \"Update Project Information\" tool to restore your project information in the seed file.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return true;
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error Checking on existence of current project:  " + ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Appends one Project row to the seed database through ADO, filling it from the dialog,
        /// the active map's spatial reference and the project's default geodatabase. Returns true
        /// only when the update succeeds; any error is shown and gives false.
        /// </summary>
        public bool InsertProjectRecord(wndNewProject wnd, string connstring)
        {
            try
            {
                string layoutName = "";
                string mapName = "";
                string mapFrameName = "";
                string styleName = "";
                string mdbFile = "";
                string folder = "";
                SpatialReference sr;
                Connection conn;
                Recordset rs;

                try
                {
                    mdbFile = wnd.txtProjectName.Text + ".mdb";
                    folder = wnd.txtProjectFolder.Text + "\\";
                }
                catch (Exception)
                {
                }

                try
                {
                    // Each combo box is read only when something is selected, and a failed cast
                    // leaves that name empty instead of stopping the insert.
                    if (wnd.cboLayout.SelectedIndex > -1)
                        layoutName = ((MyLayoutPrjItem)wnd.cboLayout.SelectedItem).Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    if (wnd.cboMapItem.SelectedIndex > -1)
                        mapName = ((MyMapPrjItem)wnd.cboMapItem.SelectedItem).Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    if (wnd.cboMapFrame.SelectedIndex > -1)
                        mapFrameName = ((MyMapFrame)wnd.cboMapFrame.SelectedItem).Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    if (wnd.cboStyleItem.SelectedIndex > -1)
                        styleName = ((MyStylePrjItem)wnd.cboStyleItem.SelectedItem).Name;
                }
                catch (Exception)
                {
                }

                if (string.IsNullOrEmpty(styleName))
                    styleName = "ArcGIS 2D";

                // Needs an active map view. Without one this throws, and the outer handler returns
                // false before any connection is opened.
                sr = MapView.Active.Map.SpatialReference;

                conn = new Connection();
                rs = new Recordset();

                try
                {
                    conn.Open(LightningNexGen.Properties.Settings.Default.SeedConnectionString, "", "", -1);
                    // Opening just the top row gives a keyset recordset with optimistic locking
                    // that can take AddNew without loading the whole table.
                    rs.Open("Select top 1 * from [Project]", conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                    rs.AddNew(Type.Missing, Type.Missing);
                    rs.Fields["Name"].Value = wnd.txtProjectName.Text;
                    rs.Fields["Description"].Value = wnd.txtProjectDescription.Text;
                    rs.Fields["Alias"].Value = wnd.txtProjectAlias.Text;
                    rs.Fields["CreatedBy"].Value = Environment.UserName;
                    rs.Fields["Date_Created"].Value = DateTime.Now.ToShortDateString();
                    rs.Fields["Path"].Value = folder;
                    rs.Fields["MDBFile"].Value = mdbFile;
                    rs.Fields["Active"].Value = true;
                    rs.Fields["Projection_Desc"].Value = sr.Name;
                    rs.Fields["Projection_No"].Value = sr.Wkid;
                    rs.Fields["Projection_Param"].Value = sr.ToXml();
                    rs.Fields["Projection_Datum"].Value = sr.Datum.Name;
                    rs.Fields["Projection_FileName"].Value = sr.Gcs.Name;
                    rs.Fields["Units"].Value = iUOM;
                    rs.Fields["ProjType"].Value = 0;
                    rs.Fields["GDBPath"].Value = Project.Current.DefaultGeodatabasePath;
                    rs.Fields["MXD"].Value = mapName;
                    rs.Fields["TemplatePath"].Value = layoutName;
                    rs.Fields["MapFrame"].Value = mapFrameName;
                    rs.Fields["StyleFile"].Value = styleName;
                    rs.Fields["StationFormat"].Value = wnd.txtStationFormat.Text;
                    // Update writes the new row; only after it succeeds are the recordset and
                    // connection closed and true returned.
                    rs.Update(Type.Missing, Type.Missing);

                    if (rs.State == (int)ObjectStateEnum.adStateOpen)
                        rs.Close();
                    if (conn.State == (int)ObjectStateEnum.adStateOpen)
                        conn.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }

                // On failure the same cleanup runs, closing whichever of the two objects is still
                // open, before returning false.
                if (rs.State == (int)ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                    conn.Close();

                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// In Access mode, warns when the seed file named in the settings is missing. It changes
        /// nothing in either mode.
        /// </summary>
        public void UpdateProjects()
        {
            try
            {
                if (!LightningNexGen.Properties.Settings.Default.DBTypeSQL && !File.Exists(LightningNexGen.Properties.Settings.Default.LastSeedFileLocation))
                    MessageBox.Show("Could not find seed file " + LightningNexGen.Properties.Settings.Default.LastSeedFileLocation);
            }
            catch (Exception ex)
            {
                MessageBox.Show("There may have been an issue updating the project database.  " + ex.Message);
            }
        }

        /// <summary>
        /// A default of -1 for ids and empty text for paths marks a value that is not yet set.
        /// OnClick puts several of them back to these defaults.
        /// </summary>
        public int ProjID { get; set; } = -1;

        public int SeedProjID { get; set; } = -1;

        public string EventID { get; set; } = "";

        public string Units { get; set; } = "Feet";

        public string GDBPath { get; set; } = "";

        public string SDEPath { get; set; } = "";

        public string TemplatePath { get; set; } = "";

        public string MXDPath { get; set; } = "";

        public string MDBFile { get; set; } = "";

        public string ProjectName { get; set; } = "";

        public string ProjectAlias { get; set; } = "";

        public string ProjectDescription { get; set; } = "";

        public string ProjectPath { get; set; } = "";

        public long oid { get; set; } = -1L;

        private int newindex = -1;
    }
}
