/*
 * Replaces the current project's summary table definitions with what the summary-table pages of
 * the main window currently hold. InsertSummaryTables first deletes the project's CustomTables
 * rows. Unless it is seeding, it then reads every page's controls into CustomTable objects and
 * writes one CustomTables row per object, plus one CTAttributes row per mapped field, linked by
 * the new row's CTID. It relies on shared MainForm state (ProjID, PIPELINEID, the page view and
 * the cursor) and reports errors through message boxes and the progress box instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LightningNexGen
{
    public partial class clsDatabase
    {

        /// <summary>
        /// When bIsSeed is true, only the delete runs, so the project is left with no CustomTables
        /// rows.
        /// </summary>
        public void InsertSummaryTables(bool bIsSeed)
        {
            // The wait cursor is reset to the arrow both on the success path and in the outer
            // finally, so every exit restores it.
            MainForm.Cursor = System.Windows.Input.Cursors.Wait;
            ADODB.Connection cnADO = new ADODB.Connection();
            ADODB.Recordset rs = new ADODB.Recordset();
            ADODB.Recordset rsctablefields = new ADODB.Recordset();

            // ProjID is inserted straight into the SQL text, so the delete is scoped to the open
            // project only.
            string sqlstr = $"DELETE FROM [CustomTables] WHERE [ProjID] = {MainForm.ProjID}";

            try
            {
                GlobalFunctions.ExecuteCommand(sqlstr, "");
            }
            catch (Exception ex)
            {
                // A failed delete is only shown to the user; the method still goes on to insert,
                // so old and new rows may coexist.
                MessageBox.Show("Delete Custom Tables Failed!  " + ex.Message);
            }

            //Read the summary tables from the page view and write them to the project's table
            try
            {



                // Returning here still runs the outer finally, whose State checks skip the
                // recordsets and connection that were never opened.
                if (bIsSeed == true)
                    return;

                cnADO.Open($"{LightningNexGen.Properties.Settings.Default.ProjectConnectionString}");
                // Only one row is selected because this recordset serves just as an updatable
                // keyset cursor for AddNew; the fetched row itself is never read.
                rs.Open("SELECT top 1 * FROM [CustomTables]", cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);
                rsctablefields.Open("SELECT * FROM [CTAttributes]", cnADO, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic);

                List<CustomTable> lstCTs = [];

                // Each page's Content is cast to ucCustomTable, so any page holding other content
                // throws and lands in the outer catch before anything is written.
                foreach (DevExpress.Xpf.WindowsUI.PageViewItem item in MainForm.npSummaryTables.Items)
                {
                    CustomTable ct = new()
                    {
                        MapTableName = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboMapTables).SelectedItem?.ToString(),
                        LayoutTableName = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboTemplateTables).SelectedItem?.ToString(),
                        BeginMeasureField = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboFromStation).SelectedItem?.ToString(),
                        EndMeasureField = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboToStation).SelectedItem?.ToString(),
                        AddKeyField = (bool)((ucCustomTable)item.Content).chkAddKeyField.IsChecked,
                        SortByField = (bool)((ucCustomTable)item.Content).chkSortField.IsChecked,
                        SortFieldName = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboSortField).SelectedItem?.ToString(),
                        UniqueRowsOnly = (bool)((ucCustomTable)item.Content).chkLabelField.IsChecked,
                        ProjID = MainForm.ProjID,
                        RouteIDField = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboRouteID).SelectedItem?.ToString(),
                        Visible = true,
                        lstFieldMap = [],
                        RouteEventID = MainForm.PIPELINEID
                    };


                    #region "Field mapping v3.0.0.0:  Old 'Station Field'/'Link Field' are now 'Database Field'/'Layer Field'"

                    // KeyFieldName and KeyFieldAlphabetic are assigned only when the key checkbox
                    // is ticked; if neither radio button is checked, KeyFieldAlphabetic is not
                    // assigned here either.
                    if ((bool)((ucCustomTable)item.Content).chkAddKeyField.IsChecked)
                    {
                        ct.KeyFieldName = ((DevExpress.Xpf.Editors.LookUpEditBase)((ucCustomTable)item.Content).cboLayoutKeyField).SelectedItem?.ToString();
                        if ((bool)((ucCustomTable)item.Content).radNumericKey.IsChecked)
                            ct.KeyFieldAlphabetic = false;
                        else if ((bool)((ucCustomTable)item.Content).radAlphabeticKey.IsChecked)
                            ct.KeyFieldAlphabetic = true;
                    }

                    //get cols and add them to the table's field map
                    foreach (DevExpress.Xpf.Editors.ListBoxEditItem lbi2 in ((ucCustomTable)item.Content).lstbxLayerFields.Items)
                    {
                        // The field row layout is positional: child 0 and child 2 are panels whose
                        // child 1 is the database and layer combo, and child 4 is the
                        // station-format checkbox. Reordering the item template breaks these
                        // casts.
                        StackPanel sp1 = (StackPanel)lbi2.Content;
                        StackPanel sp2 = (StackPanel)sp1.Children[0];
                        StackPanel sp3 = (StackPanel)sp1.Children[2];

                        DevExpress.Xpf.Editors.ComboBoxEdit cboDatabaseField = (DevExpress.Xpf.Editors.ComboBoxEdit)sp2.Children[1];
                        DevExpress.Xpf.Editors.ComboBoxEdit cboLayerField = (DevExpress.Xpf.Editors.ComboBoxEdit)sp3.Children[1];
                        CheckBox chkStationFormat = (CheckBox)sp1.Children[4];

                        // Each mapping is packed as "database|layer|bool", for example
                        // "ROUTE_ID|RouteName|False", and is unpacked by position at the write
                        // step below.
                        ct.lstFieldMap.Add($"{cboDatabaseField.SelectedItem}|{cboLayerField.SelectedItem}|{(bool)chkStationFormat.IsChecked}");
                    }

                    #endregion "Field mapping v3.0.0.0:  Old 'Station Field'/'Link Field' are now 'Database Field'/'Layer Field'"

                    lstCTs.Add(ct);
                }

                //Write each summary table to the table
                try
                {
                    // Writing starts only after every page has been read, so a failure while
                    // reading pages inserts no rows at all.
                    foreach (CustomTable ct in lstCTs)
                    {
                        rs.AddNew();
                        rs.Fields["LayoutTable"].Value = ct.LayoutTableName;
                        rs.Fields["CustomTable"].Value = ct.MapTableName;
                        rs.Fields["Visible"].Value = ct.Visible;
                        rs.Fields["ProjID"].Value = ct.ProjID;
                        rs.Fields["RouteIDField"].Value = ct.RouteIDField;

                        rs.Fields["AddKey"].Value = ct.AddKeyField;
                        rs.Fields["KeyField"].Value = ct.KeyFieldName;
                        rs.Fields["KeyAlphabetic"].Value = ct.KeyFieldAlphabetic;

                        rs.Fields["FromStationField"].Value = ct.BeginMeasureField;
                        rs.Fields["ToStationField"].Value = ct.EndMeasureField;
                        rs.Fields["SortBy"].Value = ct.SortByField;
                        rs.Fields["SortByField"].Value = ct.SortFieldName;
                        rs.Fields["UniqueBy"].Value = ct.UniqueRowsOnly;
                        // The row is committed before CTID is read, so the value taken next
                        // belongs to the new row and becomes the foreign key of its attribute
                        // rows.
                        rs.Update();

                        //Write the field map to CTAttributes
                        int i = (int)rs.Fields["CTID"].Value;

                        foreach (string field in ct.lstFieldMap)
                        {
                            #region "Field mapping v3.0.0.0:  Old 'Station Field'/'Link Field' are now 'Database Field'/'Layer Field'"

                            try
                            {
                                string strDBField = field.Split("|")[0];
                                string strLayerField = field.Split("|")[1];
                                // The third part is the text of the checkbox's bool, converted
                                // back through boolfromstr.
                                bool bFormatStation = GlobalFunctions.boolfromstr(field.Split("|")[2]);

                                rsctablefields.AddNew();
                                rsctablefields.Fields["CTID"].Value = i;
                                rsctablefields.Fields["DatabaseField"].Value = strDBField;
                                rsctablefields.Fields["LayerField"].Value = strLayerField;
                                rsctablefields.Fields["StationFormat"].Value = bFormatStation;
                                rsctablefields.Update();
                            }
                            catch (Exception)
                            {
                                // A failing field row is reported and skipped; the loop moves on
                                // to the next mapping of the same table.
                                MessageBox.Show("Insert Summary Table Failed");
                                Globals.ProgressBox.WriteLine("Insert Summary Table Failed.");
                            }

                            #endregion "Field mapping v3.0.0.0:  Old 'Station Field'/'Link Field' are now 'Database Field'/'Layer Field'"
                        }


                    }
                }
                catch (Exception ex)
                {
                    // An error here stops the remaining tables, but rows already written by
                    // rs.Update and rsctablefields.Update stay in the database.
                    Globals.ProgressBox.WriteLine($"Insert Summary Table Failed:  {ex.Message}");
                }
                finally
                {
                    // The attributes recordset is closed here and again in the later blocks; each
                    // close is guarded by a State check, so closing twice is harmless.
                    if (rsctablefields.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        rsctablefields.Close();
                }

                // Cleanup on the normal path; the outer finally repeats it and handles paths that
                // skip these lines.
                MainForm.Cursor = System.Windows.Input.Cursors.Arrow;

                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (rsctablefields.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rsctablefields.Close();
                if (cnADO.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    cnADO.Close();



            }
            catch (Exception ex)
            {
                // Failures while opening the connection or reading the pages end up here and are
                // only logged, so the caller cannot tell whether the insert succeeded.
                Globals.ProgressBox.WriteLine($"Error inserting Crossing Layer data:  {ex.Message}");
            }
            finally
            {
                // Runs on every exit, including the seed return, so the cursor and any open ADO
                // objects are always released.
                MainForm.Cursor = System.Windows.Input.Cursors.Arrow;
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rs.Close();
                if (rsctablefields.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    rsctablefields.Close();
                if (cnADO.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                    cnADO.Close();
            }
        }



    }
}
