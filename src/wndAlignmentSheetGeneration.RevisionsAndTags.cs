/*
 * Builds the editable rows of the alignment sheet window in code and fills them from stored data.
 * Revision rows and tag-mapping rows are each a ListBoxEditItem holding a horizontal StackPanel of
 * labeled editors, appended to lstbxRevisions or lstbxTaggedElements; when no model object is
 * passed, blank defaults fill the editors. Tag rows offer Sheet table column names on one side and
 * layout element names found through GetElementNamesWithPrefix on the other.
 * LoadMaterialEventBands reads BAND rows for the current ProjID and hands each band's settings to
 * AddNewMaterialEventBandX. Each method catches its own exceptions and writes the message to
 * Globals.ProgressBox instead of throwing.
 */
using Microsoft.Win32;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.FileIO;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using ArcGIS.Desktop.Framework.Contracts;
using System.Windows.Controls.Primitives;
using ComboBox = DevExpress.Xpf.Editors.ComboBoxEdit;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using ListBox = System.Windows.Controls.ListBox;
using DevExpress.Xpf.Editors;
using DevExpress.Data.Filtering;
namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration : DevExpress.Xpf.Core.ThemedWindow
    {
        /// <summary>
        /// Adds one revision row to lstbxRevisions with four columns: number, description, date and
        /// initials. A null argument gets a blank Revision dated now, so the same method builds
        /// both new, empty rows and rows rebuilt from a saved Revision.
        /// </summary>
        public void AddRevision(Revision? r = null)
        {
            // Any exception while building the controls is logged and swallowed; because the item
            // is only added to the list near the end, a failure before that leaves no half-built
            // row in the list.
            try
            {
                if (r == null)
                {
                    // revID is fixed at 1 for new rows; this method does not put it into any
                    // control.
                    r = new Revision() { revBy = "", revDate = DateTime.Now, revisionDescription = "", revNumber = "", revID = 1 };
                }
                // Each column is a vertical StackPanel with a caption Label over its editor. Each
                // StackPanel is its editor's width plus 15 (45+15=60, 150+15=165, 100+15=115,
                // 55+15=70), and together they come to 410, which fits inside the 425-wide list
                // item.
                Label lblRevNumber = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Content = "No.", FontSize = 11, Padding = new Thickness(1) };  //Uniform Padding (All sides equal)
                // MaxLength 1 limits the revision number to a single character, such as 0 or A;
                // the Tag string "no" sets this editor apart from the other three in the row.
                TextEdit txtRevNumber = new TextEdit() { Width = 45, Height = 23, HorizontalAlignment = HorizontalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 11, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)), Tag = "no", MaxLength = 1, Text = r.revNumber };
                StackPanel spNo = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 60 };
                spNo.Children.Add(lblRevNumber);
                spNo.Children.Add(txtRevNumber);


                Label lblRevision = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Content = "Revision", FontSize = 11, Padding = new Thickness(1)};  //Uniform Padding (All sides equal)
                // The description box has no MaxLength, so text of any length is accepted.
                TextEdit txtRevisionBox = new TextEdit() { Width = 150, Height = 23, HorizontalAlignment = HorizontalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 11, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)),Tag = "revision", Text = r.revisionDescription };
                StackPanel spRevision = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 165 };
                spRevision.Children.Add(lblRevision);
                spRevision.Children.Add(txtRevisionBox);


                Label lblRevisionDate = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Content = "Date", FontSize = 11, Padding = new Thickness(1) };  //Uniform Padding (All sides equal)
                // Object initializer assignments run in order, so DateTime is first set to the
                // current time and then EditValue replaces it with r.revDate; for a new row both
                // are the current time. The mask shows month, day and four-digit year.
                DateEdit txtRevisionDate = new DateEdit() { Width = 100, Height = 23, HorizontalAlignment = HorizontalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)), FontSize = 11, Tag = "date", DateTime = Microsoft.VisualBasic.DateAndTime.Now, Mask = "MM/dd/yyyy", EditValue = r.revDate};
                StackPanel spRevisionDate = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 115 };
                spRevisionDate.Children.Add(lblRevisionDate);
                spRevisionDate.Children.Add(txtRevisionDate);


                Label lblRevisionBy = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Content = "By", FontSize = 11, Padding = new Thickness(1) };  //Uniform Padding (All sides equal)
                // The By field accepts at most four characters, so it holds short initials.
                TextEdit txtRevisionBy = new TextEdit() { Width = 55, Height = 23, HorizontalAlignment = HorizontalAlignment.Center, HorizontalContentAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, FontSize = 11, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)), Tag = "by", MaxLength = 4, Text = r.revBy};
                StackPanel spRevisionBy = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 70};
                spRevisionBy.Children.Add(lblRevisionBy);
                spRevisionBy.Children.Add(txtRevisionBy);


                // Columns are added left to right in the order number, revision, date, by, and the
                // row is centered inside the 425-wide item.
                StackPanel mySP = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Bottom };
                mySP.Children.Add(spNo);
                mySP.Children.Add(spRevision);
                mySP.Children.Add(spRevisionDate);
                mySP.Children.Add(spRevisionBy);
                mySP.HorizontalAlignment = HorizontalAlignment.Center;
                ListBoxEditItem li = new ListBoxEditItem();
                li.Content = mySP;
                li.HorizontalAlignment = HorizontalAlignment.Center;
                li.Height = 50;
                li.Width = 425;
				li.HorizontalContentAlignment = HorizontalAlignment.Center;

                lstbxRevisions.Items.Add(li);
                // Focus goes to the number box of the newest row, so the user can type the
                // revision number right away.
                txtRevNumber.Focus();

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error setting up revision items: " + ex.Message);
            }
        }


		//Creates a ListBoxItem with controls to map a sheet field to a Layout Element. Optionally populates the item with an existing TaggedElement instance.
		public void AddTaggedElement(TaggedElement? t = null)
        {
            // Failures, including a failed Sheet query or a null element list, are logged here and
            // no item is added, because lstbxTaggedElements.Items.Add runs only after every
            // control is built.
            try
            {
                if (t == null) { 
                  // A blank TaggedElement lets the rest of the method follow one path for both new
                  // and existing mappings.
                  t = new TaggedElement() { TagName = "", SheetField = ""};
                }

                //This is where we will build our new item.
                ListBoxEditItem li = new ListBoxEditItem();


				//---- Top-level horizontal container to hold the two field groups side-by-side ---- // 
				//=================================================================================//
				StackPanel rowPanel = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Horizontal };
				rowPanel.HorizontalAlignment = HorizontalAlignment.Center;
				rowPanel.VerticalAlignment = VerticalAlignment.Bottom;



				//---- Sheet Field Section ---- // 
				//============================//
				StackPanel spSheetField = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 190 };


				// Only the column names of the Sheet table are used, not its row values, and "top
				// 1" limits the query to at most one row. The query runs again for every row
				// added, so each new row lists the current Sheet columns.
				DataTable dtSampleRecord = GlobalFunctions.QueryDataTable("Select top 1 * from [Sheet]", "");
                List<string> sheetFields = new List<string>();
                foreach (DataColumn col in dtSampleRecord.Columns)
                {
                    sheetFields.Add(col.ColumnName);
                }
                // Column names are sorted with the default string comparer before being bound to
                // the dropdown.
                sheetFields.Sort();

                Label lblSheetField = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Content = "Sheet Field", FontSize = 11, Padding = new Thickness(1) };
                // IsTextEditable false limits the choice to the listed column names, so free text
                // cannot be typed.
                ComboBoxEdit cboSheetField = new ComboBoxEdit() { Width = 175, Height = 23, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, FontSize = 11, Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)), Tag = "field", IsTextEditable = false };
                cboSheetField.ItemsSource = sheetFields;

                if (t != null)
                {
                    // A saved SheetField that is no longer among the current Sheet columns is not
                    // found in ItemsSource, so the box shows no value for it.
                    cboSheetField.EditValue = t.SheetField;
                }

                spSheetField.Children.Add(lblSheetField);
                spSheetField.Children.Add(cboSheetField);



				//---- Layout Element Section ---- // 
				//===========================//
				StackPanel spElement = new StackPanel() { Orientation = System.Windows.Controls.Orientation.Vertical, Width = 190 };


				Label lblElement = new Label() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, Content = "Layout Element", FontSize = 11, Padding = new Thickness(1) };  //Uniform Padding (All sides equal)
                ComboBoxEdit cboElement = new ComboBoxEdit() { Width = 175, Height = 23, HorizontalAlignment = HorizontalAlignment.Left, HorizontalContentAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center, FontSize = 11, Tag = "element", Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 0, 0)), IsTextEditable = false};
                // Offers only names taken from elements whose names start with "CustomTag", with
                // the part before the period removed; for example, an element named
                // CustomTag.Station appears as Station. If the helper returns null after its own
                // error, Sort throws here and the catch logs it, so no row is added.
                List<string> tbs = GetElementNamesWithPrefix("CustomTag", ThisLayout);
                tbs.Sort();
                cboElement.ItemsSource = tbs;

                spElement.Children.Add(lblElement);
                if (t != null)
                {
                    // TagName is matched against the names without the prefix, so a stored value
                    // must also be in that form to be shown.
                    cboElement.EditValue = t.TagName;
                }
                spElement.Children.Add(cboElement);


                //Add our two field sections to the list item
                rowPanel.Children.Add(spSheetField);
                // Two 190-wide columns add up to 380, which fits inside the 425-wide item.
                rowPanel.Children.Add(spElement);
                rowPanel.HorizontalAlignment = HorizontalAlignment.Center;

                li.Content = rowPanel;
                li.HorizontalAlignment = HorizontalAlignment.Center;
                li.Height = 50;
                li.Width = 425;
                li.HorizontalContentAlignment = HorizontalAlignment.Center;

                lstbxTaggedElements.Items.Add(li);

                //IMPORTANT: For ComboBoxEdit, the ItemsSource must be set before the EditValue.
                //Otherwise the EditValue won't be found in the list and will not be displayed in the control.
                cboSheetField.Focus();

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error setting up tagged fields: " + ex.Message);
            }
        }

        //Searches a Layout for Elements whose name starts with a given prefix and returns a list of all names (minus the prefix).
        public List<string> GetElementNamesWithPrefix(string prefix, Layout layout)
        {
            // Names come back in layout element order with duplicates dropped. On any exception
            // the message is logged and null is returned instead of a partial list, so callers get
            // either a full list or null.
            try
            {
                List<string> matchingNames = new List<string>();

                // Filter Elements that start with the given prefix
				List<ArcGIS.Desktop.Layouts.Element> myList = layout.Elements.Where(apx => apx.Name.StartsWith(prefix)).ToList();
				// Worked cases for the prefix CustomTag: CustomTag.Station gives Station;
				// CustomTag.A.B splits into three parts and is skipped; CustomTagOnly has no
				// period and is skipped; CustomTagX.Date also passes the case-sensitive StartsWith
				// test and gives Date.
				foreach (ArcGIS.Desktop.Layouts.Element element in myList)
                {
                    //A valid element tag MUST contain the prefix and the tag.
                    if (element.Name.Split(".").Count() == 2)
                    {
                        string n = element.Name.Split(".")[1];

                        //Save the portion after the period to our List. (e.g. CustomTag.Station returns Station.)
                        if (!matchingNames.Contains(n))
                        {
                            // Contains compares exact strings, so CustomTag.Station and
                            // CustomTagB.Station both yield Station, but only one entry is kept.
                            matchingNames.Add(n.Replace(prefix + ".", ""));
                        }
                    }
                }

                return matchingNames;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Getting LNX Template Information  " + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Rebuilds the material event band panels from the BAND table for the current ProjID. Each
        /// distinct EventBandName is queried again in full; its settings come from the first row
        /// returned, and only bands whose SID is null are built here. The full row set, dtBand, is
        /// passed along to AddNewMaterialEventBandX.
        /// </summary>
        public void LoadMaterialEventBands()
        {
            // A failure on any band, such as a column missing from BAND or a value whose stored
            // type does not match its cast, ends the whole loop, so bands after it are not loaded;
            // the message goes to ProgressBox.
            try
            {
                //assume unique

                foreach (DataRow dr in GlobalFunctions.QueryDataTable($"SELECT DISTINCT [EventBandName] FROM [BAND] WHERE [ProjID] = {ProjID}", "").Rows)	
                {

                    //We need to get the Band information to get it ready to create the Band in UI.  This actually "loads" our Bands.

                    DataTable dtBand = GlobalFunctions.QueryDataTable($"SELECT * FROM [BAND] WHERE [EventBandName] = '{dr["EventBandName"].ToString().Replace("'", "''")}' AND [ProjID] = {ProjID}", "");
                    // dtBand holds every row for the name. The query doubles single quotes, so a
                    // name like Pipe's Band becomes the literal 'Pipe''s Band'.
                    if (dtBand.Rows.Count > 0)
                    {
                        // The query has no ORDER BY, so when one name has several rows, whichever
                        // row comes first supplies the settings.
                        DataRow r = dtBand.Rows[0];


                        if (r["SID"] is System.DBNull) //We only care about bands without an SID here.
                        {

                            //We need to declare the natural defaults for everything.  Because not every record that is stored in the table can be there.
                            bool visible = true;
                            // Defaults used when a column holds DBNull: visible is true, styles,
                            // placements and offsets are 0, the other flags are false, and the BOM
                            // table and column names are empty.
                            int linearTextStyle = 0;
                            int pointStyle = 0;
                            int dimensionTextStyle = 0;
                            int pointPlacement = 0;
                            int linePlacement = 0;
                            bool bubble = false;
                            bool leader = false;
                            int gap = 0;
                            int offset = 0;

                            bool dimension = false;
                            bool station = false;
                            bool bottomline = false;

                            int bPlacer = 0;
                            int bAlign = 0;

                            bool drawBOM = false;
                            bool appendUOM = false;
                            string BOMTable = "";
                            string ItemNo = "";
                            string Desc = "";
                            string Qty = "";
                            string UOM = "";

                            //Now we set values if they are not there according to what is in the Band SQL Table.
                            if (!(r["Visible"] is System.DBNull)) { visible = (bool)r["Visible"]; }
                            // These direct casts unbox, so each column must hold exactly that
                            // type: a 32-bit int for System.Int32 and a boolean for bool. A
                            // smallint or bigint value would throw InvalidCastException.
                            if (!(r["LinearTextStyle"] is System.DBNull)) { linearTextStyle = (System.Int32)r["LinearTextStyle"]; }
                            if (!(r["PointTextStyle"] is System.DBNull)) { pointStyle = (System.Int32)r["PointTextStyle"]; }
                            if (!(r["DimensionTextStyle"] is System.DBNull)) { dimensionTextStyle = (System.Int32)r["DimensionTextStyle"]; }
                            if (!(r["PointPlacement"] is System.DBNull)) { pointPlacement = (System.Int32)r["PointPlacement"]; }
                            if (!(r["LinearPlacement"] is System.DBNull)) { linePlacement = (System.Int32)r["LinearPlacement"]; }
                            if (!(r["Bubble"] is System.DBNull)) { bubble = (bool)r["Bubble"]; }
                            if (!(r["Leader"] is System.DBNull)) { leader = (bool)r["Leader"]; }
                            // Column names differ from the variables they fill: BreakLines feeds
                            // bottomline, OffsetLinearText feeds offset and OffsetPointText feeds
                            // gap.
                            if (!(r["BreakLines"] is System.DBNull)) { bottomline = (bool)r["BreakLines"]; }
                            if (!(r["OffsetLinearText"] is System.DBNull)) { offset = (System.Int32)r["OffsetLinearText"]; }
                            if (!(r["OffsetPointText"] is System.DBNull)) { gap = (System.Int32)r["OffsetPointText"]; }


                            if (!(r["Station"] is System.DBNull)) { station = (bool)r["Station"]; }

                            if (!(r["BreakLines"] is System.DBNull)) { bottomline = (bool)r["BreakLines"]; }
                            if (!(r["GraphValuesTop"] is System.DBNull)) { bool graphValuesTop = (bool)r["GraphValuesTop"]; }
                            if (!(r["GraphValuesBottom"] is System.DBNull)) { bool graphValuesBottom = (bool)r["GraphValuesBottom"]; }
                            if (!(r["InvertYAxis"] is System.DBNull)) { bool invertYAxis = (bool)r["InvertYAxis"]; }
                            if (!(r["UseSettingsFromProfile"] is System.DBNull)) { bool useSettingsFromProfile = (bool)r["UseSettingsFromProfile"]; }



                            if (!(r["DrawBOM"] is System.DBNull)) { drawBOM = (bool)r["DrawBOM"]; }
                            if (!(r["AppendUOM"] is System.DBNull)) { appendUOM = (bool)r["AppendUOM"]; }
                            // The BOM table and column names are read with ToString, so any stored
                            // type is accepted for them.
                            if (!(r["BOMTable"] is System.DBNull)) { BOMTable = r["BOMTable"].ToString(); }
                            if (!(r["ItemNoCol"] is System.DBNull)) { ItemNo = r["ItemNoCol"].ToString(); }
                            if (!(r["DescCol"] is System.DBNull)) { Desc = r["DescCol"].ToString(); }
                            if (!(r["QuantityCol"] is System.DBNull)) { Qty = r["QuantityCol"].ToString(); }
                            if (!(r["UOMCol"] is System.DBNull)) { UOM = r["UOMCol"].ToString(); }
                            if (!(r["DimensionTextStyle"] is System.DBNull)) { dimensionTextStyle = (System.Int32)r["DimensionTextStyle"]; }

                            if (!(r["SID"] is System.DBNull)) { int SID = (System.Int32)r["SID"]; }
                            if (!(r["BottomVal"] is System.DBNull)) { int bottomVal = (System.Int32)r["BottomVal"]; }
                            if (!(r["VScale"] is System.DBNull)) { int vScale = (System.Int32)r["VScale"]; }
                            if (!(r["OffsetGap"] is System.DBNull)) { int offsetGap = (System.Int32)r["OffsetGap"]; }
                            if (!(r["SpacingHoriz"] is System.DBNull)) { int spacingHoriz = (System.Int32)r["SpacingHoriz"]; }
                            if (!(r["MinorHLines"] is System.DBNull)) { int minorHLines = (System.Int32)r["MinorHLines"]; }
                            if (!(r["SpacingVert"] is System.DBNull)) { int spacingVert = (System.Int32)r["SpacingVert"]; }
                            if (!(r["MinorVLines"] is System.DBNull)) { int minorVLines = (System.Int32)r["MinorVLines"]; }

                            if (!(r["Dimension"] is System.DBNull)) { dimension = (bool)r["Dimension"]; }



                            // StationPlacement feeds bPlacer and StationAlignment feeds bAlign.
                            if (!(r["StationPlacement"] is System.DBNull)) { bPlacer = (System.Int32)r["StationPlacement"]; }
                            // In the call below these two follow dimension. The band name comes
                            // from the DISTINCT query row dr, not from r, and a literal false is
                            // passed between offset and station.
                            if (!(r["StationAlignment"] is System.DBNull)) { bAlign = (System.Int32)r["StationAlignment"]; }

                            //Create the material event band in the UI for use.
                            AddNewMaterialEventBandX(visible, dr["EventBandName"].ToString(), linearTextStyle, pointStyle, dimensionTextStyle, pointPlacement, linePlacement, bubble, leader, gap, offset, false, station,bottomline, dimension, bPlacer, bAlign, drawBOM, appendUOM, BOMTable, ItemNo, Desc, Qty, UOM, dtBand);

                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error loading User Band(s):  " + ex.Message);
            }

        }


    }
}
