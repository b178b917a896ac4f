using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.WindowsUI;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
using System.Windows.Controls.Primitives;
using MessageBox = ArcGIS.Desktop.Framework.Dialogs.MessageBox;

#nullable disable

namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        // The Big Export - generate the sheets.
        public async void BeginExportAsync(wndAlignmentSheetGeneration MainForm, 
            ObservableCollection<TextStyle> lstTextStyles, 
            CancelableProgressorSource cps, 
            ProgressDialog pProgress)
        {
            // The output folder is read once, before any work. Each page's PDF and PAGX paths are
            // built from it at the end of that page's drawing step, and it is the folder the shell
            // is asked to open when the run finishes.
            string outputLocation = MainForm.txtOutputFolder.Text;
            

            // Get the program startup time.
            DateTime StartTime = DateTime.Now;
            // Both timestamps are reused. StartTime is replaced by the license-check start below.
            // FinishTime serves first as the polling clock in the license wait, and then as the
            // end time of the page loop.
            DateTime FinishTime = DateTime.Now;


            // One try wraps the entire run. Any exception that no inner block handles ends at the
            // message at the bottom instead of escaping an async void method, where no caller
            // could observe it. Examples are a cast of an indeterminate check box to bool and a
            // missing combo selection.
            try
            {
                // check license
                DateTime sttime = DateTime.Now;
                // The license wait only happens for non-cloud licensing. When the local license
                // helper is not running, it is started and then polled until it reports running or
                // until ten seconds have passed since sttime.
                cps.Progressor.Message = "Checking License...";
                if (Properties.Settings.Default.LicenseType != "Cloud")
                {
                    if (!GlobalFunctions.IsLicenseAppRunning())
                    {
                        try
                        {
                            // A failure to start the helper ends the run with an error message.
                            // The method returns before the progress dialog is ever shown.
                            GlobalFunctions.StartLPLH();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("There was an error attempting to start LNX Server Licensing.  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // The fixed two-second pause gives the helper time to come up before
                        // polling begins. No await has happened yet, so Thread.Sleep blocks the
                        // thread that called this method.
                        Thread.Sleep(2000);
                        // Polling every 100 ms, the loop leaves as soon as the helper is up or
                        // once ten seconds have elapsed since sttime. Because sttime was taken
                        // before the start call and the two-second pause, the polling itself gets
                        // about eight seconds. Either way execution continues: the extension-state
                        // check further down is what stops a run whose license is not active.
                        do
                        {
                            if (GlobalFunctions.IsLicenseAppRunning())
                            {
                                break;
                            }
                            Thread.Sleep(100);
                            // FinishTime is borrowed here as the polling clock; it is assigned
                            // again after the page loop.
                            FinishTime = DateTime.Now;
                            TimeSpan Ttime = FinishTime.Subtract(sttime);
                            if (Ttime.TotalSeconds >= 10)
                            {
                                break;
                            }
                        } while (GlobalFunctions.IsLicenseAppRunning() == false);
                    }

                }
                // Progress is reset and the dialog shown only after the license wait, so a failure
                // to start the helper never shows the dialog at all.
                cps.Progressor.Message = "Initializing...";
                cps.Progressor.Value = 0;
                pProgress.Show();
                // StartTime takes the moment the license check began, so the elapsed time computed
                // just below includes the license wait.
                StartTime = sttime;
                
                // v2025.02.11 - check for lost license before proceeding.
                if (LightningNexGenModule.Current.State == ArcGIS.Desktop.Framework.Contracts.ExtensionState.Disabled)
                {
                    // A disabled module state means the extension has no active license. The run
                    // stops here with a message box and a progress log line.
                    MessageBox.Show("Lightning NexGen has lost its license.  Please check that the license is enabled, or check with your license administrator.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                    Globals.ProgressBox.WriteLine("Lightning NexGen has lost its license.", false);
                    return;
                }

                // lstPages holds page numbers, not list positions. Each entry is matched against
                // Tile.iPage in the loop, so selecting pages 2 and 5 draws only those two tiles,
                // in the order the list gives them.
                List<int> lstPages = MainForm.lstPages;
                // Publishes the form's text styles globally for the drawing helpers; the
                // lstTextStyles parameter is passed separately to the band routines.
                Globals.AllTextStyles =(ObservableCollection<TextStyle>) MainForm.lstbxTextStylesList.ItemsSource;
                // Collects the output file name of each PDF that exported without an exception, in
                // page order. This list is the input for the merge at the end.
                List<string> lstPDFs = new List<string>();



                // Cross sections come from the grid's bound collection. It may be null or empty,
                // and each cross-section step below checks both before using it.
                var CrossSections = (ObservableCollection<CrossSection>)MainForm.GridViewCrossSections.ItemsSource;
                DateTime firsttime = DateTime.Now;
                // Elapsed time so far, measured from the license-check start. Minutes and Seconds
                // are TimeSpan components, not totals.
                TimeSpan totaltime = DateTime.Now.Subtract(StartTime);
                string TimeElapsed = "";
                if (totaltime.Hours > 0)
                {
                    TimeElapsed = totaltime.Hours.ToString() + " Hours, ";
                }
                else
                {
                    TimeElapsed = "";
                }
                // The hour part appears only when nonzero. For example, 1 h 2 min 3 s gives "1
                // Hours, 2 Minutes, 3 Seconds", while 0 h 4 min 5 s gives "4 Minutes, 5 Seconds".
                string timeelapsed = $"{TimeElapsed}{totaltime.Minutes} Minutes, {totaltime.Seconds} Seconds";
                cps.Progressor.Status = "Initializing Sheet Generation...";
                Globals.ProgressBox.WriteLine($"Initializing Sheet Generation...", false);
                // Cancellation is polled between steps throughout the method rather than passed
                // into one long operation. A return like this one ends the method at once,
                // skipping the closing messages and the progress dialog handling at the bottom.
                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                {
                    return;
                }

                // dUnitConvert is the number of small units per map unit (12 inches per foot, 100
                // centimeters per meter) and is handed to DrawMatchLines. sUnits is a class field
                // read by the label, cross-section, DOC, profile and event band routines. A unit
                // that is neither feet nor meters leaves dUnitConvert at 12 and sUnits at whatever
                // value it already held.
                double dUnitConvert = 12; // Assume US Foot
                if(MainForm.ShtGen.MyGroup.Unit.Name == ArcGIS.Core.Geometry.LinearUnit.Feet.Name)
                {
                    dUnitConvert = 12; // US survey feet, base used to adjust auto cross-sections stations.
                    sUnits = "US";
                }
                else if(MainForm.ShtGen.MyGroup.Unit.Name == ArcGIS.Core.Geometry.LinearUnit.Meters.Name)
                {
                    dUnitConvert = 100; // Metric unit is cm, base used to adjust auto cross-sections stations.
                    sUnits = "METRIC";
                }

                // The station format is a .NET numeric format string. It is applied through
                // double.ToString to the tile's begin and end equation stations and passed to each
                // band routine.
                string formatStation = MainForm.LNXProj.StationFormat;

                // Each (bool) cast of a nullable IsChecked throws if its check box is in the
                // indeterminate state. Such an exception reaches the outer catch and ends the run.
                bool bDrawCrossSectionsBand = (bool)MainForm.chkDrawCrossSections.IsChecked;
                bool bDrawPIBand = (bool)MainForm.chkDrawPIs.IsChecked;
                bool bDrawProfileBand = (bool)MainForm.chkProfDrawProfile.IsChecked;
                bool bDrawOwnershipBand = (bool)MainForm.chkDrawOwnership.IsChecked;
                bool bDrawOwnershipTable = (bool)MainForm.chkDrawOwnershipTable.IsChecked;
                bool bDrawMaterialsBand = (bool)MainForm.chkDrawMaterials.IsChecked;
                bool bDrawBOM = (bool)MainForm.chkBOMTable.IsChecked;

                List<genGraphBand> lstGraphBands = new List<genGraphBand>();
                List<DXTabItem> graphUserBandList = [];

                // Key map options are captured once here and passed to DrawKeyMap for every page.
                // The three radio flags go in as zoomOutByPercentage, zoomToConstantScale and
                // zoomToFullExtent, with ZoomPercent and Scale as the numbers that go with them.
                bool bDrawKeyMap = (bool)MainForm.chkDrawOverviewMap.IsChecked;
                bool rotateKeyMap = (bool)MainForm.chkRotateMap.IsChecked;
                var clrInactive = MainForm.clrInactiveTile.Color;
                var clrActive = MainForm.clrActiveTile.Color;
                var zoomOutByPercentage = (bool)MainForm.radKeyMapZoomPercentage.IsChecked;
                var zoomToConstantScale = (bool)MainForm.radKeyMapConstantScale.IsChecked;
                var zoomToFullExtent = (bool)MainForm.radKeyMapExtentOfCenterline.IsChecked;
                var bDrawInactiveTiles = (bool)MainForm.chkDrawInactiveTiles.IsChecked;
                int ZoomPercent = (int)MainForm.numKeyMapZoomOutBy.Value;
                int Scale = (int)MainForm.numKeyMapScale.Value;
                // rightToLeft reverses the sheet direction. It turns the plan-view camera a half
                // turn, swaps previous and next match-line references, selects the RTL ownership,
                // polygon and linear event routines, and is passed on to the other band routines.
                bool rightToLeft = (bool)MainForm.chkRightToLeft.IsChecked;

                //  North Arrow Options
                bool bDrawNorthArrow = (bool)MainForm.chkDrawNorthArrow.IsChecked;
                int bGraphBandEventCount = MainForm.tcGraphEventBands.Items.Count;
                // True when the user event band tab control has any tabs. The selected ones are
                // collected below.
                bool bGraphUserBandEventCount = MainForm.tcUserEventBands.Items.Count > 0;
                
                // Match Line Settings
                bool bDrawMatchLines = (bool)MainForm.chkDrawMatchLines.IsChecked;
                bool bDrawMatchLineText = (bool)MainForm.chkDrawMLText.IsChecked;
                bool bDrawRefPage = (bool)MainForm.chkDrawMLPageReference.IsChecked;
                bool bDrawRefPageNewLine = (bool)MainForm.chkDrawMLPageReferenceOutside.IsChecked;
                // Match-line text settings are captured once for the run and passed to
                // DrawMatchLines on every page.
                double dShiftMLText = (double)MainForm.numMLOffsetTextBy.Value;
                bool MLoffset = (bool)MainForm.chkMLOffset.IsChecked;
                // Convert.ToInt32 rounds half to even, so an offset percentage of 2.5 becomes 2
                // and 3.5 becomes 4.
                int MLoffsetPercentage = Convert.ToInt32(MainForm.numMLOffsetLinesBy.Value);
                bool drawMLTextSheetTable = (bool)MainForm.chkMLFieldFromSheetTable.IsChecked;
                bool drawMLPerpendicular = (bool)MainForm.chkMLPerpendicular.IsChecked;
                // The sheet-table field for match-line reference text stays empty when no field is
                // chosen. An empty field skips the Sheet table lookup on every page.
                string mlSheetField = "";
                if(MainForm.cboMLSheetFields.SelectedIndex > -1)
                {
                    mlSheetField = MainForm.cboMLSheetFields.SelectedItem.ToString();
                }
                // When the text offset box is off, the shift is forced to zero, so DrawMatchLines
                // receives 0 rather than the number still shown in the numeric box.
                if ((bool)MainForm.chkMLTextOffset.IsChecked == false)
                {
                    dShiftMLText = 0;
                }
                // Placements are added in Top, Middle, Bottom order for whichever boxes are
                // checked. With none checked, DrawMatchLines receives an empty list.
                List<MatchLinePlacement> matchLinePlacements = new List<MatchLinePlacement>();
                if ((bool)MainForm.chkMLTextAtTop.IsChecked)
                {
                    matchLinePlacements.Add(MatchLinePlacement.Top);
                }
                if ((bool)MainForm.chkMLTextAtCenter.IsChecked)
                {
                    matchLinePlacements.Add(MatchLinePlacement.Middle);
                }
                if ((bool)MainForm.chkMLTextAtBottom.IsChecked)
                {
                    matchLinePlacements.Add(MatchLinePlacement.Bottom);
                }
                // The group type, like ATYPE, is handed straight to PrepareData for every page.
                Globals.GroupType GTYPE = MainForm.ShtGen.MyGroup.GTYPE;
                var FeatureTables = new List<DataTable>();
                // The three route polylines (horizontal, slope and equation) travel unchanged,
                // together with AID, to the label, cross-section, profile and graph band routines.
                // AID also keys the PI query below.
                Polyline pRouteHorizontal = MainForm.pRouteHorizontal;
                Polyline pRouteSlope = MainForm.pRouteSlope;
                Polyline pRouteEquation = MainForm.pRouteEquation;
                int AID = MainForm.AID;
                int ProjID = MainForm.ProjID;

                // Profile grid and labeling settings are read once for the run and passed to
                // DrawProfile for every page.
                bool bConstantRange = (bool)MainForm.chkProfConstantRange.IsChecked;
                bool drawSurfaceLabelsHorizontally = (bool)MainForm.chkHorizontalProfileLabels.IsChecked;
                bool drawSurfaceLabelArrows = (bool)MainForm.chkProfileLeaderLineArrow.IsChecked;
                double dBottomElevationValue = (double)MainForm.numProfBottomValue.Value;
                double iHorizSpacing = (double)MainForm.numProfSpacingMajorHorizontalLines.Value;
                double dVerticalSpacing = (double)MainForm.numProfSpacingVerticalLines.Value;
                int iVerticalScale = (int)MainForm.numProfVerticalScale.Value; // Vertical exaggeration scale.
                int iDecPlaces = (int)MainForm.numElevationDecimalPlaces.Value;
                double crossSectionGraphOffset = (double)MainForm.numCrossSectGraphOffset.Value;
                double profileOffsetGapPercentage = (double)MainForm.numProfOffset.Value;
                int iMinorVerticalLines = (int)MainForm.numProfMinorVerticalLines.Value;
                int iMinorHorizontalLines = (int)MainForm.numProfMinorHorizontalLines.Value;
                bool bFlipData = (bool)MainForm.chkProfFlipData.IsChecked;
                // An unchecked Show box switches minor grid lines off by setting their count to
                // zero. Otherwise the count from the numeric box is kept.
                if((bool)MainForm.chkProfShowMinorHorizLines.IsChecked == false)
                {
                    iMinorHorizontalLines = 0;
                }
                if((bool)MainForm.chkProfShowMinorVerticalLines.IsChecked == false)
                {
                    iMinorVerticalLines = 0;
                }
                double csHorizontalExaggeration = (double)MainForm.numCrossSectExaggeration.Value;
                bool useSingleQuoteInOnwership = (bool)MainForm.chkOwnershipUseSingleQuote.IsChecked;
                TextStyle tsMatchLine = (TextStyle)MainForm.cboTextStyleMatchLines.SelectedItem;
                var pElevationLabelsTextStyle = (TextStyle)MainForm.cboTextStyleElevations.SelectedItem;
                // iScale is the group scale. It becomes the plan-view camera scale on every page
                // and is passed to DrawMatchLines.
                int iScale = MainForm.ShtGen.MyGroup.GroupScale;
                string sApprovedBy = MainForm.txtApprovedBy.Text;
                string sCheckedBy = MainForm.txtCheckedBy.Text;
                string sDrawnBy = MainForm.txtDrawnBy.Text;
                string sClientName = MainForm.txtClientName.Text;
                string sCompanyName = MainForm.txtCompanyName.Text;
                string sProjectName = MainForm.txtProjectName.Text;
                // ToShortDateString uses the current culture, so the same date prints differently
                // on machines with different regional settings.
                string sDateApproved = MainForm.dateApproved.DateTime.ToShortDateString();
                string sDateChecked = MainForm.dateChecked.DateTime.ToShortDateString();
                string sDateDrawn = MainForm.dateDrawn.DateTime.ToShortDateString();
                // path_pdf and path_pagx are assigned at the end of each page's drawing lambda and
                // read afterward by the PAGX and PDF exports. They only hold this page's paths
                // once that lambda has finished.
                string path_pdf;
                string path_pagx;
                var ATYPE = MainForm.ATYPE;
                var GroupID = MainForm.ShtGen.MyGroup.GroupID;
                path_pagx = path_pdf = "";
                Group MyGroup = MainForm.ShtGen.MyGroup;
                int GroupScale = MyGroup.GroupScale;
                var Unit = MyGroup.Unit;
                Envelope EnvMapFrame = MainForm.EnvMapFrame;
                // These casts need selections in the map frame, template and map combos. A missing
                // selection throws and ends the run through the outer catch.
                var OriginalMapFrameName = ((MyMapFrame)MainForm.cboMapFrame.SelectedItem).Name;
                LayoutProjectItem Layout_Item = ((MyLayoutPrjItem)MainForm.cboTemplatePane.SelectedItem).LayoutProjectItem;
                MapProjectItem Map_Item = ((MyMapPrjItem)MainForm.cboMapItem.SelectedItem).MapProjectItem;
                MapFrame MapFrame_ = ((MyMapFrame)MainForm.cboMapFrame.SelectedItem).MapFrame;
                string KeyMapFrameName = "";
                // The key map frame name is only looked up when the key map is on, and then it
                // needs a selection in cboKeyMapFrame.
                if (bDrawKeyMap) 
                {
                    KeyMapFrameName = ((MyMapFrame)MainForm.cboKeyMapFrame.SelectedItem).MapFrame.Name;
                }
                // These locals are written inside QueuedTask lambdas and read by later steps. Map_
                // and Layout_ are set when the camera is placed, newlyt when the template layout
                // is copied, and KeyMap_ when the key map is drawn.
                Layout Layout_ = null;
                Map Map_ = null;
                Layout newlyt = null;
                MapProjectItem KeyMap_Item = null;
                MapFrame KeyMapFrame_ = null;
                Map KeyMap_ = null;
                
                // A user event band tab counts as selected when the CheckEdit at position 0 of its
                // header StackPanel is checked. A header built any other way throws on the casts.
                if (bGraphUserBandEventCount)
                {
                    foreach (DXTabItem xTI in MainForm.tcUserEventBands.Items)
                    {
                        bool selectedTab = (bool)((CheckEdit)((StackPanel)xTI.Header).Children[0]).IsChecked;
                        if (selectedTab)
                        {
                            graphUserBandList.Add(xTI);
                        }
                    }
                }
                // The north arrow style stays null when nothing is selected. The north arrow step
                // reads its SymbolKey, so drawing a north arrow needs a selection here.
                SymbolBox MyNorthArrowStyle = null;
                if(MainForm.cboNorthArrowItem.SelectedIndex > -1)
                {
                    MyNorthArrowStyle = (SymbolBox)MainForm.cboNorthArrowItem.SelectedItem;
                }
                else
                {
                    MyNorthArrowStyle = null;
                }
                // Sizes are held as int? and cast back to int when DrawNorthArrow is called.
                int? iNorthArrowSize = (int)MainForm.numNorthArrowSize.Value;
                int? iNorthArrowHaloSize = (int)MainForm.numNorthArrowHaloSize.Value;

                double dOffsetX = (double)MainForm.numOffsetX.Value;
                double dOffsetY = (double)MainForm.numOffsetY.Value;
                var colorNA = MainForm.clrNorthArrow.Color;
                var haloNA = MainForm.clrNorthArrowHalo.Color;
                // The north arrow anchor is an offset inward from one corner of the map frame
                // envelope. For Top-Right with XMax 10, YMax 8 and offsets 0.5 and 0.25, the point
                // is (9.5, 7.75). Docking text other than the four cases leaves the point at (0,
                // 0). An exception, such as one from a null EnvMapFrame, is swallowed with the
                // same result.
                Coordinate2D coordsNA = new Coordinate2D();
                try
                {
                    switch (MainForm.cboNorthArrowDocking.Text)
                    {
                        case "Top-Right":
                            coordsNA.X = EnvMapFrame.XMax - dOffsetX;
                            coordsNA.Y = EnvMapFrame.YMax - dOffsetY;
                            break;
                        case "Top-Left":
                            coordsNA.X = EnvMapFrame.XMin + dOffsetX;
                            coordsNA.Y = EnvMapFrame.YMax - dOffsetY;
                            break;
                        case "Bottom-Right":
                            coordsNA.X = EnvMapFrame.XMax - dOffsetX;
                            coordsNA.Y = EnvMapFrame.YMin + dOffsetY;
                            break;
                        case "Bottom-Left":
                            coordsNA.X = EnvMapFrame.XMin + dOffsetX;
                            coordsNA.Y = EnvMapFrame.YMin + dOffsetY;
                            break;
                    }
                }
                catch (Exception ex)
                {

                }
                
                
                
                // iCurrent counts processed pages from 1 for the "n of m" messages. iTotalPages is
                // the group's full tile count, not the number of selected pages; page-of-total
                // text, the last-sheet test and match-line neighbors are measured against it.
                int iCurrent = 1;
                int iTotalPages = MainForm.ShtGen.MyGroup.pTiles.Count;
                string sCrossSectionBand = "";

                string sPageNumberText = "";

                // Band names come from the selected Band items and name the layout elements to
                // find on each copied layout. An empty string means no band was selected in that
                // combo.
                if(MainForm.cboCrossSectionBand.SelectedIndex > -1)
                {
                    sCrossSectionBand = ((Band)MainForm.cboCrossSectionBand.SelectedItem).BandName;
                }
                string sPIBand = "";
                if(MainForm.cboStationBand.SelectedIndex > -1)
                {
                    sPIBand = ((Band)MainForm.cboStationBand.SelectedItem).BandName;
                }
                string sProfileBand = "";
                if(MainForm.cboProfileBand.SelectedIndex > -1)
                {
                    sProfileBand = ((Band)MainForm.cboProfileBand.SelectedItem).BandName;
                }
                string sDOCBand = "";
                if(MainForm.cboDOCBand.SelectedIndex > -1)
                {
                    sDOCBand = ((Band)MainForm.cboDOCBand.SelectedItem).BandName;
                }

                string sOwnershipBand = "";
                if(MainForm.cboOwnershipBand.SelectedIndex > -1)
                {
                    sOwnershipBand = ((Band)MainForm.cboOwnershipBand.SelectedItem).BandName;
                }
                string sMaterialBand = "";
                if(MainForm.cboMaterialsBand.SelectedIndex > -1)
                {
                    sMaterialBand = ((Band)MainForm.cboMaterialsBand.SelectedItem).BandName;
                }

                // The PI points for this alignment are queried once and reused for every page:
                // Type 0, Code CLDEF, StaDisplay nonzero, sorted by station. AID is an int, so
                // that part of the concatenated SQL holds only digits.
                string sSQL = "SELECT * FROM [POINT] WHERE [AID] = " + AID.ToString() + " AND [Type]=0 AND [Code]='CLDEF' AND [StaDisplay] <> 0 ORDER BY [Station] ASC";
                DataTable dtPIs = GlobalFunctions.QueryDataTable(sSQL, "");
                // Naming the table after the PI band keeps it in line with the label table and the
                // layout element that carry the same name.
                dtPIs.TableName = sPIBand;
                Globals.ProgressBox.WriteLine($"PI Table ({dtPIs.Rows.Count} Rows)...", false);
                var lstTiles = MainForm.ShtGen.MyGroup.pTiles;

                cps.Progressor.Message = "Generating Sheets...";
                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                {
                    return;
                }
                // Pages are walked by index through lstPages. The index only advances at the
                // bottom of the loop body, so every early exit from a page uses break or return,
                // never continue.
                int iPageIndex = 0;
                    while (iPageIndex <= lstPages.Count - 1)
                    {
                        // Progress restarts at zero for every page and is bumped once per finished
                        // step, so the bar tracks steps within the current page rather than the
                        // whole run.
                        cps.Progressor.Value = 0;
                        int iPage = Convert.ToInt32(lstPages[iPageIndex]);
                        // FirstOrDefault returns null when no tile carries this page number.
                        Tile tile = MainForm.ShtGen.MyGroup.pTiles.FirstOrDefault(x => x.iPage == iPage);
                        cps.Progressor.Status = $"Drawing Page {tile.iPage}: {tile.sDrawingName}";
                        Globals.ProgressBox.WriteLine($"Drawing page {tile.iPage} ({iCurrent} of {lstPages.Count}).", false);
                        // sPage is the drawing name, or empty when the tile has none. It becomes
                        // the name of the layout copy and of any existing layout to delete.
                        string sPage = tile.sDrawingName ?? "";
                        try
                        {
                            cps.Progressor.Status = "Setting Plan View Map...";
                            Globals.ProgressBox.WriteLine($"Setting plan view location for page {tile.iPage}.", false);
                            // Map, camera and layout objects must be touched on the ArcGIS Pro
                            // main CIM thread, so this work runs inside QueuedTask.Run. The camera
                            // is read from the plan-view frame and given the map's spatial
                            // reference. It is then centered on the tile polygon's centroid at the
                            // group scale, rotated to the tile angle, and applied back with
                            // SetCamera.
                            await QueuedTask.Run(() =>
                            {
                                try
                                {
                                    Map_ = Map_Item.GetMap();
                                    MapFrame_.SetMap(Map_);
                                    var camera = MapFrame_.Camera;
                                    camera.SpatialReference = Map_.SpatialReference;
                                    var pPoint = GeometryEngine.Instance.Centroid(tile.pPolygon);
                                    if (rightToLeft)
                                    {
                                        // Right-to-left sheets turn the view a half turn. A tile
                                        // angle of 30 gives a heading of -150, so stationing runs
                                        // the opposite way across the page.
                                        camera.Heading = tile.dRotationAngle - 180;
                                    }
                                    else
                                    {
                                        camera.Heading = tile.dRotationAngle;
                                    }

                                    camera.X = pPoint.X;
                                    camera.Y = pPoint.Y;
                                    camera.Scale = iScale;
                                    // Layout_ is fetched from the template item on every page, and
                                    // this page's layout copy is made from it further down. That
                                    // is why this lambda has to finish before the copy step.
                                    Layout_ = Layout_Item.GetLayout();
                                    MapFrame_.SetCamera(camera);
                                    Globals.ProgressBox.WriteLine($"Set map location and rotation for page {tile.iPage.ToString()}", false);
                                }
                                catch (Exception ex)
                                {
                                    // An error inside the lambda is shown and logged, but the page
                                    // goes on. Only exceptions thrown by QueuedTask.Run itself
                                    // reach the outer catch, which ends the run.
                                    Globals.ProgressBox.WriteLine($"Error setting camera...Now exiting.  {ex.Message}", false);
                                    MessageBox.Show("Error setting camera:  " + ex.Message + ".", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            // Failing to schedule the camera task ends the whole run, not just
                            // this page.
                            Globals.ProgressBox.WriteLine($"Error setting camera for page {tile.iPage}...Now exiting.  Error: {ex.Message}", false);
                            MessageBox.Show($"Error setting camera for page {tile.iPage}:  {ex.Message}.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                            GC.Collect();
                            return;
                        }
                        // One step of the page's progress done: the plan view is placed.
                        cps.Progressor.Value++;

                        // Update Key Map
                        if ((bool)MainForm.chkDrawOverviewMap.IsChecked)
                        {
                            // The key map is redrawn for every page, with this tile passed along
                            // with the full tile list. The key map item and frame are re-read from
                            // their combos on each pass.
                            try
                            {
                                // V2024.12.05 - Draw key map on-demand.
                                if(MainForm.cboKeyMap.SelectedItem != null)
                                {
                                    KeyMap_Item = ((MyMapPrjItem)MainForm.cboKeyMap.SelectedItem).MapProjectItem;

                                }
                                if(MainForm.cboMapFrame.SelectedItem != null)
                                {
                                    KeyMapFrame_ = ((MyMapFrame)MainForm.cboKeyMapFrame.SelectedItem).MapFrame;

                                }
                                // bDrawInactiveTiles is refreshed from its check box on every
                                // page, matching the value captured before the loop.
                                if ((bool)MainForm.chkDrawInactiveTiles.IsChecked)
                                {
                                    bDrawInactiveTiles = true;
                                }
                                else
                                {
                                    bDrawInactiveTiles = false;
                                }
                                // At this step newlyt still refers to the layout copied for the
                                // previous page, or is null on the first page. The layout for this
                                // page is copied further down.
                                await QueuedTask.Run(() =>
                                {
                                
                                    try
                                    {
                                        // The key map's Map is fetched before the cancellation
                                        // test. DrawKeyMap runs only when the key map option
                                        // captured before the loop is also on.
                                        KeyMap_ = KeyMap_Item.GetMap();
                                        if (!cps.Progressor.CancellationToken.IsCancellationRequested)
                                        {
                                            cps.Progressor.Status = "Drawing Key Map...";
                                            if (bDrawKeyMap)
                                            {
                                                DrawKeyMap(KeyMapFrame_, KeyMap_, newlyt, OriginalMapFrameName, KeyMapFrameName, MapFrame_, zoomToConstantScale, zoomToFullExtent, zoomOutByPercentage, ZoomPercent, Scale, bDrawInactiveTiles, rotateKeyMap, pRouteHorizontal, clrInactive, clrActive, lstTiles, tile);
                                                Globals.ProgressBox.WriteLine($"Completed Key Map for page {tile.iPage}", false);

                                            }

                                        }
                                        GC.Collect();
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Error Drawing Key Map: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                        Globals.ProgressBox.WriteLine("Error Drawing Key Map: " + ex.Message, false);
                                        Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);

                                    }
                                    // This line follows the try/catch, so the message is written
                                    // whether or not the key map was drawn.
                                    Globals.ProgressBox.WriteLine("Set key map camera for page " + tile.iPage.ToString(), false);
                                });
                            }
                            catch (Exception ex)
                            {
                            }
                        }
                        try
                        {
                            // A missing tile stops the page loop with break, so the merge and the
                            // completion messages at the end still run for pages already exported.
                            if (tile == null)
                            {
                                MessageBox.Show($"Error Getting tile for page {iPage} ({iCurrent} of {lstPages.Count}).  This is an unusual error - Contact Customer Support.", "Lightining Pro", MessageBoxButton.OK, MessageBoxImage.Error);
                                Globals.ProgressBox.WriteLine($"Error getting tile for page {iPage.ToString()} ({iCurrent.ToString()} of {lstPages.Count}).", false);
                                break;
                            }
                            else
                            {
                                cps.Progressor.Value++;
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show($"Error Getting tile for page {iPage} ({iCurrent} of {lstPages.Count}).  This is an unusual error - Contact Customer Support.", "Lightining Pro", MessageBoxButton.OK, MessageBoxImage.Error);
                            Globals.ProgressBox.WriteLine($"Error getting tile for page {iPage} ({iCurrent} of {lstPages.Count}).", false);
                            break;
                        }
                        // A second null test on the tile, also ending the loop with break.
                        if (tile == null)
                        {
                            Globals.ProgressBox.WriteLine("Error getting tile for page " + iPage + ".", false);
                            break;
                        }


                        // These text styles start as null on every page. They are filled after the
                        // layout is copied, either from their combos or from the style named
                        // Default.
                        TextStyle tsStationsTextStyle = null;
                        TextStyle tsPIBandITextStyle = null;
                        TextStyle tsOwnershipDistanceTextStyle = null;
                        bool bWordWrapPIs = (bool)MainForm.chkWordWrapPIs.IsChecked;
                        // break here leaves the page loop, so the cancelled message and the
                        // progress dialog handling at the end of the method still run.
                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            break;
                        }


                        //******************PREPARE MATERIALS BAND GENERATION
                        var genMaterialBand = new MaterialBandGeneration();
                        //******************PREPARE PROFILE BAND GENERATION
                        var genProfileBand = new ProfileBandGeneration();
                        //******************PREPARE CROSS-SECTION GENERATION
                        var genCrossSectionBand = new CrossSectionBandGeneration();
                        
                        var genOwnershipBand = new OwnershipBandGeneration();
                        List<genGraphBand> lstgenBand = new List<genGraphBand>();
                        var genDOCBand = new DOCBandGeneration();
                        // The drawing and file names are passed to ModifyIndividualTileElements
                        // for the title block. The file name also becomes the PDF name.
                        string sDrawingNumber = tile.sDrawingName;
                        string sFileName = tile.sFileName;
                        string sVerticalScale = "";
                        string sHorizontalScale = "";


                        // dProfVertScale feeds both the vertical scale caption below and
                        // PrepareData.
                        double dProfVertScale = (double)MainForm.numProfVerticalScale.Value;
                        int lScale = MainForm.ShtGen.MyGroup.GroupScale;


                        bool bMergePDF = (bool)MainForm.chkMergePDFs.IsChecked;
                        bool bExportPAGX = (bool)MainForm.chkExportPAGX.IsChecked;
                        bool bDrawPIs = (bool)MainForm.chkDrawPIs.IsChecked;
                        StyleProjectItem Styles = MainForm.Styles;
                        // dtBillOfMaterials starts as an empty table named BOM and only gains
                        // columns when the BOM option is on. It is passed to PrepareData either
                        // way.
                        DataTable dtBillOfMaterials = new DataTable("BOM");
                        string sBOMTableName = "";
                        string sQuantityColumnName = "";
                        string sDescriptionColumnName = "";
                        string sItemColumnName = "";
                        string sUOMColumnName = "";
                        bool bAppendUOM = (bool)MainForm.chkAppendUOMToQuantity.IsChecked;

                        int decplaces = 0;
                        bool upperCase = (bool)MainForm.chkUpperCase.IsChecked;
                        //v2025.05.05 - Center profile in band
                        bool bCenterProfileInBand = (bool)MainForm.chkProfCenterGridInBand.IsChecked;

                        

                        
                        int iProfStationAngle = (int)MainForm.numProfStationAngle.Value;
                        int iDefaultMaterial = MainForm.iDefaultMaterial;
                        StyleProjectItem SymbolStyles = MainForm.Styles;
                        bool bDrawMaterialBreaklines = (bool)MainForm.chkMaterialDrawBreakLines.IsChecked;
                        int iStationDecimalPlaces = (int)MainForm.numElevationDecimalPlaces.Value;
                        int iPointMaterialPlacement = (int)MainForm.numPointMaterialPlacement.Value;
                        int iLinearMaterialPlacement = (int)MainForm.numLinearMaterialPlacement.Value;
                        int iLinearMaterialTextOffset = (int)MainForm.numLinearMaterialTextOffset.Value;
                        int iPointMaterialTextOffset = (int)MainForm.numPointMaterialTextOffset.Value;
                        TextStyle tsDimensionsTextStyle = (TextStyle)MainForm.cboTextStyleDimensionText.SelectedItem;
                        TextStyle tsLineLabelsTextStyle = (TextStyle)MainForm.cboTextStyleLinearMaterialText.SelectedItem;
                        // Always true, so PrepareData is always passed the option to use a single
                        // quote for feet.
                        bool bReplaceFTwithSingleQuote = true;
                        TextStyle tsPointLabelsTextStyle = (TextStyle)MainForm.cboTextStylePointMaterialText.SelectedItem;
                        bool bMaterialLeader = (bool)MainForm.chkMaterialLeader.IsChecked;
                        bool bMaterialStationsShow = (bool)MainForm.chkMaterialStationsShow.IsChecked;
                        bool bDrawDimensionLines = (bool)MainForm.chkDrawDimensionLines.IsChecked;
                        bool bMaterialsDrawMatchlines = (bool)MainForm.chkMaterialDrawMatchLines.IsChecked;
                        bool bDrawDimensionText = (bool)MainForm.chkDrawDimensionText.IsChecked;
                        bool bBubbleAroundMatNum = (bool)MainForm.chkBubbleAroundMatNum.IsChecked;
                        bool bRemoveDups = (bool)MainForm.chkNoMaterialDuplicateStations.IsChecked;
                        bool bDrawMaterials = (bool)MainForm.chkDrawMaterials.IsChecked;
                        bool bFlipLabels = (bool)MainForm.chkFlipSecondaryLabels.IsChecked;
                        bool bFlipStations = (bool)MainForm.chkFlipSecondaryStations.IsChecked;
                        
                        bool bDrawStationLeaderToBandBottomPIs = (bool)MainForm.chkStationLeadersToBandBottom.IsChecked;
                        bool bDrawStationLeaderMaterialsBand = (bool)MainForm.chkStationLeader.IsChecked;
                        // The alignment choice for material stations is passed to PrepareData as
                        // the combo's selected index, which is -1 when nothing is selected.
                        int iHorizontalAlignmentStations = MainForm.cboMaterialAlignmentStations.SelectedIndex;
                        TextStyle ElevationTS = (TextStyle)MainForm.cboTextStyleElevations.SelectedItem;
                        TextStyle StationTS = (TextStyle)MainForm.cboTextStyleStations.SelectedItem;
                        
                        string sPITable = "";
                        string sNorthingField = "";
                        string sEastingField = "";
                        string sLongitudeField = "";
                        string sLatitudeField = "";
                        string sStationField = "";
                        string sDefAngleField = "";
                        string sTypeField = "";

                        double dCrossDefMarginOffset = (double)MainForm.numCrossSectGraphOffset.Value;
                        // DOC settings start from defaults: -1 for the filter and the constant
                        // width, and null surfaces and text style. The real values are read from
                        // the form after the layout is copied.
                        bool bDrawDOC = (bool)MainForm.chkShowDOC.IsChecked;
                        int iDOCDecPlaces = (int)MainForm.numDOCFilter.Value;
                        TextStyle txtStyleDOC = null ;
                        double dConstantWidthValue = -1;
                        bool ConstDOC = (bool)MainForm.chkDOCConstantWidth.IsChecked;
                        Surface surfBottom = null;
                        Surface surfNatGround= null;
                        double dDOCFilter = -1;
                        // A main material must be selected. A missing selection throws when
                        // MatDesc is read and ends the run through the outer catch.
                        string sDefaultMaterialDescription = ((MaterialDescription)MainForm.cboMainMaterial.SelectedItem).MatDesc;
                        bool bDoNotDrawMarkerSymbols = (bool)MainForm.chkNoPointSymbols.IsChecked;
                        int iStationLabelPlacementY = (int)MainForm.numStationPlacement.Value; // for free flowing stationing.
                        bool bDoNotOverlapMaterialNumbers = (bool)MainForm.chkMaterialNumbersNoOverlap.IsChecked;
                        // Default revision column names, used unless the revisions table option
                        // chooses different fields below. These names become the dtRevisions
                        // columns and the sort column of the layout table.
                        string sNoColumn = "No.";
                        string sRevisionColumn = "Revision";
                        string sDateColumn = "Date";
                        string sByColumn = "By";

                        //v2025.04.17 - Revisions Table
                        bool bDrawRevisionsTable = (bool)MainForm.chkDrawRevisionsTable.IsChecked;
                        string sRevisionsTableName = "Revisions";
                        if (bDrawRevisionsTable)
                        {
                            // The combo items carry a "Table." prefix that is stripped to get the
                            // layout table name, so "Table.Revisions" becomes "Revisions". Replace
                            // removes every occurrence of the text, not only a leading one.
                            sRevisionsTableName = MainForm.cboTableRevisions.SelectedItem.ToString().Replace("Table.", "");
                            if (MainForm.cboRevisionTableNumberField.SelectedIndex > -1)
                            {
                                sNoColumn = MainForm.cboRevisionTableNumberField.SelectedItem.ToString();
                            }
                            if (MainForm.cboRevisionTableRevisionField.SelectedIndex > -1)
                            {
                                sRevisionColumn = MainForm.cboRevisionTableRevisionField.SelectedItem.ToString();
                            }
                            if (MainForm.cboRevisionTableCheckedByField.SelectedIndex > -1)
                            {
                                sByColumn = MainForm.cboRevisionTableCheckedByField.SelectedItem.ToString();
                            }
                            if (MainForm.cboRevisionTableCheckedDateField.SelectedIndex > -1)
                            {
                                sDateColumn = MainForm.cboRevisionTableCheckedDateField.SelectedItem.ToString();
                            }
                        }

                        //Surface Feature Text Options
                        int iSurfaceFeaturesHorizontalTextJustification = ((DevExpress.Xpf.Editors.LookUpEditBase)MainForm.cboSurfaceFeaturesTextJustificationH).SelectedIndex;
                        int iSurfaceFeaturesVerticalTextJustification = ((DevExpress.Xpf.Editors.LookUpEditBase)MainForm.cboSurfaceFeaturesTextJustificationV).SelectedIndex;
                        

                        bool bDrawSurfaceFeaturesPointSymbols = (bool)MainForm.chkSurfaceFeaturesDrawPointSymbols.IsChecked;
                        bool bDrawSurfaceFeatures = (bool)MainForm.chkDrawSurfaceFeatures.IsChecked;
                        bool bDrawSurfaceFeaturesText = (bool)MainForm.chkSurfaceFeaturesDrawText.IsChecked;
                        bool bDrawSurfaceFeaturesStations = (bool)MainForm.chkSurfaceFeaturesDrawStations.IsChecked;
                        bool drawSurfaceFeaturesHorizontally = (bool)MainForm.chkSurfaceFeaturesDrawTextHorizontally.IsChecked;
                        bool drawSurfaceFeaturesLeaderLines = (bool)MainForm.chkSurfaceFeaturesDrawTextLeaders.IsChecked;

                        // With inch or centimeter profile scales on, the vertical caption
                        // multiplies the profile scale by 12 or 100, and the profile generator is
                        // told through isInches.
                        bool profileIsInches = (bool)MainForm.chkProfInchesProfile.IsChecked;
                        
                        // Each line symbol is taken from the selected style item and cast to
                        // CIMLineSymbol. No selection leaves it null, and a symbol of another type
                        // throws InvalidCastException.
                        CIMLineSymbol MajorGridSymbol = null;
                        if (((LookUpEditBase)MainForm.cboProfileMajorLinesSymbol).SelectedIndex > -1)
                        {
                             MajorGridSymbol = (CIMLineSymbol)((SymbolStyleItem)((LookUpEditBase)MainForm.cboProfileMajorLinesSymbol).SelectedItem).Symbol;
                        }
                        
                        CIMLineSymbol MinorGridSymbol = null;
                        if (((LookUpEditBase)MainForm.cboProfileMinorLinesSymbol).SelectedIndex > -1)
                        {
                            MinorGridSymbol =(CIMLineSymbol)((SymbolStyleItem)((LookUpEditBase)MainForm.cboProfileMinorLinesSymbol).SelectedItem).Symbol;
                        }
                        
                        CIMLineSymbol MatchLinesSymbol = null;
                        if(((LookUpEditBase)MainForm.cboMatchLinesSymbol).SelectedIndex > -1)
                        {
                            MatchLinesSymbol= (CIMLineSymbol)((SymbolStyleItem)((LookUpEditBase)MainForm.cboMatchLinesSymbol).SelectedItem).Symbol;
                        }

                        CIMLineSymbol BreakLinesSymbol = null;
                        if (((LookUpEditBase)MainForm.cboBreakLinesSymbol).SelectedIndex > -1)
                        {
                            BreakLinesSymbol = (CIMLineSymbol)((SymbolStyleItem)((LookUpEditBase)MainForm.cboBreakLinesSymbol).SelectedItem).Symbol;
                        }
                        CIMLineSymbol DimensionLinesSymbol = null;
                        if (((LookUpEditBase)MainForm.cboDimensionsLinesSymbol).SelectedIndex > -1)
                        {
                            DimensionLinesSymbol = (CIMLineSymbol)((SymbolStyleItem)((LookUpEditBase)MainForm.cboDimensionsLinesSymbol).SelectedItem).Symbol;
                        }
                        CIMLineSymbol LeaderLineSymbol = null;
                        if (((LookUpEditBase)MainForm.cboLeadersLinesSymbol).SelectedIndex > -1)
                        {
                            LeaderLineSymbol = (CIMLineSymbol)((SymbolStyleItem)((LookUpEditBase)MainForm.cboLeadersLinesSymbol).SelectedItem).Symbol;
                        }
                        bool bOwnershipDrawStations = (bool)MainForm.chkOwnershipDrawStations.IsChecked;
                        var scanSourcesTargetsList = MainForm.lstbxOwnershipScanSourceTarget;
                        bool bWidthAtBottom = (bool)MainForm.chkOwnershipShowWidthAtBottom.IsChecked;
                        bool bDisplayRoddage = (bool)MainForm.chkDisplayRoddage.IsChecked;
                        bool bOwnershipDogLegs = (bool)MainForm.chkOwnershipDogLegs.IsChecked;
                        bool bOwnershipBreaklines = (bool)MainForm.chkOwnershipBreaklines.IsChecked;
                        bool bUseSlopeAsDistance = (bool)MainForm.chkOwnershipSlopeAsDistance.IsChecked;
                        bool bOwnershipWordWrap = (bool)MainForm.chkOwnershipWordWrap.IsChecked;
                        bool bProfStationsOnTop = (bool)MainForm.chkProfStationsTop.IsChecked;
                        bool bProfStationsOnBottom = (bool)MainForm.chkProfStationsBottom.IsChecked;
                        bool bProfElevationsOnLeft = (bool)MainForm.chkProfDrawElevationsOnLeft.IsChecked;
                        bool bProfElevationsOnRight = (bool)MainForm.chkProfDrawElevationsOnRight.IsChecked;
                        // Leader options default to no spacing and no leaders to the map. Both are
                        // set only when station leaders to the band bottom are requested, and both
                        // go to every label band drawer.
                        double leaderSpacing = 0;
                        bool drawLeadersToMap = false;

                        // Match line prefix
                        string matchlinePrefix = MainForm.txtMLTextPrefix.Text;

                        
                        // The minimum PI angle from the form, passed both to crossing layer
                        // preparation and to PI label appending.
                        double filterPI = (double)MainForm.numMinimumPIAngle.Value;

                        // Page text uses ArcGIS text formatting tags. For page 3 of 12 tiles, Page
                        // X of X gives "Page 3 <FNT scale='62.5'>OF</FNT> 12", drawing OF at 62.5
                        // percent of the surrounding size. If no format radio is checked,
                        // sPageNumberText keeps the previous page's value, or stays empty on the
                        // first page.
                        if ((bool)MainForm.radPageNumberFormatPageXofX.IsChecked)
                        {
                            sPageNumberText = $"Page {tile.iPage} <FNT scale='62.5'>OF</FNT> {MainForm.ShtGen.MyGroup.pTiles.Count}";
                        }
                        else if ((bool)MainForm.radPageNumberFormatPageX.IsChecked)
                        {
                            sPageNumberText = $"Page {tile.iPage}";
                        }
                        else if ((bool)MainForm.radPageNumberFormatPageOnly.IsChecked)
                        {
                            sPageNumberText = tile.iPage.ToString();
                        }
                        else if ((bool)MainForm.radPageNumberFormatXofX.IsChecked)
                        {
                            sPageNumberText = $"{tile.iPage} <FNT scale='62.5'>OF</FNT> {MainForm.ShtGen.MyGroup.pTiles.Count}";
                        }
                        // Leader spacing and leaders-to-map are turned on together by the same
                        // check box.
                        if ((bool)MainForm.chkStationLeadersToBandBottom.IsChecked)
                        {
                            leaderSpacing = (double)MainForm.numStationSpaceLeaderLines.Value; ;
                            bool drawStationLabelsToFrame = (bool)MainForm.chkStationLeadersToBandBottom.IsChecked;
                            drawLeadersToMap = true;

                        }

                        // Filled only when both the PI table option is on and a PI table is
                        // selected.
                        string sCrossingLayerTableName = "";
                        
                        if ((bool)MainForm.chkDrawPITable.IsChecked && MainForm.cboTablePI.SelectedIndex > -1)
                        {
                            sCrossingLayerTableName = MainForm.cboTablePI.SelectedItem.ToString();
                        }
                        bool bCreatePITable = (bool)MainForm.chkDrawPITable.IsChecked;
                        // Scale captions are built per unit. With feet, a group scale of 1200
                        // gives 1" = 100', and an inches profile scale of 10 gives 1" = 120". With
                        // meters, a scale of 500 gives 1 cm = 5 m, and 0.5 gives 1 cm = 50 cm.
                        // Dividing by 12.0 or 100.0 keeps fractions, so a scale of 1000 in feet
                        // prints many decimal places. Units named other than Foot and Meter leave
                        // both captions empty.
                        if (Unit.Name == "Foot")
                        {
                            sHorizontalScale = $"1\" = {lScale/12.0}'";
                            if (profileIsInches)
                            {
                                sVerticalScale = "1\" = " + Math.Round(dProfVertScale * 12) + "\"";
                            }
                            else
                            {
                                sVerticalScale = $"1\" = {dProfVertScale}'";
                            }
                        }
                        else if (Unit.Name == "Meter")
                        {
                            sHorizontalScale = $"1 cm = {lScale/100.0} m";
                            if (profileIsInches)
                            {
                                sVerticalScale = "1 cm = " + Math.Round(dProfVertScale * 100) + " cm";
                            }
                            else
                            {
                                sVerticalScale = $"1 cm = {dProfVertScale} m";
                            }
                        }

                        // The BOM schema is defined here: material description; begin and end
                        // stations in horizontal, slope and equation terms; an order column;
                        // material number; and unit. The table and column names chosen in the form
                        // are kept for the layout table drawn after the materials band.
                        if ((bool)MainForm.chkBOMTable.IsChecked)
                        {
                            try
                            {
                                bAppendUOM = (bool)MainForm.chkAppendUOMToQuantity.IsChecked;
                                if (MainForm.cboTableBOM.SelectedIndex > -1)
                                {
                                    sBOMTableName = MainForm.cboTableBOM.SelectedItem.ToString().Replace("Table.", "");
                                }
                                if (MainForm.cboBOMQty.SelectedIndex > -1)
                                {
                                    sQuantityColumnName = MainForm.cboBOMQty.SelectedItem.ToString();
                                }
                                if (MainForm.cboBOMDescription.SelectedIndex > -1)
                                {
                                    sDescriptionColumnName = MainForm.cboBOMDescription.SelectedItem.ToString();
                                }
                                if (MainForm.cboBOMItemNum.SelectedIndex > -1)
                                {
                                    sItemColumnName = MainForm.cboBOMItemNum.SelectedItem.ToString();
                                }
                                if (MainForm.cboBOMUOM.SelectedIndex > -1)
                                {
                                    sUOMColumnName = MainForm.cboBOMUOM.SelectedItem.ToString();
                                }

                                dtBillOfMaterials = new DataTable("BOM");
                                dtBillOfMaterials.Columns.Add(new DataColumn("MatDesc", Type.GetType("System.String")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("BegSta", Type.GetType("System.Double")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("EndSta", Type.GetType("System.Double")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("BegSlopeSta", Type.GetType("System.Double")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("EndSlopeSta", Type.GetType("System.Double")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("BegEquationSta", Type.GetType("System.Double")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("EndEquationSta", Type.GetType("System.Double")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("BOMOrder", Type.GetType("System.Int32")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("MatNum", Type.GetType("System.String")));
                                dtBillOfMaterials.Columns.Add(new DataColumn("MatUOM", Type.GetType("System.String")));
                                // The material generator gets an empty clone with the same
                                // columns, while the table itself goes to PrepareData. bUpperCase
                                // is set here as well as later text options.
                                genMaterialBand.dtBillOfMaterials = dtBillOfMaterials.Clone();
                                genMaterialBand.bUpperCase = upperCase;
                            }
                            catch (Exception ex)
                            {
                                // A failure here keeps whatever BOM setup was done so far and only
                                // logs a short marker.
                                Globals.ProgressBox.WriteLine("BOM (1).", false);
                            }
                        }

                        cps.Progressor.Value++;
                        // The PI table name and field names are only used when the PI layout table
                        // is built. Unselected fields stay empty strings.
                        if (MainForm.cboTablePI.SelectedIndex > -1)
                        {
                            sPITable = MainForm.cboTablePI.SelectedItem.ToString();
                        }

                        if (MainForm.cboPITableNorthingField.SelectedIndex > -1)
                        {
                            sNorthingField= MainForm.cboPITableNorthingField.SelectedItem.ToString();
                        }
                        if (MainForm.cboPITableEastingField.SelectedIndex > -1)
                        {
                            sEastingField = MainForm.cboPITableEastingField.SelectedItem.ToString();
                        }
                        if (MainForm.cboPITableLongitudeField.SelectedIndex > -1)
                        {
                            sLongitudeField = MainForm.cboPITableLongitudeField.SelectedItem.ToString();
                        }
                        if (MainForm.cboPITableLatitudeField.SelectedIndex > -1)
                        {
                            sLatitudeField = MainForm.cboPITableLatitudeField.SelectedItem.ToString();
                        }
                        if (MainForm.cboPITableStationField.SelectedIndex > -1)
                        {
                            sStationField = MainForm.cboPITableStationField.SelectedItem.ToString();
                        }
                        if (MainForm.cboPITableDefAngleField.SelectedIndex > -1)
                        {
                            sDefAngleField = MainForm.cboPITableDefAngleField.SelectedItem.ToString();
                        }
                        if (MainForm.cboPITableTypeField.SelectedIndex > -1)
                        {
                            sTypeField = MainForm.cboPITableTypeField.SelectedItem.ToString();
                        }

                        // Ownership table mappings are collected as "source;target" strings, for
                        // example "OWNER;Name". Each list item's content is a StackPanel whose
                        // children 0 and 2 are panels holding a ComboBoxEdit at index 1. Rows
                        // missing either selection are skipped, and a row built any other way is
                        // logged and skipped.
                        string sLayoutOwnershipTableName = "";
                        
                        var lstSourceToTarget = new List<string>();
                        if (bDrawOwnershipTable)
                        {
                            if (MainForm.cboOwnershipTemplateTable.SelectedIndex > -1)
                            {
                                sLayoutOwnershipTableName = MainForm.cboOwnershipTemplateTable.SelectedItem.ToString();
                            }

                            foreach (ListBoxItem xTmp in MainForm.lstbxOwnershipCustomTableItems.Items)
                            {
                                try
                                {
                                    StackPanel xsp = (StackPanel)xTmp.Content;
                                    StackPanel xSource = (StackPanel)xsp.Children[0];
                                    StackPanel xTarget = (StackPanel)xsp.Children[2];
                                    ComboBoxEdit cboSource = (ComboBoxEdit)xSource.Children[1];
                                    ComboBoxEdit cboTarget = (ComboBoxEdit)xTarget.Children[1];
                                    // The non-short-circuit & evaluates both comparisons; with two
                                    // int comparisons the result equals that of &&.
                                    if (cboSource.SelectedIndex > -1 & cboTarget.SelectedIndex > -1)
                                    {
                                        string txt = cboSource.SelectedItem.ToString() + ";" + cboTarget.SelectedItem.ToString();
                                        lstSourceToTarget.Add(txt);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Error preparing defaults for ownership Table to LNXTemplate settings:  " + ex.Message, false);
                                }
                            }

                        }

                        // Ownership band rows use the same control layout but pair a field with a
                        // text style name, giving for example "OWNER;Default". The list goes to
                        // PrepareData.
                        var lstFieldAndTextStyle = new List<string>();
                        if ((bool)MainForm.chkDrawOwnership.IsChecked)
                        {



                            foreach (ListBoxItem xTmp in MainForm.lstbxOwnershipBand.Items)
                            {
                                try
                                {
                                    StackPanel xsp = (StackPanel)xTmp.Content;
                                    StackPanel xSource = (StackPanel)xsp.Children[0];
                                    StackPanel xTarget = (StackPanel)xsp.Children[2];
                                    ComboBoxEdit cboSource = (ComboBoxEdit)xSource.Children[1];
                                    ComboBoxEdit cboTarget = (ComboBoxEdit)xTarget.Children[1];
                                    if (cboSource.SelectedIndex > -1 & cboTarget.SelectedIndex > -1)
                                    {
                                        string txt = cboSource.SelectedItem.ToString() + ";" + ((TextStyle)cboTarget.SelectedItem).TextStyleName;
                                        lstFieldAndTextStyle.Add(txt);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Error preparing defaults for ownership Table to LNXTemplate settings:  " + ex.Message, false);
                                }
                            }
                        }

                        // GC.Collect forces a full collection; it is called after most steps in
                        // this method and changes no drawn result.
                        GC.Collect();
                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            return;
                        }

                        // Turning PDF export off also turns merging off, because the merge list is
                        // only filled by PDF exports.
                        bool bExportPDFs = true;
                        
                        if ((bool)MainForm.chkExportPDFs.IsChecked)
                        {
                            bExportPDFs = true;
                        }
                        else
                        {
                            bExportPDFs = false;
                            bMergePDF = false;
                        }

                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            break;
                        }
                        cps.Progressor.Value++;
                        // With Delete Layouts on, any project layout already carrying this page's
                        // name is removed first, so an earlier layout of that name does not stay
                        // beside the copy made next. An error here is only logged.
                        if ((bool)MainForm.chkDeleteLayouts.IsChecked)
                        {
                            try
                            {
                                await QueuedTask.Run(() =>
                                {
                                    var Layout = Project.Current.GetItems<LayoutProjectItem>().FirstOrDefault(item => item.Name.Equals(sPage));
                                    if (Layout != null)
                                    {
                                        try
                                        {
                                            Project.Current.RemoveItem(Layout);
                                        }
                                        catch (Exception ex)
                                        {
                                            Globals.ProgressBox.WriteLine("Could not remove existing layout name(name " + sPage + ")", false);
                                        }
                                    }
                                });
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Could not retrieve layout with name " + sPage + "...", false);
                            }
                        }

                        

                        Globals.ProgressBox.WriteLine($"Creating a new layout for page {tile.iPage}: ({sPage})...", false);
                        cps.Progressor.Status = "Creating a Layout for Sheet " + sPage + ".";


                        // The ArcGIS Pro version is logged and read as major and minor numbers to
                        // choose the copy method below.
                        try
                        {
                            var ProVersionString = GlobalFunctions.GetProVersionString();
                            Globals.ProgressBox.WriteLine($"ArcGIS Pro version {ProVersionString}", false);

                            int ProMajorVersion = GlobalFunctions.GetProVersionMajor();
                            int ProMinorVersion = GlobalFunctions.GetProVersionMinor();

                            bool is33 = false;
                            bool is34 = false;

                            // Only version 3.3 sets is33, which selects Layout.Clone. Every other
                            // version uses LayoutFactory.CopyLayout.
                            if (ProMajorVersion == 3)
                            {
                                if (ProMinorVersion == 3)
                                {
                                    is33 = true;
                                }
                                else if (ProMinorVersion == 4)
                                {
                                    is34 = true;
                                }
                            }
                            // The copy must exist and contain elements before it is renamed to the
                            // page name. A return inside this lambda only leaves the lambda, and
                            // the page then continues with whatever newlyt holds.
                            await QueuedTask.Run(() =>
                            {
                                try
                                {
                                    if (is33)
                                    {
                                        newlyt = Layout_.Clone();
                                    }
                                    else
                                    {
                                        newlyt = LayoutFactory.Instance.CopyLayout(Layout_);
                                    }
                                   
                                    // A null copy is logged for the page, and the lambda exits
                                    // before renaming.
                                    if (newlyt == null)
                                    {
                                        Globals.ProgressBox.WriteLine($"Error duplicating the template layout for page {tile.iPage}.", false);
                                        GC.Collect();
                                        return;
                                    }
                                    else
                                    {
                                        // A template with no elements has no bands or text to
                                        // fill, so the copy is left unnamed and the lambda exits.
                                        if (newlyt.Elements.Count == 0)
                                        {
                                            Globals.ProgressBox.WriteLine($"The template layout for page {tile.iPage} has 0 elements.", false);
                                            GC.Collect();
                                            return;
                                        }
                                        // The layout copy takes the page's drawing name. The PAGX
                                        // export and layout removal later find it by this name.
                                        newlyt.SetName(sPage);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine($"Error creating a new layout for page {tile.iPage}:  {ex.Message}", false);
                                }

                            });
                            // This message is logged whenever QueuedTask.Run returns, including
                            // after the lambda logged an error.
                            Globals.ProgressBox.WriteLine("Completed creating a new layout successfully.", false);
                        }
                        catch (Exception ex)
                        {
                            // Only an exception escaping QueuedTask.Run reaches here, and it ends
                            // the run.
                            Globals.ProgressBox.WriteLine($"Error creating a new layout for page {tile.iPage}:  {ex.Message}", false);
                            return;
                        }
                        
                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            return;
                        }
                        cps.Progressor.Value++;

                        GC.Collect();
                            // Band elements are looked up by name on the layout copy, each in its
                            // own try so that one missing band does not block the others. Only
                            // bands whose options are on are searched.
                            Element CrossSectionBandElement = null;
                            Element ProfileBandElement = null;
                            Element DOCBandElement = null;
                            Element OwnershipBandElement = null;
                            Element MaterialsBandElement = null;
                            Element StationBandElement = null;
                            try
                            {
                                // find the Cross Section band.
                                if (bDrawCrossSectionsBand)
                                {
                                    CrossSectionBandElement = newlyt.FindElement(sCrossSectionBand);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not find or retrieve cross-section band {sCrossSectionBand}: {ex.Message}.", false);
                            }
                            try
                            {
                                if (bDrawProfileBand)
                                {
                                    ProfileBandElement = newlyt.FindElement(sProfileBand);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not find or retrieve profile band {sProfileBand}: {ex.Message}.", false);
                            }
                            try
                            {
                                if (bDrawDOC)
                                {
                                    DOCBandElement = newlyt.FindElement(sDOCBand);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not find or retrieve DOC band {sDOCBand}: {ex.Message}.", false);
                            }
                            try
                            {
                                if (bDrawOwnershipBand)
                                {
                                    OwnershipBandElement = newlyt.FindElement(sOwnershipBand);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not find or retrieve ownership band {sOwnershipBand}: {ex.Message}.", false);
                            }
                            try
                            {
                                if (bDrawMaterials)
                                {
                                    MaterialsBandElement = newlyt.FindElement(sMaterialBand);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not find or retrieve materials band {sMaterialBand}: {ex.Message}.", false);
                            }
                            try
                            {
                                // The station band is looked up unconditionally, because PI labels
                                // are laid out against it.
                                StationBandElement = newlyt.FindElement(sPIBand);
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not find or retrieve station band {sPIBand}: {ex.Message}.", false);
                            }
                            try
                            {
                                // DOC drawing is switched off for this page when the bottom
                                // surface, top surface or DOC text style is missing. The filter
                                // and constant width replace their -1 defaults unless a read
                                // before them throws.
                                if (bDrawDOC)
                                {
                                    
                                    try
                                    {
                                        if (MainForm.cboBottomSurface.SelectedIndex > -1)
                                        {
                                            surfBottom = (Surface)MainForm.cboBottomSurface.SelectedItem;
                                        }
                                        else
                                        {
                                            bDrawDOC = false;
                                        }
                                        if (MainForm.cboTopSurface.SelectedIndex > -1)
                                        {
                                            surfNatGround = (Surface)MainForm.cboTopSurface.SelectedItem;
                                        }
                                        else
                                        {
                                            bDrawDOC = false;
                                        }
                                        if ((bool)MainForm.chkDOCConstantWidth.IsChecked)
                                        {
                                            ConstDOC = true;
                                        }
                                        if (MainForm.cboTextStyleDOC.SelectedIndex > -1)
                                        {
                                            txtStyleDOC = (TextStyle)MainForm.cboTextStyleDOC.SelectedItem;
                                        }
                                        else
                                        {
                                            bDrawDOC = false;
                                        }

                                        dDOCFilter = (double)MainForm.numDOCFilter.Value;
                                        dConstantWidthValue = (double)MainForm.numDOCConstantWidth.Value;
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                            }
                            catch(Exception ex)
                            {
                            }

                            try
                            {
                                if ((bool)MainForm.chkDrawCrossSections.IsChecked && CrossSections != null && CrossSections.Count > 0)
                                {
                                    var genCrossSSS = new CrossSectionBandGeneration();
                                    genCrossSSS.Units = sUnits;
                                    genCrossSSS.StationsTS = tsStationsTextStyle;
                                    genCrossSSS.ElevationRotation = 0;
                                    genCrossSSS.bTickMarksLeft = true;
                                    genCrossSSS.bTickMarksRight = true;
                                    genCrossSSS.bStationsOnTop = false;
                                    genCrossSSS.bStationsOnBottom = false;
                                    genCrossSSS.BandRectangle = CrossSectionBandElement;

                                }

                            }
                            catch (Exception ex)
                            {
                            }


                            GC.Collect();
                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                            {
                                return;
                            }
                            cps.Progressor.Value++;
                            


                            //v2025.04.08
                            if (MainForm.cboTextStyleStations.SelectedIndex > -1)
                            {
                                tsStationsTextStyle = (TextStyle)MainForm.cboTextStyleStations.SelectedItem;
                            }
                            else
                            {
                                tsStationsTextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            }

                            if (MainForm.cboTextStyleOwnershipDistance.SelectedIndex > -1)
                            {
                                tsOwnershipDistanceTextStyle = (TextStyle)MainForm.cboTextStyleOwnershipDistance.SelectedItem;
                            }
                            else
                            {
                                tsOwnershipDistanceTextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            }
                            if (MainForm.cboTextStylePIBand.SelectedIndex > -1)
                            {
                                tsPIBandITextStyle = (TextStyle)MainForm.cboTextStylePIBand.SelectedItem;
                            }
                            else
                            {
                                tsPIBandITextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            }

                            // These lists are filled by PrepareCrossingLayers inside the drawing
                            // lambda. They then drive the label, polygon and linear event bands.
                            List<DataTable> lstLabelTables = new List<DataTable>();

                            var lstgenPolygonBand = new List<PolygonBandGeneration>();
                            var lstgenLinearEventBand = new List<LinearEventBandGeneration>();
                            List<ListBoxItem> xtraCols = new List<ListBoxItem>();
                            var lstCrossingLayers = new ObservableCollection<CrossingLayer>();
                            var lstCustomTables = new ObservableCollection<CustomTable>();
                            // Crossing layer settings are rebuilt from every page of the crossing
                            // layers control for each sheet.
                            foreach (PageViewItem page in MainForm.npCrossingLayers.Items)
                            {
                                CrossingLayer cl = GlobalFunctions.GetCrossingLayerFromForm(page);
                                lstCrossingLayers.Add(cl);
                            }
                            // Each summary table page becomes a CustomTable built from its
                            // controls. A missing selection in any required combo throws on
                            // ToString; that table is logged and left out, and the others are
                            // kept.
                            foreach (PageViewItem page in MainForm.npSummaryTables.Items)
                            {
                                try
                                {
                                    var ct = new CustomTable()
                                    {
                                        MapTableName = ((ucCustomTable)page.Content).cboMapTables.SelectedItem.ToString(),
                                        LayoutTableName = ((ucCustomTable)page.Content).cboTemplateTables.SelectedItem.ToString(),
                                        BeginMeasureField = ((ucCustomTable)page.Content).cboFromStation.SelectedItem.ToString(),
                                        EndMeasureField = ((ucCustomTable)page.Content).cboToStation.SelectedItem.ToString(),
                                        AddKeyField = (bool)((ucCustomTable)page.Content).chkAddKeyField.IsChecked,
                                        ProjID = MainForm.ProjID,
                                        RouteIDField = ((ucCustomTable)page.Content).cboRouteID.SelectedItem.ToString(),
                                        Visible = true,
                                        lstFieldMap = new List<string>(),
                                        RouteEventID = MainForm.PIPELINEID
                                    };


                                    if ((bool)((ucCustomTable)page.Content).chkAddKeyField.IsChecked)
                                    {
                                        ct.KeyFieldName = ((ucCustomTable)page.Content).cboLayoutKeyField.SelectedItem.ToString();
                                        if ((bool)((ucCustomTable)page.Content).radNumericKey.IsChecked)
                                        {
                                            ct.KeyFieldAlphabetic = true;
                                        }
                                        else if ((bool)((ucCustomTable)page.Content).radAlphabeticKey.IsChecked)
                                        {
                                            ct.KeyFieldAlphabetic = false;
                                        }
                                    }
                                    // UniqueRowsOnly and SortByField are only assigned when their
                                    // boxes are checked. An unchecked box leaves the CustomTable
                                    // default.
                                    if ((bool)((ucCustomTable)page.Content).chkLabelField.IsChecked)
                                    {
                                        ct.UniqueRowsOnly = (bool)((ucCustomTable)page.Content).chkLabelField.IsChecked;
                                    }
                                    if ((bool)((ucCustomTable)page.Content).chkSortField.IsChecked)
                                    {
                                        ct.SortByField = (bool)((ucCustomTable)page.Content).chkSortField.IsChecked;
                                        ct.SortFieldName = ((ucCustomTable)page.Content).cboSortField.SelectedItem.ToString();
                                    }
                                    // Field map entries are "mapField|layoutField|autofill"
                                    // strings, for example "DIAM|Diameter|True". Each list item is
                                    // a StackPanel with the map field panel at 0, the layout field
                                    // panel at 2 and the autofill CheckBox at 4. A null selection
                                    // concatenates as empty, giving "|Diameter|True".
                                    foreach (var item in ((ucCustomTable)page.Content).lstbxLayerFields.Items)
                                    {
                                        StackPanel dp = (StackPanel)((ListBoxEditItem)item).Content;
                                        var spField = (StackPanel)dp.Children[0];
                                        var spLayoutField = (StackPanel)dp.Children[2];
                                        var cboField = (ComboBoxEdit)spField.Children[1];
                                        var cboLayoutField = (ComboBoxEdit)spLayoutField.Children[1];
                                        var chkAutofill = (CheckBox)dp.Children[4];
                                        string txt = cboField.SelectedItem + "|" + cboLayoutField.SelectedItem + "|" + ((bool)chkAutofill.IsChecked).ToString();
                                        ct.lstFieldMap.Add(txt);
                                    }
                                    lstCustomTables.Add(ct);
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Error adding custom table information.  " + ex.Message, false);
                                }
                            }


                            try
                            {

                                // Revision list items are passed as they are to PrepareData, which
                                // fills dtRevisions and sLastRevisionNo by ref.
                                foreach (ListBoxItem lbItem in MainForm.lstbxRevisions.Items)
                                {
                                    xtraCols.Add(lbItem);
                                }
                            }
                            catch (Exception ex)
                            {

                            }

                            //v2025.04.17 - Revisions Table
                            var dtRevisions = new DataTable(sRevisionsTableName);
                            var colNo = new DataColumn(sNoColumn);
                            var colRevision = new DataColumn(sRevisionColumn);
                            var colBy = new DataColumn(sByColumn);
                            var colDate = new DataColumn(sDateColumn);
                            
                            dtRevisions.Columns.Add(colNo);
                            dtRevisions.Columns.Add(colRevision);
                            dtRevisions.Columns.Add(colBy);
                            dtRevisions.Columns.Add(colDate);

                            // Filled by PrepareData through ref and then written into the title
                            // block by ModifyIndividualTileElements.
                            string sLastRevisionNo = "";

                            // PrepareData runs outside any QueuedTask. It works on the four
                            // generators, dtRevisions and sLastRevisionNo by ref. It receives
                            // Layout_, which is the template and not the page copy, along with the
                            // band elements found on the copy.
                            PrepareData(Layout_, iScale, tile, ref genProfileBand, ref genCrossSectionBand, 
                                bDrawCrossSectionsBand, 
                                CrossSectionBandElement, ref genOwnershipBand, 
                                ref genMaterialBand, iTotalPages, Unit, lstTextStyles, cps, bDrawPIs, bDrawProfileBand, 
                                bDrawOwnershipBand, outputLocation, sPageNumberText, iProfStationAngle, Globals.SurfaceList.ToList(), GTYPE,
                                ATYPE, pRouteHorizontal, pRouteSlope, bDrawOwnershipBand, lstFieldAndTextStyle, dProfVertScale, AID, ProjID, ProfileBandElement, 
                                OwnershipBandElement, 
                                pRouteEquation, tsStationsTextStyle, pElevationLabelsTextStyle, iDefaultMaterial, SymbolStyles, sDefaultMaterialDescription, 
                                tsDimensionsTextStyle, tsPointLabelsTextStyle, iStationDecimalPlaces, iPointMaterialPlacement, iLinearMaterialPlacement, 
                                iLinearMaterialTextOffset, iPointMaterialTextOffset, iHorizontalAlignmentStations, tsLineLabelsTextStyle, dtBillOfMaterials, 
                                bReplaceFTwithSingleQuote, bMaterialStationsShow, bMaterialLeader, bDrawDimensionLines, bBubbleAroundMatNum, MaterialsBandElement, 
                                Styles, bDrawBOM, bMaterialsDrawMatchlines, bDrawMaterialBreaklines, bDrawDimensionText, bDoNotDrawMarkerSymbols, 
                                iStationLabelPlacementY, bDoNotOverlapMaterialNumbers, xtraCols, ref dtRevisions, ref sLastRevisionNo, bProfStationsOnTop, bProfStationsOnBottom, 
                                bProfElevationsOnLeft, bProfElevationsOnRight, 
                                formatStation, rightToLeft);
                            lstGraphBands.Clear();
                            GC.Collect();
                            // Graph event band tabs are read from their header StackPanel: the
                            // CheckEdit at 0 decides selection, and the TextBlock at 1 gives the
                            // tab name passed to PrepareGraphData. A tab whose header fails these
                            // casts is logged and skipped.
                            foreach (DXTabItem tabItem in MainForm.tcGraphEventBands.Items)
                            {
                                try
                                {
                                    StackPanel headerPanel = (StackPanel)tabItem.Header;
                                    string tabName = ((TextBlock)headerPanel.Children[1]).Text;
                                    bool selectedTab = (bool)((CheckEdit)headerPanel.Children[0]).IsChecked;
                                    if (selectedTab)
                                    {
                                        var genBand = PrepareGraphData(tabItem,
                                                 pRouteHorizontal,
                                                 pRouteSlope,
                                                 pRouteEquation,
                                                 Layout_,
                                                AID,
                                                (bool)MainForm.chkProfCenterGridInBand.IsChecked,
                                                tabName, MajorGridSymbol, MinorGridSymbol, formatStation);
                                        lstgenBand.Add(genBand);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Error getting graph data from control:  " + ex.Message, false);
                                }
                            }

                            // All drawing for the page happens in one QueuedTask.Run, with the
                            // progressor passed so the task reports to the dialog. A return inside
                            // this lambda only ends the lambda; the cancellation test right after
                            // it then returns from the method. Most steps inside catch and log
                            // their own errors, so one failed band leaves the others drawn.
                            await QueuedTask.Run(() =>
                            {
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                //v2025.04.26 - Track progress on individual scripts.
                                Globals.ProgressBox.WriteLine("Populating sheet elements with basic information...", false);

                                // Title block text, dates, scale captions, equation stations
                                // formatted with formatStation, and revision data are written into
                                // the layout copy first, before any band.
                                ModifyIndividualTileElements(newlyt, sPageNumberText, sApprovedBy, sCheckedBy, sDrawnBy, sClientName, sCompanyName, sProjectName, sDateApproved, sDateChecked, sDateDrawn, sDrawingNumber, sFileName, tile.dBeginEquationStation.ToString(formatStation), tile.dEndEquationStation.ToString(formatStation), sVerticalScale, sHorizontalScale, upperCase, lScale, outputLocation, dtRevisions, sLastRevisionNo, sRevisionsTableName, tile);
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                try
                                {
                                    if (bDrawRevisionsTable)
                                    {
                                        Globals.ProgressBox.WriteLine($"Drawing Revisions Table for page {iPage}", false);
                                        cps.Progressor.Status = "Drawing Revisions Table...";
                                        // The sort expression is the number column followed by
                                        // ASC, for example "No. ASC".
                                        PopulateTableOnLayout(dtRevisions, sRevisionsTableName.Replace("Table.", ""), newlyt, $"{sNoColumn} ASC");
                                    }
                                }
                                catch (Exception ex)
                                {

                                }

                                try
                                {
                                    // Only visible custom tables are drawn, and every table in the
                                    // list was created with Visible set to true.
                                    if (lstCustomTables.Count > 0)
                                    {
                                        Globals.ProgressBox.WriteLine($"Drawing Custom Tables for page {iPage}", false);
                                        cps.Progressor.Status = "Drawing Custom Tables...";
                                        foreach (CustomTable ct in lstCustomTables)
                                        {
                                            if (ct.Visible)
                                            {
                                                // Each custom table is built against the current
                                                // tile and the plan-view Map_, using its own map
                                                // table name.
                                                BuildLayoutCustomTable(ct, tile, newlyt, Map_, formatStation, ct.MapTableName);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Error Drawing Custom Tables: " + ex.Message, false);
                                }
                                GC.Collect();
                                Globals.ProgressBox.WriteLine($"Preparing crossings / event layers for page {iPage}.", false);
                                // PrepareCrossingLayers fills the polygon band list, the linear
                                // event band list and lstLabelTables by ref. The PI step and the
                                // label drawing below depend on that label table list.
                                PrepareCrossingLayers(lstCrossingLayers, ProjID, AID, newlyt, lstTextStyles, tsStationsTextStyle, tile,
                                    ref lstgenPolygonBand, ref lstgenLinearEventBand, ref lstLabelTables, upperCase, Map_, formatStation, filterPI, rightToLeft);
                                Globals.ProgressBox.WriteLine($"Completed Preparing crossings / event layers for page {iPage}.", false);
                                GC.Collect();
                                // PIs share a label table with any crossing layer assigned to the
                                // same band, so lstLabelTables is searched by the PI band name.
                                // With no match, a new point event label table is made and the PIs
                                // appended. With a match, a copy receives the PIs and takes the
                                // found table's place in the list under the same name, so the band
                                // is drawn once with both sets.
                                if (bDrawPIBand)
                                {
                                    var bandRect = newlyt.FindElement(sPIBand);
                                    
                                    var lstLableTable = GetTableInTableListByName(lstLabelTables, sPIBand);
                                    // PITable is created from the chosen PI table name and filled
                                    // through ref by AppendPointsToLabelTable. Its rows feed the
                                    // PI layout table.
                                    var PITable = GlobalFunctions.CreatePITable(sPITable);

                                    if (lstLableTable == null)
                                    {
                                        Globals.ProgressBox.WriteLine($"Creating data for label band on page {tile.iPage}. ({PITable.Rows.Count} Rows.)", false);
                                        lstLableTable = GlobalFunctions.CreatePointEventLabelTable(sPIBand);
                                        if (lstLableTable != null)
                                        {
                                            AppendPointsToLabelTable(ref lstLableTable, dtPIs, tile, tsPIBandITextStyle, StationBandElement,
                                                sUnits, bWordWrapPIs, upperCase, AID, ref PITable, formatStation, filterPI, true, bDrawStationLeaderToBandBottomPIs, SymbolType.NoSymbol, "", rightToLeft);

                                        }
                                        lstLabelTables.Add(lstLableTable);
                                    }
                                    else
                                    {
                                        // Copy to preserve data.
                                        DataTable LabelTable3 = lstLableTable.Copy();
                                        LabelTable3.TableName = sPIBand;
                                        lstLabelTables.Remove(lstLableTable);

                                        AppendPointsToLabelTable(ref LabelTable3, dtPIs, tile, tsPIBandITextStyle, StationBandElement,
                                            sUnits, bWordWrapPIs, upperCase, AID, ref PITable, formatStation, filterPI, true, bDrawStationLeaderToBandBottomPIs, SymbolType.NoSymbol, "", rightToLeft);

                                        LabelTable3.TableName = sPIBand;
                                        lstLabelTables.Add(LabelTable3);
                                    }

                                    // The PI layout table is drawn only when its option is on,
                                    // from the rows gathered for this tile.
                                    if (bCreatePITable)
                                    {
                                        Globals.ProgressBox.WriteLine($"Drawing PI Table for page {tile.iPage}. ({PITable.Rows.Count} Rows.)", false);
                                        cps.Progressor.Status = $"Drawing PI Table. ({PITable.Rows.Count} Rows).";
                                        BuildLayoutPITable(PITable, newlyt, sPITable, sDefAngleField, sStationField, sLatitudeField, sLongitudeField, sEastingField, sNorthingField, sTypeField);
                                    }
                                }
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                GC.Collect();
                                try
                                {
                                    cps.Progressor.Status = "Drawing Stationing and Label Bands...";
                                    
                                    // Each label table is drawn into the layout element whose name
                                    // equals the table name, so every table name must match a band
                                    // element in the template. The try wraps the whole loop, so
                                    // one failure stops the remaining label tables.
                                    foreach (DataTable LabelTable in lstLabelTables)
                                    {
                                            Globals.ProgressBox.WriteLine($"Drawing label band {LabelTable.TableName} for page {tile.iPage}.", false);
                                            var bandRect = newlyt.FindElement(LabelTable.TableName);
                                            var labelClass = new clsDrawLabelBand()
                                            {
                                            //V2025.09.12
                                            LabelTable = LabelTable,
                                                BandRectangle = bandRect,
                                                AID = AID,
                                                bWordWrap = bWordWrapPIs,
                                                leaderSpace = leaderSpacing,
                                                bLeaderToMapFrame = drawLeadersToMap,
                                                Units = sUnits,
                                                sFormatStation = formatStation
                                            };
                                            // Leader spacing, leaders to the map and word wrap set
                                            // before the loop apply to every label table, not only
                                            // the PI one.
                                            labelClass.DrawLabelBand(tile, newlyt, MapFrame_, Map_, pRouteHorizontal, pRouteSlope, pRouteEquation, lstTextStyles, cps, rightToLeft);
                                    }
                                    Globals.ProgressBox.WriteLine($"Completed drawing all point label bands for page {tile.iPage}", false);
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Error drawing label band: " + ex.Message, false);
                                }

                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                GC.Collect();
                                cps.Progressor.Value++;
                                // Only cross sections with a station in the tile's [begin, end)
                                // range are drawn. With a tile from 1000 to 2000, a section at
                                // 2000 falls on the next sheet. The band envelope is read from the
                                // generator's BandRectangle, which this method does not assign for
                                // genCrossSectionBand.
                                if (bDrawCrossSectionsBand && CrossSections != null && CrossSections.Count > 0)
                                {
                                    Globals.ProgressBox.WriteLine($"Drawing Cross-Section Band for page {tile.iPage}...", false);
                                    cps.Progressor.Status = "Drawing Cross-Section Band...";
                                    try
                                    {
                                        if(genCrossSectionBand != null)
                                        {
                                            genCrossSectionBand.EnvBand = genCrossSectionBand.BandRectangle.GetBounds(false);
                                            genCrossSectionBand.AType = ATYPE;
                                            genCrossSectionBand.StationsTS = tsStationsTextStyle;
                                            genCrossSectionBand.ElevationTS = tsStationsTextStyle;
                                            genCrossSectionBand.MajorLinesSymbol = MajorGridSymbol;
                                            genCrossSectionBand.MinorLinesSymbol = MinorGridSymbol;
                                            genCrossSectionBand.dMarginOffset = dCrossDefMarginOffset;
                                            genCrossSectionBand.formatStation = formatStation;
                                            DrawCrossSections(tile, genCrossSectionBand, iDecPlaces, newlyt, Map_, pRouteHorizontal, pRouteSlope, pRouteEquation,
                                                AID, sUnits, crossSectionGraphOffset, csHorizontalExaggeration, CrossSections.Where(x => x.Station >= tile.dBeginStation
                                                && x.Station < tile.dEndStation).ToList(), cps, formatStation, rightToLeft);
                                            Globals.ProgressBox.WriteLine($"Completed drawing cross-section band for page {tile.iPage}", false);

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Cross-Section Band Error: " + ex.Message, false);
                                    }
                                }
                                GC.Collect();
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                
                                // DOC needs both surfaces. With constant width on, the band is
                                // drawn through DrawLabelBandOnTheFly using dConstantWidthValue;
                                // otherwise DrawLabelBand is used. Both get dDOCFilter.
                                if (bDrawDOC && genDOCBand != null)
                                {
                                    try
                                    {
                                        if (surfBottom != null && surfNatGround != null)
                                        {
                                            cps.Progressor.Status = "Drawing Depth of Cover Band...";
                                            Globals.ProgressBox.WriteLine($"Drawing DOC band for page {tile.iPage}.", false);
                                            genDOCBand.BandRectangle = DOCBandElement;
                                            genDOCBand.txtStyle = txtStyleDOC;
                                            genDOCBand.Units = sUnits;
                                            genDOCBand.pipesurface = surfBottom;
                                            genDOCBand.groundsurface = surfNatGround;
                                            
                                            if (ConstDOC)
                                            {
                                                genDOCBand.DrawLabelBandOnTheFly(tile, newlyt, dConstantWidthValue, dDOCFilter, formatStation, rightToLeft);
                                            }
                                            else
                                            {
                                                genDOCBand.DrawLabelBand(tile, newlyt, dDOCFilter, formatStation, rightToLeft);
                                            }
                                            Globals.ProgressBox.WriteLine($"Completed drawing DOC band for page {tile.iPage}.", false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Error drawing DOC band:  " + ex.Message + " " + ex.StackTrace, false);
                                    }
                                }
                                GC.Collect();
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                // Profiles are drawn only when surfaces exist. Graph feature
                                // surfaces and surfaces not flagged for the profile are left out,
                                // and the rest are ordered by Priority. OrderBy is stable, so
                                // equal priorities keep list order.
                                if (bDrawProfileBand && Globals.SurfaceList != null && Globals.SurfaceList.Count > 0)
                                {
                                    Globals.ProgressBox.WriteLine($"Drawing Profile Band for page {tile.iPage}...", false);
                                    try
                                    {
                                        if (genProfileBand != null)
                                        {

                                            cps.Progressor.Status = "Drawing Profile Band...";
                                            //  Keep the surface order, but remove graph features and features that are set to not be drawn in the profile.
                                            List<Surface> lstSurfacesToDraw = Globals.SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).ToList().Where(x => x.DrawInProfile == true).OrderBy(y => y.Priority).ToList();

                                            genProfileBand.EnvBand = genProfileBand.BandRectangle.GetBounds(false);
                                            genProfileBand.ATYPE = ATYPE;
                                            genProfileBand.pStationsTextStyle = tsStationsTextStyle;
                                            genProfileBand.ElevationTS = ElevationTS;
                                            // These casts rely on the combo index order matching
                                            // the enum order; an index of -1 becomes a value
                                            // outside the named members.
                                            genProfileBand.HTextAlignment = (ArcGIS.Core.CIM.HorizontalAlignment)iSurfaceFeaturesHorizontalTextJustification;
                                            genProfileBand.VTextAlignment = (ArcGIS.Core.CIM.VerticalAlignment)iSurfaceFeaturesVerticalTextJustification;
                                            genProfileBand.bDrawPointSymbols = bDrawSurfaceFeaturesPointSymbols;
                                            genProfileBand.bDrawSurfaceFeatures = bDrawSurfaceFeatures;
                                            genProfileBand.bDrawSurfaceFeatureText = bDrawSurfaceFeaturesText;
                                            genProfileBand.bDrawSurfaceFeatureStations = bDrawSurfaceFeaturesStations;
                                            genProfileBand.bDrawSurfaceFeatureLeaders = drawSurfaceFeaturesLeaderLines;
                                            genProfileBand.MajorLinesSymbol = MajorGridSymbol;
                                            genProfileBand.MinorLinesSymbol = MinorGridSymbol;
                                            genProfileBand.LeaderLineSym = LeaderLineSymbol;
                                            genProfileBand.isInches = profileIsInches;
                                            //v2025.04.08
                                            genProfileBand.bDrawSurfaceFeaturesHorizontal = drawSurfaceFeaturesHorizontally;
                                            bool bAddAlignment = false;
                                            // bAddAlignment is set only when this tile's page
                                            // number equals the group's tile count, which is the
                                            // last sheet when pages are numbered from 1.
                                            if (tile.iPage == lstTiles.Count)
                                            {
                                                bAddAlignment = true;
                                            }
                                            DrawProfile(tile, genProfileBand, newlyt, Map_, pRouteHorizontal, pRouteSlope, pRouteEquation,
                                                AID, sUnits, iVerticalScale, iHorizSpacing, dVerticalSpacing, bConstantRange, dBottomElevationValue, iDecPlaces, profileOffsetGapPercentage,
                                                    bFlipData, iMinorVerticalLines, iMinorHorizontalLines, lstSurfacesToDraw, bCenterProfileInBand, bAddAlignment, drawSurfaceLabelsHorizontally, drawSurfaceLabelArrows, cps, formatStation, rightToLeft);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Error Drawing Profile Band: " + ex.Message, false);
                                    }
                                }

                                GC.Collect();
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                // Graph bands from checked tabs are drawn one at a time. The try
                                // wraps the loop, so an exception stops the remaining graph bands
                                // for this page.
                                if (lstgenBand.Count > 0)
                                {
                                    try
                                    {
                                        cps.Progressor.Status = "Drawing Graph Band(s).";
                                        Globals.ProgressBox.WriteLine($"Drawing graph band for page {tile.iPage}.", false);
                                        //  v2025.04.26 - Graph lines not centering in band, orientation not updating with LTR/ RTL.
                                        foreach (var cband in lstgenBand)
                                        {
                                            // Each graph band takes the profile station angle just
                                            // before drawing, overriding whatever PrepareGraphData
                                            // set.
                                            cband.StationRotation = iProfStationAngle;
                                            DrawGraphBand(cband, cband.sTabName, tile, AID, newlyt,
                                            pRouteHorizontal, pRouteSlope, pRouteEquation, StationTS, ElevationTS, Layout_, cps, rightToLeft, formatStation);
                                                GC.Collect();
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                return;
                                            }
                                            cps.Progressor.Value++;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Error drawing graph band:  " + ex.Message + " " + ex.StackTrace, false);
                                    }

                                }
                                GC.Collect();
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                // Ownership drawing gets its display options first. The ownership
                                // table is drawn afterward from the source;target pairs collected
                                // before the layout was copied.
                                if (bDrawOwnershipBand)
                                {
                                    Globals.ProgressBox.WriteLine($"Drawing ownership band for page {tile.iPage}.", false);
                                    cps.Progressor.Status = "Drawing Ownership Band...";
                                    try
                                    {
                                        if (genOwnershipBand != null)
                                        {
                                            genOwnershipBand.bDrawStations = bOwnershipDrawStations;
                                            genOwnershipBand.bWidthAtBottom = bWidthAtBottom;
                                            genOwnershipBand.bUseSlopeAsDistance = bUseSlopeAsDistance;
                                            genOwnershipBand.bWordWrap = bOwnershipWordWrap;
                                            genOwnershipBand.DogLegsEnabled = bOwnershipDogLegs;
                                            genOwnershipBand.bRoddageDistance = bDisplayRoddage;
                                            genOwnershipBand.bBreaklines = bOwnershipBreaklines;
                                            genOwnershipBand.BreakLinesSymbol = BreakLinesSymbol;
                                            genOwnershipBand.tsStationsTextStyle = tsStationsTextStyle;
                                            genOwnershipBand.tsDistanceTextStyle = tsOwnershipDistanceTextStyle;
                                            genOwnershipBand.useSingleQuoteInsteadOfFT = useSingleQuoteInOnwership;

                                            //v2025.09.12 - Break out LTR / RTL
                                            try
                                            {
                                                // Ownership drawing splits by direction into
                                                // DrawOwnershipRTL and DrawOwnershipLTR, with
                                                // decplaces 0. An error while drawing shows a
                                                // message box, and the page carries on to the
                                                // ownership table.
                                                if(rightToLeft)
                                                {
                                                    genOwnershipBand.DrawOwnershipRTL(tile, newlyt, decplaces, sUnits, cps, upperCase, formatStation);
                                                }
                                                else
                                                {
                                                    genOwnershipBand.DrawOwnershipLTR(tile, newlyt, decplaces, sUnits, cps, upperCase, formatStation);
                                                }
                                            }
                                            catch(Exception ex)
                                            {
                                                System.Windows.MessageBox.Show("Error preparing to draw the ownership band:  " + ex.Message);
                                            }
                                            
                                            GC.Collect();
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                return;
                                            }
                                            cps.Progressor.Value++;
                                            // The ownership table is drawn only when the ownership
                                            // band step ran, because it sits inside the band
                                            // branch.
                                            if (bDrawOwnershipTable)
                                            {
                                                cps.Progressor.Status = "Drawing Ownership Table...";
                                                Globals.ProgressBox.WriteLine($"Drawing ownership table for page {tile.iPage}.", false);
                                                DrawLayoutOwnershipTable(tile, newlyt, sLayoutOwnershipTableName, 0, AID, lstSourceToTarget, formatStation);
                                                Globals.ProgressBox.WriteLine($"Completed drawing ownership table for page {tile.iPage}.", false);
                                            }
                                        }

                                        GC.Collect();
                                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                        {
                                            return;
                                        }
                                        cps.Progressor.Value++;


                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Error Drawing Ownership Band:  " + ex.Message + "\n" + ex.StackTrace, false);
                                    }


                                }

                                GC.Collect();
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                // Polygon bands pick their routine by dog leg type. SpreadOut and
                                // Compressed both call Decompress, while Standard, and layers
                                // without dog legs, call the RTL or LTR band drawer. A dog leg
                                // type outside these three draws nothing. One try wraps the loop,
                                // so an exception stops the remaining polygon bands.
                                if (lstgenPolygonBand.Count > 0)
                                {
                                    
                                    try
                                    {

                                        cps.Progressor.Status = "Drawing Polygon Band(s)...";
                                        foreach (var PolygonGen in lstgenPolygonBand)
                                        {
                                            Globals.ProgressBox.WriteLine($"Drawing polygon band \"{PolygonGen.aCrossingLayer.LayerName}\" for page {tile.iPage}.", false);
                                            PolygonGen.map = Map_;
                                            PolygonGen.tsStationsTextStyle = tsStationsTextStyle;
                                            PolygonGen.BreakLinesSymbol = BreakLinesSymbol;

                                            // Decompress receives the direction as rightToLeft
                                            // instead of being split into two calls as the
                                            // standard drawers are.
                                            if (PolygonGen.aCrossingLayer.DogLegs)
                                            {
                                                if (PolygonGen.aCrossingLayer.thisDogLegType == DogLegType.SpreadOut)
                                                {
                                                    PolygonGen.Decompress(tile, newlyt, upperCase, cps, formatStation, rightToLeft);
                                                }
                                                else if (PolygonGen.aCrossingLayer.thisDogLegType == DogLegType.Compressed)
                                                {
                                                    PolygonGen.Decompress(tile, newlyt, upperCase, cps, formatStation, rightToLeft);
                                                }
                                                else if (PolygonGen.aCrossingLayer.thisDogLegType == DogLegType.Standard)
                                                {
                                                    if(rightToLeft)
                                                    {
                                                        PolygonGen.DrawPolygonsBand_RTL(tile, newlyt, false, false, decplaces, upperCase,
                                                        PolygonGen.aCrossingLayer.WordWrap, PolygonGen.aCrossingLayer.DogLegs,
                                                        sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                    }
                                                    else
                                                    {
                                                        PolygonGen.DrawPolygonsBand_LTR(tile, newlyt, false, false, decplaces, upperCase,
                                                        PolygonGen.aCrossingLayer.WordWrap, PolygonGen.aCrossingLayer.DogLegs,
                                                        sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if(rightToLeft)
                                                {
                                                    PolygonGen.DrawPolygonsBand_RTL(tile, newlyt, false, false, decplaces, upperCase,
                                                   PolygonGen.aCrossingLayer.WordWrap, PolygonGen.aCrossingLayer.DogLegs,
                                                   sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                }
                                                else
                                                {
                                                    PolygonGen.DrawPolygonsBand_LTR(tile, newlyt, false, false, decplaces, upperCase,
                                                   PolygonGen.aCrossingLayer.WordWrap, PolygonGen.aCrossingLayer.DogLegs,
                                                   sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                }
                                            }
                                            Globals.ProgressBox.WriteLine($"Completed drawing polyggon band \"{PolygonGen.aCrossingLayer.LayerName}\" for page {tile.iPage}.", false);
                                            GC.Collect();
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                return;
                                            }
                                            cps.Progressor.Value++;
                                        }
                                    }


                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine("Error Drawing Polygon Crossing Band:  " + ex.Message + ":  " + ex.StackTrace, false);
                                    }

                                }

                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                GC.Collect();
                                // Linear event bands follow the same choice as polygon bands, with
                                // Compressed and SpreadOut both calling Compress. Here the try is
                                // per layer, so a failing layer is logged and the next one is
                                // still drawn.
                                if (lstgenLinearEventBand.Count > 0)
                                {
                                    cps.Progressor.Status = "Drawing Linear Events Band...";
                                    foreach (var LinearGen in lstgenLinearEventBand)
                                    {
                                        try
                                        {
                                            Globals.ProgressBox.WriteLine($"Drawing linear event band \"{LinearGen.aCrossingLayer.LayerName}\" for page {tile.iPage}.", false);
                                            LinearGen.map = Map_;
                                            
                                            LinearGen.tsStationsTextStyle = tsStationsTextStyle;
                                            LinearGen.BreakLinesSymbol = BreakLinesSymbol;
                                            // The band symbols and station style are set on each
                                            // generator before its dog leg choice.
                                            if (LinearGen.aCrossingLayer.DogLegs)
                                            {
                                                if (LinearGen.aCrossingLayer.thisDogLegType == DogLegType.Compressed)
                                                {
                                                    LinearGen.Compress(tile, newlyt, upperCase, true, cps, formatStation, rightToLeft);
                                                }
                                                else if (LinearGen.aCrossingLayer.thisDogLegType == DogLegType.SpreadOut)
                                                {
                                                    LinearGen.Compress(tile, newlyt, upperCase, true, cps, formatStation, rightToLeft);
                                                }
                                                else if (LinearGen.aCrossingLayer.thisDogLegType == DogLegType.Standard)
                                                {
                                                    if (rightToLeft)
                                                    {
                                                        LinearGen.DrawLinearEventsBand_RTL(tile, newlyt, false, false, decplaces, upperCase,
                                                        LinearGen.aCrossingLayer.WordWrap, LinearGen.aCrossingLayer.DogLegs,
                                                        sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                    }
                                                    else
                                                    {
                                                        LinearGen.DrawLinearEventsBand_LTR(tile, newlyt, false, false, decplaces, upperCase,
                                                        LinearGen.aCrossingLayer.WordWrap, LinearGen.aCrossingLayer.DogLegs,
                                                        sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if(rightToLeft)
                                                {
                                                    LinearGen.DrawLinearEventsBand_RTL(tile, newlyt, false, false, decplaces, upperCase,
                                                    LinearGen.aCrossingLayer.WordWrap, LinearGen.aCrossingLayer.DogLegs,
                                                    sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                }
                                                else
                                                {
                                                    LinearGen.DrawLinearEventsBand_LTR(tile, newlyt, false, false, decplaces, upperCase,
                                                    LinearGen.aCrossingLayer.WordWrap, LinearGen.aCrossingLayer.DogLegs,
                                                    sUnits, bUseSlopeAsDistance, cps, formatStation, rightToLeft);
                                                }
                                            }
                                            Globals.ProgressBox.WriteLine($"Completed drawing linear event band \"{LinearGen.aCrossingLayer.LayerName}\" for page {tile.iPage}.", false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Globals.ProgressBox.WriteLine($"Error drawing linear event band \"{LinearGen.aCrossingLayer.LayerName}\" for page {tile.iPage}. {ex.Message} - {ex.StackTrace}", false);
                                        }
                                        GC.Collect();
                                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                        {
                                            return;
                                        }


                                        cps.Progressor.Value++;

                                    }

                                }

                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                GC.Collect();
                                // The materials band gets its symbols and flags just before
                                // DrawMaterials. A failure shows a modal message box from inside
                                // the task, and the page continues.
                                if (bDrawMaterials)
                                {
                                    try
                                    {
                                        if (genMaterialBand != null)
                                        {
                                            if (!cps.Progressor.CancellationToken.IsCancellationRequested)
                                            {
                                                cps.Progressor.Status = "Drawing Materials Band...";
                                                Globals.ProgressBox.WriteLine("Drawing Materials Band", false);
                                            }
                                            genMaterialBand.tsStationsTextStyle = tsStationsTextStyle;
                                            genMaterialBand.BreakLinesSymbol = BreakLinesSymbol;
                                            genMaterialBand.MatchLinesSymbol = BreakLinesSymbol;
                                            genMaterialBand.DimensionLinesSymbol = DimensionLinesSymbol;
                                            genMaterialBand.bRemoveDups = bRemoveDups;
                                            genMaterialBand.FlipSecondary = bFlipLabels;
                                            genMaterialBand.FlipSecondaryStations = bFlipStations;
                                            genMaterialBand.bDrawLeadersToStations = bDrawStationLeaderMaterialsBand;
                                            // DrawMaterials draws this tile's materials onto the
                                            // layout copy. The BOM rows read next come from the
                                            // generator's dtBOM.
                                            genMaterialBand.DrawMaterials(tile, newlyt, cps, formatStation, rightToLeft);
                                            GC.Collect();
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                return;
                                            }
                                            cps.Progressor.Value++;
                                            if (bDrawBOM)
                                            {
                                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                                {
                                                    return;
                                                }
                                                // The BOM layout table is drawn only when dtBOM has
                                                // rows, using the table and column names chosen
                                                // earlier.
                                                if (genMaterialBand.dtBOM.Rows.Count > 0)
                                                {
                                                    cps.Progressor.Status = "Drawing Bill of Materials Table...";
                                                    Globals.ProgressBox.WriteLine($"Drawing BOM table ({genMaterialBand.dtBOM.Rows.Count} Rows).", false);
                                                    BuildMaterialsLayoutTable(genMaterialBand, sBOMTableName, sItemColumnName, sDescriptionColumnName, sQuantityColumnName, sUOMColumnName, bAppendUOM, upperCase, newlyt, tile, ATYPE);
                                                    Globals.ProgressBox.WriteLine("Completed drawing BOM table.", false);
                                                }
                                            }
                                            GC.Collect();
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                return;
                                            }
                                            cps.Progressor.Value++;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show("Error Drawing Materials Band:  " + ex.Message + "\n\n" + ex.StackTrace, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                                    }


                                }

                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                GC.Collect();
                                try
                                {
                                    if (!cps.Progressor.CancellationToken.IsCancellationRequested)
                                    {
                                        cps.Progressor.Status = "Drawing North Arrow...";
                                        Globals.ProgressBox.WriteLine($"Drawing the North Arrow for page {tile.iPage}.", false);
                                    }
                                    // The anchor coordsNA was computed once before the loop and is
                                    // the same on every page. With no style selected, reading
                                    // SymbolKey throws; the error is shown and logged, and the
                                    // page continues.
                                    if (bDrawNorthArrow)
                                    {
                                        DrawNorthArrow(newlyt, MapFrame_, MyNorthArrowStyle.SymbolKey, (int)iNorthArrowSize, (int)iNorthArrowHaloSize, coordsNA, colorNA, haloNA, Styles, MyNorthArrowStyle);
                                    }
                                    Globals.ProgressBox.WriteLine("Completed drawing the north arrow.", false);
                                    GC.Collect();
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("Error Drawing North Arrow: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                                    Globals.ProgressBox.WriteLine("Error Drawing North Arrow: " + ex.Message, false);
                                    Globals.ProgressBox.WriteLine("Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);
                                }
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                GC.Collect();
                                cps.Progressor.Value++;
                                try
                                {
                                    if (!cps.Progressor.CancellationToken.IsCancellationRequested)
                                    {
                                        cps.Progressor.Status = "Drawing Match Lines...";
                                        Globals.ProgressBox.WriteLine($"Drawing Match Lines for page {tile.iPage}.", false);
                                    }
                                    // Match-line reference text comes from the Sheet table when
                                    // that option and a field are set. For page 5 of 10 left to
                                    // right, the previous reference reads SheetNo 4 and the next
                                    // reads SheetNo 6; right to left swaps them. Page 1 has only a
                                    // next neighbor and the last page only a previous one.
                                    string prevRefPage = "";
                                    string nextRefPage = "";
                                    try
                                    {
                                        if (drawMLTextSheetTable && mlSheetField.Length > 0)
                                        {
                                            // The Sheet table is queried again for every page,
                                            // filtered by this group.
                                            DataTable dtSheets = GlobalFunctions.QueryDataTable($"SELECT * FROM [Sheet] WHERE [GroupID] = {GroupID}", "");
                                            if (dtSheets.Rows.Count > 0)
                                            {


                                                // A SheetNo with no row leaves drPrev or drNext
                                                // empty, and indexing [0] throws. The catch logs it,
                                                // and the references stay empty for this page.
                                                if (tile.iPage > 1 && tile.iPage < iTotalPages)
                                                {
                                                    DataRow[] drPrev = dtSheets.Select($"SheetNo = {tile.iPage - 1}");
                                                    DataRow[] drNext = dtSheets.Select($"SheetNo = {tile.iPage + 1}");

                                                    if (!rightToLeft)
                                                    {
                                                        prevRefPage = drPrev[0][mlSheetField].ToString();
                                                        nextRefPage = drNext[0][mlSheetField].ToString();
                                                    }
                                                    else
                                                    {
                                                        prevRefPage = drNext[0][mlSheetField].ToString();
                                                        nextRefPage = drPrev[0][mlSheetField].ToString();
                                                    }
                                                }
                                                else if (tile.iPage == 1)
                                                {
                                                    DataRow[] drNext = dtSheets.Select($"SheetNo = {tile.iPage + 1}");

                                                    if (!rightToLeft)
                                                    {
                                                        prevRefPage = "";
                                                        nextRefPage = drNext[0][mlSheetField].ToString();
                                                    }
                                                    else
                                                    {
                                                        nextRefPage = "";
                                                        prevRefPage = drNext[0][mlSheetField].ToString();
                                                    }
                                                }
                                                else if (tile.iPage == iTotalPages)
                                                {
                                                    DataRow[] drPrev = dtSheets.Select($"SheetNo = {tile.iPage - 1}");
                                                    if (!rightToLeft)
                                                    {
                                                        prevRefPage = drPrev[0][mlSheetField].ToString();
                                                        nextRefPage = "";
                                                    }
                                                    else
                                                    {
                                                        nextRefPage = drPrev[0][mlSheetField].ToString();
                                                        prevRefPage = "";
                                                    }

                                                }
                                            }
                                        }
                                        
                                    }
                                    catch (Exception ex)
                                    {
                                        Globals.ProgressBox.WriteLine($"Error getting Match Lines reference text data for page {tile.iPage}: {ex.Message}", false);
                                    }
                                    
                                    // DrawMatchLines gets every match-line option, the unit factor
                                    // and both reference strings. An exception is logged, and the
                                    // page moves on to export.
                                    DrawMatchLines(newlyt, tile, iScale, Unit, dUnitConvert, MapFrame_, tsMatchLine, MatchLinesSymbol, iTotalPages, lstTextStyles, bDrawMatchLines,
                                        bDrawMatchLineText, bDrawRefPage, bDrawRefPageNewLine, dShiftMLText, matchLinePlacements, formatStation,
                                        matchlinePrefix, MLoffset, MLoffsetPercentage,
                                        drawMLPerpendicular,
                                        prevRefPage, nextRefPage, drawMLPerpendicular, upperCase, rightToLeft);
                                    

                                    Globals.ProgressBox.WriteLine($"Completed drawing Match Lines for page {tile.iPage}.", false);
                                }

                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine($"Error drawing Match Lines for page {tile.iPage}: {ex.Message}", false);

                                }
                                GC.Collect();
                                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                {
                                    return;
                                }
                                cps.Progressor.Value++;
                                // Output paths for this page: the PDF uses the tile's file name as
                                // stored, and the PAGX uses the drawing name plus .pagx. An output
                                // folder D:\Sheets and drawing SHT-01 give D:\Sheets\SHT-01.pagx.
                                // They are set last in the lambda and used after it.
                                path_pdf = outputLocation + "\\" + tile.sFileName;
                                path_pagx = outputLocation + "\\" + tile.sDrawingName + ".pagx";
                            }, cps.Progressor);
                        GC.Collect();
                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            return;
                        }
                        cps.Progressor.Value++;
                        // PAGX export runs in its own task after drawing. A failure is logged, and
                        // the PDF step still runs.
                        if ((bool)MainForm.chkExportPAGX.IsChecked)
                        {
                            await QueuedTask.Run(() =>
                            {
                                try
                                {
                                    newlyt.SaveAsFile(path_pagx, true);
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine("Failed to Export PAGX file. Exception in " + GlobalFunctions.GetInfoFromException(MethodInfo.GetCurrentMethod()) + ": " + ex.Message, false);
                                }
                            });
                        }
                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            return;
                        }
                        cps.Progressor.Value++;
                        GC.Collect();
                        // PDF export is skipped entirely when the export option is off; the layout
                        // is still disposed below.
                        if (bExportPDFs)
                        {
                            try
                            {
                            	// PDF settings are read from the form on every page. Compression,
                            	// quality and layer attribute options are combo indexes cast to
                            	// the export enums, so combo item order must match enum order.
                            	var PDF = new PDFFormat
                            	{
                            		OutputFileName = path_pdf,
                            		Resolution = Convert.ToInt32(MainForm.numDPI.Value),
                            		DoCompressVectorGraphics = (bool)MainForm.chkCompressVectorGraphics.IsChecked,
                            		DoEmbedFonts = (bool)MainForm.chkEmbedFonts.IsChecked,
                            		HasGeoRefInfo = (bool)MainForm.chkEmbedGeoInfo.IsChecked,
                            		ImageCompression = (ImageCompression)MainForm.cboImageCompression.SelectedIndex,
                            		ImageQuality = (ImageQuality)MainForm.cboImageQuality.SelectedIndex,
                            		LayersAndAttributes = (LayersAndAttributes)MainForm.cboLayerAttributes.SelectedIndex,
                            		DoFullRasterization = (bool)MainForm.chkRasterize.IsChecked,
                            		DoConvertCharacterMarkerSymbolsToPolygon = (bool)MainForm.chkConvertSymbolsToPolygons.IsChecked,
                            		ImageCompressionQuality = Convert.ToInt32(MainForm.numCompression.Value),
                            	};
                                try
                                {
                                    bool bSaveLayouts = (bool)MainForm.chkSaveLayouts.IsChecked;
                                    bool bReplacePDF = (bool)MainForm.chkReplacePDFs.IsChecked;
                                    cps.Progressor.Status = "Exporting \"" + tile.sFileName + "\"";
                                    cps.Progressor.Message = $"Exporting Page {tile.iPage} ({iCurrent} of {lstPages.Count})";
                                    Globals.ProgressBox.WriteLine($"Exporting \"{tile.sFileName}\" ({iCurrent} of {lstPages.Count})", false);
                                    if (bExportPDFs)
                                    {
                                        bool bExportPage = true;
                                        // This loop decides whether the page is exported. Without
                                        // the replace option, or when no file exists, it breaks at
                                        // once and exports. When replacing, it deletes the
                                        // existing PDF; on failure it prompts, and the answer
                                        // decides whether to retry, skip or stop.
                                        while (true)
                                        {
                                            bool bDelete = false;
                                            if (bReplacePDF && File.Exists(path_pdf))
                                            {
                                                try
                                                {
                                                    try
                                                    {
                                                        File.Delete(path_pdf);
                                                        Globals.ProgressBox.WriteLine(path_pdf + " deleted successfully.", false);
                                                        bDelete = true;
                                                    }
                                                    catch (IOException ex)
                                                    {
                                                        System.Windows.MessageBox.Show($"Failed to delete {path_pdf}. I/O Error: {ex.Message}.", "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                                    }
                                                    catch (UnauthorizedAccessException uaex)
                                                    {
                                                        System.Windows.MessageBox.Show($"Failed to delete {path_pdf}. The OS denied access because of an I/O security error:  " + uaex.Message, "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                                    }
                                                    catch (ArgumentException argex)
                                                    {
                                                        System.Windows.MessageBox.Show($"Failed to delete {path_pdf}. Arcgument Exception Detail: " + argex.Message, "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                                    }
                                                    catch (NotSupportedException nsex)
                                                    {
                                                        System.Windows.MessageBox.Show($"Failed to delete {path_pdf}. Not Supported: " + nsex.Message, "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        System.Windows.MessageBox.Show($"Failed to delete {path_pdf}.  Error Detail: {ex.Message}.", "Lightning NexGen", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                                                    }

                                                    if (!bDelete)
                                                    {
                                                        // Show the message box and capture the result
                                                        MessageBoxResult result = System.Windows.MessageBox.Show($"Could not delete {path_pdf}.\n\nIf you have it open, you will need to close it before continuing.\n\nClick Yes to try again.\n\nIf you would like to continue without exporting this page to a PDF, click No.\n\nIf you would you rather stop exporting sheets, click Cancel.",
                                                                                                    "Lightning NexGen",
                                                                                                    MessageBoxButton.YesNoCancel,
                                                                                                    MessageBoxImage.Warning);

                                                        // Handle the user response
                                                        if (result == MessageBoxResult.Yes)
                                                        {
                                                            // Yes retries by restarting the loop at the
                                                            // existence check.
                                                            continue;
                                                        }
                                                        else if (result == MessageBoxResult.No)
                                                        {
                                                            // No skips only this page's PDF; the layout removal
                                                            // and the next pages still run.
                                                            bExportPage = false;
                                                            break;
                                                        }
                                                        else if (result == MessageBoxResult.Cancel)
                                                        {
                                                            // Cancel jumps to BYPASSPDFEXPORT, leaving the page
                                                            // loop and skipping the merge.
                                                            goto BYPASSPDFEXPORT;
                                                        }
                                                        try
                                                        {
                                                            bDelete = DeleteFile(path_pdf);
                                                            Globals.ProgressBox.WriteLine($"{path_pdf} deleted successfully with kernel32.", false);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            bDelete = false;
                                                            Globals.ProgressBox.WriteLine($"Failed to delete {path_pdf}.  Error Detail: {ex.Message}.", false);
                                                        }
                                                    }

                                                    if (!bDelete)
                                                    {
                                                        // Win32 error 32 is the sharing violation code,
                                                        // typically a file that another program holds open.
                                                        int errorCode2 = Marshal.GetLastWin32Error();
                                                        if (errorCode2 == 32)
                                                        {
                                                            Globals.ProgressBox.WriteLine($"Failed to delete {path_pdf}. Sharing violation detected.", false);
                                                        }
                                                        else
                                                        {
                                                            Globals.ProgressBox.WriteLine($"Failed to delete {path_pdf}. Error code: {errorCode2}", false);
                                                        }
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Globals.ProgressBox.WriteLine("Error occurred attempting to delete " + path_pdf + ": " + ex.Message, false);
                                                    bDelete = false;
                                                }

                                                if (bDelete)
                                                {
                                                    break;
                                                }
                                                else
                                                {
                                                    // Show the message box and capture the result

                                                    MessageBoxResult result = System.Windows.MessageBox.Show($"Could not delete {path_pdf}.\n\nIf you have it open, you will need to close it before continuing.\n\nClick Yes to try again.\n\nIf you would like to continue without exporting this page to a PDF, click No.\n\n" +
                                                        $"If you would you rather stop exporting sheets, click Cancel.",
                                                            "Lightning NexGen",
                                                            MessageBoxButton.YesNoCancel,
                                                            MessageBoxImage.Warning);

                                                    // Handle the user response
                                                    if (result == MessageBoxResult.Yes)
                                                    {
                                                        continue;
                                                    }
                                                    else if (result == MessageBoxResult.No)
                                                    {
                                                        bExportPage = false;
                                                        break;
                                                    }
                                                    else if (result == MessageBoxResult.Cancel)
                                                    {
                                                        goto BYPASSPDFEXPORT;
                                                    }
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                        // The PDF export runs on the main CIM thread. Its file
                                        // name joins the merge list only when Export completes
                                        // without an exception.
                                        if (bExportPage)
                                        {
                                            await QueuedTask.Run(() =>
                                            {
                                                try
                                                {
                                                    newlyt.Export(PDF);
                                                    Globals.ProgressBox.WriteLine("Exported \"" + tile.sFileName + "\" Successfully.", false);
                                                    if (bMergePDF)
                                                    {
                                                        lstPDFs.Add(PDF.OutputFileName);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    Globals.ProgressBox.WriteLine($"Failed to Export PDF. Exception in {GlobalFunctions.GetInfoFromException(System.Reflection.MethodInfo.GetCurrentMethod())}: {ex.Message} {ex.HResult.ToString()}, {ex.InnerException?.Message}, {ex.StackTrace}", false);
                                                }
                                            });
                                            GC.Collect();
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                return;
                                            }
                                            cps.Progressor.Value++;


                                        }
                                    }
                                    // Unless layouts are kept, the page's layout is removed from
                                    // the project after export. A cancellation seen here leaves
                                    // the page loop with break.
                                    if (!bSaveLayouts)
                                    {
                                        try
                                        {
                                            if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                                            {
                                                break;
                                            }
                                            await QueuedTask.Run(() =>
                                            {
                                                // The project item is found by the layout copy's
                                                // current name, which is the page name set after
                                                // copying.
                                                var toBeRemoved = Project.Current.GetItems<LayoutProjectItem>().FirstOrDefault(itm => itm.Name.Equals(newlyt.Name));
                                                Project.Current.RemoveItem(toBeRemoved);
                                            });
                                            Globals.ProgressBox.WriteLine("Removed layout successfully.", false);
                                        }
                                        catch (Exception ex)
                                        {
                                            Globals.ProgressBox.WriteLine("Failed to remove layout. Exception  " + ex.Message, false);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MessageBox.Show("There was an error exporting PDF " + tile.sFileName + ":  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);

                                }

                                GC.Collect();
                            }
                            catch (Exception ex)
                            {
                            }
                        }

                        // The layout object for this page is disposed after export or removal;
                        // newlyt is replaced by the next page's copy.
                        newlyt.Dispose();
                        iCurrent++;
                        if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                        {
                            return;
                        }
                        cps.Progressor.Value++;
                        GC.Collect();
                        // The index only advances here, after every step of the page has run.
                        iPageIndex++;
                    }
                    GC.Collect();

                // Total time is measured from firsttime, taken after the license wait and
                // initialization, so the final report leaves the license wait out.
                FinishTime = DateTime.Now;
                totaltime = FinishTime.Subtract(firsttime);
                if (cps.Progressor.CancellationToken.IsCancellationRequested == false)
                {
                    try
                    {
                        // Merging only runs when the run was not cancelled and the merge box is
                        // checked.
                        if ((bool)MainForm.chkMergePDFs.IsChecked)
                        {
                            string mergedtitle = MainForm.ShtGen.MyGroup.ThisGroupName;
                            string mergedfilename = MainForm.txtMergedFileName.Text;
                            // The merged file goes to the folder of the first exported PDF, so at
                            // least one PDF must have exported. With none, lstPDFs[0] throws and
                            // the merge is skipped.
                            string dirPath = Path.GetDirectoryName(lstPDFs[0]) + "\\";
                            if ((bool)MainForm.chkRightToLeft.IsChecked)
                            {
                                mergedtitle = mergedtitle + " Right to Left";
                            }
                            // An empty merged name defaults to project-alignment-Merged.pdf. Names
                            // that fail IsValidFilename are rewritten by the helper called next.
                            if (mergedfilename.Length == 0)
                            {
                                mergedfilename = MainForm.sProject + "-" + MainForm.sAlignmentName + "-Merged" + ".pdf";
                            }
                            if (!GlobalFunctions.IsValidFilename(mergedfilename))
                            {
                                mergedfilename = GlobalFunctions.FixFileName(mergedfilename);
                            }
                            // EndsWith is case-sensitive, so a name like Sheets.PDF becomes
                            // Sheets.PDF.pdf.
                            if (!mergedfilename.EndsWith(".pdf"))
                            {
                                mergedfilename = mergedfilename + ".pdf";
                            }
                            try
                            {
                                cps.Progressor.Message = "Merging PDFs to " + mergedfilename;
                                cps.Progressor.Status = "";
                                // The merger overwrites any existing merged file and keeps the
                                // page PDFs. Right-to-left runs get Right to Left appended to the
                                // merged title.
                                MergePDFs mg3 = new MergePDFs();
                                mg3.lstPDFs = lstPDFs;
                                mg3.bOverwrite = true;
                                mg3.bDeleteSourceFiles = false;
                                mg3.sGroupMergedTitle = mergedtitle;
                                mg3.mergedfilename = dirPath + mergedfilename;
                                mg3.ProcessPDFList();

                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine(ex.Message, false);
                            }
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                GC.Collect();
            // Reached after the merge step, or directly from Cancel in the PDF delete prompt, in
            // which case later pages and the merge are skipped.
            BYPASSPDFEXPORT:
                string timespent = FormatTimeSpent(totaltime);
                string stext = "";
                // A cancelled run hides and disposes the progress dialog and reports the
                // cancellation instead of the timing.
                if (cps.Progressor.CancellationToken.IsCancellationRequested == true)
                {
                    stext = "Cancelled Exporting Sheets.";
                    MessageBox.Show(stext, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                    pProgress.Hide();
                    pProgress.Dispose();
                    Globals.ProgressBox.WriteLine(stext, false);
                    return;
                }
                else
                {
                    pProgress.Hide();
                    pProgress.Dispose();
                    
                    // When PDFs or PAGX files were written, the user is asked whether to open the
                    // output folder.
                    if((bool)MainForm.chkExportPDFs.IsChecked || (bool)MainForm.chkExportPAGX.IsChecked)
                    {

                    stext = "Completed Exporting Sheets.\n\nTotal Time Elapsed: " + timespent + ".\n\n Would you like to open the output folder?";


                        if (MessageBox.Show(stext, "Lightning NexGen", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                        {
                            try
                            {
                                // With UseShellExecute, the folder path is opened by the shell's
                                // default handler rather than run as a program.
                                System.Diagnostics.Process.Start(new ProcessStartInfo()
                                {
                                    FileName = outputLocation,
                                    UseShellExecute = true,
                                });
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Could not open explorer - " + ex.Message, false);
                            }
                        }
                        Globals.ProgressBox.WriteLine("Complete.  Total Time Elapsed: " + timespent, false);
                        return;
                    }
                    else
                    {
                        stext = "Completed Exporting Sheets.\n\nTotal Time Elapsed: " + timespent;
                        MessageBox.Show(stext, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Information);
                        Globals.ProgressBox.WriteLine("Completed exporting sheets.", false);
                        return;
                    }
                }
            }

            catch (Exception ex)
            {
                // Errors that escape every inner handler land here. They are shown and logged, and
                // the run ends.
                MessageBox.Show("There was an error exporting sheets. " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("There was an error exporting sheets. " + ex.Message, false);
                return;
            }
        }
    }
}
