/*
 * Connects the add-in's WPF and DevExpress forms and its global caches to ArcGIS Pro maps and
 * data. One path reads a crossing-layer tab page, control by control, into a CrossingLayer object.
 * Other methods list feature layer names, standalone tables and field names, or read an
 * integer-keyed coded-value domain; they do the geodatabase reads inside QueuedTask.Run and return
 * collections ready to bind. Text styles and point, line and polygon symbols are looked up in
 * lists held on Globals, which must be loaded before any lookup, and a missing key falls back to a
 * default style or a substitute symbol. The rest compute how many horizontal grid lines fit in a
 * band and the elevation range across surfaces, and most methods catch their own exceptions, log
 * them, and return null or a default.
 */
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ComboBoxEdit = DevExpress.Xpf.Editors.ComboBoxEdit;
using MessageBox = System.Windows.MessageBox;


namespace LightningNexGen
{
    public static partial class GlobalFunctions
    {
        /// <summary>
        /// Builds a CrossingLayer from a tab page whose Content is a ucCrossingLayer, copying each
        /// control's current value into the matching property. It returns null for the placeholder
        /// tab and also for any read that throws, so null can mean either case.
        /// </summary>
        public static CrossingLayer GetCrossingLayerFromForm(PageViewItem tp)
        {
            try
            {
                ucCrossingLayer ucCL = (ucCrossingLayer)tp.Content;
                // The header comparison is upper-cased, so a tab titled "New Crossing Layer" in
                // any casing counts as the placeholder page and yields no layer.
                if (((TextBlock)tp.Header).Text.ToUpper() == "NEW CROSSING LAYER") { return null; }

                CrossingLayer cl = new CrossingLayer();

                // The type combo may hold ValueDescription wrappers or bare CrossingLayerType
                // values; for example, a ValueDescription whose Value is the enum gives that enum,
                // while no selection or any other item type gives Polyline.
                CrossingLayerType ct;
                if (ucCL.cboCLType.SelectedItem != null)
                {
                    if (ucCL.cboCLType.SelectedItem is ValueDescription)
                    {
                        ct = (CrossingLayerType)((ValueDescription)ucCL.cboCLType.SelectedItem).Value;
                    }
                    else if (ucCL.cboCLType.SelectedItem is CrossingLayerType)
                    {
                        ct = (CrossingLayerType)ucCL.cboCLType.SelectedItem;
                    }
                    else
                    {
                        ct = CrossingLayerType.Polyline;
                    }
                }
                else
                {
                    ct = CrossingLayerType.Polyline;
                }

                cl.thisLayerType = ct;


                // The layer and band combos are required: with nothing selected, SelectedItem is
                // null, the call throws, and the catch below returns null.
                cl.LayerName = ucCL.cboLayer.SelectedItem.ToString();
                cl.BandName = ((Band)ucCL.cboBand.SelectedItem).BandName.ToString();
                cl.Visible = ucCL.chkDraw.IsChecked.Value;

                //We should never NOT have a text style selected at this point!  you MUST have selected one
                if (ucCL.cboTextStyle.SelectedIndex > -1)
                {
                    cl.TextStyle = (TextStyle)ucCL.cboTextStyle.SelectedItem;
                }
                // IsChecked is a nullable bool, and .Value throws if a check box is ever left in
                // the indeterminate state; the catch then makes the whole read return null.
                cl.LeaderLines = ucCL.chkLeaderLines.IsChecked.Value;

                // The numeric editors are cast to int, which truncates toward zero, so a value of
                // 12.7 is stored as 12.
                cl.SymbolLineLocation = (int)ucCL.numSymbolLocation.Value;
                cl.LabelLocation = (int)ucCL.numTextLocation.Value;
                cl.Offset = (int)ucCL.numScanOffset.Value;
                cl.RotateLabelsHorizontally = ucCL.chkDrawTextHorizontally.IsChecked.Value;
                cl.WordWrap = ucCL.chkWordWrap.IsChecked.Value;
                cl.StationLabels = ucCL.chkLabelStations.IsChecked.Value;
                cl.BreakLines = ucCL.chkDrawBreaklines.IsChecked.Value;
                cl.DrawNoText = ucCL.chkNoText.IsChecked.Value;
                cl.ColorizeBreaklines = ucCL.chkColorizeBreaklines.IsChecked.Value;
                cl.ColorizeDescriptions = ucCL.chkColorizeText.IsChecked.Value;
                cl.ColorizeStations = ucCL.chkColorizeStations.IsChecked.Value;

                //need to gather our description fields
                cl.lstPrefixes = new List<string>();
                cl.lstDescriptionFields = new List<string>();
                cl.lstSuffixes = new List<string>();
                cl.lstNewLines = new List<bool>();
                // Each description row is a ListBoxItem whose content is a StackPanel of inner
                // StackPanels, each holding the row's editors identified by Tag. A kept row adds
                // one entry to each of the four lists, so index i in lstPrefixes,
                // lstDescriptionFields, lstSuffixes and lstNewLines describes the same row.
                foreach (ListBoxItem item in ucCL.lstbxDescriptionFields.Items)
                {
                    StackPanel sp = (StackPanel)item.Content;
                    //a row without a field keeps none of its prefix, suffix and new line, so the lists stay in step
                    if (sp.Children.OfType<StackPanel>().SelectMany(c => c.Children.OfType<ComboBoxEdit>()).Any(c => c.Tag.ToString().ToLower() == "field" && c.SelectedIndex == -1))
                        continue;
                    // Only StackPanel children are expected here; a child of any other type fails
                    // the cast in the foreach and ends the read through the catch.
                    foreach (StackPanel child in sp.Children)
                    {
                        foreach (UIElement ele in child.Children)
                        {
                            // ComboBoxEdit is tested before TextEdit because the DevExpress combo
                            // derives from TextEdit, and in the other order a field combo would be
                            // read as prefix or suffix text.
                            if (ele is CheckEdit)
                            {
                                CheckEdit chk = (CheckEdit)ele;
                                cl.lstNewLines.Add(chk.IsChecked.Value);
                            }
                            else if (ele is ComboBoxEdit)
                            {
                                ComboBoxEdit cbo = (ComboBoxEdit)ele;
                                // Tags are compared lower-cased, so "Field", "Prefix" and "Suffix"
                                // also match; an editor with a null Tag throws and ends the read.
                                if (cbo.Tag.ToString().ToLower() == "field" && cbo.SelectedIndex > -1)
                                {
                                    cl.lstDescriptionFields.Add(cbo.SelectedItem.ToString());
                                }
                            }
                            else if (ele is TextEdit)
                            {
                                TextEdit txt = (TextEdit)ele;
                                // A TextEdit tagged with anything other than prefix or suffix is
                                // ignored and adds nothing to either list.
                                if (txt.Tag.ToString().ToLower() == "prefix")
                                {
                                    cl.lstPrefixes.Add(txt.Text);
                                }
                                else if (txt.Tag.ToString().ToLower() == "suffix")
                                {
                                    cl.lstSuffixes.Add(txt.Text);
                                }
                            }

                        }
                    }
                }
                cl.DogLegs = ucCL.chkDogLegs.IsChecked.Value;
                if (cl.DogLegs)
                {
                    // The dog-leg type is the combo's index cast to the enum, so the combo's item
                    // order must match DogLegType's numbering; with dog legs off, thisDogLegType
                    // keeps its initial value.
                    cl.thisDogLegType = (DogLegType)ucCL.cboDLType.SelectedIndex;
                }




                //[START SYMBOLS]
                if (ucCL.cboSymbolType.SelectedIndex == 0)
                {
                    // Symbol-type index 0 means no symbol, 1 means the map's own symbol, and 2
                    // means a symbol looked up by key; any other index, including -1, leaves
                    // thisSymbolType and SymbolKey at their initial values.
                    cl.thisSymbolType = SymbolType.NoSymbol;
                    cl.SymbolKey = "";
                }
                else if (ucCL.cboSymbolType.SelectedIndex == 1)
                {
                    cl.thisSymbolType = SymbolType.UseFromMap;
                    cl.SymbolKey = "";
                }
                else if (ucCL.cboSymbolType.SelectedIndex == 2)
                {
                    cl.thisSymbolType = SymbolType.UseFromKey;
                    if (ucCL.cboSymbol.SelectedIndex > -1)
                    {
                        // The key is the combo's displayed text, not its item; with type 2 but no
                        // symbol chosen, SymbolKey stays unset.
                        cl.SymbolKey = ucCL.cboSymbol.Text.ToString();
                    }
                }
                //[END SYMBOLS]

                if (ucCL.cboRouteEventID.SelectedIndex > -1)
                {
                    // The route-event and station combos are each optional; an unselected combo
                    // leaves its property at its initial value instead of failing the read.
                    cl.RouteEventID = ucCL.cboRouteEventID.SelectedItem.ToString();
                }
                if (ucCL.cboBeginStation.SelectedIndex > -1)
                {
                    cl.BeginMeasure = ucCL.cboBeginStation.SelectedItem.ToString();
                }
                if (ucCL.cboEndStation.SelectedIndex > -1)
                {
                    cl.EndMeasure = ucCL.cboEndStation.SelectedItem.ToString();
                }
                if (ucCL.cboBeginSlopeStation.SelectedIndex > -1)
                {
                    cl.SlopeStation1 = ucCL.cboBeginSlopeStation.SelectedItem.ToString();
                }
                if (ucCL.cboEndSlopeStation.SelectedIndex > -1)
                {
                    cl.SlopeStation2 = ucCL.cboEndSlopeStation.SelectedItem.ToString();
                }
                if (ucCL.cboBeginEQStation.SelectedIndex > -1)
                {
                    cl.EQStation1 = ucCL.cboBeginEQStation.SelectedItem.ToString();
                }
                if (ucCL.cboEndEQStation.SelectedIndex > -1)
                {
                    cl.EQStation2 = ucCL.cboEndEQStation.SelectedItem.ToString();
                }

                // Reached only when every required control was read; the text style may still be
                // unset if none was selected.
                return cl;
            }
            catch (Exception ex)
            {
                // The error is logged against the tab's header text so the user can tell which
                // crossing layer failed; the exception itself is discarded.
                Globals.ProgressBox.WriteLine("Error setting up crossing layer " + ((TextBlock)tp.Header).Text + ".", false);
            }
            return null;

        }

