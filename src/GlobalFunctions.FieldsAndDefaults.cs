/*
 * Builds the WPF editors for the crossing-layer description-field list, fills combo boxes and
 * plain lists with field and layer names read from ArcGIS Pro layers and tables, and writes rows
 * into a Defaults table through either an ADODB recordset or an OLE DB parameterized INSERT.
 * Schema reads run inside QueuedTask.Run; the async variants await that work, while
 * populateFieldList and IsRouteEventLayer block the caller until it finishes. Most methods report
 * failures through Globals.ProgressBox or a message box and return partial results or null.
 * InsertDefault, GetAttributeValues and IsRouteEventLayer let exceptions reach the caller. The OLE
 * DB insert reads its connection string from the Settings singleton and switches to the seed
 * database when asked.
 */
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Editors;
using LightningNexGen.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using ComboBoxEdit = DevExpress.Xpf.Editors.ComboBoxEdit;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Field = ArcGIS.Core.Data.Field;
using TextBox = System.Windows.Controls.TextBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;

namespace LightningNexGen
{
    public static partial class GlobalFunctions
    {


        #region UI

        /// <summary>
        /// Appends one editable row to uc.lstbxDescriptionFields: a prefix box, a field picker, a
        /// suffix box and a new-line check box, laid out side by side and preloaded from sPrefix,
        /// sFieldName, sSuffix and bNewLine. Any exception while building the row is shown in a
        /// message box. In that case no row appears, because the item is inserted into the list box
        /// only as the last step.
        /// </summary>
        public static void LoadFields(ucCrossingLayer uc, String sFieldName, String sPrefix, String sSuffix, Boolean bNewLine, List<String> lstFields)
        {
            try
            {
                // The item is 525 wide, while the four columns below total 465 (120 + 150 + 120 +
                // 75), so the centered panel sits inside it with room to spare.
                var lbixTmp = new ListBoxItem
                {
                    Height = 50,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Width = 525
                };


                var spMain = new StackPanel() { Orientation = Orientation.Horizontal , HorizontalAlignment = HorizontalAlignment.Center , VerticalAlignment = VerticalAlignment.Center};


                var spPrefix = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center, Width = 120 };
                var lblPrefix = new System.Windows.Controls.Label()
                {
                    Content = "Prefix",
                    Padding = new Thickness(1), // Set padding for both labels
                    FontSize = 11, // Set font size for both labels
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                // The Tag strings "prefix", "field" and "suffix" are the only markers that tell
                // the three editors in a row apart; the check box gets no Tag.
                var tbPrefix = new TextEdit()
                {
                    Tag = "prefix",
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Width = 100, // Consistent width for aesthetics
                    Height = 23, // Example height, adjust as needed
                    Foreground = new SolidColorBrush(Colors.Black), // Ensures text is visible
                    Text = sPrefix,
                    ToolTip = "Put text in here to display this text BEFORE the scanned text in your label band for every record.\nNote that you will need to insert a space AFTER this text to have a space BEFORE the scanned text."
                };
                spPrefix.Children.Add(lblPrefix);
                spPrefix.Children.Add(tbPrefix);

                var spField = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center , Width = 150 };

                var lblField = new System.Windows.Controls.Label()
                {
                    Content = "Scan Field",
                    Padding = new Thickness(1), // Set padding for both labels
                    FontSize = 11, // Set font size for both labels
                    HorizontalAlignment = HorizontalAlignment.Center
                };


                // With IsTextEditable false the picker accepts only listed entries, and NullText
                // shows while nothing is selected.
                var cbField = new ComboBoxEdit()
                {
                    Tag = "field",
                    FontSize = 11,
                    Width = 150, // Consistent width for aesthetics
                    Height = 23, // Example height, adjust as needed
                    IsTextEditable = false,
                    NullText = "Select a Field",
                    Foreground = new SolidColorBrush(Colors.Black), // Ensures text is visible
                    AllowSpinOnMouseWheel = false // Prevents scrolling through items with the mouse, improving UI stability
                };

                spField.Children.Add(lblField);
                spField.Children.Add(cbField);




                var spSuffix = new StackPanel() { Orientation = Orientation.Vertical, HorizontalAlignment = HorizontalAlignment.Center, Width = 120 };
                var lblSuffix = new System.Windows.Controls.Label()
                {
                    Content = "Suffix",
                    Padding = new Thickness(1), // Set padding for both labels
                    FontSize = 11, // Set font size for both labels
                    HorizontalAlignment = HorizontalAlignment.Center
                };

                var tbSuffix = new TextEdit()
                {
                    Tag = "suffix",
                    FontSize = 11,
                    Width = 100, // Consistent width for aesthetics
                    Height = 23, // Example height, adjust as needed
                    Foreground = new SolidColorBrush(Colors.Black), // Ensures text is visible
                    Text = sSuffix,
                    ToolTip = "Put text in here to display this text AFTER the scanned text in your label band for every record.\nNote that you will need to insert a space BEFORE this text to have a space AFTER the scanned text."
                };
                spSuffix.Children.Add(lblSuffix);
                spSuffix.Children.Add(tbSuffix);

                var spNewLine = new StackPanel() { Orientation = Orientation.Vertical, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center, Width = 75 };
                // ClickMode.Release toggles the box when the mouse button is released over it, not
                // when it is pressed.
                var chkNewLine = new CheckEdit { Content = "New Line" };
                chkNewLine.Focusable = true;
                chkNewLine.ClickMode = System.Windows.Controls.ClickMode.Release;
                chkNewLine.IsReadOnly = false;
                chkNewLine.IsEnabled = true;
                chkNewLine.FontSize = 11;
                chkNewLine.IsChecked = bNewLine;
                chkNewLine.HorizontalAlignment = HorizontalAlignment.Center;
                chkNewLine.ToolTip = "Check to insert a new line.";
                spNewLine.Children.Add(chkNewLine);

                spMain.Children.Add(spPrefix);
                spMain.Children.Add(spField);
                spMain.Children.Add(spSuffix);
                spMain.Children.Add(spNewLine);

                // Names are added in the order given, with no sorting or duplicate check, so a
                // sorted list from populateFieldList keeps its order.
                foreach (var v in lstFields)
                {
                    cbField.Items.Add(v);
                    
                }
                

                // The station-range entry is always appended after every real field name, so it
                // can be picked even when lstFields is empty.
                cbField.Items.Add("-From Station To Station-");


                // A saved name is matched by exact string. A name no longer in the list gives
                // IndexOf -1, which leaves nothing selected and the NullText showing. A null or
                // empty name skips selection altogether.
                if (!String.IsNullOrEmpty(sFieldName))
                {
                    
                    cbField.SelectedIndex = cbField.Items.IndexOf(sFieldName);

                }

                lbixTmp.Content = spMain;
                uc.lstbxDescriptionFields.Items.Add(lbixTmp);
            }
            catch(Exception exc) 
            {
                System.Windows.MessageBox.Show("Error adding field to Crossing Layer: " + exc.Message);
            }
        }

