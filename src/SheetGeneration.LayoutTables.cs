/*
 * Fills fixed grids of text elements on a page layout with table data, and separately pulls
 * specific editor controls out of a fixed WPF control tree. BuildLayoutCustomTable queries a
 * standalone map table for events overlapping a tile's station range, and BuildLayoutPITable
 * reshapes an in-memory station table; both pass a DataTable to PopulateTableOnLayout. That method
 * asks GetNumberOfRowsInTableOnLayout how many numbered slots the layout holds. It then writes
 * sorted rows into elements named "Table.<table>.<column>:NN" and blanks the slots left over. The
 * _From_lstbxSurfaces getters walk up from a list box to a scroll viewer, then down by fixed child
 * indices, and return null when the tree differs.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Editors;
using Microsoft.VisualBasic;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Design.Behavior;


namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        /// <summary>
        /// Builds the rows for one configured table on one tile. Each lstFieldMap entry is
        /// "mapField|layoutField|isStation": the first part names the source field and the second
        /// names the DataTable column. Errors at any step are written to the progress box rather
        /// than thrown.
        /// </summary>
        public void BuildLayoutCustomTable(CustomTable st, Tile tile, Layout pGC, Map Map_, string formatStation, string TableName)
        {
            try
            {
                // Matches the standalone table by name. A null result makes the GetTable call
                // below throw, and the outer catch then logs the message.
                ArcGIS.Desktop.Mapping.StandaloneTable foundTable = GlobalFunctions.getStandaloneTables(Map_).FirstOrDefault(x => x.Name == st.MapTableName);

                // Strips the "Table." prefix so the name matches the middle part of layout element
                // names.
                string layoutTableName = st.LayoutTableName.Replace("Table.", "");


                System.Data.DataTable lstLayoutTable = new System.Data.DataTable(layoutTableName);
                string routeEventID = "";

                // When the map table has an active definition query, its where clause is used in
                // place of the route filter built below.
                if ((foundTable != null) && (foundTable.ActiveDefinitionQuery != null))
                {
                    routeEventID = foundTable.ActiveDefinitionQuery.WhereClause;
                }


                // Columns are created in field-map order from the layout-field part. A duplicate
                // layout name makes Add throw DuplicateNameException, which aborts the whole
                // table.
                foreach (string sr in st.lstFieldMap)
                {
                    DataColumn c = new DataColumn(sr.Split("|")[1]);
                    lstLayoutTable.Columns.Add(c);
                }

                // The key column is added after all mapped columns, so Columns[0] stays the first
                // mapped field. PopulateTableOnLayout uses that column to count layout rows.
                if (st.AddKeyField)
                {
                    DataColumn c = new DataColumn(st.KeyFieldName);
                    lstLayoutTable.Columns.Add(c);
                }

                st.mapTable = foundTable.GetTable();

                


                // With no definition query, the filter compares the route ID field with
                // st.RouteEventID. Numeric field types take the value bare. Other types are
                // quoted, with embedded single quotes doubled, so A'1 becomes 'A''1'.
                if ((string.IsNullOrEmpty(routeEventID)) || (routeEventID == ""))
                {


                    // Reads the route ID field's type, which decides how the comparison value is
                    // written.
                    ArcGIS.Core.Data.Field idfield = st.mapTable.GetDefinition().GetFields().FirstOrDefault(x => x.Name == st.RouteIDField);

                    if ((idfield.FieldType == FieldType.Integer) || (idfield.FieldType == FieldType.SmallInteger) || (idfield.FieldType == FieldType.Double) || (idfield.FieldType == FieldType.BigInteger))
                    {
                        routeEventID = st.RouteIDField + " = " + st.RouteEventID;
                    }
                    else
                    {
                        routeEventID = st.RouteIDField + " = '" + Convert.ToString(st.RouteEventID)?.Replace("'", "''") + "'";
                    }


                }



                // The four alternatives select every event whose measure range touches the tile.
                // With a tile from 100 to 200, 50-150 matches the first, 150-250 the second,
                // 120-180 the third and 50-250 the fourth, while 250-300 matches none.
                // FormattableString.Invariant writes the station numbers in invariant culture, so
                // the decimal separator is always a point.
                string whereClause = $"{routeEventID}" + " And (" +
                    FormattableString.Invariant($"({st.BeginMeasureField} <= {tile.dBeginStation} And {st.EndMeasureField} >= {tile.dBeginStation} And {st.EndMeasureField} <= {tile.dEndStation}) Or ") +
                    FormattableString.Invariant($"({st.BeginMeasureField} >= {tile.dBeginStation} And {st.BeginMeasureField} <= {tile.dEndStation} And {st.EndMeasureField} >= {tile.dEndStation}) Or ") +
                    FormattableString.Invariant($"({st.BeginMeasureField} >= {tile.dBeginStation} And {st.EndMeasureField} <= {tile.dEndStation}) Or ") +
                    FormattableString.Invariant($"({st.BeginMeasureField} <= {tile.dBeginStation} And {st.EndMeasureField} >= {tile.dEndStation}))");

                ArcGIS.Core.Data.QueryFilter conditions = new ArcGIS.Core.Data.QueryFilter
                {
                    WhereClause = whereClause

                };

                // A non-empty definition query is also ANDed onto the combined clause.
                if ((foundTable.ActiveDefinitionQuery != null) && (foundTable.ActiveDefinitionQuery.WhereClause.Length > 0))
                {
                    conditions.WhereClause = conditions.WhereClause + " AND " + foundTable.ActiveDefinitionQuery.WhereClause;
                }


                // One-based running counter for the key column, advanced once for each added row.
                int iKeyNumber = 1;
               
                
                // The using blocks dispose the cursor and each Row. Passing false requests a
                // non-recycling cursor.
                using (ArcGIS.Core.Data.RowCursor tableRows = st.mapTable.Search(conditions, false))
                {
                    while (tableRows.MoveNext())
                    {
                        using (ArcGIS.Core.Data.Row evnt = tableRows.Current)
                        {
                            DataRow r = lstLayoutTable.NewRow();
                            


                            if (st.AddKeyField)
                            {
                                // The flag chooses between the counter written as digits and the
                                // letter from GetLetterFromNumber, so the third row gets "3" or
                                // "C".
                                r[st.KeyFieldName] = st.KeyFieldAlphabetic ? iKeyNumber.ToString() : GetLetterFromNumber(iKeyNumber).ToString();
                            }

                           


                            foreach (string sr in st.lstFieldMap)
                            {
                                string mapField = sr.Split("|")[0];
                                string layoutField = sr.Split("|")[1];
                                // Every map entry needs a third part. If it is missing, indexing
                                // throws and the outer catch aborts the whole table.
                                bool isStation = GlobalFunctions.boolfromstr(sr.Split("|")[2]);
                                // A null field value becomes an empty string, which falls through
                                // to the plain-text branch.
                                string fieldVal = evnt[mapField] != null ? evnt[mapField].ToString() : "";

                                // Numeric text is re-rendered through double. Station fields use
                                // formatStation as the numeric format string, and other fields use
                                // the default current-culture form. Date text becomes a short
                                // date, and anything else passes through unchanged.
                                if (Information.IsNumeric(fieldVal))
                                {
                                    if (isStation)
                                    {
                                        r[layoutField] = Convert.ToDouble(fieldVal).ToString(formatStation);
                                    }
                                    else
                                    {
                                        r[layoutField] = Convert.ToDouble(fieldVal).ToString();
                                    }
                                }
                                else if (Information.IsDate(fieldVal))
                                {
                                    r[layoutField] = Convert.ToDateTime(fieldVal).ToShortDateString();
                                }
                                else
                                {
                                    r[layoutField] = fieldVal.ToString();
                                }

                            }




                            lstLayoutTable.Rows.Add(r);
                            iKeyNumber += 1;

                        }
                    }
                }

                

                

                // Stays null if the block below throws. The later dtbl access then throws as well
                // and is reported by the second catch.
                System.Data.DataTable dtbl = null;

                try
                {
                    // Duplicates are found by joining all cell values with '|'. The first row of
                    // each group is kept, and groups come out in order of first appearance, so the
                    // surviving rows keep their original relative order.
                    if (st.UniqueRowsOnly)
                    {
                        System.Data.DataTable st_unique = lstLayoutTable.Clone();

                        var uniquedata = from a in lstLayoutTable.AsEnumerable()
                                         group a by string.Join("|", a.ItemArray) into columnValues
                                         select columnValues;


                        foreach (var uniquevalues in uniquedata)
                            st_unique.Rows.Add(uniquevalues.First().ItemArray);

                        dtbl = st_unique.Copy();
                    }
                    else
                    {
                        dtbl = lstLayoutTable.Copy();
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error preparing summary table data:  " + ex.Message);
                }

                  

                

                try
                {
                    string sortFieldName = "";

                    if (st.SortByField)
                    {
                        // Sort expression for DataTable.Select. An empty string leaves the rows in
                        // query order.
                        sortFieldName = st.SortFieldName + " ASC";
                    }
                    
                    if (dtbl.Columns.Count > 0)
                    {
                        // The layout table name without the "Table." prefix selects which element
                        // grid receives the rows.
                        PopulateTableOnLayout(dtbl, layoutTableName, pGC, sortFieldName);
                    }
                       

                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error populating Table on layout:  " + ex.Message);
                }

            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error populating Layout Table:  " + e.Message);
            }
        }

        

        /// <summary>
        /// Copies station rows into a PI table whose layout name is sPITable minus its first six
        /// characters. Each optional column is added only when its configured name is non-empty.
        /// The source table must supply SortField, plus DefAngle, Station, Latitude, Longitude,
        /// Northing or Easting for each optional column that is added.
        /// </summary>
        public void BuildLayoutPITable(DataTable LayoutStationTable, Layout pGC, string sPITable,  string sDefAngleFieldName, string sStationFieldName, string sLatitudeField, string sLongitudeField, string sEastingField, string sNorthingField, string sTypeField)
        {

            

            try
            {
                DataTable piTable = new DataTable(sPITable);

                // This column takes the name sDefAngleFieldName, is typed as string, and is filled
                // from the source's DefAngle column.
                DataColumn SortFieldCol = new DataColumn(sDefAngleFieldName, System.Type.GetType("System.String"));
                // The numeric Station column is always added first. It holds SortField values, so
                // the later "Station ASC" sort is numeric. As Columns[0], its layout elements also
                // determine the slot count used for blanking.
                DataColumn StationField = new DataColumn("Station", System.Type.GetType("System.Double"));
                DataColumn StationFieldFormatted = new DataColumn(sStationFieldName, System.Type.GetType("System.String"));
                DataColumn LatField = new DataColumn(sLatitudeField, System.Type.GetType("System.String"));
                DataColumn LonField = new DataColumn(sLongitudeField, System.Type.GetType("System.String"));
                DataColumn NorthingField = new DataColumn(sNorthingField, System.Type.GetType("System.String"));
                DataColumn EastingField = new DataColumn(sEastingField, System.Type.GetType("System.String"));
                DataColumn TypeField = new DataColumn(sTypeField, System.Type.GetType("System.String"));

                piTable.Columns.Add(StationField);

                if (SortFieldCol.ColumnName != "")
                {
                    piTable.Columns.Add(SortFieldCol);
                }


                if (StationFieldFormatted.ColumnName != "")
                {
                    piTable.Columns.Add(StationFieldFormatted);
                }



                if (LatField.ColumnName != "")
                {
                    piTable.Columns.Add(LatField);
                }

                if (LonField.ColumnName != "")
                {
                    piTable.Columns.Add(LonField);
                }

                if (NorthingField.ColumnName != "")
                {
                    piTable.Columns.Add(NorthingField);
                }

                if (EastingField.ColumnName != "")
                {
                    piTable.Columns.Add(EastingField);
                }

                if (TypeField.ColumnName != "")
                {
                    piTable.Columns.Add(TypeField);
                }

                piTable.AcceptChanges();


                foreach (DataRow r in LayoutStationTable.Rows)
                {

                    DataRow newRow = piTable.NewRow();

                    newRow[StationField] = r["SortField"];

                    // IndexOf finds a column only if it was added above, so unconfigured columns
                    // are skipped for every row.
                    if (piTable.Columns.IndexOf(sDefAngleFieldName) > -1)
                    {
                        newRow[SortFieldCol] = r["DefAngle"];
                    }

                    if (piTable.Columns.IndexOf(sStationFieldName) > -1)
                    {
                        newRow[StationFieldFormatted] = r["Station"];
                    }

                    if (piTable.Columns.IndexOf(sLatitudeField) > -1)
                    {
                        newRow[LatField] = r["Latitude"];
                    }

                    if (piTable.Columns.IndexOf(sLongitudeField) > -1)
                    {
                        newRow[LonField] = r["Longitude"];
                    }

                    if (piTable.Columns.IndexOf(sNorthingField) > -1)
                    {
                        newRow[NorthingField] = r["Northing"];
                    }

                    if (piTable.Columns.IndexOf(sEastingField) > -1)
                    {
                        newRow[EastingField] = r["Easting"];
                    }

                    if (piTable.Columns.IndexOf(sTypeField) > -1)
                    {
                        // Every row gets the fixed type text PI.
                        newRow[TypeField] = "PI";
                    }



                    piTable.Rows.Add(newRow);
                }



                // Drops the first six characters, the length of "Table.", so "Table.PI Points"
                // becomes "PI Points". A name shorter than six characters throws, and the outer
                // handler catches it.
                string layoutTableName = piTable.TableName.Substring(6, piTable.TableName.Length - 6);


                try
                {

                    if (piTable.Columns.Count > 0)
                    {
                        PopulateTableOnLayout(piTable, layoutTableName, pGC, "Station ASC");
                    }


                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error populating PI Table on layout:  " + ex.Message);
                }



            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error populating PI Table:  " + e.Message);
            }




        }


        /// <summary>
        /// Writes rows into the numbered text elements of one layout table. Row index i maps to
        /// slot i+1, and each column is looked up under four spellings: as given, without spaces in
        /// the table name, without spaces in the column name, and without spaces in both. Rows
        /// beyond the layout's slots find no element, so their values are not written.
        /// </summary>
        private void PopulateTableOnLayout(DataTable pDataTable, string sLayoutTableName, Layout pLayout, string SortString = "")
        {
            int iRow = 0;

            // Returns one past the last existing slot, or 0 when the first column has no slot 01.
            int iMaxRows = GetNumberOfRowsInTableOnLayout(sLayoutTableName, pDataTable.Columns[0].ColumnName, pLayout);
            
            try
            {

                // An empty filter selects every row, and SortString orders them, for example
                // "Station ASC".
                DataRow[] foundResults = pDataTable.Select("", SortString);

               
                for (int i = 0; i <= (foundResults.Length - 1); i++)
                {

                    try
                    {


                        DataRow dr = foundResults[i];


                        foreach (DataColumn dc in pDataTable.Columns)
                        {
                            var colName = dc.ColumnName;
                            string sElement = $"Table.{sLayoutTableName}.{colName}";
                            // Slot names end in a colon and the row number. ToString("00") gives
                            // "01" for row 1 and "100" for row 100.
                            Element pElement = pLayout.FindElement(sElement + ":" + (i + 1).ToString("00"));

                            if (pElement == null)
                            {
                                sElement = $"Table.{sLayoutTableName.Replace(" ", "")}.{colName}";
                                pElement = pLayout.FindElement(sElement + ":" + (i + 1).ToString("00"));
                            }

                            if (pElement == null)
                            {
                                sElement = "Table." + sLayoutTableName + "." + colName.Replace(" ", "");
                                pElement = pLayout.FindElement(sElement + ":" + (i + 1).ToString("00"));
                            }

                            if (pElement == null)
                            {
                                sElement = "Table." + sLayoutTableName.Replace(" ", "") + "." + colName.Replace(" ", "");
                                pElement = pLayout.FindElement(sElement + ":" + (i + 1).ToString("00"));
                            }


                            if (pElement != null)
                            {


                                // The cast throws if the element is not a text element. The
                                // per-row catch logs it and moves on to the next row.
                                TextElement pTextElement = (TextElement)pElement;


                                // Null and empty values are written as a single space, not an
                                // empty string, which replaces any text the element already held.
                                if (!(dr[dc] is DBNull))
                                {
                                    if (dr[dc].ToString() != "")
                                    {
                                        TextProperties pTextProps = pTextElement.TextProperties;
                                        pTextProps.Text = dr[dc].ToString();
                                        pTextElement.SetTextProperties(pTextProps);


                                    }
                                    else
                                    {
                                        TextProperties pTextProps = pTextElement.TextProperties;
                                        pTextProps.Text = " ";
                                        pTextElement.SetTextProperties(pTextProps);
                                    }
                                }
                                else
                                {
                                    TextProperties pTextProps = pTextElement.TextProperties;
                                    pTextProps.Text = " ";
                                    pTextElement.SetTextProperties(pTextProps);
                                }





                            }

                        }


                        // Records the last row that completed, so blanking starts after it.
                        iRow = (i + 1);


                    }

                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error Populating Table on Layout:  " + ex.Message);
                    }
                }


                // Clears slots iRow+1 through iMaxRows-1. With slots 01 to 05, iMaxRows is 6;
                // after three data rows iRow is 3, so slots 04 and 05 become a single space. With
                // no data rows, blanking starts at 01. When iMaxRows is 0, the loop does not run.
                for (int iBlankRow = (iRow + 1), loopTo1 = (iMaxRows - 1); iBlankRow <= loopTo1; iBlankRow++)
                {

                    foreach (DataColumn dc in pDataTable.Columns)
                    {
                        var colName = dc.ColumnName;
                        string sElement = $"Table.{sLayoutTableName}.{colName}";

                        Element pElement = pLayout.FindElement(sElement + ":" + iBlankRow.ToString("00"));

                        if (pElement == null)
                        {
                            sElement = $"Table.{sLayoutTableName.Replace(" ", "")}.{colName}";
                            pElement = pLayout.FindElement(sElement + ":" + iBlankRow.ToString("00"));
                        }

                        if (pElement == null)
                        {
                            sElement = "Table." + sLayoutTableName + "." + colName.Replace(" ", "");
                            pElement = pLayout.FindElement(sElement + ":" + iBlankRow.ToString("00"));
                        }

                        if (pElement == null)
                        {
                            sElement = "Table." + sLayoutTableName.Replace(" ", "") + "." + colName.Replace(" ", "");
                            pElement = pLayout.FindElement(sElement + ":" + iBlankRow.ToString("00"));
                        }



                        if (pElement != null)
                        {


                            TextElement pTextElement = (TextElement)pElement;




                            TextProperties pTextProps = pTextElement.TextProperties;
                            pTextProps.Text = " ";
                            pTextElement.SetTextProperties(pTextProps);

                        }

                    }


                }

            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Counts the slots of a layout table by probing one column's elements. The first spelling
        /// that finds slot 01 is kept, then slots 02, 03 and onward are probed until one is
        /// missing. The result is that missing slot's number, which is one more than the slot
        /// count. An exception shows a message box and returns 0.
        /// </summary>
        public int GetNumberOfRowsInTableOnLayout(string sTableName, string sColumnName, Layout pLayout)
        {
            int iRow = 1;
            string sElement = "";

            try
            {


                sElement = $"Table.{sTableName}.{sColumnName}";
                Element pElement = pLayout.FindElement(sElement + ":01");

                if (pElement == null)
                {
                    sElement = $"Table.{sTableName.Replace(" ", "")}.{sColumnName}";
                    pElement = pLayout.FindElement(sElement + ":01");
                }

                if (pElement == null)
                {
                    sElement = $"Table.{sTableName}.{sColumnName.Replace(" ", "")}";
                    pElement = pLayout.FindElement(sElement + ":01");
                }

                if (pElement == null)
                {
                    sElement = $"Table.{sTableName.Replace(" ", "")}.{sColumnName.Replace(" ", "")}";
                    pElement = pLayout.FindElement(sElement + ":01");
                }





                // No spelling matched slot 01, so the table is treated as having no slots.
                if (pElement == null)
                {
                    return 0;
                }

                while (pElement != null)
                {
                    iRow = iRow + 1;
                    pElement = pLayout.FindElement(sElement + ":" + iRow.ToString("00"));
                }


                // With slots 01 to 05 the loop stops at 6, and 6 is returned.
                return iRow;
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error Getting Number of Rows in Table " + sTableName + "\n\n" + e.Message, "Lightning NexGen",MessageBoxButton.OK, MessageBoxImage.Error);

            }


            return 0;

        }

        /// <summary>
        /// Maps 1 to 'A' through 26 to 'Z'. An out-of-range number only logs a message; the
        /// arithmetic still runs, so 27 yields '[' and 0 yields '@'.
        /// </summary>
        public static char GetLetterFromNumber(int number)
        {
            if (number < 1 || number > 26)
            {
                Globals.ProgressBox.WriteLine("Key Number must be between 1 and 26.");
            }

            return (char)('A' + number - 1);
        }

        /// <summary>
        /// Walks up three StackPanel parents to a ScrollViewer and takes its StackPanel content. It
        /// then descends by child indices 2, 1 and 0 and returns child 1 cast to ComboBoxEdit. A
        /// null parent, a wrong type or a short child list throws, and the catch turns that into
        /// null.
        /// </summary>
        public ComboBoxEdit GetComboBoxEdit_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            try
            {
                return (ComboBoxEdit)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[2]).Children[1]).Children[0]).Children[1];


            }
            catch (Exception e)
            {


            }

            return null;

        }

        /// <summary>
        /// Follows the same path as GetComboBoxEdit_From_lstbxSurfaces but returns index 3 of the
        /// innermost panel, cast to Button.
        /// </summary>
        public System.Windows.Controls.Button GetOptimizeButton_From_lstbxSurfaces(ListBoxEdit lstbx)
        {

            try
            {
                return (System.Windows.Controls.Button)((StackPanel)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[2]).Children[1]).Children[0]).Children[3];


            }
            catch (Exception e)
            {


            }

            return null;

        }


        /// <summary>
        /// Reaches the Grid inside a GroupBox found at content children 3, 1 and 1. It returns the
        /// SpinEdit at child index 2 of the StackPanel at index 3 in the grid's first panel. The
        /// grid's second child must also be a StackPanel, because that cast runs before the return;
        /// any mismatch yields null.
        /// </summary>
        public SpinEdit GetSpinEditVScale_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];


                return (SpinEdit)((StackPanel)basicOptions.Children[3]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;

        }

        /// <summary>
        /// Uses the same GroupBox path as GetSpinEditVScale_From_lstbxSurfaces. Only the panel
        /// index into the first grid child differs, here 7.
        /// </summary>
        public SpinEdit GetSpinEditHorizSpacing_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];

                return (SpinEdit)((StackPanel)basicOptions.Children[7]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;

        }

        /// <summary>
        /// Same GroupBox path and SpinEdit position as the other getters, with the panel at index
        /// 11 of the first grid child.
        /// </summary>
        public SpinEdit GetSpinEditVertSpacing_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];

                return (SpinEdit)((StackPanel)basicOptions.Children[11]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;

        }
        /// <summary>
        /// Same GroupBox path, with the panel at index 9 of the first grid child, and the SpinEdit
        /// again at child index 2.
        /// </summary>
        public SpinEdit GetSpinEditMinorHorizLines_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];

                return (SpinEdit)((StackPanel)basicOptions.Children[9]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;

        }

        /// <summary>
        /// Same GroupBox path, with the panel at index 13 of the first grid child. A shorter child
        /// list throws, and the result is null.
        /// </summary>
        public SpinEdit GetSpinEditMinorVertLines_From_lstbxSurfaces(ListBoxEdit lstbx)
        {
            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];

                return (SpinEdit)((StackPanel)basicOptions.Children[13]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;

        }


        /// <summary>
        /// Same GroupBox path, with the panel at index 5 of the first grid child.
        /// </summary>
        public SpinEdit GetSpinEditOffsetPercentage_From_lstbxSurfaces(ListBoxEdit lstbx)
        {

            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];

                return (SpinEdit)((StackPanel)basicOptions.Children[5]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;



        }

        /// <summary>
        /// Same GroupBox path, with the panel at index 1 of the first grid child, the lowest index
        /// among these getters.
        /// </summary>
        public SpinEdit GetSpinEditBottomValue_From_lstbxSurfaces(ListBoxEdit lstbx)
        {

            try
            {

                var groupbox = (Grid)(((System.Windows.Controls.GroupBox)((StackPanel)((StackPanel)((StackPanel)((ScrollViewer)((StackPanel)((StackPanel)((StackPanel)lstbx.Parent).Parent).Parent).Parent).Content).Children[3]).Children[1]).Children[1]).Content);
                var basicOptions = (StackPanel)groupbox.Children[0];
                var optionsPanel = (StackPanel)groupbox.Children[1];
                
          
                return (SpinEdit)((StackPanel)basicOptions.Children[1]).Children[2];


            }
            catch (Exception e)
            {


            }

            return null;


        }



    }





}
