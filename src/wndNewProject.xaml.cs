/*
 * Collects the settings for a new project in a dialog. As the name is typed it is rewritten into a
 * form usable as a file or database name, and the description and alias copy it. The dialog also
 * takes a folder (only when the database setting is not SQL), a layout with one of its map frames,
 * a map, a style, and a units choice that sets the station format. On load it reads the active
 * map's projected unit to preselect metric or US units, and fills the layout, map and style combo
 * boxes from the current project. Choosing a layout loads it on ArcGIS Pro's queued task and lists
 * its map frames, and OK returns DialogResult true only when the name, description, layout and map
 * frame are all set.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace LightningNexGen
{
    public partial class wndNewProject : Window
    {
        public bool bUseOriginalStyleFile { get; set; }

        /// <summary>
        /// Parent folder that textchanged uses to build txtProjectFolder; while it is empty, the
        /// folder box keeps whatever the folder browser put there.
        /// </summary>
        private string SelectedPath = "";
        public wndNewProject()
        {
            InitializeComponent();
            Icon = GlobalFunctions.ToImageSource((Properties.Resources.Lightning_Icon));
            Loaded += wndNewProject_Loaded;

            cmdOK.Click += cmdOK_Click;
            cmdCancel.Click += cmdCancel_Click;
            cmdChangeLocation.Click += cmdChangeLocation_Click;

            txtProjectName.EditValueChanged += txtProjectName_EditValueChanged;
            cboLayout.SelectedIndexChanged += cboLayout_SelectedIndexChanged;
            // Both radio buttons share one handler, which also fires when the Loaded handler
            // checks a button in code.
            radMetricUnits.Checked += UnitsChanged;
            radUSUnits.Checked += UnitsChanged;
        }

        private void wndNewProject_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtProjectName.Focus(); txtProjectName.SelectAll();

                // The folder button is usable only when the database setting is not SQL, which
                // matches textchanged, where only the non-SQL branch works with a folder path.
                cmdChangeLocation.IsEnabled = !Properties.Settings.Default.DBTypeSQL;
                cmdOK.IsEnabled = true;
                // Units are preselected only when an active view shows a map with a projected
                // coordinate system; otherwise the radio buttons keep their current state.
                if (ArcGIS.Desktop.Mapping.MapView.Active != null && ArcGIS.Desktop.Mapping.MapView.Active.ViewingMode == MapViewingMode.Map)
                {
                    var OriginalMapSR = ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference;
                    if (OriginalMapSR.IsProjected)
                    {
                        ArcGIS.Core.Geometry.LinearUnit MapProjUnit = (ArcGIS.Core.Geometry.LinearUnit)OriginalMapSR.Unit;
                        //Linear map units i.e. 'Feet', 'Meters', 'Miles'...
                        var LinearMapUnitType = MapProjUnit.UnitType;
                        // Matches on the upper-cased unit name: METERS picks metric, and FOOT or
                        // FOOT_US picks US units. Any other name leaves the choice alone. Checking
                        // a button raises UnitsChanged, so the station format follows.
                        if (MapProjUnit.Name.ToString().ToUpper() == "METERS")
                        {
                            radMetricUnits.IsChecked = true;
                            radUSUnits.IsChecked = false;
                        }
                        else if (MapProjUnit.Name.ToString().ToUpper() == "FOOT")
                        {
                            radMetricUnits.IsChecked = false;
                            radUSUnits.IsChecked = true;
                        }
                        else if (MapProjUnit.Name.ToString().ToUpper() == "FOOT_US")
                        {
                            radMetricUnits.IsChecked = false;
                            radUSUnits.IsChecked = true;
                        }
                    }
                }
                // Each loader catches its own exceptions, so a failure leaves only its own combo
                // box empty and the next loader still runs.
                try
                {
                    LoadCollectionOfLayoutItems();
                    LoadCollectionOfMapItems();
                    LoadCollectionOfStyles();
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }
        private void cmdOK_Click(object sender, RoutedEventArgs e)
        {
            // When the name is empty or holds a space, or the description is empty, the click does
            // nothing and the dialog stays open.
            if (txtProjectName.Text != "" && !txtProjectName.Text.Contains(" ") && txtProjectDescription.Text != "")
            {
                try
                {
                    // The alias is cleaned like the name: every invalid file-name character and
                    // every space becomes an underscore, so an alias of 'Main St:2' becomes
                    // 'Main_St_2'.
                    string sPrjName = txtProjectAlias.Text;
                    //Lets remove any invalid characters that geodatabases cannot use.
                    foreach (char C in System.IO.Path.GetInvalidFileNameChars()) { sPrjName = sPrjName.Replace(C, '_'); }
                    sPrjName = sPrjName.Replace(" ", "_"); //SQL Server cannot have spaces either
                    txtProjectAlias.Text = sPrjName;

                    // Both a layout and one of its map frames must be chosen; the map frame list
                    // is filled only after a layout is picked.
                    if (cboLayout.SelectedIndex > -1 && cboMapFrame.SelectedIndex > -1)
                    {
                        // The true DialogResult is what ShowDialog returns to the code that opened
                        // this window.
                        DialogResult = true; this.Close();
                    }
                    else
                    {
                        MessageBox.Show("You must select a layout and a map frame before proceeding to create a new project.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex) { MessageBox.Show("There was an error gathering new project information to create a new project.\n\n " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information); DialogResult = false; }
            }
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e) { DialogResult = false; this.Close(); }
        private void cmdChangeLocation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A chosen folder replaces txtProjectFolder. If the browser is cancelled, the
                // folder stays unchanged, but textchanged still runs and re-cleans the name.
                DXFolderBrowserDialog browser = new DXFolderBrowserDialog();
                if (browser.ShowDialog() == true) { txtProjectFolder.Text = (browser.SelectedPath); }

                textchanged();
            }
            catch (Exception) { }
        }
        private void txtProjectName_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // Description and alias copy the raw name before textchanged rewrites the name itself,
            // so they can still hold spaces or invalid characters until OK cleans the alias.
            txtProjectDescription.Text = txtProjectName.Text;
            txtProjectAlias.Text = txtProjectName.Text;
            textchanged();
        }
        /// <summary>
        /// Rebuilds the map frame list for the chosen layout while a wait cursor shows. On any
        /// failure the previous list stays in place, and the cursor is still reset afterwards.
        /// </summary>
        private async void cboLayout_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            this.Cursor = System.Windows.Input.Cursors.Wait;
            try
            {
                if (cboLayout.SelectedIndex > -1)
                {
                    MyLayoutPrjItem lytItm = (MyLayoutPrjItem)cboLayout.SelectedItem;

                    ObservableCollection<MyMapFrame> lstMapFrames = new ObservableCollection<MyMapFrame>();

                    Layout lyt = null;
                    // GetLayout has to run on ArcGIS Pro's queued task; the layout it returns is
                    // assigned to lyt, and its elements are read after the await.
                    await QueuedTask.Run(() => lyt = lytItm.LayoutProjectItem.GetLayout());
                    // Only elements that are map frames are kept, each wrapped with its name for
                    // display.
                    foreach (Element oElement in lyt.Elements)
                    {
                        if (oElement is MapFrame)
                        {
                            MyMapFrame mf = new MyMapFrame {
                                Name = ((MapFrame)oElement).Name,
                                MapFrame = (MapFrame)oElement                                
                            };
                            lstMapFrames.Add(mf);
                        }
                    }
                    // Replacing ItemsSource drops the old frames, so a map frame from a previously
                    // chosen layout is no longer offered.
                    cboMapFrame.ItemsSource = lstMapFrames;
                }
            }
            catch (Exception) { }
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        /// <summary>
        /// After each name or folder change, rewrites the project name into a usable form and,
        /// outside SQL mode, rebuilds the project folder path from it.
        /// </summary>
        private void textchanged()
        {
            if (Properties.Settings.Default.DBTypeSQL)
            {
                if (txtProjectName.Text != "" && !txtProjectName.Text.Contains(" ") && txtProjectDescription.Text.Length > 0)
                    cmdOK.IsEnabled = true;
                else
                    cmdOK.IsEnabled = true;
                try
                {
                    // For example, 'Main St' becomes 'Main_St'. Moving the caret to the end lets
                    // typing continue after the rewritten text.
                    string sPrjName = txtProjectName.Text;
                    //Lets remove any invalid characters that geodatabases cannot use.
                    foreach (char C in System.IO.Path.GetInvalidFileNameChars()) { sPrjName = sPrjName.Replace(C, '_'); }
                    sPrjName = sPrjName.Replace(" ", "_"); //SQL Server cannot have spaces either
                    txtProjectName.Text = sPrjName;
                    txtProjectName.CaretIndex = sPrjName.Length;
                }
                catch (Exception) { }
            }
            else
            {
                if (txtProjectName.Text != "" && !txtProjectName.Text.Contains(" ") && txtProjectDescription.Text != "" && txtProjectFolder.Text.Length > 0)
                    cmdOK.IsEnabled = true;
                else
                    cmdOK.IsEnabled = true;
                try
                {
                    string sPrjName = txtProjectName.Text;
                    //Lets remove any invalid characters that geodatabases cannot use.
                    foreach (char C in System.IO.Path.GetInvalidFileNameChars()) { sPrjName = sPrjName.Replace(C.ToString(), "_"); }
                    sPrjName = sPrjName.Replace(" ", "_"); //SQL Server cannot have spaces either
                    txtProjectName.Text = sPrjName;
                    txtProjectName.CaretIndex = sPrjName.Length;
                }
                catch (Exception) { }

                // The folder is rebuilt only when both a parent folder and a name exist; for
                // example, parent 'C:\Projects' with name 'Main_St' gives 'C:\Projects\Main_St'.
                if (SelectedPath.Length > 0 && txtProjectName.Text.Length > 0)
                {
                    txtProjectFolder.Text = SelectedPath + "\\" + txtProjectName.Text;
                }
            }
        }

        /// <summary>
        /// Wraps every non-null layout item of the current project with its name, path, ID and the
        /// item itself, and binds the list to the layout combo box. Selecting an entry triggers
        /// cboLayout_SelectedIndexChanged.
        /// </summary>
        public void LoadCollectionOfLayoutItems()
        {
            try
            {
                ObservableCollection<MyLayoutPrjItem> myLPI = new ObservableCollection<MyLayoutPrjItem>();

                //Filling the combo box with layout items
                var itemsLayouts = Project.Current.GetItems<LayoutProjectItem>();
                foreach (var ltPrj in itemsLayouts)
                {
                    if (ltPrj != null)
                    {
                        MyLayoutPrjItem myLayout = new MyLayoutPrjItem
                        {
                            Name = ltPrj.Name,
                            Url = ltPrj.Path,
                            ID = ltPrj.ID,
                            LayoutProjectItem = ltPrj
                        };
                        myLPI.Add(myLayout);
                    }
                }
                cboLayout.ItemsSource = myLPI;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Lists every map item of the current project for the map combo box; unlike the layout and
        /// style loaders, it has no null check.
        /// </summary>
        public void LoadCollectionOfMapItems()
        {
            try
            {
                ObservableCollection<MyMapPrjItem> myLPI = new ObservableCollection<MyMapPrjItem>();

                //Filling the combo box with map items
                var itemsMaps = Project.Current.GetItems<ArcGIS.Desktop.Mapping.MapProjectItem>();

                foreach (var mpPrj in itemsMaps)
                {
                    MyMapPrjItem myMap = new MyMapPrjItem
                    {
                        Name = mpPrj.Name,
                        ID = mpPrj.ID,
                        MapProjectItem = mpPrj
                    };
                    myLPI.Add(myMap);
                }
                cboMapItem.ItemsSource = myLPI;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Lists every non-null style item of the current project for the style combo box.
        /// </summary>
        public void LoadCollectionOfStyles()
        {
            try
            {
                ObservableCollection<MyStylePrjItem> myLPI = new ObservableCollection<MyStylePrjItem>();

                //Filling the combo box with style items
                var itemsStyles = Project.Current.GetItems<ArcGIS.Desktop.Mapping.StyleProjectItem>();

                foreach (var StylPrj in itemsStyles)
                {
                    if (StylPrj != null)
                    {
                        MyStylePrjItem myStyle = new MyStylePrjItem
                        {
                            Name = StylPrj.Name,
                            ID = StylPrj.ID,
                            StyleProjectItem = StylPrj
                        };
                        myLPI.Add(myStyle);
                    }
                }
                cboStyleItem.ItemsSource = myLPI;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Metric units get a three-digit station format ('0+000') and US units a two-digit one
        /// ('0+00'); if neither button is checked, the text is left unchanged.
        /// </summary>
        private void UnitsChanged(object sender, RoutedEventArgs e)
        {
            if (radMetricUnits.IsChecked == true) { txtStationFormat.Text = "0+000"; }
            else if (radUSUnits.IsChecked == true) { txtStationFormat.Text = "0+00"; }
        }
    }

}
