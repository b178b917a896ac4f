/*
 * Finds the controls of a surface settings panel by walking a fixed visual tree from the surfaces
 * ListBoxEdit, and uses them in handlers that react to setting changes. Each getter climbs three
 * StackPanel parents from the list to a ScrollViewer. It then descends through hard-coded child
 * indexes, so any change to the panel layout makes the getters return null. When a spinner
 * changes, the change handler reloads the surface settings first and then, unless the panel is
 * overridden, computes the minimum vertical scale from the band envelope and the other spinners.
 * The text style methods bind Globals.AllTextStyles to the text style lists and combo boxes.
 */
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;
using Map = ArcGIS.Desktop.Mapping.Map;
using MapView = ArcGIS.Desktop.Mapping.MapView;
using System.Text.RegularExpressions;
using System.Data.Common;
using ADODB;
using Microsoft.VisualBasic;
using System.Text.Json;
using BSELicenseManagement;
using static LightningNexGen.GlobalFunctions;

namespace LightningNexGen {
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : DevExpress.Xpf.Core.ThemedWindow {

        // Sub to get the surface optimize button in the properties
        public System.Windows.Controls.Button GetOptimizeButton_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                // From the ScrollViewer's content StackPanel it goes to child 2, then child 1,
                // then child 0, and takes the Button at index 3.
                return (System.Windows.Controls.Button)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[2]).Children[1]).Children[0]).Children[3];
            }
            catch (System.Exception) { }
            // Any bad cast, out-of-range index or null parent inside the try is swallowed, so
            // callers get null instead of an exception.
            return null;
        }

        // Sub to get the spinner for the initial vertical scale of the graph
        public SpinEdit GetSpinEditVScale_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                // This path is shared by the spinner getters below it: content child 3, then child
                // 1, then child 1 is a GroupBox whose Content is a Grid. Grid child 0 holds row
                // StackPanels at odd indexes, with the spinner at index 2 of each row.
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                // The Grid's second child is also cast here, so if it is not a StackPanel this
                // getter returns null even when the spinner exists.
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 3 of the Grid's first StackPanel holds the vertical scale spinner.
                return (SpinEdit)((StackPanel)oStackPanel1.Children[3]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the horiz spacing textedit from surface list box control
        public SpinEdit GetSpinEditHorizSpacing_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 7 holds the horizontal spacing spinner.
                return (SpinEdit)((StackPanel)oStackPanel1.Children[7]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the vert spacing textedit from surface list box control
        public SpinEdit GetSpinEditVertSpacing_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 11 holds the vertical spacing spinner.
                return (SpinEdit)((StackPanel)oStackPanel1.Children[11]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the number of horiz lines for the horiz minor grid
        public SpinEdit GetSpinEditMinorHorizLines_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 9 holds the minor horizontal lines spinner.
                return (SpinEdit)((StackPanel)oStackPanel1.Children[9]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the number of vertical lines for the vert minor grid
        public SpinEdit GetSpinEditMinorVertLines_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 13 holds the minor vertical lines spinner.
                return (SpinEdit)((StackPanel)oStackPanel1.Children[13]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the spineditcontrol from surface list box control
        public SpinEdit GetSpinEditOffsetPercentage_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 5 holds the offset percentage spinner.
                return (SpinEdit)((StackPanel)oStackPanel1.Children[5]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the constant bottom elevation value for a surface
        public SpinEdit GetSpinEditBottomValue_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Row 1 holds both the bottom value spinner at index 2 and the constant range
                // checkbox at index 0 (see the next getter).
                return (SpinEdit)((StackPanel)oStackPanel1.Children[1]).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the constant range checkbox from the surface list box control group
        public CheckEdit GetCheckEditConstantRange_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                Grid oStackPanel3 = (Grid)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content;
                StackPanel oStackPanel1 = (StackPanel)oStackPanel3.Children[0];
                StackPanel oStackPanel2 = (StackPanel)oStackPanel3.Children[1];
                // Index 0 of row 1 is the checkbox that enables the bottom value spinner in
                // StopOptimizationFromSetConstantBottomValue.
                return (CheckEdit)((StackPanel)oStackPanel1.Children[1]).Children[0];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the overrdie checkbox from the surface list box control group
        public CheckEdit GetCheckEditOverride_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                // Same GroupBox as the spinner getters, but this control sits in its Header, a
                // StackPanel, at index 2 rather than in its Content.
                return (CheckEdit)((StackPanel)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Header).Children[2];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to get the checkbox to flip the y-axis values
        public CheckEdit GetCheckEditInvertYAxis_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                // This path differs from the others: content child 3, then child 3, then child 1
                // is a GroupBox. Its Content is a StackPanel whose child 0 is a Grid, and Grid
                // child 5 is a StackPanel with the checkbox at index 0.
                return (CheckEdit)((StackPanel)((Grid)((StackPanel)((GroupBox)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[3]).Children[1]).Content).Children[0]).Children[5]).Children[0];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to start\stop the optimization of the graph
        public void StopOptimizationFromCheckEditOverride(object sender, RoutedEventArgs e) {
            try {
                StackPanel oControl = (StackPanel)((StackPanel)((Grid)((GroupBox)((StackPanel)((CheckEdit)e.OriginalSource).Parent).Parent).Content).Children[0]).Children[5];
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show("An error occured in either stopping or restarting optimization of graph.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Sub to restart\stop the optimization of the graph when the full chart bottom value is null or not
        public void StopOptimizationFromSetConstantBottomValue(object sender, RoutedEventArgs e) {
            try {
                if (e.OriginalSource is CheckEdit) {
                    CheckEdit oChk = (CheckEdit)e.OriginalSource;
                    // Climbs from the checkbox through its row, the row stack, the Grid, the
                    // GroupBox and two more StackPanels to the ScrollViewer's content panel. It
                    // then goes down child 2, child 3, child 1 to the surfaces list, which is the
                    // reverse of the getters' upward walk.
                    ListBoxEdit lstbx = (ListBoxEdit)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((GroupBox)((Grid)((StackPanel)((StackPanel)oChk.Parent).Parent).Parent).Parent).Parent).Parent).Parent).Children[2]).Children[3]).Children[1];
                    System.Windows.Controls.Button btnOptimize = GetOptimizeButton_From_lstbxSurfaces(lstbx);
                    try {
                        // The bottom value spinner is enabled exactly when the checkbox is
                        // checked. IsChecked.Value throws on an indeterminate state, and a null
                        // getter result throws too.
                        GetSpinEditBottomValue_From_lstbxSurfaces(lstbx).IsEnabled = oChk.IsChecked.Value;
                    }
                    catch (Exception) {
                        // Returning here skips both the re-optimization and the cursor reset at
                        // the end of the method.
                        return;
                    }
                    // Passes the panel's optimize button as the sender with null event args. The
                    // button is null if its lookup failed.
                    OptimizeGraphProperties(btnOptimize, null);
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show("An error occured in either stopping or restarting optimization of graph.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Runs after success and after the error box, but not after the early return above.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        // Sub to get the combobox edit control of the editbandelement from the surface list box combox drop down control
        public ComboBoxEdit GetComboBoxEdit_From_lstbxSurfaces(ListBoxEdit lstbx) {
            try {
                // Content child 2, then child 1, then child 0 gives the panel that holds the band
                // combo box at index 1.
                return (ComboBoxEdit)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((System.Windows.Controls.ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[2]).Children[1]).Children[0]).Children[1];
            }
            catch (Exception ex) { }
            return null;
        }

        // Sub to reload the min range for 2 D preview entries
        public async void AnythingInSurfaces_From_SomeSpinEdit(object sender, EditValueChangedEventArgs e) {
            try {
                // Only e.OriginalSource is used, so the spinner must be the source of the event.
                SpinEdit oSpinEdit = (SpinEdit)e.OriginalSource;
                try {
                    // Uses the same upward walk as in StopOptimizationFromSetConstantBottomValue:
                    // spinner row, row stack, Grid, GroupBox, two StackPanels, content panel, then
                    // child 2, child 3, child 1 to reach the surfaces list.
                    StackPanel oStackPanel1 = (StackPanel)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((GroupBox)((Grid)((StackPanel)((StackPanel)oSpinEdit.Parent).Parent).Parent).Parent).Parent).Parent).Parent).Children[2]).Children[3];
                    ListBoxEdit lstbx = (ListBoxEdit)oStackPanel1.Children[1];
                    ComboBoxEdit oCmb = null;

                    // Reload
                    ReloadSurfaceSettings(lstbx);

                    // ReloadSurfaceSettings has already run at this point, so the reload happens
                    // even when the override checkbox is set and no range is computed.
                    try {
                        // Don't automatically calculate the minimum range since the surface is overridden
                        if (GetCheckEditOverride_From_lstbxSurfaces(lstbx).IsChecked == false) {
                            Element bndEl = null;
                            SpinEdit spnEditVScale = null;
                            try {
                                // The getter catches its own errors and returns null, so this
                                // catch does not fire on a missing combo box. A null oCmb instead
                                // throws at SelectedIndex and is caught silently below, leaving
                                // EnvBand null.
                                oCmb = GetComboBoxEdit_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception) {
                                System.Windows.MessageBox.Show("Error getting your event band element from the template.  You may not have selected your Event Band or you may not have imported your Sheet Group.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            Envelope EnvBand = null;
                            try {
                                // With no band selected, the method returns from the whole
                                // handler, which also skips the cursor reset at the end.
                                if (oCmb.SelectedIndex == -1) {
                                    return;
                                }
                                // The selected Band's name is used as the element name to look up
                                // in the current layout.
                                string str = ((Band)oCmb.SelectedItem).BandName;
                                bndEl = ThisLayout.FindElement(str);
                                // The cast to object forces a reference comparison with null,
                                // bypassing any == operator defined on the element type.
                                if (((object)bndEl) == null) {
                                    return;
                                }
                                // GetEnvelope runs inside QueuedTask.Run, the ArcGIS Pro worker
                                // thread. The await then resumes on the UI thread before the
                                // spinners are read. If reading fails, EnvBand stays null and is
                                // still passed to the calculation.
                                try {
                                    // Get the envelope
                                    await QueuedTask.Run(delegate () {
                                        // Make an envelope
                                        EnvBand = bndEl.GetEnvelope();
                                    });
                                }
                                catch (Exception) { }
                            }
                            catch (Exception) { }
                            try {
                                // Each lookup returns from the handler only if the getter itself
                                // throws. Since the getters return null instead, a missing control
                                // shows up later as a null dereference.
                                spnEditVScale = GetSpinEditVScale_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception ex) {
                                return;
                            }
                            // Horiz Spacing
                            SpinEdit spnEditHorizSpacing;
                            try {
                                spnEditHorizSpacing = GetSpinEditHorizSpacing_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception ex) {
                                return;
                            }
                            // Constant Baseline
                            SpinEdit spnEditBottomValue;
                            try {
                                spnEditBottomValue = GetSpinEditBottomValue_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception ex) {
                                return;
                            }
                            // Offset Percentage
                            SpinEdit spnEditOffsetPercentage;
                            try {
                                spnEditOffsetPercentage = GetSpinEditOffsetPercentage_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception ex) {
                                return;
                            }
                            // Vert Spacing
                            SpinEdit spnEditVertSpacing;
                            try {
                                spnEditVertSpacing = GetSpinEditVertSpacing_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception ex) {
                                return;
                            }
                            // Constant Range
                            CheckEdit chkEditConstantRange;
                            try {
                                chkEditConstantRange = GetCheckEditConstantRange_From_lstbxSurfaces(lstbx);
                            } catch (Exception ex) {
                                return;
                            }
                            // Invert Y Axis
                            CheckEdit chkInvertYAxis;
                            try {
                                chkInvertYAxis = GetCheckEditInvertYAxis_From_lstbxSurfaces(lstbx);
                            }
                            catch (Exception ex) {
                                return;
                            }

                            // The surfaces are loaded from the same list box, after
                            // ReloadSurfaceSettings has run.
                            List<Surface> ftSurfaces = null;
                            // Get the FT Surface, we'll need the surface here to get the the min elevation of the surface with the interval we want
                            ftSurfaces = LoadFTSurfaces_From_lstbxSurfaces(lstbx);
                            // Need the range for the 2D graph to start
                            double minRange = GetMinimumVerticalScale((double)spnEditHorizSpacing.Value, (double)spnEditBottomValue.Value, EnvBand, (bool)chkEditConstantRange.IsChecked, (bool)chkInvertYAxis.IsChecked, (double)spnEditOffsetPercentage.Value, ftSurfaces);
                            // The computed double is converted to decimal to become the new
                            // initial vertical scale of the graph.
                            spnEditVScale.Value = (decimal)minRange;
                        }
                    }
                    catch (Exception) {
                        // Reached on any failure inside the range calculation, including nulls
                        // from the getters.
                        System.Windows.MessageBox.Show("Error getting 2D Spacing control", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                } catch (Exception ex) {
                    // Raised when the upward walk from the spinner does not match the expected
                    // layout or ReloadSurfaceSettings throws.
                    System.Windows.MessageBox.Show("An Error Occured Getting the Control for the ListBox of Surface Data:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception ex) {
                // Catches a failed cast of OriginalSource to SpinEdit.
                System.Windows.MessageBox.Show("An Error Occured Loading the FT Surface Data", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Skipped by every return above, so the cursor is reset only when the handler runs to
            // its end or fails with an exception.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        // Sub to populate the listbox of all text styles from project
        private void PopulateTextStyleList() {
            try {
                // Binds the shared global collection itself, so this list and the combo boxes
                // below all point at the same Globals.AllTextStyles instance.
                lstbxTextStylesList.ItemsSource = Globals.AllTextStyles;
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show("Error Populating Text Styles List:  " + ex.Message);
            }
        }

        // Sub to load all of the text style controls with AllTextStyles
        private void LoadAllTextStyleControls() {
            try {
                // Load the ownership band text styles
                foreach (ListBoxEditItem lstbxItem in lstbxOwnershipBand.Items) {
                    // Each ownership band item's Content is a StackPanel whose child 2 holds the
                    // controls. Only ComboBoxEdits whose Tag reads "textstyle", ignoring case, get
                    // the styles. A combo box with a null Tag throws, which stops all remaining
                    // assignments in this method.
                    foreach (object oControl in ((StackPanel)((StackPanel)lstbxItem.Content).Children[2]).Children) {
                        if (oControl is ComboBoxEdit) {
                            ComboBoxEdit oCboTextStyles = (ComboBoxEdit)oControl;
                            if (oCboTextStyles.Tag.ToString().ToLower() == "textstyle") {
                                oCboTextStyles.ItemsSource = Globals.AllTextStyles;
                            }
                        }
                    }
                }

                // Load the crossing lines tab text style
                foreach (PageViewItem pgvwItem in npCrossingLayers.Items) {
                    // Each crossing layer page's Content is a ScrollViewer holding a Grid. Grid
                    // child 0, then child 4, gives the panel with the text style combo box at
                    // child 2, index 1.
                    StackPanel oStackPanel4 = (StackPanel)((StackPanel)((Grid)((System.Windows.Controls.ScrollViewer)pgvwItem.Content).Content).Children[0]).Children[4];
                    StackPanel oStackPaneling = (StackPanel)oStackPanel4.Children[0];
                    StackPanel oStackPaneling2 = (StackPanel)oStackPanel4.Children[2];
                    ComboBoxEdit oceControl = (ComboBoxEdit)oStackPaneling2.Children[1];
                    // As with the ownership items, the Tag check needs a non-null Tag.
                    if (oceControl.Tag.ToString().ToLower() == "textstyle") {
                        oceControl.ItemsSource = Globals.AllTextStyles;
                    }
                }

                // Stations band
                cboTextStyleStations.ItemsSource = Globals.AllTextStyles;
                // Elevations Band
                cboTextStyleElevations.ItemsSource = Globals.AllTextStyles;
                // Match Line Band
                cboTextStyleMatchLines.ItemsSource = Globals.AllTextStyles;
                // Ownership Text Band Distances
                cboTextStyleOwnershipDistance.ItemsSource = Globals.AllTextStyles;
                // Point of Intersection Text Band
                cboTextStylePIBand.ItemsSource = Globals.AllTextStyles;
                // Bearing\Distance Text Band
                cboTextStyleDimensionText.ItemsSource = Globals.AllTextStyles;
                // Linear Material Label Band
                cboTextStyleLinearMaterialText.ItemsSource = Globals.AllTextStyles;
                // Point Material Band
                cboTextStylePointMaterialText.ItemsSource = Globals.AllTextStyles;
                // Point Surface Features Band
                cboTextStyleSurfaceFeatures.ItemsSource = Globals.AllTextStyles;
            }
            catch (Exception ex) {
                // Any failure is only logged to the progress box, so the controls assigned before
                // the failure keep their new source and the rest keep their old one.
                Globals.ProgressBox.WriteLine("Error loading text style drop-down: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Rebinds the text style list from Globals.AllTextStyles. When that is null, the list is
        /// left empty rather than showing a stale collection.
        /// </summary>
        private void LoadTextStylesList() {
            try {
                // Clear it
                lstbxTextStylesList.ItemsSource = null;
                // ItemsSource is detached before the items are cleared, so the list is empty
                // whether or not a new source follows.
                lstbxTextStylesList.Items.Clear();

                // Reload
                if (Globals.AllTextStyles != null) {
                    // The global collection is bound by reference, so the list shows later changes
                    // to it only as far as that collection reports them.
                    lstbxTextStylesList.ItemsSource = Globals.AllTextStyles;
                }
            }
            catch (Exception ex) {
                // Errors are shown in a plain message box with no caption, unlike the other
                // handlers.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