        /// <summary>
        /// Fills cbo with the names of the layer's feature-class fields whose type differs from
        /// fldType, sorted with the default string comparer. The names reach the caller only
        /// through cbo; the task's result is null on every path. A null layer leaves cbo untouched.
        /// Items are appended, so a second call without clearing lists each name twice.
        /// </summary>
        public static async Task<List<string>> populateFieldListFromLayerAsync(ComboBoxEdit cbo, FeatureLayer pflayer,FieldType fldType)
        {
            try
            {
                List<String> lstFields = new List<string>();
                if (pflayer != null)
                {
                    
                    // Field definitions must be read on the ArcGIS Pro worker thread, so only the
                    // reading is queued. Sorting and the combo-box updates run after the await,
                    // back on the caller's context.
                    await QueuedTask.Run(() =>
                    {
                        foreach (Field fld in pflayer.GetFeatureClass().GetDefinition().GetFields())
                        {
                            // fldType names the one type to drop; for example, FieldType.Geometry
                            // removes the shape field and keeps all others.
                            if (fld.FieldType != fldType)
                            {
                                lstFields.Add(fld.Name);
                            }
                        }
                    });
                    lstFields.Sort();
                    

                    foreach (string fld in lstFields)
                    {
                        cbo.Items.Add(fld);
                    }
                }
                

            }
            catch (Exception exc)
            {
                Globals.ProgressBox.WriteLine("Could not retrieve field names: " + exc.Message);
            }
            return null;
        }
        /// <summary>
        /// Table counterpart of populateFieldListFromLayerAsync. It reads the table's own
        /// definition, drops fields of fldType, sorts, appends to cbo and yields null. A null table
        /// changes nothing.
        /// </summary>
        public static async Task<List<string>> populateFieldListFromTableAsync(ComboBoxEdit cbo, Table tbl, FieldType fldType)
        {
            try
            {
                List<String> lstFields = new List<string>();
                if (tbl != null)
                {
                    
                    await QueuedTask.Run(() =>
                    {
                        foreach (Field fld in tbl.GetDefinition().GetFields())
                        {
                            if (fld.FieldType != fldType)
                            {
                                lstFields.Add(fld.Name);
                            }
                        }
                        
                    });

                    if (lstFields.Count > 0)
                    {
                        lstFields.Sort();
                    }

                    foreach (string fld in lstFields)
                    {
                        cbo.Items.Add(fld);
                    }
                    
                    
                }


            }
            catch (Exception exc)
            {
                Globals.ProgressBox.WriteLine("Could not retrieve field names: " + exc.Message);
            }
            return null;
        }
        /// <summary>
        /// Returns the sorted names of every non-geometry field of the layer's table, including OID
        /// and read-only fields, unlike populateFieldList. A null layer, or any failure after
        /// logging, gives null. A layer with no qualifying fields gives an empty list.
        /// </summary>
        public static async Task<List<String>> populateFieldListAsync(FeatureLayer pflayer)
        {
            try
            {
                List<String> lstFields = new List<String>();
                if (pflayer != null)
                {


                    await QueuedTask.Run(() =>
                    {
                        foreach (ArcGIS.Core.Data.Field fld in pflayer.GetTable().GetDefinition().GetFields())
                        {
                            if (fld.FieldType != FieldType.Geometry)
                            {
                                lstFields.Add(fld.Name);
                            }
                        }

                    });

                    if (lstFields.Count > 0)
                    {
                        lstFields.Sort();
                    }

                    return lstFields;
                }


            }
            catch (Exception exc)
            {
                Globals.ProgressBox.WriteLine("Could not retrieve field names: " + exc.Message);
            }
            return null;
        }
        /// <summary>
        /// Synchronous variant that keeps only editable fields that are neither geometry nor OID,
        /// then sorts them. Wait blocks the calling thread until the queued read ends. An error
        /// inside the queued work is logged with the layer name and leaves the names already
        /// collected. A null layer returns an empty list, never null.
        /// </summary>
        public static List<String> populateFieldList(FeatureLayer pflayer)
        {
            List<String> lstFields = new List<string>();
            if (pflayer != null)
            {
                // The name is captured before queuing and is used only in the error message.
                var layerName = pflayer.Name;
                QueuedTask.Run(() =>
                {
                    try
                    {
                        // Route-event, XY-event and all other data connections each go through the
                        // same filter on the table definition, so every layer kind yields
                        // editable, non-geometry, non-OID fields.
                        var dataConn = pflayer.GetDataConnection();
                        //Event Layer
                        if (dataConn is CIMRouteEventDataConnection)
                        {
                            
                            var table = pflayer.GetTable().GetDefinition();
                            if(table != null)
                            {
                                foreach (var field in table.GetFields().ToList().Where(x=>x.FieldType != FieldType.Geometry && x.FieldType !=FieldType.OID  && x.IsEditable))
                                {
                                    lstFields.Add(field.Name);
                                }
                            }
                            
                        }
                        else if (dataConn is CIMXYEventDataConnection)
                        {
                            
                            var table = pflayer.GetTable().GetDefinition();
                            if (table != null)
                            {
                                foreach (var field in table.GetFields().ToList().Where(x => x.FieldType != FieldType.Geometry && x.FieldType != FieldType.OID && x.IsEditable))
                                {
                                    lstFields.Add(field.Name);
                                }
                            }
                            
                        }
                        else
                        {
                            var table = pflayer.GetTable().GetDefinition();
                            if (table != null)
                            {
                               
                                foreach (var field in table.GetFields().ToList().Where(x => x.FieldType != FieldType.Geometry && x.FieldType != FieldType.OID && x.IsEditable))
                                {
                                    lstFields.Add(field.Name);
                                }
                            }
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error getting fields for layer \"" + layerName + "\":  " + ex.Message);
                    }
                }).Wait();
                // Sorting runs after Wait returns, so it sees the complete list.
                if (lstFields.Count > 0)
                {
                    lstFields.Sort();
                }
            }
            return lstFields;
        }

