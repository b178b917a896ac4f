using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Xml.Linq;
using ADODB;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.OleDb;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        #region Events Handlers

        private void cmdSetPIAngle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The two updates together show a CLDEF point only when its deflection passes the
                // minimum in either direction. The comparisons are strict, so with a minimum of 5,
                // a DefAngle of -7.2 or 6 is shown and exactly 5 or -5 is not.
                string updateIfCondition1 = $"UPDATE [POINT] SET [StaDisplay] = 1 WHERE [DefAngle] < 0 AND [DefAngle] < -{numMinimumPIAngle.Value} AND [CODE] = 'CLDEF'";
                string updateIfCondition2 = $"UPDATE [POINT] SET [StaDisplay] = 1 WHERE [DefAngle] > 0 AND [DefAngle] > {numMinimumPIAngle.Value} AND [CODE] = 'CLDEF'";

                // The reset has to run before the two conditional updates. Without it, points that
                // fall under a raised minimum would keep StaDisplay = 1 from an earlier run.
                GlobalFunctions.ExecuteCommand($"UPDATE [POINT] SET [StaDisplay] = 0 WHERE [CODE] = 'CLDEF'", bVersioned);
                GlobalFunctions.ExecuteCommand(updateIfCondition1, bVersioned);
                GlobalFunctions.ExecuteCommand(updateIfCondition2, bVersioned);
            }
            catch (System.Exception ex)
            {
            }
        }

        #endregion

        #region Surface Feature Methods
        /// <summary>
        /// Rebinds the grid to the features already cached on the selected surface. It reads the
        /// surface list, not the crossing layer list, and does not reload from the database.
        /// </summary>
        private void lstbxCrossingLayersSurfaceFeatures_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            //find the surface in the list...
            try
            {
                if (lstbxSurfaceFeaturesSurfaces.SelectedItem == null)
                {
                    return;
                }

                GridViewSurfaceFeatures.ItemsSource = ((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem).SurfaceFeatures;
            }
            catch (System.Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error filtering list for material category.  Error:  " + ex.Message, false);
            }
        }

        private void lstbxSurfaceFeaturesSurfaces_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxSurfaceFeaturesSurfaces.SelectedItem == null)
                {
                    return;
                }

                Surface surface = (Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem;

                if (surface != null)
                {
                    // The list is loaded from the database and stored on the surface, so other
                    // handlers can rebind to it without a reload.
                    surface.SurfaceFeatures = LightningNexGen.SurfaceFeature.LoadSurfaceFeatures(surface);
                    GridViewSurfaceFeatures.ItemsSource = surface.SurfaceFeatures;
                    RefreshSurfaceFeatures(surface);
                }
            }
            catch (System.Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error populating the grid view with surface feature data.  Error:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Binds the grid to the surface's list and filters it to rows whose SID matches that
        /// surface.
        /// </summary>
        private void RefreshSurfaceFeatures(Surface surface)
        {            
            try
            {
                if (surface != null)
                {
                    GridViewSurfaceFeatures.ItemsSource = surface.SurfaceFeatures;   
                }

                // Callers must pass a surface. A null one fails here and is only reported in the
                // progress box.
                int surfaceID = surface.SID;
                // For SID 7 the filter text is "SID = 7", so rows of other surfaces stay hidden
                // even if the list holds them.
                CriteriaOperator criteriaOperator = CriteriaOperator.Parse($"SID = {surfaceID}");

                GridViewSurfaceFeatures.FilterCriteria = criteriaOperator;
                tblSurfaceFeatures.BestFitColumns();
                GridViewSurfaceFeatures.RefreshData();

                Globals.ProgressBox.WriteLine("You can filter by layer in the grid view.", false);
            }
            catch (System.Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error filtering list for material category.  Error:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// The Delete key, after confirmation, removes the selected features from the database and
        /// reloads the selected surface's list.
        /// </summary>
        private void tblSurfaceFeatures_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                try
                {
                    if (ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Are you sure you would like to delete the selected item(s)?\n\nThis item cannot be recovered without re-scanning the crossing layer data.", "Lightning NexGen", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                    {
                        // The selected items are copied before any delete so the set of SFIDs
                        // stays fixed while the commands run.
                        System.Collections.Generic.List<SurfaceFeature> lstSFRemove = new();

                        for (int row = 0; row < GridViewSurfaceFeatures.SelectedItems.Count; row++)
                        {
                            SurfaceFeature sf = (SurfaceFeature)GridViewSurfaceFeatures.SelectedItems[row];
                            lstSFRemove.Add(sf);
                        }

                        foreach (SurfaceFeature sf in lstSFRemove)
                        {
                            GlobalFunctions.ExecuteCommand($"DELETE FROM [SurfaceFeature] WHERE [SFID] = {sf.SFID}", bVersioned);
                        }

                        Surface surface = (Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem;

                        // The list is reloaded from the database so the grid shows what remains
                        // after the deletes, not the stale list.
                        surface.SurfaceFeatures = LightningNexGen.SurfaceFeature.LoadSurfaceFeatures(surface);
                        RefreshSurfaceFeatures(surface);
                    }
                }
                catch (System.Exception ex)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Failed to remove surface selected item(s) from the list. " + ex.Message, "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        private void cmdDeleteRow_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Surface surface = (Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem;

                System.Collections.Generic.List<int> rows = new();

                foreach (int rowHandle in GridViewSurfaceFeatures.GetSelectedRowHandles())
                {
                    rows.Add(rowHandle);
                }

                // Sort the rows in descending order.
                rows.Sort();
                rows.Reverse();

                foreach (int rowHandle in rows)
                {
                    SurfaceFeature sf = (SurfaceFeature)GridViewSurfaceFeatures.GetRow(rowHandle);
                }
            }
            catch (System.Exception ex)
            {
            }

            try
            {
                // The selection is copied first because removing items from the bound collection
                // changes SelectedItems while it is being walked.
                System.Collections.Generic.List<SurfaceFeature> lstSFRemove = new();

                for (int x = 0; x < GridViewSurfaceFeatures.SelectedItems.Count; x++)
                {
                    SurfaceFeature sf = (SurfaceFeature)GridViewSurfaceFeatures.SelectedItems[x];
                    lstSFRemove.Add(sf);
                }

                // Only the in-memory list changes here; the [SurfaceFeature] rows stay in the
                // database. ItemsSource must be an ObservableCollection, or the cast throws into
                // the empty catch.
                foreach (SurfaceFeature sf in lstSFRemove)
                {
                    ((ObservableCollection<SurfaceFeature>)GridViewSurfaceFeatures.ItemsSource).Remove(sf);
                }

                GridViewSurfaceFeatures.RefreshData();
            }
            catch (System.Exception ex)
            {
            }
        }

        #endregion

        #region Extra Projec Details Methods

        private void cmdAddScale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string sValue = "";

                wndCustomInputBox uc = new()
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Title = "Add a New Scale"
                };

                uc.lblCommand.FontSize = 12;
                uc.lblCommand.Content = "Enter Scale to Add.  Only enter the digits after the colon.\n(i.e., 2400 is the equivalent of 1\" = 200";

                uc.ShowDialog();

                // Cancelling the input box adds nothing.
                if (uc.DialogResultTrue == true)
                {
                    sValue = uc.txtInput.Text;
                }
                else
                {
                    return;
                }

                // The input must be numeric and above zero, or nothing is added and no message is
                // shown. Val's result is rounded, so 2400.6 becomes 2401.
                if (Microsoft.VisualBasic.Information.IsNumeric(sValue.ToString()))
                {
                    if (Microsoft.VisualBasic.Conversion.Val(sValue) > 0)
                    {
                        int iValue = (int)System.Math.Round(Microsoft.VisualBasic.Conversion.Val(sValue));

                        if (!bMetricProjectUnits)
                        {
                            // Integer division builds the label: 2400 gives "1' = 200\" (1:2400)",
                            // and 1000 gives 83 with the remainder dropped.
                            lstScales.Add(new typeScale { Scale = iValue, sScale = $"1' = {iValue / 12}\" (1:{iValue})" });
                        }
                        else
                        {
                            // Metric labels divide by 100 with truncation, so 2500 gives "1 cm =
                            // 25m (1:2500)".
                            lstScales.Add(new typeScale { Scale = iValue, sScale = $"1 cm = {iValue / 100}m (1:{iValue})" });
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                
            }
        }

        #endregion

        private void dxtabcontrol_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // While the first sheet group is selected, every tab switch re-enables tile
                // generation. Other selections leave the button as it is.
                if (cboSheetGroup.SelectedIndex == 0)
                {
                    cmdGenerateTiles.IsEnabled = true;
                }

                // Nothing is saved until clsDB exists, and only selection changes raised by the
                // control named dxtabcontrol trigger a save.
                if (this.clsDB != null && ((DXTabControl)sender).Name == "dxtabcontrol")
                {
                    // The settings saved are those of the tab being left, read from its Label
                    // header. If that header is not a Label, or there is no previous tab, this
                    // line throws, and the fade-in below is skipped too because it shares the
                    // outer try.
                    string sValue = ((Label)((DXTabItem)e.OldSelectedItem).Header).Content.ToString();

                    // This test is separate from the chain below, so a header containing "Project"
                    // can also trigger one of the later saves.
                    if (sValue.Contains("Project"))
                    {
                        this.clsDB.InsertProject(false);
                    }

                    // These substring tests run in order and the first match wins. "Crossings"
                    // must stay ahead of "Cross", or a crossings tab would save cross sections
                    // instead.
                    if (sValue.Contains("Sheet Group"))
                    {
                        this.clsDB.InsertSheetGroup(false);
                    }
                    else if (sValue.Contains("Text Styles"))
                    {
                        this.clsDB.InsertTextStyles(false);
                    }
                    else if (sValue.Contains("Symbols"))
                    {
                        this.clsDB.InsertSymbols(false);
                    }
                    else if (sValue.Contains("Title Block"))
                    {
                        this.clsDB.InsertTitleBlock(false);
                    }
                    else if (sValue.Contains("North"))
                    {
                        this.clsDB.InsertNorthArrow(false);
                    }
                    else if (sValue.Contains("Station"))
                    {
                        this.clsDB.InsertStationBandOptions(false);
                    }
                    else if (sValue.Contains("PI "))
                    {
                        // The PI tab's settings are stored with the station band options, using
                        // the same call as the Station tab.
                        this.clsDB.InsertStationBandOptions(false);
                    }
                    else if (sValue.Contains("Crossings"))
                    {
                        this.clsDB.InsertCrossingLayers(false);
                    }
                    else if (sValue.Contains("Ownership"))
                    {
                        this.clsDB.InsertOwnership(false);
                    }
                    else if (sValue.Contains("Surfaces"))
                    {
                        this.clsDB.InsertSurfaces(false);
                    }
                    else if (sValue.Contains("Cross"))
                    {
                        this.clsDB.InsertCrossSections(false);
                    }
                    else if (sValue.Contains("Profile"))
                    {
                        this.clsDB.InsertProfile(false);
                    }
                    else if (sValue.Contains("Depth"))
                    {
                        this.clsDB.InsertDepthOfCover(false);
                    }
                    else if (sValue.Contains("Graph Bands"))
                    {
                        this.clsDB.InsertGraphEventBands(false);
                    }
                    else if (sValue.Contains("Event Bands"))
                    {
                        this.clsDB.InsertMaterialEventBand(false);
                    }
                    else if (sValue.Contains("Export Options"))
                    {
                        this.clsDB.InsertExportOptions(false);
                    }
                    else if (sValue.Contains("Tables"))
                    {
                        this.clsDB.InsertSummaryTables(false);
                    }
                    else if (sValue.Contains("Materials Band"))
                    {
                        this.clsDB.InsertMaterial(false);
                    }
                    else if (sValue.Contains("Surface Features"))
                    {
                        this.clsDB.InsertSurfaceFeatures(false);
                    }

                }

                try
                {
                    if (e.NewSelectedItem != null)
                    {
                        // This is a 500 ms opacity fade from 0 to 1 on the new tab's content,
                        // which must be a UIElement.
                        System.TimeSpan duration = new System.TimeSpan(0, 0, 0, 0, 500);

                        System.Windows.Media.Animation.DoubleAnimation animation = new System.Windows.Media.Animation.DoubleAnimation(0, 1, duration);

                        System.Windows.Media.Animation.Storyboard.SetTarget(animation, (UIElement)((DXTabItem)e.NewSelectedItem).Content);
                        System.Windows.Media.Animation.Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
                        System.Windows.Media.Animation.Storyboard storyboard = new();
                        // With 0.4 acceleration and 0.4 deceleration, the 500 ms fade speeds up
                        // for 200 ms, runs at a constant rate for 100 ms and slows for the last
                        // 200 ms. The two ratios must sum to at most 1.
                        storyboard.AccelerationRatio = 0.4;
                        storyboard.DecelerationRatio = 0.4;
                        storyboard.Children.Add(animation);
                        storyboard.Begin();
                    }
                }
                catch (System.Exception ex)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Saving Settings:  " + ex.Message, false);
            }

            // This runs after either catch path, so the cursor is reset to the arrow whenever the
            // handler finishes.
            this.Cursor = Cursors.Arrow;
        }

        private void cmdDeleteSelectedSurfaceFeatures_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Are you sure you would like to delete the selected item(s)?\n\nThis item cannot be recovered without re-scanning the crossing layer data.", "Lightning NexGen", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == System.Windows.MessageBoxResult.Yes)
                {
                    // One connection serves all the deletes rather than one per row.
                    using (OleDbConnection con = new(LightningNexGen.Properties.Settings.Default.ProjectConnectionString))
                    {
                        con.Open();

                        // A failing delete is caught here so the connection still closes and the
                        // cursor is reset. Deletes that already ran stay in effect.
                        try
                        {
                            this.Cursor = Cursors.Wait;

                            foreach (var row in GridViewSurfaceFeatures.SelectedItems)
                            {
                                GlobalFunctions.ExecuteCommandConnection($"DELETE FROM [SurfaceFeature] WHERE [SFID] = {((SurfaceFeature)row).SFID}", con);
                            }
                        }
                        catch (System.Exception ex)
                        {
                            
                        }
                        
                        con.Close();

                        SurfaceFeature.LoadSurfaceFeatures((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem);
                        this.Cursor = Cursors.Arrow;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Failed to remove surface selected item(s) from the list. " + ex.Message, "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            // The grid is rebound to a fresh load only while a surface is selected; otherwise it
            // keeps its previous list.
            if (lstbxSurfaceFeaturesSurfaces.SelectedItems.Count > 0 && (Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem != null)
            {
                ObservableCollection<SurfaceFeature> _surfaceFeatures = LightningNexGen.SurfaceFeature.LoadSurfaceFeatures((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem);
                ((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem).SurfaceFeatures = _surfaceFeatures;

                try
                {
                    GridViewSurfaceFeatures.ItemsSource = ((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem).SurfaceFeatures;
                }
                catch (System.Exception ex)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Failed to refresh data. " + ex.Message, "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    Globals.ProgressBox.WriteLine("Error populating the grid view with surface feature data.  Error:  " + ex.Message, false);
                }
            }
        }

        /// <summary>
        /// Adds one [SurfaceFeature] row for each feature of the chosen telecom layer within 25
        /// units of the horizontal route. The top field becomes the elevation and the description
        /// field becomes Desc.
        /// </summary>
        private async void cmdScanTelecomSurfaceFeatures_Click(object sender, RoutedEventArgs e)
        {
            Surface surface = null;

            try
            {
                if (lstbxSurfaceFeaturesSurfaces.SelectedItem != null)
                {
                    surface = (Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem;
                }

                if (surface == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You must to select a surface before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboTelecomAutomationLayer.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a Point layer (Points within 25 ft on each side) before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboTelecomAutomationTopField.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a top attribute value before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboTelecomAutomationBottomField.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a bottom attribute value before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboTelecomAutomationAttributeField.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a description attribute field before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboTextStyleTelecomSurfaceFeatures.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a text style before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboSuraceFeatureTelecomPointSymbol.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a default point symbol before continuing, whether or not you will be drawing symbols.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                // A failure during validation is only logged, and execution continues to the
                // database steps below.
                Globals.ProgressBox.WriteLine("Did Not Scan Surface Features - Error:  " + ex.Message, false);
            }

            ADODB.Connection oCon = new ADODB.Connection();
            ADODB.Recordset rsSF = new ADODB.Recordset();

            // The layer is checked again here because the validation block above can fall through
            // after an exception.
            if (cboTelecomAutomationLayer.SelectedItem == null)
            {
                return;
            }

            if (oCon.State == (int)ObjectStateEnum.adStateClosed)
            {
                oCon.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString);
            }

            // This TOP 1 static, optimistic recordset is opened only to get an updatable cursor on
            // [SurfaceFeature] for AddNew. The row it returns is not modified.
            rsSF.Open($"SELECT TOP 1 * FROM [SurfaceFeature]", oCon, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic);
            // The transaction starts after the recordset is open, so every row added below is
            // committed or rolled back together.
            oCon.BeginTrans();

            try
            {
                string sLayerName = cboTelecomAutomationLayer.SelectedItem.ToString();
                string sTopField = cboTelecomAutomationTopField.SelectedItem.ToString();
                string sDescField = cboTelecomAutomationAttributeField.SelectedItem.ToString();
                FeatureLayer pTelecomLayer = GlobalFunctions.FindLayerByName(MapView.Active.Map, sLayerName);
                System.Collections.Generic.List<(MapPoint, object, object)> lstFeatures = new();

                // The layer search runs inside QueuedTask.Run, as ArcGIS Pro requires. Results are
                // copied into lstFeatures so the database writes below run on the calling thread
                // after the await.
                await QueuedTask.Run(() =>
                {
                    // The 25 is a buffer distance in the units of pRouteHorizontal's spatial
                    // reference. It matches the 25 ft prompt only when those units are feet.
                    SpatialQueryFilter pQF = new SpatialQueryFilter { FilterGeometry = GeometryEngine.Instance.Buffer(pRouteHorizontal, 25), SpatialRelationship = SpatialRelationship.Intersects };
                    using RowCursor pc = pTelecomLayer.Search(pQF);
                    while (pc.MoveNext())
                    {
                        using Feature feat = (Feature)pc.Current;
                        // Each shape is projected into the route's spatial reference so its
                        // measure can be taken against the route. A non-point shape fails the
                        // MapPoint cast, and that exception rolls back the whole scan.
                        lstFeatures.Add(((MapPoint)GeometryEngine.Instance.Project(feat.GetShape(), pRouteHorizontal.SpatialReference), feat[sTopField], feat[sDescField]));
                    }
                });

                foreach ((MapPoint pPoint, object top, object desc) in lstFeatures)
                {
                    rsSF.AddNew();
                    rsSF.Fields["SID"].Value = surface.SID;
                    // Station is measured along the horizontal route and EQStation along the
                    // equation route, for the same point.
                    rsSF.Fields["Station"].Value = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteHorizontal);
                    rsSF.Fields["EQStation"].Value = GlobalFunctions.GetMeasureAtPoint(pPoint, pRouteEquation);
                    rsSF.Fields["Elevation"].Value = Convert.ToDouble(top);

                    // A missing description leaves Desc at the column default instead of storing
                    // an empty string.
                    if (desc != null && desc != DBNull.Value)
                    {
                        rsSF.Fields["Desc"].Value = desc.ToString();
                    }

                    rsSF.Fields["Layer"].Value = sLayerName;
                    rsSF.Fields["SymbolKey"].Value = ((SymbolStyleItem)cboSuraceFeatureTelecomPointSymbol.SelectedItem).Key;
                    rsSF.Fields["TSYMID"].Value = ((TextStyle)cboTextStyleTelecomSurfaceFeatures.SelectedItem).TSYMID;
                    rsSF.Fields["Above"].Value = false;
                    rsSF.Fields["ShowStation"].Value = chkSurfaceFeaturesDrawStations.IsChecked.Value;
                    rsSF.Fields["Bump"].Value = 0;
                    rsSF.Fields["SymbolScale"].Value = 1;

                    rsSF.Update();
                }

                // A scan that finds no features still commits and reports completion, with nothing
                // added.
                oCon.CommitTrans();

                if (rsSF.State == (int)ObjectStateEnum.adStateOpen)
                {
                    rsSF.Close();
                }

                if (oCon.State == (int)ObjectStateEnum.adStateOpen)
                {
                    oCon.Close();
                }

                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Scan Surface Features Completed.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, MessageBoxResult.OK);

                ObservableCollection<SurfaceFeature> _surfaceFeatures = LightningNexGen.SurfaceFeature.LoadSurfaceFeatures((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem);

                GridViewSurfaceFeatures.ItemsSource = _surfaceFeatures;
                this.Cursor = Cursors.Arrow;
            }
            catch (System.Exception ex)
            {
                // The rollback runs before the recordset and connection are closed, so no partial
                // scan is kept.
                oCon.RollbackTrans();

                if (rsSF.State == (int)ObjectStateEnum.adStateOpen)
                {
                    rsSF.Close();
                }

                if (oCon.State == (int)ObjectStateEnum.adStateOpen)
                {
                    oCon.Close();
                }

                Globals.ProgressBox.WriteLine("Error scanning surface features into the database:  " + ex.Message + ".  A value may not be compatible with the row.", false);
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error recording to the database:  " + ex.Message + ".  A value may not be compatible with the row.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Copies the [Point] rows whose CODE equals the selected crossing layer name into
        /// [SurfaceFeature] for the selected surface. Elevations come from that surface's
        /// definition.
        /// </summary>
        private void cmdScanSurfaceFeatures_Click(object sender, RoutedEventArgs e)
        {
            Surface surface = null;

            try
            {
                if (lstbxSurfaceFeaturesSurfaces.SelectedItem != null)
                {
                    surface = (Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem;
                }

                if (surface == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You must to select a surface before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (lstbxCrossingLayersSurfaceFeatures.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a crossing / event layer before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboTextStyleSurfaceFeatures.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a text style before continuing.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }

                if (cboSuraceFeaturePointSymbol.SelectedItem == null)
                {
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("You need to select a point symbol before continuing, whether or not you will be drawing symbols.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Globals.ProgressBox.WriteLine("Did Not Scan Surface Features - Error:  " + ex.Message, false);
            }

            ADODB.Connection oCon = new ADODB.Connection();
            ADODB.Recordset rsSF = new ADODB.Recordset();

            if (lstbxCrossingLayersSurfaceFeatures.SelectedItem == null)
            {
                return;
            }

            CrossingLayer cl = (CrossingLayer)lstbxCrossingLayersSurfaceFeatures.SelectedItem;

            // The placeholder layer and polygon or line event layers add nothing and show no
            // message. The single & evaluates all three tests.
            if (cl.LayerName.ToUpper() != "NEW CROSSING LAYER" & cl.thisLayerType != CrossingLayerType.Polygon & cl.thisLayerType != CrossingLayerType.LineEvent)
            {
                // Single quotes in the layer name are doubled for the SQL literal, so Owner's Road
                // is matched as 'Owner''s Road'.
                System.Data.DataTable dt = GlobalFunctions.QueryDataTable($"SELECT * FROM [Point] WHERE [AID] = {AID} And [CODE] = '{cl.LayerName.Replace("'", "''")}'", Properties.Settings.Default.ProjectConnectionString);

                if (oCon.State == (int)ObjectStateEnum.adStateClosed)
                {
                    oCon.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString);
                }

                rsSF.Open($"SELECT TOP 1 * FROM [SurfaceFeature]", oCon, ADODB.CursorTypeEnum.adOpenStatic, ADODB.LockTypeEnum.adLockOptimistic);
                oCon.BeginTrans();

                try
                {
                    foreach (System.Data.DataRow dr in dt.Rows)
                    {
                        rsSF.AddNew();
                        rsSF.Fields["SID"].Value = surface.SID;
                        // These casts need Station and EQStation to hold doubles. A DBNull throws
                        // and rolls back the whole scan.
                        rsSF.Fields["Station"].Value = (double)dr["Station"];
                        rsSF.Fields["EQStation"].Value = (double)dr["EQStation"];
                        // Elevation is taken from the surface definition at the point's station,
                        // not from the point itself.
                        rsSF.Fields["Elevation"].Value = GlobalFunctions.getOrCreateSurfDefBetween(surface.SurfaceDef.ToList(), (double)dr["Station"], false).Elevation;

                        if (dr["Desc"] != DBNull.Value)
                        {
                            rsSF.Fields["Desc"].Value = dr["Desc"].ToString();
                        }

                        rsSF.Fields["Layer"].Value = cl.LayerName;
                        rsSF.Fields["SymbolKey"].Value = ((SymbolStyleItem)cboSuraceFeaturePointSymbol.SelectedItem).Key;
                        rsSF.Fields["TSYMID"].Value = ((TextStyle)cboTextStyleSurfaceFeatures.SelectedItem).TSYMID;
                        rsSF.Fields["Above"].Value = false;
                        rsSF.Fields["ShowStation"].Value = chkSurfaceFeaturesDrawStations.IsChecked.Value;
                        rsSF.Fields["Bump"].Value = 0;
                        rsSF.Fields["Above"].Value = false;
                        rsSF.Fields["SymbolScale"].Value = 1;
                        // PID ties each surface feature back to the [Point] row it came from.
                        rsSF.Fields["PID"].Value = (int)dr["PID"];

                        rsSF.Update();
                    }

                    oCon.CommitTrans();

                    if (rsSF.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        rsSF.Close();
                    }

                    if (oCon.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        oCon.Close();
                    }

                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Scan Surface Features Completed.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information, MessageBoxResult.OK);

                    ObservableCollection<SurfaceFeature> _surfaceFeatures = LightningNexGen.SurfaceFeature.LoadSurfaceFeatures((Surface)lstbxSurfaceFeaturesSurfaces.SelectedItem);
                    GridViewSurfaceFeatures.ItemsSource = _surfaceFeatures;
                    this.Cursor = Cursors.Arrow;
                }
                catch (System.Exception ex)
                {
                    oCon.RollbackTrans();

                    if (rsSF.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        rsSF.Close();
                    }

                    if (oCon.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        oCon.Close();
                    }

                    Globals.ProgressBox.WriteLine("Error scanning surface features into the database:  " + ex.Message + ".  A value may not be compatible with the row.", false);
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error recording to the database:  " + ex.Message + ".  A value may not be compatible with the row.", "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                }
            }
        }


        private void cmdAddSummaryTable_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddNewCustomTableX("New Summary Table", "", true, false, "", false, "", "", "", false, "", false, null);
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("Error Creating New Summary Table " + ex.Message);
            }
        }

        private void cmdCreateCustomTable_Click(object sender, RoutedEventArgs e)
        {
            // The field-mapping window receives this form plus AID and ProjID, and runs modally.
            wndMapFields wnd = new()
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Mainform = this,
                AID = AID,
                ProjID = ProjID
            };
            wnd.ShowDialog();
        }

        private void cmdRemoveSummaryTable_Click(object sender, RoutedEventArgs e)
        {
            if (npSummaryTables.SelectedItem == null)
            {
                return;
            }

            try
            {
                // The page header must be a TextBlock; its text names the table in the prompt.
                string pageName = (((TextBlock)((PageViewItem)npSummaryTables.SelectedItem).Header).Text);

                // The prompt defaults to No, so pressing Enter keeps the table.
                MessageBoxResult result = System.Windows.MessageBox.Show("Are you sure you would like to remove the Summary Table \"" + pageName + "\"?", "Remove Summary Table", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);

                if (result == MessageBoxResult.Yes)
                {
                    try
                    {
                        // Only the page is removed from the navigator here.
                        npSummaryTables.Items.Remove(npSummaryTables.SelectedItem);
                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine(ex.Message, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show("There was an error removing the summary itm: " + ex.Message);
            }
        }
    }
}
