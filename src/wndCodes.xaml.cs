/*
 * Edits the project's Code table and each code's rows in the Attribute table, using ADODB
 * recordsets and the GlobalFunctions query helpers. On load, the window fills the codes grid and
 * the material-change combo. Focusing a code row runs RowSelection, which copies the row into the
 * edit controls and loads its attributes into the second grid: getsubcodes does this for ordinary
 * codes, and GetFTAttributes does it when ftmainform is set. bFTCategory chooses whether
 * FT_Line/FT_Point codes or all other codes are listed. The suspendupdate flag and the enabled
 * state of the Add/Delete/Save/Cancel attribute buttons together track whether an attribute edit
 * is still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Grid;
using ADODB;
using System.Windows.Forms;

using LightningNexGen.Properties;
using MessageBox = System.Windows.MessageBox;
using DataRow = System.Data.DataRow;
using DataTable = System.Data.DataTable;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndCodes.xaml
    /// </summary>
    public partial class wndCodes : Window
    {
        bool isEnterpriseLicense = false;

        /// <summary>
        /// Chooses between the two renumbering query sets in cmdDeleteAtt_Click. A value of 0 uses
        /// queries with no projid filter, and a positive value filters by the deleted row's ProjID.
        /// </summary>
        int ProjID;

        string sProjectFolder;    

        string sProjectName;

        string sProjectGDBPath ;

        /// <summary>
        /// Holds the code text that RowSelection last copied from the focused row.
        /// </summary>
        string SelectedCode;

        private ObservableCollection<scantable> bsScanToTbl;

        /// <summary>
        /// Bound to GridSubcodes as its ItemsSource. getsubcodes and GetFTAttributes rebuild it
        /// from the database, and cmdAddAtt_Click appends unsaved rows to it with ID 0.
        /// </summary>
        public ObservableCollection<SubCodedata> SubCodes;

        /// <summary>
        /// Display numbers already used by loaded attributes. loaddisplay leaves these out of each
        /// row's Display choices, except 0. Only GetFTAttributes adds to it, and both loaders clear
        /// it first.
        /// </summary>
        public ObservableCollection<int> subcodedisplay = new ObservableCollection<int>();

        private DataTable dt;

        /// <summary>
        /// When set, saving a new attribute also adds a matching column to the SC_&lt;code&gt;
        /// table, if that table exists.
        /// </summary>
        public wndSubCodeMain mainform;

        /// <summary>
        /// A non-null value switches the window into FT mode. In that mode attributes load through
        /// GetFTAttributes, the retrieve and delete-configuration buttons are shown, the Code tab
        /// redirects to Attributes, and new attributes are also added through ftmainform.AddField.
        /// </summary>
        public wndAddNewMaterialCategory ftmainform;

        /// <summary>
        /// Set only by GridSubCodesV_CellValueChanged to the row handle whose locked column was
        /// edited.
        /// </summary>
        private int CurrRow;

        /// <summary>
        /// Column number given to the next attribute imported from CSV. GetFTAttributes computes it
        /// as one past the last shown column, and GetAttributeStructure increments it for each
        /// accepted row.
        /// </summary>
        private int NextSubcodeColumn;

        /// <summary>
        /// True when GetFTAttributes could open a table named after the FT code.
        /// GetAttributeStructure then also adds each imported attribute as a real column of that
        /// table.
        /// </summary>
        private bool FTTable_Built ;

        private int SID = -1;

        public string Units { get; set; } ="US";

        /// <summary>
        /// True means no attribute edit is pending. Starting a cell edit sets it to false. While it
        /// is false, changing the selected attribute row reloads the grid from the database, and
        /// cmdSaveAtt_Click writes changes to existing rows only in that state.
        /// </summary>
        private bool suspendupdate=true;

        /// <summary>
        /// Name of the FT code whose attributes GetFTAttributes loads, whose grid row is focused on
        /// load, and whose table cmdDeleteConfiguration_Click drops.
        /// </summary>
        public string FTCode { get; set; } = string.Empty;

        /// <summary>
        /// Selects the WHERE clause in PopulateCodeGrid and getcode (FT_Line/FT_Point codes versus
        /// all others). It also selects which title the Attributes tab sets.
        /// </summary>
        public bool bFTCategory { get; set; }

        public bool hasDefaultAtt { get; set; }
        /// <summary>
        /// Read by GetFTAttributes. A value of 2 requires at least 8 attribute rows and hides
        /// columns up to 12. A value of 3 requires at least 6 rows and hides columns up to 8. Any
        /// other value leaves maxcolumn at -1, so every row is shown.
        /// </summary>
        public int iType { get; set; }

        /// <summary>
        /// Wires every control handler in code. FT-specific button visibility is decided later, in
        /// ContentRendered, so a caller can assign ftmainform after construction and before the
        /// window is shown.
        /// </summary>
        public wndCodes()
        {
            InitializeComponent();
            // Converts the application icon resource into a WPF ImageSource for the window.
            this.Icon = LightningNexGen.Properties.Resources.Lightning_Icon.ToImageSource();
            this.ContentRendered += Codes_ContentRendered;
            this.Loaded += wndCodes_Loaded;
            this.cmdAdd.Click += cmdAdd_Click;
            this.cmdSet.Click += cmdSet_Click;
            this.cmdUpdate.Click += cmdUpdate_Click;
            this.cmdDelete.Click += cmdDelete_Click;
            this.GridSubCodesV.CellValueChanged += GridSubCodesV_CellValueChanged;
            this.GridSubCodesV.CellValueChanging += GridSubCodesV_CellValueChanging;
            this.cmdDeleteAtt.Click += cmdDeleteAtt_Click;
            this.cmdAddAtt.Click += cmdAddAtt_Click;
            this.GridViewCodes.CurrentItemChanged += GridViewCodes_CurrentItemChanged;
            this.GridSubcodes.SelectedItemChanged += GridSubcodes_SelectedItemChanged;
            this.cmdmnuItems.Click += cmdmnuItems_Click;
            this.myTabControl1.SelectionChanged += myTabControl1_SelectionChanged;
            this.cmdSaveAtt.Click += cmdSaveAtt_Click;
            this.cmdCancelAtt.Click += cmdCancelAtt_Click;
            this.cmdRetrieveAttributeFieldNames.Click += cmdRetrieveAttributeFieldNames_Click;
            this.cmdDeleteConfiguration.Click += cmdDeleteConfiguration_Click;
            
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; for example, it's
        /// becomes it''s. A null value stays null, and string concatenation then inserts nothing
        /// between the quotes.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Brackets an identifier and doubles any closing bracket; for example, a]b becomes [a]]b].
        /// A null name becomes [].
        /// </summary>
        private static string SqlName(string name)
        {
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// PopulateCodeGrid runs before getcode, then the Scan To combo is filled. Any exception is
        /// swallowed, so the window still opens if a query fails.
        /// </summary>
        private void wndCodes_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                PopulateCodeGrid();

                getcode();

                // The combo index is what gets stored in Code.ScanToTbl: 0 for None and 1 for
                // Point. PopulateCodeGrid turns the stored integer back into NONE or POINT, and
                // RowSelection maps it back to an index.
                CBScantotbl.Items.Add("None");
                CBScantotbl.Items.Add("Point");
                CBScantotbl.SelectedIndex = 1;

                ((DXTabItem)this.myTabControl1.Items[0]).Header = "Code";
                ((DXTabItem)myTabControl1.Items[1]).Header = "Attributes";

                ((DXTabItem)myTabControl1.Items[0]).FontSize = 11;
                ((DXTabItem)myTabControl1.Items[1]).FontSize = 11;
            }
            catch (Exception ex)
            {

            }

            
        }

        /// <summary>
        /// Replaces the grid's scroll animation with a single 600 ms DoubleAnimation from the old
        /// offset to the new one. An ExponentialEase with Exponent 0 moves linearly.
        /// </summary>
        void Table_CustomScrollAnimation(object sender, DevExpress.Xpf.Grid.CustomScrollAnimationEventArgs e)
        {
            e.Storyboard = new System.Windows.Media.Animation.Storyboard();
            System.Windows.Media.Animation.DoubleAnimation doubleAnimation = new System.Windows.Media.Animation.DoubleAnimation();
            doubleAnimation.From = e.OldOffset;
            doubleAnimation.To = e.NewOffset;
            doubleAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(600));
            doubleAnimation.EasingFunction = new System.Windows.Media.Animation.ExponentialEase() { Exponent = 0 };
            e.Storyboard.Children.Add(doubleAnimation);
        }

        /// <summary>
        /// In FT mode, shows and enables the buttons that import an attribute structure from CSV
        /// and delete the whole FT configuration. Otherwise it hides and disables them.
        /// </summary>
        private void Codes_ContentRendered(object sender, EventArgs e)
        {
            if (ftmainform != null)
            {
                cmdRetrieveAttributeFieldNames.Visibility = System.Windows.Visibility.Visible;
                cmdRetrieveAttributeFieldNames.IsEnabled = true;

                cmdDeleteConfiguration.Visibility = System.Windows.Visibility.Visible;
                cmdDeleteConfiguration.IsEnabled = true;
            }
            else
            {
                cmdRetrieveAttributeFieldNames.Visibility = System.Windows.Visibility.Hidden;
                cmdRetrieveAttributeFieldNames.IsEnabled = false;

                cmdDeleteConfiguration.Visibility = System.Windows.Visibility.Hidden;
                cmdDeleteConfiguration.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the form for a new code and sets cmdUpdate's caption to "Save". cmdUpdate_Click
        /// uses that caption text to choose between inserting and updating. Add and Delete stay
        /// disabled until RowSelection handles a focused row and puts the window back in Update
        /// mode.
        /// </summary>
        private void cmdAdd_Click(object sender, RoutedEventArgs e)
        {
            GridViewCodes.UnselectAll();
            tbcode.Text = "";
            TbDesc.Text = "";
            CBScantotbl.SelectedIndex = -1;
            cbomatchangecode.SelectedIndex = -1;
            chkSubCodes.IsChecked = false;
            chkIncBlank.IsChecked = false;
            chkCldef.IsChecked = false;
            cmdUpdate.Content = "Save";
            cmdAdd.IsEnabled = false;
            cmdDelete.IsEnabled = false;
            tbcode.IsEnabled = true;
        }

        /// <summary>
        /// Writes the material-change combo's EditValue into FieldNameForMatChg of the Code row
        /// matching the first selected grid row. Column 0 of the grid table is Code. A row must be
        /// selected, because SelectedItems[0] is read directly. The grid is then reloaded so the
        /// new value shows.
        /// </summary>
        private void cmdSet_Click(object sender, RoutedEventArgs e)
        {
            var db = new clsDatabase();

            ADODB.Connection nexConn = new ADODB.Connection();
            nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

            ADODB.Recordset nexRs = new ADODB.Recordset();
            DataRowView id = ((DataRowView)this.GridViewCodes.SelectedItems[0]);
            nexRs.Open("SELECT * FROM [Code] where code = '" + SqlText(id[0].ToString()) + "'", nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

            nexRs.Fields["FieldNameForMatChg"].Value = cbomatchangecode.EditValue;
            nexRs.Update();
            nexRs.Close();
            nexConn.Close();

            PopulateCodeGrid();

        }

        /// <summary>
        /// Behaves as Save (insert a new Code row) or Update (edit the selected one), depending on
        /// the button caption set by cmdAdd_Click or RowSelection. Both modes apply the same four
        /// checks before touching the database.
        /// </summary>
        private void cmdUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Stored as Category on new codes. No other value is assigned here.
            string sEntityType = "NONE";

            if (cmdUpdate.Content.ToString() == "Save")
            {
                if (tbcode.Text == "")
                {
                    MessageBox.Show("Please enter a Code Name", "Code Name",MessageBoxButton.OK,MessageBoxImage.Information);
                    return;
                }

                if (TbDesc.Text == "")
                {
                    MessageBox.Show("Please enter a Code Description", "Code Name", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Dots are rejected in code names; the message asks for an underscore instead.
                if (tbcode.Text.Contains("."))
                {
                    MessageBox.Show("Invalid character (.) detected in the Code value. Please use underscore.", "Code Entry", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (CBScantotbl.Text == null)
                {
                    MessageBox.Show("Please enter a value into the 'Scan To:' field. Please select Point or None.", "Empty Field", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                ADODB.Connection nexConn = new ADODB.Connection();
                nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

                ADODB.Recordset nexRs = new ADODB.Recordset();
                nexRs.Open("SELECT * FROM [Code]", nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                // New codes copy the code text into Layer, are always stored with EntityType POINT
                // and an empty Prefix, and store the checkboxes' nullable booleans directly.
                nexRs.AddNew();
                nexRs.Fields["Code"].Value = tbcode.Text;
                nexRs.Fields["Description"].Value = TbDesc.Text;
                nexRs.Fields["SubCode"].Value = chkSubCodes.IsChecked;
                nexRs.Fields["Layer"].Value = tbcode.Text;
                nexRs.Fields["Category"].Value = sEntityType;
                nexRs.Fields["EntityType"].Value = "POINT";
                nexRs.Fields["InclBlank"].Value = chkIncBlank.IsChecked;
                nexRs.Fields["ScanToTbl"].Value = CBScantotbl.SelectedIndex;
                nexRs.Fields["ClDef"].Value = chkCldef.IsChecked;
                nexRs.Fields["Prefix"].Value = "";

                nexRs.Update();
                nexRs.Close();
                nexConn.Close();

                // Seeds seven fixed attribute rows in columns 1–7. Only Code, in column 4, gets
                // Display 1. getsubcodes shows column 4 and columns above 7, so after a save only
                // the Code row from this set appears in the attribute grid.
                if ((this.chkSubCodes.IsChecked == true))
                {
                    InsertNewAttSql(tbcode.Text, 1, "POINT_ID", "AutoNumber", "DEFAULT", 0, 1, " ");

                    InsertNewAttSql(tbcode.Text, 2, "IMPORTID", "LONG", "DEFAULT", 0, 1, " ");

                    InsertNewAttSql(this.tbcode.Text, 3, "Point_No", "Text50", "DEFAULT", 0, 1, " ");

                    InsertNewAttSql(this.tbcode.Text, 4, "Code", "TEXT50", "DEFAULT", 1, 1, " ");

                    InsertNewAttSql(this.tbcode.Text, 5, "Northing", "Number", "DEFAULT", 0, 1, " ");

                    InsertNewAttSql(this.tbcode.Text, 6, "Easting", "Number", "DEFAULT", 0, 1, " ");

                    InsertNewAttSql(this.tbcode.Text, 7, "Elevation", "Number", "DEFAULT", 0, 1, " ");

                }

                PopulateCodeGrid();

            }
            else if (cmdUpdate.Content.ToString() == "Update")
            {
                // The Code row is located by the selected grid row's code, not by the textbox.
                // RowSelection disables tbcode in Update mode, so the key cannot drift from the
                // text. Code, Layer and Category are left unchanged.
                var selrow = (DataRowView)GridViewCodes.SelectedItems[0];

                if (tbcode.Text == "")
                {
                    MessageBox.Show("Please enter a Code Name", "Code Name", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (TbDesc.Text == "")
                {
                    MessageBox.Show("Please enter a Code Description", "Code Name", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (tbcode.Text.Contains("."))
                {
                    MessageBox.Show("Invalid character (.) detected in the Code value. Please use underscore.", "Code Entry", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (CBScantotbl.Text == null)
                {
                    MessageBox.Show("Please enter a value into the 'Scan To:' field. Please select Point or None.", "Empty Field", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                ADODB.Connection nexConn = new ADODB.Connection();
                nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

                ADODB.Recordset nexRs = new ADODB.Recordset();
                nexRs.Open("SELECT * FROM [Code] where code = '" + SqlText(selrow[0].ToString()) + "'", nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                nexRs.Fields["Description"].Value = TbDesc.Text;
                nexRs.Fields["SubCode"].Value = chkSubCodes.IsChecked;
                nexRs.Fields["InclBlank"].Value = chkIncBlank.IsChecked;
                nexRs.Fields["ScanToTbl"].Value = CBScantotbl.SelectedIndex;
                nexRs.Fields["ClDef"].Value = chkCldef.IsChecked;

                nexRs.Update();
                nexRs.Close();
                nexConn.Close();

                PopulateCodeGrid();
            }
        }

        /// <summary>
        /// Deletes the Code row first and then every Attribute row with the same code, with no
        /// confirmation. Any failure, including having no selected row, is shown as a message.
        /// </summary>
        private void cmdDelete_Click(object sender, RoutedEventArgs e)
        {
            string SQLcode;

            try
            {
                var dr = (DataRowView)GridViewCodes.SelectedItems[0];
                
                SQLcode = "Delete from [Code] Where [Code] = '" + SqlText(dr[0].ToString()) + "'";

                GlobalFunctions.ExecuteCommand(SQLcode, "");
                
                SQLcode = "Delete from [Attribute] Where [Code] = '" + SqlText(dr[0].ToString()) + "'";

                GlobalFunctions.ExecuteCommand(SQLcode, "");


                PopulateCodeGrid();

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
        }

        /// <summary>
        /// For rows already stored (ID other than 0), an edit in the first or second visible column
        /// produces a warning and records the row handle in CurrRow. The handler itself does not
        /// put the previous value back.
        /// </summary>
        private void GridSubCodesV_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            var row = (this.GridSubcodes.SelectedItem as SubCodedata);
            if (row.ID != 0)
            {
                if (e.Column.VisibleIndex == 0)
                {
                    MessageBox.Show("SubCode Attribute value cannot be changed", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Information);
                    CurrRow = e.RowHandle;
                }
                else if (e.Column.VisibleIndex == 1)
                {
                    MessageBox.Show("SubCode Dictionary value cannot be changed", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Information);
                    CurrRow = e.RowHandle;
                }
            }
        }

        /// <summary>
        /// Marks an edit as pending. Add and Delete are disabled until Save or Cancel is used, and
        /// a later row change reloads the grid because suspendupdate is now false.
        /// </summary>
        private void GridSubCodesV_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            suspendupdate = false;
            cmdAddAtt.IsEnabled = false;
            cmdDeleteAtt.IsEnabled = false;
            cmdSaveAtt.IsEnabled = true;
            cmdCancelAtt.IsEnabled = true;
        }

        /// <summary>
        /// Deletes the selected attribute by ID, removes its menu items, closes the gap it leaves
        /// in Column and Display numbering, and drops the matching column from SC_&lt;code&gt; if
        /// that table exists. It then reloads the grid.
        /// </summary>
        private void cmdDeleteAtt_Click(object sender, RoutedEventArgs e)
        {
            SubCodedata selrow = (SubCodedata)this.GridSubcodes.SelectedItem;
            // Column and Display number of the deleted row, saved before any renumbering. The
            // later queries shift the rows after these positions.
            int SCCol = selrow.Column;
            int SCDp = selrow.DisplayNum;

            ADODB.Connection nexConn = new ADODB.Connection();
            nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

            string SQLcode = string.Format("Delete from [Attribute] Where [ID] = {0}", selrow.ID);

            ADODB.Connection FTConn = new ADODB.Connection();
            FTConn.Open(Properties.Settings.Default.ProjectConnectionString);

            nexConn.Execute(SQLcode, out _, -1);
            FTConn.Execute(SQLcode, out _, -1);

            ADODB.Recordset nexRs = new ADODB.Recordset();

            // With ProjID 0, the menu items for this code and attribute pair are deleted.
            if (ProjID == 0)
            {
                SQLcode = string.Format("Delete from [MenuItems] Where [Code] = '{0}' and [Attribute] = '{1}'", SqlText(selrow.Code), SqlText(selrow.Attribute));
                FTConn.Execute(SQLcode, out _, -1);

                nexRs.Open(string.Format("SELECT * FROM [Attribute] where [Code] = '{0}' and [Column] > {1} order by [Column]", SqlText(selrow.Code), SCCol), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                while (nexRs.EOF == false)
                {
                    int rdCol = (int)nexRs.Fields["Column"].Value;

                    nexRs.Update();
                    nexRs.MoveNext();
                }
                nexRs.Close();
            }
            else
            {
                
                SQLcode = string.Format("Delete from [MenuItems] Where [Code] = '{0}' and projID = {1}", SqlText(selrow.Code), selrow.ProjID);

                nexRs.Open(string.Format("SELECT * FROM [Attribute] where [Code] = '{0}' and [Column] > {1} and projid = {2} order by [Column]", SqlText(selrow.Code), SCCol,selrow.ProjID), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                // Moves every later column of the same project down by one.
                while (nexRs.EOF == false)
                {
                    int rwCol = (int)nexRs.Fields["Column"].Value;
                    nexRs.Fields["Column"].Value = rwCol - 1;
                    nexRs.Update();
                    nexRs.MoveNext();
                }
                nexRs.Close();
            }

            // Rows at or after the deleted Column, other than the deleted ID itself, drop one
            // Column. With ProjID 0, deleting column 8 when columns 9 and 10 exist leaves them as
            // 8 and 9.
            if (ProjID > 0)
            {
                nexRs.Open(string.Format("SELECT * FROM [Attribute] where [Code] = '{0}' and [Column] >= {1} and projid = {2} and not id = {3} order by [Column]", SqlText(selrow.Code), SCCol, selrow.ProjID, selrow.ID), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);
            }
            else
            {
                nexRs.Open(string.Format("SELECT * FROM [Attribute] where [Code] = '{0}' and [Column] >= {1} and not id = {2} order by [Column]", SqlText(selrow.Code), SCCol,selrow.ID), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);
            }

            while (nexRs.EOF == false)
            {
                int SCRdCol = (int)nexRs.Fields["Column"].Value;
                nexRs.Fields["Column"].Value = SCRdCol - 1;
                nexRs.Update();
                nexRs.MoveNext();
            }
            nexRs.Close();

            nexRs = new ADODB.Recordset();
            
            // Reselects rows whose Display is at or after the deleted row's Display, ordered by
            // Column, for renumbering.
            if (ProjID > 0)
            {
                nexRs.Open(string.Format("SELECT * FROM [Attribute] where [Code] = '{0}' and [Display] >= {1} and projid = {2} and not id = {3} order by [Column]", SqlText(selrow.Code), SCDp, selrow.ProjID, selrow.ID), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);
            }
            else
            {
                nexRs.Open(string.Format("SELECT * FROM [Attribute] where [Code] = '{0}' and [Display] >= {1} and not id = {2} order by [Column]", SqlText(selrow.Code), SCDp, selrow.ID), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);
            }

            // Starting one below the deleted Display makes the first renumbered row take the freed
            // value. For example, deleting Display 3 gives the remaining rows, in Column order,
            // Display 3, 4, 5 and so on.
            SCDp = SCDp - 1;
            while (nexRs.EOF == false)
            {
                SCDp = SCDp + 1;
                nexRs.Fields["Display"].Value = SCDp;
                nexRs.Update();
                nexRs.MoveNext();
            }

            // The physical column is dropped only when the schema listing returned by
            // GlobalFunctions.QuerySchema contains SC_<code>. A failed drop is reported but does
            // not stop the reload.
            if (GlobalFunctions.QuerySchema("").Contains("SC_" + selrow.Code))
            {
                try
                {
                    SQLcode = "ALTER TABLE " + SqlName("SC_" + selrow.Code) + " DROP " + SqlName(selrow.Attribute);
                    nexConn.Execute(SQLcode, out _, -1);
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error Deleting From Table (SC_" + selrow.Code + ")", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
          
            nexConn.Close();
            FTConn.Close();
            
            var stopWatch = Stopwatch.StartNew();
            // The UI thread blocks for one second before the grid is reloaded. The wait cursor is
            // set for the duration of the reload.
            System.Threading.Thread.Sleep(1000);
            GridSubcodes.Cursor = System.Windows.Input.Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();

            // In FT mode the grid reloads by FTCode; otherwise it reloads by the code in the
            // textbox.
            if (ftmainform != null)
            {
                GetFTAttributes(FTCode);
            }
            else
            {
                getsubcodes(tbcode.Text.ToString());
            }

            stopWatch.Stop();
            GridSubcodes.Cursor = System.Windows.Input.Cursors.Arrow;

        }

        /// <summary>
        /// Appends an unsaved attribute row and opens its editor. ID 0 marks the row as new for
        /// cmdSaveAtt_Click, and Save/Cancel are enabled until one of them is used.
        /// </summary>
        private void cmdAddAtt_Click(object sender, RoutedEventArgs e)
        {
            

            try
            {
                int rowcount = 0;
                SubCodedata newrow = new SubCodedata();

                // Refreshes the Display choices of the existing grid rows before the new row is
                // appended.
                loaddisplay(tbcode.Text, newrow);

                var od = this.GridSubcodes.GetRow(rowcount) as SubCodedata;

                // After this loop, rowcount equals the number of existing rows, which is the index
                // the new row takes. For example, with 3 rows the new row is GetRow(3).
                while (od != null)
                {
                    loaddisplay(od.Code, od);

                    rowcount = rowcount + 1;
                    od = this.GridSubcodes.GetRow(rowcount) as SubCodedata;
                }

                newrow.ID = 0;
                newrow.Code = tbcode.Text;
                // Column is the current maximum for this code plus one, from GetNextColumnNumber.
                // The row starts as TEXT50, not displayed, not required, with an empty suffix.
                newrow.Column = GetNextColumnNumber(tbcode.Text);
                newrow.Attribute = "";
                newrow.DictionaryName = "TEXT50";
                newrow.DisplayNum = 0;
                newrow.Suffix = "";
                newrow.Required = false;
                
                newrow.AutoGen = true;
                this.SubCodes.Add(newrow);
                this.suspendupdate = false;
                GridSubCodesV.Focusable = true;
                cmdAddAtt.IsEnabled = false;
                cmdCancelAtt.IsEnabled = true;
                cmdSaveAtt.IsEnabled = true;
                cmdDeleteAtt.IsEnabled = false;
                // Ends with suspendupdate true, so the selection change caused by focusing the new
                // row does not trigger the reload in GridSubcodes_SelectedItemChanged. That reload
                // rebuilds from the database and would drop the unsaved row.
                suspendupdate = true;
                // Deferred to Render priority so the grid has produced the new row before it is
                // focused, the first visible column is selected and its editor is opened.
                this.GridSubCodesV.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                GridSubCodesV.Focusable = true;
                GridSubCodesV.FocusedRow = this.GridSubcodes.GetRow(rowcount);
                GridSubCodesV.FocusedColumn = GridSubCodesV.VisibleColumns[0];
                GridSubCodesV.ShowEditor();
            }), System.Windows.Threading.DispatcherPriority.Render, new object[] { });
            }
            catch (System.Exception ex)
            {

            }

            suspendupdate = true;
        }

        /// <summary>
        /// If an edit is pending (suspendupdate false), moving to another row reloads the grid from
        /// the database, which discards unsaved changes, and resets the attribute buttons. The menu
        /// items button is enabled only for rows whose dictionary is MENU, in any case.
        /// </summary>
        private void GridSubcodes_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // The row is captured before any reload, so the MENU check below uses the object
                // that was selected.
                SubCodedata row = this.GridSubcodes.SelectedItem as SubCodedata;

                if (suspendupdate != true)
                {
                    this.suspendupdate = true;

                    if (ftmainform != null)
                    {
                        GetFTAttributes(FTCode);
                    }
                    else
                    {
                        getsubcodes(tbcode.Text);
                    }
                    cmdAddAtt.IsEnabled = true;
                    cmdDeleteAtt.IsEnabled = true;
                    cmdSaveAtt.IsEnabled = false;
                    cmdCancelAtt.IsEnabled = false;
                }
                if (row != null && row.DictionaryName.ToUpper() == "MENU")
                {
                    cmdmnuItems.IsEnabled = true;
                }
                else
                {
                    cmdmnuItems.IsEnabled = false;
                }
                
            }
            catch (System.Exception ex)
            {

            }

            
        }

        /// <summary>
        /// Opens the menu item editor as a modal dialog for the selected MENU attribute. It passes
        /// the code, description, attribute name, ftmainform and this window. The button is enabled
        /// only when such a row is selected.
        /// </summary>
        private void cmdmnuItems_Click(object sender, RoutedEventArgs e)
        {
            SubCodedata subCodedata = this.GridSubcodes.SelectedItem as SubCodedata;

            wndMenuItems tform = new wndMenuItems();
            tform.ftmainform = this.ftmainform;
            tform.tbcode.Text = this.tbcode.Text;
            tform.TbDesc.Text = this.TbDesc.Text;
            tform.tbattribute.Text = subCodedata.Attribute;
            tform.codeform = this;
            tform.Title =tform.Title + " for " + tbcode.Text;
            tform.Owner = this;
            tform.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            tform.ShowDialog();
        }
    
        /// <summary>
        /// In FT mode the Code tab cannot be shown; selecting it switches straight back to
        /// Attributes. For ordinary codes, the Attributes tab opens only when the focused code's
        /// SubCode column reads YES; otherwise the Code tab is selected again.
        /// </summary>
        private void myTabControl1_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            if (e.NewSelectedIndex == 0)
            {
                if (ftmainform != null)
                {
                    this.myTabControl1.SelectedIndex = 1;
                }
                else
                {
                    this.Title = "Codes";
                }
               
            }
            else if (e.NewSelectedIndex == 1)
            {
                if (this.GridViewCodes.GetFocusedRow() != null)
                {
                    DataRowView row = (DataRowView)this.GridViewCodes.GetFocusedRow();

                    if (this.bFTCategory != true)
                    {
                        if (row["Subcode"].ToString() == "YES")
                        {
                            this.Title = "Subcodes For Code - '" + row["Code"].ToString() + "'";
                        }
                        else
                        {
                            this.Title = "Codes";
                            this.myTabControl1.SelectedIndex = 0;
                        }
                    }
                    else if (this.bFTCategory == true)
                    {
                        this.Title = "Attributes For '" + FTCode + "'";
                    }
                }
                else if (FTCode.Length > 0)
                {
                    this.Title = "Attributes For '" + FTCode + "'";
                }
            }

        }

        /// <summary>
        /// Saves the selected attribute row. A row with a non-zero ID updates its stored Attribute
        /// record and may alter the column type in the table named by its code. A row with ID 0 is
        /// inserted as a new attribute.
        /// </summary>
        private void cmdSaveAtt_Click(object sender, RoutedEventArgs e)
        {
            ADODB.Connection nexConn = new ADODB.Connection();
            ADODB.Recordset nexRs = new ADODB.Recordset();
            string SQLcode = "";
            int rowCount = 0;

            SubCodedata row = this.GridSubcodes.SelectedItem as SubCodedata;
            if (row != null && row.ID != 0)
            {
                //*******************
                // Update Code SubCode Attribute
                // ********************
                try
                {
                    nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

                    // Existing rows are written only while an edit is pending.
                    if (this.suspendupdate != true)
                    {
                        Cursor = System.Windows.Input.Cursors.Wait;
                        System.Windows.Forms.Application.DoEvents();
                        nexRs.Open("SELECT * FROM Attribute where ID = "+ row.ID.ToString(), nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                        // For the attribute row whose code is CODE, only Display is stored.
                        if (row.Code.ToUpper() == "CODE")
                        {
                            Cursor = System.Windows.Input.Cursors.Wait;
                            nexRs.Fields["Display"].Value = row.DisplayNum;
                            nexRs.Update();
                            nexRs.Close();
                        }
                        else
                        {
                            // The column type used for NUMBER is Double, or FLOAT after
                            // TranslateFieldTypeSqlSvr when the project database is SQL Server.
                            string sType = "Double";
                            if (Properties.Settings.Default.DBTypeSQL == true)
                            {
                                sType = TranslateFieldTypeSqlSvr(sType);
                            }

                            GridSubcodes.Cursor = System.Windows.Input.Cursors.Wait;
                            nexRs.Fields["Display"].Value = row.DisplayNum;
                            nexRs.Fields["Suffix"].Value = row.Suffix;
                            nexRs.Fields["Required"].Value = row.Required;

                            // Each dictionary value is stored in the Attribute row and then
                            // rewritten in the grid into a display form. For example, TEXT50
                            // stores TEXT50, alters the column to TEXT and shows Text(50). NUMBER
                            // alters the column to Double or FLOAT. TEXT255 and MENU only update
                            // the Attribute row, with no ALTER.
                            if (row.DictionaryName == "NUMBER")
                            {
                                row.DictionaryName = "NUMBER";
                                nexRs.Fields["Dictionary"].Value = "Number";
                                SQLcode = string.Format("ALTER TABLE {0} ALTER COLUMN {1} {2} NULL", SqlName(row.Code), SqlName(row.Attribute), sType);
                                nexConn.Execute(SQLcode, out _, -1);
                            }
                            else if (row.DictionaryName == "TEXT50")
                            {
                                row.DictionaryName = "Text(50)";
                                nexRs.Fields["Dictionary"].Value = "TEXT50";
                                SQLcode = string.Format("ALTER TABLE {0} ALTER COLUMN {1} {2} NULL", SqlName(row.Code), SqlName(row.Attribute), "TEXT");
                                nexConn.Execute(SQLcode, out _, -1);
                            }
                            else if (row.DictionaryName == "TEXT255")
                            {
                                row.DictionaryName = "Text(255)";
                                nexRs.Fields["Dictionary"].Value = "TEXT255";
                            }
                            else if (row.DictionaryName == "MENU")
                            {
                                row.DictionaryName = "MENU";
                                nexRs.Fields["Dictionary"].Value = "Menu";
                            }

                            nexRs.Update();
                            nexRs.Close();
                        }
                    }
                    else
                    {
                        suspendupdate = false;
                    }

                    cmdAddAtt.IsEnabled = true;
                    cmdDeleteAtt.IsEnabled = true;
                    cmdSaveAtt.IsEnabled = false;
                    cmdCancelAtt.IsEnabled = false;

                }
                catch (System.Exception ex)
                {
                    MessageBox.Show(ex.Message, "Update Attribute", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // The connection and recordset are closed whether the update succeeded or failed.
                if (nexConn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    nexConn.Close();
                }

                if (nexRs.State == (int)ObjectStateEnum.adStateOpen)
                {
                    nexRs.Close();
                }

            }
            else
            {
                //*******************
                // Add New Attribute
                // ********************

                if (ftmainform != null)
                {
                    nexConn.Open(Properties.Settings.Default.ProjectConnectionString);
                    ADODB.Recordset adoRs = new ADODB.Recordset();

                    try
                    {
                        SQLcode = string.Format("Select [Attribute] From [Attribute] Where [Attribute] = '{0}' And [Code] = '{1}'", SqlText(row.Attribute), SqlText(row.Code));
                        adoRs.Open(SQLcode, nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                        if (adoRs.RecordCount > 0)
                        {
                            if (adoRs.Fields["Attribute"].Value.ToString().ToLower() == "ftid" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "aid" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "mid" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "station" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "code" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "beg_sta" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "end_sta" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "beg_mea" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "end_mea" ||
                                adoRs.Fields["Attribute"].Value.ToString().ToLower() == "measure")
                            {
                                MessageBox.Show("Attribute already exists as a default attribute in the database!", "FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                            else
                            {
                                MessageBox.Show("Attribute already exists!", "FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }

                            if (adoRs.State == (int)ObjectStateEnum.adStateOpen)
                            {
                                adoRs.Close();
                            }

                            if (nexConn.State == (int)ObjectStateEnum.adStateOpen)
                            {
                                nexConn.Close();
                            }

                            return;
                        }
                        else
                        {
                            // Required is passed to InsertNewAttSql as 1 or 0, and InsertNewAttSql
                            // stores it as -1 or 0.
                            int SumReq = 0;
                            if (row.Required)
                            {
                                SumReq = 1;
                            }
                            else
                            {
                                SumReq = 0;
                            }

                            InsertNewAttSql(this.tbcode.Text, row.Column, row.Attribute, row.DictionaryName, "DEFAULT", row.DisplayNum, SumReq, row.Suffix);

                            // The dictionary is mapped to the type name that ftmainform.AddField
                            // receives, with MENU becoming Text(255). The translated name also
                            // remains in DictionaryName for the type mapping further down.
                            if (row.DictionaryName == "NUMBER")
                            {
                                row.DictionaryName = "NUMBER";
                            }
                            else if (row.DictionaryName == "TEXT50")
                            {
                                row.DictionaryName = "Text(50)";
                            }
                            else if (row.DictionaryName == "TEXT255")
                            {
                                row.DictionaryName = "Text(255)";
                            }
                            else if (row.DictionaryName == "MENU")
                            {
                                row.DictionaryName = "Text(255)";
                            }

                            ftmainform.AddField(FTCode, row.Attribute, row.DictionaryName);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        if (adoRs.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            adoRs.Close();
                        }

                        if (nexConn.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            nexConn.Close();
                        }

                        MessageBox.Show("An Error occurred while checking Attribute table: " + ex.Message, "FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    
                }

                if (row.Attribute.Trim() == "")
                {
                    System.Windows.Forms.MessageBox.Show("SubCode Attribute value cannot be blank", "Invalid Entry", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                }
                else
                {
                    int iReq = 0;
                    if (row.Required)
                    {
                        iReq = 1;
                    }
                    else
                    {
                        iReq = 0;
                    }

                    // Outside FT mode the Attribute row is inserted here, once the name is known
                    // not to be blank.
                    if (ftmainform == null)
                    {
                        InsertNewAttSql(this.tbcode.Text, row.Column, row.Attribute, row.DictionaryName, "DEFAULT", row.DisplayNum, iReq, row.Suffix);
                    }

                    // Builds the SQL type for the SC_<code> column from DictionaryName. TEXT255
                    // becomes VarChar(255), TEXT50 becomes VarChar(50), NUMBER becomes NUMERIC(20)
                    // and AutoNumber becomes AutoIncrement. Names matching none of these, such as
                    // MENU, leave SQLcode empty, so no column is added.
                    if (row.DictionaryName.IndexOf("TEXT") >= 0)
                    {
                        SQLcode = row.DictionaryName.Replace("TEXT", "VarChar(");
                        SQLcode = SQLcode + ")";
                    }
                    else if (row.DictionaryName.IndexOf("NUMBER") >= 0)
                    {
                        SQLcode = "NUMERIC(20)";
                    }
                    else if (row.DictionaryName.IndexOf("AutoNumber") >= 0)
                    {
                        SQLcode = "AutoIncrement";
                    }

                    // The SC_<code> column is added only when mainform is set, the table exists
                    // and a type was found. A failure is shown but does not stop the reload.
                    if (mainform != null)
                    {
                        if (GlobalFunctions.QuerySchema("").Contains("SC_" + row.Code))
                        {
                            if (SQLcode != "")
                            {
                                try
                                {
                                    SQLcode = string.Format("ALTER TABLE {0} ADD {1} {2} NULL", SqlName("SC_" + row.Code), SqlName(row.Attribute), SQLcode);
                                    nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

                                    nexConn.Execute(SQLcode, out _, -1);
                                }
                                catch (System.Exception ex)
                                {
                                    MessageBox.Show(ex.Message, "Error Inserting Into Table (SC_" + row.Code + ")", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                finally
                                {
                                    if (nexConn.State == (int)ObjectStateEnum.adStateOpen)
                                    {
                                        nexConn.Close();
                                    }
                                }
                            }

                        }
                    }

                    var stopWatch = Stopwatch.StartNew();
                    System.Threading.Thread.Sleep(1000);
                    GridSubcodes.Cursor = System.Windows.Input.Cursors.Wait;
                    System.Windows.Forms.Application.DoEvents();

                    if (ftmainform != null)
                    {
                        GetFTAttributes(FTCode);
                    }
                    else
                    {
                        getsubcodes(tbcode.Text.ToString());
                    }
                    stopWatch.Stop();

                    GridSubcodes.Cursor = System.Windows.Input.Cursors.Arrow;

                    this.suspendupdate = true;
                    cmdAddAtt.IsEnabled = true;
                    cmdDeleteAtt.IsEnabled = true;
                    cmdSaveAtt.IsEnabled = false;
                    cmdCancelAtt.IsEnabled = false;
                }
            }

            // After either branch, rebuilds the Display choices for every row now in the grid.
            SubCodedata displayorder = this.GridSubcodes.GetRow(rowCount) as SubCodedata;

            while (displayorder != null)
            {
                loaddisplay(displayorder.Code, displayorder);

                rowCount = rowCount + 1;
                displayorder = this.GridSubcodes.GetRow(rowCount) as SubCodedata;
            }
        }

        /// <summary>
        /// Discards pending edits and unsaved new rows by reloading attributes from the database,
        /// then returns the buttons to the idle state.
        /// </summary>
        private void cmdCancelAtt_Click(object sender, RoutedEventArgs e)
        {
            if (ftmainform != null)
            {
                GetFTAttributes(FTCode);
            }
            else
            {
                getsubcodes(tbcode.Text.ToString());
            }

            this.suspendupdate = true;
            cmdAddAtt.IsEnabled = true;
            cmdDeleteAtt.IsEnabled = true;
            cmdSaveAtt.IsEnabled = false;
            cmdCancelAtt.IsEnabled = false;
        }

        private void cmdRetrieveAttributeFieldNames_Click(object sender, RoutedEventArgs e)
        {
            DXOpenFileDialog fileDialog = new DXOpenFileDialog();

            try
            {
                fileDialog.Title = "Select CSV file";
                fileDialog.Filter = "TEXT|*.txt|CSV|*.CSV";
                // FilterIndex is 1-based, so 2 preselects the CSV filter.
                fileDialog.FilterIndex = 2;
                fileDialog.Multiselect = false;

                if (!fileDialog.ShowDialog().GetValueOrDefault())
                {
                    return;
                }

                // Any failure while reading or importing is reported with the same generic
                // message.
                GetAttributeStructure(fileDialog.FileName);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Unable to connect to the file selected.", "Read Header", MessageBoxButton.OK, MessageBoxImage.Error);
            }
          
        }

        /// <summary>
        /// Deletes an FT configuration in stages. The user confirms the deletion, is offered a CSV
        /// export of the attribute grid, and then enters a password. Only after all of that are the
        /// Code row and the table named FTCode removed. Answering No or Cancel to the export prompt
        /// ends without deleting anything.
        /// </summary>
        private void cmdDeleteConfiguration_Click(object sender, RoutedEventArgs e)
        {
            string sql;

            // Holds the name of the step in progress, so the generic error message can say which
            // step failed.
            string cmd = "";

            ADODB.Connection c = new ADODB.Connection();

            try
            {
                if (MessageBox.Show(FTCode + " table will be deleted and all related data in other tables will be deleted!", "Warning!", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return;
                }

                if (MessageBox.Show("Please export the attribute structure for retrieving later!", "Export Attributes", MessageBoxButton.YesNoCancel, MessageBoxImage.Information) ==MessageBoxResult.Yes)
                {
                    DXSaveFileDialog fileDialog = new DXSaveFileDialog();
                    fileDialog.Title = "Export Attribute Structure";
                    fileDialog.Filter = "CSV File|*.CSV";

                    bool? frm2 = fileDialog.ShowDialog();
                    if (frm2 == false)
                    {
                        if (c.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            c.Close();
                        }
                        return;
                    }

                    // The exported CSV is the format that GetAttributeStructure reads back through
                    // the retrieve button.
                    GridSubCodesV.ExportToCsv(fileDialog.FileName);
                
                    wndEnterPassword tform1 = new wndEnterPassword();
                    tform1.Owner = this;
                    tform1.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    tform1.lblCommand.Content = "Please Enter the Password to Delete the Configuration:";
                    tform1.ShowDialog();
                    // Deletion proceeds only when the entered text equals the
                    // CodeConfigurationPassword setting.
                    if (tform1.txtPassword.Text == Properties.Settings.Default.CodeConfigurationPassword)
                    {
                        cmd = "Opening Database";
                   
                        if (c.State == (int)ObjectStateEnum.adStateClosed)
                        {
                            c.Open(Properties.Settings.Default.ProjectConnectionString);
                        }

                        // Only the Code row is deleted here; its Attribute rows are not touched.
                        // The connection is closed and reopened before the DROP TABLE.
                        sql = "Delete from [Code] where [Code] = '" + SqlText(FTCode.Trim()) + "'";
                        cmd = "Deleting Code and Attributes.";
                        c.Execute(sql, out _, -1);

                        if (c.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            c.Close();
                        }

                        cmd = "Deleting Table";
                        if (c.State == (int)ObjectStateEnum.adStateClosed)
                        {
                            c.Open(Properties.Settings.Default.ProjectConnectionString);
                        }

                        c.Execute("DROP TABLE " + SqlName(FTCode), out _, -1);


                        cmd = "Closing Database";

                        this.Close();
                    }
                    else
                    {
                        MessageBox.Show("Password is incorrect!", "Password", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                }
                else if (c.State == (int)ObjectStateEnum.adStateOpen)
                {
                    c.Close();
                }
            }
            catch (System.Exception ex)
            {
                if (ex.Message.Contains("does not exist"))
                {
                    MessageBox.Show(FTCode+ " table does not exist.", "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else if (ex.Message.Contains("it is already in use by another person or process"))
                {
                    MessageBox.Show(ex.Message, "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    MessageBox.Show("Unable to Complete Action: " + cmd, "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (c.State == (int)ObjectStateEnum.adStateOpen)
                {
                    c.Close();
                }

                this.Close();
            }
        }

        /// <summary>
        /// Maps a dictionary or type name to a column type, case-insensitively. Without SQL Server,
        /// only menu changes (to Text(255)). With SQL Server, for example, number and double become
        /// FLOAT, long becomes INT, yesno becomes Bit, date becomes DATETIME, autonumber becomes
        /// integer PRIMARY KEY, and unknown names fall to VARCHAR(255).
        /// </summary>
        public string TranslateFieldTypeSqlSvr(string typename)
        {
            if (!Properties.Settings.Default.DBTypeSQL)
            {
                if (typename.ToLower() == "menu")
                {
                    return "Text(255)";
                }

                return typename;
            }
            else if (Properties.Settings.Default.DBTypeSQL)
            {
                // text255 and menu return varchar(255), and text50 returns varchar(50), before the
                // switch is reached.
                if (typename.ToLower() == "text255" || typename.ToLower() == "menu")
                {
                    return "varchar(255)";
                }
                else if (typename.ToLower() == "text50")
                {
                    return typename.ToLower().Replace("text50", "varchar(50)");
                }

                switch (typename.ToLower() ?? "")
                {
                    case "text50":
                        return "VARCHAR(50)";

                    case "text255":
                        return "VARCHAR(255)";

                    case "autonumber":
                        return "integer PRIMARY KEY";

                    case "number":
                        return "FLOAT";

                    case "double":
                        return "FLOAT";

                    case "memo":
                        return "VARCHAR(255)";

                    case "date":
                        return "DATETIME";

                    case "typelong": case "long":
                        return "INT";

                    case "yesno":
                        return "Bit";

                    default:
                        return "VARCHAR(255)";
                }
            }

            return null;
        }

        /// <summary>
        /// Prepares Display and dictionary choices for editing. It uses the selected row, or the
        /// first grid row with its Code cleared when nothing is selected.
        /// </summary>
        private void EditRow(object sender, RoutedEventArgs e)
        {
            SubCodedata od;

            //load subcode default table
            if (this.GridSubcodes.SelectedItems.Count > 0)
            {
                od = (SubCodedata)this.GridSubcodes.SelectedItems[0];
                loaddisplay(od.Code, od);
            }
            else
            {
                od = this.GridSubcodes.GetRow(0) as SubCodedata;
                od.Code = "";
            }

            loaddictionary(od);
        }

        /// <summary>
        /// With whatreturn 0, returns the highest Column for the code plus one. Otherwise it
        /// returns the number of Attribute rows. A code with no rows gives a null MAX, which
        /// becomes 0 and therefore column 1. Columns 1–9 give 10. A failed query returns the value
        /// reached so far, usually 0.
        /// </summary>
        private int GetNextColumnNumber(string sCode, int whatreturn = 0)
        {
            int iGetNextColumnNumber = 0;

            try
            {
                string SQLcode = "";

                if (whatreturn == 0)
                {
                    SQLcode = "SELECT max([Column]) FROM [Attribute] where [Code] = '" + SqlText(sCode) + "'";
                }
                else
                {
                    SQLcode = "SELECT count(*) FROM [Attribute] where [Code] = '" + SqlText(sCode) + "'";
                }

                DataTable edt = GlobalFunctions.QueryDataTable(SQLcode, "");

                iGetNextColumnNumber = edt.Rows[0][0] is System.DBNull ? 0 : Convert.ToInt32(edt.Rows[0][0]);


                if (whatreturn == 0)
                {
                    iGetNextColumnNumber = iGetNextColumnNumber + 1;
                }

                return iGetNextColumnNumber;

            }
            catch (System.Exception ex)
            {
                return iGetNextColumnNumber;
            }
        }

        private void GridViewCodes_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            RowSelection();
        }

        /// <summary>
        /// Copies the focused code row into the edit controls, reloads its attributes, and switches
        /// the window to Update mode. A negative focused handle means no data row is focused, so
        /// the method only disables Delete and returns.
        /// </summary>
        private void RowSelection()
        {
            if (this.tblCodes.FocusedRowHandle > -1)
            {
                cmdDelete.IsEnabled = true;
            }
            else
            {
                cmdDelete.IsEnabled = false;
            }

            if (this.tblCodes.FocusedRowHandle < 0)
            {
                return;
            }

            var lrow = (GridViewCodes.GetFocusedRow() as System.Data.DataRowView);

            this.tbcode.Text = Convert.ToString(lrow["Code"]);
            SelectedCode = this.tbcode.Text;

            try
            {
                this.TbDesc.Text = Convert.ToString(lrow["Description"]);
            }
            catch (System.Exception ex)
            {
                this.TbDesc.Text = "";
            }

            try
            {
                // Each field is read in its own try block, so a missing or unconvertible column
                // resets only that control.
                this.chkIncBlank.IsChecked = Convert.ToBoolean(lrow["IncludeBlank"]);
            }
            catch (System.Exception ex)
            {
                this.chkIncBlank.IsChecked = false;
            }

            try
            {
                if (Convert.ToString(lrow["subcode"]) == "YES")
                {
                    this.chkSubCodes.IsChecked = true;
                }
                else
                {
                    this.chkSubCodes.IsChecked = false;
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            try
            {
                // The grid stores ScanToTbl as NONE or POINT. NONE maps back to index 0, and
                // anything else maps to index 1.
                if ((Convert.ToString(lrow["ScanToTbl"]) == "NONE"))
                {
                    this.CBScantotbl.SelectedIndex = 0;
                }
                else
                {
                    this.CBScantotbl.SelectedIndex = 1;
                }
            }
            catch (System.Exception ex)
            {
            }

            try
            {
                // Selects the combo item equal to the stored field name. If no item matches, the
                // stored text is placed in the editor instead, so a value that is not among the
                // listed codes still shows.
                var FieldNameForMatChg = lrow["FieldNameForMatChg"];
                this.cbomatchangecode.SelectedIndex = -1;
                this.cbomatchangecode.EditValue = "";

                if ((!(lrow["FieldNameForMatChg"] is System.DBNull)))
                {
                    this.cbomatchangecode.SelectedIndex = this.cbomatchangecode.Items.IndexOf(lrow["FieldNameForMatChg"]);

                    if (this.cbomatchangecode.SelectedIndex == -1)
                    {
                        this.cbomatchangecode.Text = Convert.ToString(lrow["FieldNameForMatChg"]);
                    }
                }
            }
            catch (System.Exception ex)
            {
            }

            try
            {
                if ((Convert.ToString(lrow["CLDef"]) == "YES"))
                {
                    this.chkCldef.IsChecked = true;
                }
                else
                {
                    this.chkCldef.IsChecked = false;
                }
            }
            catch (System.Exception ex)
            {
                this.chkCldef.IsChecked = false;
            }


            this.GridSubcodes.ItemsSource = null;
            if (ftmainform != null)
            {
                GetFTAttributes(FTCode);
            }
            else
            {
                getsubcodes(tbcode.Text);
            }

            // Update mode keeps the code textbox disabled, because cmdUpdate_Click finds the row
            // by the originally selected code.
            cmdUpdate.Content = "Update";
            cmdAdd.IsEnabled = true;
            cmdDelete.IsEnabled = true;
            tbcode.IsEnabled = false;
        }

        /// <summary>
        /// Loads a non-FT code's attributes into GridSubcodes. Only column 4 and columns above 7
        /// are shown, so with columns 1–9 the rows shown are 4, 8 and 9. If the code has no
        /// Attribute rows, the grid is left without an ItemsSource.
        /// </summary>
        private void getsubcodes(string code)
        {
            try
            {
                this.GridSubcodes.ItemsSource = null;
            }
            catch
            {

            }

            subcodedisplay.Clear();

            DataTable edt = GlobalFunctions.QueryDataTable("SELECT * FROM [Attribute] WHERE [Code] = '" + SqlText(code) + "' ORDER BY [Column]", "");

            if (edt.Rows.Count > 0)
            {
                this.SubCodes = new System.Collections.ObjectModel.ObservableCollection<SubCodedata>();

                for (int c = 0; c < edt.Rows.Count; c++)
                {
                    if (edt.Rows[c].Field<int>("column") == 4 | edt.Rows[c].Field<int>("column") > 7)
                    {
                        Cursor = System.Windows.Input.Cursors.Wait;
                        System.Windows.Forms.Application.DoEvents();

                        SubCodedata newsrow = new SubCodedata();

                        newsrow.ID = edt.Rows[c].Field<int>("id");
                        newsrow.Code = edt.Rows[c].Field<string>("Code");
                        newsrow.Column = edt.Rows[c].Field<int>("column");
                        newsrow.Attribute = edt.Rows[c].Field<string>("Attribute");
                        newsrow.DictionaryName = edt.Rows[c].Field<string>("Dictionary");
                        newsrow.Entity = edt.Rows[c].Field<string>("Entity");
                        // A null Display, Length or Projid becomes 0. The other fields are read as
                        // non-nullable types.
                        newsrow.DisplayNum = edt.Rows[c].Field<int?>("Display").GetValueOrDefault();
                        newsrow.Suffix = edt.Rows[c].Field<string>("suffix");
                        newsrow.Length = edt.Rows[c].Field<int?>("Length").GetValueOrDefault();
                        newsrow.DecimalPlaces = edt.Rows[c].Field<int>("DecimalPlaces");


                        newsrow.MinimumValue = edt.Rows[c].Field<double>("MinimumValue");
                        newsrow.MaximumValue = edt.Rows[c].Field<double>("Maximumvalue");
                        newsrow.DefaultValue = edt.Rows[c].Field<string>("DefaultValue");
                        newsrow.Required = edt.Rows[c].Field<bool>("Required");
                        newsrow.Format = edt.Rows[c].Field<string>("Format");
                        newsrow.AutoGen = edt.Rows[c].Field<bool>("AutoGen");
                        newsrow.ProjID = edt.Rows[c].Field<int?>("Projid").GetValueOrDefault();

                        this.SubCodes.Add(newsrow);
                    }
                }

                this.GridSubcodes.ItemsSource = this.SubCodes;

                // Grid columns are hidden and sized by position, so the order of SubCodedata's
                // bound columns matters. Columns 3–6 and 12 stay visible.
                this.GridSubcodes.Columns[0].Visible = false;
                this.GridSubcodes.Columns[1].Visible = false;
                this.GridSubcodes.Columns[2].Visible = false;
                this.GridSubcodes.Columns[7].Visible = false;
                this.GridSubcodes.Columns[8].Visible = false;
                this.GridSubcodes.Columns[9].Visible = false;
                this.GridSubcodes.Columns[10].Visible = false;
                this.GridSubcodes.Columns[11].Visible = false;
                this.GridSubcodes.Columns[13].Visible = false;
                this.GridSubcodes.Columns[14].Visible = false;
                this.GridSubcodes.Columns[15].Visible = false;

                double widthfactor = 5.26;

                // Each visible column gets the grid width divided by 5.26; a 526-wide grid gives
                // 100 per column.
                this.GridSubcodes.Columns[3].Width = this.GridSubcodes.Width / widthfactor;
                this.GridSubcodes.Columns[4].Width = this.GridSubcodes.Width / widthfactor;
                this.GridSubcodes.Columns[5].Width = this.GridSubcodes.Width / widthfactor;
                this.GridSubcodes.Columns[6].Width = this.GridSubcodes.Width / widthfactor;
                this.GridSubcodes.Columns[12].Width = this.GridSubcodes.Width / widthfactor;

                Cursor = System.Windows.Input.Cursors.Arrow;
                System.Windows.Forms.Application.DoEvents();
            }
        }

        /// <summary>
        /// Rebuilds the codes grid from Code rows, filtered by bFTCategory and ordered by Code.
        /// Stored integers are turned into display values: SubCode and CLDef become YES or NO,
        /// InclBlank becomes the IncludeBlank boolean, ScanToTbl becomes NONE or POINT, and SYMID
        /// is set to 1.
        /// </summary>
        private void PopulateCodeGrid()
        {
            DataTable dt_table = new DataTable();

            string sqlcode = string.Format("SELECT * FROM [Code]");

            if (!bFTCategory)
            {
                // AND binds tighter than OR, so this keeps codes whose EntityType is neither
                // FT_Line nor FT_Point, plus codes with a null EntityType.
                sqlcode += " WHERE ([Code].[EntityType] <> 'FT_Line') AND ([Code].[EntityType] <> 'FT_Point') or ([Code].[EntityType] is Null)";
            }
            else
            {
                sqlcode += " WHERE ([Code].[EntityType] = 'FT_Line') OR ([Code].[EntityType] = 'FT_Point')";
            }
            
            sqlcode += " ORDER BY [Code]";

            DataTable edt = GlobalFunctions.QueryDataTable(sqlcode, "");

            DataRow dr;
            this.GridViewCodes.ItemsSource = null;

            dt_table.Columns.Add("Code", typeof(string));
            dt_table.Columns.Add("Description", typeof(string));
            dt_table.Columns.Add("SYMID", typeof(int));
            dt_table.Columns.Add("SubCode", typeof(string));
            dt_table.Columns.Add("Layer", typeof(string));
            dt_table.Columns.Add("IncludeBlank", typeof(bool));
            dt_table.Columns.Add("ScanToTbl", typeof(string));
            dt_table.Columns.Add("CLDef", typeof(string));
            dt_table.Columns.Add("FieldNameForMatChg", typeof(string));

            if (edt.Rows.Count > 0)
            {
                for (int i = 0, loopTo = edt.Rows.Count - 1; i <= loopTo; i++)
                {
                    dr = dt_table.NewRow();

                    dr[0] = edt.Rows[i]["Code"];
                    dr[1] = edt.Rows[i]["Description"];
                    dr[2] = 1;

                    if ((int)(edt.Rows[i]["SubCode"]) != 0)
                    {
                        dr[3] = "YES";
                    }
                    else
                    {
                        dr[3] = "NO";
                    }

                    dr[4] = edt.Rows[i]["Description"];

                    if ((int)(edt.Rows[i]["InclBlank"]) == 0)
                    {
                        dr[5] = false;
                    }
                    else
                    {
                        dr[5] = true;
                    }

                    if ((int)(edt.Rows[i]["ScanToTbl"]) == 0)
                    {
                        dr[6] = "NONE";
                    }
                    else
                    {
                        dr[6] = "POINT";
                    }

                    if ((int)(edt.Rows[i]["CLDef"]) == 0)
                    {
                        dr[7] = "NO";
                    }
                    else
                    {
                        dr[7] = "YES";
                    }

                    dr[8] = edt.Rows[i]["FieldNameForMatChg"];

                    dt_table.Rows.Add(dr);
                }
            }

            GridViewCodes.ItemsSource = dt_table.DefaultView;
            this.GridViewCodes.SortBy("Code");

            // In FT mode, focuses the row whose Code equals FTCode, so the window opens on that FT
            // code.
            if (ftmainform != null)
            {
                DataTable itemSource = ((DataView)this.GridViewCodes.ItemsSource).ToTable();

                for (int i = 0, loopTo = itemSource.Rows.Count - 1; i <= loopTo; i++)
                {
                    if ((itemSource.Rows[i]["Code"].ToString() ?? "") == (FTCode ?? ""))
                    {
                        this.GridViewCodes.View.MoveFocusedRow(i);
                        break;
                    }
                }
            }

        }

        /// <summary>
        /// Adds a column to a table, translating the type first for SQL Server. Errors whose text
        /// contains "already", "unique" or "Cannot find" are ignored silently; any other error is
        /// shown.
        /// </summary>
        public void AddField(string txtTableName, string Txtfieldname, string FieldDatatype)
        {
            try
            {
                if (Properties.Settings.Default.DBTypeSQL)
                {
                    FieldDatatype = TranslateFieldTypeSqlSvr(FieldDatatype);
                }

                GlobalFunctions.ExecuteCommand(string.Format("ALTER TABLE {0} ADD {1} {2}", SqlName(txtTableName), SqlName(Txtfieldname), FieldDatatype),"");
            }
            catch (System.Exception ex)
            {
                if (!ex.Message.Contains("already") & !ex.Message.Contains("unique") & !ex.Message.Contains("Cannot find"))
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Imports attribute rows for the focused code from a CSV file. The header line is skipped
        /// and a blank line ends the import. On each remaining line, the first field is dropped and
        /// the next five fields become Attribute, Dictionary, Display, Suffix and Required. Rows
        /// are numbered from NextSubcodeColumn, and the attributes are reloaded at the end.
        /// </summary>
        private void GetAttributeStructure(string filename)
        {
            ADODB.Connection nexConn = new ADODB.Connection();

            try
            {
                DataRowView lRow = (DataRowView)this.GridViewCodes.GetFocusedRow();

                string scol = "";
                string sstr = "";
                string serrordp = "";
                string sdefaultStr = "";
                string sdulpStr = "";
                string Sep = ",";
                int Idx;
                int i;
                ADODB.Recordset nexRS = new ADODB.Recordset();

                string frsname = "";

                Boolean duplicates = false;
                StreamReader sr = new StreamReader(filename);
                string CSVcontent = sr.ReadToEnd();
                sr.Close();
                sr.Dispose();

                // Splits on newline, and each line's trailing carriage return is removed below, so
                // both Windows and Unix line endings work.
                string[] csvrows = CSVcontent.Split('\n');

                for (int rowloop = 1; rowloop < csvrows.Length; rowloop++)
                {
                    if (nexConn.State == (int)ObjectStateEnum.adStateClosed)
                    {
                        nexConn.Open(Properties.Settings.Default.ProjectConnectionString);
                    }

                    // Opens a one-row keyset recordset on Attribute only so AddNew can append the
                    // new record through it.
                    nexRS.Open("Select TOP 1 * From Attribute", nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                    sstr = csvrows[rowloop].Replace("\r", "");
                    if (sstr == "")
                    {
                        break;
                    }

                    nexRS.AddNew();
                    nexRS.Fields["Column"].Value = NextSubcodeColumn;

                    Idx = sstr.IndexOf(Sep);
                    // Drops the line's first field before the five fields are read.
                    sstr = sstr.Substring(Idx + 1);

                    for (i = 0; i <= 4; i++)
                    {
                        // Idx is one past the next comma, or the length plus one when no comma
                        // remains. Substring(0, Idx - 1) is therefore always the current field.
                        // For example, ",Checked" gives an empty suffix, and the final "Checked"
                        // gives the whole remaining text.
                        Idx = sstr.IndexOf(Sep) + 1;
                        if (Idx == 0)
                        {
                            Idx = sstr.Length + 1;
                        }

                        if (i == 0)
                        {
                            ADODB.Recordset nexRs = new ADODB.Recordset();

                            string SQLcode = "Select Attribute From Attribute Where Attribute = '" + SqlText(sstr.Substring(0, Idx - 1)) + "' And Code = '" + SqlText(lRow["Code"].ToString()) + "'";

                            nexRs.Open(SQLcode, nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);

                            // An attribute already stored for this code cancels the line. Its name
                            // is collected into a list of default FT names or a list of other
                            // duplicates, for the messages at the end.
                            if (nexRs.RecordCount > 0)
                            {
                                if (nexRs.Fields["Attribute"].Value.ToString().ToLower() == "ftid" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "aid" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "mid" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "station" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "code" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "beg_sta" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "end_sta" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "beg_mea" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "end_mea" ||
                                    nexRs.Fields["Attribute"].Value.ToString().ToLower() == "measure")
                                {
                                    sdefaultStr = sdefaultStr + nexRs.Fields["Attribute"].Value + "\n";
                                }
                                else
                                {
                                    sdulpStr = sdulpStr + nexRs.Fields["Attribute"].Value + "\n";
                                }

                                duplicates = true;
                                break;
                            }

                            // A name that parses as a number whose text contains a decimal point
                            // is rejected and collected into serrordp.
                            double d;
                            if (double.TryParse(sstr.Substring(0, Idx - 1), out d))
                            {
                                if (d.ToString().Contains("."))
                                {
                                    serrordp = serrordp + sstr.Substring(0, Idx - 1) + ",";
                                    duplicates = true;
                                    break;
                                }
                            }
                            else
                            {
                                nexRS.Fields["Attribute"].Value = sstr.Substring(0, Idx - 1);

                                frsname = sstr.Substring(0, Idx - 1);
                            }
                        }

                        if (i == 1)
                        {
                            nexRS.Fields["Dictionary"].Value = sstr.Substring(0, Idx - 1);
                            // scol is the column type used by AddField when the FT table already
                            // exists. NUMBER becomes Double, TEXT50 becomes Text(50), and TEXT255
                            // and MENU become Text(255).
                            if (sstr.Substring(0, Idx - 1) == "NUMBER")
                            {
                                scol = "Double";
                            }
                            else if (sstr.Substring(0, Idx - 1) == "TEXT50")
                            {
                                scol = "Text(50)";
                            }
                            else if (sstr.Substring(0, Idx - 1) == "TEXT255")
                            {
                                scol = "Text(255)";
                            }
                            else if (sstr.Substring(0, Idx - 1) == "MENU")
                            {
                                scol = "Text(255)";
                            }
                        }

                        if (i == 2)
                        {
                            // The grid export writes NOT DISPLAYED for Display 0, so that text is
                            // read back as 0.
                            if (sstr.Substring(0, Idx - 1) == "NOT DISPLAYED")
                            {
                                nexRS.Fields["Display"].Value = 0;
                            }
                            else
                            {
                                nexRS.Fields["Display"].Value = sstr.Substring(0, Idx - 1);
                            }
                        }

                        if (i == 3)
                        {
                            if (sstr.Substring(0, Idx - 1) == "")
                            {
                                // An empty suffix is stored as a single space, the same as
                                // InsertNewAttSql does.
                                nexRS.Fields["Suffix"].Value = " ";
                            }
                            else
                            {
                                nexRS.Fields["Suffix"].Value = sstr.Substring(0, Idx - 1);
                            }
                        }

                        if (i == 4)
                        {
                            if (sstr.Substring(0, Idx - 1) == "Checked")
                            {
                                nexRS.Fields["Required"].Value = true;
                            }
                            else
                            {
                                nexRS.Fields["Required"].Value = false;
                            }
                        }

                        // Moves past the field just read; past the last field the remainder
                        // becomes empty.
                        sstr = Idx <= sstr.Length ? sstr.Substring(Idx) : "";

                    }

                    // A rejected line is cancelled and its flag reset, so the next line starts
                    // clean. Accepted lines take the next column number, and only accepted lines
                    // advance it.
                    if (duplicates)
                    {
                        nexRS.CancelUpdate();
                        nexRS.Close();
                        duplicates = false;
                    }
                    else
                    {
                        nexRS.Fields["Code"].Value = lRow["Code"];
                        nexRS.Fields["Column"].Value = NextSubcodeColumn;
                        nexRS.Update();
                        nexRS.Close();

                        if (FTTable_Built)
                        {
                            AddField(lRow["Code"].ToString(), frsname, scol);
                        }

                        NextSubcodeColumn = NextSubcodeColumn + 1;
                    }

                }

                if (!string.IsNullOrEmpty(serrordp))
                {

                    MessageBox.Show("The following fields cannot be added as Attributes. It contains a decimal point.\nPlease change in the csv file and load again!" + Environment.NewLine + serrordp, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                if (!string.IsNullOrEmpty(sdefaultStr))
                {

                    MessageBox.Show("Attributes below already exist in the database as defaults.\n" + sdefaultStr, "Duplicate", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                if (!string.IsNullOrEmpty(sdulpStr))
                {
                    MessageBox.Show("Attributes below already exist.\n" + sdulpStr, "Duplicate", MessageBoxButton.OK, MessageBoxImage.Information);
                }

                GetFTAttributes(FTCode);
            }
            catch (Exception ex)
            {
                if (nexConn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    nexConn.Close();
                }

                MessageBox.Show(ex.Message, "Importing Attributes", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        
        
        }

        /// <summary>
        /// Fills the material-change combo with the first column of each Code row, using the same
        /// filter and order as PopulateCodeGrid. Items are appended without clearing, and the load
        /// handler calls this once.
        /// </summary>
        private void getcode()
        {
            var db = new clsDatabase();

            string sqlcode = string.Format("SELECT * FROM [Code]");

            if (!bFTCategory)
            {
                sqlcode += " WHERE ([Code].[EntityType] <> 'FT_Line') AND ([Code].[EntityType] <> 'FT_Point') or ([Code].[EntityType] is Null)";
            }
            else
            {
                sqlcode += " WHERE ([Code].[EntityType] = 'FT_Line') OR ([Code].[EntityType] = 'FT_Point')";
            }

            sqlcode += " ORDER BY [Code]";

            DataTable edt = GlobalFunctions.QueryDataTable(sqlcode, "");

            for (int i = 0, loopTo = edt.Rows.Count - 1; i <= loopTo; i++)
            {
                this.cbomatchangecode.Items.Add(edt.Rows[i][0]);
            }

            this.cbomatchangecode.SelectedIndex = -1;
            this.cbomatchangecode.EditValue = "";
        }

        /// <summary>
        /// Returns the Code value of the first selected row in the codes grid. A row must be
        /// selected.
        /// </summary>
        private string GetSelectedCode()
        {

            var selCode = (DataRowView)this.GridViewCodes.SelectedItems[0];

            return selCode[0].ToString();

        }

        /// <summary>
        /// Column 3 of the codes grid is SubCode, already YES or NO. DBNull or any other value
        /// returns NO.
        /// </summary>
        private string GetSelectedSubCodeValue()
        {
            var selCode = (DataRowView)this.GridViewCodes.SelectedItems[0];

            if (selCode[3] is System.DBNull)
            {
                return "NO";
            }

            if (selCode[3].ToString() == "YES")
            {
                return "YES";
            }

            return "NO";
        }

        /// <summary>
        /// Inserts or overwrites the Attribute row for a code and attribute name pair. If a
        /// matching row exists, its fields are replaced; otherwise a new row is added. An empty
        /// code, a column below 1 or an empty attribute name shows an error and writes nothing. The
        /// return value is null on every path.
        /// </summary>
        private string InsertNewAttSql(string ColCode, int Colno, string ColAtt, string ColDict, string ColEnt, int ColDisplay, int ColReqd, string ColSuffix)
        {
            string SQLGen = "0";
            string ColDataType = "TEXT50";
            string ColDispN = "0";
            string ColReq = "0";

            if (ColCode.Length < 1)
            {
                MessageBox.Show("Unable to create Attribute, Invalid CODE!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            if (Colno < 1)
            {
                MessageBox.Show("Unable to create Attribute, Invalid COLUMN!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            SQLGen = Colno.ToString();

            if (ColAtt.Length < 1)
            {
                MessageBox.Show("Unable to create Attribute, Invalid Attribute!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            if (ColDict.Length < 1)
            {
                ColDataType = "TEXT50";
            }
            else
            {
                ColDataType = ColDict;
            }

            // A negative Display is stored as 0. A Required value of 1 or -1 is stored as -1, and
            // any other value as 0.
            if (ColDisplay < 0)
            {
                ColDispN = "0";
            }
            else
            {
                ColDispN = ColDisplay.ToString();
            }

            if (ColReqd == 1 | ColReqd == -1)
            {
                ColReq = "-1";
            }
            else
            {
                ColReq = "0";
            }

            if (ColSuffix.Length < 1)
            {
                ColSuffix = " ";
            }

            ADODB.Connection nexConn = new ADODB.Connection();
            nexConn.Open(Properties.Settings.Default.ProjectConnectionString);

            ADODB.Recordset nexRS = new ADODB.Recordset();

            try
            {
                string SQLQuery = $"SELECT * FROM [Attribute] where Code = '{SqlText(ColCode)}' and Attribute = '{SqlText(ColAtt)}'";

                nexRS.Open(SQLQuery, nexConn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockPessimistic);
                // BOF on a freshly opened recordset means no matching row, so a new record is
                // started. Otherwise the current, matching row is overwritten.
                if ((nexRS.BOF == true))
                {
                    nexRS.AddNew();
                }

                nexRS.Fields["Code"].Value = ColCode;
                nexRS.Fields["Column"].Value = SQLGen;
                nexRS.Fields["Attribute"].Value = ColAtt;
                nexRS.Fields["Dictionary"].Value = ColDataType;
                nexRS.Fields["Display"].Value = ColDispN;
                nexRS.Fields["Suffix"].Value = ColSuffix;
                nexRS.Fields["Required"].Value = ColReq;
                nexRS.Update();
                nexRS.Close();

            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Unable to Add Attribute!", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }
            finally
            {
                nexConn.Close();
            }

            return null;
        }

        /// <summary>
        /// Fills a row's dictionary choices with the five supported types, only when the list is
        /// empty, so repeated calls add no duplicates.
        /// </summary>
        private void loaddictionary(SubCodedata codedata)
        {
            if ((codedata.Dictionary.Count == 0))
            {
                codedata.Dictionary.Add(new CodeName() { Text = "AutoNumber" });
                codedata.Dictionary.Add(new CodeName() { Text = "TEXT50" });
                codedata.Dictionary.Add(new CodeName() { Text = "TEXT255" });
                codedata.Dictionary.Add(new CodeName() { Text = "MENU" });
                codedata.Dictionary.Add(new CodeName() { Text = "NUMBER" });
            }
        }

        /// <summary>
        /// Rebuilds the Display choices for every row currently in the grid. The choices are 0
        /// through VisibleRowCount inclusive, minus numbers already in subcodedisplay, with 0
        /// always kept. With 4 visible rows and subcodedisplay holding 1 and 3, each row offers 0,
        /// 2 and 4.
        /// </summary>
        private void loaddisplay(string code, SubCodedata displayorder)
        {
            int MaxVal = 0;
            MaxVal = Convert.ToInt32(this.GridSubcodes.VisibleRowCount);

            SubCodedata od;
            int RowIndex = 0;

            od = this.GridSubcodes.GetRow(0) as SubCodedata;

            while (od != null)
            {
                od.Display.Clear();

                for (int x = 0, loopTo = MaxVal; x <= loopTo; x++)
                {
                    if ((this.subcodedisplay.IndexOf(x) < 0) | x == 0)
                    {
                        od.Display.Add(new DisplayCol() { DisplayOrder = x.ToString() });
                    }
                }

                RowIndex = RowIndex + 1;
                od = GridSubcodes.GetRow(RowIndex) as SubCodedata;

            }
        }

        /// <summary>
        /// FT counterpart of getsubcodes. It checks the row count expected for iType, shows column
        /// 4 and columns above maxcolumn, records their Display numbers, computes NextSubcodeColumn
        /// for CSV import, and then checks whether a table named after the code exists. Any
        /// exception is swallowed.
        /// </summary>
        private void GetFTAttributes(string code)
        {

            // *** get and display fill through table attributes***
            cmdRetrieveAttributeFieldNames.Visibility = System.Windows.Visibility.Visible;
            cmdRetrieveAttributeFieldNames.IsEnabled = true;

            try
            {
                this.GridSubcodes.ItemsSource = null;
            }
            catch
            {

            }

            subcodedisplay.Clear();

            DataTable edt = GlobalFunctions.QueryDataTable("SELECT * FROM [Attribute] WHERE Code = '" + SqlText(code) + "' ORDER BY [Column]", "");

             try
             {
                int maxcolumn = -1;
                if (iType == 2)
                {
                    if (edt.Rows.Count < 8)
                    {
                        MessageBox.Show("The configuration of your attributes is incorrect or in an older format.  You may need to re-create your FT table.", "Linear FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else
                    {
                        maxcolumn = 12;
                    }
                }
                else if (iType == 3)
                {
                    if (edt.Rows.Count < 6)
                    {
                        MessageBox.Show("The configuration of your attributes is incorrect or in an older format.  You may need to re-create your FT table.", "Point FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                    else
                    {
                        maxcolumn = 8;
                    }
                }

                // NextSubcodeColumn ends one past the last shown column. With iType 3 (maxcolumn
                // 8) and shown columns 4, 9 and 10, it goes to 9, then 10, then 11.
                NextSubcodeColumn = maxcolumn;

                if (edt.Rows.Count > 0)
                {
                    this.SubCodes = new System.Collections.ObjectModel.ObservableCollection<SubCodedata>();

                    for (int c = 0; c < edt.Rows.Count; c++)
                    {
                        if (edt.Rows[c].Field<int>("column") == 4 | edt.Rows[c].Field<int>("column") > maxcolumn)
                        {
                            Cursor = System.Windows.Input.Cursors.Wait;
                            System.Windows.Forms.Application.DoEvents();

                            SubCodedata newsrow = new SubCodedata();

                            newsrow.ID = edt.Rows[c].Field<int>("id");
                            newsrow.Code = edt.Rows[c].Field<string>("Code");
                            newsrow.Column = edt.Rows[c].Field<int>("column");
                            newsrow.Attribute = edt.Rows[c].Field<string>("Attribute");
                            newsrow.DictionaryName = edt.Rows[c].Field<string>("Dictionary");

                            // Nullable fields are read only when they are not DBNull, so those
                            // properties keep their defaults otherwise.
                            if (!(edt.Rows[c]["Entity"] is System.DBNull))
                            {
                                newsrow.Entity = edt.Rows[c].Field<string>("Entity");
                            }

                            if (!(edt.Rows[c]["Display"] is System.DBNull))
                            {
                                newsrow.DisplayNum = edt.Rows[c].Field<int>("Display");
                                this.subcodedisplay.Add(newsrow.DisplayNum);
                            }

                            if (!(edt.Rows[c]["suffix"] is System.DBNull))
                            {
                                newsrow.Suffix = edt.Rows[c].Field<string>("suffix");
                            }

                            if (!(edt.Rows[c]["Length"] is System.DBNull))
                            {
                                newsrow.Length = edt.Rows[c].Field<int>("Length");
                            }

                            newsrow.DecimalPlaces = edt.Rows[c].Field<int>("DecimalPlaces");


                            newsrow.MinimumValue = edt.Rows[c].Field<double>("MinimumValue");
                            newsrow.MaximumValue = edt.Rows[c].Field<double>("Maximumvalue");

                            if (!(edt.Rows[c]["DefaultValue"] is System.DBNull))
                            {
                                newsrow.DefaultValue = edt.Rows[c].Field<string>("DefaultValue");
                            }

                            newsrow.Required = edt.Rows[c].Field<bool>("Required");

                            if (!(edt.Rows[c]["Format"] is System.DBNull))
                            {
                                newsrow.Format = edt.Rows[c].Field<string>("Format");
                            }

                            newsrow.AutoGen = edt.Rows[c].Field<bool>("AutoGen");

                            if (!(edt.Rows[c]["Projid"] is System.DBNull))
                            {
                                newsrow.ProjID = edt.Rows[c].Field<int>("Projid");
                            }

                            this.SubCodes.Add(newsrow);

                            if (newsrow.Column == 4)
                            {
                                NextSubcodeColumn = maxcolumn + 1;
                            }
                            else
                            {
                                NextSubcodeColumn = NextSubcodeColumn + 1;
                            }
                        }
                    }
                    this.GridSubcodes.ItemsSource = this.SubCodes;

                    // Unlike getsubcodes, column 2 stays visible here and is sized like the
                    // others, each getting the grid width divided by 5.26.
                    this.GridSubcodes.Columns[0].Visible = false;
                    this.GridSubcodes.Columns[1].Visible = false;
                    this.GridSubcodes.Columns[7].Visible = false;
                    this.GridSubcodes.Columns[8].Visible = false;
                    this.GridSubcodes.Columns[9].Visible = false;
                    this.GridSubcodes.Columns[10].Visible = false;
                    this.GridSubcodes.Columns[11].Visible = false;
                    this.GridSubcodes.Columns[13].Visible = false;
                    this.GridSubcodes.Columns[14].Visible = false;
                    this.GridSubcodes.Columns[15].Visible = false;

                    double widthfactor = 5.26;
                    this.GridSubcodes.Columns[2].Width = this.GridSubcodes.Width / widthfactor;

                    this.GridSubcodes.Columns[3].Width = this.GridSubcodes.Width / widthfactor;
                    this.GridSubcodes.Columns[4].Width = this.GridSubcodes.Width / widthfactor;
                    this.GridSubcodes.Columns[5].Width = this.GridSubcodes.Width / widthfactor;
                    this.GridSubcodes.Columns[6].Width = this.GridSubcodes.Width / widthfactor;
                    this.GridSubcodes.Columns[12].Width = this.GridSubcodes.Width / widthfactor;

                    Cursor = System.Windows.Input.Cursors.Arrow;
                    System.Windows.Forms.Application.DoEvents();

                    //check for existing table***
                    ADODB.Connection nexConn = new ADODB.Connection();
                    ADODB.Recordset nexRs = new ADODB.Recordset();

                    try
                    {
                        nexConn.Open(Properties.Settings.Default.ProjectConnectionString);
                        // Opening a read-only recordset on the table succeeds only if it exists.
                        // Success sets FTTable_Built and shows the notice that attributes can be
                        // added but not deleted. Failure clears both.
                        nexRs.Open("Select * from " + SqlName(code), nexConn, ADODB.CursorTypeEnum.adOpenDynamic, ADODB.LockTypeEnum.adLockReadOnly);

                        FTTable_Built = true;
                        ErrorTextSC.Text = $"The Table '{code}' exists!{Environment.NewLine}Attributes cannot be deleted, but can be added.{Environment.NewLine}To edit, you can remove the built table{Environment.NewLine}or manually edit values in the attribute table{Environment.NewLine}and the '{code}' Table";
                    }
                    catch (System.Exception ex)
                    {
                        FTTable_Built = false;
                        ErrorTextSC.Text = "";
                    }
                    finally
                    {
                        if (nexConn.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            nexConn.Close();
                        }

                        if (nexRs.State == (int)ObjectStateEnum.adStateOpen)
                        {
                            nexRs.Close();
                        }
                    }
                }
             }
             catch(System.Exception ex)
             {

             }

            

        }

    }
}
