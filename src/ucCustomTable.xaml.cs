/*
 * Hosts a WPF panel for mapping the fields of a standalone table in an ArcGIS Pro map to the
 * columns of a table drawn on a layout. The host fills the template-table list through
 * PopulateTables and sets ThisLayout and ThisMap before the user interacts, because every handler
 * reads them. Choosing a map table relabels the hosting page tab and refills the station and route
 * combos from that table's fields, read on the QueuedTask thread. Each "add" click then builds one
 * mapping row that pairs a map field with a layout column; layout columns are found by parsing
 * layout element names.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using ArcGIS.Core.Data;
using DevExpress.Mvvm.Native;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework.Contracts;

namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for ucCustomTable.xaml
    /// </summary>
    public partial class ucCustomTable : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Layout whose elements are parsed for template tables and their column headers; it must
        /// be set before any handler that calls GetLayoutColumnNames runs, or that call fails and
        /// returns null.
        /// </summary>
        public Layout ThisLayout { get; set; }
        /// <summary>
        /// Map searched by name for the standalone table picked in cboMapTables; it is read by
        /// populateFields and GetTableFieldNames.
        /// </summary>
        public Map ThisMap { get; set; }
        public string attributeTableName { get; set; }

        public ucCustomTable()
        {
            InitializeComponent();
            // Only these handlers are attached in code; the XAML may attach others.
            cmdAddCustomItem.Click += this.cmdAddCustomItem_Click;
            cmdRemoveCustomItem.Click += this.cmdRemoveCustomItem_Click;
            chkAddKeyField.Checked += this.chkAddKeyField_CheckedOrUnchecked;
            chkAddKeyField.Unchecked += this.chkAddKeyField_CheckedOrUnchecked;
            chkSortField.Checked += this.chkSortField_CheckedOrUnchecked;
            chkSortField.Unchecked += this.chkSortField_CheckedOrUnchecked;
            cboMapTables.SelectedIndexChanged += this.cboMapTables_SelectedIndexChanged;

        }

        /// <summary>
        /// Rebuilds the sort-field choices from the header columns of the selected template table.
        /// It runs on both check and uncheck, so the list is refreshed whichever way the box is
        /// toggled. With no template table selected, the existing items are left as they are.
        /// </summary>
        private void chkSortField_CheckedOrUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                if (cboTemplateTables.SelectedIndex > -1)
                {
                    cboSortField.Items.Clear();
                    // If the layout lookup failed and returned null, the foreach below throws, and
                    // the empty catch swallows the error, leaving the combo cleared.
                    List<string> tableColumns = GetLayoutColumnNames(cboTemplateTables.SelectedItem.ToString(), ThisLayout);
                    foreach (string s in tableColumns)
                    {
                        cboSortField.Items.Add(s);
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same refresh as the sort-field handler, but it fills the layout key-field combo with the
        /// selected template table's header columns.
        /// </summary>
        private void chkAddKeyField_CheckedOrUnchecked(object sender, RoutedEventArgs e)
        {
            try
            {

                if (cboTemplateTables.SelectedIndex > -1)
                {
                    cboLayoutKeyField.Items.Clear();
                    List<string> tableColumns = GetLayoutColumnNames(cboTemplateTables.SelectedItem.ToString(), ThisLayout);
                    foreach (string s in tableColumns)
                    {
                        cboLayoutKeyField.Items.Add(s);
                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs when the user picks a map table. When the control sits inside a DevExpress
        /// PageViewItem, the tab header becomes the table name in bold; the table's fields are then
        /// loaded into the station and route combos.
        /// </summary>
        private void cboMapTables_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null SelectedItem throws here, and the catch returns before the header or the
                // field lists are touched.
                string sTableName = cboMapTables.SelectedItem.ToString();
                DependencyObject p = this.Parent;
                if (p is PageViewItem v)
                {
                    v.Header = new TextBlock()
                    {
                        Text = sTableName,
                        FontWeight = FontWeights.Bold,
                        FontSize = 12,
                    };

                }

                if (cboMapTables.SelectedIndex >= 0)
                {
                    populateFields(cboMapTables.SelectedItem.ToString());

                }


            }
            catch (Exception ex)
            {
                return;
            }
        }

        /// <summary>
        /// Adds a blank mapping row; the empty source and target strings mean neither combo in the
        /// new row is preselected.
        /// </summary>
        private void cmdAddCustomItem_Click(object sender, RoutedEventArgs e)
        {
            AddFieldToFieldX("", "", false);

        }
        /// <summary>
        /// Removes the selected mapping row, if any; each row is one ListBoxEditItem created by
        /// AddFieldToFieldX.
        /// </summary>
        private void cmdRemoveCustomItem_Click(object sender, RoutedEventArgs e)
        {
            if (lstbxLayerFields.SelectedItem != null)
            {
                lstbxLayerFields.Items.Remove(lstbxLayerFields.SelectedItem);
            }
        }
        private void cmdRemoveDescriptionField_Click(object sender, RoutedEventArgs e)
        {
        }
        private void cmdAddDescriptionField_Click(object sender, RoutedEventArgs e)
        {
        }

        private void cmdRemoveFieldMap_Click(object sender, RoutedEventArgs e)
        {
        }
        private void cmdAddFieldMap_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Builds one mapping row and appends it to lstbxLayerFields. The row holds a combo of
        /// map-table field names, a separator glyph, a combo of layout column names and a "Format
        /// as Station" checkbox. Does nothing unless a template table is selected. Because the
        /// method is async void, every error, including a null source or target reaching .Length,
        /// must be caught by the try here and is reported to the progress box.
        /// </summary>
        public async void AddFieldToFieldX(string source, string target, bool formatAsStation)
        {
            try
            {
                if (cboTemplateTables.SelectedIndex > -1)
                {
                    // Left-hand combo: field names of the map table chosen in cboMapTables.
                    ComboBoxEdit cboTableColumns = new ComboBoxEdit();
                    cboTableColumns.Height = 22;
                    cboTableColumns.FontSize = 11;
                    cboTableColumns.Width = 150;
                    cboTableColumns.IsTextEditable = false;
                    cboTableColumns.IsReadOnly = false;

                    // Right-hand combo: header column names of the selected template table on the
                    // layout.
                    ComboBoxEdit cboLayoutTableColumns = new ComboBoxEdit();
                    cboLayoutTableColumns.Height = 22;
                    cboLayoutTableColumns.FontSize = 11;
                    cboLayoutTableColumns.Width = 150;
                    cboLayoutTableColumns.IsTextEditable = false;
                    cboLayoutTableColumns.IsReadOnly = false;

                    // The row is only added after this await completes, so rows appear
                    // asynchronously after the click.
                    List<string> fieldNames = await GetTableFieldNames(cboTemplateTables.SelectedItem.ToString());
                    foreach (String s in fieldNames)
                    {
                        cboTableColumns.Items.Add(s);
                    }
                    List<string> tableColumns = GetLayoutColumnNames(cboTemplateTables.SelectedItem.ToString(), ThisLayout);
                    foreach (string s in tableColumns)
                    {
                        cboLayoutTableColumns.Items.Add(s);
                    }

                    System.Windows.Controls.StackPanel pnlLayoutField = new System.Windows.Controls.StackPanel();
                    pnlLayoutField.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    pnlLayoutField.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    pnlLayoutField.Width = 170;

                    System.Windows.Controls.StackPanel pnlLayoutField2 = new System.Windows.Controls.StackPanel();
                    pnlLayoutField2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    pnlLayoutField2.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    pnlLayoutField2.Width = 170;

                    Label lblFieldName = new Label();
                    lblFieldName.Content = "Field Name";
                    lblFieldName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    lblFieldName.FontSize = 11;
                    lblFieldName.Padding = new Thickness(1);
                    pnlLayoutField.Children.Add(lblFieldName);
                    pnlLayoutField.Children.Add(cboTableColumns);

                    Label lblLayoutField = new Label();
                    lblLayoutField.Content = "Layout Field Name";
                    lblLayoutField.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    lblLayoutField.FontSize = 11;
                    lblLayoutField.Padding = new Thickness(1);
                    pnlLayoutField2.Children.Add(lblLayoutField);
                    pnlLayoutField2.Children.Add(cboLayoutTableColumns);

                    Label lblSeparator = new Label();
                    // The glyph comes from the Wingdings font set on the next line.
                    lblSeparator.Content = "ð";
                    lblSeparator.FontFamily = new FontFamily("Wingdings");
                    lblSeparator.Padding = new Thickness(2);
                    lblSeparator.FontSize = 20;
                    lblSeparator.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;

                    System.Windows.Controls.CheckBox chkFormatAsStation = new System.Windows.Controls.CheckBox();
                    chkFormatAsStation.Content = "Format as Station";
                    chkFormatAsStation.Focusable = true;
                    chkFormatAsStation.ClickMode = ClickMode.Press;
                    chkFormatAsStation.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    chkFormatAsStation.IsEnabled = true;
                    chkFormatAsStation.FontSize = 11;
                    chkFormatAsStation.IsChecked = formatAsStation;
                    chkFormatAsStation.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    chkFormatAsStation.ToolTip = "If this field represents a station value, it will be formated using the Station Format expression.";
                    chkFormatAsStation.Padding = new Thickness(3, 3, 3, 3);

                    System.Windows.Controls.StackPanel pnlAll = new System.Windows.Controls.StackPanel();
                    pnlAll.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    pnlAll.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    pnlAll.VerticalAlignment = VerticalAlignment.Top;
                    pnlAll.Children.Add(pnlLayoutField);
                    pnlAll.Children.Add(lblSeparator);
                    pnlAll.Children.Add(pnlLayoutField2);
                    pnlAll.Children.Add(new Separator() { Width = 15, Visibility = Visibility.Hidden });
                    pnlAll.Children.Add(chkFormatAsStation);

                    ListBoxEditItem lbi = new ListBoxEditItem();
                    lbi.Height = 45;
                    lbi.Width = 560;
                    lbi.MaxWidth = 600;
                    lbi.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    lbi.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    lbi.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
                    lbi.Content = pnlAll;

                    // Preselection happens only when the name exists in the combo. For example,
                    // source "RouteID" selects that entry if the table has the field; otherwise
                    // the combo stays unselected and no error is raised.
                    if (source.Length > 0)
                    {
                        if (cboTableColumns.Items.IndexOf(source) > -1)
                        {
                            cboTableColumns.SelectedIndex = cboTableColumns.Items.IndexOf(source);
                        }
                    }

                    if (target.Length > 0)
                    {
                        if (cboLayoutTableColumns.Items.IndexOf(target) > -1)
                        {
                            cboLayoutTableColumns.SelectedIndex = cboLayoutTableColumns.Items.IndexOf(target);
                        }
                    }
                    lstbxLayerFields.Items.Add(lbi);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"Error getting document fields for template And the database  {ex.Message}");
            }
        }

        /// <summary>
        /// Fills cboTemplateTables with the names of layout elements that are whole tables, which
        /// are names with exactly two dot-separated parts. For example "Table.Poles" is listed, but
        /// "Table.Poles.Height.Header" (four parts) is not. The full element name, including the
        /// "Table." prefix, becomes the item, and later lookups match on that string.
        /// </summary>
        public void PopulateTables(Layout pGC)
        {
            try
            {
                cboTemplateTables.Items.Clear();

                // The Where clause already limits the loop to the "Table." prefix, so the test
                // inside effectively only checks the part count.
                foreach (Element elem in pGC.Elements.Where(x => x.Name.StartsWith("Table.")).ToList())
                {
                    if (elem.Name.StartsWith("Table.") && (elem.Name.Split(".")).Count() == 2)
                    {
                        cboTemplateTables.Items.Add(elem.Name);
                    }

                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"Exception in {GlobalFunctions.GetInfoFromException(MethodBase.GetCurrentMethod())}: {ex.Message}");
            }

        }

        /// <summary>
        /// Clears and refills the From Station, To Station and Route ID combos with the sorted
        /// field names of the map table currently selected in cboMapTables. The combos are cleared
        /// first, so they stay empty when the table is not found or has no fields.
        /// </summary>
        public async void populateFields(string tableName)
        {
            try
            {
                cboFromStation.Items.Clear();
                cboToStation.Items.Clear();
                cboRouteID.Items.Clear();

                StandaloneTable saTable = null;
                saTable = GlobalFunctions.FindStandaloneTableByName(ThisMap, cboMapTables.SelectedItem.ToString());
                if (saTable != null)
                {
                    var lst = new List<ArcGIS.Core.Data.Field>();
                    // Reading the table definition is done inside QueuedTask.Run, since ArcGIS Pro
                    // requires data access on its main CIM thread; the await then returns to the
                    // UI thread before the combos are touched.
                    await QueuedTask.Run(() =>
                    {
                        lst = saTable.GetTable().GetDefinition().GetFields().ToList<ArcGIS.Core.Data.Field>();
                    });

                    var sList = new List<string>();
                    if (lst.Count > 0)
                    {
                        foreach (ArcGIS.Core.Data.Field fld in lst)
                        {
                            sList.Add(fld.Name);
                        }


                        // The same alphabetically sorted list feeds all three combos, so their
                        // indexes line up.
                        sList.Sort();
                        foreach (string s in sList)
                        {
                            cboFromStation.Items.Add(s);
                            cboToStation.Items.Add(s);
                            cboRouteID.Items.Add(s);
                        }
                    }
                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                return;
            }

        }
        /// <summary>
        /// Returns the sorted, distinct column names of one layout table, taken from header
        /// elements. A candidate element must split into four parts on ".", contain sTableName and
        /// contain ".Header"; its third part is the column. For example, with sTableName
        /// "Table.Poles", the element "Table.Poles.Height.Header" yields "Height". Returns an empty
        /// list when nothing matches, and null after logging an exception, such as a null layout.
        /// </summary>
        public List<string> GetLayoutColumnNames(string sTableName, Layout layout)
        {
            try
            {
                List<string> lstData = new List<string>();
                foreach (Element elem in layout.Elements.Where(x => x.Name.StartsWith("Table.")).ToList())
                {
                    // The match uses Contains, not an exact prefix test, so a table name that is a
                    // substring of another table's name can also pick up that table's headers.
                    if ((elem.Name.Split(".")).Count() == 4 && elem.Name.Contains(sTableName) & elem.Name.Contains(".Header"))
                    {
                        string sData = elem.Name.Split(".")[2];
                        if (!lstData.Contains(sData))
                        {
                            lstData.Add(sData.Replace(sTableName + ".", ""));
                        }
                    }
                }
                if (lstData.Count > 0)
                {
                    lstData.Sort();
                }

                return lstData;

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting LNX Template Information  " + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns the sorted field names of the standalone table selected in cboMapTables, loaded
        /// on the QueuedTask thread. It returns null when no such table is found in ThisMap or when
        /// any exception occurs, including a null selection; callers that iterate the result then
        /// throw into their own catch.
        /// </summary>
        public async Task<List<string>> GetTableFieldNames(string tableName)
        {
            try
            {
                StandaloneTable saTable = GlobalFunctions.FindStandaloneTableByName(ThisMap, cboMapTables.SelectedItem.ToString());

                if (saTable != null)
                {
                    var lst = new List<ArcGIS.Core.Data.Field>();
                    await QueuedTask.Run(() =>
                    {
                        lst = saTable.GetTable().GetDefinition().GetFields().ToList<ArcGIS.Core.Data.Field>();
                    });

                    var sList = new List<string>();

                    foreach (ArcGIS.Core.Data.Field fld in lst)
                    {
                        sList.Add(fld.Name);
                    }
                    if (sList.Count > 0)
                    {
                        sList.Sort();
                    }
                    return sList;
                }

            }
            catch (Exception ex)
            {
                return null;
            }
            return null;
        }
    }
}