        /// <summary>
        /// Returns an observable collection of the names of feature layers, at any depth of the
        /// map's layer tree, whose feature class has the given geometry type. With bIsEvent only
        /// route-event layers are kept. Names stay in layer-tree order and are not sorted, unlike
        /// populateLayer. A null map falls back to the active map view; if that fails, or any error
        /// escapes the per-layer loop, the result is null.
        /// </summary>
        public static async Task<ObservableCollection<string>> populateLayerAsync(GeometryType shapetype, ArcGIS.Desktop.Mapping.Map map, bool bIsEvent = false)
        {
            try
            {

                // With no active map view, MapView.Active is null; the resulting exception is
                // caught here, logged and turned into a null return.
                if(map == null)
                {
                    try
                    {
                        map = MapView.Active.Map;
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Could not get map: " + ex.Message);
                        return null;
                    }

                }

                var lstlayers = new List<String>();
                await QueuedTask.Run(() =>
                {

                    // A layer without a feature class yields null through ?. and so never equals
                    // shapetype, which drops it instead of throwing.
                    var lstLyrs = map.GetLayersAsFlattenedList().OfType<ArcGIS.Desktop.Mapping.FeatureLayer>().Where(l => l.GetFeatureClass()?.GetDefinition().GetShapeType() == shapetype).ToList();
                    foreach (var lyr in lstLyrs)
                    {
                        // A failure on one layer is logged and the loop continues, so a bad layer
                        // costs only its own name.
                        try
                        {
                            if (bIsEvent)
                            {

                                if (GlobalFunctions.IsRouteEventLayer(lyr))
                                {
                                    lstlayers.Add(lyr.Name);
                                }

                            }
                            else
                            {
                                lstlayers.Add(lyr.Name);
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Could not load layer list: " + ex.Message);
                        }

                    }
                }
                 );

                return lstlayers.ToObservableCollection<string>();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message );
                Globals.ProgressBox.WriteLine(exc.Message );
            }
            return null;
        }
        

