/*
 * Maintains feature-table configurations. It lists database tables whose names start with FT_,
 * loads the chosen table's attribute definitions from the Attribute table into an editable grid,
 * and writes new or changed definitions back, adding a matching physical column with ALTER TABLE.
 * It also creates a category by inserting MatCategory and Code rows, the fixed default attribute
 * rows and the table itself, and it can delete a configuration, delete a table's rows, or import
 * attribute definitions from a comma-separated file. Selecting a table sets FTCode and strFTType,
 * and GetFTAttributes reads strFTType to decide which columns are defaults and to compute
 * NextSubcodeColumn, which the file import then uses. The suspendupdate flag is false while a grid
 * edit is pending, and the selection, Save and Cancel handlers read and reset it; database work
 * goes through ADODB connections and recordsets or GlobalFunctions helpers, with Access or SQL
 * Server syntax chosen by Default.DBTypeSQL.
 */
using ADODB;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;


using LightningNexGen.Properties;



using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;

using Application = System.Windows.Forms.Application;
using Cursors = System.Windows.Input.Cursors;
using Control = System.Windows.Controls.Control;
using MessageBox = System.Windows.MessageBox;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.CIM;
using static LightningNexGen.Properties.Settings;


namespace LightningNexGen
{
  public partial class wndFTSubcodes
  {
    public Object Mainform;
    /// <summary>
    /// Bound to GridSubcodes as its ItemsSource. GetFTAttributes replaces it with a fresh
    /// collection on each load, and cmdAddAtt_Click appends the blank row to it so the grid shows
    /// the new row at once.
    /// </summary>
    public ObservableCollection<SubCodedata> SubCodes;
    /// <summary>
    /// Name of the selected FT table. It is also the Code value that keys that table's rows in the
    /// Attribute, Code and MatCategory tables, so every reload, save and delete goes through it.
    /// </summary>
    public string FTCode { get; set; } = string.Empty;
    /// <summary>
    /// Set true by CreateNewFTtable once default attribute rows exist for the category.
    /// </summary>
    public bool hasDefaultAtt { get; set; }
    /// <summary>
    /// Holds "FT LINE EVENT" or "FT POINT EVENT", chosen in cboFeatureTable_SelectionChanged from
    /// MatEvent. GetFTAttributes reads it to find the last default column, so it has to be set
    /// before that call.
    /// </summary>
    public string strFTType { get; set; }
    /// <summary>
    /// Passed on to the FT data viewer and import windows.
    /// </summary>
    public long AID { get; set; }
    /// <summary>
    /// Display numbers already taken by loaded attributes. GetFTAttributes rebuilds it, and
    /// loaddisplay leaves these numbers out of each row's Display choices.
    /// </summary>
    public ObservableCollection<int> subcodedisplay = new ObservableCollection<int>();
    private DataTable dt;
    /// <summary>
    /// Handed to wndSelectFieldsForFT when field names are retrieved.
    /// </summary>
    public int iType { get; set; }
    /// <summary>
    /// Row handle recorded when an edit is refused; saving an existing attribute moves focus back
    /// to this row afterwards.
    /// </summary>
    private int CurrRow;
    public LightningProject project {  get; set; }
    /// <summary>
    /// Column number the next imported attribute receives. GetFTAttributes derives it from the
    /// loaded rows, and GetAttributeStructure adds one after each row it writes.
    /// </summary>
    private int NextSubcodeColumn;
    /// <summary>
    /// False while a grid cell edit is pending and not yet saved or cancelled, true otherwise.
    /// Leaving a row while it is false reloads the grid, and saving an existing attribute writes
    /// only while it is false.
    /// </summary>
    private bool suspendupdate = true;
    /// <summary>
    /// True when the selected FT table already holds data rows. The file import adds physical
    /// columns for new attributes only when this is set.
    /// </summary>
    private bool FTTable_Built = false;

    public wndFTSubcodes()
    {
      InitializeComponent();
      Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);
      // Handlers are attached here. Loaded fills the FT table list, and the combo box selection
      // handler then drives every attribute load.
      Loaded += wndFTSubCodes_Loaded;
      ContentRendered += Codes_ContentRendered;
      GridSubCodesV.CellValueChanged += GridSubCodesV_CellValueChanged;
      GridSubCodesV.CellValueChanging += GridSubCodesV_CellValueChanging;
      cmdAddAtt.Click += cmdAddAtt_Click;
      GridSubcodes.SelectedItemChanged += GridSubcodes_SelectedItemChanged;
      cmdmnuItems.Click += cmdmnuitems_Click;
      cmdSaveAtt.Click += cmdSaveAtt_Click;
      cmdCancelAtt.Click += cmdCancelAtt_Click;
      cmdRetrieveAttributeFieldNames.Click += cmdRetrieveAttributeFieldNames_Click;
      cmdDeleteConfiguration.Click += cmdDeleteConfig_Click;
      cmdCreate.Click += cmdCreate_Click;
      tbDesc.TextChanged += tbDesc_TextChanged;
      cboFeatureTable.SelectedIndexChanged += cboFeatureTable_SelectionChanged;
      cmdEditFTData.Click += cmdEditFTData_Click;
      cmdClose.Click += cmdClose_Click;
      cmdImportDbFTTables.Click += cmdImportDbFTTables_Click;
      cmdDeleteData.Click += cmdDeleteData_Click;
    }

    private void wndFTSubCodes_Loaded(object sender, RoutedEventArgs e)
    {
      // The status line starts empty. Any exception from listing tables is swallowed so the window
      // still finishes loading.
      ErrorTextSC.Text = "";
      try
      {
        ListAllFTTables();
      }
      catch (Exception)
      {

      }
     
    }

    /// <summary>
    /// Once the content has rendered, shows and enables the field-name retrieval and
    /// delete-configuration buttons.
    /// </summary>
    private void Codes_ContentRendered(object sender, EventArgs e)
    {

      cmdRetrieveAttributeFieldNames.Visibility = Visibility.Visible;
      cmdRetrieveAttributeFieldNames.IsEnabled = true;
      cmdDeleteConfiguration.Visibility = Visibility.Visible;
      cmdDeleteConfiguration.IsEnabled = true;
    }
    /// <summary>
    /// With a selected row, rebuilds the display-order choices of every row and fills that row's
    /// dictionary choices; loaddisplay walks the whole grid, so the row passed to it does not limit
    /// it. With no selection it takes the first grid row and blanks its Code before filling its
    /// dictionary choices.
    /// </summary>
    private void EditRow(object sender, RoutedEventArgs e)
    {
      SubCodedata dtrow;
      if (GridSubcodes.SelectedItems.Count > 0)
      {
       
        dtrow = (SubCodedata)GridSubcodes.SelectedItems[0];
       
        loaddisplay(dtrow.Code, dtrow);
      }
      else
      {
        dtrow = (SubCodedata)GridSubcodes.GetRow(0);
        dtrow.Code = "";
      }
      loaddictionary(dtrow);
    }

    /// <summary>
    /// Fills the four dictionary types a user may pick, but only when the list is empty, so calling
    /// it again for the same row adds no duplicates. These are the names the save and import code
    /// map to column types.
    /// </summary>
    private void loaddictionary(SubCodedata codedata)
    {
      if (codedata.Dictionary.Count == 0)
      {
        codedata.Dictionary.Add(new CodeName() { Text = "TEXT50" });
        codedata.Dictionary.Add(new CodeName() { Text = "TEXT255" });
        codedata.Dictionary.Add(new CodeName() { Text = "MENU" });
        codedata.Dictionary.Add(new CodeName() { Text = "NUMBER" });
      }
    }

