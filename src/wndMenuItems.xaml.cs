/*
 * Lists, adds, edits and deletes rows of the MenuItems table that match the code and attribute
 * shown in tbcode and tbattribute. PopulateMenuitems fills the grid on load and after every
 * change; add and delete go through GlobalFunctions.ExecuteCommand, while update opens its own
 * ADODB connection and recordset. Selecting a grid row copies its value into tbMenuItem, which is
 * the text that add and update write. Add and delete wait one second on the UI thread before
 * reloading.
 */
using ADODB;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndMenuItems.xaml
    /// </summary>
    public partial class wndMenuItems : Window
    {
        /// <summary>
        /// Owner references; the code here only tests whether they are null, which decides whether
        /// the handlers open their own connection.
        /// </summary>
        public wndCodes codeform;
        public wndFTSubcodes mainform { get; set; }
        public wndAddNewMaterialCategory ftmainform { get; set; }

        private DataSet dataSet = new DataSet();

        public wndMenuItems()
        {
            InitializeComponent();
            //Set the icon for the window
            this.Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);
            this.Loaded += wndMenuItems_Loaded;
            
            cmdAddMenuItem.Click += cmdAddMenuItem_Click;
            cmddelete.Click += cmddelete_Click;
            GridMenuitems.CurrentItemChanged += GridMenuitems_CurrentItemChanged;
            cmdUpdateMenuItem.Click += cmdUpdateMenuItem_Click;
            cmdCancel.Click += cmdCancel_Click;
        }

        private void wndMenuItems_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateMenuitems();
        }

        /// <summary>
        /// Inserts a row with the current code, attribute and value, doubling single quotes so text
        /// like it's stays one literal. An empty value is rejected before anything runs. The local
        /// connection is opened only when mainform or ftmainform is set.
        /// </summary>
        private void cmdAddMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            System.Windows.Forms.Application.DoEvents();
            if (tbMenuItem.Text == "")
            {
                Cursor = Cursors.Arrow;
                MessageBox.Show("Error! You must Specify a Value!", "Menu Items");
                return;
            }

            string sqlstmt = "INSERT INTO [MenuItems] ([Code], [Attribute], [Value]) Select '" + tbcode.Text.Replace("'", "''") + "','" + tbattribute.Text.Replace("'", "''") + "','" + tbMenuItem.Text.Replace("'", "''") + "'";
            ADODB.Connection cn = new ADODB.ConnectionClass();
            if (mainform != null)
            {
                cn.Open(Properties.Settings.Default.ProjectConnectionString);
            }
            else if (ftmainform != null)
            {
                cn.Open(Properties.Settings.Default.ProjectConnectionString);
            }

            try
            {
                GlobalFunctions.ExecuteCommand(sqlstmt, "");
                if (cn.State == (int)ObjectStateEnum.adStateOpen)
                {
                    cn.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:  " + ex.Message, "Menu Items", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // Waits one second on the UI thread, then reloads the grid so the new row appears.
            Thread.Sleep(1000);
            PopulateMenuitems();

            Cursor = Cursors.Arrow;
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Rebuilds the grid from a query filtered on the code and attribute boxes and ordered by
        /// value. The grid source is cleared first and replaced only when rows come back, so an
        /// empty result leaves the grid empty.
        /// </summary>
        private void PopulateMenuitems()
        {
            ObservableCollection<Menudata> lstMenuItems = new ObservableCollection<Menudata>();
            GridMenuitems.ItemsSource = null;

             if (dataSet.Tables["MenuItems"] != null)
             {
                 dataSet.Tables["MenuItems"].Clear();
             }
             else
             {
                 dataSet.Tables.Add("MenuItems");
             }

            string SQL1;
            SQL1 = $"Select [MenuItems].[ID], [MenuItems].[Value] from [MenuItems] where [Code] = '{tbcode.Text.Replace("'", "''")}' and [Attribute] = '{tbattribute.Text.Replace("'", "''")} ' order by [Value];";

            DataTable dscid = GlobalFunctions.QueryDataTable(SQL1, "");



            // When an owner is set the same query runs a second time inside a try, replacing the
            // earlier result and showing any failure in a message box.
            if (mainform != null)
            {
                try
                {
                    dscid = GlobalFunctions.QueryDataTable(SQL1, "");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            else if (ftmainform != null)
            {
                try
                {
                    dscid = GlobalFunctions.QueryDataTable(SQL1, "");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }



            if (dscid.Rows.Count > 0)
            {
                for (int i = 0; i <= dscid.Rows.Count - 1; i++)
                {
                    Menudata menuitems = new Menudata();
                    // Each row needs an integer id and a non-null string value; a database null
                    // would fail these casts. The lower-case names still find ID and Value because
                    // DataTable column lookup falls back to a case-insensitive match.
                    menuitems.ID = (int)dscid.Rows[i]["id"];
                    menuitems.Value = (string)dscid.Rows[i]["value"];
                    lstMenuItems.Add(menuitems);
                }
                GridMenuitems.ItemsSource = lstMenuItems;
                Gridmenuview.IsRowCellMenuEnabled = true;
            }
        }

        /// <summary>
        /// Deletes only the first selected row, by its ID; nothing happens when no row is selected.
        /// The ID is an int, so it goes into the statement without quoting.
        /// </summary>
        private void cmddelete_Click(object sender, RoutedEventArgs e)
        {
            if (GridMenuitems.SelectedItems.Count == 0)
            {
                return;
            }
            Menudata row = (Menudata)GridMenuitems.SelectedItems[0];
            Cursor = Cursors.Wait;
            string sqlstmt = string.Format("Delete from [MenuItems] where id = {0}", row.ID);
            try
            {
                GlobalFunctions.ExecuteCommand(sqlstmt, "");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error:  " + ex.Message, "Menu Items", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            Thread.Sleep(1000);
            PopulateMenuitems();

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Copies the newly focused row's value into tbMenuItem, so editing it and pressing update
        /// changes that row; a null new item leaves the box unchanged.
        /// </summary>
        private void GridMenuitems_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
        {
            Menudata row2 = (Menudata)e.NewItem;
            if (row2 != null)
            {
                this.tbMenuItem.Text = row2.Value;
            }
        }
        /// <summary>
        /// Row model for the grid: the ID and Value of one MenuItems row.
        /// </summary>
        public class Menudata
        {
            public int ID { get; set; }
            public string Value { get; set; }
        }

        /// <summary>
        /// Writes tbMenuItem's text into the Value of the focused row through an ADODB keyset
        /// recordset with optimistic locking. The connection is opened only when one of the three
        /// owner references is set. With no focused row nothing is written, and the grid is
        /// reloaded in every case from finally.
        /// </summary>
        private void cmdUpdateMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ADODB.Connection cn = new ADODB.ConnectionClass();
            ADODB.Recordset rs = new ADODB.RecordsetClass();
            try
            {
                if (mainform != null || codeform != null)
                {                                        
                    cn.Open(Properties.Settings.Default.ProjectConnectionString);
                }
                else if (ftmainform != null)
                {                    
                    cn.Open(Properties.Settings.Default.ProjectConnectionString);
                }

                Menudata mrow = (Menudata)GridMenuitems.GetFocusedRow();

                if (mrow != null)
                {
                    rs.Open("SELECT * FROM [MenuItems] WHERE [ID] = " + mrow.ID.ToString(), cn, ADODB.CursorTypeEnum.adOpenKeyset, ADODB.LockTypeEnum.adLockOptimistic, -1);
                    rs.Fields["Value"].Value = tbMenuItem.Text.ToString();                   
                    rs.Update(Type.Missing, Type.Missing);
                }
            }
            catch (Exception ex)
            {
                // The catch closes and reports; finally repeats the state checks, so a second
                // close is never attempted on an already closed object.
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    rs.Close();
                }
                if (cn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    cn.Close();
                }
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    rs.Close();
                }
                if (cn.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                {
                    cn.Close();
                }
                PopulateMenuitems();
            }
        }

        /// <summary>
        /// Closes the window without writing anything.
        /// </summary>
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



    }
}
