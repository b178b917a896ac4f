/*
 * Builds and maintains the graph event band tabs of the alignment sheet window.
 * LoadGraphEventBands reads each distinct band of the current project from the BAND table and
 * passes its settings to AddGraphBandX, but only once a sheet group with tiles exists. The other
 * handlers work on the generated tab controls by fixed child indexes rather than by name, so the
 * tab layout and these methods must keep the same child order. OptimizeGraphProperties computes a
 * 2D spacing from the selected surfaces and the band's layout bounds, then snaps the vertical
 * spacing to a value based on the linear units per sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Data;
using System.Data.OleDb;
using System.Windows.Input;
using System.Windows.Interop;
using ADODB;


using DevExpress.Xpf.Editors;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using System.Windows.Media.TextFormatting;
using DevExpress.Xpf.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Layouts;
using DevExpress.Mvvm.Native;
using static LightningNexGen.GlobalFunctions;


namespace LightningNexGen
{
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        /// <summary>
        /// this is the function that finds all unique graphs from the band table
        /// once it's found it it gathers the data we can put it, for the selected Sheet Group, into the band table
        /// and load the info into the proper fields when a surface is selected.
        /// </summary>
        public void LoadGraphEventBands()
        {

            // A null surface list means there is nothing to build, so the method leaves before the
            // existing tabs are cleared.
            if (Globals.SurfaceList == null) { return; } //there are no graph event bands due to the user not setting them in Event Manager

            // Tabs are rebuilt from scratch on each call, so bands already shown are dropped
            // before they are re-added from the database.
            tcGraphEventBands.Items.Clear();

            try
            {
                // No visible tile rows means there are no sheets to attach bands to; an exception
                // from reading the grid is swallowed and loading goes on.
                if (GridViewTiles.VisibleRowCount == 0) { return; }
            }
            catch (Exception) { }


            //distinct by EventBandName so that several bands can share the same 'EventType' name, each with a unique 'EventBandName'.
            try
            {

                // Only distinct band names are read here, so several rows of the same band name
                // yield one tab. ProjID is joined into the SQL text directly, and the second
                // argument to QueryDataTable is an empty string.
                DataTable dtEventBand = GlobalFunctions.QueryDataTable(
                    "SELECT " +
                    "DISTINCT" +
                    " [EventBandName] " +
                        "FROM [BAND] " +
                            "WHERE [ProjID] = " + ProjID +
                    "", "");



                // These settings are declared outside the loop, so when a later band has a null
                // column it keeps the value read for the previous band rather than resetting to
                // zero or false.
                double dblBottomVal = 0;
                double dblVScale = 0;
                double dblOffsetGap = 0;
                double dblSpacingHoriz = 0;
                int iMinorHLines = 0;
                double dblSpacingVert = 0;
                int iMinorVLines = 0;

                int iEventTextStyle = 0;
                int iStationTextStyle = 0;
                int iDimensionTextStyle = 0;

                int iEventPlacement = 0;
                int iStationPlacement = 0;

                bool bEventLeader = false;
                bool showGap = false;
                bool bBreakLines = false;
                bool bStation = false;

                bool bDrawBOM = false;

                int iSID = 0;
                string sBOMTable;
                string sItemNo;
                string sDesc;
                string sQty;
                string sUOM;
                bool appendUOM = false;
                sBOMTable = "";
                sItemNo = "";
                sDesc = "";
                sQty = "";
                sUOM = "";



                // One pass per distinct band name: fetch all of its rows, read settings from the
                // first row, then add the band's tab.
                foreach (DataRow dr in dtEventBand.Rows)
                {
                    // Single quotes in the band name are doubled so that a name such as O'Brien
                    // stays a valid SQL string literal.
                    DataTable dtBandView = GlobalFunctions.QueryDataTable(
                        "SELECT * " +
                            "FROM [BAND] " +
                                "WHERE [EventBandName] = '" + dr["EventBandName"].ToString().Replace("'", "''") + "' " +
                                  "AND [ProjID] = " + ProjID +
                        "", "");


                    if (dtBandView.Rows.Count > 0)
                    {
                        // Only the first returned row supplies the settings; the full dtBandView
                        // table is still passed to AddGraphBandX below.
                        DataRow drBand = dtBandView.Rows[0]; //this order by table field order
                      
                        // A row with a null SID is skipped entirely, so no tab is made for that
                        // band.
                        if (!(drBand["SID"] is DBNull))
                        {
                            // Unlike the outer locals, these flags are reset for every band, so a
                            // null column here falls back to the default shown rather than to the
                            // previous band's value.
                            bool bEventVisible = true;
                            bool bEventBubble = false;
                            bool bConstantRange = false;
                            bool bStationValuesTop = false;
                            bool bStationValuesBottom = false;
                            bool bGraphValuesTop = false;
                            bool bGraphValuesBottom = false;
                            bool bInvertYAxis = false;
                            bool bUseSettingsFromProfile = false;
                            string sEventDist = "";

                            // Every read below checks for DBNull first, because a direct cast of
                            // DBNull to bool, int or double throws and would end loading for all
                            // remaining bands.
                            if (!(drBand["EventBandName"] is DBNull)) { sEventDist = dr["EventBandName"].ToString(); }
                            if (!(drBand["Visible"] is DBNull)) { bEventVisible = (bool)drBand["Visible"]; }
                            if (!(drBand["LinearTextStyle"] is DBNull)) { iEventTextStyle = ((int)drBand["LinearTextStyle"]); }
                            if (!(drBand["PointTextStyle"] is DBNull)) { iStationTextStyle = ((int)drBand["PointTextStyle"]); }
                            if (!(drBand["DimensionTextStyle"] is DBNull)) { iDimensionTextStyle = ((int)drBand["DimensionTextStyle"]); }
                            if (!(drBand["PointPlacement"] is DBNull)) { iEventPlacement = ((int)drBand["PointPlacement"]); }
                            if (!(drBand["LinearPlacement"] is DBNull)) { iStationPlacement = ((int)drBand["LinearPlacement"]); }
                            if (!(drBand["Bubble"] is DBNull)) { bool bEventBubbleFileTest = ((bool)drBand["Bubble"]); }
                            if (!(drBand["Leader"] is DBNull)) { bEventLeader = ((bool)drBand["Leader"]); }
                            if (!(drBand["BreakLines"] is DBNull)) { showGap = ((bool)drBand["BreakLines"]); }
                            if (!(drBand["OffsetLinearText"] is DBNull)) { iEventTextStyle = ((int)drBand["OffsetLinearText"]); }
                            if (!(drBand["OffsetPointText"] is DBNull)) { iStationTextStyle = ((int)drBand["OffsetPointText"]); }
                            if (!(drBand["Station"] is DBNull)) { bStation = ((bool)drBand["Station"]); }
                            if (!(drBand["BreakLines"] is DBNull)) { bBreakLines = ((bool)drBand["BreakLines"]); }


                            if (!(drBand["GraphValuesTop"] is DBNull)) { bGraphValuesTop = ((bool)drBand["GraphValuesTop"]); }
                            if (!(drBand["GraphValuesBottom"] is DBNull)) { bGraphValuesBottom = ((bool)drBand["GraphValuesBottom"]); }
                            if (!(drBand["InvertYAxis"] is DBNull)) { bInvertYAxis = ((bool)drBand["InvertYAxis"]); }
                            if (!(drBand["UseSettingsFromProfile"] is DBNull)) { bUseSettingsFromProfile = ((bool)drBand["UseSettingsFromProfile"]); }
                            if (!(drBand["DrawBOM"] is DBNull)) { bDrawBOM = ((bool)drBand["DrawBOM"]); }
                            if (!(drBand["AppendUOM"] is DBNull)) { appendUOM = ((bool)drBand["AppendUOM"]); }
                            if (!(drBand["BOMTable"] is DBNull)) { sBOMTable = drBand["BOMTable"].ToString(); }
                            if (!(drBand["ItemNoCol"] is DBNull)) { sItemNo = drBand["ItemNoCol"].ToString(); }
                            if (!(drBand["DescCol"] is DBNull)) { sDesc = drBand["DescCol"].ToString(); }
                            if (!(drBand["QuantityCol"] is DBNull)) { sQty = drBand["QuantityCol"].ToString(); }
                            if (!(drBand["UOMCol"] is DBNull)) { sUOM = drBand["UOMCol"].ToString(); }

                            if (!(drBand["DimensionTextStyle"] is DBNull)) { iDimensionTextStyle = ((int)drBand["DimensionTextStyle"]); }

                            

                            // The numeric casts assume the column types match exactly: a column
                            // stored as float or decimal instead of double would throw
                            // InvalidCastException and land in the catch below.
                            if (!(drBand["SID"] is DBNull)) { iSID = (int)drBand["SID"]; }
                            if (!(drBand["BottomVal"] is DBNull)) { dblBottomVal = ((double)drBand["BottomVal"]); }
                            if (!(drBand["VScale"] is DBNull)) { dblVScale = ((double)drBand["VScale"]); }
                            if (!(drBand["OffsetGap"] is DBNull)) { dblOffsetGap = ((double)drBand["OffsetGap"]); }
                            if (!(drBand["ConstRange"] is DBNull)) { bConstantRange = ((bool)drBand["ConstRange"]); }
                            if (!(drBand["SpacingHoriz"] is DBNull)) { dblSpacingHoriz = ((double)drBand["SpacingHoriz"]); }
                            if (!(drBand["MinorHLines"] is DBNull)) { iMinorHLines = ((int)drBand["MinorHLines"]); }
                            if (!(drBand["SpacingVert"] is DBNull)) { dblSpacingVert = ((double)drBand["SpacingVert"]); }
                            if (!(drBand["MinorVLines"] is DBNull)) { iMinorVLines = ((int)drBand["MinorVLines"]); }
                            if (!(drBand["Dimension"] is DBNull)) { bool bGEDimension = ((bool)drBand["Dimension"]); }
                            if (!(drBand["StationValuesTop"] is DBNull)) { bStationValuesTop = ((bool)drBand["StationValuesTop"]); }
                            if (!(drBand["StationValuesBottom"] is DBNull)) { bStationValuesBottom = ((bool)drBand["StationValuesBottom"]); }
                            if (!(drBand["StationPlacement"] is DBNull)) { int iStationPlacementFileTest = ((int)drBand["StationPlacement"]); }
                            if (!(drBand["StationAlignment"] is DBNull)) { int iStationAlignmentFileTest = ((int)drBand["StationAlignment"]); }

                            // Bands are only added once a sheet group with at least one tile
                            // exists; before that the loop still reads every row but nothing is
                            // added to the tab control.
                            if (ShtGen != null) //if user clicks Import from Event Manager before they do Tile Generation, ShtGen is still null
                            {
                                if (ShtGen.MyGroup != null && ShtGen.MyGroup.pTiles.Count > 0)
                                {
                                    // Settings go to AddGraphBandX positionally, so the argument
                                    // order must match its parameter list exactly; several of
                                    // these flags share the type bool and would not fail to
                                    // compile if swapped.
                                    AddGraphBandX(bEventVisible, sEventDist,
                                                 bEventBubble, bConstantRange, dblBottomVal, dblVScale, dblOffsetGap, dblSpacingHoriz, iMinorHLines, dblSpacingVert, iMinorVLines, bUseSettingsFromProfile, bInvertYAxis,
                                                 bStationValuesTop, bStationValuesBottom, bGraphValuesTop, bGraphValuesBottom, dtBandView);
                                }
                            }
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining bands from loading and is only logged to the
                // progress box, not shown in a dialog.
                Globals.ProgressBox.WriteLine("Error loading Graph Band(s):  " + ex.Message, false);
            }
        }

        /// <summary>
        /// This function Populates the Surface-specific settings when the selected value
        /// of Surfaces is changed.
        /// </summary>
        private async void ReloadSurfaceSettings(ListBoxEdit lstbx)
        {
            // Nothing to reload until tile generation has created ShtGen.
            if (ShtGen == null) { return; }
            try
            {
                Group pGroup = null; //for null check on ShtGen.MyGroup
                #region Surface Settings

                // Walks up three StackPanel levels from the list box to reach the tab's
                // ScrollViewer; if the list box sits at a different depth, an 'as' cast yields
                // null and the next access throws into the outer catch.
                StackPanel tempStackpanel = lstbx.Parent as StackPanel;
                tempStackpanel = tempStackpanel.Parent as StackPanel;
                tempStackpanel = tempStackpanel.Parent as StackPanel;
                // A null parent here means the tab is not attached to the visual tree, so there is
                // nothing to update.
                if (tempStackpanel.Parent == null) {
                    return; }
                ScrollViewer svviewer = tempStackpanel.Parent as ScrollViewer;

                StackPanel spSettingsPanel = null;
                spSettingsPanel = svviewer.Content as StackPanel;
                // Children[3] then Children[1] of the settings panel holds the surface-specific
                // GroupBox at Children[1]; the same path is used in GraphEventVisibleChanged,
                // OptimizeGraphProperties and LoadFTSurfaces_From_lstbxSurfaces.
                StackPanel tempStackPanel2 = ((spSettingsPanel.Children[3] as StackPanel).Children[1] as StackPanel);

                GroupBox gbSurfaceSpecific = null;
                gbSurfaceSpecific = tempStackPanel2.Children[1] as GroupBox;

                ComboBoxEdit cmbEventType = null;


                // The surface-specific group is only usable when the list has surfaces; the
                // selected event type check below can disable it again.
                if (lstbx.Items.Count == 0 || ShtGen == null) { gbSurfaceSpecific.IsEnabled = false; }
                else { gbSurfaceSpecific.IsEnabled = true; }




                #region Get Selected BAND properties:  cmbEventType

                try
                {
                    // If no band is chosen in the event type combo box, the settings group is
                    // disabled and the method returns further down.
                    cmbEventType = GetComboBoxEdit_From_lstbxSurfaces(lstbx);
                    if (cmbEventType.SelectedIndex == -1)
                    {
                        gbSurfaceSpecific.IsEnabled = false;
                    }
                }
                catch (Exception ex2) { MessageBox.Show("Error getting your event band element from the template.  You may not have selected your Event Band or you may not have imported your Sheet Group", "Lightning NexGen"); }


                StackPanel spCommands = null; //gets the Render, etc., area of the panel.
                // Children[2] then Children[1] then Children[0] of the settings panel is the
                // command row; its fourth child is the button whose enabled state follows the
                // settings group.
                StackPanel tempStackpanel1 = ((spSettingsPanel.Children[2] as StackPanel).Children[1] as StackPanel);

                spCommands = tempStackpanel1.Children[0] as StackPanel;
                try
                {
                    (spCommands.Children[3] as System.Windows.Controls.Button).IsEnabled = gbSurfaceSpecific.IsEnabled;
                }
                catch (Exception ex1) { MessageBox.Show(ex1.Message); }


                // Stops here when the settings group ended up disabled, after the button has
                // already been synced to that state.
                if (gbSurfaceSpecific.IsEnabled == false) { this.Cursor = Cursors.Arrow; return; }

                #endregion


                this.Cursor = Cursors.Arrow;

                #region Get event band layout
                // A band name chosen in the combo box may not exist as an element in the current
                // layout, so lookup failures are shown as a message instead of ending the method.
                try //if the selected Event Type combobox does not exist in the Layout, the app will not crash.
                {
                    cmbEventType = GetComboBoxEdit_From_lstbxSurfaces(lstbx);
                    if (cmbEventType.SelectedIndex == -1)
                    {
                        this.Cursor = Cursors.Arrow;
                        return;
                    }
                    else //at least one band has been selected in Event Manager
                    {
                        Band mySelectedBand = cmbEventType.SelectedItem as Band;
                        // The layout element is found by the band's name, so the layout element
                        // name and Band.BandName must match.
                        Element pBandElement = ThisLayout.FindElement(mySelectedBand.BandName);

                        Envelope EnvBand = null;

                        // GetBounds is an ArcGIS Pro layout call that has to run on the QueuedTask
                        // thread; awaiting it returns control to the UI thread before the next
                        // steps run.
                        await QueuedTask.Run(() =>
                        {
                            //keeps track of the geometry of the event band.
                            EnvBand = pBandElement.GetBounds();
                    
                        });

                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Error getting your event band element from the template.  You may not have selected your Event Band or you may not have imported your Sheet Group.", "Lightning NexGen");
                }
                #endregion


                #region Get Vertical Scale

                try
                {
                    // The control getters below are called only for their exceptions; the returned
                    // controls are not kept, so each try block just reports a control that cannot
                    // be found in the tab.
                    GetSpinEditVScale_From_lstbxSurfaces(lstbx);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting Vertical Scale control", "Lightning NexGen");
                }

                #endregion


                #region Get Horiz Spacing

                try
                {
                    GetSpinEditHorizSpacing_From_lstbxSurfaces(lstbx);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting 2D Spacing control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                #endregion

                #region Get Bottom Value
                try
                {
                    GetSpinEditBottomValue_From_lstbxSurfaces(lstbx);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting Bottom Value control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }


                #endregion

                #region Get Offset Percentage

                try
                {
                    GetSpinEditOffsetPercentage_From_lstbxSurfaces(lstbx);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting Offset Percentage control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }


                #endregion

                #region Get Constant Range

                try
                {
                    GetCheckEditConstantRange_From_lstbxSurfaces(lstbx);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting Constant Range control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                #endregion

                #region Get Override Optimization
                try
                {
                    GetCheckEditOverride_From_lstbxSurfaces(lstbx);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error getting Override V. Scale Optimization control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                #endregion

                #region Check the sheet group
                try
                {
                    try
                    {
                        // The sheet group is checked last; a missing group is reported both in a
                        // dialog and in the progress box before returning.
                        pGroup = ShtGen.MyGroup;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("There was an issue loading sheet groups.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        Globals.ProgressBox.WriteLine("There was an issue loading sheet groups.", false);
                        GC.Collect();
                        return;
                    }

                    if (pGroup == null)
                    {
                        MessageBox.Show("There was an issue loading sheet groups.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        Globals.ProgressBox.WriteLine("There was an issue loading sheet groups.", false);
                        GC.Collect();
                        return;
                    }
                }
                catch (Exception ex)
                {
                }

                #endregion

                #endregion

            }
            catch (Exception ex)
            {
                // Catches failures from the fixed-index control walk and the awaited band lookup,
                // adding the inner exception message to the log when one is present.
                MessageBox.Show("Error populating elevation itm(s) from Surface/SurfDef itm in the project database:  " + ex.Message);
                Globals.ProgressBox.WriteLine("Error populating elevation itm(s) from Surface/SurfDef itm in the project database:  " + ex.Message, false);
                if (ex.InnerException != null)
                {
                    Globals.ProgressBox.WriteLine(ex.InnerException.Message, false);
                }
            }

            // The cursor is reset on every path that reaches the end, including after errors
            // caught above.
            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Handles the Visible check box of a band tab: the whole tab content is enabled or
        /// disabled with it, then the render button and settings group are enabled only while at
        /// least one surface is selected.
        /// </summary>
        public void GraphEventVisibleChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                DevExpress.Xpf.Editors.CheckEdit chkVisible = e.OriginalSource as DevExpress.Xpf.Editors.CheckEdit;

                // The check box's parent StackPanel sits directly in a DXTabItem whose content is
                // a ScrollViewer wrapping the tab's main StackPanel; all indexes below are
                // relative to that panel.
                StackPanel sp = (((chkVisible.Parent as StackPanel).Parent as DevExpress.Xpf.Core.DXTabItem).Content as ScrollViewer).Content as StackPanel;

                // IsChecked is nullable; casting it to bool throws if the check box is in the
                // indeterminate state, which is caught by the outer handler.
                sp.IsEnabled = (bool)chkVisible.IsChecked;

                GroupBox gb = ((sp.Children[3] as StackPanel).Children[1] as StackPanel).Children[1] as GroupBox;
                StackPanel spBand = ((sp.Children[2] as StackPanel).Children[1] as StackPanel).Children[0] as StackPanel;
                ListBoxEdit lstbx = ((sp.Children[2] as StackPanel).Children[3] as StackPanel).Children[1] as ListBoxEdit;
                try
                {
                    Button cmd = (spBand.Children[3] as Button);
                    // With no surface selected there is nothing to render, so the button and
                    // settings group are disabled even when the band itself is visible.
                    if (lstbx.SelectedItems.Count > 0)
                    {
                        cmd.IsEnabled = true;
                        gb.IsEnabled = true;
                    }
                    else
                    {
                        cmd.IsEnabled = false;
                        gb.IsEnabled = false;
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine(ex.Message);
                }

            }
            catch (Exception ex2)
            {
                Globals.ProgressBox.WriteLine(ex2.Message);
            }

            // Runs after both catch blocks so the cursor is reset even when the control walk
            // fails.
            this.Cursor = Cursors.Arrow;

        }
        

        /// <summary>
        /// Handles the optimize button: unless the override check box is checked, it resets the
        /// horizontal spacing and vertical scale to 0.01, computes a 2D spacing for the selected
        /// surfaces inside the band's layout bounds, then snaps the vertical spacing from the
        /// linear units per sheet.
        /// </summary>
        public async void OptimizeGraphProperties(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ShtGen != null)
                {
                    // Climbs four StackPanel levels from the clicked button to reach the tab's
                    // main panel, the same panel GraphEventVisibleChanged reaches through the
                    // DXTabItem.
                    StackPanel tempStackpanel = (((((sender as Button).Parent as StackPanel).Parent as StackPanel).Parent as StackPanel).Parent as StackPanel);
                    GroupBox gb = ((tempStackpanel.Children[3] as StackPanel).Children[1] as StackPanel).Children[1] as GroupBox;
                    Grid grdInMe = gb.Content as Grid;
                    StackPanel spRow1 = grdInMe.Children[0] as StackPanel;
                    StackPanel spRow2 = grdInMe.Children[1] as StackPanel;
                    // Row 1 of the settings grid holds the length X, length Y and height panels at
                    // children 3, 11 and 7, each with its SpinEdit as the third child.
                    StackPanel spAlignSheetHeight = (spRow1.Children[7] as StackPanel);
                    spRow2 = grdInMe.Children[1] as StackPanel;

                    StackPanel spAlignSheetLenX = (spRow1.Children[3] as StackPanel);
                    StackPanel spAlignSheetLenY = (spRow1.Children[11] as StackPanel);

                    SpinEdit numAlignSheetLenX = spAlignSheetLenX.Children[2] as SpinEdit;
                    SpinEdit numAlignSheetLenY = spAlignSheetLenY.Children[2] as SpinEdit;
                    SpinEdit numAlignSheetHeight = spAlignSheetHeight.Children[2] as SpinEdit;

                    ComboBoxEdit cmbEventType = null;
                    ListBoxEdit lstbx = ((tempStackpanel.Children[2] as StackPanel).Children[3] as StackPanel).Children[1] as ListBoxEdit;


                    try
                    {
                        // No band selected in the event type combo box means no layout element to
                        // measure, so the settings group is disabled and the method returns.
                        cmbEventType = GetComboBoxEdit_From_lstbxSurfaces(lstbx);
                        if (cmbEventType.SelectedIndex == -1)
                        {
                            gb.IsEnabled = false;
                            return;
                        }
                    }
                    catch (Exception ex2) { MessageBox.Show("Error getting your event band element from the template.  You may not have selected your Event Band or you may not have imported your Sheet Group.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information); }

                    StackPanel tempStackpanel1 = (tempStackpanel.Children[2] as StackPanel).Children[1] as StackPanel;

                    // The settings group may have been disabled elsewhere, for example by
                    // ReloadSurfaceSettings, in which case nothing is optimized.
                    if (gb.IsEnabled == false) { this.Cursor = Cursors.Arrow; return; }
                    this.Cursor = Cursors.Arrow;

                    SpinEdit numVerticalScale = null;
                    SpinEdit numHorizSpacing = null;
                    SpinEdit numBottomValue = null;
                    SpinEdit numOffsetPercentage = null;
                    SpinEdit numVerticalSpacing = null;
                    CheckEdit chkConstantRange = null;
                    CheckEdit chkFlipData = null;
                    CheckEdit chkOverrideOptimization = null;

                    try
                    {
                        chkOverrideOptimization = GetCheckEditOverride_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                    }

                    //nothing to optimize when the override event band optimization checkbox is checked
                    if (chkOverrideOptimization.IsChecked.GetValueOrDefault()) { return; }


                    #region Get Vertical Scale

                    try
                    {
                        numVerticalScale = GetSpinEditVScale_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Vertical Scale control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                    #endregion

                    #region Get Horiz Spacing

                    try
                    {
                        numHorizSpacing = GetSpinEditHorizSpacing_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting 2D Spacing control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                    #endregion

                    #region Get Bottom Value
                    try
                    {
                        numBottomValue = GetSpinEditBottomValue_From_lstbxSurfaces(lstbx); 
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Bottom Value control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                    #endregion

                    #region Get Offset Percentage
                    try
                    {
                        numOffsetPercentage = GetSpinEditOffsetPercentage_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Offset Percentage control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                    #endregion

                    #region Get Vertical Spacing
                    try
                    {
                        numVerticalSpacing = GetSpinEditVertSpacing_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Offset Percentage control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                    #endregion

                    #region Get Constant Range

                    try
                    {
                        chkConstantRange = GetCheckEditConstantRange_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Constant Range control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    #endregion

                    #region Get Override Optimization
                    try
                    {
                        chkOverrideOptimization = GetCheckEditOverride_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Override V. Scale Optimization control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    #endregion

                    #region Get FlipData

                    try
                    {
                        chkFlipData = GetCheckEditInvertYAxis_From_lstbxSurfaces(lstbx);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Override V. Scale Optimization control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }

                    #endregion

                    #region Get Offset Percentage

                    try
                    {
                        numOffsetPercentage = GetSpinEditOffsetPercentage_From_lstbxSurfaces(lstbx); 
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error getting Offset Percentage control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }


                    #endregion



                    //only go in here if they've unchecked the override event band optimization checkbox
                    if (chkOverrideOptimization.IsChecked == false)
                    {
                        #region optimize H & V graph properties

                        this.Cursor = Cursors.Wait;

                        try
                        {
                            List<Surface> lstSurfacesFT = LoadFTSurfaces_From_lstbxSurfaces(lstbx);
                            if (lstSurfacesFT.Count == 0) { return; }


                            //set bounds on spacings:  min and max values that are allowable
                            numHorizSpacing.MaxValue = decimal.MaxValue;
                            // The minimum is lowered to 0.01 before the value is set, since a
                            // SpinEdit clamps its value to its current bounds.
                            numHorizSpacing.MinValue = (decimal)(0.01);

                            numHorizSpacing.Value = (decimal)0.01;
                            numHorizSpacing.EditValue = 0.01;
                            // DoEvents pumps the message queue so the reset values are applied and
                            // shown before the longer calculation starts.
                            System.Windows.Forms.Application.DoEvents();

                            //set bounds on scale
                            numVerticalScale.MaxValue = decimal.MaxValue;
                            numVerticalScale.MinValue = (decimal)(0.01);
                            numVerticalScale.Value = (decimal)0.01;
                            numVerticalScale.EditValue = 0.01;
                            System.Windows.Forms.Application.DoEvents();

                            #region Load the data into the controls
                            string sBandName = "";
                            if (cmbEventType.SelectedIndex > -1)
                            {
                                sBandName = (cmbEventType.SelectedItem as Band).BandName;
                            }
                            else { return; }

                            // The band's layout element supplies the envelope that
                            // GetHorizontalSpacingWithoutMap fits the selected surfaces into.
                            Element pEventBandElement = ThisLayout.FindElement(sBandName);
                            Envelope pEventBandEnvelope = null;
                            // GetBounds must run on the ArcGIS Pro QueuedTask thread; the await
                            // brings execution back to the UI thread before the spin edits are
                            // written.
                            await QueuedTask.Run(() => pEventBandEnvelope = pEventBandElement.GetBounds());

                            int iSheetWidth = 0;
                            double dbl2DSpacing = 0;
                            // Bottom value, constant range, invert (flip) and offset percentage
                            // come from the tab's controls; iSheetWidth is passed by ref and may
                            // be set by the helper, and the returned spacing is written into the
                            // horizontal spacing control.
                            dbl2DSpacing = GetHorizontalSpacingWithoutMap(pEventBandEnvelope, (double)numBottomValue.Value, (bool)chkConstantRange.IsChecked, (bool)chkFlipData.IsChecked, (double)numOffsetPercentage.Value, ref iSheetWidth, lstSurfacesFT);

                            numHorizSpacing.Value = (decimal)(dbl2DSpacing);

                            #endregion

                            Globals.ProgressBox.WriteLine("Completed calculating Optimal Scale and 2D Spacing.", false);
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error calculating Optimal Scale and 2D Spacing:  " + ex.Message, false);
                        }

                        #endregion
                    }


                    #region  set the inital value of the graph sheet length in x
                    // The vertical spacing snap runs whenever the sheet group has positive linear
                    // units per sheet, even if the spacing calculation above failed and was only
                    // logged.
                    if (ShtGen.MyGroup.LinearUnitsPerSheet > 0)
                    {
                        // The value is read from the window's units-per-sheet control rather than
                        // from the group property tested above.
                        double dblLinearUnitsPerSheet = (double)numLinearUnitsPerSheet.Value; //units we chose via the slider
                        int iSnapToVal = 50;
                        if (dblLinearUnitsPerSheet > 0)
                        {
                            //if user units are in 'meters', we need to convert dblLinearUnitsPerSheet from meters to feet
                            if (bMetricProjectUnits == true)
                            {
                                // 3.28084 feet per meter, so the snap table below always works in
                                // feet; for example 300 m becomes about 984.25 ft.
                                dblLinearUnitsPerSheet = dblLinearUnitsPerSheet * 3.28084;
                            }

                            // The units per sheet are divided by 30 before RoundUpToNearestValue
                            // is applied with 5.0, and the result is rounded to an int. For
                            // example, if that gives 35 the snap value is 50, if it gives 100 the
                            // snap value is 100, and if it gives 850 it becomes 1000.
                            int iNumTemp = (int)Math.Round(GlobalFunctions.RoundUpToNearestValue(((dblLinearUnitsPerSheet) / 30.0), 5.0));
                            // Branches are tested in order and the first match wins; a result of 0
                            // or below matches none and keeps the default of 50.
                            if (iNumTemp > 0 & iNumTemp <= 5) { iSnapToVal = 5; }
                            else if (iNumTemp == 5 | iNumTemp == 10) { iSnapToVal = 10; }
                            else if (iNumTemp >= 15 && iNumTemp < 30) { iSnapToVal = 25; }
                            else if (iNumTemp >= 30 && iNumTemp < 70) { iSnapToVal = 50; }
                            else if (iNumTemp >= 70 && iNumTemp < 150) { iSnapToVal = 100; }
                            else if (iNumTemp >= 150 && iNumTemp < 200) { iSnapToVal = 200; }
                            else if (iNumTemp >= 200 && iNumTemp < 400) { iSnapToVal = 250; }
                            else if (iNumTemp >= 400 && iNumTemp < 800) { iSnapToVal = 500; }
                            else if (iNumTemp >= 800) { iSnapToVal = 1000; }

                            //set the vertical spacing based on the length per sheet
                            numVerticalSpacing.Value = (iSnapToVal);
                        }
                    }

                    #endregion

                }



            }
            catch (Exception ex) {
                // Any failure not handled by the inner blocks, including one thrown after the
                // await, ends up in this single dialog.
                MessageBox.Show(ex.Message);
            }

            this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Edit-value handler for a band tab's surface list box; it passes the list box on to
        /// ReloadSurfaceSettings.
        /// </summary>
        public void AnythingInSurfaces_From_lstbxSurfaces(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                ListBoxEdit lstbx = e.OriginalSource as ListBoxEdit;


                // ReloadSurfaceSettings is async void, so it returns to this handler at its first
                // await and its exceptions are not raised here; it reports its own errors instead.
                ReloadSurfaceSettings(lstbx);
            }
            catch (Exception ex6)
            {
                MessageBox.Show("An Error Occured Loading the FT Surface Data", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Collects the Surface objects stored in the Tag of each selected ListBoxEditItem. Returns
        /// null instead of an empty list when nothing is selected or an item cannot be read, so
        /// callers have to check for null before counting.
        /// </summary>
        private List<Surface> LoadFTSurfaces_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            this.Cursor = Cursors.Wait;
            // Order follows the list box's SelectedItems collection.
            List<Surface> lstSurfacesFT = new List<Surface>(); //surfaces currently selected in a specific grouplayer (may not have surfaces in it)
            try
            {
                // Navigates to the same surface-specific GroupBox as ReloadSurfaceSettings; a
                // change in the tab's layout makes this walk throw, which returns null.
                GroupBox gb = (((((((lstbx.Parent as StackPanel).Parent as StackPanel).Parent as StackPanel).Parent as ScrollViewer).Content as StackPanel).Children[3] as StackPanel).Children[1] as StackPanel).Children[1] as GroupBox;


                foreach (DevExpress.Xpf.Editors.ListBoxEditItem sbstrSelectedFT in lstbx.SelectedItems)
                {
                    // Each selected item must carry a Surface in its Tag; an item with some other
                    // Tag adds a null entry instead of failing.
                    Surface myRow = ((sbstrSelectedFT as System.Windows.UIElement) as System.Windows.FrameworkElement).Tag as Surface;
                    lstSurfacesFT.Add(myRow);
                }
            }
            catch (Exception ex)
            {
                this.Cursor = Cursors.Arrow;
                return null;
            }

            try
            {
                this.Cursor = Cursors.Arrow;
                // An empty selection falls through to the final null return below.
                if (lstSurfacesFT.Count > 0)
                {
                    return lstSurfacesFT;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting 2D Spacing control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            this.Cursor = Cursors.Arrow;
            return null;
        }


    }

}
