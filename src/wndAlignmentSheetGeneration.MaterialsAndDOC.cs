/*
 * Event handlers for one part of the alignment sheet window: the DOC surface pickers, sheet
 * export, graph band combo boxes, material descriptions and station-based material records, and
 * the export readiness panel. Material categories are split by MatEVENT: 0 drives the linear
 * description list and begin/end stations, and 1 drives the point description list and a single
 * station. Most handlers change shared lists in MaterialFunctions or Globals, then reload those
 * lists and point the window's controls back at them. That keeps every control showing the same
 * collections. Many handlers swallow exceptions, so a failed step often leaves the UI unchanged
 * without any message.
 */
using ADODB;

using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;

using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;


using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Exception = System.Exception;


namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// Puts the DOC tab back to its empty state: an index of -1 leaves each combo box with no
        /// selection, and the polygon symbol option is unchecked.
        /// </summary>
        private void cmdClearTheDOCStuff_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.cboTopSurface.SelectedIndex = -1;
                this.cboBottomSurface.SelectedIndex = -1;
                this.cboNaturalGroundSurface.SelectedIndex = -1;
                this.cboTopOfPipeSurface.SelectedIndex = -1;
                this.cboDOCBand.SelectedIndex = -1;
                this.chkDOCPolygonSymbol.IsChecked = false;
                this.cboTextStyleDOC.SelectedIndex = -1;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Runs the DOC calculation only when both a top and a bottom surface are chosen. If either
        /// combo box is empty, the click does nothing and shows no message.
        /// </summary>
        private void cmdCalculateDOC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.cboTopSurface.SelectedIndex > -1 & this.cboBottomSurface.SelectedIndex > -1)
                {
                    var tSurface = (Surface)this.cboTopSurface.SelectedItem;
                    var bSurface = (Surface)this.cboBottomSurface.SelectedItem;
                    // SelectedIndex can be above -1 while the cast item is still null, so both
                    // surfaces are checked again before the calculation.
                    if (tSurface != null & bSurface != null)
                    {
                        // The bottom surface is passed first and the top surface second, which is
                        // the reverse of the order the combo boxes are read.
                        GlobalFunctions.calcDOC(bSurface, tSurface);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting information to calculate DOC: \n\n" + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Starts sheet export unless a generation is already running; in that case the click is
        /// ignored without any message. A sheet group (ShtGen) must exist before anything is
        /// exported.
        /// </summary>
        private void cmdCutSheets_Click(object sender, RoutedEventArgs e)
        {
            if (!Globals.isGenerating)
            {
                if (ShtGen != null)
                {
                    // Disables both buttons so the window cannot be closed and a second export
                    // cannot start while this one runs. They are enabled again after the try/catch
                    // whether the export succeeds or throws.
                    this.cmdCutSheets.IsEnabled = false;
                    this.cmdClose.IsEnabled = false;
                    var progDlg = new ProgressDialog("Preparing to Generate Sheets...", "Cancelling...", 15, false);

                    try
                    {
                        var generate = new SheetGeneration();
                        var progSrc = new CancelableProgressorSource(progDlg);
                        progSrc.Progressor.Value = 0;
                        // The progressor runs from 0 to 20. SheetGeneration.Export receives this
                        // source and moves the bar forward.
                        progSrc.Progressor.Max = 20;

                        generate.Export(this, Globals.AllTextStyles, progSrc);
                        // After the export returns, the window is brought back into view and given
                        // focus, since export work may have moved focus to other views.
                        this.BringIntoView();
                        this.Focus();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("There was an error beginning to export sheets...  " + ex.Message);
                    }
                    this.cmdCutSheets.IsEnabled = true;
                    this.cmdClose.IsEnabled = true;
                    // Hides the progress dialog in every path that reached this point, including
                    // the one where the exception was caught and reported.
                    progDlg.Hide();
                }
                else
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You must import Or generate a sheet group.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            return;
        }

        private void tiMaterialBillTable_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shared handler for the graph band combo boxes. It finds the surface list next to the
        /// combo box that raised the event by walking the visual tree, so it depends on the exact
        /// nesting of StackPanels in the XAML.
        /// </summary>
        private void cboThisGraphBandChanged(object sender, RoutedEventArgs e)
        {
            ComboBoxEdit c = (ComboBoxEdit)e.Source;
            ArcGIS.Desktop.Layouts.Element element = null;
            try
            {
                if (c.SelectedIndex > -1)
                {
                    try
                    {
                        Band ThisBand = (Band)c.SelectedItem;
                        if (ThisBand != null)
                        {
                            // The band's layout element is only used to check that the band really
                            // exists in the template; the handler stops here if it cannot be read.
                            element = ThisBand.BandElement;
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error Obtaining Graph Element: " + ex.Message, false);
                        return;
                    }

                    if (element == null)
                    {
                        Globals.ProgressBox.WriteLine("Could not Obtain Graph Element from LNX Template: ", false);
                        return;
                    }
                    try
                    {
                        var box = (ComboBoxEdit)e.OriginalSource;
                        try
                        {
                            // From the combo box, climbs three StackPanel parents, then takes
                            // child 3 (a StackPanel) and its child 1, the surface ListBoxEdit. If
                            // a panel is added or reordered in the XAML, a cast or index fails
                            // here and an error box is shown.
                            var lstbx = (ListBoxEdit)((StackPanel)((StackPanel)((StackPanel)((StackPanel)box.Parent).Parent).Parent).Children[3]).Children[1];
                            ReloadSurfaceSettings(lstbx);
                            var optimizeButton = GetOptimizeButton_From_lstbxSurfaces(lstbx);
                            // Surface settings are reloaded before the optimize step, so the
                            // optimization works from the list's current contents. The optimize
                            // button is found from the same list box and its click handler is
                            // called directly, with no event args.
                            OptimizeGraphProperties(optimizeButton, null);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("An Error Occured Getting the Control for the ListBox of Surface Data:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("An Error Occured Loading the FT Surface Data", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Runs when the band selection is cleared. It reaches the same panel three
                    // levels up, then goes one more level up to find the settings panel and its
                    // graph property GroupBox. Any layout mismatch is ignored.
                    try
                    {
                        var sp = (StackPanel)((StackPanel)((StackPanel)((ComboBoxEdit)e.OriginalSource).Parent).Parent).Parent;
                        var settingsPanel = (StackPanel)((StackPanel)((StackPanel)sp.Parent).Children[3]).Children[1];
                        var lstbx = (ListBoxEdit)((StackPanel)sp.Children[3]).Children[1];
                        var graph_propsettings = (GroupBox)settingsPanel.Children[1];
                        // Only enables the graph property group when surfaces are selected.
                        // Nothing here disables it when the list is empty.
                        if (lstbx.SelectedItems.Count > 0)
                        {
                            graph_propsettings.IsEnabled = true;
                        }
                    }
                    catch { }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Could not Obtain Graph Element from LNX Template:  " + ex.Message, false);
                return;
            }
        }

        /// <summary>
        /// Adds a linear description using the first category with MatEVENT 0. FirstOrDefault gives
        /// null if no such category exists, and that null is passed on as is. The unit is LF, or LM
        /// for metric projects. The symbol comes from a lookup with an empty name.
        /// </summary>
        private void cmdAddLinearMatDesc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MaterialCategory firstMatCat = MaterialFunctions.MaterialCategoryList.Where(x => x.MatEVENT == 0).FirstOrDefault();
                string unit = "LF";
                if (bMetricProjectUnits)
                {
                    unit = "LM";
                }
                var sym = GlobalFunctions.GetMyLinearSymbolFromLSYMS("");
                var newMat = new MaterialDescription(false, "LD", "(NEW LINEAR DESCRIPTION)", unit, firstMatCat, 50, 0, sym.Name, sym.Key, sym.PreviewImage, false, -16777216, AID);
                // After the description is constructed, all material data is reloaded and the
                // material controls are rebuilt, so the lists show current data.
                MaterialFunctions.LoadAllMaterialData();
                LoadMaterialControls();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Reloads all descriptions and binds the shared list. The DevExpress filter then shows
        /// only descriptions whose category has MatEVENT 0. The list stays shared with the point
        /// list and is filtered, not copied.
        /// </summary>
        private void cmdRefreshLinearMaterialDescriptions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MaterialFunctions.LoadAllMaterialData();
                var criteria = CriteriaOperator.Parse("MaterialCategory.MatEVENT = 0");
                this.lstbxLinearMatDesc.ItemsSource = MaterialFunctions.MaterialDescriptionList;
                this.lstbxLinearMatDesc.FilterCriteria = criteria;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Same as the linear refresh, but filtered to MatEVENT 1 for the point description list
        /// box.
        /// </summary>
        public void cmdRefreshPointMaterialDescriptions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MaterialFunctions.LoadAllMaterialData();
                var criteria = CriteriaOperator.Parse("MaterialCategory.MatEVENT = 1");
                this.lstbxPointMatDesc.ItemsSource = MaterialFunctions.MaterialDescriptionList;
                this.lstbxPointMatDesc.FilterCriteria = criteria;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Gives each linear description (MatEVENT 0) a two-character label drawn from letters and
        /// digits; the loop runs for i = 0 and 1. Labels are picked independently, so nothing stops
        /// two items from getting the same label.
        /// </summary>
        private void cmdAssignLabelLines_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string randomLabel = "";
                // The cast needs ItemsSource to be an ObservableCollection<MaterialDescription>,
                // which the refresh handlers assign. If it is still null, the foreach throws and
                // the error is reported.
                foreach (var item in (ObservableCollection<MaterialDescription>)this.lstbxLinearMatDesc.ItemsSource)
                {
                    if (item.MaterialCategory.MatEVENT == 0)
                    {
                        var builder = new StringBuilder();
                        // A new Random is created for every item, and the 20 ms pause runs on the
                        // UI thread for each matching item. For example, 50 linear items block the
                        // window for about one second.
                        var random = new Random();

                        for (int i = 0; i <= 1; i++)
                        {
                            int num = random.Next(0, "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890".Length - 1);
                            builder.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890"[num]);
                        }

                        randomLabel = builder.ToString();

                        item.Label = randomLabel;
                        Thread.Sleep(20);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting random labels: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error setting random labels:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Point version of the random label handler. It walks the point list box and labels only
        /// MatEVENT 1 items, with the same two-character scheme and the same 20 ms pause per item.
        /// </summary>
        private void cmdAssignLabelsPoints_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string randomLabel = "";
                foreach (var item in (ObservableCollection<MaterialDescription>)this.lstbxPointMatDesc.ItemsSource)
                {
                    if (item.MaterialCategory.MatEVENT == 1)
                    {
                        var builder = new StringBuilder();
                        var random = new Random();

                        for (int i = 0; i <= 1; i++)
                        {
                            int num = random.Next(0, "ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890".Length - 1);
                            builder.Append("ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890"[num]);
                        }

                        randomLabel = builder.ToString();

                        item.Label = randomLabel;
                        Thread.Sleep(20);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting random labels: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error setting random labels:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Adds a point description only when at least one MatEVENT 1 category exists; otherwise it
        /// just reloads the controls. The unit is EA in both branches of the metric check.
        /// </summary>
        private void cmdAddPointMatDesc_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string unit = "EA";
                if (this.bMetricProjectUnits)
                {
                    unit = "EA";
                }
                var sym = GlobalFunctions.GetMyPointSymbolFromPSYMS("");
                if (MaterialFunctions.MaterialCategoryList.Where(x => x.MatEVENT == 1).ToList().Count > 0)
                {
                    MaterialCategory firstMatCat = MaterialFunctions.MaterialCategoryList.Where(x => x.MatEVENT == 1).FirstOrDefault();
                    var newMat = new MaterialDescription(false, "PD", "(NEW POINT DESCRIPTION)", unit, firstMatCat, 50, 0, sym.Name, sym.Key, sym.PreviewImage, false, -16777216, AID);
                    MaterialFunctions.LoadAllMaterialData();
                }
                LoadMaterialControls();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Gives each linear description a symbol key picked at random from Globals.LinearSyms.
        /// Next(0, Count) returns 0 to Count-1, so any symbol can be picked: with 5 symbols, pos is
        /// 0 to 4. Nothing runs if the symbol list is null or empty.
        /// </summary>
        private void cmdAssignSymbolsLine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Globals.LinearSyms != null && Globals.LinearSyms.Count > 0)
                {
                    var random = new Random();
                    var pos = 0;
                    foreach (var item in (ObservableCollection<MaterialDescription>)this.lstbxLinearMatDesc.ItemsSource)
                    {
                        if (item.MaterialCategory.MatEVENT == 0)
                        {
                            pos = random.Next(0, Globals.LinearSyms.Count);
                            item.SymbolKey = Globals.LinearSyms[pos].Key;
                            Thread.Sleep(20);
                        }
                    }
                    // Reloads the material data and binds the refreshed list again, so the list
                    // box shows the new symbol keys. The filter criteria already set on the list
                    // box are not reassigned here.
                    MaterialFunctions.LoadAllMaterialData();
                    this.lstbxLinearMatDesc.ItemsSource = MaterialFunctions.MaterialDescriptionList;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error setting random symbols: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error setting random symbols:  " + ex.Message, false);
            }
        }

        private void cmdAssignSymbolsPoint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Point version of random symbol assignment, drawing from Globals.PointSyms for
                // MatEVENT 1 items. Any exception is swallowed without a message.
                if (Globals.PointSyms != null && Globals.PointSyms.Count > 0)
                {
                    var random = new Random();
                    var pos = random.Next(0, Globals.PointSyms.Count - 1);
                    foreach (var item in (ObservableCollection<MaterialDescription>)this.lstbxPointMatDesc.ItemsSource)
                    {
                        if (item.MaterialCategory.MatEVENT == 1)
                        {
                            // The value set for pos before the loop is always replaced here, and
                            // this call can return any index from 0 to Count-1.
                            pos = random.Next(0, Globals.PointSyms.Count);
                            item.SymbolKey = Globals.PointSyms[pos].Key;
                            Thread.Sleep(20);
                        }
                    }
                    MaterialFunctions.LoadAllMaterialData();
                    this.lstbxPointMatDesc.ItemsSource = MaterialFunctions.MaterialDescriptionList;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Applies one dimension placement value to every description, linear and point, with no
        /// category filter. The int cast drops any fraction, so 2.7 becomes 2. This handler has no
        /// try/catch.
        /// </summary>
        private void cmdSetDimensionValues_Click(object sender, RoutedEventArgs e)
        {
            foreach (MaterialDescription md in MaterialFunctions.MaterialDescriptionList)
            {
                md.DimPlacement = (int)this.numDimValues.Value;
            }
        }

        /// <summary>
        /// Opens the import window without blocking (Show, not ShowDialog) and passes it the
        /// alignment id, route geometries and pipeline. Because it does not block, this window's
        /// material controls are not reloaded when the import finishes. If no map view is active,
        /// reading MapView.Active.Map throws, the exception is swallowed and no window opens.
        /// </summary>
        private void cmdImportMaterials(object sender, RoutedEventArgs e)
        {
            wndImportMaterials materialForm;
            try
            {
                materialForm = new wndImportMaterials
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    AID = this.AID,
                    pRouteHorizontal = this.pRouteHorizontal,
                    pRouteSlope = this.pRouteSlope,
                    pRouteEquation = this.pRouteEquation,
                    map = MapView.Active.Map,
                    iDefaultMaterial = this.iDefaultMaterial,
                    PIPELINEID = this.PIPELINEID
                };
                materialForm.Show();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the advanced import window without blocking. It gets more context than the basic
        /// import: alignment type, project id, begin station and the metric unit flag.
        /// </summary>
        private void cmdImportMaterialsAdvanced(object sender, RoutedEventArgs e)
        {
            wndImportMaterialsAdvanced materialForm;
            try
            {

                materialForm = new wndImportMaterialsAdvanced
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    AID = this.AID,
                    ATYPE = this.ATYPE,
                    iDefaultMaterial = this.iDefaultMaterial,
                    map = ArcGIS.Desktop.Mapping.MapView.Active.Map,
                    ProjID = this.ProjID,
                    pRouteHorizontal = this.pRouteHorizontal,
                    pRouteSlope = this.pRouteSlope,
                    pRouteEquation = this.pRouteEquation,
                    dBeginStation = this.dBeginStation,
                    bMetricProjectUnits = this.bMetricProjectUnits,
                    PIPELINEID = this.PIPELINEID
                };
                materialForm.Show();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens the category editor as a modal dialog, so LoadMaterialControls runs only after it
        /// closes and picks up any categories added or changed there.
        /// </summary>
        private void cmdAddCategories(object sender, RoutedEventArgs e)
        {
            try
            {
                wndAddNewMaterialCategory fm3 = new wndAddNewMaterialCategory
                {
                    Owner = this,
                    Title = "Material Categories",
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    ProjID = ProjID,
                    AID = this.AID
                };
                fm3.ShowDialog();
                LoadMaterialControls();
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Inserts one material record for the chosen category and description at the begin and end
        /// stations. Each station is also converted to slope and equation measures through the
        /// matching routes. Point categories (MatEVENT 1) store the begin station as both ends.
        /// </summary>
        private void cmdAddMaterial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.cboMaterialCategory.SelectedIndex == -1)
                {
                    MessageBox.Show("Select a Material Category first.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // For point categories the end station box is made equal to the begin station
                // before any value is read, so the end value read below already matches.
                if (((MaterialCategory)this.cboMaterialCategory.SelectedItem).MatEVENT == 1)
                {
                    this.numEndStation.Value = this.numBeginStation.Value;
                }
                double dBeginStation = -1d;
                double dEndStation = -1d;
                double dBeginStationSlope = -1d;
                double dEndStationSlope = -1d;
                double dBeginStationEquation = -1d;
                double dEndStationEquation = -1d;
                dBeginStation = (double)this.numBeginStation.Value;
                dEndStation = (double)this.numEndStation.Value;
                // Each converted measure is rounded to two decimals, so 1234.5678 is stored as
                // 1234.57. The raw begin and end stations are stored without rounding.
                dBeginStationSlope = Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure((double)this.numBeginStation.Value, this.pRouteHorizontal, this.pRouteSlope), 2);
                dEndStationSlope = Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure((double)this.numEndStation.Value, this.pRouteHorizontal, this.pRouteSlope), 2);
                dBeginStationEquation = Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure((double)this.numBeginStation.Value, this.pRouteHorizontal, pRouteEquation), 2);
                dEndStationEquation = Math.Round(GlobalFunctions.ConvertBeforeToAfterMeasure((double)this.numEndStation.Value, this.pRouteHorizontal, this.pRouteEquation), 2);

                // The description check comes after the conversions, so clicking without a
                // description does that work and then returns without inserting anything or
                // showing a message.
                if (this.cboMaterialDescription.SelectedIndex == -1)
                {
                    return;
                }
                MaterialDescription mDescription = (MaterialDescription)this.cboMaterialDescription.SelectedItem;

                if (((MaterialCategory)this.cboMaterialCategory.SelectedItem).MatEVENT == 1)
                {
                    dEndStation = dBeginStation;
                    dEndStationSlope = dBeginStationSlope;
                    dEndStationEquation = dBeginStationEquation;
                }
                try
                {
                    ADODB.Connection cnn = new ADODB.Connection();
                    ADODB.Recordset rst = new ADODB.Recordset();
                    try
                    {
                        cnn.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString);
                        // Opening a keyset cursor with optimistic locking on the Material table
                        // gives an updatable recordset. AddNew and Update then write a single new
                        // row, and TOP 1 limits how many existing rows are read.
                        rst.Open("SELECT top 1 * FROM [Material]", cnn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                        rst.AddNew();
                        rst.Fields["AID"].Value = AID;
                        rst.Fields["MatKey"].Value = mDescription.MatKey;
                        rst.Fields["BegSta"].Value = dBeginStation;
                        rst.Fields["EndSta"].Value = dEndStation;
                        rst.Fields["BegSlopeSta"].Value = dBeginStationSlope;
                        rst.Fields["EndSlopeSta"].Value = dEndStationSlope;
                        rst.Fields["BegEquationSta"].Value = dBeginStationEquation;
                        rst.Fields["EndEquationSta"].Value = dEndStationEquation;
                        rst.Fields["PIPELINEID"].Value = PIPELINEID;
                        rst.Update();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error Inserting Material:  " + ex.Message);
                        Globals.ProgressBox.WriteLine("Error adding new record for material: " + ex.Message, false);
                    }
                    // The recordset is closed before the connection, and each only if it is open,
                    // so this cleanup also runs after the insert failed and was reported.
                    if (rst.State == (int)ObjectStateEnum.adStateOpen)
                        rst.Close();
                    if (cnn.State == (int)ObjectStateEnum.adStateOpen)
                        cnn.Close();
                }
                catch (Exception ex) { }
                // The material list is reloaded and the grid is bound and refreshed again, whether
                // or not the insert succeeded.
                MaterialFunctions.LoadMaterials();
                this.gridMaterials.ItemsSource = MaterialFunctions.MaterialList;
                this.gridMaterials.RefreshData();
                // When the chaining option is checked, the next begin station takes the end
                // station just entered. For example, after adding 100 to 250, the next segment
                // starts at 250.
                if (this.chkMaterialMakeStartEnd.IsChecked.Value)
                {
                    this.numBeginStation.Value = this.numEndStation.Value;
                }
                // For points, the end station is kept equal to the begin station again after any
                // chaining, so the two boxes stay in step for the next point.
                if (((MaterialCategory)this.cboMaterialCategory.SelectedItem).MatEVENT == 1)
                {
                    this.numEndStation.Value = this.numBeginStation.Value;
                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Reloads only the descriptions, then calls RefreshMaterials directly with null sender and
        /// args, and binds the grid to the material list again.
        /// </summary>
        private void cmdRefreshMaterialDescriptions_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MaterialFunctions.LoadMaterialDescriptions();
                RefreshMaterials(null, null);
                this.gridMaterials.ItemsSource = MaterialFunctions.MaterialList;
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// When a category is picked, the description choice is cleared, and both station boxes are
        /// limited to the first and last M values of the slope route. For example, a route measured
        /// 0 to 5280 allows stations only in that range. The grid and description combo box are
        /// then filtered to the category's records.
        /// </summary>
        private void cboMaterialCategory_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cboMaterialCategory.SelectedItem != null)
                {
                    this.cboMaterialDescription.SelectedItem = null;
                    double dFirstMeasure;
                    double dLastMeasure;
                    ArcGIS.Core.Geometry.GeometryEngine.Instance.QueryFirstLastM(pRouteSlope, out dFirstMeasure, out dLastMeasure);
                    this.numBeginStation.MinValue = (decimal)dFirstMeasure;
                    this.numBeginStation.MaxValue = (decimal)dLastMeasure;
                    this.numEndStation.MinValue = (decimal)dFirstMeasure;
                    this.numEndStation.MaxValue = (decimal)dLastMeasure;
                    MaterialCategory mCat = (MaterialCategory)cboMaterialCategory.SelectedItem;
                    // The grid filters through each material's description to its category, while
                    // the description combo box filters on its own category. That is why the two
                    // criteria paths differ.
                    var criteria = CriteriaOperator.Parse("MaterialDescription.MaterialCategory.MatCategory = ?", mCat.MatCategory);
                    this.gridMaterials.FilterCriteria = criteria;
                    var critMatDesc = CriteriaOperator.Parse("MaterialCategory.MatCategory = ?", mCat.MatCategory);
                    this.cboMaterialDescription.FilterCriteria = critMatDesc;
                    // Point categories hide the end station column and the chaining checkbox and
                    // rename the first column to Station. Linear categories show them again. Any
                    // other MatEVENT value leaves the layout as it was.
                    if (mCat.MatEVENT == 1)
                    {
                        PointLineCategory.Visibility = Visibility.Collapsed;
                        this.lblPointLine.Content = "Station";
                        this.gridMaterials.Columns[1].Visible = false;
                        this.gridMaterials.Columns[0].Header = "Station";
                        this.chkMaterialMakeStartEnd.Visibility = Visibility.Hidden;
                    }
                    else if (mCat.MatEVENT == 0)
                    {
                        PointLineCategory.Visibility = Visibility.Visible;
                        this.lblPointLine.Content = "Begin Station";
                        this.gridMaterials.Columns[1].Visible = true;
                        this.gridMaterials.Columns[0].Header = "Begin Station";
                        this.chkMaterialMakeStartEnd.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error filtering list for material category.  Error:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Each time the export tab gets focus, the requirements are checked again. Any remaining
        /// requirement hides the ready indicator and disables Cut Sheets; with none left, the
        /// indicator shows and export is allowed.
        /// </summary>
        private void tabExport_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckRequirements();
                if (RequirementEntries.Count > 0)
                {
                    this.vwLightningBolt.Visibility = Visibility.Hidden;
                    this.txbReady.Visibility = Visibility.Hidden;
                    this.tbRequirements.Visibility = Visibility.Visible;
                    this.cmdCutSheets.IsEnabled = false;
                }
                else
                {
                    this.vwLightningBolt.Visibility = Visibility.Visible;
                    this.txbReady.Visibility = Visibility.Visible;
                    this.tbRequirements.Visibility = Visibility.Hidden;
                    this.cmdCutSheets.IsEnabled = true;
                    this.vwLightningBolt.Visibility = Visibility.Visible;
                }
                // Warnings are shown separately and never block export; only RequirementEntries
                // controls the Cut Sheets button.
                if (WarningEntries.Count == 0)
                {
                    this.tbWarnings.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbWarnings.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message, false);
            }
        }

        /// <summary>
        /// Does the same check as focusing the export tab, so the panel can be updated after the
        /// user fixes something without leaving the tab.
        /// </summary>
        private void cmdRefreshRequirements_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckRequirements();
                if (RequirementEntries.Count > 0)
                {
                    this.vwLightningBolt.Visibility = Visibility.Hidden;
                    this.txbReady.Visibility = Visibility.Hidden;
                    this.tbRequirements.Visibility = Visibility.Visible;
                    this.cmdCutSheets.IsEnabled = false;
                }
                else
                {
                    this.vwLightningBolt.Visibility = Visibility.Visible;
                    this.txbReady.Visibility = Visibility.Visible;
                    this.tbRequirements.Visibility = Visibility.Hidden;
                    this.cmdCutSheets.IsEnabled = true;
                    this.vwLightningBolt.Visibility = Visibility.Visible;
                }
                if (WarningEntries.Count == 0)
                {
                    this.tbWarnings.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.tbWarnings.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message, false);
            }
        }
    }
}
