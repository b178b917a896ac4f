/*
 * Saves the event band settings from the main form's two band tab controls into the BAND table.
 * Graph bands are stored one row per selected surface, and material bands one row per selected
 * category. Each method first deletes the project's rows of its own kind: graph rows have a
 * non-null SID and material rows a null SID. It then opens one ADODB connection, walks the tabs
 * reading control values by fixed child positions in the WPF layout, and adds rows through a
 * keyset recordset. Per-row and per-method errors are written to the global progress box, and
 * finally blocks close the recordset and connection.
 */
using ADODB;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightningNexGen
{
    public partial class clsDatabase
    {
        /// <summary>
        /// Writes one BAND row for each surface selected in each tab of tcGraphEventBands, tagging
        /// the row with that surface's SID. When bIsSeed is true, ProjID is not assigned, so it
        /// keeps whatever value the table supplies for new rows.
        /// </summary>
        public void InsertGraphEventBands(bool bIsSeed)
        {
            this.MainForm.Cursor = Cursors.Wait;

            ADODB.Connection cnADO = null;
            ADODB.Recordset rstADO = null;
            if (this.MainForm.ShtGen == null)
                return;
            // Clears only this project's surface-linked rows, leaving the null-SID rows written by
            // InsertMaterialEventBand. It runs before the try, so an exception from it reaches the
            // caller instead of the progress box.
            GlobalFunctions.ExecuteCommand($"DELETE FROM [BAND] WHERE [ProjID] = {this.MainForm.ProjID} AND [SID] IS NOT NULL", "");

            try
            {
                cnADO = new ADODB.Connection();
                rstADO = new ADODB.Recordset();

                // A single connection serves every tab and surface; the finally block closes it
                // whether or not an exception occurs.
                cnADO.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString);

                foreach (DevExpress.Xpf.Core.DXTabItem tiGraphBand in this.MainForm.tcGraphEventBands.Items)
                {
                    StackPanel spOuterContentStack = null;
                    // Tab content may or may not be wrapped in a ScrollViewer; either way the
                    // inner StackPanel is the root that all the positional lookups below start
                    // from.
                    if (tiGraphBand.Content is ScrollViewer)
                        spOuterContentStack = (StackPanel)((ScrollViewer)tiGraphBand.Content).Content;
                    else
                        spOuterContentStack = (StackPanel)tiGraphBand.Content;

                    // These casts follow fixed child indexes, so moving or inserting a control in
                    // the tab layout raises an invalid cast or out-of-range exception. The outer
                    // catch then handles it, and the remaining tabs are not saved.
                    ListBoxEdit lstbxSurfaces = (ListBoxEdit)((StackPanel)((StackPanel)spOuterContentStack.Children[2]).Children[3]).Children[1];
                    CheckEdit chkVisible = (CheckEdit)((StackPanel)tiGraphBand.Header).Children[0];
                    StackPanel spMain = (StackPanel)spOuterContentStack.Children[3];
                    StackPanel spObjects = (StackPanel)spMain.Children[1];
                    StackPanel spStations = (StackPanel)spMain.Children[3];

                    // SelectedItems is cast to an ObservableCollection of object, and each entry
                    // is a ListBoxEditItem whose Tag holds the Surface that supplies the row's
                    // SID.
                    foreach (ListBoxEditItem item in (System.Collections.ObjectModel.ObservableCollection<object>)lstbxSurfaces.SelectedItems)
                    {
                        // Each lookup below is passed the list box, not the current item, so every
                        // selected surface in a tab gets the same settings. A failed lookup shows
                        // a message and leaves its variable null.
                        SpinEdit spinVScale = null;
                        SpinEdit spinHorizSpacing = null;
                        SpinEdit speVertSpacing = null;
                        SpinEdit speMinorHorizLines = null;
                        SpinEdit speMinorVertLines = null;
                        SpinEdit spinBottomValue = null;
                        SpinEdit spinOffset = null;
                        CheckEdit chkConstantRange = null;
                        ComboBoxEdit cboEventBand = null;
                        try
                        {
                            spinVScale = this.MainForm.GetSpinEditVScale_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Vertical Scale control");
                        }
                        try
                        {
                            spinHorizSpacing = this.MainForm.GetSpinEditHorizSpacing_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting 2D Spacing control");
                        }
                        try
                        {
                            speVertSpacing = this.MainForm.GetSpinEditVertSpacing_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Vertical Spacing control");
                        }
                        try
                        {
                            speMinorHorizLines = this.MainForm.GetSpinEditMinorHorizLines_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Minor 2D Lines control");
                        }
                        try
                        {
                            speMinorVertLines = this.MainForm.GetSpinEditMinorVertLines_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Minor Verital Lines control");
                        }
                        try
                        {
                            spinBottomValue = this.MainForm.GetSpinEditBottomValue_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Bottom Value control");
                        }
                        try
                        {
                            spinOffset = this.MainForm.GetSpinEditOffsetPercentage_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Offset Percentage control");
                        }
                        try
                        {
                            chkConstantRange = this.MainForm.GetCheckEditConstantRange_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Constant Range Check Box control");
                        }
                        try
                        {
                            this.MainForm.GetCheckEditInvertYAxis_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Constant Range Check Box control");
                        }
                        try
                        {
                            this.MainForm.GetCheckEditInvertYAxis_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Constant Range Check Box control");
                        }
                        try
                        {
                            cboEventBand = this.MainForm.GetComboBoxEdit_From_lstbxSurfaces(lstbxSurfaces);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Event Band Drop-Down Selected control");
                        }
                        // With no band chosen, this surface is skipped with a message, which
                        // repeats for each selected surface in the tab.
                        if (cboEventBand.SelectedIndex == -1)
                        {
                            MessageBox.Show("You must select a band to save.");
                            continue;
                        }
                        // Stays false if the override check box cannot be found, so the row then
                        // records no override.
                        bool bOverrideVScaleOpt = false;
                        GroupBox grpObjectValues = (GroupBox)spObjects.Children[1];
                        GroupBox grpStationValues = (GroupBox)spStations.Children[1];

                        try
                        {
                            // The override check box is the third child of the StackPanel used as
                            // the object values group box header.
                            bOverrideVScaleOpt = ((CheckEdit)((StackPanel)((HeaderedContentControl)grpObjectValues).Header).Children[2]).IsChecked.Value;
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Override Vertical Scale Optimization control");
                        }
                        CheckEdit chkStationValues = null;
                        CheckEdit chkStationValuesBottom = null;
                        CheckEdit chkGraphValuesTop = null;
                        CheckEdit chkGraphValuesBottom = null;
                        CheckEdit chkInvertYAxis = null;
                        try
                        {
                            // The station values grid holds option rows at child indexes 1, 3 and
                            // 5. In the first two rows the check boxes sit at children 0 and 2
                            // (top and bottom), and in the last row the invert check box is at
                            // child 0.
                            StackPanel spStationValues = (StackPanel)((Grid)grpStationValues.Content).Children[0];
                            chkStationValues = (CheckEdit)((StackPanel)spStationValues.Children[1]).Children[0];
                            chkStationValuesBottom = (CheckEdit)((StackPanel)spStationValues.Children[1]).Children[2];
                            chkGraphValuesTop = (CheckEdit)((StackPanel)spStationValues.Children[3]).Children[0];
                            chkGraphValuesBottom = (CheckEdit)((StackPanel)spStationValues.Children[3]).Children[2];
                            chkInvertYAxis = (CheckEdit)((StackPanel)spStationValues.Children[5]).Children[0];
                        }
                        catch (Exception)
                        {
                            MessageBox.Show("Error getting Station Values on Top control");
                        }

                        if (cboEventBand.SelectedIndex > -1)
                        {
                            try
                            {
                                // TOP 1 keeps the fetch small, since the recordset serves only as
                                // an updatable handle for AddNew. A keyset cursor with optimistic
                                // locking is what lets it add rows.
                                rstADO.Open("SELECT TOP 1 * FROM [BAND]", cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                                rstADO.AddNew();
                                // Graph rows have no category; CAT is filled only by the material
                                // band method.
                                rstADO.Fields["CAT"].Value = System.DBNull.Value;
                                rstADO.Fields["Priority"].Value = 0;
                                // BName comes from the Band picked in the drop-down, and
                                // EventBandName from the tab header's TextBlock, which sits after
                                // the visibility check box.
                                rstADO.Fields["BName"].Value = ((Band)cboEventBand.SelectedItem).BandName;
                                rstADO.Fields["EventBandName"].Value = ((TextBlock)((StackPanel)tiGraphBand.Header).Children[1]).Text;
                                rstADO.Fields["Visible"].Value = chkVisible.IsChecked;
                                // This non-null SID is what the delete at the start of the method
                                // matches on the next save.
                                rstADO.Fields["SID"].Value = ((Surface)item.Tag).SID;
                                rstADO.Fields["OverrideVSOptimize"].Value = bOverrideVScaleOpt;
                                // If any control lookup above failed, the null dereference here is
                                // caught below and only this surface's row is lost.
                                rstADO.Fields["ConstRange"].Value = chkConstantRange.IsChecked;
                                rstADO.Fields["BottomVal"].Value = spinBottomValue.Value;
                                rstADO.Fields["VScale"].Value = spinVScale.Value;
                                rstADO.Fields["OffsetGap"].Value = spinOffset.Value;
                                rstADO.Fields["SpacingHoriz"].Value = spinHorizSpacing.Value;
                                rstADO.Fields["MinorHLines"].Value = speMinorHorizLines.Value;
                                rstADO.Fields["SpacingVert"].Value = speVertSpacing.Value;
                                rstADO.Fields["MinorVLines"].Value = speMinorVertLines.Value;
                                rstADO.Fields["UseSettingsFromProfile"].Value = false;
                                rstADO.Fields["StationValuesTop"].Value = chkStationValues.IsChecked.Value;
                                rstADO.Fields["StationValuesBottom"].Value = chkStationValuesBottom.IsChecked.Value;
                                rstADO.Fields["GraphValuesTop"].Value = chkGraphValuesTop.IsChecked.Value;
                                rstADO.Fields["GraphValuesBottom"].Value = chkGraphValuesBottom.IsChecked.Value;
                                rstADO.Fields["InvertYAxis"].Value = chkInvertYAxis.IsChecked.Value;
                                if (!bIsSeed)
                                    rstADO.Fields["ProjID"].Value = this.MainForm.ProjID;
                                // Update commits the new row. A failure anywhere in filling the
                                // row is logged, and the loop moves on to the next selected
                                // surface.
                                rstADO.Update();
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Error preparing to save event band information: '{ex.Message}'", false);
                            }
                        }
                        // The recordset is closed after each surface because the next iteration
                        // calls Open on the same object, and ADO refuses to open a recordset that
                        // is already open.
                        if (rstADO.State == (int)ObjectStateEnum.adStateOpen)
                            rstADO.Close();
                    }
                    // Closes the recordset for the case where a tab had no selected surfaces or
                    // its last surface was skipped while the recordset was open.
                    if (rstADO.State == (int)ObjectStateEnum.adStateOpen)
                        rstADO.Close();
                }
                // Returning from inside the try still runs the finally block below.
                return;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"Error inserting EventBand and BAND data:  {ex.Message}", false);
            }
            finally
            {
                // Both objects are created at the start of the try, so on this path the null
                // checks are not needed before State is read.
                if (rstADO.State == (int)ObjectStateEnum.adStateOpen)
                    rstADO.Close();

                if (cnADO.State == (int)ObjectStateEnum.adStateOpen)
                    cnADO.Close();
            }
        }
        /// <summary>
        /// Rebuilds this project's material event bands from tcUserEventBands. One BAND row is
        /// written per selected category in each tab that has a table chosen, and the rows carry
        /// display and bill-of-materials options.
        /// </summary>
        public void InsertMaterialEventBand(bool bIsSeed)
        {
            if (this.MainForm.ShtGen == null)
                return;

            this.MainForm.Cursor = Cursors.Wait;
            // Seed runs stop here, before anything is deleted or written.
            if (bIsSeed)
                return;

            // We're going to delete all Event Bands and rebuild them.
            GlobalFunctions.ExecuteCommand($"DELETE FROM [BAND] WHERE [ProjID] = {this.MainForm.ProjID} AND [SID] IS NULL", "");

            // Created outside the try so that the finally block can always read their State.
            ADODB.Connection cnADO = new ADODB.Connection();
            ADODB.Recordset rstADO = new ADODB.Recordset();

            try
            {
                cnADO.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString);

                foreach (DevExpress.Xpf.Core.DXTabItem tiParts in this.MainForm.tcUserEventBands.Items)
                {
                    StackPanel spOuterContentStack = null;
                    // As in the graph method, tab content may be wrapped in a ScrollViewer, and
                    // the StackPanel inside is the root for the index paths.
                    if (tiParts.Content is ScrollViewer)
                        spOuterContentStack = (StackPanel)((ScrollViewer)tiParts.Content).Content;
                    else
                        spOuterContentStack = (StackPanel)tiParts.Content;

                    StackPanel spBody = (StackPanel)((StackPanel)spOuterContentStack.Children[0]).Children[0];
                    StackPanel spSurfaces = (StackPanel)spOuterContentStack.Children[1];
                    StackPanel spObjects = (StackPanel)spSurfaces.Children[1];
                    StackPanel spConstraints = (StackPanel)spSurfaces.Children[3];
                    CheckEdit chkVisible = (CheckEdit)((StackPanel)tiParts.Header).Children[0];
                    ComboBoxEdit cboTableName = (ComboBoxEdit)((StackPanel)spObjects.Children[0]).Children[1];
                    ListBoxEdit loSubTypes = (ListBoxEdit)spConstraints.Children[1];
                    // The definition panel keeps its option rows at odd child indexes, 1 through
                    // 15, and each row is read by its position.
                    StackPanel spDefinition = (StackPanel)spOuterContentStack.Children[2];

                    StackPanel spBubbleVisibility = (StackPanel)spDefinition.Children[1];
                    StackPanel spLinearTextObject = (StackPanel)spDefinition.Children[3];
                    StackPanel spLinearTextStation = (StackPanel)spDefinition.Children[5];
                    StackPanel spLinearPlacement = (StackPanel)spDefinition.Children[7];
                    StackPanel spStation = (StackPanel)spDefinition.Children[9];
                    StackPanel spDimension = (StackPanel)spDefinition.Children[11];
                    StackPanel spSeparator = (StackPanel)spDefinition.Children[13];
                    // These reads happen once per tab, outside the per-tab try. An exception here,
                    // such as a text style combo with nothing selected, goes to the outer catch
                    // and ends the save for all later tabs.
                    bool bDrawBubble = ((CheckEdit)spBubbleVisibility.Children[0]).IsChecked.Value;
                    bool bDrawLeader = ((CheckEdit)spBubbleVisibility.Children[2]).IsChecked.Value;
                    // Text styles are stored by the TSYMID of the selected TextStyle, not by name.
                    int iLinearTextStyle = ((TextStyle)((ComboBoxEdit)spLinearTextObject.Children[1]).SelectedItem).TSYMID;
                    int iLinearTextOffset = (int)((SpinEdit)spLinearTextObject.Children[3]).Value;
                    int iPointTextStyle = ((TextStyle)((ComboBoxEdit)spLinearTextStation.Children[1]).SelectedItem).TSYMID;
                    int iPointTextOffset = (int)((SpinEdit)spLinearTextStation.Children[3]).Value;
                    int iLinearPlacement = (int)((SpinEdit)spLinearPlacement.Children[1]).Value;
                    int iPointPlacement = (int)((SpinEdit)spLinearPlacement.Children[5]).Value;
                    bool bStation = ((CheckEdit)spStation.Children[0]).IsChecked.Value;
                    int iStationPlacement = (int)((SpinEdit)spStation.Children[3]).Value;
                    // Station alignment is stored as the combo's selected index, so reordering its
                    // items changes the meaning of saved rows.
                    int iStationAlignment = ((ComboBoxEdit)spStation.Children[7]).SelectedIndex;
                    bool bDrawDim = ((CheckEdit)spDimension.Children[1]).IsChecked.Value;
                    int iDimTextStyle = ((TextStyle)((ComboBoxEdit)spDimension.Children[4]).SelectedItem).TSYMID;
                    bool bUseSeparator = ((CheckEdit)spSeparator.Children[0]).IsChecked.Value;

                    // The BOM group box is the first child of the row at index 15. Its content
                    // panel keeps each field's row at odd indexes, with the combo as the second
                    // child of that row.
                    GroupBox grpBOM = (GroupBox)((StackPanel)spDefinition.Children[15]).Children[0];
                    StackPanel spBOM = (StackPanel)grpBOM.Content;
                    CheckEdit chkDrawBOM = (CheckEdit)spBOM.Children[1];
                    ComboBoxEdit cboBOMTable = (ComboBoxEdit)((StackPanel)spBOM.Children[3]).Children[1];
                    ComboBoxEdit cboBOMItem = (ComboBoxEdit)((StackPanel)spBOM.Children[5]).Children[1];
                    ComboBoxEdit cboBOMDesc = (ComboBoxEdit)((StackPanel)spBOM.Children[7]).Children[1];
                    ComboBoxEdit cboBOMQty = (ComboBoxEdit)((StackPanel)spBOM.Children[9]).Children[1];
                    CheckEdit chkAppendUOM = (CheckEdit)((StackPanel)spBOM.Children[11]).Children[0];
                    ComboBoxEdit cboBOMUOM = (ComboBoxEdit)((StackPanel)spBOM.Children[13]).Children[1];

                    // A tab with no table chosen writes no rows. Its earlier rows are already gone
                    // because of the delete at the start of the method.
                    if (cboTableName.SelectedIndex > -1)
                    {
                        try
                        {
                            string sqlDelete = string.Format("DELETE FROM [BAND] WHERE [EventBandName] = '{0}' AND [ProjID] = {1}", new Func<string>(cboTableName.SelectedItem.ToString), this.MainForm.ProjID);
                            // A failed delete only shows a message; the rows for this tab are
                            // still added afterwards.
                            try
                            {
                                GlobalFunctions.ExecuteCommand(sqlDelete, "");
                            }
                            catch (Exception er)
                            {
                                MessageBox.Show("Delete Band Failed!  " + er.Message);
                            }
                            // One recordset is opened per tab and shared by all of that tab's
                            // category rows; it is closed after the tab.
                            rstADO.Open(string.Format("SELECT TOP 1 * FROM [BAND]"), cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                            // Each selected entry is a category string and becomes its own row.
                            // With no categories selected, the tab adds nothing.
                            foreach (string cat in (System.Collections.ObjectModel.ObservableCollection<object>)loSubTypes.SelectedItems)
                            {
                                rstADO.AddNew();
                                rstADO.Fields["CAT"].Value = cat;
                                rstADO.Fields["Priority"].Value = 0;
                                rstADO.Fields["BName"].Value = cboTableName.SelectedItem.ToString();
                                // Separator and BreakLines both take the separator check box
                                // value, and Dimension is assigned the same value twice.
                                rstADO.Fields["Separator"].Value = bUseSeparator;
                                rstADO.Fields["Dimension"].Value = bDrawDim;
                                rstADO.Fields["EventBandName"].Value = ((TextBlock)((StackPanel)tiParts.Header).Children[1]).Text;
                                rstADO.Fields["Visible"].Value = chkVisible.IsChecked;
                                rstADO.Fields["Bubble"].Value = bDrawBubble;
                                rstADO.Fields["Leader"].Value = bDrawLeader;
                                rstADO.Fields["BreakLines"].Value = bUseSeparator;
                                rstADO.Fields["Dimension"].Value = bDrawDim;
                                rstADO.Fields["Station"].Value = bStation;
                                rstADO.Fields["LinearTextStyle"].Value = iLinearTextStyle;
                                rstADO.Fields["PointTextStyle"].Value = iPointTextStyle;
                                rstADO.Fields["OffsetLinearText"].Value = iLinearTextOffset;
                                rstADO.Fields["OffsetPointText"].Value = iPointTextOffset;
                                rstADO.Fields["LinearPlacement"].Value = iLinearPlacement;
                                rstADO.Fields["PointPlacement"].Value = iPointPlacement;
                                rstADO.Fields["StationPlacement"].Value = iStationPlacement;
                                rstADO.Fields["StationAlignment"].Value = iStationAlignment;
                                rstADO.Fields["StationsBelowEvent"].Value = false;
                                rstADO.Fields["DimensionTextStyle"].Value = iDimTextStyle;
                                // GetValueOrDefault treats an indeterminate check box as
                                // unchecked. When BOM drawing is off, none of the BOM columns are
                                // written, and any combo left unselected also leaves its column
                                // unset.
                                if (chkDrawBOM.IsChecked.GetValueOrDefault())
                                {
                                    rstADO.Fields["DrawBOM"].Value = chkDrawBOM.IsChecked;
                                    rstADO.Fields["AppendUOM"].Value = chkAppendUOM.IsChecked;
                                    if (cboBOMTable.SelectedIndex > -1)
                                        rstADO.Fields["BOMTable"].Value = cboBOMTable.SelectedItem.ToString();
                                    if (cboBOMItem.SelectedIndex > -1)
                                        rstADO.Fields["ItemNoCol"].Value = cboBOMItem.SelectedItem.ToString();
                                    if (cboBOMDesc.SelectedIndex > -1)
                                        rstADO.Fields["DescCol"].Value = cboBOMDesc.SelectedItem.ToString();
                                    if (cboBOMQty.SelectedIndex > -1)
                                        rstADO.Fields["QuantityCol"].Value = cboBOMQty.SelectedItem.ToString();
                                    if (cboBOMUOM.SelectedIndex > -1)
                                        rstADO.Fields["UOMCol"].Value = cboBOMUOM.SelectedItem.ToString();
                                }
                                // Any error assigning ProjID is ignored, so the row is still
                                // committed without it.
                                try
                                {
                                    if (!bIsSeed)
                                        rstADO.Fields["ProjID"].Value = this.MainForm.ProjID;
                                }
                                catch (Exception)
                                {
                                }
                                // Commits this category's row. An exception ends the remaining
                                // categories for this tab; it is logged, and the loop goes on to
                                // the next tab.
                                rstADO.Update();
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine($"Error preparing to save event band information: '{ex.Message}'", false);
                        }
                    }
                    // Closed per tab so that the next tab's Open on the same recordset succeeds.
                    if (rstADO.State == (int)ObjectStateEnum.adStateOpen)
                        rstADO.Close();
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"Error inserting EventBand and BAND data:  {ex.Message}", false);
            }
            finally
            {
                // Closes whatever is still open, whichever path led here.
                if (rstADO.State == (int)ObjectStateEnum.adStateOpen)
                    rstADO.Close();

                if (cnADO.State == (int)ObjectStateEnum.adStateOpen)
                    cnADO.Close();
            }

            // Reached on normal completion and after a logged error alike, since the catch does
            // not rethrow.
            this.MainForm.Cursor = Cursors.Arrow;
        }
    }
}