        /// <summary>
        /// Synchronous counterpart that filters on the layer's own ShapeType, an esriGeometryType,
        /// and sorts the names. It does no queuing of its own. A null map throws inside the try,
        /// which shows a message box and returns null.
        /// </summary>
        public static List<String> populateLayer(ArcGIS.Core.CIM.esriGeometryType shapetype, ArcGIS.Desktop.Mapping.Map map, bool onlyEventLayers = false)
        {
            try
            {
                List<FeatureLayer> layers = map.GetLayersAsFlattenedList().OfType<FeatureLayer>().Where(l => l.ShapeType == shapetype).ToList();
                List<String> lstlayers = new List<String>();

                foreach (var lyr in layers)
                {
                    try
                    {
                        if (onlyEventLayers)
                        {

                            if (GlobalFunctions.IsRouteEventLayer(lyr))
                            {
                                lstlayers.Add(lyr.Name);
                            }

                        }
                        else
                        {
                            lstlayers.Add(lyr.Name);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Could not load layer list: " + ex.Message);
                    }

                }


                if (lstlayers.Count > 0)
                {
                    lstlayers.Sort();
                }

                
                return lstlayers;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                Globals.ProgressBox.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Runs CheckIfRouteEventLayer on the worker thread and blocks on Result until it answers.
        /// An exception from the check reaches the caller wrapped in an AggregateException.
        /// </summary>
        public static bool IsRouteEventLayer(Layer layer)
        {
           return((bool)ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(()=> { return CheckIfRouteEventLayer(layer); }).Result);
        }
        /// <summary>
        /// Returns true only for feature layers whose data connection is a
        /// CIMRouteEventDataConnection. Any other layer type gives a null connection through ?. and
        /// returns false, and XY event layers also return false.
        /// </summary>
        private static bool CheckIfRouteEventLayer(ArcGIS.Desktop.Mapping.Layer layer)
        {

            FeatureLayer pAssetLayer = layer as FeatureLayer;
            CIMDataConnection conn = pAssetLayer?.GetDataConnection();
            if (conn is CIMRouteEventDataConnection)
            {
                return true;
            }
            return false;
        }

      



        #endregion UI

        #region SQL

        /// <summary>
        /// Adds one row to an open, updatable ADODB recordset exposing these column names, then
        /// commits it with Update. IsBoolean is stored as the text "True" or "False". Seed rows get
        /// a database null in ProjID; other rows get ProjID. ADODB exceptions reach the caller.
        /// </summary>
        public static void InsertDefault(ADODB.Recordset rst, string sCategory, string sSetting, string sValue, string sName, string sUser, string sCType, bool IsBoolean, Int32 ProjID, Boolean bIsSeed= false)
        {
            rst.AddNew();
            rst.Fields["CATEGORY"].Value = sCategory;
            rst.Fields["SETTING"].Value = sSetting;
            rst.Fields["VALUE"].Value = sValue;
            rst.Fields["NAME"].Value = sName;
            rst.Fields["USER"].Value = sUser;
            rst.Fields["Ctype"].Value = sCType;
            rst.Fields["IsBoolean"].Value = IsBoolean.ToString();
            if (!bIsSeed)
            {
                rst.Fields["ProjID"].Value = ProjID;
            }
            else
            { 
                rst.Fields["ProjID"].Value = System.DBNull.Value;
            }
            rst.Update();
        }
        /// <summary>
        /// Inserts one Defaults row over OLE DB. Here bIsSeed only switches to the seed connection
        /// string; ProjID is still written from iProjID, whereas InsertDefault writes a null for
        /// seed rows. Null strings are stored as empty strings. Open or execute failures are logged
        /// to the progress box. Failures creating the connection object hit the outer handler and
        /// produce no message.
        /// </summary>
        public static void InsertDefaultSQL(String sCategory, string sSetting, string sValue, string sName, string sUser, string sCType, bool IsBoolean, Int32 iProjID, Boolean bIsSeed = false)
        {
            string sConString = Settings.Default.ProjectConnectionString;
            if (bIsSeed)
            {
                sConString = Settings.Default.SeedConnectionString;
            }

            try
            {
                using (OleDbConnection connection = new OleDbConnection(sConString))
                {
                    try
                    {
                        connection.Open();

                        // Define the INSERT statement
                        string insertQuery = "INSERT INTO [Defaults] ([CATEGORY], [SETTING], [VALUE], [NAME], [USER], [Ctype], [IsBoolean], [ProjID]) VALUES (?, ?, ?, ?, ?, ?, ?, ?)";

                        // Create and execute the INSERT command
                        using (OleDbCommand insertCommand = new OleDbCommand(insertQuery, connection))
                        {
                            // OLE DB binds parameters by position, not by name, so these
                            // AddWithValue calls must stay in the same order as the columns and ?
                            // marks in insertQuery. The @ names are labels only.
                            insertCommand.Parameters.AddWithValue("@CATEGORY", sCategory ?? "");
                            insertCommand.Parameters.AddWithValue("@SETTING", sSetting ?? "");
                            insertCommand.Parameters.AddWithValue("@VALUE", sValue ?? "");
                            insertCommand.Parameters.AddWithValue("@NAME", sName ?? "");
                            insertCommand.Parameters.AddWithValue("@USER", sUser ?? "");
                            insertCommand.Parameters.AddWithValue("@Ctype", sCType ?? "");
                            // Uses the same "True"/"False" text as InsertDefault, so both insert
                            // paths store booleans alike.
                            insertCommand.Parameters.AddWithValue("@IsBoolean", IsBoolean.ToString());
                            insertCommand.Parameters.AddWithValue("@ProjID", iProjID);
                            insertCommand.ExecuteNonQuery();
                        }
                    }
                    catch (Exception exc)
                    {
                        Globals.ProgressBox.WriteLine("Error Executing SQL Query.  " + exc.Message);
                    }
                    finally
                    {
                        // Close the connection
                        connection.Close();
                    }
                }
            }
            catch (Exception) { }
            
        }
        private static string GenerateInsertQuery(string tableName, string[] columns, object[] values)
        {
            string query = "";

            try
            {
                // Check if the number of columns matches the number of values
                if (columns.Length != values.Length)
                {
                    throw new ArgumentException("Number of columns must match the number of values");
                }

                // Build the column names part
                string columnNames = string.Join(", ", columns);

                // Build the values part using placeholders
                string valuePlaceholders = string.Join(", ", Enumerable.Range(1, values.Length).Select(i => $"@param{i}"));

                // Construct the full INSERT INTO statement
                query = $"INSERT INTO {tableName} ({columnNames}) VALUES ({valuePlaceholders})";
            }
            catch(Exception exc)
            {
                Globals.ProgressBox.WriteLine("Error generating Insert Query: " + exc.Message);
                query = "";
            }
           

            // Return the generated query
            return query;
        }

        /// <summary>
        /// Joins the values of fieldName for the given object IDs into one comma-separated string,
        /// in the order the cursor returns rows; two rows holding 5 and 7 give "5, 7". Int IDs are
        /// widened to long because QueryFilter.ObjectIDs holds longs. The cursor is non-recycling,
        /// and each row is disposed after its value is read. Exceptions from the search or from row
        /// access reach the caller.
        /// </summary>
        public static string GetAttributeValues(FeatureClass inFL, string fieldName, List<int> inOIDs)
        {
            string strList = "";
            // create QueryFilter
            List<long> nLongValues = inOIDs.ConvertAll(i => (Convert.ToInt64(i)));
            QueryFilter queryFilter = new QueryFilter { ObjectIDs = nLongValues };
            using (RowCursor rows = inFL.Search(queryFilter, false))
            {
                while (rows.MoveNext())
                {
                    using (Row row = rows.Current)
                    {
                        // The separator is added only once strList is non-empty, so the first
                        // value has no leading comma.
                        strList += (strList.Length > 0 ? ", " : "") + row[fieldName].ToString();
                    }

                }

            }
            return strList;
        }

        #endregion SQL
    }
}