    /// <summary>
    /// Ignores both parameters. It walks grid rows by handle from 0 until GetRow returns null and
    /// replaces each row's Display list. Candidates run from 0 through VisibleRowCount inclusive,
    /// and a number is offered when no loaded attribute uses it; 0 is offered regardless.
    /// </summary>
    void loaddisplay(string code, SubCodedata displayorder)
    {
      int rows = 0;


      ObservableCollection<DisplayCol> filldisplay = new ObservableCollection<DisplayCol>();

      rows = GridSubcodes.VisibleRowCount;
      SubCodedata dtrow;
      int rowcount = 0;
      dtrow = (SubCodedata)GridSubcodes.GetRow(0);
      while (dtrow != null)
      {
        dtrow.Display.Clear();

        // Example: with 3 visible rows and subcodedisplay holding 1 and 3, the candidates 0 to 3
        // are tested and each row ends up with the choices 0 and 2.
        for (int col = 0, loopTo = rows; col <= loopTo; col++)
        {
          if (subcodedisplay.IndexOf(col) < 0 | col == 0)
            dtrow.Display.Add(new DisplayCol() { DisplayOrder = col.ToString() });
        }

        rowcount += 1;
        dtrow = (SubCodedata)GridSubcodes.GetRow(rowcount);
      }


    }
    /// <summary>
    /// Loads Feature Table attributes from the database.
    /// </summary>
    /// <param name="code">The category code for the Feature Table</param>
    public void GetFTAttributes(string code)
    {
      // Stays -1 when strFTType is neither line nor point. The column filter below then lets every
      // column through, and only the named station attributes are left out.
      int iColStart = -1;

      cmdRetrieveAttributeFieldNames.Visibility = Visibility.Visible;
      cmdRetrieveAttributeFieldNames.IsEnabled = true;

      try
      {
        // The grid is emptied before querying, so an early return below leaves it blank rather
        // than showing the previous table's rows.
        GridSubcodes.ItemsSource = null;
      }
      catch { }

      // Rebuilt from the Display values of the rows loaded below.
      subcodedisplay.Clear();//clear folders

      // All Attribute rows for this code, ordered by Column so the Code row at column 4 comes
      // before any added attribute. The NextSubcodeColumn count below depends on that order.
      DataTable dataTable = GlobalFunctions.QueryDataTable("Select * from [Attribute] where Code = '" + SqlText(code) + "' order by [Column] ASC", "");
      // Receives MatEvent. AddMatCategory stores 2 for a line category and 3 for a point category,
      // and the re-create branch below uses it to pick the radio button.
      int iRequiredNonDefaultAttributes = 0;
      try
      {
        // FTCode is taken from the combo box here. With nothing selected this throws, the outer
        // empty catch absorbs it, and MatEvent stays 0.
        FTCode = cboFeatureTable.SelectedItem.ToString();
        string query = "";
        Recordset getMatEvent = new RecordsetClass();

        //determine if it is a point or line event
        try
        {
          // Access uses the bare table name, and SQL Server qualifies it with the configured
          // schema.
          if (!Default.DBTypeSQL)
          {
            query = $"select [MatCategory], [MatEvent] from [MatCategory] where [MatCode] = '{SqlText(Convert.ToString(cboFeatureTable.SelectedItem))}'";
          }
          else
          {
            query = $"select [MatCategory], [MatEvent] from [{Default.sSchemaName}].[MatCategory] where [MatCode] = '{SqlText(Convert.ToString(cboFeatureTable.SelectedItem))}'";
          }

          if (query.Length > 0)
          {
            DataTable FTTablesDataTable = GlobalFunctions.QueryDataTable(query, "");
            // Exactly one MatCategory row must match. Otherwise the whole method returns here and
            // the grid stays empty.
            if (FTTablesDataTable.Rows.Count == 1)
            {
              if ((FTTablesDataTable.Rows[0]["MatEvent"] != null))
                iRequiredNonDefaultAttributes = Convert.ToInt32(FTTablesDataTable.Rows[0]["MatEvent"]);
            }
            else
              return;
          }
          else
            return;
        }
        catch (Exception ex)
        {
          getMatEvent.Close();

          System.Windows.MessageBox.Show(ex.Message);
        }

      }
      catch (Exception)
      {
      }

      try
      {

        // No Attribute rows means the definitions are gone. On Yes the configuration is deleted
        // and rebuilt through the same handlers the buttons use. On No the method returns with an
        // empty grid.
        if (dataTable.Rows.Count == 0)
        {
          // Lost attributes
          if (System.Windows.MessageBox.Show("The table's attributes no longer exist.  Would you like to re-create the table and all related attributes?", "Create New FT Table", MessageBoxButton.YesNo, MessageBoxImage.Question) is MessageBoxResult.Yes)
          {
            // Strips the first three characters, the FT_ prefix: "FT_Poles" becomes "Poles", and
            // cmdCreate_Click adds the prefix back when it builds the code.
            tbDesc.Text = cboFeatureTable.Text.ToString().Remove(0, 3);
            if (iRequiredNonDefaultAttributes == 3)
            {
              rdFTPoint.IsChecked = true;
            }
            else if (iRequiredNonDefaultAttributes == 2)
            {
              rdFTLine.IsChecked = true;
            }
            // The order matters. The delete, which asks its own confirmation, uses the FTCode set
            // above; then the list is refreshed and the selection cleared; only then does create
            // read tbDesc and the radio button set just above.
            cmdDeleteConfig_Click(null, null);
            ListAllFTTables();
            cboFeatureTable.SelectedIndex = -1;
            cmdCreate_Click(null, null);
          }
          return;
        }

        // last column of the default attributes
        if (strFTType == "FT LINE EVENT")
        {
          // Defaults occupy columns 1 to 12 for a line table and 1 to 8 for a point table. These
          // are the same numbers InsertFTDefaultAtts writes.
          iColStart = 12;
        }
        else if (strFTType == "FT POINT EVENT")
        {
          iColStart = 8;
        }
        NextSubcodeColumn = iColStart;

        if (dataTable.Rows.Count > 0)
        {
          SubCodes = new ObservableCollection<SubCodedata>();
          for (int index = 0, loopTo = dataTable.Rows.Count - 1; index <= loopTo; index++)
          {
            int ID = Convert.ToInt32(dataTable.Rows[index]["id"]);
            string CodeField = dataTable.Rows[index]["Code"].ToString();
            int Col = Convert.ToInt32(dataTable.Rows[index]["column"]);
            string Att = dataTable.Rows[index]["Attribute"].ToString();
            string dict = dataTable.Rows[index]["Dictionary"].ToString();

            // the Code column and the added attributes are listed
            if ((Col == 4 || Col > iColStart) && Att != "EQSta" && Att != "BegEQSta" && Att != "EndEQSta" && Att != "SlopeSta" && Att != "BegSlopeSta" && Att != "EndSlopeSta")
            {
              // The wait cursor and DoEvents on each row let the window repaint during a long
              // load.
              Cursor = Cursors.Wait;
              Application.DoEvents();
              var attribute = new SubCodedata() { ID = ID, Code = CodeField, Column = Col, Attribute = Att, DictionaryName = dict };
              // Display may be NULL. Only non-null values are kept and recorded as taken.
              if (!(dataTable.Rows[index]["Display"] is DBNull))
              {
                attribute.DisplayNum = (int)dataTable.Rows[index]["Display"];
                subcodedisplay.Add(attribute.DisplayNum);
              }

              if (!(dataTable.Rows[index]["suffix"] is DBNull))
                attribute.Suffix = dataTable.Rows[index]["suffix"].ToString();
              attribute.Required = (bool)dataTable.Rows[index]["Required"];
              SubCodes.Add(attribute);
              // The Code row resets the counter to the first free column, and each later row adds
              // one. Example: a line table with rows at 4, 13 and 14 gives 13, then 14, then 15,
              // so the next import lands in column 15.
              if (attribute.Column == 4)
              {
                NextSubcodeColumn = iColStart + 1;
              }
              else
                NextSubcodeColumn += 1;
            }
          }

          // Column indexes refer to the grid's own column order. Columns 0, 1, 7 to 11 and 13 to
          // 15 are hidden, and the six visible ones share the width.
          GridSubcodes.ItemsSource = SubCodes;
          GridSubcodes.Columns[0].Visible = false;
          GridSubcodes.Columns[1].Visible = false;
          GridSubcodes.Columns[7].Visible = false;
          GridSubcodes.Columns[8].Visible = false;
          GridSubcodes.Columns[9].Visible = false;
          GridSubcodes.Columns[10].Visible = false;
          GridSubcodes.Columns[11].Visible = false;
          GridSubcodes.Columns[13].Visible = false;
          GridSubcodes.Columns[14].Visible = false;
          GridSubcodes.Columns[15].Visible = false;
          // Each visible column gets width / 6.32, so six of them take 6 / 6.32, about 95 percent,
          // of the grid's width.
          double columnvalue; columnvalue = 6.32;
          GridSubcodes.Columns[2].Width = GridSubcodes.Width / columnvalue;
          GridSubcodes.Columns[3].Width = GridSubcodes.Width / columnvalue;
          GridSubcodes.Columns[4].Width = GridSubcodes.Width / columnvalue;
          GridSubcodes.Columns[5].Width = GridSubcodes.Width / columnvalue;
          GridSubcodes.Columns[6].Width = GridSubcodes.Width / columnvalue;
          GridSubcodes.Columns[12].Width = GridSubcodes.Width / columnvalue;
          Cursor = Cursors.Arrow;
          Application.DoEvents();

          // ----do this to tell if table is built
          DataTable ListDataTable = GlobalFunctions.QueryDataTable("Select * from [" + SqlName(code) + "]", "");
          try
          {
            if (ListDataTable.Rows.Count > 0)
            {
              // FTTable_Built turns true when the table holds rows. The file import reads it to
              // decide whether to alter the table.
              FTTable_Built = true;
              ErrorTextSC.Text = $"The Table '{code}' exists! Attributes cannot be deleted, but can be added. To edit you can remove the built table or manually edit values in the attribute table and the '{code}' Table";
            }
            ErrorTextSC.Text = "";
            Tag = true;
          }
          catch (Exception)
          {
            FTTable_Built = false;
            ErrorTextSC.Text = "";
          }

        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Writes one Attribute row, updating it in place when a row with the same Code and Attribute
    /// exists. An empty code or attribute, or a column below 1, shows an error and returns before
    /// any connection opens. Values are written as strings: Required becomes -1 or 0, a negative
    /// Display becomes 0, an empty dictionary becomes TEXT50 and an empty suffix becomes a single
    /// space.
    /// </summary>
    private void InsertNewAttSql(string ColCode, int Colno, string ColAtt, string ColDict, string ColEnt, int ColDisplay, bool ColReqd, string ColSuffix)
    {

      string strColno = "0";
      string strColAtt = "TEXT50";
      string strColDisplay = "0";
      string strColReqd = "0";

      if (ColCode.Length < 1) { System.Windows.MessageBox.Show("Unable to create Attribute, Invalid CODE!", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }

      if (Colno < 1) { System.Windows.MessageBox.Show("Unable to create Attribute, Invalid COLUMN!", "Error", MessageBoxButton.OK, MessageBoxImage.Error); return; }
      else strColno = Colno.ToString();
      if (ColAtt.Length < 1) { System.Windows.MessageBox.Show("Unable to create Attribute, Invalid Attribute!", "Error"); return; }
      else
      if (ColDict.Length < 1) { strColAtt = "TEXT50"; }
      else
      {
        strColAtt = ColDict;
      }
      if (ColDisplay < 0) { strColDisplay = "0"; }
      else
      {
        strColDisplay = ColDisplay.ToString();
      }
      // -1 is the value Access stores for true in a Yes/No field, and 0 is false.
      if (ColReqd) { strColReqd = "-1"; }
      else
      {
        strColReqd = "0";
      }
      if (ColSuffix.Length < 1) { ColSuffix = " "; }// Default suffix is a space
      Connection cn = new ConnectionClass();
      cn.Open(Settings.Default.ProjectConnectionString);

      Recordset rs = new RecordsetClass();
      try
      {
        string sql = $"SELECT * FROM [Attribute] where Code = '{SqlText(ColCode)}' and Attribute = '{SqlText(ColAtt)}'";

        // A keyset cursor with optimistic locking allows the fetched row to be edited or a new one
        // appended.
        rs.Open(sql, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
        // BOF on a freshly opened recordset means no row matched, so a new one is appended.
        // Otherwise the first match is overwritten, so saving the same attribute twice leaves one
        // row.
        if (rs.BOF)
          rs.AddNew();
        rs.Fields["Code"].Value = ColCode;
        rs.Fields["Column"].Value = strColno;
        rs.Fields["Attribute"].Value = ColAtt;
        rs.Fields["Dictionary"].Value = strColAtt;
        rs.Fields["Display"].Value = strColDisplay;
        rs.Fields["Suffix"].Value = ColSuffix;
        rs.Fields["Required"].Value = strColReqd;
        rs.Update();
      }
      catch (Exception ex)
      {
        // Any failure in the open, the assignments or the update is reported, and the connection
        // and recordset are still closed below.
        MessageBox.Show("Unable to Add Attribute!  " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      if ((cn.State == (int)ObjectStateEnum.adStateOpen))
        cn.Close();
      if ((rs.State == (int)ObjectStateEnum.adStateOpen))
        rs.Close();
    }
    /// <summary>
    /// Only saved rows (ID not 0) are guarded. An edit in the second or third visible column is
    /// refused, and the grid is reloaded from the database, which discards it. A new unsaved row
    /// can still take any values. Saving an existing row writes only Display, Suffix and Required,
    /// which matches this guard.
    /// </summary>
    private void GridSubCodesV_CellValueChanged(object sender, CellValueChangedEventArgs e)
    {
      if ((SubCodedata)GridSubcodes.SelectedItem is SubCodedata data && data.ID != 0)
      {
        // cannot change attribute or dictionary value if existing attribute
        if (e.Column.VisibleIndex == 1)
        {
          System.Windows.MessageBox.Show("SubCode Attribute value cannot be changed", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Information);
          // The row handle is kept so a later save can move focus back to it.
          CurrRow = e.RowHandle;
          Revert();
          return;
        }
      }
      if ((SubCodedata)GridSubcodes.SelectedItem is SubCodedata data2 && data2.ID != 0)
      {
        if (e.Column.VisibleIndex == 2)
        {
          System.Windows.MessageBox.Show("SubCode Dictionary value cannot be changed", "Invalid Entry", MessageBoxButton.OK, MessageBoxImage.Information);

          CurrRow = e.RowHandle;
          Revert();
        }
      }
    }
    /// <summary>
    /// Discards pending edits by reloading from the database. It then clears the pending flag and
    /// returns the buttons to idle: Add on, Save and Cancel off.
    /// </summary>
    public void Revert()
    {

      GetFTAttributes(FTCode);
      suspendupdate = true;
      cmdAddAtt.IsEnabled = true;
      cmdSaveAtt.IsEnabled = false;
      cmdCancelAtt.IsEnabled = false;
    }
    /// <summary>
    /// The first change to a cell marks an edit as pending. Setting suspendupdate false is what
    /// lets a selection change detect an unsaved edit, and what lets Save write an existing row.
    /// </summary>
    private void GridSubCodesV_CellValueChanging(object sender, CellValueChangedEventArgs e)
    {
      suspendupdate = false;

      cmdAddAtt.IsEnabled = false;
      cmdSaveAtt.IsEnabled = true;
      cmdCancelAtt.IsEnabled = true;
    }
    /// <summary>
    /// Add a blank row to the grid for the user to fill in.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cmdAddAtt_Click(object sender, RoutedEventArgs e)
    {
      int rowcount;
      try
      {
        // Edit a blank row to allow user to enter new attribute
        rowcount = 0;
        // Builds the blank row, then refreshes every row's display choices. loaddisplay walks the
        // whole grid on each call, so n existing rows give n+1 identical passes, and the row
        // passed in is not yet part of the grid.
        SubCodedata row = new SubCodedata();
        loaddisplay(FTCode, row);
        SubCodedata codedata = (SubCodedata)GridSubcodes.GetRow(rowcount);
        while (codedata != null)
        {
          loaddisplay(codedata.Code, codedata);
          rowcount += 1;
          codedata = (SubCodedata)GridSubcodes.GetRow(rowcount);
        }



        // After the loop rowcount equals the number of existing rows. That is the handle the new
        // row will have once appended, and the dispatched action below relies on it.
        row.ID = 0;
        row.Code = FTCode;
        // The new column is one past the highest Column stored for this code, so 14 gives 15. 0
        // comes back when the query fails.
        row.Column = (int)GetNextColumnNumber(FTCode);

        row.Attribute = "";
        row.DictionaryName = "TEXT50";
        row.DisplayNum = 0;
        row.Suffix = "";
        row.Required = false;
        // Appending to the bound collection puts the row in the grid at once.
        SubCodes.Add(row);

        suspendupdate = false;

        GridSubCodesV.Focusable = true;
        cmdAddAtt.IsEnabled = false;

        cmdCancelAtt.IsEnabled = true;
        cmdSaveAtt.IsEnabled = true;
        // Left true so that moving the current item onto the new row does not start the reload in
        // the selection handler, which runs only when the flag is false. Save for a new row does
        // not check the flag.
        suspendupdate = true;
        // Render priority runs this after the grid has taken in the new item, so GetRow finds it
        // at rowcount. The editor then opens in the first visible column.
        Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
        {
          GridSubCodesV.Focusable = true;
          // Only generate for new blank row
          GridSubcodes.CurrentItem = (SubCodedata)GridSubcodes.GetRow(rowcount);
          GridSubcodes.CurrentColumn = GridSubCodesV.VisibleColumns[0];
          GridSubCodesV.ShowEditor();
        }));
      }
      catch (Exception)
      {
      }

      suspendupdate = true;
    }
    /// <summary>
    /// Queries MAX(Column) for the code and adds one. With no rows the maximum is NULL, and
    /// Convert.ToInt64 throws on DBNull. That exception is swallowed and 0 is returned, as for any
    /// other failure.
    /// </summary>
    private long GetNextColumnNumber(string sCode, int whatreturn = 0)
    {
      long iReturn = 0L;
      try
      {

        DataTable dtColumn = GlobalFunctions.QueryDataTable("SELECT max([Column]) FROM [Attribute] where [Code] = '" + SqlText(sCode) + "'", "");
        if (dtColumn.Rows.Count == 1)
        {
          iReturn = Convert.ToInt64(dtColumn.Rows[0][0]) + 1L;
        }
      }
      catch (Exception)
      {
      }

      return iReturn;
    }

    /// <summary>
    /// Doubles single quotes so a value can sit inside a '...' SQL literal: it's becomes it''s. A
    /// null input gives null.
    /// </summary>
    private static string SqlText(string value)
    {
      return value?.Replace("'", "''");
    }

    /// <summary>
    /// Doubles closing brackets so a name can sit inside [...]: a]b becomes a]]b. A null input
    /// gives null.
    /// </summary>
    private static string SqlName(string value)
    {
      return value?.Replace("]", "]]");
    }


    /// <summary>
    /// A null selection is ignored. Moving to another row while an edit is pending discards the
    /// edit by reloading. The flag is set true before the reload, so a selection change raised
    /// during the reload does not re-enter this branch.
    /// </summary>
    private void GridSubcodes_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
    {
      try
      {
        SubCodedata data = (SubCodedata)GridSubcodes.SelectedItem;
        if (data == null)
        {
          return;
        }

        if (!suspendupdate)
        {
          suspendupdate = true;
          GetFTAttributes(FTCode);


          cmdAddAtt.IsEnabled = true;
          cmdSaveAtt.IsEnabled = false;
          cmdCancelAtt.IsEnabled = false;
        }

        // Activate Menu Item button for MENU attribute
        if (data.DictionaryName.ToUpper() == "MENU")
        {
          // The comparison ignores case, so Menu and menu also enable the button.
          cmdmnuItems.IsEnabled = true;
        }
        else
        {
          cmdmnuItems.IsEnabled = false;
        }

      }
      catch (Exception)
      {
      }


    }
    /// <summary>
    /// Opens the menu-items editor for the selected attribute as a modal window owned by this one.
    /// This window is hidden while the editor is open and shown again when it closes. The code and
    /// description boxes both receive FTCode.
    /// </summary>
    private void cmdmnuitems_Click(object sender, RoutedEventArgs e)
    {
      SubCodedata data = (SubCodedata)GridSubcodes.SelectedItem;

      wndMenuItems menuItems = new wndMenuItems();
      menuItems.mainform = this;
      menuItems.tbcode.Text = FTCode;
      menuItems.TbDesc.Text = FTCode;

      menuItems.tbattribute.Text = data.Attribute;
      menuItems.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      menuItems.Owner = this;
      this.Hide();
      menuItems.ShowDialog();
      this.Show();
    }
    /// <summary>
    /// Takes one of two paths, chosen by ID. A saved row (ID not 0) is written only while an edit
    /// is pending, and only Display, Suffix and Required change. A new row (ID 0) is checked for a
    /// duplicate name, inserted into Attribute and given a physical column. Both paths then reload
    /// the grid and rebuild the display choices.
    /// </summary>
    private void cmdSaveAtt_Click(object sender, RoutedEventArgs e)
    {
      int iRow = 0;
      SubCodedata value;
      SubCodedata data = GridSubcodes.SelectedItem as SubCodedata;

      Connection cn = new ConnectionClass();

      try
      {
        if (data.ID != 0)
        {

          // existing attribute
          if (!suspendupdate)
          {
            Cursor = Cursors.Wait;
            Application.DoEvents();
            cn.Open(Settings.Default.ProjectConnectionString);

            Recordset rs = new RecordsetClass();
            try
            {
              // ID comes from the loaded row as an integer and is concatenated directly. The
              // keyset cursor makes the single row editable.
              rs.Open("SELECT * FROM Attribute where ID = " + data.ID, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);

              // update display value - only one allowed to be updated
              if (data.Code.ToUpper() == "CODE")
              {
                Cursor = Cursors.Wait;
                rs.Fields["Display"].Value = data.DisplayNum;
                rs.Update();
                rs.Close();
              }
              else
              {
                GridSubcodes.Cursor = Cursors.Wait;
                rs.Fields["Display"].Value = data.DisplayNum;
                rs.Fields["Suffix"].Value = data.Suffix;
                rs.Fields["Required"].Value = data.Required;
                rs.Update();
                rs.Close();

                // Refresh grid
                suspendupdate = false;
                // After the write, the UI thread pauses 500 ms, repaints, and moves focus to the
                // row handle kept in CurrRow.
                var sw = Stopwatch.StartNew();
                System.Threading.Thread.Sleep(500);
                GridSubcodes.Cursor = Cursors.Wait;

                Application.DoEvents();


                GridSubCodesV.MoveFocusedRow(CurrRow);
                sw.Stop();
                cmdAddAtt.IsEnabled = true;
                cmdSaveAtt.IsEnabled = false;

                GridSubcodes.Cursor = Cursors.Arrow;
                Application.DoEvents();
              }
            }
            catch (Exception)
            {
            }

            if ((rs.State == (int)ObjectStateEnum.adStateOpen))
              rs.Close();

            if ((cn.State == (int)ObjectStateEnum.adStateOpen))
              cn.Close();
          }

          else
          {
            // Without a pending edit nothing is written. The reload block below sets the flag back
            // to true.
            suspendupdate = false;
          }


          cmdAddAtt.IsEnabled = true;
          cmdSaveAtt.IsEnabled = false;
          cmdCancelAtt.IsEnabled = false;
        }

        else
        {



          // Table will be built after saving is complete
          if (cn.State == (int)ObjectStateEnum.adStateClosed)
            cn.Open(Settings.Default.ProjectConnectionString);

          Recordset rs = new RecordsetClass();
          try
          {
            // ------Checking if attribute exist in same code.

            string xsql = $"Select [Attribute] From [Attribute] Where [Attribute] = '{SqlText(data.Attribute)}' And [Code] = '{SqlText(data.Code)}'";
            // The lookup matches Attribute and Code together, so the same name under another FT
            // table is not a duplicate.
            rs.Open(xsql, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);


            if (rs.RecordCount > 0)
            {
              // The names in this list are the default columns of line and point tables, so the
              // warning says whether the name clashes with a built-in field or with an added one.
              // Both cases close the connection and stop.
              if (rs.Fields["Attribute"].Value.ToString().ToLower() == "ftid" | rs.Fields["Attribute"].Value.ToString().ToLower() == "aid" | rs.Fields["Attribute"].Value.ToString().ToLower() == "mid" | rs.Fields["Attribute"].Value.ToString().ToLower() == "station" | rs.Fields["Attribute"].Value.ToString().ToLower() == "code" | rs.Fields["Attribute"].Value.ToString().ToLower() == "beg_sta" | rs.Fields["Attribute"].Value.ToString().ToLower() == "end_sta" | rs.Fields["Attribute"].Value.ToString().ToLower() == "beg_mea" | rs.Fields["Attribute"].Value.ToString().ToLower() == "beg_mea" | rs.Fields["Attribute"].Value.ToString().ToLower() == "end_mea" | rs.Fields["Attribute"].Value.ToString().ToLower() == "measure")
              {
                System.Windows.MessageBox.Show("Attribute already exists as default attribute in database!", "FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Warning);
              }
              else
              {
                System.Windows.MessageBox.Show("Attribute already exists!", "FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Warning);
              }

              if ((rs.State == (int)ObjectStateEnum.adStateOpen))
                rs.Close();
              if ((cn.State == (int)ObjectStateEnum.adStateOpen))
                cn.Close();
              return;
            }

            // The eight-argument overload upserts the Attribute row from the row's column,
            // dictionary, display, suffix and required values; its code comes from FTCode.
            InsertNewAttSql(FTCode, data.Column, data.Attribute, data.DictionaryName, "DEFAULT", data.DisplayNum, data.Required, data.Suffix);

            // ------create a column in the FT table also
            if (data.DictionaryName == "NUMBER")
            {
              data.DictionaryName = "Double";
            }
            else if (data.DictionaryName == "TEXT50")
            {
              data.DictionaryName = "Text(50)";
            }
            else if (data.DictionaryName == "TEXT255")
            {
              data.DictionaryName = "Text(255)";
            }
            else if (data.DictionaryName == "MENU")
            {
              data.DictionaryName = "Text(255)";

            }

            // Adds the column whether or not the FT table already holds data. On SQL Server,
            // AddField turns Text(50) into nvarchar(50) and Double into Float.
            AddField(FTCode.ToString(), data.Attribute.ToString(), data.DictionaryName.ToString());
          }
          catch (Exception ex)
          {
            System.Windows.MessageBox.Show("An Error occurred while checking Attribute table: " + ex.Message, "FT Table Attributes", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
          if ((rs.State == (int)ObjectStateEnum.adStateOpen))
            rs.Close();
          if ((cn.State == (int)ObjectStateEnum.adStateOpen))
            cn.Close();
        }
        // Common tail for both paths: reload from the database, set the flag true, return the
        // buttons to idle, then rebuild each row's display choices.
        GridSubcodes.Cursor = Cursors.Wait;
        Application.DoEvents();
        GetFTAttributes(FTCode);
        GridSubcodes.Cursor = Cursors.Arrow;
        suspendupdate = true;
        cmdAddAtt.IsEnabled = true;
        cmdSaveAtt.IsEnabled = false;
        cmdCancelAtt.IsEnabled = false;
        // The walk starts at handle 0 and ends at the first handle with no row.
        value = (SubCodedata)GridSubcodes.GetRow(iRow);
        while (value != null)
        {
          loaddisplay(value.Code, value);
          iRow += 1;
          value = (SubCodedata)GridSubcodes.GetRow(iRow);
        }
      }

      catch (Exception)
      {
      }

      if ((cn.State == (int)ObjectStateEnum.adStateOpen))
        cn.Close();
    }
    /// <summary>
    /// Discards pending edits the same way Revert does, by reloading the definitions from the
    /// database.
    /// </summary>
    private void cmdCancelAtt_Click(object sender, RoutedEventArgs e)
    {
      GetFTAttributes(FTCode);
      suspendupdate = true;
      cmdAddAtt.IsEnabled = true;
      cmdSaveAtt.IsEnabled = false;
      cmdCancelAtt.IsEnabled = false;
    }
    /// <summary>
    /// Adds one column with ALTER TABLE. The type string is inserted as given, after translation on
    /// SQL Server. Errors whose message contains already, unique or Cannot find are silent, so
    /// re-adding an existing column gives no message; other errors are shown.
    /// </summary>
    public void AddField(string txtTableName, string Txtfieldname, string FieldDatatype)
    {
      try
      {
        if (Default.DBTypeSQL)
        {
          FieldDatatype = TranslateFieldTypeSqlSvr(FieldDatatype);
        }

        GlobalFunctions.ExecuteCommand($"ALTER TABLE [{SqlName(txtTableName)}] ADD [{SqlName(Txtfieldname)}] {FieldDatatype}", "");
      }
      catch (Exception ex)
      {
        if (!ex.Message.Contains("already") & !ex.Message.Contains("unique") & !ex.Message.Contains("Cannot find"))
        {
          System.Windows.MessageBox.Show(ex.Message);
        }
      }
    }
    /// <summary>
    /// Changes the field datatype (Access) of a field to a datatype that SQL Server can understand.
    /// </summary>
    /// <param name="typename">An Access-style field datatype, such as Text(50).</param>
    /// <returns>A SQL Server-style field datatype, such as nvarchar(50).</returns>
    public string TranslateFieldTypeSqlSvr(string typename)
    {
      // On Access the type is already in Access syntax and is returned unchanged.
      if (!Default.DBTypeSQL)
      {
        return typename;
      }

      if (Default.DBTypeSQL)
      {
        if (typename.ToLower().StartsWith("text")) // Starts with "text" (Text(50))?
        {
          return typename.ToLower().Replace("text", "nvarchar"); // Turn "Text(50)" into "nvarchar(50)"
        }
        else
        {
          // Other names map without regard to case: Double to Float, Long to BigInt, YesNo to Bit.
          // Anything not listed becomes int.
          switch (typename.ToLower() ?? "")
          {
            case "double": // Double?
                           // Use the non-legacy "Float" datatype
              return "Float";
            case "single": // Single?
                           // Use the non-legacy "Real" datatype
              return "Real";
            case "integer": // Integer?
              // Use the non-legacy "Int" datatype
              return "Int";
            case "long": // Long?
              return "BigInt";
            case "byte": // Byte?
              return "TinyInt";
            case "date": // Date?
              // Use the non-legacy datatype
              return "datetime2";
            case "datetime":
              return "datetime";
            case "yesno":
              return "Bit";
            default: // Something else?
              return "int";
          }
        }
      }
      return null;
    }
    // import of attribute definitions from a comma separated file
    private void GetAttributeStructure(string filename)

    {
      // this is adding attribute fields from file

      Connection cn = new ConnectionClass();
      // rs appends new Attribute rows. rs1 is reopened for each attribute to look for an existing
      // one.
      Recordset rs = new RecordsetClass();
      Recordset rs1 = new RecordsetClass();



      // Reads the whole file, skips the first line as a header, and works through lines until the
      // first empty one. Each line drops its first field and reads five more in order: attribute
      // name, dictionary, display, suffix, required. Duplicate or decimal names are collected for
      // messages and their rows cancelled. Other rows are saved at NextSubcodeColumn, which grows
      // by one for each saved row.
      try
      {
        string dtype = "";
        string alert1 = "";
        string alert2 = "";
        string alert3 = "";
        string cstring = ",";
        string str = "";
        bool success = false;


        System.IO.StreamReader objReader = new System.IO.StreamReader(filename);
        string txtimport = objReader.ReadToEnd();
        objReader.Close();
        objReader.Dispose();
        // Splitting on newline alone leaves any carriage return at the end of a line. The Trim
        // calls on each field remove it.
        string[] arrtxt = txtimport.ToString().Split("\n");

        cn.Open(Settings.Default.ProjectConnectionString);

        rs.Open("Select TOP 1 * From Attribute", cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
        string Attchoice;
        int cn2;
        // Index 0 is skipped, so the first line of the file is treated as a header.
        for (int index = 1, loopTo = arrtxt.Length - 1; index <= loopTo; index++)
        {
          Attchoice = arrtxt[index].ToString().Replace("\n", "");

          // ------Stops the loop if finds a blank line

          if (string.IsNullOrEmpty(Attchoice))
          {
            break;
          }

          else
          {
            // AddNew opens an edit buffer. After the inner loop it is either committed by Update
            // or discarded by CancelUpdate.
            rs.AddNew();
            rs.Fields["Column"].Value = NextSubcodeColumn;

            // Skips the first field: for x,Pole_Height,NUMBER,3,ft,Checked the remainder is
            // Pole_Height,NUMBER,3,ft,Checked.
            cn2 = Attchoice.IndexOf(cstring) + 1;

            Attchoice = Attchoice.Substring(cn2).Trim();

            // ------ start splitting the csv row data
            for (int i = 0, loopTo1 = 4; i <= loopTo1; i++)
            {
              // cn2 is one past the next comma, or the length plus one when no comma is left, so
              // Substring(0, cn2 - 1) is the current field. For Pole_Height,NUMBER,... the comma
              // is at 11, cn2 is 12 and the field is Pole_Height.
              cn2 = Attchoice.IndexOf(cstring) + 1;
              if (cn2 == 0)
                cn2 = Attchoice.Length + 1;
              // ------ IF Attribute
              if (i == 0L)
              {

                // The duplicate check uses the combo box selection as the code, the same value
                // Code is set to when the row is saved.
                string tsql = $"Select Attribute From Attribute Where Attribute = '{SqlText(Attchoice.Substring(0, cn2 - 1).Trim())}' And Code = '{SqlText(cboFeatureTable.SelectedItem.ToString())}'";
                if ((rs1.State == (int)ObjectStateEnum.adStateOpen))
                  rs1.Close();
                rs1.Open(tsql, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);


                // An existing name is recorded under default-field or ordinary duplicates. success
                // then means the row is skipped, and the inner loop ends at once.
                if (rs1.RecordCount > 0)
                {
                  if (rs1.Fields["Attribute"].Value.ToString().ToLower() == "ftid" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "aid" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "mid" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "station" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "code" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "beg_sta" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "end_sta" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "beg_mea" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "end_mea" | rs1.Fields["Attribute"].Value.ToString().ToLower() == "measure")
                  {
                    alert2 = alert2 + rs1.Fields["Attribute"].Value.ToString() + "\n";
                  }
                  else
                  {
                    alert3 = alert3 + rs1.Fields["Attribute"].Value.ToString() + "\n";
                  }

                  success = true;
                  break;
                }
                else
                {


                  string tatt = Attchoice.Substring(0, cn2 - 1).Trim();
                  double pdata = 0.0;
                  // A name that parses as a number with a decimal point, such as 1.5, is rejected
                  // and listed for the message.
                  if (double.TryParse(tatt, out pdata))
                  {
                    if (pdata.ToString().Contains("."))
                    {
                      alert1 = alert1 + Attchoice.Substring(0, cn2 - 1).Trim() + ",";
                      success = true;
                      break;
                    }
                  }
                  else
                  {
                    // str keeps the name for the ALTER TABLE call made after the row is saved.
                    rs.Fields["Attribute"].Value = Attchoice.Substring(0, cn2 - 1).Trim();
                    str = Attchoice.Substring(0, cn2 - 1).Trim();
                  }
                }
              }

              // IF Dictionary
              if (i == 1L)
              {
                // The dictionary name is stored as given, and dtype picks the column type: NUMBER
                // to Double, TEXT50 to Text(50), TEXT255 and MENU to Text(255).
                rs.Fields["Dictionary"].Value = Attchoice.Substring(0, cn2 - 1).Trim();
                if (Attchoice.Substring(0, cn2 - 1).Trim() == "NUMBER")
                {
                  dtype = "Double";
                }
                else if (Attchoice.Substring(0, cn2 - 1).Trim() == "TEXT50")
                {
                  dtype = "Text(50)";
                }
                else if (Attchoice.Substring(0, cn2 - 1).Trim() == "TEXT255")
                {
                  dtype = "Text(255)";
                }
                else if (Attchoice.Substring(0, cn2 - 1).Trim() == "MENU")
                {
                  dtype = "Text(255)";
                }
              }

              // IF Display
              if (i == 2L)
              {
                // NOT DISPLAYED and an empty field both store 0. Any other text is stored as it
                // is, and 0 is stored if that assignment throws.
                if (Attchoice.Substring(0, cn2 - 1).Trim() == "NOT DISPLAYED")
                {
                  rs.Fields["Display"].Value = 0;
                }
                else
                {
                  try
                  {
                    string dp = Attchoice.Substring(0, cn2 - 1).Trim();
                    if (string.IsNullOrEmpty(dp))
                    {
                      dp = 0.ToString();
                    }

                    rs.Fields["Display"].Value = dp;
                  }
                  catch (Exception)
                  {
                    rs.Fields["Display"].Value = 0;
                  }
                }
              }

              // IF Suffix
              if (i == 3L)
              {
                // An empty suffix becomes a single space, as in the other insert paths.
                if (string.IsNullOrEmpty(Attchoice.Substring(0, cn2 - 1).Trim()))
                {
                  rs.Fields["Suffix"].Value = " ";
                }

                else
                {
                  rs.Fields["Suffix"].Value = Attchoice.Substring(0, cn2 - 1).Trim();
                }
              }

              // IF Required
              if (i == 4L)
              {
                // Only the exact text Checked sets Required. Anything else, including checked,
                // stores false.
                if (Attchoice.Substring(0, cn2 - 1).Trim() == "Checked")
                {
                  rs.Fields["Required"].Value = true;
                }
                else
                {
                  rs.Fields["Required"].Value = false;
                }
              }

              // Moves past the field just read. After the last field cn2 exceeds the length, and
              // the remainder becomes empty.
              Attchoice = cn2 <= Attchoice.Length ? Attchoice.Substring(cn2).Trim() : "";
              // ------ End of inner loop
            }


            // Here success marks a rejected row. The buffer is cancelled and the flag reset for
            // the next line.
            if (success)
            {

              rs.CancelUpdate();
              success = false;
            }
            else
            {

              // Code and Column are set just before Update. Column is one past the last loaded or
              // imported attribute: 15, then 16, for a line table whose last extra column is 14.
              rs.Fields["Code"].Value = cboFeatureTable.SelectedItem.ToString();
              rs.Fields["Column"].Value = NextSubcodeColumn;

              rs.Update();

              // ------create a column in the FT table also============
              if (FTTable_Built)
              {
                // Only a table that already holds data gets the column here, with the type taken
                // from dtype.
                AddField(cboFeatureTable.SelectedItem.ToString(), str, dtype);
              }

              NextSubcodeColumn += 1;
            }
          }
          // ------end schema loop
        }


        rs.Close();

        // Rejections are reported after the loop, one message for each kind, each listing the
        // names collected.
        if (!string.IsNullOrEmpty(alert1))
        {
          System.Windows.MessageBox.Show("The following fields cannot be added as Attributes. It contains decimal point.\nPlease change in the csv file and load again!" + "\n" + alert1, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        if (!string.IsNullOrEmpty(alert2))
        {
          System.Windows.MessageBox.Show("Attributes below already exist in the database as defaults." + "\n" + alert2, "Duplicate", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        if (!string.IsNullOrEmpty(alert3))
        {
          System.Windows.MessageBox.Show("Attributes below already exist." + "\n" + alert3, "Duplicate", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // Reloading also recomputes NextSubcodeColumn and FTTable_Built from the stored rows.
        GetFTAttributes(FTCode);
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message, "Importing Attributes", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      if ((rs.State == (int)ObjectStateEnum.adStateOpen))
        rs.Close();
      if ((cn.State == (int)ObjectStateEnum.adStateOpen))
        cn.Close();
    }

    /// <summary>
    /// Opens the field-name selection window for the selected FT table with the project ID and
    /// iType. A missing selection or project throws, and the error is reported.
    /// </summary>
    private void cmdRetrieveAttributeFieldNames_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        wndSelectFieldsForFT f = new wndSelectFieldsForFT()
        {
           WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this, ProjID = project.ProjID, FTTableName = cboFeatureTable.SelectedItem.ToString(), iType = iType
        };
        f.ShowDialog();
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show("Could not collect fields from table: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
    /// <summary>
    /// Appends the names of standalone tables in the active ArcGIS map view to the given combo box;
    /// items already in it stay. A view whose map is not of type Map is refused with a message.
    /// </summary>
    public void AddTables(DevExpress.Xpf.Editors.ComboBoxEdit cbo)
    {
      try
      {
        MapView map = MapView.Active;
        if (map.Map.MapType != MapType.Map)
        {
          System.Windows.MessageBox.Show("Please switch you view to the map that contains the data your are going to import.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
        var table_names = GlobalFunctions.getStandaloneTableNames(map.Map);

        foreach (string n in table_names)
        {
          cbo.Items.Add(n);
        }
      }
      catch (Exception ex)
      {

        System.Windows.MessageBox.Show(ex.Message);
      }

    }
    /// <summary>
    /// Deletes in this order: Code rows, MatCategory rows, Attribute rows, then the table itself.
    /// errlocation names the current step for the general failure message. Because the rows go
    /// first, a table that is missing still has its metadata removed, and this is reported as does
    /// not exist. The table list is rebuilt at the end whatever the answer.
    /// </summary>
    private void cmdDeleteConfig_Click(object sender, RoutedEventArgs e)
    {
      string errlocation = "";

      try
      {
        MessageBoxResult resp;

        resp = System.Windows.MessageBox.Show("Are you sure you would like to delete the table and all of the related data to " + FTCode + "?", "Delete FT Configuration", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        errlocation = "Opening Database";

        if (resp == MessageBoxResult.Yes)
        {
          GlobalFunctions.ExecuteCommand("Delete from [Code] where [Code] = '" + SqlText(FTCode.Trim()) + "'", "");
          var command = "Delete from [MatCategory] where [MatCODE] = '" + SqlText(FTCode.Trim()) + "'";
          errlocation = "Deleting Code and Attributes.";
          GlobalFunctions.ExecuteCommand(command, "");
          GlobalFunctions.ExecuteCommand("Delete from [Attribute] where [Code] = '" + SqlText(FTCode.Trim()) + "'", "");

          errlocation = "Deleting Table";
          GlobalFunctions.ExecuteCommand("DROP TABLE [" + SqlName(FTCode) + "]", "");

          // remove from list
          try
          {
            // Removing the selected name takes it out of the list at once. Any failure here is
            // ignored, and ListAllFTTables below rebuilds the list anyway.
            this.cboFeatureTable.Items.Remove(cboFeatureTable.SelectedItem.ToString());
            this.cboFeatureTable.SelectedItem = null;
            this.cboFeatureTable.Text = "";
            cboFeatureTable.RefreshData();
            System.Windows.MessageBox.Show("Completed removing configuration.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
          }
          catch (Exception)
          {
          }
        }
      }
      catch (Exception ex)
      {
        if (ex.Message.Contains("does not exist"))
        {
          System.Windows.MessageBox.Show(FTCode + " table does not exist.", "Delete Table", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else if (ex.Message.Contains("it is already in use by another person or process"))
        {
          System.Windows.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        else
        {
          System.Windows.MessageBox.Show("Unable to Complete Action: " + errlocation, "Delete Table", MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }

      try
      {
        ListAllFTTables();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Checks the description, then builds the category code and creates everything for it. The
    /// rules are: no period, no space, a line or point type chosen, and no MatCategory row with the
    /// same name. The description box is cleared at the end in every case, which disables
    /// stkAllControls through tbDesc_TextChanged.
    /// </summary>
    private void cmdCreate_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // catch spaces and special characters
        if (tbDesc.Text.Contains("."))
        {
          System.Windows.MessageBox.Show("Category contains a period, which is not allowed.\nPlease use an underscore.", "Category", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }
        if (tbDesc.Text.Contains(" "))
        {
          System.Windows.MessageBox.Show("Category contains a space, which is not allowed.\nPlease use an underscore.", "Category", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }

        if (rdFTLine.IsChecked == false && rdFTPoint.IsChecked == false)
        {
          System.Windows.MessageBox.Show("Please select a category type!", "Category", MessageBoxButton.OK, MessageBoxImage.Warning);
          return;
        }

        // Uniqueness is checked on the MatCategory name, which is the description without any
        // added prefix.
        if (GlobalFunctions.QueryDataTable("Select [MatCategory] FROM [MatCategory] where [MatCategory] = '" + SqlText(tbDesc.Text) + "'", "").Rows.Count > 0)
        {
          System.Windows.MessageBox.Show("Category already exists!", "Duplicate FT Table", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }

        string matCode;

        matCode = "";
        // The code carries one FT_ prefix: Poles becomes FT_Poles, and FT_Poles stays FT_Poles.
        // AddMatCategory applies the same rule to MatCODE, so the lookup in CreateNewFTtable finds
        // the row.
        if (tbDesc.Text.StartsWith("FT_"))
        {
          matCode = tbDesc.Text;
        }
        else
        {
          matCode = "FT_" + tbDesc.Text;
        }

        CreateNewFTtable(matCode);


        System.Windows.MessageBox.Show("Category '" + matCode + "' and all related tables and data created successfully!", "Featute Table", MessageBoxButton.OK, MessageBoxImage.Information);
        ListAllFTTables();
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message, "Create New Category", MessageBoxButton.OK, MessageBoxImage.Warning);
      }

      tbDesc.Text = "";
    }

    /// <summary>
    /// The controls panel is enabled only while the description is non-empty.
    /// </summary>
    private void tbDesc_TextChanged(object sender, TextChangedEventArgs e)
    {

      if (tbDesc.Text != "")
      {
        stkAllControls.IsEnabled = true;
      }
      else
      {
        stkAllControls.IsEnabled = false;
      }

    }
    /// <summary>
    /// Inserts the MatCategory row, reads back its MatEvent and builds the category: 2 means line,
    /// 3 means point, and any other value does nothing further. With no Code row it adds one, plus
    /// the default attributes, and creates the table. With a Code row but no attributes it adds the
    /// defaults and the table. With both, it creates the table if missing and re-adds columns for
    /// the stored attributes.
    /// </summary>
    private void CreateNewFTtable(string matCodeString)
    {
      //--------get matcategory event
      try
      {

        int mateventnum;
        string sTemp = "";
        string matcodefinal;


        try
        {
          AddMatCategory();
          // The row just inserted is looked up by MatCode. Exactly one match is required;
          // otherwise the method stops with a message.
          DataTable getMatCat = GlobalFunctions.QueryDataTable("select [MatCategory], [MatEvent] from [MatCategory] where [MatCode] = '" + SqlText(matCodeString) + "'", "");
          if (getMatCat.Rows.Count == 1)
          {
            var sTemp1 = getMatCat.Rows[0]["MatCategory"].ToString();
            mateventnum = int.Parse(getMatCat.Rows[0]["MatEvent"].ToString());
          }
          else
          {
            System.Windows.MessageBox.Show("Could not find a row from the MatCategory table with the code " + matCodeString + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
        }
        catch (Exception ex)
        {
          System.Windows.MessageBox.Show("Error creating material category " + matCodeString + ":  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }

        if (mateventnum == 2)
        {
          sTemp = "FT LINE EVENT";
        }
        else if (mateventnum == 3)
        {
          sTemp = "FT POINT EVENT";
        }

        matcodefinal = matCodeString;

        if (sTemp == "FT LINE EVENT")
        {
          if (VerifyCode(ref matcodefinal) == false)
          {
            // code and default attributes not present
            string EType = "FT_LINE";
            // The Code row comes first, then the twelve default Attribute rows, then the physical
            // table.
            AddCode(ref matcodefinal, ref EType);
            InsertFTDefaultAtts(matcodefinal, "FT_LINE");
            BuildFTSubCodeTable(matcodefinal, "FT_LINE");
            hasDefaultAtt = true;
          }
          else
          {
            // code present - check if attributes are there
            try
            {
              DataTable AttDt = GlobalFunctions.QueryDataTable("Select [Attribute].[Code] from [Attribute] Where [Attribute].[Code] = '" + SqlText(matcodefinal) + "'", "");
              if (AttDt.Rows.Count == 0)
              {
                InsertFTDefaultAtts(matcodefinal, "FT_LINE");

                BuildFTSubCodeTable(matcodefinal, "FT_LINE");
                hasDefaultAtt = true;
              }
              else
              {
                // BuildFTSubCodeTable returns quietly when the error mentions already, so an
                // existing table is left as it is. Then every stored attribute above column 8 is
                // added as a column, and AddField stays silent for those already present.
                BuildFTSubCodeTable(matcodefinal, "FT_LINE");
                // code exists and default attributes exist
                string sqlcType = "Select [Attribute].[Attribute], [Attribute].[Dictionary] from [Attribute] Where [Attribute].[Code] = '" + SqlText(matcodefinal) + "' And [Attribute].[Column] > 8";
                DataTable myCodedtAdditionalAttributes = GlobalFunctions.QueryDataTable(sqlcType, "");
                if (myCodedtAdditionalAttributes.Rows.Count > 0)
                {
                  foreach (DataRow dr in myCodedtAdditionalAttributes.Rows)
                  {
                    string attName, attType;
                    attName = dr[0].ToString();
                    attType = dr[1].ToString();
                    // On Access the stored dictionary names become column types: TEXT50 to
                    // TEXT(50), TEXT255 and MENU to TEXT(255). Other names are used as stored.
                    if (!Default.DBTypeSQL)//Access
                    {
                      if (string.Equals(attType.ToUpper(), "TEXT50"))
                      {
                        attType = "TEXT(50)";
                      }
                      else if (string.Equals(attType.ToUpper(), "TEXT255") | string.Equals(attType.ToUpper(), "MENU"))
                      {
                        attType = "TEXT(255)";
                      }
                      AddField(matcodefinal, attName, attType);
                    }
                    else
                    {
                      AddField(matcodefinal, attName, TranslateFieldTypeSqlSvr(attType));//used for FT tables
                    }
                  }
                }
                hasDefaultAtt = true;
              }
            }
            catch (Exception)
            {
            }
          }
        }
        else if (sTemp == "FT POINT EVENT")
        {
          if (VerifyCode(ref matcodefinal) == false)
          {
            // code and default attributes not present
            string EType = "FT_POINT";
            // Same order as for a line category, with the eight point defaults.
            AddCode(ref matcodefinal, ref EType);
            InsertFTDefaultAtts(matcodefinal, "FT_POINT");

            BuildFTSubCodeTable(matcodefinal, "FT_POINT");
            hasDefaultAtt = true;
          }
          else
          {
            // code present - check if attributes are there
            DataTable getCodeDt = GlobalFunctions.QueryDataTable("Select [Attribute].[Code] from [Attribute] Where [Attribute].[Code] = '" + SqlText(matcodefinal) + "'", "");
            if (getCodeDt.Rows.Count == 0)
            {
              InsertFTDefaultAtts(matcodefinal, "FT_POINT");

              BuildFTSubCodeTable(matcodefinal, "FT_POINT");
              hasDefaultAtt = true;
            }
            else
            {
              // As for lines, but attributes above column 6 are re-added.
              BuildFTSubCodeTable(matcodefinal, "FT_POINT");
              // code exists and default attributes exist
              var sqlpType = "Select [Attribute].[Attribute], [Attribute].[Dictionary] from [Attribute] Where [Attribute].[Code] = '" + SqlText(matcodefinal) + "' And [Attribute].[Column] > 6";
              DataTable myCodedtAdditionalAttributes = GlobalFunctions.QueryDataTable(sqlpType, "");
              if (myCodedtAdditionalAttributes.Rows.Count > 0)
              {
                foreach (DataRow dr in myCodedtAdditionalAttributes.Rows)
                {
                  string attName, attType;
                  attName = dr[0].ToString();
                  attType = dr[1].ToString();
                  if (!Default.DBTypeSQL)//Access
                  {
                    if (string.Equals(attType.ToUpper(), "TEXT50"))
                    {
                      attType = "TEXT(50)";
                    }
                    else if (string.Equals(attType.ToUpper(), "TEXT255") | string.Equals(attType.ToUpper(), "MENU"))
                    {
                      attType = "TEXT(255)";
                    }
                    AddField(matcodefinal, attName, attType);
                  }
                  else
                  {
                    AddField(matcodefinal, attName, TranslateFieldTypeSqlSvr(attType));//used for FT tables
                  }

                }
              }
              hasDefaultAtt = true;
            }
          }
        }
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }
    /// <summary>
    /// True when the Code table has a row with this code. A failed query is shown and counts as not
    /// found, which sends the caller down the add-new branch. The ref argument is not changed.
    /// </summary>
    public bool VerifyCode(ref string code)
    {
      try
      {
        if (GlobalFunctions.QueryDataTable("Select CODE From CODE Where CODE='" + SqlText(code) + "'", "").Rows.Count > 0)
        {
          return true;
        }
        else
          return false;
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
        return false;
      }
    }
    /// <summary>
    /// Appends a Code row with SymId 1, Description and layer equal to the code, subcode 0,
    /// InclBlank and Scan false, and EntityType FT_LINE or FT_POINT. The recordset over the whole
    /// Code table serves only as the target of AddNew.
    /// </summary>
    public void AddCode(ref string code, ref string EType)
    {
      Recordset rs = new Recordset();
      Connection cn = new Connection();
      try
      {
        if (cn.State == (int)ObjectStateEnum.adStateClosed)
          cn.Open(Settings.Default.ProjectConnectionString);
        string sql = "";
        sql = "Select * from Code";
        rs.Open(sql, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
        if (rs.State == (int)ObjectStateEnum.adStateOpen)
        {
          rs.AddNew();
          rs.Fields["SymId"].Value = 1;
          rs.Fields["Code"].Value = code;
          rs.Fields["Description"].Value = code;
          rs.Fields["layer"].Value = code;
          rs.Fields["subcode"].Value = 0;
          rs.Fields["InclBlank"].Value = false;
          rs.Fields["Scan"].Value = false;
          rs.Fields["EntityType"].Value = EType;
          rs.Update();
        }
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
      if ((rs.State == (int)ObjectStateEnum.adStateOpen))
        rs.Close();
      if ((cn.State == (int)ObjectStateEnum.adStateOpen))
        cn.Close();
    }

    /// <summary>
    /// Inserts one MatCategory row from the form: MatCategory is the description, MatType is 1,
    /// MatCODE is the FT_-prefixed code, and MATEvent is 2 for line or 3 for point.
    /// GetFTAttributes, the selection handler and CreateNewFTtable read these event numbers back.
    /// Closing happens inside the try and again after it, guarded by State checks so nothing closes
    /// twice.
    /// </summary>
    public void AddMatCategory()
    {
      Connection cn = new Connection();
      Recordset rs = new Recordset();
      try
      {
        cn.Open(Settings.Default.ProjectConnectionString);

        rs.Open("Select Top 1 * from [MatCategory]", cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
        rs.AddNew(); // create a new record
        rs.Fields["MatCategory"].Value = tbDesc.Text; // assign a new value to column MatCategory
        rs.Fields["MatType"].Value = 1; // assign a new value to column MatType
        if (tbDesc.Text.StartsWith("FT_"))
        {
          rs.Fields["MatCODE"].Value = tbDesc.Text; // assign a new value to column MatCODE
        }
        else
        {
          rs.Fields["MatCODE"].Value = "FT_" + tbDesc.Text;
        }

        if (rdFTLine.IsChecked == true)
        {
          rs.Fields["MATEvent"].Value = 2;
        }
        else if (rdFTPoint.IsChecked == true)
        {
          rs.Fields["MATEvent"].Value = 3;
        }

        rs.Update();
        if (rs.State == (int)ObjectStateEnum.adStateOpen)
        {
          rs.Close(); // close Recordset
        }

        if (cn.State == (int)ObjectStateEnum.adStateOpen)
        {
          cn.Close(); // close Connection
        }
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
      if ((rs.State == (int)ObjectStateEnum.adStateOpen))
        rs.Close();
      if ((cn.State == (int)ObjectStateEnum.adStateOpen))
        cn.Close();
    }

    /// <summary>
    /// Writes the fixed default Attribute rows: columns 1 to 12 for FT_LINE and 1 to 8 for
    /// FT_POINT, with Code at column 4 given Display 1 and the rest 0. These counts match the
    /// columns BuildFTSubCodeTable creates and the iColStart values in GetFTAttributes. Any other
    /// type writes nothing.
    /// </summary>
    public void InsertFTDefaultAtts(string FTDesc, string FTType)
    {
      try
      {
        if (string.Equals(FTType.ToUpper(), "FT_LINE"))
        {
          InsertNewAttSql(FTDesc, 1, "FTID", "AutoNumber",  0, " ");
          InsertNewAttSql(FTDesc, 2, "AID", "LONG", 0, " ");
          InsertNewAttSql(FTDesc, 3, "MID", "Number",  0, " ");
          InsertNewAttSql(FTDesc, 4, "Code", "TEXT50", 1, " ");
          InsertNewAttSql(FTDesc, 5, "Beg_Sta", "Number",  0, " ");
          InsertNewAttSql(FTDesc, 6, "End_Sta", "Number",  0, " ");
          InsertNewAttSql(FTDesc, 7, "Beg_Mea", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 8, "End_Mea", "Number",  0, " ");
          InsertNewAttSql(FTDesc, 9, "BegEQSta", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 10, "EndEQSta", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 11, "BegSlopeSta", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 12, "EndSlopeSta", "Number", 0, " ");
        }
        else if (string.Equals(FTType.ToUpper(), "FT_POINT"))
        {
          InsertNewAttSql(FTDesc, 1, "FTID", "AutoNumber", 0, " ");
          InsertNewAttSql(FTDesc, 2, "AID", "LONG", 0, " ");
          InsertNewAttSql(FTDesc, 3, "MID", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 4, "Code", "TEXT50",  1, " ");
          InsertNewAttSql(FTDesc, 5, "Station", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 6, "Measure", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 7, "EQSta", "Number", 0, " ");
          InsertNewAttSql(FTDesc, 8, "SlopeSta", "Number", 0, " ");
        }
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }
    /// <summary>
    /// Six-argument overload: a plain INSERT of Code, Column, Attribute, Dictionary and Display,
    /// without the existing-row lookup of the eight-argument form. Fewer than one affected row is
    /// reported, and exceptions are swallowed. The finally block closes the connection and then
    /// pauses 500 ms, so the twelve line defaults take at least 6 seconds and the eight point
    /// defaults at least 4.
    /// </summary>
    private void InsertNewAttSql(string ColCode, int Colno, string ColAtt, string ColDict, int ColDisplay, string ColSuffix)
    {
      Connection cn = new ConnectionClass();

      try
      {
        int lrow = 0;
        string sql = "INSERT INTO [Attribute] ([Code],\r\n"
          + "[Column], [Attribute], [Dictionary], [Display]) Values \r\n"
          + $"('{SqlText(ColCode)}',{Colno},'{SqlText(ColAtt)}','{SqlText(ColDict)}',{ColDisplay})";
        if (cn.State == (int)ObjectStateEnum.adStateClosed)
          cn.Open(Settings.Default.ProjectConnectionString);
        object cmdupd = lrow;
        // Execute reports the affected row count through the out parameter, and it is unboxed as
        // int for the check.
        cn.Execute(sql, out cmdupd);
        if ((int)cmdupd < 1)
        {
          System.Windows.MessageBox.Show("Unable to Add Attribute!", "Attribute Insertion", MessageBoxButton.OK, MessageBoxImage.Error);
          if ((cn.State == (int)ObjectStateEnum.adStateOpen))
            cn.Close();
        }

        return;
      }
      catch (Exception)
      {
        return;
      }
      finally
      {
        if ((cn.State == (int)ObjectStateEnum.adStateOpen))
          cn.Close();
        Application.DoEvents();
        System.Threading.Thread.Sleep(500);
      }
    }

    /// <summary>
    /// Creates the FT table with an auto-numbered FTID key, the same default columns
    /// InsertFTDefaultAtts lists, and FileName, User, Active (default 1), LastModifiedDate, Source
    /// and SourceOID. SQL Server types and the configured schema are used when DBTypeSQL is set,
    /// Access types otherwise. It returns false only for an error whose message lacks already, so
    /// an existing table counts as success.
    /// </summary>
    public bool BuildFTSubCodeTable(string category, string FTType = "")
    {
      try
      {
        string SQLStr = "";
        if (string.Equals(FTType.ToUpper(), "FT_LINE"))
        {
          if (Default.DBTypeSQL)
          {
            SQLStr = $"CREATE TABLE [{Default.sSchemaName}].[{SqlName(category)}] (FTID  int identity(1,1) not null,AID int,MID int,Code nvarchar(50),Beg_Sta float,End_Sta float,Beg_Mea float,End_Mea float,BegEQSta float,EndEQSta float,BegSlopeSta float,EndSlopeSta float,FileName nvarchar(255),[User] nvarchar(255),[Active] bit DEFAULT 1,[LastModifiedDate] DATETIME, Source int,SourceOID int,Primary Key (FTID))";
          }
          else
          {
            SQLStr = "CREATE TABLE [" + SqlName(category) + "] (FTID  counter NOT NULL, AID LONG,MID LONG,Code TEXT(50),Beg_Sta DOUBLE,End_Sta DOUBLE,Beg_Mea DOUBLE,End_Mea DOUBLE,BegEQSta DOUBLE,EndEQSta DOUBLE,BegSlopeSta DOUBLE,EndSlopeSta DOUBLE,FileName TEXT(255),[User] TEXT(255),[Active] YESNO DEFAULT 1,[LastModifiedDate] DATETIME, Source LONG,SourceOID LONG,Primary Key (FTID))";
          }
        }
        else if (string.Equals(FTType.ToUpper(), "FT_POINT"))
        {
          if (Default.DBTypeSQL)
          {
            SQLStr = $"CREATE TABLE [{Default.sSchemaName}].[{SqlName(category)}] (FTID  int identity(1,1) not null,AID int,MID int,Code nvarchar(50),Station float,Measure float,EQSta float,SlopeSta float,FileName nvarchar(255),[User] nvarchar(255),[Active] bit DEFAULT 1,[LastModifiedDate] DATETIME, Source int,SourceOID int,Primary Key (FTID))";
          }
          else
          {
            SQLStr = "CREATE TABLE [" + SqlName(category) + "] (FTID  counter NOT NULL, AID LONG,MID LONG,Code TEXT(50),Station DOUBLE,Measure DOUBLE,EQSta DOUBLE,SlopeSta DOUBLE,FileName TEXT(255),[User] TEXT(255),[Active] YESNO DEFAULT 1,[LastModifiedDate] DATETIME, Source LONG,SourceOID LONG,Primary Key (FTID))";
          }
        }

        GlobalFunctions.ExecuteCommand(SQLStr, "");
      }
      catch (Exception ex)
      {
        if (!ex.Message.Contains("already"))
        {
          System.Windows.MessageBox.Show("Unable to Create " + category + ".", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Rebuilds the table combo box. Access lists schema names that start with FT_. SQL Server
    /// queries INFORMATION_SCHEMA with LIKE 'FT_%', where the underscore matches any single
    /// character. Errors are shown, and the list keeps the names added so far.
    /// </summary>
    public void ListAllFTTables()
    { 
      try
      {
        cboFeatureTable.Items.Clear();
      }
      catch (Exception)
      {
      }

      if (!Default.DBTypeSQL)

      {
        try
        {
          foreach (string  n in  GlobalFunctions.QuerySchema(""))
          {
            if (n.StartsWith("FT_"))
            {
              cboFeatureTable.Items.Add(n);
            }
          }
        }
        catch (Exception ex)
        {
          System.Windows.MessageBox.Show(ex.Message);
        }
      }
      else if (Default.DBTypeSQL)
      {
        Connection cn = new ConnectionClass();
        try
        {
          cn.Open(Settings.Default.ProjectConnectionString);
          string getCode = "SELECT [Table_Name] FROM INFORMATION_SCHEMA.tables WHERE table_name like 'FT_%' ";
          Recordset rsFT = new RecordsetClass();
          rsFT.Open(getCode, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
          if (rsFT.RecordCount > 0)
          {
            rsFT.MoveFirst();
            while (!rsFT.EOF)
            {
              cboFeatureTable.Items.Add(rsFT.Fields[0].Value.ToString());
              rsFT.MoveNext();
            }
            rsFT.Close();
          }
        }
        catch (Exception ex)
        {
          System.Windows.MessageBox.Show(ex.Message);
        }
        if ((cn.State == (int)ObjectStateEnum.adStateOpen))
          cn.Close();
      }

     
    }

    /// <summary>
    /// Sets FTCode and strFTType for the chosen table, then loads its attributes. MatEvent 2 or 4
    /// gives a line table and 3 a point table; other values keep the previous strFTType. A failed
    /// lookup shows the error and returns without loading.
    /// </summary>
    private void cboFeatureTable_SelectionChanged(object sender, RoutedEventArgs e)
    {
      Connection cn = new ConnectionClass();
      try
      {
        if (cboFeatureTable.SelectedItem.ToString() != "")
        {
          FTCode = (string)cboFeatureTable.SelectedItem;
          if (cn.State == (int)ObjectStateEnum.adStateClosed)
            cn.Open(Settings.Default.ProjectConnectionString);

          Recordset rsEvent = new Recordset();
          int eventno = 0;
          try
          {
            string sqlevent = $"select [MatCategory], [MatEvent] from [MatCategory] where [MatCode] = '{SqlText(Convert.ToString(cboFeatureTable.SelectedItem))}'";
            rsEvent.Open(sqlevent, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
            // Reads the first row. An empty result throws and lands in the catch below.
            eventno = int.Parse(rsEvent.Fields["MatEvent"].Value.ToString());
            rsEvent.Close();
          }
          catch (Exception ex)
          {
            rsEvent.Close();
            System.Windows.MessageBox.Show(ex.Message);
            return;
          }

          if (eventno == 2 | eventno == 4)
          {
            strFTType = "FT LINE EVENT";
          }
          else if (eventno == 3)
          {
            strFTType = "FT POINT EVENT";
          }
          GetFTAttributes(FTCode);
        }
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
      if ((cn.State == (int)ObjectStateEnum.adStateOpen))
        cn.Close();
    }

    /// <summary>
    /// Opens the FT data viewer as a modeless window owned by this one, with the current AID and
    /// project ID.
    /// </summary>
    private void cmdEditFTData_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        wndViewFTTables f = new wndViewFTTables();
        f.AID = AID;
        f.ProjID = project.ProjID;
        f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        f.Owner = this;
        f.Show();
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }
    private void cmdClose_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }
    /// <summary>
    /// Looks up MatEvent for the selected table and opens the import window with it. If the lookup
    /// fails the type stays 0 and the window still opens. The title uses FTCode, which keeps its
    /// previous value when nothing is selected.
    /// </summary>
    private void cmdImportDbFTTables_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        int iFTType = 0;
        Connection cn = new ConnectionClass();
        try
        {
          FTCode = cboFeatureTable.SelectedItem.ToString();
          cn.Open(Settings.Default.ProjectConnectionString);

          Recordset rs = new Recordset();
          try
          {
            string sql = $"select [MatCategory], [MatEvent] from [MatCategory] where [MatCode] ='{SqlText(Convert.ToString(cboFeatureTable.SelectedItem))}'";
            rs.Open(sql, cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
            iFTType = Convert.ToInt32(rs.Fields["MatEvent"].Value.ToString());

            if ((cn.State == (int)ObjectStateEnum.adStateOpen))
              cn.Close();
            if ((rs.State == (int)ObjectStateEnum.adStateOpen))
              rs.Close();
          }
          catch (Exception ex)
          {
            if ((cn.State == (int)ObjectStateEnum.adStateOpen))
              cn.Close();
            if ((rs.State == (int)ObjectStateEnum.adStateOpen))
              rs.Close();
            System.Windows.MessageBox.Show(ex.Message);
          }
          if ((rs.State == (int)ObjectStateEnum.adStateOpen))
            rs.Close();
          if ((cn.State == (int)ObjectStateEnum.adStateOpen))
            cn.Close();
        }
        catch (Exception)
        {
        }

        if ((cn.State == (int)ObjectStateEnum.adStateOpen))
          cn.Close();

        wndFTTablesImport f = new wndFTTablesImport();
        f.Owner = this;
        f.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        f.AID = AID;
        f.ProjID = project.ProjID;
        // FTTableName is set only when something is selected.
        if (cboFeatureTable.SelectedIndex > -1 && cboFeatureTable.SelectedItem != null)
        {
          f.FTTableName = cboFeatureTable.SelectedItem.ToString();
        }

        f.FTTypeEvent = iFTType;
        f.Title = "Import Data from Table for " + FTCode;
        f.ShowDialog();
      }
      catch (Exception ex)
      {
        System.Windows.MessageBox.Show(ex.Message);
      }
    }
    /// <summary>
    /// After confirmation, removes every row from the selected table with DELETE. The table
    /// structure and its Attribute definitions stay.
    /// </summary>
    private void cmdDeleteData_Click(object sender, RoutedEventArgs e)
    {
      var result = System.Windows.MessageBox.Show($"Are you sure you would like to delete all of the data from {FTCode}?", "Delete Data from FT Table", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
      if (result == MessageBoxResult.Yes)
      {
        Connection cn = new Connection();
        try
        {
          string fttable = cboFeatureTable.SelectedItem.ToString();
          cn.Open(Settings.Default.ProjectConnectionString);
          object cmdupd;
          cn.Execute("DELETE FROM [" + SqlName(fttable) + "]", out cmdupd);
          if (cn.State == (int)ObjectStateEnum.adStateOpen)
            cn.Close();

          System.Windows.MessageBox.Show("Completed deleting data from your FT Table.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        catch (Exception ex)
        {
          System.Windows.MessageBox.Show("Unable to delete data from the table:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        if (cn.State == (int)ObjectStateEnum.adStateOpen)
          cn.Close();
      }

    }

    /// <summary>
    /// One grid row, matching one Attribute row. ID 0 marks a row added in the grid and not yet
    /// saved, and the save and cell-change handlers test for it. Dictionary and Display hold the
    /// per-row choices that loaddictionary and loaddisplay fill.
    /// </summary>
    public class SubCodedata
    {
      public int ID { get; set; }
      public string Code { get; set; }
      public int Column { get; set; }
      public string Attribute { get; set; }
      public string DictionaryName { get; set; }
      public ObservableCollection<CodeName> Dictionary { get; set; }

      /// <summary>
      /// Display order; 0 is what the import stores for NOT DISPLAYED.
      /// </summary>
      public int DisplayNum { get; set; }
      public ObservableCollection<DisplayCol> Display { get; set; }

      public string Suffix { get; set; }
      public bool Required { get; set; }

      /// <summary>
      /// Both choice lists start empty rather than null, so the loaders can add to them directly.
      /// </summary>
      public SubCodedata()
      {
        Dictionary = new ObservableCollection<CodeName>();
        Display = new ObservableCollection<DisplayCol>();
      }
    }
    /// <summary>
    /// One dictionary type choice, such as TEXT50 or MENU.
    /// </summary>
    public class CodeName
    {
      public string Text { get; set; }
    }
    /// <summary>
    /// One display-order choice, held as text.
    /// </summary>
    public class DisplayCol
    {
      public string DisplayOrder { get; set; }
    }
  }
}
