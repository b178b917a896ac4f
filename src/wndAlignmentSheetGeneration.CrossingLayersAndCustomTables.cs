/*
 * Sizes sheet match lines from the chosen map frame and scale, and builds the editor tabs for
 * crossing layers and custom summary tables. CalculateLinearUnitsPerSheet reads the map frame
 * bounds and page size on the ArcGIS worker thread and stores them in shared fields. It then turns
 * frame width minus two match-line widths into ground units per sheet. CalculateSetMatchLine works
 * the other way, turning units per sheet into a match-line width, and returns early until those
 * frame fields are non-zero. Both pass a min/max range to AnimateInOrOut and then enable or
 * disable cmdGenerateTiles from lblUnacceptableNotice. AddNewCrossingLayerX and AddNewCustomTableX
 * each create a user control, fill its combos from the active map, restore saved settings and add
 * it as a page to npCrossingLayers or npSummaryTables.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using System.Reflection.PortableExecutable;
using DevExpress.Xpf.WindowsUI;
using System.ComponentModel.Design;
using ArcGIS.Core.Data;
using System.Threading;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;



namespace LightningNexGen
{
    public partial class wndAlignmentSheetGeneration : ThemedWindow
    {

        /// <summary>
        /// Derives the match-line width from the wanted ground length per sheet. For example, with
        /// a feet project at scale 1200, each page unit covers 1200/12 = 100 ft, so 1000 linear
        /// units per sheet use 10 page units. With a frame 11 wide, each match line is then (11 -
        /// 10) * 0.5 = 0.5. Every exception is swallowed, so on failure the controls simply keep
        /// their old values.
        /// </summary>
        private void CalculateSetMatchLine()
        {
            try
            {
                // Nothing can be computed without a scale and a measured frame, and the frame
                // fields are only set by CalculateLinearUnitsPerSheet.
                if(cboScale.SelectedIndex == -1 || dDataFrameWidth == 0 || dDataFrameHeight == 0) { return; }
                typeScale oTS =  (typeScale)cboScale.SelectedItem;
                int ilinearUnits = 0;
                double dDataFrameUnits = 0;
                double Total = 0;
                int linearUnitsSheet = 0;
                const double inchesPerFoot = 12.0;
                const double minMatchLineWidth = 0.01;
                double dMinMatchLineWidth = 0;
                double dMaxMatchLineWidth = 0;
                double dMatchLineWidth = 0;

                if (dDataFrameWidth > 0)
                {

                    dDataFrameUnits = dDataFrameWidth;


                    // The scale value is divided down to ground units per page unit, rounded to
                    // the nearest integer. 1000/12 = 83.33 gives 83. A feet scale of 6 or less, or
                    // a metric scale of 50 or less, rounds to 0.
                    ilinearUnits = oTS.Scale;

                    linearUnitsSheet = System.Convert.ToInt32(numLinearUnitsPerSheet.Value);
                    if (!bMetricProjectUnits) // Project CS is U.S. Foot/Survey Foot
                    {
                        // set match units to Feet            
                        ilinearUnits = (int)Math.Round(ilinearUnits / inchesPerFoot);
                    }
                    else
                    {
                        // set match units to Meters

                        ilinearUnits = (int)Math.Round(ilinearUnits / 100.0);
                    }
                    // If ilinearUnits rounded to 0, this division yields infinity rather than
                    // throwing. The later decimal cast of Total then throws OverflowException,
                    // which the outer catch swallows, skipping the rest of the method.
                    Total = (linearUnitsSheet / (double)ilinearUnits);
                      // dPageUnitsUsed is the frame width taken up by one sheet's ground length.
                      // The remainder is split equally between the two match lines, so a sheet
                      // longer than the frame gives a negative width.
                      double dPageUnitsUsed = Conversion.Val(Total);
                    //...THIS IS WHERE THE ROUNDING HAS AN AFFECT!!!!
                    dMatchLineWidth = (dDataFrameUnits - dPageUnitsUsed) * 0.5;



                    numSetMatchLineWidth.Value = (decimal)Math.Round(dMatchLineWidth, 2);
                    numPageUnitsUsed.Value = (decimal)Math.Round(Total, 2);
                    dMinMatchLineWidth  = minMatchLineWidth;
                    // Capping each match line at 49% of the frame keeps the two together at no
                    // more than 98% of it, so some map always remains.
                    dMaxMatchLineWidth  = dDataFrameUnits * 0.49;
                    object[] args = { dMinMatchLineWidth, dMaxMatchLineWidth};
                    // DynamicInvoke passes the two array items as the delegate's two arguments.
                    // Their count and types must match AnimateInOrOut's signature, or the call
                    // throws at run time.
                    AnimationInOutDelegate animateInOut = new AnimationInOutDelegate(this.AnimateInOrOut);
                    animateInOut.DynamicInvoke(args);
                    // Only the exact value Hidden enables generation. Visible, or Collapsed,
                    // disables it.
                    if(lblUnacceptableNotice.Visibility == Visibility.Hidden)
                    {
                        cmdGenerateTiles.IsEnabled = true;
                    }
                    else
                    {
                        cmdGenerateTiles.IsEnabled = false;
                    }
                    if (dDataFrameHeight > 0)
                    {
                        try
                        {
                            // igrid is the ground distance covered by the frame height. For
                            // example, 100 units per page unit times a height of 8 gives 800.
                            double igrid = ilinearUnits * dDataFrameHeight; ;


                            if (dDataFrameHeight > 0)
                            {
                                // The corridor buffer may be at most 35% of the frame's ground
                                // height, 280 in the example above.
                                numCorridorBuffer.MaxValue =  (decimal)(igrid * 0.35);


                                if (numCorridorBuffer.Value > (decimal)numCorridorBuffer.MaxValue)
                                {
                                    // An out-of-range buffer is reset to 25% of the ground height,
                                    // 200 in the example, rather than to the maximum.
                                    numCorridorBuffer.Value = (decimal)(igrid *= 0.25);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Measures the selected map frame and page, then derives ground units per sheet from the
        /// current match-line width. For example, a frame width of 11 with a match line of 0.5 and
        /// 100 units per page unit gives (11 - 1) * 100 = 1000 units, using 10 page units. As an
        /// async void method its errors are reported here, in a message box, and never reach the
        /// caller.
        /// </summary>
        private async void CalculateLinearUnitsPerSheet()
        {
            try
            {
                if (cboMapFrame.SelectedItem != null)
                {
                    MapFrame mf = ((MyMapFrame)cboMapFrame.SelectedItem).MapFrame;       



                    CIMPage cmpage = null;

                    // GetBounds and GetPage are ArcGIS Pro calls made inside QueuedTask.Run. The
                    // await resumes on the calling context, so the control updates below happen
                    // after the values are read.
                    await QueuedTask.Run(() =>
                    {
                        EnvMapFrame = mf.GetBounds();
                        cmpage = ThisLayout.GetPage();
                    });



                    // The frame and page sizes are stored before the scale check, so
                    // CalculateSetMatchLine can use them even when no scale is selected yet.
                    dDataFrameHeight = EnvMapFrame.Height;
                    dDataFrameWidth = EnvMapFrame.Width;
                    dPageWidth = cmpage.Width;
                    dPageHeight = cmpage.Height;
                    if (cboScale.SelectedIndex == -1) { return; }
                    if (dDataFrameWidth > 0)
                    {
                        int iLinearUnits = ((typeScale)cboScale.SelectedItem). Scale;
                        // Integer division truncates here, while CalculateSetMatchLine rounds. A
                        // scale of 1018 gives 84 here but 85 there, so the two methods can
                        // disagree slightly.
                        if (!bMetricProjectUnits) // Project CS is U.S. Foot/Survey Foot
                        {
                            // set match units to Feet            
                            iLinearUnits /= 12;
                        }
                        else
                        {
                            // set match units to Meters

                            iLinearUnits /= 100 ;
                        }
                       double dLinearUnitsPerSheet = (dDataFrameWidth - (double)numSetMatchLineWidth.Value * 2); // Setmatchline
                        dLinearUnitsPerSheet *= iLinearUnits;
                        // Dividing by iLinearUnits undoes the previous multiplication, so page
                        // units used equals the frame width minus both match lines.
                        double dPageUnitsUsed = Conversion.Val(dLinearUnitsPerSheet / iLinearUnits);
                        numPageUnitsUsed.Value = (decimal)Math.Round(dPageUnitsUsed, 2);
                        numLinearUnitsPerSheet.Value = (decimal)Math.Round(dLinearUnitsPerSheet);
                        double dMinMatchLineWidth = dDataFrameWidth;
                        double dMaxMatchLineWidth = dDataFrameWidth;

                        dMinMatchLineWidth = 0.01;
                        // Same 0.01 to 49% range as CalculateSetMatchLine, so both paths apply
                        // identical limits.
                        dMaxMatchLineWidth  = dDataFrameWidth * 0.49;
                        object[] args = { dMinMatchLineWidth, dMaxMatchLineWidth };
                        AnimationInOutDelegate animateInOut = new AnimationInOutDelegate(this.AnimateInOrOut);
                        animateInOut.DynamicInvoke(args);
                        if (lblUnacceptableNotice.Visibility == Visibility.Hidden)
                        {
                            // Unlike CalculateSetMatchLine, enabling also needs a sheet group
                            // index of 1 or less, and -1 (no selection) counts. Otherwise the
                            // button keeps its current state.
                            if (cboSheetGroup.SelectedIndex <= 1)
                            {
                                cmdGenerateTiles.IsEnabled = true;
                            }
                        }
                        else
                        {
                            cmdGenerateTiles.IsEnabled = false;
                        }
                    }            

                   
                  



                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds a crossing-layer tab. A null layer adds an empty "New Crossing Layer" tab at once
        /// and returns. Otherwise the saved settings are applied to a fresh control first, and the
        /// tab, tagged with cl.LID, is added only after every step succeeds.
        /// </summary>
        public async void AddNewCrossingLayerX(CrossingLayer cl)
        {
            try
            {
                // The child controls get the active map and a back-reference to uc, which they use
                // to list layers and fields and to reach their parent control.
                ucCrossingLayer uc = new ucCrossingLayer();
                uc.pMap = MapView.Active.Map;
                uc.cboLayer.pMap = MapView.Active.Map;
                uc.cmdNewField.map = MapView.Active.Map;
                uc.cboBand.ItemsSource = lstBands;
                uc.cboTextStyle.ItemsSource = Globals.AllTextStyles;
                uc.cboCLType.map = MapView.Active.Map;
                uc.cboCLType.uc = uc;
                uc.cboLayer.pMap = MapView.Active.Map;
                uc.cboLayer.uc = uc;
                uc.cmdNewField.map = MapView.Active.Map;
                uc.cmdNewField.uc = uc;
                uc.cmdRemoveField.uc = uc;
                uc.cboSymbol.ItemsSource = Globals.PointSyms;
                List<string> FieldNames = new List<string>();

                if (cl == null)
                {
                    PageViewItem tabPage = new PageViewItem
                    {
                        Header = new TextBlock
                        {
                            Text = "New Crossing Layer",
                            FontWeight = FontWeights.ExtraBold,
                            FontSize = 12.0
                        }
                    };
                    npCrossingLayers.Items.Add(tabPage);
                    npCrossingLayers.SelectedItem = tabPage;
                    tabPage.IsEnabled = true;
                    tabPage.IsSelected = true;
                    tabPage.Content = uc;
                    tabPage.IsSelected = true;
                    uc.cboSymbol.ItemsSource = Globals.PointSyms;
                    uc.chkDraw.IsChecked = true;
                    return;
                }





                PageViewItem tabPage2 = new PageViewItem
                {
                    Header = new TextBlock
                    {
                        Text = cl.LayerName,
                        FontWeight = FontWeights.Bold,
                        FontSize = 12.0
                    },
                    Tag = cl.LID,
                    Content = uc
                };
                // The units label reuses the window's plural map-unit text.
                uc.lblUnits.Content = lblMapUnitsPlural.Content.ToString() + " of the Centerline";


                uc.CrossingLayer = cl;
                uc.DataContext = cl;


                // Maps the layer type to a combo position: Polygon 0, Polyline 1, Point 2,
                // LineEvent 3, PointEvent 4. Any other type leaves the index unchanged.
                if (cl.thisLayerType == CrossingLayerType.Polygon)
                {
                    uc.cboCLType.SelectedIndex = 0;
                }
                else if (cl.thisLayerType == CrossingLayerType.Polyline)
                {
                    uc.cboCLType.SelectedIndex = 1;
                }
                else if (cl.thisLayerType == CrossingLayerType.Point)
                {
                    uc.cboCLType.SelectedIndex = 2;
                }
                else if (cl.thisLayerType == CrossingLayerType.LineEvent)
                {
                    uc.cboCLType.SelectedIndex = 3;
                }
                else if (cl.thisLayerType == CrossingLayerType.PointEvent)
                {
                    uc.cboCLType.SelectedIndex = 4;
                }
                // EditValue is also set to the enum's numeric value, which overrides the index
                // above only if the two differ.
                uc.cboCLType.EditValue = (int)cl.thisLayerType;
                // DoEvents processes pending window messages, so work triggered by the type change
                // can run before the next setting is applied.
                System.Windows.Forms.Application.DoEvents();
                uc.cboSymbolType.SelectedIndex = (int)cl.thisSymbolType;
                uc.numScanOffset.EditValue = cl.Offset;
                GlobalFunctions.SelectItemInBandDropDownByName(uc.cboBand, cl.BandName);
                GlobalFunctions.SelectItemInTextStylesDropDownByTSYMID(uc.cboTextStyle, cl.TextStyle.TSYMID);


                if (!string.IsNullOrEmpty(cl.LayerName))
                {
                    try
                    {
                        // Selecting by name gives index -1 when the saved layer is not in the
                        // list, and then no fields are restored.
                        uc.cboLayer.SelectedItem = cl.LayerName;
                        System.Windows.Forms.Application.DoEvents();
                        if (uc.cboLayer.SelectedIndex > -1)
                        {
                            FeatureLayer pFL = null;
                            string FLName = uc.cboLayer.SelectedItem.ToString();
                            pFL = GlobalFunctions.FindLayerByName(MapView.Active.Map, FLName);
                            System.Windows.Forms.Application.DoEvents();
                            if (pFL != null)
                            {
                                FieldNames = new List<string>();
                                if((pFL is not null))
                                {
                                    FieldNames = await GlobalFunctions.populateFieldListAsync(pFL);
                                }
                               
                                System.Windows.Forms.Application.DoEvents();
                                // Field restore goes ahead for any field list, including an empty
                                // one.
                                if (FieldNames.Count > -1)
                                {
                                    // The prefix, suffix and newline lists are read in parallel
                                    // with lstDescriptionFields at the same index. If any is
                                    // shorter, an exception skips the station combos through the
                                    // catch below.
                                    for (int fi = 0, loopTo = cl.lstDescriptionFields.Count - 1; fi <= loopTo; fi++)
                                    {
                                        string f = cl.lstDescriptionFields[fi];
                                        string Pre = cl.lstPrefixes[fi].ToString();
                                        string Post = cl.lstSuffixes[fi].ToString();
                                        bool nl = cl.lstNewLines[fi];
                                        GlobalFunctions.LoadFields(uc, f.ToString(), Pre, Post, nl, FieldNames);
                                    }
                                    // The list is sorted after LoadFields uses it, so only the
                                    // combos below see alphabetical order.
                                    FieldNames.Sort();
                                    foreach (string s in FieldNames)
                                    {
                                        uc.cboRouteEventID.Items.Add(s);
                                        uc.cboBeginStation.Items.Add(s);
                                        uc.cboBeginSlopeStation.Items.Add(s);
                                        uc.cboBeginEQStation.Items.Add(s);
                                        uc.cboEndStation.Items.Add(s);
                                        uc.cboEndSlopeStation.Items.Add(s);
                                        uc.cboEndEQStation.Items.Add(s);
                                    }

                               
                                    System.Windows.Forms.Application.DoEvents();

                                    // Each saved field name is selected only if present, so a
                                    // renamed or removed field leaves its combo without a
                                    // selection rather than clearing a default.
                                    if (uc.cboRouteEventID.Items.IndexOf(cl.RouteEventID) > -1)
                                    {
                                        uc.cboRouteEventID.SelectedIndex = uc.cboRouteEventID.Items.IndexOf(cl.RouteEventID);
                                    }

                                    if (uc.cboBeginStation.Items.IndexOf(cl.BeginMeasure) > -1)
                                    {
                                        uc.cboBeginStation.SelectedIndex = uc.cboBeginStation.Items.IndexOf(cl.BeginMeasure);
                                    }

                                    if (uc.cboBeginSlopeStation.Items.IndexOf(cl.SlopeStation1) > -1)
                                    {
                                        uc.cboBeginSlopeStation.SelectedIndex = uc.cboBeginSlopeStation.Items.IndexOf(cl.SlopeStation1);
                                    }

                                    if (uc.cboBeginEQStation.Items.IndexOf(cl.EQStation1) > -1)
                                    {
                                        uc.cboBeginEQStation.SelectedIndex = uc.cboBeginEQStation.Items.IndexOf(cl.EQStation1);
                                    }


                                    if (uc.cboEndStation.Items.IndexOf(cl.EndMeasure) > -1)
                                    {
                                        uc.cboEndStation.SelectedIndex = uc.cboEndStation.Items.IndexOf(cl.EndMeasure);
                                    }

                                    if (uc.cboEndSlopeStation.Items.IndexOf(cl.SlopeStation2) > -1)
                                    {
                                        uc.cboEndSlopeStation.SelectedIndex = uc.cboEndSlopeStation.Items.IndexOf(cl.SlopeStation2);
                                    }

                                    if (uc.cboEndEQStation.Items.IndexOf(cl.EQStation2) > -1)
                                    {
                                        uc.cboEndEQStation.SelectedIndex = uc.cboEndEQStation.Items.IndexOf(cl.EQStation2);
                                    }

                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while restoring fields is only logged. The method goes on to
                        // the symbol settings and still adds the tab.
                        Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(System.Reflection.MethodBase.GetCurrentMethod()) + ": " + ex.Message);
                    }
                }


                try
                {
                    uc.chkDogLegs.IsChecked = cl.DogLegs;
                    // A null SymbolKey throws here, which the catch below reports, and then the
                    // tab is never added.
                    if (cl.SymbolKey.Length > 0)
                    {
                        GlobalFunctions.SelectItemInPointSymbolDropDown(uc.cboSymbol, cl.SymbolKey);
                    }



                    // For event layers the combos are filled from the synchronous field list and
                    // the six station fields are set directly. IndexOf returns -1 for a missing
                    // name, which leaves that combo without a selection.
                    if (cl.thisLayerType == CrossingLayerType.LineEvent || cl.thisLayerType == CrossingLayerType.PointEvent)  // it's a line event.
                    {
                        FeatureLayer pFL = null;
                        pFL =  GlobalFunctions.FindLayerByName(MapView.Active.Map, cl.LayerName);
                        if (pFL != null)
                        {
                            FieldNames =  GlobalFunctions.populateFieldList(pFL);
                            FieldNames.Sort();
                            foreach (string s in FieldNames)
                            {
                                uc.cboRouteEventID.Items.Add(s);
                                uc.cboBeginStation.Items.Add(s);
                                uc.cboBeginSlopeStation.Items.Add(s);
                                uc.cboBeginEQStation.Items.Add(s);
                                uc.cboEndStation.Items.Add(s);
                                uc.cboEndSlopeStation.Items.Add(s);
                                uc.cboEndEQStation.Items.Add(s);
                            }
                        }

                        uc.cboBeginStation.SelectedIndex = uc.cboBeginStation.Items.IndexOf(cl.BeginMeasure);

                        uc.cboEndStation.SelectedIndex = uc.cboEndStation.Items.IndexOf(cl.EndMeasure);

                        uc.cboBeginSlopeStation.SelectedIndex = uc.cboBeginSlopeStation.Items.IndexOf(cl.SlopeStation1);

                        uc.cboEndSlopeStation.SelectedIndex = uc.cboEndSlopeStation.Items.IndexOf(cl.SlopeStation2);

                        uc.cboBeginEQStation.SelectedIndex = uc.cboBeginEQStation.Items.IndexOf(cl.EQStation1);

                        uc.cboEndEQStation.SelectedIndex = uc.cboEndEQStation.Items.IndexOf(cl.EQStation2);
                    }



                    // The tab is added and brought into view only after all settings above have
                    // been applied.
                    npCrossingLayers.Items.Add(tabPage2);
                    npCrossingLayers.SelectedItem = tabPage2;
                    npCrossingLayers.BringIntoView();
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error creating crossing layer: " + ex.Message);
                    System.Windows.MessageBox.Show("Error Adding Crossing Layer: " + ex.Message);
                }



            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error creating crossing layer: " + ex.Message);
                System.Windows.MessageBox.Show("Error Adding Crossing Layer: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a summary-table tab from saved settings. The order matters: the table combos are
        /// filled and selected, then the fields of MapTable are loaded, and only then can the key,
        /// station, route and sort fields be matched by name. Any name not found gets index -1,
        /// meaning no selection.
        /// </summary>
        public void AddNewCustomTableX(string MapTable, string CustomTable, bool Visible, bool AddKeyField, string KeyField, bool KeyAlphabetic, string RouteIDField, string BegStaField, string EndStaField, bool Sort, string SortByField, bool Unique, List<string> lstFieldToField)
        {
            try
            {
                ucCustomTable uc = new ucCustomTable();
                uc.ThisLayout = ThisLayout;
                uc.ThisMap = MapView.Active.Map;


                // Collects the names of the map's standalone tables, sorted alphabetically, for
                // the map-table combo.
                var standaloneTables = MapView.Active.Map.GetStandaloneTablesAsFlattenedList().ToList();
                List<string> MapStandaloneTables  = new List<string>();
                if (standaloneTables.Count > 0)
                {
                    foreach (StandaloneTable t in standaloneTables) { MapStandaloneTables.Add(t.Name); }
                    if (MapStandaloneTables.Count > 0) { MapStandaloneTables.Sort(); }
                }

                PageViewItem tabPage = null;
                try
                {





                    uc.PopulateTables(ThisLayout);

                    System.Windows.Forms.Application.DoEvents();
                    // The combo is cleared before refilling, so repeated loads do not duplicate
                    // names.
                    uc.cboMapTables.Items.Clear();
                    foreach (string s in MapStandaloneTables)
                    {
                        uc.cboMapTables.Items.Add(s);
                    }
                    System.Windows.Forms.Application.DoEvents();
                    uc.cboMapTables.SelectedIndex = uc.cboMapTables.Items.IndexOf(MapTable);
                    System.Windows.Forms.Application.DoEvents();
                    uc.cboTemplateTables.SelectedIndex = uc.cboTemplateTables.Items.IndexOf(CustomTable);
                    System.Windows.Forms.Application.DoEvents();
                    //setup fields
                    uc.populateFields(MapTable);
                    System.Windows.Forms.Application.DoEvents();
                    uc.chkAddKeyField.IsChecked = AddKeyField;
                    System.Windows.Forms.Application.DoEvents();
                    // Each Sleep blocks the calling thread between steps, after DoEvents has
                    // processed pending messages. The six pauses add 200 + 5 * 100 = 700 ms to
                    // every table load.
                    Thread.Sleep(200);
                    uc.cboLayoutKeyField.SelectedIndex = uc.cboLayoutKeyField.Items.IndexOf(KeyField);
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    uc.cboFromStation.SelectedIndex = uc.cboFromStation.Items.IndexOf(BegStaField);
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    uc.cboToStation.SelectedIndex = uc.cboToStation.Items.IndexOf(EndStaField);
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    uc.cboRouteID.SelectedIndex = uc.cboRouteID.Items.IndexOf(RouteIDField);
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    uc.chkLabelField.IsChecked = Unique;
                    uc.chkSortField.IsChecked = Sort;


                    uc.cboSortField.SelectedIndex = uc.cboSortField.Items.IndexOf(SortByField);
                    System.Windows.Forms.Application.DoEvents();
                    Thread.Sleep(100);
                    uc.radAlphabeticKey.IsChecked = KeyAlphabetic;
                    System.Windows.Forms.Application.DoEvents();
                    // A null mapping list loads no field mappings.
                    if ((lstFieldToField != null))
                    {
                        //  load in all field mappings
                        foreach (string fi in lstFieldToField)
                        {
                            // Each entry is "source|destination|flag". An entry with fewer than
                            // three parts throws, and the catch below logs it and stops loading
                            // the remaining mappings.
                            string s = fi.Split("|")[0];
                            string d = fi.Split("|")[1];
                            bool c = GlobalFunctions.boolfromstr(fi.Split("|")[2]);
                            uc.AddFieldToFieldX(s, d, c);
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Loading errors are only logged, and the tab is still created with whatever
                    // was restored.
                    Globals.ProgressBox.WriteLine("loading error:  " + ex.Message);
                }

                // The header shows the map table name. Unlike crossing-layer tabs, this page gets
                // no Tag and is not selected.
                tabPage = new PageViewItem
                {
                    Header = new TextBlock
                    {
                        Text = MapTable,
                        FontWeight = FontWeights.Bold,
                        FontSize = 12.0
                    },
                    Content = uc
                };


                npSummaryTables.Items.Add(tabPage);
                Globals.ProgressBox.WriteLine("Completed loading Summary itm " + MapTable + ".");

            }
            catch (Exception ex)
            {

                // Only failures outside the loading block, such as having no active map view,
                // reach this message.
                System.Windows.MessageBox.Show("Error Creating New Crossing Layer " + ex.Message);

            }


        }




    }
}
