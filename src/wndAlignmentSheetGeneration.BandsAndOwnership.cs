/*
 * Event handlers and record helpers for the alignment sheet window: they add and remove event and
 * graph bands, fill the bill-of-materials column pickers, delete sheet groups, and keep the match
 * line in step with the chosen scale and linear units per sheet. A user-entered band name comes
 * from a modal wndCustomInputBox and is passed with fixed settings to AddNewMaterialEventBandX or
 * AddGraphBandX. For graph bands, a plot scale is first derived from the linear units per sheet.
 * Ownership scanning is set up as rows of source-to-target field combos, and
 * AnythingChangedOwnership decides whether the scan button is enabled. The Insert helpers each
 * append one row to a Recordset the caller has already opened, stamping it with the window's
 * ProjID or AID.
 */
using System;
using System.Data.SqlClient;
using ADODB;
using System.Windows;
using System.Windows.Controls;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using System.Windows.Media;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Contracts;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using DevExpress.Mvvm.Native;
using DevExpress.XtraEditors;
using static LightningNexGen.GlobalFunctions;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.Devices;
using Window = System.Windows.Window;
using System.Text.RegularExpressions;
using System.Linq.Expressions;
using System.Xml.Linq;
using BSELicenseManagement;
using DevExpress.Xpf.Grid;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;


namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration 
    {
        /// <summary>
        /// Prompts for a band name, then creates a new event band with fixed display settings tied
        /// to the currently selected station entry; an empty name or a cancelled dialog adds
        /// nothing.
        /// </summary>
        private void cmdAddNewEventBand(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same input box is reused for graph bands below; only its label, placeholder
                // and title differ.
                wndCustomInputBox infobox = new wndCustomInputBox();

                infobox.lblCommand.Content = "New Event Band Name";
                infobox.txtInput.NullText = "Input Event Band Name";
                infobox.Title = "New Event Band";

                infobox.txtInput.SelectAll();

                infobox.ShowInTaskbar = false;
                infobox.WindowStyle = WindowStyle.None;
                infobox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // Set the owner if you have a reference to the owner window
                infobox.Owner = this; // Or set a specific window as the owner

                // Display the custom input box
                infobox.ShowDialog();

                // Check the result
                if (infobox.DialogResultTrue)
                {
                    // A blank name is rejected here, so AddNewMaterialEventBandX never receives an
                    // empty band name.
                    if (infobox.txtInput.Text.Length > 0)
                    {
                        if (infobox.DialogResultTrue)
                        {
                           
                            string sEvntBnd = infobox.txtInput.Text;
                            // The remaining literals are fixed defaults for the new band; only the
                            // name and the selected station index come from the user.
                            AddNewMaterialEventBandX(true, sEvntBnd, -1, -1, -1, 50, 50, false, false, 75, 75, false, true, true, true, 5, cboMaterialAlignmentStations.SelectedIndex, false, false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Removal is handed entirely to RemoveMaterialEventBandX, which decides which band is
        /// removed.
        /// </summary>
        private void cmdDeleteUserBand_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            RemoveMaterialEventBandX();

        }

        /// <summary>
        /// When a layout table is picked for the bill of materials, the four column pickers (item
        /// number, description, quantity, unit) are refilled with that table's column names.
        /// </summary>
        private void cboTableBOM_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // With no table selected (index -1) the pickers keep their previous items.
                if (cboTableBOM.SelectedIndex > -1)
                {
                    // Clearing first stops the column lists from growing with each table change,
                    // and it also drops the pickers' earlier selections.
                    cboBOMItemNum.Items.Clear();
                    cboBOMDescription.Items.Clear();
                    cboBOMQty.Items.Clear();
                    cboBOMUOM.Items.Clear();
                    
                    // Each column name goes into all four pickers, so any column can be mapped to
                    // any role.
                    foreach (var sFld in GlobalFunctions.GetLayoutColumnNames(cboTableBOM.SelectedItem.ToString(), ThisLayout))
                    {
                        cboBOMItemNum.Items.Add(sFld);
                        cboBOMQty.Items.Add(sFld);
                        cboBOMDescription.Items.Add(sFld);
                        cboBOMUOM.Items.Add(sFld);

                    }
                }
            }
            catch (System.Exception exception)
            {
                // ignored
            }
        }
     
        /// <summary>
        /// Has no body, so the click does nothing.
        /// </summary>
        private void cmdRefreshDOCStuff_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }

     
        /// <summary>
        /// Adds a graph band only when a sheet group with at least one tile exists, because its
        /// scale is worked out from the linear units per sheet.
        /// </summary>
        private void cmdAddNewGraphBand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Three nested checks (generator, group, tile count) each lead to the same
                // warning, so a missing ShtGen, a null MyGroup or an empty tile list all stop
                // before the prompt appears.
                if (ShtGen != null)
                {
                    if (ShtGen.MyGroup != null)
                    {
                        if (ShtGen.MyGroup.pTiles.Count > 0)
                        {
                            wndCustomInputBox infobox = new wndCustomInputBox();

                            infobox.lblCommand.Content = "Input New Graph Band Name";
                            infobox.txtInput.NullText = "Input Graph Band Name";
                            infobox.Title = "New Graph Band Name";

                            infobox.txtInput.SelectAll();

                            infobox.ShowInTaskbar = false;
                            infobox.WindowStyle = WindowStyle.None;
                            infobox.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                            // Set the owner if you have a reference to the owner window
                            infobox.Owner = this; // Or set a specific window as the owner

                            // Display the custom input box
                            infobox.ShowDialog();

                            // Check the result
                            if (infobox.DialogResultTrue)
                            {
                                if (infobox.txtInput.Text.Length > 0)
                                {
                                    // A starting scale of 50 is kept when the linear units value
                                    // is zero or negative.
                                    var dLinFeetPerSheet = Convert.ToDouble(numLinearUnitsPerSheet.Value);
                                    int iScale = 50;
                                    if (dLinFeetPerSheet > 0)
                                    {
                                        // In metric projects the value is in metres and is turned
                                        // into feet, so one bracket table serves both unit
                                        // systems.
                                        if (bMetricProjectUnits)
                                        {
                                            dLinFeetPerSheet *= 3.28084; // convert m to ft.
                                        }
                                        // The feet per sheet are divided by 30 and rounded through
                                        // RoundUpToNearestValue with a step of 5. For example,
                                        // 1500 ft gives 1500 / 30 = 50, which falls in the 30–69
                                        // bracket below and gives a scale of 50. A metric value of
                                        // 500 m becomes 1640.42 ft, then 54.68, and lands in the
                                        // same bracket.
                                        int i = Convert.ToInt32(Math.Round(GlobalFunctions.RoundUpToNearestValue(dLinFeetPerSheet / 30, 5)));
                                                                             // The brackets are tested in order and the first
                                                                             // match wins; a result of 5 is caught by this first
                                                                             // test.
                                                                             if (i > 0 & i <= 5)
                                        {
                                            iScale = 5;
                                        }
                                        else if (i == 5 | i == 10)
                                        {
                                            iScale = 10;
                                        }
                                        else if ((i >= 15 & i < 30))
                                        {
                                            iScale = 25;
                                        }
                                        else if ((i >= 30 & i < 70))
                                        {
                                            iScale = 50;
                                        }
                                        else if ((i >= 70 & i < 150))
                                        {
                                            iScale = 100;
                                        }
                                        else if ((i >= 150 & i < 200))
                                        {
                                            iScale = 200;
                                        }
                                        else if ((i >= 200 & i < 400))
                                        {
                                            iScale = 250;
                                        }
                                        else if ((i >= 400 & i < 800))
                                        {
                                            iScale = 500;
                                        }
                                        else if ((i >= 800))
                                        {
                                            iScale = 1000;
                                        }
                                    }

                                    if (infobox.DialogResultTrue)
                                    {
                                        string sGraphBand = infobox.txtInput.Text;
                                        // The new graph band uses the user's name and the derived
                                        // scale; every other argument is a fixed default.
                                        AddGraphBandX(true, sGraphBand, false, false, 0, 25, 10, 5, 0,
                                            iScale, 0, false, false, true, false, true, false);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The same warning appears in all three branches, so the user gets the
                            // same guidance whichever part of the sheet group is missing.
                            System.Windows.MessageBox.Show(
                                "You have no sheet group present for this alignment.  If you would like to add a graph you will need to provide a sheet group first.  (You will not be able to properly calculate the scale and linear units per sheet otherwise).",
                                "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(
                            "You have no sheet group present for this alignment.  If you would like to add a graph you will need to provide a sheet group first.  (You will not be able to properly calculate the scale and linear units per sheet otherwise).",
                            "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    System.Windows.MessageBox.Show("You have no sheet group present for this alignment.  If you would like to add a graph you will need to provide a sheet group first.  (You will not be able to properly calculate the scale and linear units per sheet otherwise).", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception exception)
            {
                // Unlike most handlers here, a failure is reported to the user rather than
                // swallowed.
                System.Windows.MessageBox.Show("There was an error adding a graph band:  " + exception.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }



        /// <summary>
        /// Removal is handed entirely to RemoveGraphBandX.
        /// </summary>
        private void cmdDeleteGraphBand_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            RemoveGraphBandX();
        }


        /// <summary>
        /// Deletes the selected sheet group after confirmation, then reloads the group list for the
        /// current alignment.
        /// </summary>
        private void cmdDeleteGroup_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (cboSheetGroup.SelectedIndex > -1)
                {
                    // Only an explicit Yes deletes; No, Cancel or closing the dialog leaves the
                    // group in place.
                    if (MessageBox.Show("Are you sure you want to delete this sheet group?", "Lightning NexGen",
                            MessageBoxButton.YesNoCancel,MessageBoxImage.Question, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                    {
                        // The GroupID of the selected Group object is written straight into the
                        // DELETE statement.
                        GlobalFunctions.ExecuteCommand(
                            $"DELETE FROM [Group] WHERE [GroupID] = {((Group)cboSheetGroup.SelectedItem).GroupID}", "");
                        // The list is reloaded from storage rather than edited in memory, so the
                        // combo shows exactly what is left for this AID.
                        lstSheetGroups = GlobalFunctions.LoadGroups(AID);
                        cboSheetGroup.ItemsSource = lstSheetGroups;
                        // Clearing the tile grid stops it from showing tiles of the group that was
                        // just deleted.
                        GridViewTiles.ItemsSource = null;
                    }
                }
            }
            catch (System.Exception exception)
            {
                //ignore error
            }
        }

        /// <summary>
        /// Opens the hyperlink's absolute URI in an external process.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender,
            System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops the hosting window from navigating to the link
            // itself.
            e.Handled = true;
        }

        /// <summary>
        /// Recalculates the match line when the linear units per sheet change, once the window has
        /// finished loading.
        /// </summary>
        private void numLinearUnitsPerSheet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            // Changes made while the window is still loading are ignored, so setting initial
            // values does not trigger a recalculation.
            if (IsLoaded)
 {
                // With no scale chosen, the first scale is selected, the user is told to pick one,
                // and focus moves to the scale box; the recalculation below still runs with that
                // default.
                if (this.cboScale.SelectedIndex == -1)
                {
                    this.cboScale.SelectedIndex = 0;
                    Globals.ProgressBox.WriteLine("You must first select a Scale.", false);
                    this.cboScale.Focus();
                }

                try
                {
                    // bMatchLineWidthDirty is held true only while CalculateSetMatchLine may run,
                    // and it is reset afterwards even when the call throws, because the catch
                    // swallows the error.
                    this.bMatchLineWidthDirty = true;
                    // The recalculation is skipped while bLinearUnitsDirty is set or when the
                    // value is zero or negative.
                    if (!(this.bLinearUnitsDirty | Convert.ToDouble(this.numLinearUnitsPerSheet.Value) <= 0.0))
                        this.CalculateSetMatchLine();
                }
                catch (Exception ex)
                {

                }

                this.bMatchLineWidthDirty = false;
            }
        }

        /// <summary>
        /// Re-enables the linear units editor and recalculates the match line for the newly chosen
        /// scale.
        /// </summary>
        private void cboScale_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // A cleared selection (-1) returns early, leaving the editor's enabled state and the
            // flags untouched.
            if (cboScale.SelectedIndex == -1) return;
            this.numLinearUnitsPerSheet.IsEnabled = true;
            try
            {
                this.bMatchLineWidthDirty = true;
                // Same guard as the linear units handler: no recalculation while bLinearUnitsDirty
                // is set or while the units per sheet are not positive.
                if (!this.bLinearUnitsDirty && numLinearUnitsPerSheet.Value > (decimal)0)
                    CalculateSetMatchLine();
            }
            catch (Exception ex)
            {
                // ignored
            }

            // The flag is reset after the attempt whether or not CalculateSetMatchLine succeeded.
            this.bMatchLineWidthDirty = false;
        }
      

        /// <summary>
        /// Adds one ownership mapping row to the scan list: a source field picker filled from the
        /// selected ownership layer, a glyph label, and a target picker holding the fixed ownership
        /// attribute names. Optional source and target names preselect the pickers. Because the
        /// method is async void, callers cannot await it, and any error is swallowed by its own
        /// catch.
        /// </summary>
        public async void AddCustomOwnershipFieldToSourceTargetForScanningX(string sSourceField, string sTargetField)
        {
            try
            {
                // The list item is the container that AnythingChangedOwnership later walks:
                // Content is the horizontal StackPanel built below.
                var LBI = new DevExpress.Xpf.Editors.ListBoxEditItem
                {
                    Height = 45.0,
                    Width = 360.0,
                    MaxWidth = 600.0,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
                };
                var stk = new System.Windows.Controls.StackPanel
                {
                    Orientation = System.Windows.Controls.Orientation.Horizontal,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };

                var label2 = new System.Windows.Controls.Label
                {
                    Content = "Source Field",
                    Padding = new Thickness(1),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // The Tag keeps the source field name passed in; it is not changed when the user
                // picks a different field.
                var cboSourceField = new DevExpress.Xpf.Editors.ComboBoxEdit
                {
                    FontSize = 11,
                    Width = 150.0,
                    Height = 22.0,
                    IsTextEditable = false,
                    NullText = "Select a Field",
                    Tag = sSourceField,
                    Foreground = new SolidColorBrush(Colors.Black)
                };
                // Every picker change re-runs the readiness check for the scan button.
                cboSourceField.SelectedIndexChanged += AnythingChangedOwnership;
                var columnStackPanel1 = new System.Windows.Controls.StackPanel
                    { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 170, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                columnStackPanel1.Children.Add(label2);
                columnStackPanel1.Children.Add(cboSourceField);

                var label = new System.Windows.Controls.Label
                {
                    Content = "Target Field",
                    Padding = new Thickness(1),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center
                };
                // The target picker's Tag is the fixed text "Type", whatever the row.
                var cbo = new DevExpress.Xpf.Editors.ComboBoxEdit
                {
                    NullText = "Select a Field",
                    IsTextEditable = false,
                    Width = 150.0,
                    Height = 22.0,
                    FontSize = 11,
                    Tag = "Type",
                    Foreground = new SolidColorBrush(Colors.Black)
                };
                // The target names are fixed and listed in the same order as the ownership fields
                // written by InsertProperty, ending with fifteen custom slots.
                cbo.Items.Add( "Owner");
                cbo.Items.Add("Tract");
                cbo.Items.Add("County");
                cbo.Items.Add("State");
                cbo.Items.Add("City");
                cbo.Items.Add("Section");
                cbo.Items.Add("Township");
                cbo.Items.Add("Range");
                cbo.Items.Add("Abstract");
                cbo.Items.Add("Survey");
                cbo.Items.Add("Page");
                cbo.Items.Add("Volume");
                cbo.Items.Add("Description");
                cbo.Items.Add("Linked Document");
                cbo.Items.Add("Area");
                cbo.Items.Add("UOM");
                cbo.Items.Add("Custom 1");
                cbo.Items.Add("Custom 2");
                cbo.Items.Add("Custom 3");
                cbo.Items.Add("Custom 4");
                cbo.Items.Add("Custom 5");
                cbo.Items.Add("Custom 6");
                cbo.Items.Add("Custom 7");
                cbo.Items.Add("Custom 8");
                cbo.Items.Add("Custom 9");
                cbo.Items.Add("Custom 10");
                cbo.Items.Add("Custom 11");
                cbo.Items.Add("Custom 12");
                cbo.Items.Add("Custom 13");
                cbo.Items.Add("Custom 14");
                cbo.Items.Add("Custom 15");
                cbo.SelectedIndexChanged += AnythingChangedOwnership;




                var columnStackPanel2 = new System.Windows.Controls.StackPanel
                    { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 170, HorizontalAlignment = System.Windows.HorizontalAlignment.Center };
                columnStackPanel2.Children.Add(label);
                columnStackPanel2.Children.Add(cbo);

              
                // Child order matters: AnythingChangedOwnership reads the source column at index 0
                // and the target column at index 2, so the glyph label must stay at index 1.
                stk.Children.Add(columnStackPanel1);
                stk.Children.Add(new System.Windows.Controls.Label()
                    {
                        Content = "ð", 
                        FontFamily = new FontFamily("Wingdings"),
                        Padding = new Thickness(2), FontSize = 20, VerticalAlignment = VerticalAlignment.Bottom
                    }
                );
                stk.Children.Add(columnStackPanel2);

         

                // With no ownership layer chosen, the source picker stays empty and the row cannot
                // be completed until fields are added.
                if (cboOwnershipLayer.SelectedIndex > -1)
                {
                    // add fields to the source field cbo
                    {
                        // The field list is loaded asynchronously from the active map's layer
                        // found by name; the row is only added to the list after this await
                        // finishes.
                        foreach (string sFld in await GlobalFunctions.populateFieldListAsync(GlobalFunctions.FindLayerByName(MapView.Active.Map, cboOwnershipLayer.SelectedItem.ToString())))
                        {
                            cboSourceField.Items.Add(sFld);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(sSourceField))
                {
                    // IndexOf returns -1 for a name that is not in the list, which leaves the
                    // picker unselected and keeps the scan button disabled.
                    cboSourceField.SelectedIndex = cboSourceField.Items.IndexOf(sSourceField);
                }

                if (!string.IsNullOrEmpty(sTargetField))
                {
                    // Preselecting raises SelectedIndexChanged, but the row is not in the list
                    // yet, so that check cannot see it.
                    cbo.SelectedIndex = cbo.Items.IndexOf(sTargetField);
                }

                LBI.Content = stk;

                lstbxOwnershipScanSourceTarget.Items.Add(LBI);
                // Re-running the check after the row is added makes the scan button reflect the
                // new row, including a row that is still incomplete.
                AnythingChangedOwnership(null, null);
            }
            catch (Exception exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Enables the ownership scan button only when an ownership layer and band are chosen and
        /// every mapping row has both a source and a target selected.
        /// </summary>
        private void AnythingChangedOwnership(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // With no mapping rows, the result depends only on the layer and band selections.
                var bAllGood = true;

                foreach (DevExpress.Xpf.Editors.ListBoxEditItem itm in lstbxOwnershipScanSourceTarget.Items)
                {
                    // The casts rely on the row layout built in
                    // AddCustomOwnershipFieldToSourceTargetForScanningX; any other item shape
                    // throws, and the catch then leaves the button's state unchanged.
                    var stk = (System.Windows.Controls.StackPanel)itm.Content;
                    var stk1 = (System.Windows.Controls.StackPanel)stk.Children[0];
                    var stk2 = (System.Windows.Controls.StackPanel)stk.Children[2];
                    var colstk1 = (DevExpress.Xpf.Editors.ComboBoxEdit)stk1.Children[1]; // source
                    var colstk2 = (DevExpress.Xpf.Editors.ComboBoxEdit)stk2.Children[1]; // target

                    // Any single incomplete row makes the result false; later rows cannot set it
                    // back to true.
                    if ((colstk1.SelectedIndex == -1) | colstk2.SelectedIndex == -1)
                    {
                        bAllGood = false;
                    }
                }
                
                if ((cboOwnershipLayer.SelectedIndex == -1) | (cboOwnershipBand.SelectedIndex == -1))
                {
                    bAllGood = false;
                }

                // The single assignment after all checks means the button only ever reflects the
                // full set of conditions.
                cmdScanOwnership.IsEnabled = bAllGood;
            }
            catch (Exception exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Appends one property record to a Recordset the caller has already opened, then commits
        /// it with Update. Parcel number, owner and area are always written. Every other text value
        /// is written only when non-empty, so an empty string leaves that column at whatever AddNew
        /// gave it.
        /// </summary>
        public void InsertProperty(Recordset glbrst, string sParcelNo, string sOwner, string sUOM, double dArea,
            string sExtraDesc, string sCounty, string sState, string sCity, string sSection, string sTownShip,
            string sRange, string sSurvey, string sAbstract, string sVolume, string sLinkedDoc,
            string sField1, string sField2, string sField3, string sField4, string sField5,
            string sField6, string sField7, string sField8, string sField9, string sField10,
            string sField11, string sField12, string sField13, string sField14, string sField15)
        {
            try
            {
                // AddNew must come before the field assignments so that they go into the new row,
                // not the current one.
                glbrst.AddNew(Type.Missing, Type.Missing);
                glbrst.Fields["ParcelNo"].Value = sParcelNo;
                glbrst.Fields["OwnerName"].Value = sOwner;
                glbrst.Fields["Area"].Value = dArea;

                // A null argument throws at its Length check and ends in the catch, which writes
                // the message to the progress box instead of raising it.
                if (sUOM.Length > 0)
                {
                    glbrst.Fields["UOM"].Value = sUOM;
                }

                if (sExtraDesc.Length > 0)
                {
                    glbrst.Fields["ExtraDesc"].Value = sExtraDesc;
                }

                if (sCounty.Length > 0)
                {
                    glbrst.Fields["County"].Value = sCounty;
                }

                if (sState.Length > 0)
                {
                    glbrst.Fields["State"].Value = sState;
                }

                if (sCity.Length > 0)
                {
                    glbrst.Fields["City"].Value = sCity;
                }

                if (sSection.Length > 0)
                {
                    glbrst.Fields["Section"].Value = sSection;
                }

                if (sTownShip.Length > 0)
                {
                    glbrst.Fields["Township"].Value = sTownShip;
                }

                if (sRange.Length > 0)
                {
                    glbrst.Fields["Range"].Value = sRange;
                }

                if (sSurvey.Length > 0)
                {
                    glbrst.Fields["Survey"].Value = sSurvey;
                }

                if (sAbstract.Length > 0)
                {
                    glbrst.Fields["Abstract"].Value = sAbstract;
                }

                if (sVolume.Length > 0)
                {
                    glbrst.Fields["Volume"].Value = sVolume;
                }

                if (sLinkedDoc.Length > 0)
                {
                    glbrst.Fields["LinkedDoc"].Value = sLinkedDoc;
                }

                // sField1 to sField15 map in order to FIELD01 to FIELD15, matching the Custom 1 to
                // Custom 15 target names offered in the ownership mapping rows.
                if (sField1.Length > 0)
                {
                    glbrst.Fields["FIELD01"].Value = sField1;
                }

                if (sField2.Length > 0)
                {
                    glbrst.Fields["FIELD02"].Value = sField2;
                }

                if (sField3.Length > 0)
                {
                    glbrst.Fields["FIELD03"].Value = sField3;
                }

                if (sField4.Length > 0)
                {
                    glbrst.Fields["FIELD04"].Value = sField4;
                }

                if (sField5.Length > 0)
                {
                    glbrst.Fields["FIELD05"].Value = sField5;
                }

                if (sField6.Length > 0)
                {
                    glbrst.Fields["FIELD06"].Value = sField6;
                }

                if (sField7.Length > 0)
                {
                    glbrst.Fields["FIELD07"].Value = sField7;
                }

                if (sField8.Length > 0)
                {
                    glbrst.Fields["FIELD08"].Value = sField8;
                }

                if (sField9.Length > 0)
                {
                    glbrst.Fields["FIELD09"].Value = sField9;
                }

                if (sField10.Length > 0)
                {
                    glbrst.Fields["FIELD10"].Value = sField10;
                }

                if (sField11.Length > 0)
                {
                    glbrst.Fields["FIELD11"].Value = sField11;
                }

                if (sField12.Length > 0)
                {
                    glbrst.Fields["FIELD12"].Value = sField12;
                }

                if (sField13.Length > 0)
                {
                    glbrst.Fields["FIELD13"].Value = sField13;
                }

                if (sField14.Length > 0)
                {
                    glbrst.Fields["FIELD14"].Value = sField14;
                }

                if (sField15.Length > 0)
                {
                    glbrst.Fields["FIELD15"].Value = sField15;
                }

                // ProjID comes from the window, not from the arguments, so every record inserted
                // here belongs to the currently loaded project.
                glbrst.Fields["ProjID"].Value = ProjID;
                // Update commits the new row; any failure up to this point is reported in the
                // progress box and not rethrown.
                glbrst.Update(Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Insert Properties Failed:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Appends one location record linking a parcel to the current alignment (AID). It stores
        /// begin and end stations in three forms each, plus three roddage values, and every value
        /// is written unchanged.
        /// </summary>
        public void InsertPropLocation(Recordset glbrst, string iPARCEL_ID, double dBegSta, double dBegStaEQ, double dBegStaSlope, double dEndSta, double dEndStaEQ,
            double dEndStaSlope, double dRoddage, double dSlopeRoddage, double dDisplayRoddage)
        {
            try
            {
                // Every column is set on every call, so unlike InsertProperty nothing is left at
                // its default.
                glbrst.AddNew(Type.Missing, Type.Missing);
                glbrst.Fields["PARCEL_ID"].Value = iPARCEL_ID;
                // AID comes from the window, so the location always belongs to the alignment
                // currently open.
                glbrst.Fields["AID"].Value = AID;
                glbrst.Fields["Station1"].Value = dBegSta;
                glbrst.Fields["EQStation1"].Value = dBegStaEQ;
                glbrst.Fields["SlopeStation1"].Value = dBegStaSlope;
                glbrst.Fields["Station2"].Value = dEndSta;
                glbrst.Fields["EQStation2"].Value = dEndStaEQ;
                glbrst.Fields["SlopeStation2"].Value = dEndStaSlope;
                glbrst.Fields["Roddage"].Value = dRoddage;
                glbrst.Fields["SlopeRoddage"].Value = dSlopeRoddage;
                glbrst.Fields["DisplayRoddage"].Value = dDisplayRoddage;
                glbrst.Update(Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Insert PropLocation Failed:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Appends one entity record for a scanned polygon: the layer and handle come from the
        /// caller, while the entity name, type, crossing flag and REFID are fixed values.
        /// </summary>
        public void InsertEntity(Recordset glbrst, string Entity_Layer, string Hdl)
        {
            try
            {
                glbrst.AddNew(Type.Missing, Type.Missing);
                glbrst.Fields["Entity_Name"].Value = "esriGeometryPolygon";
                glbrst.Fields["Entity_Layer"].Value = Entity_Layer;
                glbrst.Fields["Entity_Type"].Value = 1;
                glbrst.Fields["Entity_Crossing"].Value = 0;
                glbrst.Fields["Entity_Handle"].Value = Hdl;
                glbrst.Fields["REFID"].Value = 9;
                // The scan date is the local time at insertion, not a time supplied by the caller.
                glbrst.Fields["Scan_Date"].Value = DateTime.Now;
                glbrst.Fields["ProjID"].Value = ProjID;
                glbrst.Update(Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Insert entity failed:  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Appends one vertex record for an entity and event: coordinates plus latitude and
        /// longitude, with Type and Bulge fixed at 0.
        /// </summary>
        public void InsertEntDef(Recordset glbrst, double _X, double _Y, double _Z, double Longit, double Latit,
            int Entity_ID, int Event_ID)
        {
            try
            {
                glbrst.AddNew(Type.Missing, Type.Missing);
                glbrst.Fields["Entity_ID"].Value = Entity_ID;
                glbrst.Fields["Event_ID"].Value = Event_ID;
                glbrst.Fields["X"].Value = _X;
                glbrst.Fields["Y"].Value = _Y;
                glbrst.Fields["Z"].Value = _Z;
                glbrst.Fields["Latitude"].Value = Latit;
                glbrst.Fields["Longitude"].Value = Longit;
                glbrst.Fields["Type"].Value = 0;
                glbrst.Fields["Bulge"].Value = 0;
                glbrst.Fields["ProjID"].Value = ProjID;
                // A failed insert is written to the progress box and the caller continues, so one
                // bad vertex does not stop the others.
                glbrst.Update(Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Insert entdef Failed:  " + ex.Message, false);
            }
        }
    }
}
