/*
 * Lets a user browse, edit, deactivate and add rows of the project database's FT_ tables for the
 * current AID, and remove a whole FT table configuration. PopulateVEDandCVRTable fills the list
 * with each table whose name starts with FT_, together with its active row count. Picking a table
 * stores its name in currentVEDSelection, which every other handler reads, and loads that table's
 * active rows into the grid. Moving the grid's current row builds an edit pane of
 * label-plus-editor rows from the Attribute table; the Update and Delete handlers work on that
 * pane and the focused row, while Add opens a dialog. Each handler opens and closes its own ADODB
 * connection, and after a change the list is rebuilt and ReselectCurrentTable selects the table
 * again so the grid reloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ADODB;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

namespace LightningNexGen
{
    public partial class wndViewFTTables : Window
    {
        /// <summary>
        /// Gets or sets the AID for the current Project.
        /// </summary>
        public long AID { get; set; } = -1;

        /// <summary>
        /// Gets or sets the ProjID for the current Project.
        /// </summary>
        public long ProjID { get; set; } = -1;

        /// <summary>
        /// Name of the selected FT table in the list view.
        /// </summary>
        private string currentVEDSelection = string.Empty;

        /// <summary>
        /// Initializes the wndViewFTTables form.
        /// </summary>
        public wndViewFTTables()
        {
            // This must run first so that the named XAML controls exist before the handlers below
            // are attached to them.
            InitializeComponent();

            Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);
            // Filling the table list waits for Loaded, so an AID assigned after construction but
            // before the window is shown is already in place when the counts are queried.
            Loaded += wndViewFTTables_Loaded;

            #region Control Events
            grdFTTable.CurrentItemChanged += grdFTTable_CurrentItemChanged;
            // cmdDeleteCurrentConfig removes a whole table configuration, while btnDelete only
            // deactivates the focused row.
            cmdDeleteCurrentConfig.Click += cmdDeleteConfig_Click;
            // The grid is reloaded when a list item is selected, either by the user or by
            // ReselectCurrentTable; the grid's current-row change then rebuilds the edit pane.
            lstViewFTTables.SelectionChanged += lstVEDMainTable_SelectionChanged;
            btnUpdate.Click += btnUpdate_Click;
            btnDelete.Click += btnDelete_Click;
            btnAdd.Click += btnAdd_Click;
            #endregion
        }

        /// <summary>
        /// Doubles single quotes so a value can be used inside a quoted SQL literal.
        /// </summary>
        private static string SqlEscape(string value)
        {
            // For example, a'b becomes a''b. A null value stays null because of the
            // null-conditional call.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Selects the current FT table again in the list view so the grid is reloaded.
        /// </summary>
        private void ReselectCurrentTable()
        {
            // The items are FTTableItem objects created by PopulateVEDandCVRTable, and the first
            // one whose Name equals currentVEDSelection is chosen. If none matches, for example
            // after the table was dropped, the list has no selection and the grid stays empty.
            foreach (FTTableItem item in lstViewFTTables.Items)
            {
                if (item.Name == currentVEDSelection)
                {
                    // Setting SelectedItem raises SelectionChanged, so
                    // lstVEDMainTable_SelectionChanged reloads this table's rows into the grid.
                    lstViewFTTables.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the right-hand pane for the row that became current. Fixed location properties
        /// go into the property list view, and each configured attribute past the geometry columns
        /// gets a label plus a text or menu editor holding the row's value. Any exception ends the
        /// method quietly and leaves whatever part of the pane was already built.
        /// </summary>
        private void grdFTTable_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {

            //Properties shown in list view beside grid is reset and cleared
            //View/Edit pane is reset and cleared
            //Button "Update" and "Delete"  grdVED are disabled
            stkAddNew.Children.Clear();
            lstViewPropertiesOfFeatureTable.Items.Clear();
            // Both buttons are turned on again only when at least one attribute editor is added. A
            // table with no attributes past its geometry columns therefore can't be updated or
            // deleted from this pane.
            btnUpdate.IsEnabled = false;
            btnDelete.IsEnabled = false;

            //Reference to connection object
            ADODB.Recordset attributeInfo = new Recordset();
            ADODB.Connection conn = new ADODB.Connection();

            // With -1, the later filter [Column] > -1 includes every attribute row; this is what
            // happens when MatEvent is neither 2 nor 3.
            int GeomDefColumnLength = -1;             //Sets column length to read as per the configured FT type
            Recordset tableCategoryInfo = new Recordset();
            string sSQL = "";
            string updateFTType = "";
            // This is replaced by MatEvent before it is used. A MatEvent that isn't a number makes
            // int.Parse throw, and the catch then ends the method.
            int iType = 3;
            try
            {
                // The connection comes from the ProjectConnectionString setting, and the finally
                // block closes it on every exit path.
                if (conn.State == (int)ObjectStateEnum.adStateClosed)
                {
                    conn.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                //Read Overlap attribute for currentVEDSelection
                sSQL = $"Select [MatCategory], [MatEvent], [Overlap] From [MatCategory] Where [MatCode] = '{SqlEscape(currentVEDSelection)}'";
                tableCategoryInfo.Open(sSQL, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                // Only the first MatCategory row for this code is read. If there is no such row,
                // reading Fields throws and the catch leaves the pane empty.
                iType = int.Parse(tableCategoryInfo.Fields["MatEvent"].Value.ToString());

                // A value of 2 means a line event and 3 means a point event. Any other value
                // leaves updateFTType empty, so no fixed properties are shown and all attributes
                // are listed.
                switch (iType)
                {
                    case 2:
                        updateFTType = "FT LINE EVENT";
                        break;
                    case 3:
                        updateFTType = "FT POINT EVENT";
                        break;
                    default:
                        break;
                }

                //Grid selection is changed in Grid on Left (List)
                var row = e.NewItem as DataRowView;
                // NewItem is not a DataRowView when the grid has no current row. The early return
                // still runs the finally block, which closes the connection.
                if (row != null)
                {
                    
                    //FT POINT EVENT or FT LINE EVENT sets the starting column to display in the attribute pane to avoid GIS attributes
                    if (updateFTType == "FT POINT EVENT")
                    {
                        // Point tables keep their first six columns for built-in fields, so only
                        // Attribute rows with Column 7 or higher become editors. Cells holding
                        // DBNull are left out of the property list.
                        GeomDefColumnLength = 6;
                        if (!(row["Code"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "Code", Value = row["Code"].ToString() });
                        if (!(row["Station"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "Station", Value = row["Station"].ToString() });
                        if (!(row["Measure"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "Measure", Value = row["Measure"].ToString() });
                        if (!(row["AID"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "AID", Value = row["AID"].ToString() });
                    }
                    else if (updateFTType == "FT LINE EVENT")
                    {
                        // Line tables reserve eight leading columns, so attributes start at Column
                        // 9. Beg_Sta/End_Sta and Beg_Mea/End_Mea are shown under readable names.
                        GeomDefColumnLength = 8;
                        if (!(row["Code"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "Code", Value = row["Code"].ToString() });
                        if (!(row["Beg_Sta"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "Begin Station", Value = row["Beg_Sta"].ToString() });
                        if (!(row["End_Sta"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "End Station", Value = row["End_Sta"].ToString() });
                        if (!(row["Beg_Mea"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "Begin Measure", Value = row["Beg_Mea"].ToString() });
                        if (!(row["End_Mea"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "End Measure", Value = row["End_Mea"].ToString() });
                        if (!(row["AID"] is DBNull))
                            lstViewPropertiesOfFeatureTable.Items.Add(new Props { Prop = "AID", Value = row["AID"].ToString() });
                    }
                }
                else
                    return;

                //Reading attribute information for the selected table from Attribute Table
                string strSQL = string.Format("SELECT Attribute, Dictionary, Required FROM Attribute WHERE ([code] = '{0}' AND [Column] > " + GeomDefColumnLength.ToString() + ")", SqlEscape(currentVEDSelection));

                // The connection is still open from the category read; this reopen only matters if
                // it was closed in between.
                if (conn.State == (int)ObjectStateEnum.adStateClosed)
                {
                    conn.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                // The category recordset is not needed once updateFTType is known, so it is closed
                // before the attribute query runs on the same connection.
                if (tableCategoryInfo.State == (int)ObjectStateEnum.adStateOpen)
                {
                    tableCategoryInfo.Close();
                }

                //Attribute is populated with information obtained from AttributeTable
                attributeInfo.Open(strSQL, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                // MoveFirst is skipped on an empty result. In that case RecordCount - 1 is -1, so
                // the loop below doesn't run at all.
                if (attributeInfo.RecordCount > 0)
                {
                    attributeInfo.MoveFirst();
                }

                //Loop through each attribute information read from the Attribute table
                //based on "Column" # read from the Code table

                for (int i = 0, loopTo = attributeInfo.RecordCount - 1; i <= loopTo; i++)
                {
                    bool bFromMenu = false;
                    string sAttribute = attributeInfo.Fields["Attribute"].Value.ToString(); 
                    // Only a Dictionary value of MENU, in any letter case, makes the attribute a
                    // menu. Every other value gets a free text editor.
                    if (attributeInfo.Fields["Dictionary"].Value.ToString().ToUpper() == "MENU")
                    {
                        bFromMenu = true;
                    }

                    var brushReq = new SolidColorBrush(Colors.LightSalmon);
                    var brushNotReq = new SolidColorBrush(Colors.LightGreen);
                    SolidColorBrush requiredBackground;
                    // The background colour also serves as the required flag. RequiredFieldIsEmpty
                    // later treats any editor painted LightSalmon as required, so changing these
                    // colours changes validation.
                    if (GlobalFunctions.boolfromstr(attributeInfo.Fields["Required"].Value.ToString()))
                    {
                        requiredBackground = brushReq;
                    }
                    else
                    {
                        requiredBackground = brushNotReq;
                    }

                    // Each attribute gets its own horizontal panel, with the label added first and
                    // the editor second. btnUpdate_Click and RequiredFieldIsEmpty read Children[0]
                    // and Children[1] by that position.
                    StackPanel stkContainer = new StackPanel();
                    {
                        stkContainer.Orientation = System.Windows.Controls.Orientation.Horizontal;
                        stkContainer.HorizontalAlignment = HorizontalAlignment.Right;
                    }

                    //Labels to populate fields from existing VED tables
                    Label lblAttribute = new Label  ();
                    {
                        lblAttribute.Content = sAttribute;
                        lblAttribute.VerticalAlignment = VerticalAlignment.Center;
                        lblAttribute.HorizontalAlignment = HorizontalAlignment.Right;
                    }

                    //Assign TextBox Values
                    TextEdit textBox = new TextEdit () ;
                    {
                        textBox.Width = 170d;
                        textBox.Height = 23d;
                        textBox.Background = requiredBackground;
                        // Tag holds the attribute name. btnUpdate_Click uses it as the name of the
                        // recordset field to write back to.
                        textBox.Tag = attributeInfo.Fields["Attribute"].Value.ToString();
                    }

                    // The attribute name is used as a column name on the grid row. If the FT table
                    // has no such column, the indexer throws and the outer catch stops building
                    // the pane.
                    if (!(row[sAttribute] is DBNull))
                    {
                        textBox.Text = row[sAttribute].ToString();
                    }
                    else
                    {
                        textBox.Text = "";
                    }

                    //Assign ComboBox Values
                    ComboBoxEdit comboBox = new ComboBoxEdit ();
                    {
                        comboBox.Width = 170d;
                        comboBox.Height = 23d;
                        comboBox.Background = requiredBackground;
                        comboBox.Tag = attributeInfo.Fields["Attribute"].Value.ToString();
                        // Typing is turned off, so a value can only be picked from the list loaded
                        // from MenuItems.
                        comboBox.IsTextEditable = false;
                    }


                    //If the row in VED is "Menu" type, then the possible options are 
                    //selected from the Project database, "MenuItems" table
                    if (bFromMenu)
                    {
                        ADODB.Recordset rst = new ADODB.Recordset();
                        try
                        {
                            // Menu choices come from the MenuItems rows that match both this
                            // table's code and the attribute name, and they are added in recordset
                            // order.
                            string strSQL2 = "select [Value] FROM [MenuItems] where ([Code] = '" + SqlEscape(currentVEDSelection) + "' AND [Attribute] = '" + SqlEscape(sAttribute) + "')";
                            if (conn.State == (int)ObjectStateEnum.adStateClosed)
                            {
                                conn.Open(Properties.Settings.Default.ProjectConnectionString);
                            }

                            rst.Open(strSQL2, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                            if (rst.RecordCount > 0)
                            {
                                rst.MoveFirst();
                                while (!rst.EOF)
                                {
                                    comboBox.Items.Add(rst.Fields[0].Value);
                                    rst.MoveNext();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        finally
                        {
                            // A lookup error is ignored: the combo box keeps whatever items were
                            // loaded so far and is still added to the pane. The recordset is
                            // closed either way.
                            if (rst.State == (int)ObjectStateEnum.adStateOpen)
                            {
                                rst.Close();
                            }
                        }

                        // IndexOf compares the stored cell text with the added items. When nothing
                        // equals it, the index is -1 and the combo box shows no selection.
                        if (!(row[sAttribute] is DBNull))
                            comboBox.SelectedIndex = comboBox.Items.IndexOf(row[sAttribute].ToString());
                    }

                    stkContainer.Children.Add(lblAttribute);
                    if (bFromMenu)
                    {
                        stkContainer.Children.Add(comboBox);
                    }
                    else
                    {
                        stkContainer.Children.Add(textBox);
                    }

                    stkAddNew.Children.Add(stkContainer);
                    btnUpdate.IsEnabled = true;
                    btnDelete.IsEnabled = true;
                    // This moves the recordset forward in step with the counter. The counter alone
                    // bounds the loop, so it runs RecordCount times.
                    attributeInfo.MoveNext();
                }

                return;
            }
            catch (Exception ex)
            {
                return;
            }
            finally
            {
                // This runs on every exit, including the early return for a non-row item, so
                // neither the attribute recordset nor the connection stays open.
                if (attributeInfo.State == (int)ObjectStateEnum.adStateOpen)
                {
                    attributeInfo.Close();
                }

                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }
            }
        }

        private void wndViewFTTables_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid starts with its loading indicator hidden. Any exception from the list
                // fill below is swallowed here.
                grdFTTable.ShowLoadingPanel = false;
                PopulateVEDandCVRTable();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Deletes the whole configuration of the selected FT table after two confirmations, a CSV
        /// export and a password check. Its rows in Code, Attribute and MatCategory are removed and
        /// the table itself is dropped. The finally block always refills the list and reselects the
        /// table, even when the user backs out.
        /// </summary>
        private void cmdDeleteConfig_Click(object sender, RoutedEventArgs e)
        {
            
            //If nothing is selected in the ListView, no action is taken
            if (lstViewFTTables.SelectedItems.Count == 0)
                return;

            ADODB.Connection conn = new ADODB.Connection();
            try
            {
                //If question has been answered as Yes
                //the table and related info will be deleted
                if (MessageBox.Show(currentVEDSelection + " table will be deleted and all related data in other tables will be deleted!", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    // Only Yes continues. No or Cancel here closes the connection and deletes
                    // nothing, so an export always comes before a deletion.
                    if (MessageBox.Show("Please export the attribute structure for retrieving later!", "Export Attributes", MessageBoxButton.YesNoCancel, MessageBoxImage.Information) == MessageBoxResult.Yes)
                    {
                        //Get the attribute structure of the table for importing later on
                        DXSaveFileDialog sfd = new DXSaveFileDialog { Title = "Export Attribute Structure", Filter = "CSV File|*.CSV", FileName = currentVEDSelection + "_Attributes.csv" };

                        // Cancelling the save dialog returns without deleting anything, but the
                        // finally block still refreshes the list.
                        if (sfd.ShowDialog() != true)
                        {
                            if (conn.State == (int)ObjectStateEnum.adStateOpen)
                            {
                                conn.Close();
                            }

                            return;
                        }

                        // tblFTTable's contents are written to the chosen file before any
                        // deletion, so a later failure or wrong password still leaves the export
                        // on disk.
                        tblFTTable.ExportToCsv(sfd.FileName);

                        //The user is prompted to enter the password for deleting
                        wndEnterPassword pwd = new wndEnterPassword { Owner = this, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        pwd.lblCommand.Content = "Please Enter the Password to Delete the Configuration:";
                        pwd.ShowDialog();

                        // If the password window is closed or cancelled, nothing is deleted and no
                        // message is shown. The deletion continues only when the text exactly
                        // equals the ConfigurationPassword setting.
                        if (pwd.DialogResultTrue)
                        {
                            if (pwd.txtPassword.Text == Properties.Settings.Default.ConfigurationPassword)
                            {
                                if (conn.State == (int)ObjectStateEnum.adStateClosed)
                                {
                                    conn.Open(Properties.Settings.Default.ProjectConnectionString);
                                }

                                //Delete query to delete the table from the Project Database and related records in other tables
                                string SQLData = "Delete from [Code] where [Code] = '" + SqlEscape(currentVEDSelection.Trim()) + "'";
                                string SQLAttribute = "Delete from [Attribute] where [Code] = '" + SqlEscape(currentVEDSelection.Trim()) + "'";
                                string SQLMatCategory = "Delete from [MatCategory] where [MatCODE] = '" + SqlEscape(currentVEDSelection.Trim()) + "'";

                                conn.Execute(SQLData, out _);
                                conn.Execute(SQLAttribute, out _);
                                conn.Execute(SQLMatCategory, out _);

                                //Opens database if closed
                                if ((conn.State != (int)ObjectStateEnum.adStateOpen) && ((conn.State == (int)ObjectStateEnum.adStateClosed)))
                                {
                                    conn.Open(Properties.Settings.Default.ProjectConnectionString);
                                }

                                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                                {
                                    // After the drop, the name no longer appears in the schema.
                                    // The refresh in finally therefore leaves it out, and
                                    // ReselectCurrentTable finds nothing to select.
                                    conn.Execute("DROP TABLE [" + currentVEDSelection + "]", out _);
                                }

                                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                                {
                                    conn.Close();
                                }
                            }
                            else
                            {
                                MessageBox.Show("Password is incorrect!", "Password", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    else
                    {
                        if (conn.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            conn.Close();
                        }
                    }
                }
                else
                {
                    if (conn.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are told apart by their message text: a missing table, a database already
                // in use, or anything else, which is shown with the raw message appended.
                if (ex.Message.Contains("does not exist"))
                {
                    MessageBox.Show(currentVEDSelection + " table does not exist.", "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (ex.Message.Contains("it is already in use by another person or process"))
                {
                    MessageBox.Show(ex.Message, "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Unable to Complete Action. \n\n" + ex.Message, "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }

                return;
            }
            finally
            {
                // This runs on every exit, including cancels and errors, so the list counts and
                // the grid are refreshed each time.
                PopulateVEDandCVRTable();
                ReselectCurrentTable();
            }
        }

        /// <summary>
        /// Loads the chosen table's active rows for AID into the grid, sorted by Beg_Sta for line
        /// tables (MatEvent 2) or by Station for point tables (MatEvent 3), then hides the
        /// bookkeeping columns. Add is enabled only when this normal query succeeds. Update and
        /// Delete stay off until the edit pane is built.
        /// </summary>
        private void lstVEDMainTable_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // With no selection, currentVEDSelection keeps its last value and the grid is left as
            // it is.
            if (lstViewFTTables.SelectedItems.Count == 0)
                return;

            string strSQL = "";
            // When several items are selected, only the first one counts.
            currentVEDSelection = ((FTTableItem)lstViewFTTables.SelectedItems[0]).Name;
            grdFTTable.ShowLoadingPanel = true;
            btnAdd.IsEnabled = false;
            btnUpdate.IsEnabled = false;
            btnDelete.IsEnabled = false;
            try
            {
                // The old columns and source are dropped first so that columns from the previous
                // table don't carry over.
                grdFTTable.RefreshData();
                (grdFTTable.Columns).Clear();
                grdFTTable.ItemsSource = null;
                Cursor = System.Windows.Input.Cursors.Wait;

                //For backwards compat, just use AID and don't use ProjId for now.
                try
                {
                    // Rows[0] throws when MatCategory has no row for this code. That error, like
                    // any other except the one checked below, is caught and ignored, leaving the
                    // grid empty with Add disabled.
                    var iType = int.Parse(GlobalFunctions.QueryDataTable($"select [MatEvent] from [MatCategory] where [MatCode] = '{SqlEscape(currentVEDSelection)}'", "").Rows[0]["MatEvent"].ToString());
                    // A MatEvent other than 2 or 3 leaves strSQL empty, and the query below is
                    // still run with it.
                    switch (iType)
                    {
                        case 2:
                            strSQL = $"Select * from [{currentVEDSelection}] Where (AID = {AID}) And Active <> 0 Order By Beg_Sta";
                            break;
                        case 3:
                            strSQL = $"Select * from [{currentVEDSelection}] Where (AID = {AID}) And Active <> 0 Order By Station";
                            break;
                    }

                    var table = GlobalFunctions.QueryDataTable(strSQL, "");

                    grdFTTable.ItemsSource = table.DefaultView;
                    btnAdd.IsEnabled = true;
                }
                catch (Exception ex)
                {
                    // The provider reports this message when a query names a column the table
                    // lacks, such as Active, Beg_Sta or Station. The fallback then loads every row
                    // for AID without the Active filter or the sort, and Add stays disabled.
                    if (ex.Message.Contains("No value given for one or more required parameters"))
                    {
                        MessageBox.Show($"Lightning has detected that your FT configuration is incorrect or from an older format.\n\n{ex.Message}.", "Populate View/Edit", MessageBoxButton.OK, MessageBoxImage.Information);
                        btnAdd.IsEnabled = false;

                        strSQL = $"Select * from [{currentVEDSelection}] Where (AID = {AID})";

                        var table = GlobalFunctions.QueryDataTable(strSQL, "");

                        grdFTTable.ItemsSource = table.DefaultView;
                    }
                }
              
                //Hide columns that should not be visible in the datagrid
                foreach (GridColumn column in grdFTTable.Columns)
                {
                    // Field names are lower-cased and prefixed with col before matching. For
                    // example, LastModifiedDate becomes collastmodifieddate and is hidden, while
                    // Code becomes colcode, falls to the default case and is shown with its field
                    // name as the header.
                    switch ("col" + column.FieldName.ToLower())
                    {
                        case "colftid":
                            column.Visible = false;
                            break;
                        case "colaid":
                            column.Visible = false;
                            break;
                        case "colmid":
                            column.Visible = false;
                            break;
                        case "colbeg_eqsta":
                            column.Visible = false;
                            break;
                        case "colend_eqsta":
                            column.Visible = false;
                            break;
                        case "colsource":
                            column.Visible = false;
                            break;
                        case "colfilename":
                            column.Visible = false;
                            break;
                        case "coluser":
                            column.Visible = false;
                            break;
                        case "colactive":
                            column.Visible = false;
                            break;
                        case "collastmodifieddate":
                            column.Visible = false;
                            break;
                        case "colnewimport":
                            column.Visible = false;
                            break;
                        default:
                            column.Header = column.FieldName;
                            column.Visible = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}.", "Populate View/Edit", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            finally
            {
                // This restores the arrow cursor and hides the loading panel even when loading
                // failed.
                Cursor = System.Windows.Input.Cursors.Arrow;
                grdFTTable.ShowLoadingPanel = false;
            }
        }

        /// <summary>
        /// Reads the selected table's MatCategory row (its category, its event type, and its
        /// Overlap and WriteMaterial flags) and opens the add-row dialog with those settings. A
        /// DBNull flag counts as false. A missing row or a non-numeric MatEvent shows the error
        /// instead of the dialog.
        /// </summary>
        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ADODB.Recordset rstCategoryInformation = new Recordset();
            string sSQL = "";
            string sFTType = "";
            string sFTCategory = "";
            bool bFTOverlap = false;
            int iType = 3;

            var conn = new Connection();

            try
            {
                //Opening connection
                conn.Open(Properties.Settings.Default.ProjectConnectionString);

                //Retrieves Code Information such as Category and Type and Overlap
                sSQL = "Select [MatCategory], [MatEvent], [Overlap], [WriteMaterial] From [MatCategory] Where [MatCode] = '" + SqlEscape(currentVEDSelection) + "'";
                rstCategoryInformation.Open(sSQL, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                //Sets to the type (Line or Point) for GIS
                iType = int.Parse(rstCategoryInformation.Fields["MatEvent"].Value.ToString());

                //Sets the variables with the information for currentVEDSelection for later use
                sFTCategory = rstCategoryInformation.Fields["MatCategory"].Value.ToString();

                //Determines if overlap is true or not
                if (!(rstCategoryInformation.Fields["Overlap"].Value is DBNull))
                {
                    bFTOverlap = GlobalFunctions.boolfromstr(rstCategoryInformation.Fields["Overlap"].Value.ToString());
                }
                else
                {
                    bFTOverlap = false;
                }

                bool bWriteToMaterial = false;
                if (!(rstCategoryInformation.Fields["WriteMaterial"].Value is DBNull))
                {
                    bWriteToMaterial = GlobalFunctions.boolfromstr(rstCategoryInformation.Fields["WriteMaterial"].Value.ToString());
                }
                else
                {
                    bWriteToMaterial = false;
                }

                // A value of 2 gives the line form and 3 the point form. Any other value passes an
                // empty type, so the dialog gets no type-specific setup and lists every attribute.
                switch (iType)
                {
                    case 2:
                        sFTType = "FT LINE EVENT";
                        break;
                    case 3:
                        sFTType = "FT POINT EVENT";
                        break;
                }

                //Call sub to show Add Point form with initial settings
                ShowAddPointForm(sFTType, sFTCategory, bFTOverlap, bWriteToMaterial);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"{ex.Message}.", "Populate View/Edit", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // The category recordset and connection stay open until the modal add dialog
                // closes, because ShowAddPointForm returns only after that. Exceptions thrown
                // there also land in the catch above.
                if (rstCategoryInformation.State == (int)ObjectStateEnum.adStateOpen)
                {
                    rstCategoryInformation.Close();
                }

                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Deactivates the focused grid row by setting Active to 0 and stamping LastModifiedDate.
        /// The row then drops out of the Active &lt;&gt; 0 queries used by the grid and by the list
        /// counts.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            //Reference to connection object
            ADODB.Connection conn = new ADODB.Connection();
            Recordset rst = new Recordset();
            try
            {
                // Only Yes proceeds; No and Cancel do nothing.
                if (MessageBox.Show("Confirm delete?", "Confirm", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {

                    //Checking objects and open connection
                    if (conn.State == (int)ObjectStateEnum.adStateClosed)
                    {
                        conn.Open(Properties.Settings.Default.ProjectConnectionString);
                    }

                    DataRowView row = null;
                    // This stays -1 when no row is focused. The UPDATE then targets FTID -1, which
                    // normally changes no row and leads to the failure message below.
                    int FTid = -1;
                    //If selected item is null, an error occurs so first check
                    if (grdFTTable.GetFocusedRow() != null)
                    {
                        row = (DataRowView)grdFTTable.GetFocusedRow();
                        FTid = int.Parse(row["FTID"].ToString());
                    }

                    // The date is written as a quoted short date string in the current culture's
                    // format.
                    string sSQL = $"UPDATE {currentVEDSelection} SET Active = 0, LastModifiedDate = '{DateTime.Now.ToShortDateString()}' WHERE FTID = {FTid}";
                    conn.Execute(sSQL, out object recAffected);
                    // recAffected is the records-affected count from Execute; zero means no row
                    // had that FTID.
                    if ((int)recAffected > 0)
                    {
                        //Delete row on the grid without reloading all data
                        if (row != null)
                        {
                            // This removes the row from the bound DataTable view at once, although
                            // the reselect below reloads the grid from the database anyway.
                            row.Row.Delete();
                        }

                        grdFTTable.RefreshData();

                        //After the update it is necessary to update the count in the listbox (lstVEDMainTable)
                        PopulateVEDandCVRTable();
                        ReselectCurrentTable();
                    }
                    else
                    {
                        MessageBox.Show("Unable to delete records from " + currentVEDSelection, "Delete", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error: {ex.Message} ({currentVEDSelection})", "Delete", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Writes the edit pane's values back to the focused row, matched by FTID, after checking
        /// that every required editor has a value. Each editor's attribute name is looked up in
        /// Attribute to decide whether the value is stored as a number or as text.
        /// </summary>
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            /* If both point and line are selected, it'll be very hard to determine which one to select
            * Line and Point both have unique primary key fields
            */
            var conn = new Connection();
            try
            {
                _ = string.Empty;
                int FT_Point_ID = -1;

                // The cast gives null when no row is focused, leaving FT_Point_ID at -1; that case
                // is only reported after the update attempt.
                var rowView = (DataRowView)grdFTTable.GetFocusedRow();
                if (rowView != null)
                {
                    FT_Point_ID = int.Parse(rowView.Row["FTID"].ToString());
                }

                //If required fields are empty, row is not updated
                if (RequiredFieldIsEmpty() == false)
                {
                    ADODB.Recordset ftTableAttribute = new Recordset();
                    ADODB.Recordset ftTable = new Recordset();
                    //Reference to connection object
                    if (conn.State == (int)ObjectStateEnum.adStateClosed)
                    {
                        conn.Open(Properties.Settings.Default.ProjectConnectionString);
                    }

                    // A keyset cursor with optimistic locking makes the recordset updatable. The
                    // field assignments below are buffered until Update is called.
                    string strSQL = string.Format($"SELECT * from {currentVEDSelection} WHERE FTID = {FT_Point_ID}");

                    ftTable.Open(strSQL, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                    // Each child panel holds the attribute label at index 0 and its editor at
                    // index 1. The label text is the attribute name used for the lookup.
                    foreach (StackPanel row in stkAddNew.Children)
                    {
                        //Gets the attribute name from the label
                        string strSQL2 = string.Format("SELECT Attribute, Dictionary, Required FROM Attribute WHERE ([code] = '{0}' AND [Attribute] = '" + SqlEscape(((Label)(row.Children[0])).Content.ToString()) + "')", SqlEscape(currentVEDSelection));
                        ftTableAttribute.Open(strSQL2, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

                        if (ftTableAttribute.RecordCount > 0)
                        {
                            ftTableAttribute.MoveFirst();
                        }

                        if (row.Children[1] is ComboBoxEdit)
                        {
                            //Includes both AID, MID, FTID since they are in the main table. 
                            //Thus we are eliminating these fields from the loop.
                            var objCbo = (ComboBoxEdit)row.Children[1];
                            // The first four letters of Dictionary decide the type: for example,
                            // Number gives numb and Long Integer gives long, and both are stored
                            // as double. A Dictionary shorter than four characters makes Substring
                            // throw and ends in the error message. A combo box with nothing
                            // selected leaves its field untouched.
                            if (ftTableAttribute.Fields["Dictionary"].Value.ToString().Substring(0, 4).ToLower() == "numb" | ftTableAttribute.Fields["Dictionary"].Value.ToString().Substring(0, 4).ToLower() == "long")
                            {
                                if (objCbo.SelectedItem != null) ftTable.Fields[objCbo.Tag.ToString()].Value = double.Parse(objCbo.SelectedItem.ToString());
                            }
                            else
                            {
                                if (objCbo.SelectedItem != null) ftTable.Fields[objCbo.Tag.ToString()].Value = objCbo.SelectedItem.ToString();
                            }
                        }

                        else if (row.Children[1] is TextEdit)
                        {
                            //Includes both AID, MID, FTID since they are in the main table. 
                            //Thus we are eliminating these fields from the loop.
                            var objText = (TextEdit)row.Children[1];
                            if (ftTableAttribute.Fields["Dictionary"].Value.ToString().Substring(0, 4).ToLower() == "numb" | ftTableAttribute.Fields["Dictionary"].Value.ToString().Substring(0, 4).ToLower() == "long")
                            {
                                // Blank numeric text stores DBNull. Text that isn't a number makes
                                // double.Parse throw, so Update is never reached and nothing is
                                // saved.
                                ftTable.Fields[objText.Tag.ToString()].Value = string.IsNullOrWhiteSpace(objText.Text) ? (object)DBNull.Value : double.Parse(objText.Text.ToString());
                            }
                            else
                            {
                                // Non-numeric attributes are stored exactly as typed, so an empty
                                // box stores an empty string.
                                ftTable.Fields[objText.Tag.ToString()].Value = objText.Text.ToString();
                            }
                        }
                        // The attribute recordset is reused, so it is closed on each pass before
                        // the next attribute's query opens it.
                        ftTableAttribute.Close();

                    }

                    // Sends all buffered field changes for the row in a single write.
                    ftTable.Update();

                    if (ftTable.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        ftTable.Close();
                    }

                    if (ftTableAttribute.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        ftTableAttribute.Close();
                    }

                    if (conn.State == (int)ObjectStateEnum.adStateOpen)
                    {
                        conn.Close();
                    }

                    // This check comes after the write, so an FTID of -1 is reported only once the
                    // update attempt has finished.
                    if (FT_Point_ID == -1)
                    {
                        MessageBox.Show("FTID returned -1", "Error Retreiving FTID", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else
                    {
                        MessageBox.Show("Updated Successfully!", "Update", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    //Update the count of the selected item in the list
                    PopulateVEDandCVRTable();
                    // Refreshing the list and reselecting the table reloads the grid, so the
                    // edited values and the counts are shown.
                    ReselectCurrentTable();
                }
                else
                {
                    MessageBox.Show("One or more required fields is/are empty.", "Update", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Updating!  " + ex.Message, "Update", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Prepares and shows the modal add-row dialog. Point or line fields are set up according
        /// to FTType, then one label-plus-editor panel per attribute past the geometry columns goes
        /// into the dialog's own stkAddNew, using the same colour and Tag scheme as the edit pane.
        /// After the dialog closes, whatever its result, the list is refreshed and the table
        /// reselected.
        /// </summary>
        private void ShowAddPointForm(string FTType, string FTCategory, bool FTOverlap, bool WriteToMaterial)
        {

            //Making a NEW VED point
            //VED table (veds) and related attribute table (veda)          
            wndNewFTRow AddVED = new wndNewFTRow { AID = AID, ProjID = ProjID, WriteToMaterial = WriteToMaterial };
            int GeomDefColumnLength = -1;

            var drv = (DataRowView)grdFTTable.SelectedItem;
            //If IsPoint =3 or IsLine = 2
            //Set different form text based on the point or line table selected in the VED listbox

            switch (FTType)
            {
                case "FT POINT EVENT":
                    // Point tables skip their first six columns when attributes are listed. The
                    // dialog's station box is cleared and its AID box is filled in.
                    GeomDefColumnLength = 6;
                    AddVED.lblTableName.Text = currentVEDSelection;
                    AddVED.tbStation.Text = "";
                    AddVED.tbStation.Text = "";
                    AddVED.tbAID.Text = AID.ToString();
                    AddVED.strFTType = "FT POINT EVENT";
                    break;

                case "FT LINE EVENT":
                    // Line tables skip eight columns, and the dialog shows its extra end station
                    // and end measure inputs with begin/end labels.
                    GeomDefColumnLength = 8;
                    AddVED.lblTableName.Text = currentVEDSelection;
                    AddVED.tbStation.Text = "";
                    AddVED.tbStation.Visibility = Visibility.Visible;
                    AddVED.lblStation.Text = "Begin Station";
                    AddVED.lblStation.Visibility = Visibility.Visible;
                    AddVED.lblEndStation.Text = "End Station";
                    AddVED.lblEndStation.Visibility = Visibility.Visible;
                    AddVED.tbEndStation.Text = "";
                    AddVED.tbEndStation.Visibility = Visibility.Visible;
                    AddVED.lblMeasure.Text = "Begin Measure";
                    AddVED.lblMeasure.Visibility = Visibility.Visible;
                    AddVED.tbMeasure.Text = "";
                    AddVED.tbMeasure.Visibility = Visibility.Visible;
                    AddVED.lblEndMeasure.Text = "End Measure";
                    AddVED.lblEndMeasure.Visibility = Visibility.Visible;
                    AddVED.tbEndMeasure.Text = "";
                    AddVED.tbEndMeasure.Visibility = Visibility.Visible;
                    AddVED.tbAID.Text = AID.ToString();
                    AddVED.strFTType = "FT LINE EVENT";
                    break;
            }

            // These three are set again after the switch so that they hold even when FTType
            // matched neither case.
            AddVED.lblTableName.Text = currentVEDSelection;
            AddVED.lblCategory.Text = FTCategory;
            AddVED.tbAID.Text = AID.ToString();

            ADODB.Connection conn = new ADODB.Connection();
            ADODB.Recordset attributeInfo = new Recordset();
            try
            {
            if (conn.State == (int)ObjectStateEnum.adStateClosed)
            {
                conn.Open(Properties.Settings.Default.ProjectConnectionString);
            }

            // GeomDefColumnLength is -1 when FTType matched neither case, so every attribute row
            // is listed.
            string strSQL = "SELECT Attribute, Dictionary, Required FROM Attribute WHERE ([code] = '" + SqlEscape(currentVEDSelection) + "' AND [Column] > " + GeomDefColumnLength.ToString() + ")";
            attributeInfo.Open(strSQL, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
            if (attributeInfo.RecordCount > 0)
            {
                attributeInfo.MoveFirst();
            }

            for (int i = 0, loopTo = attributeInfo.RecordCount - 1; i <= loopTo; i++)
            {
                bool bFromMenu = false;
                string sAttribute = attributeInfo.Fields["Attribute"].Value.ToString();
                if (attributeInfo.Fields["Dictionary"].Value.ToString().ToUpper() == "MENU")
                {
                    bFromMenu = true;
                }

                var brushReq = new SolidColorBrush(System.Windows.Media.Colors.LightSalmon);
                var brushNotReq = new SolidColorBrush(System.Windows.Media.Colors.LightGreen);
                SolidColorBrush requiredBackground;
                if (GlobalFunctions.boolfromstr(attributeInfo.Fields["Required"].Value.ToString()))
                {
                    requiredBackground = brushReq;
                }
                else
                {
                    requiredBackground = brushNotReq;
                }

                //Stack panel for each attribute fields/labels to
                //place in the viewport on the right
                StackPanel stkContainer = new StackPanel();
                {
                    stkContainer.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    stkContainer.HorizontalAlignment = HorizontalAlignment.Right;
                }
                
                //Labels to populate fields from existing VED tables
                Label lblAttribute = new Label();
                {
                    lblAttribute.Content = sAttribute;
                    lblAttribute.VerticalAlignment = VerticalAlignment.Center;
                    lblAttribute.HorizontalAlignment = HorizontalAlignment.Right;
                }
                //Assign TextBox Values
                TextEdit textBox = new TextEdit();
                {
                    textBox.Width = 170d;
                    textBox.Height = 23d;
                    textBox.Background = requiredBackground;
                    textBox.Tag = attributeInfo.Fields["Attribute"].Value.ToString();
                    textBox.Text = "";
                }

                //Assign ComboBox Values
                ComboBoxEdit comboBox = new ComboBoxEdit();
                {
                    comboBox.Width = 170d;
                    comboBox.Height = 23d;
                    comboBox.Background = requiredBackground;
                    comboBox.IsTextEditable = false;
                    comboBox.Tag = attributeInfo.Fields["Attribute"].Value.ToString();
                }

                //If the row in VED is "Menu" type, then the possible options are 
                //selected from the Project database, "MenuItems" table
                if (bFromMenu)
                {
                    ADODB.Recordset rst = new Recordset();
                    try
                    {
                        string strSQL2 = $"select [Value] FROM [MenuItems] where ([Code] = '{SqlEscape(currentVEDSelection)}' AND [Attribute] = '{SqlEscape(sAttribute)}')";
                        if (conn.State == (int)ObjectStateEnum.adStateClosed)
                        {
                            conn.Open(Properties.Settings.Default.ProjectConnectionString);
                        }

                        rst.Open(strSQL2, conn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                        if (rst.RecordCount > 0)
                        {
                            rst.MoveFirst();
                            while (!rst.EOF)
                            {
                                // Here the menu values are added as strings, and a lookup error is
                                // shown to the user.
                                comboBox.Items.Add(rst.Fields[0].Value.ToString());
                                rst.MoveNext();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show($"{ex.Message}.", "Error getting list of menu items", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    finally
                    {
                        if (rst.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            rst.Close();
                        }
                    }
                }

                stkContainer.Children.Add(lblAttribute);

                if (bFromMenu)
                {
                    stkContainer.Children.Add(comboBox);
                }
                else
                {
                    stkContainer.Children.Add(textBox);
                }

                // The panels go into the dialog's stack, not into this window's pane.
                AddVED.stkAddNew.Children.Add(stkContainer);
                btnUpdate.IsEnabled = true;
                btnDelete.IsEnabled = true;
                attributeInfo.MoveNext();

            }
            }
            finally
            {
                // There is no catch here. An exception closes the recordset and connection, then
                // propagates to btnAdd_Click, which shows it, and the dialog is not opened.
                if (attributeInfo.State == (int)ObjectStateEnum.adStateOpen)
                {
                    attributeInfo.Close();
                }

                if (conn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    conn.Close();
                }
            }
            //Only needs to be overlap function now.
            AddVED.Overlap = FTOverlap;

            // ShowDialog blocks until the user closes the add dialog.
            AddVED.ShowDialog();

            PopulateVEDandCVRTable();
            ReselectCurrentTable();
        }

        /// <summary>
        /// Returns true when any editor painted as required is empty: a required combo box with no
        /// selection or an empty selected item, or a required text box with zero-length text. Text
        /// made only of spaces counts as filled. Every panel is checked; the loop doesn't stop at
        /// the first empty one.
        /// </summary>
        private bool RequiredFieldIsEmpty()
        {
            bool bReqFieldIsEmpty = false;

            //Combobox (Menu) and TextBox are in a horizontal Stackpanel
            foreach (StackPanel spattribute in stkAddNew.Children)
            {
                //Order of children objects added are as follows: Label, then TextBox or ComboBox
                try
                {
                    // A panel that throws, for example one with fewer than two children, is
                    // skipped.
                    if (spattribute.Children[1] is ComboBoxEdit || spattribute.Children[1] is TextEdit)
                    {
                        var txtBox = spattribute.Children[1] as TextEdit;

                        if (spattribute.Children[1] is ComboBoxEdit)
                        {
                            var objCbo = (ComboBoxEdit)spattribute.Children[1];
                            var reqColor = new SolidColorBrush(Colors.LightSalmon);
                            // SolidColorBrush.ToString returns its colour's text, so this compares
                            // against the LightSalmon colour string. Any other background counts
                            // as optional.
                            if (objCbo.Background.ToString() == reqColor.Color.ToString())
                            {
                                if (objCbo.SelectedIndex > -1)
                                {
                                    if (objCbo.SelectedItem.ToString().Length == 0)
                                    {
                                        bReqFieldIsEmpty = true;
                                    }
                                }
                                else
                                {
                                    bReqFieldIsEmpty = true;
                                }
                            }
                        }
                        else
                        {
                            var reqColor = new SolidColorBrush(Colors.LightSalmon);
                            if (txtBox.Background.ToString() == reqColor.Color.ToString())
                            {
                                if (txtBox.Text.Length == 0)
                                {
                                    bReqFieldIsEmpty = true;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return bReqFieldIsEmpty;
        }

        /// <summary>
        /// Rebuilds the table list from the database schema. It keeps names that start with FT_ in
        /// any letter case and shows each one with its count of active rows for AID. Clearing the
        /// list and grid first leaves nothing selected, which is why callers follow it with
        /// ReselectCurrentTable.
        /// </summary>
        public void PopulateVEDandCVRTable()
        {
            try
            {
                lstViewFTTables.Items.Clear();
                grdFTTable.RefreshData();
                (grdFTTable.Columns).Clear();
                grdFTTable.ItemsSource = null;

                foreach (var tableName in GlobalFunctions.QuerySchema(""))
                {
                    try
                    {
                        if (tableName.ToUpper().StartsWith("FT_"))
                        {
                            // The count is taken by loading all matching rows. A table that lacks
                            // AID or Active raises the missing-parameter message and is left out
                            // of the list.
                            var query = GlobalFunctions.QueryDataTable($"Select * from [{tableName}] Where AID = {AID} And Active <> 0", "");
                            lstViewFTTables.Items.Add(new FTTableItem { Name = tableName, RecordCount = query.Rows.Count });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the missing-column message is shown. Any other per-table error
                        // skips that table silently so that the remaining tables still load.
                        if (ex.Message.Contains("No value given for one or more required parameters"))
                        {
                            MessageBox.Show($"Lightning has detected that your FT configuration is incorrect or from an older format. \n\n{ex.Message}", "Populate Table", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When the DBTypeSQL setting is true, a login failure stays silent and other
                // errors point the user at the server and database names. Otherwise the raw
                // message is shown.
                if (Properties.Settings.Default.DBTypeSQL == true)
                {
                    if (!ex.Message.Contains("requested by the login. The login failed."))
                    {
                        MessageBox.Show("Cannot open database. Please check/enter the Server name and Database name correctly. \n\n" + ex.Message, "Connection Issue", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    MessageBox.Show(ex.Message + ".", "Populate FT_Tables", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
