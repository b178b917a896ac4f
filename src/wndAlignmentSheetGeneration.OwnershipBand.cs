/*
 * Drives the ownership band and related panels of the alignment sheet generation window. It fills
 * field combo boxes from the feature class of a chosen map layer, shows text style names in two
 * grids, and manages the ownership list boxes. Its main job is the ownership scan: it reads which
 * layer field feeds each token from the scan list, opens ADODB recordsets on the project database,
 * can delete the project's existing property rows, and then runs DoWorkProperties on the ArcGIS
 * worker thread behind a progress dialog. Two zoom handlers move the active map camera to the
 * route or to the focused tile. Most handlers catch and drop exceptions, so a failure leaves the
 * window as it was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Input;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ADODB;
using System.Windows.Controls.Ribbon;
using DevExpress.Xpf;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Grid;
using Grid = DevExpress.Xpf.Grid.GridControl;
using MessageBox = System.Windows.MessageBox;
using System.Text.Json;
using Microsoft.VisualBasic;
using System.Reflection;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration
    {
        #region Field/Comboxbox events

        /// <summary>
        /// Rebuilds the top, bottom and attribute field combos when the telecom automation layer
        /// changes. Field names come from populateFieldListFromLayer, which reads the layer's
        /// schema on the worker thread, and the handler awaits them before it touches any combo.
        /// </summary>
        private async void cboTelecomAutomationLayer_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedItem is read before the index check further down. With no selection this
                // throws, and the empty catch returns with the old combo contents still in place.
                string selectedLayerName = cboTelecomAutomationLayer.SelectedItem.ToString();
                Map activeMap = MapView.Active.Map;

                List<string> FieldList = new List<string>();
                // The result is empty when the window is not loaded or the layer is not found. It
                // is null only if populateFieldListFromLayer fails outside its queued task, and
                // then Sort throws and the catch skips the refill.
                FieldList = await populateFieldListFromLayer(selectedLayerName, activeMap);

                // Uses the default string comparer, so the combos list fields alphabetically
                // rather than in schema order.
                FieldList.Sort();

                // All three combos are cleared and refilled from the same list, so they always
                // offer the same choices.
                cboTelecomAutomationTopField.Items.Clear();
                cboTelecomAutomationBottomField.Items.Clear();
                cboTelecomAutomationAttributeField.Items.Clear();
                if (cboTelecomAutomationLayer.SelectedIndex > -1)
                {
                    foreach (string field in FieldList)
                    {
                        cboTelecomAutomationTopField.Items.Add(field);
                        cboTelecomAutomationBottomField.Items.Add(field);
                        cboTelecomAutomationAttributeField.Items.Add(field);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Refills the county and state combos with the field names of the selected county layer.
        /// The layer is found by name in the active map, and both combos get the same list from
        /// GlobalFunctions.populateFieldListAsync.
        /// </summary>
        private async void cboCountyLayer_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // The combos are cleared before the selection check, so clearing the layer choice
                // leaves both combos empty.
                cboCountyField.Items.Clear();
                cboStateField.Items.Clear();
                if (cboCountyLayer.SelectedIndex > -1)
                {
                    foreach (string sFld in await GlobalFunctions.populateFieldListAsync(GlobalFunctions.FindLayerByName(MapView.Active.Map, cboCountyLayer.SelectedItem.ToString())))
                    {
                        cboCountyField.Items.Add(sFld);
                        cboStateField.Items.Add(sFld);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns the names of every field of the named feature layer's feature class, in the
        /// order the definition lists them. The list is empty when the window is not loaded yet,
        /// when no layer has that name, or when reading the definition fails. It is null only when
        /// an exception escapes the queued task.
        /// </summary>
        public async Task<List<string>> populateFieldListFromLayer(string layername, Map map)
        {
            try
            {
                FeatureLayer pflayer;
                List<string> lst = new List<string>();

                // Before the window is loaded, no layer lookup is made and the empty list is
                // returned.
                if (IsLoaded == true)
                {
                    pflayer = GlobalFunctions.FindLayerByName(map, layername);
                    if (pflayer != null)
                    {
                        // GetFeatureClass and GetDefinition have to run on the ArcGIS worker
                        // thread, hence QueuedTask.Run. The lambda fills lst, and the await makes
                        // sure it is complete before it is returned.
                        await QueuedTask.Run(() =>
                        {
                            ArcGIS.Core.Data.FeatureClass selectedLayerFeatureClass = pflayer.GetFeatureClass();
                            // A failure while reading fields is swallowed here, so any names added
                            // before the failure are still returned.
                            try
                            {
                                List<ArcGIS.Core.Data.Field> FieldList = selectedLayerFeatureClass.GetDefinition().GetFields().ToList();
                                foreach (ArcGIS.Core.Data.Field field in FieldList)
                                {
                                    lst.Add(field.Name);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });
                    }
                }
                return lst;
            }
            catch (Exception)
            {
            }
            return null;
        }
        #endregion

        #region buttonclicks
        /// <summary>
        /// Shows the text style name instead of the numeric TSYMID in the surface features grid.
        /// The (int) cast throws on a null or non-integer cell value, and the catch then keeps the
        /// grid's default text.
        /// </summary>
        private void GridViewSurfaceFeatures_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "TSYMID")
                {
                    e.DisplayText = GlobalFunctions.GetTextStyleByTSYMID((int)e.Value).TextStyleName;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same lookup for the LabelTextStyle column of the surfaces grid: the stored TSYMID is
        /// shown as its text style name.
        /// </summary>
        private void GridViewSurfaces_CustomColumnDisplayText(object sender, CustomColumnDisplayTextEventArgs e)
        {
            try
            {
                if (e.Column.FieldName == "LabelTextStyle")
                {
                    e.DisplayText = GlobalFunctions.GetTextStyleByTSYMID((int)e.Value).TextStyleName;
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// Lets the user pick an output folder and writes the chosen path to txtOutputFolder.
        /// Cancelling returns early and leaves the text box unchanged.
        /// </summary>
        private void cmdBrowseOutputFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DXFolderBrowserDialog folderBrowserDialog
                = new DXFolderBrowserDialog();
                try
                {
                    folderBrowserDialog.Description = "Browse for Output Folder";

                    if (folderBrowserDialog.ShowDialog() == true)
                    {
                        string selectedPath = folderBrowserDialog.SelectedPath;
                        txtOutputFolder.Text = selectedPath;
                    }
                    else return;
                }
                catch (Exception)
                {
                    // Reached if setting up or showing the folder dialog throws. The text mentions
                    // a project although the dialog picks a folder.
                    MessageBox.Show("Error Locating Selected Project", "Error Selecting Project", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception)
            {
            }

            // Runs only after a successful selection or a failure to build the dialog, because the
            // cancel and error paths return first.
            this.Cursor = Cursors.Arrow;

        }

        private void cmdClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Adds a new row to the ownership band list through AddOwnershipFieldToOwnerBandX, passing
        /// two empty strings. Any exception from it is ignored.
        /// </summary>
        private void cmdOwnershipAddFieldToBand_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddOwnershipFieldToOwnerBandX("", "");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes only the selected band row and does nothing when no row is selected.
        /// </summary>
        private void cmdOwnershipRemoveFieldToBand_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxOwnershipBand.SelectedItem != null)
            {
                lstbxOwnershipBand.Items.Remove(lstbxOwnershipBand.SelectedItem);
            }
        }

        private void cmdOwnershipClearAllFieldFromBand_Click(object sender, RoutedEventArgs e)
        {
            lstbxOwnershipBand.Items.Clear();
        }

        /// <summary>
        /// Adds a source-to-token row. cmdScanOwnership_Click later reads these rows back by their
        /// StackPanel layout, so the rows have to keep that layout.
        /// </summary>
        private void cmdOwnershipAddScanningField_Click(object sender, RoutedEventArgs e)
        {
            AddCustomOwnershipFieldToSourceTargetForScanningX("", "");
        }

        private void cmdOwnershipRemoveScanningField_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxOwnershipScanSourceTarget.SelectedItem != null)
            {
                lstbxOwnershipScanSourceTarget.Items.Remove(lstbxOwnershipScanSourceTarget.SelectedItem);
            }
        }

        private void cmdOwnershipClearAllScanningFields_Click(object sender, RoutedEventArgs e)
        {
            lstbxOwnershipScanSourceTarget.Items.Clear();
        }

        private void cmdOwnershipAddCustomItem_Click(object sender, RoutedEventArgs e)
        {
            AddOwnershipCustomTableX("", "");
        }

        /// <summary>
        /// Unlike the band and scan lists, edits to the custom table list call
        /// AnythingChangedOwnership. It passes null sender and args, and it is called even when
        /// nothing was selected.
        /// </summary>
        private void cmdOwnershipRemoveCustomItem_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxOwnershipCustomTableItems.SelectedItem != null)
            {
                lstbxOwnershipCustomTableItems.Items.Remove(lstbxOwnershipCustomTableItems.SelectedItem);
            }
            AnythingChangedOwnership(null, null);
        }

        private void cmdOwnershipClearAllCustomItems_Click(object sender, RoutedEventArgs e)
        {
            lstbxOwnershipCustomTableItems.Items.Clear();
            AnythingChangedOwnership(null, null);
        }
        /// <summary>
        /// Scans the selected ownership layer for features that intersect the route and hands the
        /// work to DoWorkProperties. The steps run in a set order: validate the token list, open
        /// the recordsets, optionally delete old rows, build the field list on the UI thread, then
        /// filter and scan on the worker thread. The connection and recordsets are created up front
        /// so the finally block can close whichever ones were opened.
        /// </summary>
        private async void cmdScanOwnership_Click(object sender, RoutedEventArgs e)
        {
            // This title is used only by the messages in the outer catch.
            const string msgTitleErr = "Ownership";
            ADODB.Connection ProjectDBC = new ADODB.Connection();
            FeatureLayer pOwnershipLayer;
            bool bProjectFeature;
            bool bMetric;
            Recordset proprst = new Recordset();
            Recordset proplocrst = new Recordset();
            Recordset entityrst = new Recordset();
            Recordset entdefrst = new Recordset();
            Recordset eventcrossingrst = new Recordset();
            int iTotalRecordsProperties = 0;

            try
            {
                // The connection is opened before the empty-list check, so the early return below
                // still goes through finally, which closes it.
                ProjectDBC.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                if (lstbxOwnershipScanSourceTarget.Items.Count == 0)
                {
                    MessageBox.Show("You must have at least one field in order to scan ownership.", "Scan Ownership", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                    return;
                }

                // Each recordset is opened with a keyset cursor and optimistic locking, which
                // makes it updatable, and all five are passed to DoWorkProperties. proprst also
                // tells whether the project already has any Property rows.
                proprst.Open($"select top 1 * from [Property] WHERE [ProjID] = {ProjID}", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                proplocrst.Open($"select top 1 * from [PropLocation] WHERE [AID] = {AID}", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                entityrst.Open("select top 1 * from [Entity]", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                entdefrst.Open("select top 1 * from [EntDef]", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);
                eventcrossingrst.Open("select top 1 * from [Event_Crossing]", ProjectDBC, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, -1);

                // Replace mode deletes only when the option is checked and at least one Property
                // row exists for ProjID. Property and Entity rows are deleted by ProjID and
                // Event_Crossing rows by AID. Each delete has its own try, so one failure shows a
                // message and the others are still attempted.
                if ((bool)radReplaceProperties.IsChecked && proprst.RecordCount >= 1)
                {
                    try
                    {
                        ProjectDBC.Execute($"DELETE FROM [Property] WHERE [ProjID] = {ProjID}", out var RecsDeleted);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting properties: {ex.Message}", "Error");
                    }
                    try
                    {
                        ProjectDBC.Execute($"DELETE FROM [Entity] WHERE [ProjID] = {ProjID}", out var RecsDeleted);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting entities: {ex.Message}", "Error");
                    }
                    try
                    {
                        ProjectDBC.Execute($"DELETE FROM [Event_Crossing] WHERE [AID] = {AID}", out var RecsDeleted);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"Error deleting Event Crossings: {ex.Message}", "Error");
                    }
                }

                // With no layer selected, SelectedItem is null and this throws. The outer catch
                // then gives a more specific message when it can.
                pOwnershipLayer = GlobalFunctions.FindLayerByName(MapView.Active.Map, cboOwnershipLayer.SelectedItem.ToString());
                // Both flags are fixed at false here and reach DoWorkProperties through args[0]
                // and args[10].
                bProjectFeature = false;
                bMetric = false;

                try
                {
                    List<string> lstFields = new List<string>();

                    string strOwn = string.Empty;
                    string strTra = string.Empty;
                    string strUoM = string.Empty;
                    string strAre = string.Empty;
                    string strLeg = string.Empty;
                    string strCou = string.Empty;
                    string strSta = string.Empty;
                    string strCit = string.Empty;
                    string strSec = string.Empty;
                    string strTow = string.Empty;
                    string strRan = string.Empty;
                    string strSUR = string.Empty;
                    string strVol = string.Empty;
                    string strLnk = string.Empty;
                    string strAbs = string.Empty;
                    string strCus1 = string.Empty;
                    string strCus2 = string.Empty;
                    string strCus3 = string.Empty;
                    string strCus4 = string.Empty;
                    string strCus5 = string.Empty;
                    string strCus6 = string.Empty;
                    string strCus7 = string.Empty;
                    string strCus8 = string.Empty;
                    string strCus9 = string.Empty;
                    string strCus10 = string.Empty;
                    string strCus11 = string.Empty;
                    string strCus12 = string.Empty;
                    string strCus13 = string.Empty;
                    string strCus14 = string.Empty;
                    string strCus15 = string.Empty;

                    #region Get the fields we're going to search
                    // Each scan row's Content must be a StackPanel. Its child 0 holds the source
                    // field combo at index 1, and its child 2 holds the target token combo at
                    // index 1. Any other layout fails a cast and ends up in the "Scan Properties
                    // Failed" catch.
                    foreach (ListBoxItem tokenlistboxitem in lstbxOwnershipScanSourceTarget.Items)
                    {
                        StackPanel stackpanelscan = (StackPanel)tokenlistboxitem.Content;
                        StackPanel sourcepanelscan = (StackPanel)stackpanelscan.Children[0];
                        StackPanel tokenpanelscan = (StackPanel)stackpanelscan.Children[2];
                        ComboBoxEdit cboSourceFieldcombo = (ComboBoxEdit)sourcepanelscan.Children[1];
                        ComboBoxEdit cboTargetTokencombo = (ComboBoxEdit)tokenpanelscan.Children[1];

                        // Rows without a token are skipped. A token with no source field selected
                        // throws on SelectedItem. If two rows map the same token, the later row
                        // wins: rows mapping "Owner" to A and then to B leave strOwn equal to "B".
                        if (cboTargetTokencombo.SelectedIndex > -1)
                        {
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Owner")
                            {
                                strOwn = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Tract")
                            {
                                strTra = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "County")
                            {
                                strCou = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "State")
                            {
                                strSta = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "City")
                            {
                                strCit = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Section")
                            {
                                strSec = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Township")
                            {
                                strTow = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Range")
                            {
                                strRan = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Abstract")
                            {
                                strAbs = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Survey")
                            {
                                strSUR = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Volume")
                            {
                                strVol = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Description")
                            {
                                strLeg = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Linked Document")
                            {
                                strLnk = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Area")
                            {
                                strAre = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "UOM")
                            {
                                strUoM = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 1")
                            {
                                strCus1 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 2")
                            {
                                strCus2 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 3")
                            {
                                strCus3 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 4")
                            {
                                strCus4 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 5")
                            {
                                strCus5 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 6")
                            {
                                strCus6 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 7")
                            {
                                strCus7 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 8")
                            {
                                strCus8 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 9")
                            {
                                strCus9 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 10")
                            {
                                strCus10 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 11")
                            {
                                strCus11 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 12")
                            {
                                strCus12 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 13")
                            {
                                strCus13 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 14")
                            {
                                strCus14 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                            if (cboTargetTokencombo.SelectedItem.ToString() == "Custom 15")
                            {
                                strCus15 = cboSourceFieldcombo.SelectedItem.ToString();
                            }
                        }
                    }

                    // The order of the list is what tells the fields apart, since it always has 30
                    // entries. Index 0 is Owner, 1 Tract, 2 UOM, 3 Area, 4 Description, 5 County,
                    // 6 State, 7 City, 8 Section, 9 Township, 10 Range, 11 Survey, 12 Volume, 13
                    // Linked Document, 14 Abstract, and 15 to 29 are Custom 1 to 15. Unmapped
                    // tokens stay empty strings so the positions never shift.
                    lstFields.Add(strOwn);
                    lstFields.Add(strTra);
                    lstFields.Add(strUoM);
                    lstFields.Add(strAre);
                    lstFields.Add(strLeg);
                    lstFields.Add(strCou);
                    lstFields.Add(strSta);
                    lstFields.Add(strCit);
                    lstFields.Add(strSec);
                    lstFields.Add(strTow);
                    lstFields.Add(strRan);
                    lstFields.Add(strSUR);
                    lstFields.Add(strVol);
                    lstFields.Add(strLnk);
                    lstFields.Add(strAbs);
                    lstFields.Add(strCus1);
                    lstFields.Add(strCus2);
                    lstFields.Add(strCus3);
                    lstFields.Add(strCus4);
                    lstFields.Add(strCus5);
                    lstFields.Add(strCus6);
                    lstFields.Add(strCus7);
                    lstFields.Add(strCus8);
                    lstFields.Add(strCus9);
                    lstFields.Add(strCus10);
                    lstFields.Add(strCus11);
                    lstFields.Add(strCus12);
                    lstFields.Add(strCus13);
                    lstFields.Add(strCus14);
                    lstFields.Add(strCus15);
                    #endregion

                    //run task to scan
                    Cursor = Cursors.Wait;
                    try
                    {
                        // The checkbox is read here on the UI thread, because the lambda below
                        // runs on the worker thread and cannot touch WPF controls.
                        bool bInsertGeo = chkOwnershipWriteProperties.IsChecked.Value;

                        await QueuedTask.Run(() =>
                        {
                            try
                            {
                                // Selects only ownership features whose geometry intersects the
                                // route polyline.
                                SpatialQueryFilter pSpatFilter = new ArcGIS.Core.Data.SpatialQueryFilter
                                {
                                    FilterGeometry = pRouteHorizontal,
                                    SpatialRelationship = ArcGIS.Core.Data.SpatialRelationship.Intersects,
                                };

                                // Copies the layer's active definition query into the filter, so
                                // the scan sees only the features the layer displays. A null query
                                // or an empty where clause adds no condition.
                                if (pOwnershipLayer.ActiveDefinitionQuery != null)
                                {
                                    if (pOwnershipLayer.ActiveDefinitionQuery.WhereClause.Length > 0)
                                    {
                                        pSpatFilter.WhereClause = pOwnershipLayer.ActiveDefinitionQuery.WhereClause;
                                    }
                                }

                                // The arguments are passed by position. Slots 0 to 12 are filled
                                // and slot 13 stays null, so any change here must keep the same
                                // order as DoWorkProperties.
                                object[] args = new object[14];
                                args[0] = bProjectFeature;
                                args[1] = pOwnershipLayer;
                                args[2] = proprst;
                                args[3] = proplocrst;
                                args[4] = entityrst;
                                args[5] = entdefrst;
                                args[6] = eventcrossingrst;
                                args[7] = pSpatFilter;
                                args[8] = LNXProj.StationFormat;
                                args[9] = lstFields;
                                args[10] = bMetric;
                                // Passes the route's spatial reference on with the other
                                // arguments.
                                args[11] = (SpatialReference)pRouteHorizontal.SpatialReference;
                                args[12] = bInsertGeo;

                                // Brings up the default progress dialog window - which has an INDEFINITE progress bar and a CANCEL button
                                ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog progDlg = new ArcGIS.Desktop.Framework.Threading.Tasks.ProgressDialog("Scanning Ownership Layer - Please Wait...", "Cancelling", false);

                                try
                                {
                                    progDlg.Show();
                                    // The progressor wraps the dialog, which gives
                                    // DoWorkProperties a way to report progress and see a cancel
                                    // request.
                                    CancelableProgressorSource prog = new CancelableProgressorSource(progDlg);
                                    iTotalRecordsProperties = DoWorkProperties(args, prog);
                                }
                                catch (Exception ex)
                                {
                                    // Scan errors are shown in a dialog and also written to
                                    // Globals.ProgressBox. Because they are caught here, the Hide
                                    // call below still runs.
                                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show($"An error occurred while scanning Ownership Layer: {ex.Message}", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                                    Globals.ProgressBox.WriteLine($"An error occurred while scanning Ownership Layer: {ex.Message}");
                                }

                                progDlg.Hide();
                            }
                            catch (Exception ex)
                            {
                                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show($"An error occurred while preparing to scan Ownership Layer: {ex.Message}", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                                Globals.ProgressBox.WriteLine($"An error occurred while preparing to scan Ownership Layer: {ex.Message}");
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Catches only what escapes QueuedTask.Run itself, since the lambda
                        // handles its own errors.
                        MessageBox.Show(ex.Message);
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show($"Scan Properties Failed: {ex.Message}");
                }

                // Restores the cursor on the normal path. The finally block restores it again on
                // every path.
                Cursor = Cursors.Arrow;
            }
            catch (Exception ex)
            {
                // If a layer was selected, this checks whether that layer is still in the active
                // map. When it is missing, a more specific message is shown and the handler
                // returns before the generic message below.
                if (cboOwnershipLayer.SelectedIndex > -1)
                {
                    try
                    {
                        pOwnershipLayer = GlobalFunctions.FindLayerByName(MapView.Active.Map, cboOwnershipLayer.SelectedItem.ToString());
                        if (pOwnershipLayer is null)
                        {
                            MessageBox.Show("Could not scan layer.  Make sure your selected Ownership Layer is in your active map.", msgTitleErr, MessageBoxButton.OK, MessageBoxImage.Error);
                            Globals.ProgressBox.WriteLine($"Could not scan layer.  Make sure your selected Ownership Layer is in your active map:  {ex.Message}");
                            return;
                        }
                    }
                    catch (Exception ex2)
                    {
                        MessageBox.Show($"Scan Properties Failed: {ex2.Message}", msgTitleErr, MessageBoxButton.OK, MessageBoxImage.Error);
                        Globals.ProgressBox.WriteLine($"Scan Properties Failed:  {ex.Message}");
                        return;
                    }
                }
                MessageBox.Show($"Scan Properties Failed: {ex.Message}", msgTitleErr, MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine($"Scan Properties Failed:  {ex.Message}");
            }
            finally
            {
                // Each recordset and the connection are closed only if they report the open state,
                // because some may never have been opened when an early step failed. This block
                // also runs on the early returns above.
                if (proprst.State == (int)ObjectStateEnum.adStateOpen)
                {
                    proprst.Close();
                }
                if (proplocrst.State == (int)ObjectStateEnum.adStateOpen)
                {
                    proplocrst.Close();
                }
                if (entityrst.State == (int)ObjectStateEnum.adStateOpen)
                {
                    entityrst.Close();
                }
                if (entdefrst.State == (int)ObjectStateEnum.adStateOpen)
                {
                    entdefrst.Close();
                }
                if (eventcrossingrst.State == (int)ObjectStateEnum.adStateOpen)
                {
                    eventcrossingrst.Close();
                }
                if (ProjectDBC.State == (int)ObjectStateEnum.adStateOpen)
                {
                    ProjectDBC.Close();
                }
                Cursor = Cursors.Arrow;
            }

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Centres the camera on the route's extent with north up. The scale is twice the height of
        /// the extent grown by 25%: a route extent 1,000 units high grows to 1,250, which gives a
        /// scale of 2,500. The zoom takes one second.
        /// </summary>
        private void cmdZoomToEntireLine_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //zoom map window camera to extent of existing line
                QueuedTask.Run(() =>
                {
                    try
                    {
                        Envelope poEnv = pRouteHorizontal.Extent.Expand(1.25, 1.25, true);

                        ArcGIS.Desktop.Mapping.Camera poCam = MapView.Active.Camera;
                        poCam.X = pRouteHorizontal.Extent.Center.X;
                        poCam.Y = pRouteHorizontal.Extent.Center.Y;
                        poCam.Scale = poEnv.Height * 2;
                        poCam.Heading = 0;

                        MapView.Active.ZoomTo(poCam, new TimeSpan(0, 0, 1));
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error setting camera...Now exiting.  {ex.Message}");
                        MessageBox.Show("Error setting camera:  " + ex.Message + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Zooms to the tile in the focused grid row. The row handle is used directly as an index
        /// into ShtGen.MyGroup.pTiles, so the grid rows must follow the tile order.
        /// </summary>
        private void cmdZoomToSelectedTile_Click(object sender, RoutedEventArgs e)
        {
            int tileindex;

            try
            {
                // The handle is captured on the UI thread before the task runs. A negative handle,
                // which means no focused row, makes the indexing throw inside the task, where it
                // is reported.
                tileindex = tblTiles.FocusedRowHandle;

                //zoom map window camera to extent of selected tile
                QueuedTask.Run(() =>
                {
                    try
                    {
                        Envelope poEnv = ShtGen.MyGroup.pTiles[tileindex].pPolygon.Extent.Expand(1.25, 1.25, true);

                        ArcGIS.Desktop.Mapping.Camera pCamera = MapView.Active.Camera;
                        pCamera.X = ShtGen.MyGroup.pTiles[tileindex].pPolygon.Extent.Center.X;
                        pCamera.Y = ShtGen.MyGroup.pTiles[tileindex].pPolygon.Extent.Center.Y;
                        // Uses the width of the extent grown by 25% as the scale, rather than the
                        // doubled height used for the whole line.
                        pCamera.Scale = poEnv.Width;
                        // Turns the map by the tile's rotation angle, so the tile appears in the
                        // same orientation as on its sheet.
                        pCamera.Heading = ShtGen.MyGroup.pTiles[tileindex].dRotationAngle;

                        // Math.Round(0.8) gives 1, so this zoom also lasts one second.
                        MapView.Active.ZoomTo(pCamera, new TimeSpan(0, 0, (int)Math.Round(0.8)));
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error setting camera...Now exiting.  {ex.Message}");
                        MessageBox.Show("Error setting camera:  " + ex.Message + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                });
            }
            catch (Exception)
            {
            }

        }
    }
}
