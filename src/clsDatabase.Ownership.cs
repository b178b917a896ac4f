/*
 * Saves the ownership settings from the main form as rows in the Defaults table, either as seed
 * defaults with a null ProjID or for the current project. The single method first deletes the
 * existing Ownership rows for that scope. It then opens an updatable ADO recordset over Defaults
 * and passes it to GlobalFunctions.InsertDefault once per setting, reading combo boxes, check
 * boxes, a numeric box and three list boxes whose rows are nested stack panels. A failure on one
 * list row is logged and that row is skipped, while any other failure is logged and ends the save
 * without reaching the final Update. The recordset, connection and cursor are reset in finally
 * whatever happens.
 */
using System;
using ADODB;
using System.Data.OleDb;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System.Windows;
using System.Windows.Input;

namespace LightningNexGen
{
    public partial class clsDatabase
    {
        /// <summary>
        /// When bIsSeed is true, the old rows removed are those with a null ProjID; otherwise they
        /// are the rows whose ProjID equals MainForm.ProjID. The same flag and ProjID are passed to
        /// every InsertDefault call.
        /// </summary>
        public void InsertOwnership(bool bIsSeed)
        {
            // The wait cursor is set before any database work and restored to the arrow in
            // finally, so an error cannot leave it stuck.
            MainForm.Cursor = Cursors.Wait;
            ADODB.Connection cnn = new ADODB.Connection();
            ADODB.Recordset rst = new ADODB.Recordset();
            try
            {
                // Deleting before the recordset is opened means the rows written below replace the
                // old Ownership settings for this scope instead of adding to them.
                if (bIsSeed == true)
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] " +
                        "WHERE [CATEGORY]='Ownership' AND [ProjID] IS NULL", "");
                }
                else
                {
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] " +
                        "WHERE [CATEGORY]='Ownership' AND [ProjID] = " + MainForm.ProjID, "");
                }

                // The delete runs through GlobalFunctions.ExecuteCommand, while the inserts use
                // this separately opened connection.
                cnn.Open(LightningNexGen.Properties.Settings.Default.ProjectConnectionString, "", "", -1);
                // A keyset cursor with optimistic locking gives an updatable recordset, which
                // InsertDefault needs so it can add rows through rst.
                rst.Open("SELECT * FROM [Defaults]", cnn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);
                // These default to empty strings, so a combo box with nothing selected still
                // produces a row. For example, with no band chosen, OwnershipBand is saved as "".
                string bandName = "";
                string layerName = "";
                string tableName = "";

                if (MainForm.cboOwnershipBand.SelectedIndex > -1)
                {
                    bandName = ((Band)MainForm.cboOwnershipBand.SelectedItem).BandName;
                }
                if (MainForm.cboOwnershipLayer.SelectedIndex > -1)
                {
                    layerName = MainForm.cboOwnershipLayer.SelectedItem.ToString();
                }
                if (MainForm.cboOwnershipTemplateTable.SelectedIndex > -1)
                {
                    tableName = MainForm.cboOwnershipTemplateTable.SelectedItem.ToString();
                }

                // The eighth argument is false for the band, layer, template table, decimal
                // precision, text style and list settings and for bDrawOwnershipBreaklines, and
                // true for the other flags. Keep that value when copying a line.
                GlobalFunctions.InsertDefault(rst, "Ownership", "OwnershipBand", bandName, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "OwnershipLayer", layerName, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "OwnershipTemplateTable", tableName, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // IsChecked is a nullable bool, so an unset (indeterminate) check box makes this
                // cast throw. That ends the save through the outer catch.
                GlobalFunctions.InsertDefault(rst, "Ownership", "bDrawOwnershipBreaklines", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipBreaklines.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bOwnershipDogLegs", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipDogLegs.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bOwnershipDrawStations", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipDrawStations.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bDrawOwnershipBand", GlobalFunctions.booltostr((bool)MainForm.chkDrawOwnership.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bDrawOwnershipTable", GlobalFunctions.booltostr((bool)MainForm.chkDrawOwnershipTable.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bWordWrapOwnershipBand", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipWordWrap.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // Each of the two radio buttons is stored as its own flag rather than as one
                // choice value.
                GlobalFunctions.InsertDefault(rst, "Ownership", "bReplaceProperties", GlobalFunctions.booltostr((bool)MainForm.radReplaceProperties.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bAppendProperties", GlobalFunctions.booltostr((bool)MainForm.radAppendProperties.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bOwnershipWriteProperties", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipWriteProperties.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bShowWidthAtBottom", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipShowWidthAtBottom.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bUseSingleQuote", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipUseSingleQuote.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bUseRodsAsUnits", GlobalFunctions.booltostr((bool)MainForm.chkDisplayRoddage.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The numeric value is stored as text, like every other setting here.
                GlobalFunctions.InsertDefault(rst, "Ownership", "DistanceDecimalPrecision", MainForm.numOwnershipDecimalPlaces.Value.ToString(), "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Ownership", "bOwnershipSlopeAsDistance", GlobalFunctions.booltostr((bool)MainForm.chkOwnershipSlopeAsDistance.IsChecked), "Lightning NexGen", System.Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // Unlike the band, layer and table names, no row is written when no distance text
                // style is selected.
                if (MainForm.cboTextStyleOwnershipDistance.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rst, "Ownership", "DistanceTextStyle", ((TextStyle)MainForm.cboTextStyleOwnershipDistance.SelectedItem).TextStyleName, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }

                // Each list row is a ListBoxItem whose content is a StackPanel. Its children at
                // index 0 and index 2 are StackPanels, each holding a ComboBoxEdit at child index
                // 1. Each complete row adds its own OwnershipFieldTextStyles row, so the setting
                // name repeats once per list row.
                foreach (System.Windows.Controls.ListBoxItem l in MainForm.lstbxOwnershipBand.Items)
                {
                    try
                    {
                        System.Windows.Controls.StackPanel sp1 = (System.Windows.Controls.StackPanel)l.Content;
                        System.Windows.Controls.StackPanel sp2 = (System.Windows.Controls.StackPanel)sp1.Children[0];
                        System.Windows.Controls.StackPanel sp3 = (System.Windows.Controls.StackPanel)sp1.Children[2];
                        DevExpress.Xpf.Editors.ComboBoxEdit c1 = (DevExpress.Xpf.Editors.ComboBoxEdit)sp2.Children[1];
                        DevExpress.Xpf.Editors.ComboBoxEdit c2 = (DevExpress.Xpf.Editors.ComboBoxEdit)sp3.Children[1];
                        // A row is saved only when both combo boxes have a selection; a
                        // half-filled row is silently left out.
                        if (c1.SelectedIndex > -1 & c2.SelectedIndex > -1)
                        {
                            // The value joins the field and the style name with a semicolon. A
                            // field FIELD_A with style StyleB gives "FIELD_A;StyleB".
                            string sFields = c1.SelectedItem.ToString() + ";" + ((TextStyle)c2.SelectedItem).TextStyleName;
                            GlobalFunctions.InsertDefault(rst, "Ownership", "OwnershipFieldTextStyles", sFields, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error preparing defaults for ownership field to text style settings:  " + ex.Message,false);
                    }
                }

                // Uses the same row layout as the band list, but the second combo box is saved
                // through ToString instead of a TextStyle name.
                foreach (System.Windows.Controls.ListBoxItem l in MainForm.lstbxOwnershipScanSourceTarget.Items)
                {
                    try
                    {
                        System.Windows.Controls.StackPanel sp1 = (System.Windows.Controls.StackPanel)l.Content;
                        System.Windows.Controls.StackPanel sp2 = (System.Windows.Controls.StackPanel)sp1.Children[0];
                        System.Windows.Controls.StackPanel sp3 = (System.Windows.Controls.StackPanel)sp1.Children[2];
                        DevExpress.Xpf.Editors.ComboBoxEdit c1 = (DevExpress.Xpf.Editors.ComboBoxEdit)sp2.Children[1];
                        DevExpress.Xpf.Editors.ComboBoxEdit c2 = (DevExpress.Xpf.Editors.ComboBoxEdit)sp3.Children[1];
                        if (c1.SelectedIndex > -1 & c2.SelectedIndex > -1)
                        {
                            string sFields = c1.SelectedItem.ToString() + ";" + c2.SelectedItem.ToString();
                            GlobalFunctions.InsertDefault(rst, "Ownership", "OwnershipSourceTargetForScanning", sFields, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error preparing defaults for ownership scanning settings:  " + ex.Message, false);
                    }
                }

                // Same layout again; each complete row pairs a table field with a template field
                // as "tableField;templateField" under OwnershipTableToTemplateFields.
                foreach (System.Windows.Controls.ListBoxItem l in MainForm.lstbxOwnershipCustomTableItems.Items)
                {
                    try
                    {
                        System.Windows.Controls.StackPanel sp1 = (System.Windows.Controls.StackPanel)l.Content;
                        System.Windows.Controls.StackPanel sp2 = (System.Windows.Controls.StackPanel)sp1.Children[0];
                        System.Windows.Controls.StackPanel sp3 = (System.Windows.Controls.StackPanel)sp1.Children[2];
                        DevExpress.Xpf.Editors.ComboBoxEdit c1 = (DevExpress.Xpf.Editors.ComboBoxEdit)sp2.Children[1];
                        DevExpress.Xpf.Editors.ComboBoxEdit c2 = (DevExpress.Xpf.Editors.ComboBoxEdit)sp3.Children[1];
                        if (c1.SelectedIndex > -1 & c2.SelectedIndex > -1)
                        {
                            string sFields = c1.SelectedItem.ToString() + ";" + c2.SelectedItem.ToString();
                            GlobalFunctions.InsertDefault(rst, "Ownership", "OwnershipTableToTemplateFields", sFields, "Lightning NexGen", System.Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error preparing defaults for ownership Table to LNXTemplate settings:  " + ex.Message, false);
                    }
                }

                // Passing Type.Missing for both arguments makes Update commit whatever edits are
                // still pending on the current record.
                rst.Update(Type.Missing, Type.Missing);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error inserting Ownership defaults data:  " + ex.Message,false);
            }
            finally
            {
                // The state checks are needed because either Open call may have thrown before the
                // object was opened. Closing an object that is not open would raise a new error
                // inside finally. The recordset is closed before its connection.
                if (rst.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    rst.Close();
                }
                if (cnn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    cnn.Close();
                }
                // Restored last, after the database objects, so it runs on both success and
                // failure.
                MainForm.Cursor = Cursors.Arrow;
            }
        }
    }
}
