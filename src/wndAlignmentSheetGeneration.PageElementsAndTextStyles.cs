/*
 * Event handlers for one part of the alignment sheet generation window cover five areas: crossing
 * layers, north arrow docking, revision and tagged-element lists, layout table field pickers, and
 * text styles. The crossing layer handlers read each layer's settings from its tab, open an ADODB
 * connection with the project connection string, and pass both to ScanCrossingLayer. The text
 * style handlers keep the style selected in lstbxTextStylesList in step with the style editors.
 * Each editor change writes its value straight into that selected TextStyle and first clears its
 * IsReadingFromDB flag. Other handlers open the project or seed file through the shell, or reload
 * tile file and drawing names from the Sheet table after the sheet names dialog closes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using ADODB;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using LightningNexGen.Properties;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Color = System.Windows.Media.Color;
using Application = System.Windows.Application;
using Border = System.Windows.Controls.Border;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ColorConverter = System.Windows.Media.ColorConverter;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using Grid = System.Windows.Controls.Grid;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;
using TextBox = DevExpress.Xpf.Editors.TextEdit;
using Wpf = System.Windows.Forms;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using ProgressBar = DevExpress.Xpf.Editors.ProgressBarEdit;
using DevExpress.Data;
using System.Drawing;
using MessageBoxResult = System.Windows.MessageBoxResult;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using RadioButton = System.Windows.Controls.RadioButton;
using DevExpress.Xpf.WindowsUI;
using System.Windows.Controls.Primitives;
using DataRowView = System.Data.DataRowView;
using DataTable = System.Data.DataTable;

namespace LightningNexGen
{
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {
        #region Crossings Tab
        /// <summary>
        /// Removes the selected crossing layer tab after the user confirms. The layer's rows in the
        /// Layer table for the current ProjID are deleted first, and then the tab is removed from
        /// npCrossingLayers.
        /// </summary>
        private void cmdRemoveCL_Click(object sender, RoutedEventArgs e)
        {
            #region Remove Selected Crossing Layer
            // Clicking with no tab selected does nothing, so no dialog is shown.
            if (npCrossingLayers.SelectedItem == null)
            {
                return;
            }

            try
            {
                // The layer name is the Text of the TextBlock used as the tab header. It is used
                // only for the confirmation message.
                string strRemoveLayerName = (((npCrossingLayers.SelectedItem as PageViewItem).Header as TextBlock).Text as string);

                // The dialog's default result is No, so pressing Enter or closing the dialog
                // leaves the layer in place.
                if (
                    System.Windows.MessageBox.Show(
                        "Are you sure you want to remove Crossing Layer \"" + strRemoveLayerName + "\"?", "Remove Crossing Layer",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    try
                    {
                        #region Remove From Database

                        TextBlock ThisBlock = ((npCrossingLayers.SelectedItem as PageViewItem).Header as TextBlock);

                        // Single quotes in the layer name are doubled so the name stays one SQL
                        // string literal. A layer named O'Brien becomes 'O''Brien' in the WHERE
                        // clause.
                        string strDeleteCL = string.Format("DELETE FROM [Layer] WHERE [LayerName] = '{0}' AND [ProjID] = {1}", ThisBlock.Text.Replace("'", "''"), ProjID);

                        // The DELETE runs only when the header text is not exactly "New Crossing
                        // Layer". The tab is still removed from the control in either case.
                        if (ThisBlock.Text != "New Crossing Layer")
                        {
                            try
                            {
                                // i is never changed after this line, so the progress line below
                                // always reports the value 0.
                                int i = 0;

                                GlobalFunctions.ExecuteCommand(strDeleteCL, "");

                                Globals.ProgressBox.WriteLine("Total Records Deleted: " + i.ToString(), false);
                            }
                            catch (Exception ex)
                            {
                                // A failed delete is shown and logged, but execution then carries
                                // on, so the tab is still removed.
                                System.Windows.MessageBox.Show("Delete Layer / Events Failed!  " + ex.Message, "Lightning NexGen",
                                                   MessageBoxButton.OK, MessageBoxImage.Error);

                                Globals.ProgressBox.WriteLine("Delete Layer / Events Failed!  " + ex.Message, false);

                            }
                        }

                        // Removal is by SelectedIndex. The confirmation dialog is modal, so the
                        // selection is the same tab that was named in the question.
                        npCrossingLayers.Items.RemoveAt(npCrossingLayers.SelectedIndex);

                        // The loop keeps only the last item it visits, so the last remaining tab
                        // becomes selected. If no tabs remain, the selection is left as the
                        // control leaves it.
                        PageViewItem ThisPageItem2 = null;

                        foreach (PageViewItem ThisPageItem in npCrossingLayers.Items)
                        {
                            ThisPageItem2 = ThisPageItem;
                        }

                        if (ThisPageItem2 != null)
                        {
                            npCrossingLayers.SelectedItem = ThisPageItem2;
                        }

                    }
                    catch (Exception ex)
                    {
                        // Failures during removal or reselection are only logged. The outer catch
                        // shows a message box only for errors raised before or during the
                        // confirmation.
                        Globals.ProgressBox.WriteLine(ex.Message, false);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("There was an error removing the crossing layer: " + ex.Message);
            }
            #endregion
        }
        /// <summary>
        /// Scans only the crossing layer on the selected tab. It opens its own connection, runs the
        /// scan on the calling thread, and closes the connection afterwards.
        /// </summary>
        private void cmdScanCurrentCL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If no tab is selected, ThisTab is null and the header access throws. The outer
                // catch then writes a generic progress line.
                PageViewItem ThisTab = npCrossingLayers.SelectedItem as PageViewItem;
                TextBlock ThisBlock = (ThisTab.Header as TextBlock);

                // Tabs whose header is exactly "NEW CROSSING LAYER" are skipped, because no layer
                // has been defined on them yet.
                if (ThisBlock.Text != "NEW CROSSING LAYER")
                {
                    // GetCrossingLayerFromForm builds the layer settings from the tab's controls.
                    // A null result means there is nothing to scan.
                    CrossingLayer ThisLayer = GlobalFunctions.GetCrossingLayerFromForm(ThisTab);

                    if (ThisLayer != null)
                    {
                        ADODB.Connection ProjectDBC = new ADODB.ConnectionClass();

                        try
                        {
                            // A new ConnectionClass starts closed, so this check always opens it
                            // here.
                            if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                            {
                                ProjectDBC.Open(Settings.Default.ProjectConnectionString);
                            }

                            ScanCrossingLayer(ProjectDBC, ThisLayer);
                        }
                        catch (Exception ex)
                        {
                            // Only the layer name is shown. The exception text is not reported.
                            MessageBox.Show("Error Scanning Layer " + ThisBlock.Text, "Lightning NexGen",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        }



                        // The close runs after the try/catch, so the connection is closed whether
                        // the scan succeeded or failed.
                        if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        {
                            ProjectDBC.Close();
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Scanning Crossing Layer.", false);
            }
        }

        /// <summary>
        /// Scans every defined crossing layer in two phases. First it rebuilds the shared
        /// CrossingLayers list from all tabs. Then it scans each layer in turn on the ArcGIS Pro
        /// worker thread, over one shared connection.
        /// </summary>
        private async void cmdScanAllCL_Click(object sender, RoutedEventArgs e)
        {
            ADODB.Connection ProjectDBC = new ADODB.ConnectionClass();

            // Names are added here only after a layer's scan completes without an exception.
            List<string> lstCLScanned = new List<string>();

            // CrossingLayers is replaced with an empty collection, so only layers read from the
            // tabs in this call are scanned.
            CrossingLayers = [];

            try
            {
                // An exception while reading any tab stops the collection loop. Layers gathered
                // before that point are still scanned.
                foreach (PageViewItem ThisItem in npCrossingLayers.Items)
                {
                    TextBlock ThisBlock = ThisItem.Header as TextBlock;

                    if (ThisBlock.Text != "NEW CROSSING LAYER")
                    {
                        CrossingLayer ThisLayer = GlobalFunctions.GetCrossingLayerFromForm(ThisItem);

                        if (ThisLayer != null)
                        {
                            CrossingLayers.Add(ThisLayer);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error retreiving crossing / event layers.", false);
            }

            try
            {
                if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateClosed)
                {
                    ProjectDBC.Open(Settings.Default.ProjectConnectionString);
                }

                // Each await finishes one layer before the next starts, so scans never overlap on
                // the shared connection.
                foreach (CrossingLayer cl in CrossingLayers)
                {
                    if (cl != null && cl.LayerName != "NEW CROSSING LAYER")
                    {
                        try
                        {
                            // QueuedTask.Run runs ScanCrossingLayer on the ArcGIS Pro worker
                            // thread. That thread is where calls into the ArcGIS Pro core and
                            // mapping APIs have to be made.
                            await QueuedTask.Run(() =>
                            {
                                ScanCrossingLayer(ProjectDBC, cl);
                            });

                            lstCLScanned.Add(cl.LayerName);
                        }
                        catch (Exception ex)
                        {
                            // A failure in one layer shows this message and the loop moves on to
                            // the next layer. Failing to open the connection instead skips every
                            // layer and is only logged.
                            MessageBox.Show("Error scanning layer " + cl.LayerName + ".  See the progress logs for details.", "Lightning NexGen",
                                    MessageBoxButton.OK, MessageBoxImage.Error);
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error scanning crossing layers: " + ex.Message + ".", false);
            }

            try
            {
                // The connection is closed in a separate try, so a failure while scanning never
                // leaves it open.
                if (ProjectDBC.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    ProjectDBC.Close();
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error closing connection to project.", false);
            }
        }
        #endregion

        #region Other Sheet Details > North Arrow

        /// <summary>
        /// Docks the north arrow at the top-left. The four docking handlers differ only in the
        /// strings they set. sNAOffsetV and sNAOffsetH record the edges that the offsets are
        /// measured from, and the offset labels are rebuilt from them.
        /// </summary>
        public void cmdNATopLeft_click(object sender, RoutedEventArgs e)
        {
            try
            {
                cboNorthArrowDocking.Text = "Top-Left";
                sNAOffsetV = "Top";
                sNAOffsetH = "Left";
                // The labels are built from the fields just set. For Top-Left they read "Offset
                // From Top" and "Offset From Left".
                lblOffsetY.Content = "Offset From " + sNAOffsetV;
                lblOffsetX.Content = "Offset From " + sNAOffsetH;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Docks the north arrow at the top-right. Offsets are measured from the top and right
        /// edges, so the labels read "Offset From Top" and "Offset From Right".
        /// </summary>
        public void cmdNATopRight_click(object sender, RoutedEventArgs e)
        {
            try
            {
                cboNorthArrowDocking.Text = "Top-Right";
                sNAOffsetV = "Top";
                sNAOffsetH = "Right";
                lblOffsetY.Content = "Offset From " + sNAOffsetV;
                lblOffsetX.Content = "Offset From " + sNAOffsetH;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Docks the north arrow at the bottom-left. The vertical offset label becomes "Offset From
        /// Bottom" and the horizontal one "Offset From Left".
        /// </summary>
        public void cmdNABottomLeft_click(object sender, RoutedEventArgs e)
        {
            try
            {
                cboNorthArrowDocking.Text = "Bottom-Left";
                sNAOffsetV = "Bottom";
                sNAOffsetH = "Left";
                lblOffsetY.Content = "Offset From " + sNAOffsetV;
                lblOffsetX.Content = "Offset From " + sNAOffsetH;

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Docks the north arrow at the bottom-right. Both offsets are then measured from the
        /// bottom and right edges.
        /// </summary>
        public void cmdNABottomRight_click(object sender, RoutedEventArgs e)
        {
            try
            {
                cboNorthArrowDocking.Text = "Bottom-Right";
                sNAOffsetV = "Bottom";
                sNAOffsetH = "Right";
                lblOffsetY.Content = "Offset From " + sNAOffsetV;
                lblOffsetX.Content = "Offset From " + sNAOffsetH;

            }
            catch (Exception ex)
            {
            }
        }
        #endregion

        #region Drawing Revisions
        /// <summary>
        /// AddRevision does the work. Any exception it throws is shown to the user rather than only
        /// logged.
        /// </summary>
        private void cmdAddRevision_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddRevision();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error Adding Revision: " + ex.Message, "Lightning NexGen",
                   MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Removes only the selected revision entry. Clicking with nothing selected does nothing.
        /// </summary>
        private void cmdRemoveRevision_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxRevisions.SelectedItem != null)
            {
                lstbxRevisions.Items.Remove(lstbxRevisions.SelectedItem);
            }
        }

        /// <summary>
        /// Clears every revision entry at once, without asking for confirmation.
        /// </summary>
        private void cmdClearRevisions_Click(object sender, RoutedEventArgs e)
        {
            lstbxRevisions.Items.Clear();
        }

        /// <summary>
        /// AddTaggedElement does the work. Its errors are shown in an error dialog.
        /// </summary>
        private void cmdAddTaggedElement_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AddTaggedElement();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Error Adding Tagged Element Mapping: " + ex.Message, "Lightning NexGen",
                   MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Removes the selected tagged element mapping, if there is one.
        /// </summary>
        private void cmdRemoveTaggedElement_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxTaggedElements.SelectedItem != null)
            {
                lstbxTaggedElements.Items.Remove(lstbxTaggedElements.SelectedItem);
            }
        }

        /// <summary>
        /// Clears all tagged element mappings without asking for confirmation.
        /// </summary>
        private void cmdClearTaggedElement_Click(object sender, RoutedEventArgs e)
        {
            lstbxTaggedElements.Items.Clear();
        }



        #endregion

        #region Tag Parsing

        /// <summary>
        /// Refills the four revision field pickers with the columns of the table chosen in
        /// cboTableRevisions. GetLayoutColumnNames reads those columns from ThisLayout.
        /// </summary>
        private void cboTableRevisions_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                //Check SelectedIndex to ignore reset of the combo box
                if (cboTableRevisions.SelectedIndex > -1)
                {
                    // All four pickers are cleared before refilling, so columns from a table
                    // chosen earlier never remain. Each picker ends up with the same column list.
                    cboRevisionTableNumberField.Items.Clear();
                    cboRevisionTableRevisionField.Items.Clear();
                    cboRevisionTableCheckedByField.Items.Clear();
                    cboRevisionTableCheckedDateField.Items.Clear();
                    foreach (string ThisName in GlobalFunctions.GetLayoutColumnNames(cboTableRevisions.SelectedItem.ToString(), ThisLayout))
                    {
                        cboRevisionTableNumberField.Items.Add(ThisName);
                        cboRevisionTableRevisionField.Items.Add(ThisName);
                        cboRevisionTableCheckedByField.Items.Add(ThisName);
                        cboRevisionTableCheckedDateField.Items.Add(ThisName);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Refills the seven PI field pickers with the columns of the table chosen in cboTablePI,
        /// read from ThisLayout, in the same way as the revision pickers.
        /// </summary>
        private void cboTablePI_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                //Check SelectedIndex to ignore reset of the combo box
                if (cboTablePI.SelectedIndex > -1)
                {
                    // Every picker is cleared first, so each one then lists exactly the chosen
                    // table's columns in the order GetLayoutColumnNames returns them.
                    cboPITableDefAngleField.Items.Clear();
                    cboPITableNorthingField.Items.Clear();
                    cboPITableEastingField.Items.Clear();
                    cboPITableLatitudeField.Items.Clear();
                    cboPITableLongitudeField.Items.Clear();
                    cboPITableStationField.Items.Clear();
                    cboPITableTypeField.Items.Clear();

                    foreach (string ThisName in GlobalFunctions.GetLayoutColumnNames(cboTablePI.SelectedItem.ToString(), ThisLayout))
                    {
                        cboPITableDefAngleField.Items.Add(ThisName);
                        cboPITableNorthingField.Items.Add(ThisName);
                        cboPITableEastingField.Items.Add(ThisName);
                        cboPITableLatitudeField.Items.Add(ThisName);
                        cboPITableLongitudeField.Items.Add(ThisName);
                        cboPITableStationField.Items.Add(ThisName);
                        cboPITableTypeField.Items.Add(ThisName);
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region Text Styles

        /// <summary>
        /// Creates a new text style from the current editor values. The name comes from a modal
        /// input box, and nothing is created if that box is not confirmed.
        /// </summary>
        private void cmdAddNewTextStyle_Click(object sender, RoutedEventArgs e)
        {
            wndCustomInputBox ThisWindow = new wndCustomInputBox();

            ThisWindow.ShowInTaskbar = false;
            ThisWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ThisWindow.Owner = this;
            ThisWindow.ShowDialog();

            if (ThisWindow.DialogResultTrue)
            {
                // The numeric editors hold decimals, so their values are cast to double to match
                // TextStyle.
                double HaloSize = (double)numHaloSizeTextStyle.Value;

                // A WPF color is rebuilt as a System.Drawing.Color so ToArgb can pack it into one
                // int with alpha in the top byte. For example, opaque red (A 255, R 255, G 0, B 0)
                // becomes 0xFFFF0000, which is -65536 as a signed int.
                System.Drawing.Color TS1 = System.Drawing.Color.FromArgb(clrTextStyle.Color.A, clrTextStyle.Color.R, clrTextStyle.Color.G, clrTextStyle.Color.B);
                int fc = TS1.ToArgb();

                System.Drawing.Color HC1 = System.Drawing.Color.FromArgb(clrHaloTextStyle.Color.A, clrHaloTextStyle.Color.R, clrHaloTextStyle.Color.G, clrHaloTextStyle.Color.B);
                int hc = HC1.ToArgb();

                System.Drawing.Color HR1 = System.Drawing.Color.FromArgb(clrHotDogTextStyle.Color.A, clrHotDogTextStyle.Color.R, clrHotDogTextStyle.Color.G, clrHotDogTextStyle.Color.B);
                int hgc = HR1.ToArgb();

                System.Drawing.Color HR2 = System.Drawing.Color.FromArgb(clrHotDogFillTextStyle.Color.A, clrHotDogFillTextStyle.Color.R, clrHotDogFillTextStyle.Color.G, clrHotDogFillTextStyle.Color.B);
                int hgcf = HR2.ToArgb();

                bool hasHalo = (bool)chkHasHalo.IsChecked;
                bool HasHotDog = (bool)chkHasHotDog.IsChecked;

                // Arguments are positional. The halo color hc comes before the font color fc,
                // which differs from the order the colors are read above, so keep this order if
                // you edit the call.
                TextStyle ThisTS = new TextStyle(ThisWindow.txtInput.Text, cboFontSelector.DisplayText, (double)numSizeTextStyle.Value, (bool)chkIsBold.IsChecked, (bool)chkIsItalic.IsChecked,
                    (bool)chkIsUnderlined.IsChecked, HaloSize, (double)numHotDogSizeTextStyle.Value, hc, fc, hgc, (bool)chkFillHotDog.IsChecked, hgcf,
                    (bool)chkRoundingTextStyle.IsChecked, hasHalo, HasHotDog);
                // The new style is appended to the global list shared with the rest of the
                // program. Nothing is written to the database here.
                Globals.AllTextStyles.Add(ThisTS);

                // ItemsSource is assigned the same global collection again, so the list shows the
                // added entry.
                lstbxTextStylesList.ItemsSource = Globals.AllTextStyles;

                try
                {
                    // Selecting the new style loads its values back into the editors through the
                    // selection handler. A failure here is ignored, because the style has already
                    // been added.
                    lstbxTextStylesList.SelectedItem = ThisTS;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Deletes the selected style through DeleteTextStyleRecord and then reloads all text style
        /// controls. The style named "Default" can never be deleted from here.
        /// </summary>
        private void cmdDeleteTextStyle_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxTextStylesList.SelectedItem != null && ((TextStyle)lstbxTextStylesList.SelectedItem).TextStyleName != "Default")
            {
                TextStyle DeleteTextStyle = (TextStyle)lstbxTextStylesList.SelectedItem;

                DeleteTextStyleRecord(DeleteTextStyle);

                LoadAllTextStyleControls();
            }
        }

        /// <summary>
        /// Renames the selected style in memory. The input box opens with the current name already
        /// selected, so typing replaces it. With nothing selected, the cast gives null, and the
        /// resulting exception is swallowed.
        /// </summary>
        private void cmdRenameTextStyle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextStyle ThisTS = (TextStyle)lstbxTextStylesList.SelectedItem;

                wndCustomInputBox ThisWindow = new wndCustomInputBox();

                ThisWindow.ShowInTaskbar = false;
                ThisWindow.lblCommand.Content = "Rename Text Style '" + ThisTS.TextStyleName + "' to:";
                ThisWindow.txtInput.Text = ThisTS.TextStyleName;
                ThisWindow.txtInput.SelectAll();
                ThisWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                ThisWindow.Owner = this;
                ThisWindow.ShowDialog();

                if (ThisWindow.DialogResultTrue)
                {
                    // The flag is cleared before the new name is assigned, the same order every
                    // editor handler below uses.
                    ThisTS.IsReadingFromDB = false;
                    ThisTS.TextStyleName = ThisWindow.txtInput.Text;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the selected style's values into all of the editors, and enables Delete and
        /// Rename once a style is selected. Nothing changes when the selection index is -1.
        /// </summary>
        private void lstTextStylesList_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                #region Load Selected Text Style
                TextStyle ThisTS = (TextStyle)lstbxTextStylesList.SelectedItem;

                if (lstbxTextStylesList.SelectedIndex > -1)
                {
                    cmdDeleteTextStyle.IsEnabled = true;
                    cmdRenameTextStyle.IsEnabled = true;

                    string sFont = ThisTS.FontName;

                    try
                    {
                        // FontFamilyConverter turns the stored font name into a FontFamily for the
                        // selector. If that fails, a progress line is written and the other fields
                        // are still loaded.
                        var converter = new FontFamilyConverter();

                        System.Windows.Media.FontFamily thisFont = (System.Windows.Media.FontFamily)converter.ConvertFromString(sFont);

                        cboFontSelector.SelectedItem = thisFont;
                    }
                    catch (Exception)
                    {
                        Globals.ProgressBox.WriteLine("Could not select font " + sFont, false);
                    }

                    chkIsBold.IsChecked = ThisTS.Bold;
                    chkIsItalic.IsChecked = ThisTS.Italic;
                    chkIsUnderlined.IsChecked = ThisTS.Underline;

                    // Stored colors are packed ARGB ints. mediacolorfromint turns them back into
                    // WPF colors for the color editors.
                    clrTextStyle.Color = GlobalFunctions.mediacolorfromint(ThisTS.FontColor);
                    clrHaloTextStyle.Color = GlobalFunctions.mediacolorfromint(ThisTS.HaloColor);
                    clrHotDogTextStyle.Color = GlobalFunctions.mediacolorfromint(ThisTS.HotDogColor);
                    clrHotDogFillTextStyle.Color = GlobalFunctions.mediacolorfromint(ThisTS.HotDogFillColor);

                    // TextStyle keeps sizes as doubles, but the editors take decimals, hence the
                    // casts.
                    numSizeTextStyle.Value = (decimal)ThisTS.FontSize;
                    numHaloSizeTextStyle.Value = (decimal)ThisTS.HaloSize;
                    numHotDogSizeTextStyle.Value = (decimal)ThisTS.HotDogSize;

                    chkHasHalo.IsChecked = ThisTS.Halo;
                    chkHasHotDog.IsChecked = ThisTS.HotDog;
                    chkRoundingTextStyle.IsChecked = ThisTS.HotDogRounded;
                    chkFillHotDog.IsChecked = ThisTS.FillHotDog;

                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any other failure while loading, such as a bad value in a stored style, is shown
                // as a warning.
                System.Windows.MessageBox.Show("Error: " + ex.Message, "Lightning NexGen",
                   MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
            }
        }

        /// <summary>
        /// Writes the halo color editor's value into the selected style as a packed ARGB int. It
        /// does nothing when no style is selected.
        /// </summary>
        private void clrHaloTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;

                    System.Drawing.Color HC1 = System.Drawing.Color.FromArgb(clrHaloTextStyle.Color.A, clrHaloTextStyle.Color.R, clrHaloTextStyle.Color.G, clrHaloTextStyle.Color.B);
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HaloColor = HC1.ToArgb();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stores the hot dog outline color of the selected style, packed in the same ARGB form
        /// used when a style is created.
        /// </summary>
        private void clrHotDogTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;

                    System.Drawing.Color HR1 = System.Drawing.Color.FromArgb(clrHotDogTextStyle.Color.A, clrHotDogTextStyle.Color.R, clrHotDogTextStyle.Color.G, clrHotDogTextStyle.Color.B);
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HotDogColor = HR1.ToArgb();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stores the font color of the selected style as an ARGB int, converted in the same way as
        /// in cmdAddNewTextStyle_Click.
        /// </summary>
        private void clrTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    System.Drawing.Color fc1 = System.Drawing.Color.FromArgb(clrTextStyle.Color.A, clrTextStyle.Color.R, clrTextStyle.Color.G, clrTextStyle.Color.B);
                    ((TextStyle)lstbxTextStylesList.SelectedItem).FontColor = fc1.ToArgb();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stores the hot dog fill color of the selected style as an ARGB int.
        /// </summary>
        private void clrHotDogFillTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;

                    System.Drawing.Color HR2 = System.Drawing.Color.FromArgb(clrHotDogFillTextStyle.Color.A, clrHotDogFillTextStyle.Color.R, clrHotDogFillTextStyle.Color.G, clrHotDogFillTextStyle.Color.B);
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HotDogFillColor = HR2.ToArgb();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the halo size into the selected style, converting the editor's decimal to double.
        /// </summary>
        private void numHaloSizeTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HaloSize = (double)numHaloSizeTextStyle.Value;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the font size into the selected style as a double.
        /// </summary>
        private void numSizeTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).FontSize = (double)numSizeTextStyle.Value;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the hot dog size into the selected style as a double.
        /// </summary>
        private void numHotDogSizeTextStyle_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HotDogSize = (double)numHotDogSizeTextStyle.Value;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The value is read from IsChecked rather than assumed true, so the same handler gives the
        /// right value if it is also raised on uncheck.
        /// </summary>
        private void chkFillHotDog_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).FillHotDog = (bool)chkFillHotDog.IsChecked;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets whether the selected style's hot dog is rounded, taken from the check box's current
        /// state.
        /// </summary>
        private void chkRoundingTextStyle_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HotDogRounded = (bool)chkRoundingTextStyle.IsChecked;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets whether the selected style draws a halo, taken from the check box's current state.
        /// </summary>
        private void chkHasHalo_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).Halo = (bool)chkHasHalo.IsChecked;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets whether the selected style draws a hot dog, taken from the check box's current
        /// state.
        /// </summary>
        private void chkHasHotDog_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).HotDog = (bool)chkHasHotDog.IsChecked;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Stores the selector's displayed text as the font name. The selection handler later
        /// converts that name back into a FontFamily.
        /// </summary>
        private void cboFontSelector_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {

            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).FontName = cboFontSelector.Text;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets the selected style's italic flag from the check box state.
        /// </summary>
        private void chkIsItalic_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).Italic = (bool)chkIsItalic.IsChecked;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets the selected style's underline flag from the check box state.
        /// </summary>
        private void chkIsUnderlined_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).Underline = (bool)chkIsUnderlined.IsChecked;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sets the selected style's bold flag from the check box state.
        /// </summary>
        private void chkIsBold_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lstbxTextStylesList.SelectedItem != null)
                {
                    ((TextStyle)lstbxTextStylesList.SelectedItem).IsReadingFromDB = false;
                    ((TextStyle)lstbxTextStylesList.SelectedItem).Bold = (bool)chkIsBold.IsChecked;
                }
            }
            catch (Exception) { }
        }

        #endregion

        #region General Project Tab
        /// <summary>
        /// UseShellExecute makes the operating system open the project path with whatever
        /// application is registered for it. A missing file or an empty path lands in the catch,
        /// which both shows and logs the failure.
        /// </summary>
        private void cmdOpenProject_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string ProjectPath = txtProject.Text;

                ProcessStartInfo startInfo = new ProcessStartInfo(ProjectPath)
                {
                    FileName = ProjectPath,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Could not open " + txtProject.Text + ".", "Lightning NexGen",
                                                       MessageBoxButton.OK, MessageBoxImage.Error);

                Globals.ProgressBox.WriteLine("Could not open " + txtProject.Text + ".  " + ex.Message, false);
            }
        }

        /// <summary>
        /// Opens the seed file through the shell in the same way, reporting failures to both the
        /// user and the progress log.
        /// </summary>
        private void cmdOpenSeed_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(txtSeedFile.Text)
                {
                    FileName = txtSeedFile.Text,
                    UseShellExecute = true
                };

                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Could not open " + txtSeedFile.Text + ".", "Lightning NexGen",
                                                        MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Could not open " + txtSeedFile.Text + ".  " + ex.Message, false);
            }
        }
        #endregion

        #region Edit Sheet Names

        /// <summary>
        /// Opens the sheet names dialog for the imported group, then copies each sheet's built file
        /// name and drawing number text from the Sheet table onto the matching tile in
        /// ShtGen.MyGroup.pTiles. It ends by refreshing the tile grid.
        /// </summary>
        private void cmdEditFormatFileNames_Click(object sender, RoutedEventArgs e)
        {
            // ShtGen is only set once a sheet group has been imported. Without it there are no
            // tiles to update, so the method stops after the message.
            if (ShtGen == null)
            {
                System.Windows.MessageBox.Show("Please import your sheet group before attempting to edit file names.", "Lightning NexGen",
                                                        MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }
            else
            {
                // The dialog is modal, so the Sheet rows are read only after it closes, when any
                // edits have been saved.
                new wndSheetNames()
                {
                    GroupID = ShtGen.MyGroup.GroupID,
                    ProjID = ProjID,
                    AID = AID,
                    Owner = this,
                    sProject = sProject,
                    sAlignmentName = sAlignmentName,
                    sFormatStation = LNXProj.StationFormat,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }

            // The query uses this window's GroupID field, and each row's SID identifies the sheet.
            System.Data.DataTable dtSheets = GlobalFunctions.QueryDataTable($"SELECT * FROM [Sheet] WHERE [GroupID] = {GroupID}");

            try
            {
                foreach (DataRow SheetDR in dtSheets.Rows)
                {
                    int SheetID = (int)SheetDR["SID"];

                    // Only the first tile with a matching SID is used. If no tile matches,
                    // MatchTile stays null and the assignment below throws. The catch then absorbs
                    // it, and the rest of the rows are not processed.
                    IEnumerable<Tile> ThisTile = ShtGen.MyGroup.pTiles.Where((Tile c) => c.SID == SheetID);
                    Tile MatchTile = null;
                    foreach (Tile t in ThisTile)
                    {
                        MatchTile = t;
                        break;
                    }

                    // DataRow values are turned into text with ToString, so a database null
                    // becomes an empty string.
                    MatchTile.sFileName = SheetDR["BuiltFile"].ToString();
                    MatchTile.sDrawingName = SheetDR["DrawingNumberText"].ToString();
                }
            }
            catch (Exception) { }

            try
            {
                // The grid is refreshed even if the update loop stopped early, so it shows
                // whatever names were applied.
                RefreshGridViewTiles();
            }
            catch (Exception) { }
        }

        #endregion
    }


}
