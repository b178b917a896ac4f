/*
 * Builds a dialog that lets the user pick a standalone table from the active map and choose some
 * of its fields. Each chosen field becomes a new column on the project table named by FTTableName,
 * and a matching row is written to the Attribute table. When the window loads, AddTables fills
 * cboSource. Choosing a source table fills lst1 with its field names and empties lst2. The move
 * buttons shift names between the two lists, and several handlers enable cmdImport while lst2
 * holds any name. On import, the highest existing Column for the code is read, and AddField is
 * called once per chosen field with consecutive column numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Grid;
using LightningNexGen.Properties;
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Editors;

namespace LightningNexGen;

public partial class wndSelectFieldsForFT
{
    private bool isDragStarted;

    public ArcGIS.Core.Data.Table pTable { get; set; }

    public int iType { get; set; }

    public int FTTypeEvent { get; set; }

    public long ProjID { get; set; }

    /// <summary>
    /// Names the project table that AddField alters, and is also the Code value written into each
    /// new Attribute row.
    /// </summary>
    public string FTTableName { get; set; }

    public string sTableName { get; set; }

    public wndSelectFieldsForFT()
    {
        // Handlers are attached here in code; the Loaded handler is what first fills the source
        // combo.
        InitializeComponent();
        Icon = GlobalFunctions.ToImageSource(Properties.Resources.Lightning_Icon);
        Loaded += wndSelectFieldsForFT_Loaded;
        cmdImport.Click += cmdImport_Click;
        cmdCancel.Click += cmdCancel_Click;
        cboSource.SelectedIndexChanged += cboSource_SelectedIndexChanged;
        btnLTRall.Click += btnLTRall_Click;
        btnRTLall.Click += btnRTLall_Click;
        btnLTRsel.Click += btnLTRsel_Click;
        btnRTLsel.Click += btnRTLsel_Click;
        lst1.DragOver += lst1_DragOver;
        lst1.Drop += lst1_Drop;
        lst2.DragOver += lst2_DragOver;
        lst2.Drop += lst2_Drop;
        lst1.SourceUpdated += lst1_SourceUpdated;
        lst1.EditValueChanged += lst1_EditValueChanged;
        lst2.EditValueChanged += lst2_EditValueChanged;
    }

    private async void cmdImport_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var pActiveMap = MapView.Active.Map;
            if (pActiveMap.MapType != MapType.Map)
            {
                MessageBox.Show(
                    "Please switch you view to the map that contains the data your are going to import.",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // A source table must be selected; without one there is no table to read field
            // definitions from.
            if (cboSource.SelectedIndex == -1)
            {
                MessageBox.Show(
                    "Please switch you view to the map that contains the data your are going to import.",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The selected combo text is resolved to a table in the active map; if none is found,
            // the handler returns without setting DialogResult, so the dialog stays open.
            var pTable = await GlobalFunctions.FindTableByName(pActiveMap, cboSource.SelectedItem.ToString());
            if (pTable == null)
            {
                return;
            }

            // Column numbering starts at 0 when the Attribute query fails, returns no rows or
            // holds a null Column, because the empty catch leaves this value unchanged.
            var lastCol = 0;
            try
            {
                //Get the last column entered in the Attribute Table for the field type table
                var dt = GlobalFunctions.QueryDataTable("SELECT * FROM [Attribute] WHERE CODE = '" +
                                                        FTTableName?.Replace("'", "''") +
                                                        "' Order by [Column] Desc", "");
                // Rows are sorted by Column in descending order, so the first row holds the
                // highest number; if that is 7, the new fields are numbered 8, 9 and so on. The
                // cast expects the value to come back as a 32-bit integer.
                if (dt.Rows.Count > 0)
                {
                    var dr = dt.Rows[0];
                    if (!(dr["Column"] is DBNull))
                    {
                        lastCol = (int)dr["Column"];
                        lastCol += 1;
                    }
                }
            }
            catch (Exception)
            {
            }

            var lstFields = new List<ArcGIS.Core.Data.Field>();
            // Reading the table definition runs inside QueuedTask.Run, because ArcGIS Pro requires
            // that core data calls run on its worker thread.
            await QueuedTask.Run(() => { lstFields = pTable.GetDefinition().GetFields().ToList(); });
            var fieldsAdded = 0;
            // Fields are visited in the source table's own order, not in lst2's order, so column
            // numbers follow the source layout. Only names present in lst2 are added.
            for (var i = 0; i <= lstFields.Count - 1; i++)
            {
                if (((ObservableCollection<string>)lst2.ItemsSource).Contains(lstFields[i].Name))
                {
                    // Integer kinds map to "integer" with dictionary type NUMBER, and floating
                    // kinds map to "double". String and Date both become text with TEXT50, GUID
                    // becomes text with TEXT255, and every other kind falls back to text with
                    // TEXT50.
                    if (lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.Integer |
                        lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.SmallInteger |
                        lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.BigInteger)
                    {
                        AddField(FTTableName, lstFields[i].Name, "integer", lastCol, "NUMBER");
                        // The counter moves on only after a call, so chosen fields receive
                        // consecutive numbers with no gaps.
                        lastCol += 1;
                        fieldsAdded += 1;
                    }
                    else if (lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.Double |
                             lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.Single)
                    {
                        AddField(FTTableName, lstFields[i].Name, "double", lastCol, "double");
                        lastCol += 1;
                        fieldsAdded += 1;
                    }
                    else if (lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.String |
                             lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.Date)
                    {
                        AddField(FTTableName, lstFields[i].Name, "text", lastCol, "TEXT50");
                        lastCol += 1;
                        fieldsAdded += 1;
                    }
                    else if (lstFields[i].FieldType == ArcGIS.Core.Data.FieldType.GUID)
                    {
                        AddField(FTTableName, lstFields[i].Name, "text", lastCol, "TEXT255");
                        lastCol += 1;
                        fieldsAdded += 1;
                    }
                    else
                    {
                        AddField(FTTableName, lstFields[i].Name, "text", lastCol, "TEXT50");
                        lastCol += 1;
                        fieldsAdded += 1;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }

        // Reached after the loop, and also after an exception's message box, so the dialog closes
        // with a true result in both cases.
        DialogResult = true;
    }

    private void cmdCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
    }

    private void wndSelectFieldsForFT_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            AddTables(null);
        }
        catch (Exception)
        {
        }
    }

    private async void cboSource_SelectedIndexChanged(object sender, RoutedEventArgs e)
    {
        try
        {
            // Both lists are reset before loading, so names chosen from a previously selected
            // table are discarded.
            lst1.ItemsSource = null;
            lst2.ItemsSource = new ObservableCollection<string>();
            var mapView = MapView.Active;
            if (mapView.Map.MapType != MapType.Map)
            {
                MessageBox.Show(
                    "Please switch you view to the map that contains the data your are going to import.",
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            var oMap = mapView.Map;
            var sTableName = cboSource.SelectedItem.ToString();
            // Tables are looked up by the combo text. When several tables share that name, the
            // first match supplies the field list.
            var lstTables = oMap.FindStandaloneTables(sTableName);
            if (lstTables.Count > 0)
            {
                lst1.ItemsSource = await GlobalFunctions.getfieldnamesStandaloneTable(lstTables[0]);
            }
            else switch (lstTables.Count)
            {
                case > 1:
                    MessageBox.Show(
                        "Your map has more than one table named " + sTableName + ".",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                case 0:
                    // No table with this name exists in the map, so the user is told and the field
                    // lists stay empty.
                    MessageBox.Show(
                        "There was an error attempting to aquire the table named " + sTableName + ".",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
            }

            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("There was an error attempting to aquire the table.  " + ex.Message + ".",
                "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }

    private void btnLTRsel_Click(object sender, EventArgs e)
    {
        movedata(lst1, lst2);
    }

    private void btnRTLsel_Click(object sender, EventArgs e)
    {
        movedata(lst2, lst1);
    }

    private void btnLTRall_Click(object sender, EventArgs e)
    {
        try
        {
            // The names are copied to a snapshot first, so removing items from lst1 inside the
            // loop does not break the enumeration.
            foreach (string l1 in ((ObservableCollection<string>)lst1.ItemsSource).ToList())
            {
                ((ObservableCollection<string>)lst2.ItemsSource).Add(l1);
                ((ObservableCollection<string>)lst1.ItemsSource).Remove(l1);
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void btnRTLall_Click(object sender, EventArgs e)
    {
        try
        {
            // Both lists are replaced with new collections, and the names from lst2 are appended
            // after the ones already in lst1.
            lst1.ItemsSource = new ObservableCollection<string>(((ObservableCollection<string>)lst1.ItemsSource).Concat((ObservableCollection<string>)lst2.ItemsSource));
            lst2.ItemsSource = new ObservableCollection<string>();
        }
        catch (Exception ex)
        {
        }
    }

    private void lst1_DragOver(object sender, DragEventArgs e)
    {
        try
        {
            // The cursor shows a move effect; this handler does not change either list.
            e.Effects = DragDropEffects.Move;
        }
        catch (Exception ex)
        {
        }
    }

    private void lst1_Drop(object sender, DragEventArgs e)
    {
        try
        {
            e.Effects = DragDropEffects.Move;
        }
        catch (Exception ex)
        {
        }

        try
        {
            // Import is enabled only while lst2 holds at least one name. The same check is
            // repeated after drags, drops and edits in the other handlers.
            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
            else
            {
                cmdImport.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void lst2_DragOver(object sender, DragEventArgs e)
    {
        try
        {
            e.Effects = DragDropEffects.Move;
        }
        catch (Exception ex)
        {
        }

        try
        {
            // This check runs on every drag-over event, so the button state follows lst2 while an
            // item is being dragged.
            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
            else
            {
                cmdImport.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void lst2_Drop(object sender, DragEventArgs e)
    {
        try
        {
            e.Effects = DragDropEffects.Move;
        }
        catch (Exception ex)
        {
        }

        try
        {
            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
            else
            {
                cmdImport.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void lst1_SourceUpdated(object sender, DataTransferEventArgs e)
    {
        try
        {
            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
            else
            {
                cmdImport.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void lst1_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {
            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
            else
            {
                cmdImport.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
        }
    }

    private void lst2_EditValueChanged(object sender, EditValueChangedEventArgs e)
    {
        try
        {
            if (((ObservableCollection<string>)lst2.ItemsSource).Count > 0)
            {
                cmdImport.IsEnabled = true;
            }
            else
            {
                cmdImport.IsEnabled = false;
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// The selected items are copied into an array first, because removing items from the source
    /// list would change SelectedItems while it is being read. The names are then added to the
    /// target list, then removed from the source list. For example, selecting "A" and "B" appends
    /// them to l2 in selection order and then removes the first matching entry of each from l1.
    /// </summary>
    private void movedata(ListBoxEdit l1, ListBoxEdit l2)
    {
        try
        {
            var i = 0;
            var num = 0;
            var num1 = l1.SelectedItems.Count;
            var stringArray = new string[num1];
            // With no selection, num2 is -1, so none of the three loops runs.
            var num2 = num1 - 1;
            i = num;
            while (i <= num2)
            {
                stringArray[i] = l1.SelectedItems[i].ToString();
                i++;
            }

            i = num;
            while (i <= num2)
            {
                ((ObservableCollection<string>)l2.ItemsSource).Add(stringArray[i]);
                i++;
            }

            i = num;
            while (i <= num2)
            {
                ((ObservableCollection<string>)l1.ItemsSource).Remove(stringArray[i]);
                i++;
            }
        }
        catch (Exception ex)
        {
        }
    }

    //Adds a field to a table named in the txtTableName textbox
    public void AddField(string txtTableName, string Txtfieldname, string FieldDatatype, int index, string DictionaryType)
    {
        // A separate ADODB connection is opened for the Attribute insert; the ALTER statement goes
        // through GlobalFunctions.ExecuteCommand instead.
        var cn = new Connection();
        var rs = new Recordset();
        try
        {
            if (cn.State == (int)ObjectStateEnum.adStateClosed)
            {
                cn.Open(Settings.Default.ProjectConnectionString);
            }

            if (Settings.Default.DBTypeSQL)
            {
                // On SQL Server the Access-style type name is translated, so "integer" becomes
                // "Int" and "text" becomes "nvarchar(255)".
                FieldDatatype = TranslateFieldTypeSqlSvr(FieldDatatype);
            }

            // Any ] in the table or field name is doubled, so the name stays inside one bracketed
            // identifier.
            var sSQL = $"ALTER TABLE [{txtTableName?.Replace("]", "]]")}] ADD [{Txtfieldname?.Replace("]", "]]")}] {FieldDatatype}";
            // If this statement throws, the outer catch reports the error and no Attribute row is
            // written for the field.
            GlobalFunctions.ExecuteCommand(sSQL, "");

            try
            {
                // A keyset cursor with optimistic locking is opened so that AddNew and Update can
                // write a row through the recordset.
                rs.Open("SELECT * FROM [Attribute]", cn, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                rs.AddNew();
                // The Code value comes from the FTTableName property, not from the txtTableName
                // argument; cmdImport passes the same value for both.
                rs.Fields["Code"].Value = FTTableName;
                rs.Fields["Column"].Value = index;
                rs.Fields["Attribute"].Value = Txtfieldname;
                rs.Fields["Dictionary"].Value = DictionaryType;
                // New attributes start hidden and not required, with a single space as the suffix.
                rs.Fields["Display"].Value = 0;
                rs.Fields["Suffix"].Value = " ";
                rs.Fields["Required"].Value = 0;
                rs.Update();
                if (rs.State == (int)ObjectStateEnum.adStateOpen)
                {
                    rs.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error populating default data for 'Attribute' table: " + ex.Message,
                    "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error populating default data for 'Attribute' table: " + ex.Message,
                "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
        finally
        {
            // The cleanup runs on success and on failure alike, closing whichever of the recordset
            // and the connection is still open.
            if (rs.State == (int)ObjectStateEnum.adStateOpen)
            {
                rs.Close();
            }

            if (cn.State == (int)ObjectStateEnum.adStateOpen)
            {
                cn.Close();
            }
        }
    }

    public string TranslateFieldTypeSqlSvr(string typename)
    {
        // For non-SQL databases the name is returned unchanged and passed straight to the ALTER
        // statement.
        if (!Settings.Default.DBTypeSQL)
        {
            return typename;
        }

        if (typename.ToLower().StartsWith("text"))
        {
            // Plain "text" becomes "nvarchar(255)"; any other name starting with "text" has that
            // prefix replaced, so "text(100)" becomes "nvarchar(100)".
            return typename.ToLower() == "text" ? "nvarchar(255)" : typename.ToLower().Replace("text", "nvarchar");
        }

        // Matching ignores case, and any name not listed here maps to "int".
        switch (typename.ToLower() ?? "")
        {
            case "double":
                return "Float";

            case "single":
                return "Real";

            case "integer":
                return "Int";

            case "long":
                return "BigInt";

            case "byte":
                return "TinyInt";

            case "date":
                return "datetime2";

            case "datetime":
                return "datetime";

            case "yesno":
                return "Bit";

            default:
                return "int";
        }
    }

    public void AddTables(ComboBoxEdit cbo)
    {
        try
        {
            // The combo is filled only after the window is loaded; in the Loaded handler this is
            // already true.
            if (IsLoaded)
            {
                var mapView = MapView.Active;
                if (mapView.Map.MapType != MapType.Map)
                {
                    MessageBox.Show(
                        "Please switch you view to the map that contains the data your are going to import.",
                        "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var oMap = mapView.Map;
                // The old items are cleared and the selection is reset before the new source is
                // assigned. ItemsSource is set only when the map has at least one standalone
                // table, so an empty map leaves the combo empty.
                cboSource.Items.Clear();
                cboSource.SelectedIndex = -1;
                var lstTables = GlobalFunctions.getStandaloneTableNames(oMap);
                if (lstTables.Count > 0)
                {
                    cboSource.ItemsSource = lstTables;
                }
            }
        }
        catch (Exception ex)
        {
        }
    }
}