        /// <summary>
        /// Collects the names of feature layers of any geometry type in the given map, in layer
        /// order, for binding to a combo. On error it shows and logs the message and returns null
        /// instead of a list.
        /// </summary>
        public static async Task<ObservableCollection<string>> getLayerAnyGeometry(Map map)
        {
            try
            {
                ObservableCollection<string> lstlayers = new ObservableCollection<string>();

                await QueuedTask.Run(() =>
                {
                    // map.Layers holds only the top-level layers, so feature layers nested inside
                    // group layers are not listed.
                    for (int i = 0; i <= map.Layers.Count - 1; i++)
                    {
                        Layer lyr = map.Layers[i];
                        if (lyr is FeatureLayer)
                        {
                            FeatureLayer fl = (FeatureLayer)lyr;
                            lstlayers.Add(fl.Name);
                        }
                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                // The list is filled on the worker thread and is returned only after that work has
                // finished.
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
        /// Returns the map's standalone table objects in map order, synchronously and without
        /// QueuedTask; an error is logged and gives null.
        /// </summary>
        public static ObservableCollection<StandaloneTable> getStandaloneTables(Map map)
        {
            try
            {
                ObservableCollection<StandaloneTable> lstTables = new ObservableCollection<StandaloneTable>();
                foreach (StandaloneTable table in map.StandaloneTables)
                {
                    lstTables.Add(table);
                }
                if (lstTables == null) { return null; }
                return lstTables;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Same walk as getStandaloneTables but returns only the table names, e.g. for a combo's
        /// item list.
        /// </summary>
        public static ObservableCollection<string> getStandaloneTableNames(Map map)
        {
            try
            {
                ObservableCollection<string> lstTables = new ObservableCollection<string>();
                foreach (StandaloneTable table in map.StandaloneTables)
                {
                    lstTables.Add(table.Name);
                }
                if (lstTables == null) { return null; }
                return lstTables;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Extension method that reads the coded-value domain called name from the table's
        /// datastore and maps each code that parses as an int to its description. The dictionary is
        /// empty when the datastore is not a geodatabase, no domain has that name, or the domain is
        /// not coded-value.
        /// </summary>
        public static async Task<Dictionary<int, string>> GetDomainValuesIntAsync(this ArcGIS.Core.Data.Table table, string name)
        {
            var retval = new Dictionary<int, string>();
            await QueuedTask.Run(() =>
            {
                var datastore = table.GetDatastore();

                // get the field domain
                var domain = (datastore as ArcGIS.Core.Data.Geodatabase)?.GetDomains().FirstOrDefault(a => a.GetName() == name);
                // A range domain with the same name is also skipped here, leaving the result
                // empty.
                if (domain != null && domain is ArcGIS.Core.Data.CodedValueDomain)
                {
                    // get the coded values
                    var cvd = domain as ArcGIS.Core.Data.CodedValueDomain;

                    foreach (var kvp in cvd.GetCodedValuePairs())
                    {
                        int key;
                        // Codes are parsed from their string form, so a numeric code 3 or a text
                        // code "3" both become key 3, and codes like "A" are dropped.
                        if (int.TryParse(kvp.Key.ToString(), out key))
                        {
                            // Dictionary.Add throws on a repeated key, for example text codes "1"
                            // and "01" both parse to 1; with no catch in this method, the
                            // exception reaches the awaiting caller.
                            retval.Add(key, kvp.Value);
                        }
                    }
                }
            });
            return retval;
        }

        /// <summary>
        /// Opens the table and datastore of each top-level feature layer in the active map view's
        /// map and disposes them straight away; nothing is returned or kept.
        /// </summary>
        public static async Task GetGeodatabaseFromFeatureLayer()
        {
            // The Where query is lazy, so the layer list is actually enumerated inside the
            // QueuedTask below, not on the calling thread.
            var layers = ArcGIS.Desktop.Mapping.MapView.Active.Map.Layers.Where((ArcGIS.Desktop.Mapping.Layer layer) => { return layer is ArcGIS.Desktop.Mapping.FeatureLayer; });
            await QueuedTask.Run(() =>
            {
                foreach (var featureLayer in layers)
                {
                    using (var table = (featureLayer as ArcGIS.Desktop.Mapping.FeatureLayer).GetTable())
                    using (var geodatabase = table.GetDatastore())
                    {

                    }
                }
            });
        }


        /// <summary>
        /// Lists every field name of the table in definition order, reading the definition on the
        /// ArcGIS worker thread as the Pro SDK requires. Any error shows a message box and returns
        /// null.
        /// </summary>
        public static async Task<ObservableCollection<string>> getfieldnamesFromTable(ArcGIS.Core.Data.Table tbl)
        {
            try
            {
                ObservableCollection<string> lstFields = new ObservableCollection<string>();
                await QueuedTask.Run(() =>
                {
                    IReadOnlyList<ArcGIS.Core.Data.Field> lstf;

                    lstf = tbl.GetDefinition().GetFields();

                    foreach (var field in lstf)
                    {
                        lstFields.Add(field.Name);
                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                return lstFields;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Like getfieldnamesFromTable, but first takes the table behind a map's standalone table.
        /// </summary>
        public static async Task<ObservableCollection<string>> getfieldnamesStandaloneTable(StandaloneTable satbl)
        {
            try
            {
                ObservableCollection<string> lstFields = new ObservableCollection<string>();
                await QueuedTask.Run(() =>
                {
                    IReadOnlyList<ArcGIS.Core.Data.Field> lstf;
                    lstf = satbl.GetTable().GetDefinition().GetFields();

                    foreach (var field in lstf)
                    {
                        lstFields.Add(field.Name);
                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                return lstFields;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Lists only numeric fields of the layer's feature class: SmallInteger, Integer,
        /// BigInteger, Single and Double. Other types such as text, date or object ID are left out,
        /// and an error shows a message box and returns null.
        /// </summary>
        public static async Task< List<string>> getNumericFieldNamesFromFeatureLayer(FeatureLayer fl)
        {
            
            try
            {
                List<string> lstFields = new List<string>();
                await QueuedTask.Run(() =>
                {
                    IReadOnlyList<ArcGIS.Core.Data.Field> lstf;

                    lstf =  fl.GetFeatureClass().GetDefinition().GetFields();

                    foreach (var field in lstf)
                    {
                        if (field.FieldType== ArcGIS.Core.Data.FieldType.SmallInteger || field.FieldType == ArcGIS.Core.Data.FieldType.Integer || field.FieldType == ArcGIS.Core.Data.FieldType.Double || field.FieldType == ArcGIS.Core.Data.FieldType.BigInteger || field.FieldType ==ArcGIS.Core.Data.FieldType.Single)
                        {
                            lstFields.Add(field.Name);
                        }

                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                return lstFields;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Lists fields usable as label text: String and the numeric types, with plain Integer
        /// fields kept only when editable. For example, a read-only Integer field is skipped while
        /// a read-only SmallInteger field is kept.
        /// </summary>
        public static async Task<List<string>> getFieldNamesFromFeatureLayer(FeatureLayer fl)
        {

            try
            {
                List<string> lstFields = new List<string>();
                await QueuedTask.Run(() =>
                {
                    IReadOnlyList<ArcGIS.Core.Data.Field> lstf;

                    lstf = fl.GetFeatureClass().GetDefinition().GetFields();

                    foreach (var field in lstf)
                    {
                        if (field.FieldType == ArcGIS.Core.Data.FieldType.String || field.FieldType == ArcGIS.Core.Data.FieldType.SmallInteger || field.FieldType == ArcGIS.Core.Data.FieldType.Double || field.FieldType == ArcGIS.Core.Data.FieldType.BigInteger || field.FieldType == ArcGIS.Core.Data.FieldType.Single || (field.FieldType==ArcGIS.Core.Data.FieldType.Integer && field.IsEditable))
                        {
                            lstFields.Add(field.Name);
                        }

                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                return lstFields;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Lists every field name of a feature class in definition order; an error shows a message
        /// box and returns null.
        /// </summary>
        public static async Task<ObservableCollection<string>> getfieldnamesFeatureClass(ArcGIS.Core.Data.FeatureClass fc)
        {
            try
            {
                ObservableCollection<string> lstFields = new ObservableCollection<string>();
                
                await QueuedTask.Run(() =>
                {
                    ArcGIS.Core.Data.FeatureClassDefinition fcd = fc.GetDefinition();
                    IReadOnlyList<ArcGIS.Core.Data.Field> lstf;

                    lstf = fcd.GetFields();

                    foreach (var field in lstf)
                    {
                        lstFields.Add(field.Name);
                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                return lstFields;

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Lists every field name of the layer's feature class, with no type filter; an error shows
        /// a message box and returns null.
        /// </summary>
        public static async Task<ObservableCollection<string>> getfieldnamesFeatureLayer(FeatureLayer fl)
        {
            try
            {
                ObservableCollection<string> lstFields = new ObservableCollection<string>();
             
                await QueuedTask.Run(() =>
                {
                    IReadOnlyList<ArcGIS.Core.Data.Field> lstf;

                    lstf = fl.GetFeatureClass().GetDefinition().GetFields();

                    foreach (var field in lstf)
                    {
                        lstFields.Add(field.Name);
                    }
                    return Task.CompletedTask;
                }, TaskCreationOptions.None);
                return lstFields;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Finds the first text style in Globals.AllTextStyles with the given TSYMID, or null if
        /// none matches.
        /// </summary>
        public static TextStyle GetTextStyleByTSYMID(int tSYMID)
        {
            try
            {
                // An empty cache returns null without logging, unlike a failed lookup, which also
                // returns null silently.
                if (Globals.AllTextStyles.Count == 0) { return null; }
                TextStyle ts = Globals.AllTextStyles.FirstOrDefault(x => x.TSYMID == tSYMID);
                if (ts != null) { return ts; }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error getting text style");
            }
            return null;
        }

        /// <summary>
        /// Finds a text style by name, ignoring case, and falls back to the style named DEFAULT
        /// when no name matches. It returns null only if neither exists or an error occurs, such as
        /// a null Name.
        /// </summary>
        public static TextStyle GetTextStyleByName(string Name)
        {
            try
            {
                // Both sides are upper-cased, so "Default" and "DEFAULT" match; a style with a
                // null TextStyleName throws here and ends in the catch.
                TextStyle ts = Globals.AllTextStyles.FirstOrDefault(x => (x.TextStyleName.ToUpper() ?? "") == (Name.ToUpper() ?? ""));
                if (ts != null) { return ts; }
                Globals.ProgressBox.WriteLine("Could not get text style by Name.  Using Default Text Style.");

                // The fallback is logged first so the user sees that a substitute style was used.
                TextStyle tsDefault = Globals.AllTextStyles.FirstOrDefault(x => x.TextStyleName.ToUpper() == "DEFAULT");
                if (tsDefault != null) { return tsDefault; }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting text style");
            }
            return null;
        }

        /// <summary>
        /// Finds the polygon symbol whose Key equals SymbolKey in Globals.PolygonSyms. A missing
        /// key still yields a symbol: a substitute drawn from the list, or its first entry if that
        /// pick fails. Null comes back only when the list is unloaded, empty, or an error occurs.
        /// </summary>
        public static SymbolStyleItem GetMyPolygonSymbolFromPGONSYMS(string SymbolKey)
        {
            try
            {
                // A blank key is only logged; the lookup still runs and normally falls through to
                // the substitute symbol.
                if (string.IsNullOrEmpty(SymbolKey)) { Globals.ProgressBox.WriteLine("The symbol key is blank."); }


                if (Globals.PolygonSyms == null)
                {
                    Globals.ProgressBox.WriteLine("Bar symbols have not been loaded. Is the correct Style missing from this project?");
                    return null;
                }
                else
                {
                    if (Globals.PolygonSyms.Count > 0)
                    {
                        //we may have a dependency
                        try
                        {
                            SymbolStyleItem sym = Globals.PolygonSyms.Where((SymbolStyleItem x) => x.Key == SymbolKey).FirstOrDefault();
                            if (sym != null) { return sym; }
                            Globals.ProgressBox.WriteLine("Could not find polygon symbol \"" + SymbolKey + "\".   Is the correct Style missing from this project?");
                            // With the fixed seed 0, the substitute index depends only on the
                            // list's Count, so the same missing key gives the same symbol on every
                            // call while the list is unchanged.
                            Random rnd = new Random(0);

                            var sp = rnd.Next(Globals.PolygonSyms.Count);
                            return Globals.PolygonSyms[sp];
                        }
                        catch (Exception ex)
                        {
                        }
                        // Reached only if the lookup or substitute pick above threw; the first
                        // symbol is used instead.
                        return Globals.PolygonSyms[0];
                    }

                }
                // Reached only when the list is loaded but holds no symbols.
                Globals.ProgressBox.WriteLine("There are 0 polygon symbols in your style.  Could not find a symbol using the key \"" + SymbolKey + "\".");
                return null;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("There was an error getting a point symbol. Is the correct Style missing from this project?");
            }
            return null;
        }

        /// <summary>
        /// Follows the same lookup and fallback steps as GetMyPolygonSymbolFromPGONSYMS, over
        /// Globals.PointSyms.
        /// </summary>
        public static SymbolStyleItem GetMyPointSymbolFromPSYMS(string SymbolKey)
        {
            try
            {
                if (string.IsNullOrEmpty(SymbolKey)) { Globals.ProgressBox.WriteLine("The symbol key is blank."); }


                if (Globals.PointSyms == null)
                {
                    Globals.ProgressBox.WriteLine("Point symbols have not been loaded. Is the correct Style missing from this project?");
                    return null;
                }
                else
                {
                    if (Globals.PointSyms.Count > 0)
                    {
                        //we may have a dependency
                        try
                        {
                            SymbolStyleItem sym = Globals.PointSyms.Where((SymbolStyleItem x) => x.Key == SymbolKey).FirstOrDefault();
                            if (sym != null) { return sym; }
                            Globals.ProgressBox.WriteLine("Could not find point symbol \"" + SymbolKey + "\".  Is the correct Style missing from this project?");
                            Random rnd = new Random(0);

                            var sp = rnd.Next(Globals.PointSyms.Count);
                            return Globals.PointSyms[sp];
                        }
                        catch (Exception ex)
                        {
                        }
                        return Globals.PointSyms[0];
                    }

                }
                Globals.ProgressBox.WriteLine("There are 0 point symbols in your style.  Could not find a symbol using the key \"" + SymbolKey + "\".");
                return null;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("There was an error getting a point symbol. Is the correct Style missing from this project?");
            }
            return null;
        }

        /// <summary>
        /// Follows the same lookup and fallback steps as the polygon and point lookups, over
        /// Globals.LinearSyms.
        /// </summary>
        public static SymbolStyleItem GetMyLinearSymbolFromLSYMS(string SymbolKey)
        {
            try
            {
                if (string.IsNullOrEmpty(SymbolKey)) { Globals.ProgressBox.WriteLine("The symbol key is blank."); }


                if (Globals.LinearSyms == null)
                {
                    Globals.ProgressBox.WriteLine("Linear symbols have not been loaded.  Is the correct Style missing from this project?");
                    return null;
                }
                else
                {
                    if (Globals.LinearSyms.Count > 0)
                    {
                        //we may have a dependency
                        try
                        {
                            SymbolStyleItem sym = Globals.LinearSyms.Where((SymbolStyleItem x) => x.Key == SymbolKey).FirstOrDefault();
                            if (sym != null) { return sym; }
                            Globals.ProgressBox.WriteLine("Could not find line symbol \"" + SymbolKey + "\".  Is the correct Style missing from this project?");
                            Random rnd = new Random(0);

                            var sp = rnd.Next(Globals.LinearSyms.Count);
                            return Globals.LinearSyms[sp];
                        }
                        catch(Exception ex)
                        {
                        }
                        return Globals.LinearSyms[0];
                    }
                    // Here the empty-list message sits inside the loaded branch, so an empty list
                    // logs it and then returns null below.
                    Globals.ProgressBox.WriteLine("There are 0 line symbols in your style.  Could not find a symbol using the key \"" + SymbolKey + "\".");

                }
                return null;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Could not find Linear Symbol by Symbol Key. Is the correct Style missing from this project?");
            }
            return null;
        }

        /// <summary>
        /// Counts how many horizontal lines fit in a band after removing a margin from top and
        /// bottom. For example, bandHeight 200 with offsetMarginPercentage 5 gives a margin of 10
        /// each side and 180 usable; spacing 10 at vertical scale 2 gives a step of 5, so 180 / 5 =
        /// 36 lines. The result is truncated toward zero, and the initial value 1 is returned only
        /// if the calculation throws.
        /// </summary>
        public static int GetHorizontalLineCount(double bandHeight, double dHorizSpacing, double dVerticalScale, double offsetMarginPercentage)
        {
            int iHorizontalLines = 1;
            try
            {
                double dVerticalScaleMargin = (bandHeight * .01) * offsetMarginPercentage;  //margin on top and bottom
                // dHorizSpacing / dVerticalScale turns the spacing into band units before dividing
                // the usable height by it.
                iHorizontalLines = (int)((bandHeight - (dVerticalScaleMargin * 2)) / (dHorizSpacing / dVerticalScale));

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("error getting major horizontal lines..." + ex.Message);
            }
            return iHorizontalLines;
        }

        /// <summary>
        /// Finds the lowest and highest elevation across all surfaces' SurfDef points and writes
        /// them to the ref arguments. It returns true on success; with no surfaces or no usable
        /// elevations, both are set to 0 and it returns false.
        /// </summary>
        public static bool GetMinMaxZFromMultipleSurfaces(List<Surface> lstOfSurfaces, ref double MinElevation, ref double MaxElevation)
        {
            try
            {
                List<double> lstMinElevations = new List<double>();
                List<double> lstMaxElevations = new List<double>();
                if (lstOfSurfaces.Count > 0)
                {
                    foreach (Surface surf in lstOfSurfaces)
                    {
                        List<SurfDef> lstOfSD = surf.SurfaceDef.ToList();
                        if (lstOfSD.Count > 0)
                        {
                            // NaN elevations are removed first, since Min and Max would otherwise
                            // return NaN whenever one is present.
                            lstOfSD.RemoveAll(x => double.IsNaN(x.Elevation));
                            try
                            {
                                // A surface whose points are all NaN leaves an empty list, so Min
                                // and Max throw; the catch drops that surface from the range
                                // instead of failing the whole call.
                                lstMinElevations.Add(lstOfSD.Min(x => x.Elevation));
                            }
                            catch(Exception ex)
                            {

                            }
                            try
                            {
                                lstMaxElevations.Add(lstOfSD.Max(x => x.Elevation));
                            }
                            catch (Exception ex)
                            {

                            }

                        }

                    }

                    // If no surface contributed a value, Min on the empty list throws and the
                    // outer catch sets both outputs to 0 and returns false.
                    MinElevation = lstMinElevations.Min();
                    MaxElevation = lstMaxElevations.Max();

                    return true;

                }
                else if (lstOfSurfaces.Count == 0)
                {
                    // An empty surface list is reported as no range, with both outputs zeroed.
                    MinElevation = 0.0;
                    MaxElevation = 0.0;
                    return false;
                }
            }
            catch (Exception ex)
            {
                MinElevation = 0;
                MaxElevation = 0;
                return false;
            }
            return false;
        }
    }
}
