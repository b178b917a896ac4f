/*
 * Copies the current material, station-band, key-map and PI-table settings from the main form into
 * the [Defaults] table, one row per setting, grouped by category. The two methods share one
 * pattern: show a wait cursor, open an ADO connection and an updatable keyset recordset over
 * [Defaults], clear the old rows for their categories, then hand each setting to
 * GlobalFunctions.InsertDefault with the category, setting name and value as text. The bIsSeed
 * flag picks the scope: seed rows carry a NULL ProjID, and project rows carry MainForm.ProjID. Any
 * error is written to Globals.ProgressBox instead of being rethrown, and the finally blocks always
 * close what was opened and restore the arrow cursor.
 */
using System;
using ADODB;
using System.Windows.Input;

namespace LightningNexGen
{
    public partial class clsDatabase
    {
        /// <summary>
        /// Saves every setting in the Materials category. When bIsSeed is true it replaces the seed
        /// rows (ProjID NULL); otherwise it replaces the rows for the form's current project.
        /// Callers get no result and see no exception, so a failure can be noticed only in the
        /// progress box.
        /// </summary>
        public void InsertMaterial(bool bIsSeed)
        {
            // The wait cursor is set before the try block, so the finally block puts back the
            // arrow cursor both on success and after an error.
            MainForm.Cursor = Cursors.Wait;
            // The connection and recordset are created outside the try block so that the finally
            // block can test their State and close them, even if Open fails.
            Connection cnn = new ConnectionClass();
            Recordset rstRows = new RecordsetClass();
            try
            {
                // The project connection string comes from the application settings, so this
                // method writes to whichever database those settings name.
                cnn.Open(Properties.Settings.Default.ProjectConnectionString);
                // A keyset cursor with optimistic locking makes the recordset updatable.
                // InsertDefault needs this because it receives the recordset to add rows to.
                rstRows.Open("SELECT * FROM [Defaults]", cnn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                // This step clears the old Materials rows for the chosen scope, so the inserts
                // below replace settings instead of adding duplicates. The delete runs through
                // GlobalFunctions.ExecuteCommand, not through cnn.
                if (bIsSeed)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Materials' AND [ProjID] IS NULL");
                }
                else
                {
                    // ProjID is placed straight into the SQL text. For example, ProjID 42 gives
                    // "... AND [ProjID] = 42", which deletes only that project's Materials rows
                    // and leaves the seed rows alone.
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Materials' AND [ProjID] = {MainForm.ProjID}");
                }
                // Checkbox states are turned into text with booltostr, because every setting is
                // stored with the "TEXT" type. IsChecked is a nullable bool, so reading .Value on
                // an indeterminate box throws. Control then jumps to the catch block and the
                // remaining settings are not written.
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bDrawMaterials", GlobalFunctions.booltostr(MainForm.chkDrawMaterials.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bDrawBOMTable", GlobalFunctions.booltostr(MainForm.chkBOMTable.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // A combo box with nothing selected has SelectedIndex -1, and its setting is
                // skipped. Because the delete above has already run, that setting is simply
                // missing afterwards rather than stored as an empty value.
                if (MainForm.cboMaterialsBand.SelectedIndex > -1)
                {
                    // The selected item is cast to Band and only its BandName is stored, so the
                    // band is saved by name.
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "MaterialsBand", ((Band)MainForm.cboMaterialsBand.SelectedItem).BandName, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboTableBOM.SelectedIndex > -1)
                {
                    // For the BOM table and its column choices, the stored text is whatever
                    // ToString returns for the selected item.
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "BOMTableName", MainForm.cboTableBOM.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboBOMItemNum.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "ItemColumnName", MainForm.cboBOMItemNum.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboBOMDescription.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "DescriptionColumnName", MainForm.cboBOMDescription.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboBOMQty.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "QtyColumnName", MainForm.cboBOMQty.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboBOMUOM.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "UOMColumnName", MainForm.cboBOMUOM.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                // The following checkbox settings are written without any condition, so each one
                // gets a row every time this method runs.
                GlobalFunctions.InsertDefault(rstRows, "Materials", "AppendUOM", GlobalFunctions.booltostr(MainForm.chkAppendUOMToQuantity.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "DrawBubble", GlobalFunctions.booltostr(MainForm.chkBubbleAroundMatNum.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "DrawLeaders", GlobalFunctions.booltostr(MainForm.chkMaterialLeader.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The four placement and offset values are saved through Value.ToString(). They
                // are stored as text like the others.
                GlobalFunctions.InsertDefault(rstRows, "Materials", "LinearMaterialPlacement", MainForm.numLinearMaterialPlacement.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "PointMaterialPlacement", MainForm.numPointMaterialPlacement.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "LinearMaterialTextOffset", MainForm.numLinearMaterialTextOffset.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "PointMaterialTextOffset", MainForm.numPointMaterialTextOffset.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bMaterialsShowStations", GlobalFunctions.booltostr(MainForm.chkMaterialStationsShow.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bShowDimensionLines", GlobalFunctions.booltostr(MainForm.chkDrawDimensionLines.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bShowDimensionText", GlobalFunctions.booltostr(MainForm.chkDrawDimensionText.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bShowMaterialBreakLines", GlobalFunctions.booltostr(MainForm.chkMaterialDrawBreakLines.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bShowMaterialBreakLinesBottomToTop", GlobalFunctions.booltostr(MainForm.chkMaterialDrawMatchLines.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // This station placement value is written as text, in the same way as the other
                // numeric settings.
                GlobalFunctions.InsertDefault(rstRows, "Materials", "iStationPlacement", MainForm.numStationPlacement.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // This stores the selected index, not the item text. If nothing is selected, the
                // value "-1" is written.
                GlobalFunctions.InsertDefault(rstRows, "Materials", "iStationAlignment", MainForm.cboMaterialAlignmentStations.SelectedIndex.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bDoNotOverlapLabels", GlobalFunctions.booltostr(MainForm.chkMaterialNumbersNoOverlap.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bDoNotDrawMarkerSymbols", GlobalFunctions.booltostr(MainForm.chkNoPointSymbols.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "bNoMaterialDuplicateStations", GlobalFunctions.booltostr(MainForm.chkNoMaterialDuplicateStations.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "StationLeaders", GlobalFunctions.booltostr(MainForm.chkStationLeader.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "FlipSecondaryLabels", GlobalFunctions.booltostr(MainForm.chkFlipSecondaryLabels.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "Materials", "FlipSecondaryStations", GlobalFunctions.booltostr(MainForm.chkFlipSecondaryStations.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // Text styles are saved by TextStyleName, taken from a cast to TextStyle, and only
                // when something is selected.
                if (MainForm.cboTextStyleDimensionText.SelectedIndex > -1)
                {
                    // The last three text-style settings follow the same pattern: cast the
                    // selected item to TextStyle, store its name, and skip the setting when
                    // nothing is selected.
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "DimensionsTextStyle", ((TextStyle)MainForm.cboTextStyleDimensionText.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboTextStyleLinearMaterialText.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "LinearMaterialTextStyle", ((TextStyle)MainForm.cboTextStyleLinearMaterialText.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboTextStylePointMaterialText.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "Materials", "PointMaterialTextStyle", ((TextStyle)MainForm.cboTextStylePointMaterialText.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
            }
            catch (Exception ex)
            {
                // Any failure lands here, whether it happens while opening, deleting or inserting.
                // Rows inserted before the failure are not rolled back in this method.
                Globals.ProgressBox.WriteLine("Error inserting Materials defaults data:  " + ex.Message, false);
                // The finally block still runs after this return, so the cleanup below happens on
                // both the success path and the error path.
                return;
            }
            finally
            {
                // ADO State is an int bit mask, so it is compared with the adStateOpen value cast
                // to int. Close is called only on an open object, because the recordset may never
                // have been opened.
                if (rstRows.State == (int)ObjectStateEnum.adStateOpen)
                {
                    rstRows.Close();
                }
                // The connection is closed after the recordset. This order matches how the
                // recordset was opened on this connection.
                if (cnn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    cnn.Close();
                }
                MainForm.Cursor = Cursors.Arrow;
            }
        }
        /// <summary>
        /// Saves the PIOptions, KeyMapOptions and PITable categories in one pass, using the same
        /// seed and project scoping as InsertMaterial. The key-map block has its own error handler,
        /// so a key-map failure is logged and the PI table settings are still saved.
        /// </summary>
        public void InsertStationBandOptions(bool bIsSeed)
        {
            // The wait cursor is set here and is restored by the finally block at the end of the
            // method.
            MainForm.Cursor = Cursors.Wait;
            Connection cnn = new ConnectionClass();
            Recordset rstRows = new RecordsetClass();
            try
            {
                // The rows for all three categories are deleted before the connection and
                // recordset are opened here. The recordset therefore opens on a table that no
                // longer holds those rows.
                if (bIsSeed)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='PITable' AND [ProjID] IS NULL");
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='PIOptions' AND [ProjID] IS NULL");
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='KeyMapOptions' AND [ProjID] IS NULL");
                }
                else
                {
                    // Each category is deleted with its own statement. For ProjID 7 these become
                    // "... [CATEGORY]='PITable' AND [ProjID] = 7" and the same for PIOptions and
                    // KeyMapOptions.
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='PITable' AND [ProjID] = {MainForm.ProjID}");
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='PIOptions' AND [ProjID] = {MainForm.ProjID}");
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='KeyMapOptions' AND [ProjID] = {MainForm.ProjID}");
                }
                // The connection is opened only after the deletes have finished, unlike in
                // InsertMaterial.
                cnn.Open(Properties.Settings.Default.ProjectConnectionString);
                rstRows.Open("SELECT * FROM [Defaults]", cnn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                // The PI band is saved by name. The row is written only when a band is selected.
                if (MainForm.cboStationBand.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "PIOptions", "PIBand", ((Band)MainForm.cboStationBand.SelectedItem).BandName.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                if (MainForm.cboTextStylePIBand.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rstRows, "PIOptions", "PITextStyle", ((TextStyle)MainForm.cboTextStylePIBand.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                // The PI label and word-wrap flags are always written.
                GlobalFunctions.InsertDefault(rstRows, "PIOptions", "bDrawPILabels", GlobalFunctions.booltostr(MainForm.chkDrawPIs.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "PIOptions", "WordWrapAllText", GlobalFunctions.booltostr(MainForm.chkWordWrapPIs.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // Despite the b prefix, this setting stores the combo box's SelectedIndex as text,
                // so "-1" is written when nothing is selected.
                GlobalFunctions.InsertDefault(rstRows, "PIOptions", "bLeadersToBandEdgeLocaton", MainForm.cboBandEdgeLocation.SelectedIndex.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "PIOptions", "bStationLeadersToBandBottom", GlobalFunctions.booltostr(MainForm.chkStationLeadersToBandBottom.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The leader-line spacing and the minimum PI angle are stored as their
                // Value.ToString() text.
                GlobalFunctions.InsertDefault(rstRows, "PIOptions", "numStationSpaceLeaderLines", MainForm.numStationSpaceLeaderLines.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rstRows, "PIOptions", "numMinimumPI", MainForm.numMinimumPIAngle.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // KEY MAP
                try
                {
                    // Both tile colors are converted to int before any key-map row is written. If
                    // a conversion throws, no KeyMapOptions row is added at all. The colors are
                    // computed even when the key map is turned off.
                    int lTileInactive = GlobalFunctions.mediacolortoint(MainForm.clrInactiveTile.Color);
                    int lTileActive = GlobalFunctions.mediacolortoint(MainForm.clrActiveTile.Color);
                    // The bDrawKeyMap flag is always stored, so loading code can tell that the key
                    // map is turned off even when none of the detail rows below exist.
                    GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "bDrawKeyMap", GlobalFunctions.booltostr(MainForm.chkDrawOverviewMap.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    // The detail settings are written only when the key map is enabled. Otherwise
                    // they stay deleted.
                    if (MainForm.chkDrawOverviewMap.IsChecked.Value)
                    {
                        // The frame and map are stored by their Name, after casts to MyMapFrame
                        // and MyMapPrjItem. With no selection, SelectedItem is null and reading
                        // .Name throws. The inner catch then skips the remaining key-map rows, and
                        // any rows already inserted are kept.
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "KeyMapFrame", ((MyMapFrame)MainForm.cboKeyMapFrame.SelectedItem).Name, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "KeyMapMap", ((MyMapPrjItem)MainForm.cboKeyMap.SelectedItem).Name, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        // The tile colors are stored as decimal text of the int values that
                        // mediacolortoint computed above.
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "iColorInactiveTile", lTileInactive.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "iColorActiveTile", lTileActive.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "bDrawInactiveTiles", GlobalFunctions.booltostr(MainForm.chkDrawInactiveTiles.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        // The three radio-button states (zoom by percentage, constant scale,
                        // extent of centerline) are each saved as their own flag, next to their
                        // numeric values.
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "bZoomOutByPercentage", GlobalFunctions.booltostr(MainForm.radKeyMapZoomPercentage.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "KeyMapZoomOutPercent", MainForm.numKeyMapZoomOutBy.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "bConstantScale", GlobalFunctions.booltostr(MainForm.radKeyMapConstantScale.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "KeyMapConstantScale", MainForm.numKeyMapScale.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "bExtentOfCenterline", GlobalFunctions.booltostr(MainForm.radKeyMapExtentOfCenterline.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                        GlobalFunctions.InsertDefault(rstRows, "KeyMapOptions", "bRotateMapToCurrentPageAngle", GlobalFunctions.booltostr(MainForm.chkRotateMap.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    }
                }
                catch (Exception ex)
                {
                    // This handler covers only the key-map block. Execution then goes on to the PI
                    // table settings below, and this error does not reach the outer catch.
                    Globals.ProgressBox.WriteLine("Error inserting PIBandOptions defaults data:  " + ex.Message, false);
                }
                // The bDrawPITable flag is always written. The table and field choices are written
                // only when it is checked.
                GlobalFunctions.InsertDefault(rstRows, "PITable", "bDrawPITable", GlobalFunctions.booltostr(MainForm.chkDrawPITable.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The table choice and each field mapping are stored as the ToString text of the
                // selected item, and any combo box without a selection is skipped.
                if (MainForm.chkDrawPITable.IsChecked.Value)
                {
                    GlobalFunctions.InsertDefault(rstRows, "PITable", "bUseDMSinPITable", GlobalFunctions.booltostr(MainForm.chkPITableDMS.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(rstRows, "PITable", "bOnlyIncludePIs", GlobalFunctions.booltostr(MainForm.chkOnlyIncludePIs.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    if (MainForm.cboTablePI.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "PITable", MainForm.cboTablePI.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableStationField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "StationField", MainForm.cboPITableStationField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableDefAngleField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "DeflectionAngleField", MainForm.cboPITableDefAngleField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableLatitudeField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "LatitudeField", MainForm.cboPITableLatitudeField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableLongitudeField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "LongitudeField", MainForm.cboPITableLongitudeField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableNorthingField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "NorthingField", MainForm.cboPITableNorthingField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableEastingField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "EastingField", MainForm.cboPITableEastingField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                    if (MainForm.cboPITableTypeField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(rstRows, "PITable", "TypeField", MainForm.cboPITableTypeField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                }
                // Update is called on the recordset after the last InsertDefault call, so that any
                // pending edit on the recordset's current row is written.
                rstRows.Update();
            }
            catch (Exception ex)
            {
                // This message is the same as the key-map handler's message, so the log text alone
                // does not show which block failed. The outer failure skips every setting that had
                // not yet been inserted.
                Globals.ProgressBox.WriteLine("Error inserting PIBandOptions defaults data:  " + ex.Message, false);
                return;
            }
            finally
            {
                // This cleanup matches InsertMaterial: the recordset and connection are closed
                // only if open, then the arrow cursor is restored.
                if (rstRows.State == (int)ObjectStateEnum.adStateOpen)
                {
                    rstRows.Close();
                }
                if (cnn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    cnn.Close();
                }
                MainForm.Cursor = Cursors.Arrow;
            }
        }
    }
}
