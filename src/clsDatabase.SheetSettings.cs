/*
 * Saves the settings on the main form's sheet-generation controls into the Defaults table, one
 * category per method, and records the chosen map, layout and map frame on the Project row. Most
 * Insert methods follow the same order. They delete the category's existing rows for the scope
 * picked by bIsSeed: rows with a NULL ProjID when true, rows for MainForm.ProjID otherwise. They
 * then open an updatable ADO recordset over Defaults on the project connection, pass each control
 * value as text to GlobalFunctions.InsertDefault, and close the recordset and connection in a
 * finally block. Exceptions raised inside the try blocks go to Globals.ProgressBox and are not
 * rethrown. The methods share only MainForm's controls, its ProjID and its cursor.
 */
using ADODB;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Editors;
using LightningNexGen.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using static LightningNexGen.wndAlignmentSheetGeneration;

namespace LightningNexGen
{
    public partial class clsDatabase
    {
        /// <summary>
        /// Saves the sheet layout options, then separately writes the selected map, layout template
        /// and map frame names onto the Project row. The first part writes rows only when
        /// MainForm.ShtGen exists. The second part runs either way, and its failures are dropped
        /// without a message.
        /// </summary>
        public void InsertSheetGroup(bool bIsSeed)
        {
            // The first finally block sets the cursor back to Arrow, before the Project updates
            // below run.
            MainForm.Cursor = System.Windows.Input.Cursors.Wait;

            // These deletes sit outside any try block, so an exception they raise is not caught in
            // this method. Clearing the category first keeps rows from an earlier save out of the
            // new set written below.
            if (bIsSeed == true)
            {
                GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Sheets' AND [ProjID] IS NULL", "");
            }
            else
            {
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Sheets' AND [ProjID] = " + MainForm.ProjID, "");
            }

            // Both ADO objects are created before the try so the finally block can test their
            // State even when Open fails.
            ADODB.Connection oADOConnection = new ADODB.Connection();
            ADODB.Recordset oADORecordset = new ADODB.Recordset();

            try
            {
                oADOConnection.Open(Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                // The unfiltered SELECT opens the whole Defaults table with a keyset cursor and
                // optimistic locking, which makes the recordset updatable. InsertDefault writes
                // through it.
                oADORecordset.Open(@"SELECT * FROM [Defaults]", oADOConnection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);


                if (MainForm.ShtGen is not null)
                {
                    // Math.Round defaults to banker's rounding, so 1250.5 becomes 1250 and 1251.5
                    // becomes 1252 before conversion to int. A value beyond int range throws
                    // OverflowException, which the catch below reports.
                    int linearFeetPerSheet = System.Convert.ToInt32(Math.Round(MainForm.ShtGen.MyGroup.LinearUnitsPerSheet));
                    // IsChecked is a nullable bool, and .Value throws InvalidOperationException
                    // when it is null. The catch then reports it, and none of the rows below are
                    // written.
                    bool bCorridorBuffer = MainForm.chkCorridorBuffer.IsChecked.Value;
                    // Convert.ToInt32 rounds a fractional value rather than truncating it.
                    int intCorridorBuffer = System.Convert.ToInt32(MainForm.numCorridorBuffer.Value);

                    // Scale is stored as the combo box's index rather than its text, so the saved
                    // value only means something while cboScale keeps the same item order.
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "Scale", Convert.ToString(MainForm.cboScale.SelectedIndex), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "LinearUnitsPerSheet", linearFeetPerSheet.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    // bCorridorBuffer is stored with bool.ToString, giving "True" or "False". The
                    // other flags here go through GlobalFunctions.booltostr. The (bool) cast on
                    // the next line throws on a null IsChecked, the same as .Value.
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "bCorridorBuffer", bCorridorBuffer.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "3DTiles", GlobalFunctions.booltostr((bool)MainForm.chk3DTiles.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "CorridorBuffer", intCorridorBuffer.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                    // SelectedIndex is -1 when no group is selected, and that -1 is saved as the
                    // text "-1".
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "iSelectedGroup", MainForm.cboSheetGroup.SelectedIndex.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    // The left and right radio states are stored as two separate rows rather than
                    // one choice value.
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "OffsetTilesLeft", GlobalFunctions.booltostr(MainForm.radOffsetTilesLeft.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "OffsetTilesRight", GlobalFunctions.booltostr(MainForm.radOffsetTilesRight.IsChecked.Value), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    // ToString formats a fractional offset with the current culture's decimal
                    // separator.
                    GlobalFunctions.InsertDefault(oADORecordset, "Sheets", "OffsetTilesBy", MainForm.numCorridorSide.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }

            }
            catch (Exception e)
            {
                // One failing InsertDefault call stops every later call in this block.
                Globals.ProgressBox.WriteLine("Error inserting Sheet defaults data:  " + e.Message, false);
            }
            finally
            {
                MainForm.Cursor = System.Windows.Input.Cursors.Arrow;
                // Closing is guarded by State so an object that never opened is not closed. The
                // recordset is closed before the connection it uses.
                if (oADORecordset.State == (int)ObjectStateEnum.adStateOpen)
                    oADORecordset.Close();

                if (oADOConnection.State == (int)ObjectStateEnum.adStateOpen)
                    oADOConnection.Close();
            }

            // Each Project update runs only when its combo box has a selection. Any exception
            // here, including a failed cast of SelectedItem, is caught and ignored with no
            // progress message.
            try
            {
                // Single quotes are doubled so the name stays inside the SQL string literal: a
                // name such as Bob's Map becomes 'Bob''s Map'. If Name is null, the ?. yields null
                // and the interpolation writes nothing, so the column is set to an empty string.
                if (this.MainForm.cboMapItem.SelectedIndex > -1)
                    GlobalFunctions.ExecuteCommand($"UPDATE [Project] SET [MXD] = '{((MyMapPrjItem)this.MainForm.cboMapItem.SelectedItem).Name?.Replace("'", "''")}' WHERE [ProjID] = {MainForm.ProjID}", "");

                if (this.MainForm.cboTemplatePane.SelectedIndex > -1)
                    GlobalFunctions.ExecuteCommand($"UPDATE [Project] SET [TemplatePath] = '{((MyLayoutPrjItem)this.MainForm.cboTemplatePane.SelectedItem).Name?.Replace("'", "''")}' WHERE [ProjID] = {MainForm.ProjID}", "");

                if (this.MainForm.cboMapFrame.SelectedIndex > -1)
                    GlobalFunctions.ExecuteCommand($"UPDATE [Project] SET [MapFrame] = '{((MyMapFrame)this.MainForm.cboMapFrame.SelectedItem).Name?.Replace("'", "''")}' WHERE [ProjID] = {MainForm.ProjID}", "");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves only the station text style name. When no style is selected, the delete still
        /// runs, which leaves no StationTextStyle row for the scope.
        /// </summary>
        public void InsertTextStyles(bool bIsSeed)
        {
            ADODB.Connection oADOConnection = new ADODB.Connection();
            ADODB.Recordset oADORecordset = new ADODB.Recordset();

            try
            {
                if (bIsSeed)
                {
                    // The seed delete is given Settings.Default.SeedConnectionString, while the
                    // project delete passes an empty string. The insert below always opens
                    // ProjectConnectionString.
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='TextStyles' AND [ProjID] IS NULL", Settings.Default.SeedConnectionString);
                }
                else
                {
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='TextStyles' AND [ProjID] = " + MainForm.ProjID, "");
                }


                oADOConnection.Open(Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                oADORecordset.Open(@"SELECT * FROM [Defaults]", oADOConnection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                // The TextStyle cast throws if the selected item is another type; the catch below
                // reports it.
                if (this.MainForm.cboTextStyleStations.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "TextStyles", "StationTextStyle", ((TextStyle)this.MainForm.cboTextStyleStations.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                // Update saves the recordset's pending changes for the current record to the
                // database.
                oADORecordset.Update();
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error inserting Sheet defaults data:  " + e.Message, false);
            }
            finally
            {
                // The cursor is set to Arrow here even though this method never sets Wait, so
                // calling it resets whatever cursor the caller had shown.
                MainForm.Cursor = System.Windows.Input.Cursors.Arrow;
                if (oADORecordset.State == (int)ObjectStateEnum.adStateOpen)
                    oADORecordset.Close();

                if (oADOConnection.State == (int)ObjectStateEnum.adStateOpen)
                    oADOConnection.Close();
            }
        }

        /// <summary>
        /// First collects revision and tagged-element entries from two list boxes into lists. It
        /// then writes the title block text and date fields, page number flags, revision table
        /// settings, and one row per revision and per tagged element.
        /// </summary>
        public void InsertTitleBlock(bool bIsSeed)
        {
            // The Arrow cursor is restored only at the end of the method, after the finally block.
            MainForm.Cursor = System.Windows.Input.Cursors.Wait;

            ADODB.Connection oADOConnection = new ADODB.Connection();
            ADODB.Recordset oADORecordset = new ADODB.Recordset();


            try
            {
                if (bIsSeed)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='TitleBlock' AND [ProjID] IS NULL", Settings.Default.SeedConnectionString);
                }
                else
                {
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='TitleBlock' AND [ProjID] = " + MainForm.ProjID, "");
                }


                oADOConnection.Open(Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                oADORecordset.Open(@"SELECT * FROM [Defaults]", oADOConnection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                // Each ListBoxItem's Content is cast to StackPanel, and each of its children is
                // cast to StackPanel by the foreach. Any other child type throws
                // InvalidCastException, and the inner catch then stops collecting. Revisions
                // already added are kept, and the rest of the title block is still saved.
                List<Revision> revisions = new List<Revision>();
                try
                {
                    foreach (System.Windows.Controls.ListBoxItem lstBxItem in this.MainForm.lstbxRevisions.Items)
                    {
                        Revision rev = new Revision();

                        StackPanel stackP = (StackPanel)lstBxItem.Content;
                        foreach (StackPanel spInsideStack in stackP.Children)
                        {
                            foreach (var uiEl in spInsideStack.Children)
                            {
                                // In DevExpress, DateEdit derives from TextEdit, so it passes this
                                // test and is picked out by its "date" tag. Each editor's Tag
                                // names the Revision field it fills. A null Tag makes ToString
                                // throw, which ends collection through the catch.
                                if (uiEl is TextEdit)
                                {
                                    TextEdit txtEd = (TextEdit)uiEl;
                                    if (txtEd.Tag.ToString() == "no")
                                    {
                                        rev.revNumber = txtEd.Text;
                                    }
                                    else if (txtEd.Tag.ToString() == "revision")
                                    {
                                        rev.revisionDescription = txtEd.Text;
                                    }
                                    else if (txtEd.Tag.ToString() == "date")
                                    {
                                        // DateTime is read instead of Text so the value is
                                        // formatted later with ToShortDateString.
                                        DateEdit dtEd = (DateEdit)uiEl;
                                        rev.revDate = dtEd.DateTime;
                                    }
                                    else if (txtEd.Tag.ToString() == "by")
                                    {
                                        rev.revBy = txtEd.Text;
                                    }
                                }
                            }
                        }

                        // A revision is added even when some of its editors were absent, and those
                        // fields stay unset.
                        revisions.Add(rev); // Add each revision as you go along...
                    }
                }
                catch (Exception e)
                {
                    Globals.ProgressBox.WriteLine("Could not add revisions:  " + e.Message, false);
                }


                List<TaggedElement> taggedElements = new List<TaggedElement>();
                try
                {
                    // Same nested StackPanel layout as the revisions, but reads ComboBoxEdit
                    // editors tagged "field" and "element".
                    foreach (System.Windows.Controls.ListBoxItem lstBxItem in this.MainForm.lstbxTaggedElements.Items)
                    {
                        TaggedElement tagEl = new TaggedElement();
                        StackPanel stackP = (StackPanel)lstBxItem.Content;
                        foreach (StackPanel spInsideStack in stackP.Children)
                        {
                            foreach (var uiEl in spInsideStack.Children)
                            {
                                if (uiEl is ComboBoxEdit)
                                {
                                    ComboBoxEdit cboxEd = (ComboBoxEdit)uiEl;
                                    if (cboxEd.Tag.ToString() == "field")
                                    {
                                        // SelectedItem.ToString throws NullReferenceException when
                                        // nothing is selected. The catch then ends collection,
                                        // keeping the elements gathered so far.
                                        tagEl.SheetField = cboxEd.SelectedItem.ToString();
                                    }
                                    else if (cboxEd.Tag.ToString() == "element")
                                    {
                                        tagEl.TagName = cboxEd.SelectedItem.ToString();
                                    }
                                }
                            }
                        }
                        taggedElements.Add(tagEl); // Add each tagEl as you go along...
                    }
                }
                catch (Exception e)
                {
                    Globals.ProgressBox.WriteLine("Could not add tagged elements:  " + e.Message, false);
                }


                // Text values are stored as typed, including empty strings.
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "CompanyName", this.MainForm.txtCompanyName.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "ClientName", this.MainForm.txtClientName.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "ProjectName", this.MainForm.txtProjectName.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "DrawnBy", this.MainForm.txtDrawnBy.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // ToShortDateString uses the current culture, so the stored date text follows the
                // machine's regional settings.
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "DrawnDate", this.MainForm.dateDrawn.DateTime.ToShortDateString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "CheckedBy", this.MainForm.txtCheckedBy.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "CheckedDate", this.MainForm.dateChecked.DateTime.ToShortDateString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "ApprovedBy", this.MainForm.txtApprovedBy.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "ApprovedDate", this.MainForm.dateApproved.DateTime.ToShortDateString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                // Page Number Formats
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "radPageNumberFormatPageOnly", GlobalFunctions.booltostr((bool)this.MainForm.radPageNumberFormatPageOnly.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // Each page-number radio button is stored as its own flag row. The (bool) casts
                // throw if IsChecked is null, and the outer catch reports it, skipping every row
                // after it.
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "radPageNumberFormatXofX", GlobalFunctions.booltostr((bool)this.MainForm.radPageNumberFormatXofX.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "radPageNumberFormatPageXofX", GlobalFunctions.booltostr((bool)this.MainForm.radPageNumberFormatPageXofX.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "radPageNumberFormatPageX", GlobalFunctions.booltostr((bool)this.MainForm.radPageNumberFormatPageX.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);


                // Insert Revision Table Settings
                GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "chkDrawRevisionsTable", GlobalFunctions.booltostr((bool)this.MainForm.chkDrawRevisionsTable.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // Revision table details are saved only when the table is enabled. Each combo is
                // saved only when it has a selection, so a cleared combo writes no row rather than
                // an empty value.
                if (this.MainForm.chkDrawRevisionsTable.IsChecked.Value == true)
                {
                    if (this.MainForm.cboTableRevisions.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "RevisionTable", this.MainForm.cboTableRevisions.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    if (this.MainForm.cboRevisionTableNumberField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "cboRevisionTableNumberField", this.MainForm.cboRevisionTableNumberField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    if (this.MainForm.cboRevisionTableCheckedByField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "cboRevisionTableCheckedByField", this.MainForm.cboRevisionTableCheckedByField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    if (this.MainForm.cboRevisionTableCheckedDateField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "cboRevisionTableCheckedDateField", this.MainForm.cboRevisionTableCheckedDateField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    if (this.MainForm.cboRevisionTableRevisionField.SelectedIndex > -1)
                    {
                        GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "cboRevisionTableRevisionField", this.MainForm.cboRevisionTableRevisionField.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }
                }



                // Each revision becomes one comma-joined string in the order number, description,
                // by, short date. Revision 2, "Issued for construction", by "AB" gives "2,Issued
                // for construction,AB," followed by the date. Every revision uses the same key,
                // "Revision", in list order.
                string rev2;
                foreach (Revision rereference in revisions)
                {
                    rev2 = rereference.revNumber + ",";
                    rev2 = rev2 + rereference.revisionDescription + ",";
                    rev2 = rev2 + rereference.revBy + ",";
                    rev2 = rev2 + rereference.revDate.ToShortDateString();

                    GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "Revision", rev2, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }



                // A tagged element becomes "field,name": field SheetNo with element PageText gives
                // "SheetNo,PageText". All of them share the key "TaggedElement".
                string tagEl2;
                foreach (TaggedElement tagElement in taggedElements)
                {
                    tagEl2 = tagElement.SheetField + ",";
                    tagEl2 = tagEl2 + tagElement.TagName;

                    GlobalFunctions.InsertDefault(oADORecordset, "TitleBlock", "TaggedElement", tagEl2, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }


                // Update saves the pending changes of the current record before the finally block
                // closes the recordset.
                oADORecordset.Update();
            }
            catch (Exception e)
            {
                // This catches failures outside the two collection loops, such as the deletes, the
                // connection open or any InsertDefault call. Inserts after the failing step are
                // not made.
                Globals.ProgressBox.WriteLine("Error inserting TitleBlock data:  " + e.Message, false);
            }
            finally
            {
                if (oADORecordset.State == (int)ObjectStateEnum.adStateOpen)
                    oADORecordset.Close();

                if (oADOConnection.State == (int)ObjectStateEnum.adStateOpen)
                    oADOConnection.Close();
            }

            // This runs after the catch has handled any exception from the try, so the cursor is
            // reset on both paths.
            MainForm.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Stores the Key of each selected SymbolStyleItem under a fixed setting name. A combo with
        /// no selection writes no row. The project delete here passes ProjectConnectionString
        /// explicitly.
        /// </summary>
        public void InsertSymbols(bool bIsSeed)
        {
            ADODB.Connection oADOConnection = new ADODB.Connection();
            ADODB.Recordset oADORecordset = new ADODB.Recordset();

            try
            {
                if (bIsSeed)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]= 'Symbols' AND [ProjID] IS NULL", Settings.Default.SeedConnectionString);
                }
                else
                {
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY] = 'Symbols' AND [ProjID] = {MainForm.ProjID}", Settings.Default.ProjectConnectionString);
                }


                oADOConnection.Open(Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                oADORecordset.Open(@"SELECT * FROM [Defaults]", oADOConnection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                // The symbol's Key is stored rather than its display text.
                if (MainForm.cboBreakLinesSymbol.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "Symbols", "BreakLinesSymbol", ((SymbolStyleItem)MainForm.cboBreakLinesSymbol.SelectedItem).Key, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                if (MainForm.cboProfileMajorLinesSymbol.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "Symbols", "MajorGridSymbol", ((SymbolStyleItem)MainForm.cboProfileMajorLinesSymbol.SelectedItem).Key, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                if (MainForm.cboProfileMinorLinesSymbol.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "Symbols", "MinorGridSymbol", ((SymbolStyleItem)MainForm.cboProfileMinorLinesSymbol.SelectedItem).Key, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                if (MainForm.cboDimensionsLinesSymbol.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "Symbols", "DimensionsSymbol", ((SymbolStyleItem)MainForm.cboDimensionsLinesSymbol.SelectedItem).Key, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                if (MainForm.cboLeadersLinesSymbol.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "Symbols", "LeaderLineSymbol", ((SymbolStyleItem)MainForm.cboLeadersLinesSymbol.SelectedItem).Key, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // Update saves the current record's pending changes before the recordset is
                // closed.
                oADORecordset.Update();

            }
            catch (Exception e)
            {
                // This reports a failure in the delete, open, cast or insert steps. Rows not yet
                // inserted are skipped.
                Globals.ProgressBox.WriteLine("Error inserting Graphics data:  " + e.Message, false);
            }
            finally
            {
                MainForm.Cursor = System.Windows.Input.Cursors.Arrow;
                if (oADORecordset.State == (int)ObjectStateEnum.adStateOpen)
                    oADORecordset.Close();

                if (oADOConnection.State == (int)ObjectStateEnum.adStateOpen)
                    oADOConnection.Close();
            }
        }

        /// <summary>
        /// Stores the surface feature drawing options. The drawing flags and justification indices
        /// are always written. The text style and point symbol are written only when selected.
        /// </summary>
        public void InsertSurfaceFeatures(bool bIsSeed)
        {
            ADODB.Connection oADOConnection = new ADODB.Connection();
            ADODB.Recordset oADORecordset = new ADODB.Recordset();

            try
            {
                if (bIsSeed)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='SurfaceFeatures' AND [ProjID] IS NULL", "");
                }
                else
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='SurfaceFeatures' AND [ProjID] = " + MainForm.ProjID, "");
                }


                oADOConnection.Open(Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                oADORecordset.Open(@"SELECT * FROM [Defaults]", oADOConnection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                // Draw Surface Features
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "DrawSurfaceFeatures", GlobalFunctions.booltostr((bool)MainForm.chkDrawSurfaceFeatures.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // The text style name and the symbol Key are stored only when their combo boxes
                // have a selection.
                if (MainForm.cboTextStyleSurfaceFeatures.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "TextStyle", ((TextStyle)MainForm.cboTextStyleSurfaceFeatures.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                if (MainForm.cboSuraceFeaturePointSymbol.SelectedIndex > -1)
                    GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "PointSymbol", ((SymbolStyleItem)MainForm.cboSuraceFeaturePointSymbol.SelectedItem).Key, "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // Justification is stored as SelectedIndex: "-1" when nothing is selected,
                // otherwise a position that depends on the combo's item order.
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "VerticalTextJustification", MainForm.cboSurfaceFeaturesTextJustificationV.SelectedIndex.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "HorizontalTextJustification", MainForm.cboSurfaceFeaturesTextJustificationH.SelectedIndex.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // The (bool) casts throw on a null IsChecked. The catch below then reports it, and
                // the later flags are not written.
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "DrawHorizontalText", GlobalFunctions.booltostr((bool)MainForm.chkSurfaceFeaturesDrawTextHorizontally.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "DrawTextLeaders", GlobalFunctions.booltostr((bool)MainForm.chkSurfaceFeaturesDrawTextLeaders.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "DrawPointSymbol", GlobalFunctions.booltostr((bool)MainForm.chkSurfaceFeaturesDrawPointSymbols.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(oADORecordset, "SurfaceFeatures", "DrawStations", GlobalFunctions.booltostr((bool)MainForm.chkSurfaceFeaturesDrawStations.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // Update saves the current record's pending changes to the database.
                oADORecordset.Update();

            }
            catch (Exception ex)
            {
                // Reports the first failing step. Rows after it for this category are not written.
                Globals.ProgressBox.WriteLine("Error inserting Surface Features settings:  " + ex.Message, false);
            }
            finally
            {
                MainForm.Cursor = System.Windows.Input.Cursors.Arrow;
                if (oADORecordset.State == (int)ObjectStateEnum.adStateOpen)
                    oADORecordset.Close();

                if (oADOConnection.State == (int)ObjectStateEnum.adStateOpen)
                    oADOConnection.Close();
            }
        }

        /// <summary>
        /// Deletes the Workspace rows for the scope chosen by bIsSeed. It opens no recordset and
        /// writes no new rows.
        /// </summary>
        public void InsertWorkspace(bool bIsSeed)
        {
            try
            {
                if (bIsSeed)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Workspace' AND [ProjID] IS NULL", Settings.Default.SeedConnectionString);
                }
                else
                {
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Workspace' AND [ProjID] = " + MainForm.ProjID, Settings.Default.ProjectConnectionString);
                }
            }
            catch (Exception e)
            {
                // Only a failure of the delete reaches this catch.
                Globals.ProgressBox.WriteLine("Error inserting Workspace data:  " + e.Message, false);
            }
        }
    }
}
