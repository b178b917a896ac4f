/*
 * Handles the alignment sheet window's tile generation button. It reads scale, units and route
 * choices from the form and builds a new TileGeneration with a configured Group. It then runs
 * DoGeneration on the ArcGIS worker thread under a cancelable progress dialog. After that it
 * proposes a unique sheet group name and asks the user to confirm it. It inserts one Group row,
 * and one Sheet row per generated tile, through ADODB, then reloads the group list, opens the
 * sheet name editor and re-imports the sheets. The form fields ShtGen, EnvMapFrame, GroupID,
 * lstSheetGroups and drAlignment carry state between these steps and other handlers of the window.
 */
using ADODB;
using ArcGIS.Core.Data;

using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;

using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;

using Microsoft.VisualBasic;
using Microsoft.Win32;

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

using DataTable = System.Data.DataTable;
using Envelope = ArcGIS.Core.Geometry.Envelope;
using GridControl = DevExpress.Xpf.Grid.GridControl;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Polyline = ArcGIS.Core.Geometry.Polyline;

using LightningNexGen.Properties;


namespace LightningNexGen
{
    /// <summary>
    /// Interaction logic for wndAlignmentSheetGeneration.xaml
    /// </summary>
    public partial class wndAlignmentSheetGeneration
    {
        /// <summary>
        /// Runs the whole generate, name and save sequence as an async void handler, so anything
        /// the inner blocks do not catch lands in the outer catch at the end. Several branches
        /// return early and skip the cursor and button reset at the bottom. Only some of those
        /// branches restore the button themselves.
        /// </summary>
        private async void cmdGenerateTiles_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try 
                {
                    // A zero or negative sheet length stops the handler here, before any previous
                    // generation is discarded.
                    if(numLinearUnitsPerSheet.Value <= 0)
                    {
                        MessageBox.Show("Please select a scale and linear units per sheet.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                }
                catch(Exception ex) 
                { 

                }
                // The scale denominator comes from the selected typeScale item. With nothing
                // selected the cast yields null and the property access throws, which the
                // outermost catch reports.
                Int32 iScale = ((typeScale)cboScale.SelectedItem).Scale;

                // iUNITS is the conversion factor handed to GetLineHeight and GetTileWidth. It is
                // 12 in non-metric projects and 100 in metric ones, matching the inch or
                // centimeter page unit chosen just below.
                int iUNITS = 12;
                if (bMetricProjectUnits == false)
                {
                    iUNITS = 12;
                }
                else
                {
                    iUNITS = 100;
                }

                // The page unit is stored on the Group as Unit, both in its initializer and again
                // after construction.
                var eLinearUnits = LinearUnit.Inches;
                if (bMetricProjectUnits)
                {
                    eLinearUnits = LinearUnit.Centimeters;
                }

                
                // The previous generation's tile collection is cleared before the reference is
                // dropped. Any view still bound to that ObservableCollection therefore empties
                // instead of showing stale tiles.
                if (ShtGen != null)
                {
                    ShtGen.MyGroup.pTiles.Clear();
                    ShtGen = null;
                   
                }
                Polyline pRouteT = null;

                // IsChecked is a nullable bool, so this cast and the similar ones below throw if a
                // checkbox is ever in its indeterminate state.
                bool bIgnoreHooks = (bool)chkIgnoreHooks.IsChecked;

                // Picks the route polyline and group type. Slope alignments use the slope route
                // only when 3D tiles is checked and the horizontal route otherwise. Other
                // alignments use the horizontal route unless measures are used, in which case the
                // equation route and EquationGroup apply. GTYPE is later written to the GR_Type
                // column.
                Globals.GroupType grpT = Globals.GroupType.HorizontalGroup;
                if (ATYPE == Globals.AlignmentType.Slope)
                {
                    if (!(bool)chk3DTiles.IsChecked)
                    {
                        pRouteT = pRouteHorizontal;
                        grpT = Globals.GroupType.HorizontalGroup;
                    }
                    else if ((bool)chk3DTiles.IsChecked)
                    {
                        pRouteT = pRouteSlope;
                        grpT = Globals.GroupType.SlopeGroup;
                    }
                }
                else
                {
                    grpT = Globals.GroupType.HorizontalGroup;
                    pRouteT = pRouteHorizontal;
                    if ((bool)chkUseMs.IsChecked)
                    {
                        pRouteT = pRouteEquation;
                        grpT = Globals.GroupType.EquationGroup;
                    }
                }
                // The Group receives all three routes plus pRouteLine, which is the one route
                // selected above. The surface list is copied with ToList, so later changes to
                // Globals.SurfaceList do not alter this group's list.
                ShtGen = new TileGeneration();
                ShtGen.MyGroup = new Group { AID = AID, GroupScale = iScale, dDataFrameWidth = this.dDataFrameWidth, dDataFrameHeight = this.dDataFrameHeight, Unit = eLinearUnits,
                    GTYPE = grpT, PIPELINEID = PIPELINEID, pRouteHorizontal = pRouteHorizontal,  pRouteEquation = this.pRouteEquation, LinearUnitsPerSheet = (double)numLinearUnitsPerSheet.Value,
                    ResizeIncrement = (double)numResizeIncrement.Value, dCorridorBuffer = (double)numResizeIncrement.Value, pRouteSlope = this.pRouteSlope, pRouteLine = pRouteT,
                    bIgnoreHooks = bIgnoreHooks, lstSurfaces = Globals.SurfaceList.ToList()};
                ShtGen.MyGroup.Unit = eLinearUnits;
                ShtGen.MyGroup.ATYPE = ATYPE;
               
                // Starts with an empty tile collection. Its contents after DoGeneration drive the
                // page count and the Sheet rows inserted below.
                ShtGen.MyGroup.pTiles = new ObservableCollection<Tile>();
                
                // Both sizes are derived from the scale, the data frame dimensions and iUNITS. The
                // width is rounded to a whole number with Math.Round, so 1234.6 becomes 1235 and a
                // midpoint such as 1234.5 goes to the even 1234.
                Double dLineHeight = GlobalFunctions.GetLineHeight(iScale, dDataFrameHeight, iUNITS);
                Double dTileWidth = GlobalFunctions.GetTileWidth(iScale, (double)numSetMatchLineWidth.Value, dDataFrameWidth, iUNITS);
                dTileWidth = Math.Round(dTileWidth);


                // The corridor buffer passed to DoGeneration defaults to the data frame height. It
                // is replaced by the numeric value only when the corridor buffer box is checked.
                double dBufferValue = dDataFrameHeight;
                if ((bool)chkCorridorBuffer.IsChecked)
                {
                    dBufferValue = (double)numCorridorBuffer.Value;
                }
                
                double lups = (double)numLinearUnitsPerSheet.Value;

                if ((bool)chkIncrement.IsChecked)
                {
                    int iChunkSize = (int)numResizeIncrement.Value;
                }



                // County and state names are copied only when all three selectors have a
                // selection. Otherwise the group keeps whatever defaults those properties have.
                if ((cboCountyLayer.SelectedIndex > -1) & (cboCountyField.SelectedIndex > -1) & (cboStateField.SelectedIndex > -1))
                {
                    ShtGen.MyGroup.sCountyLayerName = cboCountyLayer.SelectedItem.ToString();
                    ShtGen.MyGroup.sCountyFieldName = cboCountyField.SelectedItem.ToString();
                    ShtGen.MyGroup.sStateFieldName = cboStateField.SelectedItem.ToString();
                }

                bool bCorridorBuffer = (bool)chkCorridorBuffer.IsChecked;

                
                ProgressDialog pProgress = new ProgressDialog("Generating Tiles...", "Cancelling...", false);

                try
                {
                    // The map frame envelope is cached in EnvMapFrame and fetched only when it is
                    // still null. GetBounds runs inside QueuedTask.Run because ArcGIS Pro requires
                    // layout element access on its worker thread. If this fails, a warning is
                    // shown and generation continues with a null envelope.
                    if (EnvMapFrame == null)
                    {
                        try
                        {
                            var mf = ((MyMapFrame)cboMapFrame.SelectedItem).MapFrame;
                            await QueuedTask.Run(() => { return EnvMapFrame = mf.GetBounds(); });
                        }

                        catch (Exception ex2)
                        {
                            MessageBox.Show("Error creating envelope for map frame: " + ex2.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        }

                    }
                    
                    // Frame sizes and the envelope are copied onto the group after the await, so
                    // the group holds the values current at generation time.
                    ShtGen.MyGroup.dDataFrameHeight = dDataFrameHeight;
                    ShtGen.MyGroup.dDataFrameWidth = dDataFrameWidth;
                    ShtGen.MyGroup.EnvMap = EnvMapFrame;


                    // The CancelableProgressorSource ties the dialog to the queued task. Passing
                    // its Progressor to QueuedTask.Run shows the dialog while DoGeneration runs
                    // and exposes the cancellation token checked afterward.
                    var cps = new CancelableProgressorSource(pProgress);

                    await QueuedTask.Run(() =>
                    {
                        // Generation uses the active map view's map, so running this with no
                        // active map view throws, and the catch below reports it.
                        ShtGen.DoGeneration(iScale, lups, bCorridorBuffer, cps, MapView.Active.Map, dBufferValue, false, 0, false, 0);
                    }, cps.Progressor);

                    pProgress.Hide();
                    // On cancellation the generated group is discarded and nothing is written to
                    // the database. The button is re-enabled here because this return skips the
                    // reset at the end.
                    if (cps.CancellationTokenSource.IsCancellationRequested == true)
                    {
                        cmdGenerateTiles.IsEnabled = true;
                        ShtGen.MyGroup = null;
                        ShtGen = null;
                        return;
                    }


                }
                catch (Exception ex)
                {
                    // Failures during generation are shown and the handler stops before any Group
                    // or Sheet row is created.
                    MessageBox.Show("Error generating tiles: " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                    cmdGenerateTiles.IsEnabled = true;
                    return;
                }

                // DoGeneration can leave MyGroup null, in which case the user is pointed to the
                // error log and the generation object is dropped.
                if (ShtGen != null)
                {
                    if(ShtGen.MyGroup == null)
                    {
                        ShtGen = null;
                        pProgress.Hide();
                        MessageBox.Show("The group was not created.  Check error log.", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                        cmdGenerateTiles.IsEnabled = true;
                        return;
                    }
                }
               
                try
                {
                    // Only profile surfaces feed the minimum vertical scale: graph feature types
                    // are excluded, only surfaces with DrawInProfile set are kept, and they are
                    // ordered by ascending Priority.
                    SetMinimumVerticalScale(Globals.SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).ToList().Where(y => y.DrawInProfile == true).OrderBy(z => z.Priority).ToList());
                }
                catch (Exception ex)
                {

                }
                
                // The tile count becomes the maximum page number shown beside the page selector.
                tbTotalPages.Text = "(Max: " + ShtGen.MyGroup.pTiles.Count.ToString() + ")";
                tbTotalPages.Foreground = new SolidColorBrush(Colors.Black);

                // The default group name is "(alignment) - sheet length/scale label". Each double
                // quote is replaced by " in". In metric projects every "in" and "ft" substring is
                // then replaced by "cm" and "m".
                string sFileName = "(" + sAlignmentName + ") - " + numLinearUnitsPerSheet.Value.ToString() + "/" + ((typeScale)cboScale.SelectedItem).sScale;
                sFileName = sFileName.Replace('"'.ToString(), " in");
                if (bMetricProjectUnits)
                {
                    sFileName = sFileName.Replace("in", "cm");
                    sFileName = sFileName.Replace("ft", "m");
                }
      
                var wnd = new wndCustomInputBox();

                wnd.lblCommand.Content = "Input Sheet Group Name";
                wnd.txtInput.Text = sFileName;

                int iCount = 0;
                bool bRestart = true;

                // Makes the proposed name unique against existing groups. iCount is not reset
                // between passes. The first group name contained in sFileName appends " (1)" and
                // restarts the scan. On later matches an exact match bumps the digit after the
                // last "(". For example, with "X" and "X (1)" existing, "X" becomes "X (1)" and
                // then "X (2)", and the scan ends when no exact match remains.
                while (bRestart && lstSheetGroups != null)
                {
                    bRestart = false;
                    foreach (Group grp in lstSheetGroups)
                    {
                        if (sFileName.Contains(grp.ThisGroupName) == true)
                        {
                            iCount += 1;
                            if (iCount > 1)
                            {
                                if (sFileName == grp.ThisGroupName)
                                {
                                    // Only the single character after the last "(" is read by
                                    // Conversion.Val. The three characters starting at that "("
                                    // are replaced by the incremented number in parentheses.
                                    int LParen = sFileName.LastIndexOf("(") + 1;
                                    int iValue = (int)Conversion.Val(sFileName[LParen]);
                                    sFileName = sFileName.Replace(sFileName.Substring(LParen - 1, 3), "(" + (iValue + 1) + ")");
                                    bRestart = true;
                                    break;

                                }
                                else
                                {
                                    continue;
                                }
                            }
                            sFileName += " (1)";
                            bRestart = true;
                            break;
                        }
                    }
                }

                wnd.txtInput.Text = sFileName;
                wnd.Title = "Sheet Group Name";
                wnd.txtInput.SelectAll();
                wnd.ShowInTaskbar = false;
                wnd.WindowStyle = WindowStyle.None;
                wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                wnd.Owner = this;
                // The dialog is modal. DialogResultTrue tells whether the user confirmed; any
                // other outcome falls to the else branch, where nothing is saved.
                wnd.ShowDialog();
                if (wnd.DialogResultTrue == true)
                {
                    string sScale = ((typeScale)cboScale.SelectedItem).ToString();
                    // Keeps the text after the first colon of the scale item's string with ")"
                    // removed. A label ending in "(1:1200)" yields "1200".
                    sScale = sScale.Substring(sScale.IndexOf(":") + 1, sScale.Length - (sScale.IndexOf(":") + 1)).Replace(")", "");

                    ShtGen.MyGroup.ThisGroupName = wnd.txtInput.Text;
                    // An empty entry falls back to the proposed name plus a generated tag and the
                    // current local date and time.
                    if (wnd.txtInput.Text.Length == 0)
                    {
                        ShtGen.MyGroup.ThisGroupName = sFileName + "-Generated by LNX-" + DateTime.Now.ToShortDateString() + "-" + DateTime.Now.ToShortTimeString();
                    }
                    else
                    {
                        ShtGen.MyGroup.ThisGroupName = wnd.txtInput.Text;
                    }
                    
                    
                    // The merged PDF name starts from the group name. It is passed through
                    // FixFileName when IsValidFilename rejects it, and ".pdf" is appended unless
                    // it already ends with that exact lowercase extension.
                    var sMerged = ShtGen.MyGroup.ThisGroupName;
                    if (GlobalFunctions.IsValidFilename(sMerged) == false)
                    {
                        sMerged = GlobalFunctions.FixFileName(sMerged);
                    }

                    if (!sMerged.EndsWith(".pdf"))
                    {
                        sMerged += ".pdf";
                    }

                    ShtGen.MyGroup.MergedFileName = sMerged;
                    txtMergedFileName.Text = ShtGen.MyGroup.MergedFileName;


                    // This flag gates all Sheet inserts: without a Group row there is no GroupID
                    // to attach them to.
                    bool InsertGroupSucceeded = false;
                    
                    var oCmd = new ADODB.ConnectionClass();
                    var pRecordset = new ADODB.RecordsetClass();
                    
                    try
                    {
                        oCmd.Open(Settings.Default.ProjectConnectionString);
                        // A keyset cursor with optimistic locking lets AddNew and Update write the
                        // row immediately. The same record then exposes the database-assigned
                        // GroupID.
                        pRecordset.Open("SELECT * FROM [Group]", oCmd, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                        pRecordset.AddNew();

                        pRecordset.Fields["Gr_Name"].Value = ShtGen.MyGroup.ThisGroupName;
                        pRecordset.Fields["Gr_Description"].Value = ShtGen.MyGroup.MergedFileName;
                        pRecordset.Fields["AID"].Value = AID;

                        pRecordset.Fields["Scale"].Value = ShtGen.MyGroup.GroupScale;
                        pRecordset.Fields["Date_Created"].Value = DateTime.Now;
                        pRecordset.Fields["CreatedBy"].Value = Environment.UserName;
                        pRecordset.Fields["SheetLength"].Value = Convert.ToDouble(numLinearUnitsPerSheet.Value);
                        pRecordset.Fields["LastUsed"].Value = true;
                        pRecordset.Fields["GR_Type"].Value = ((int)ShtGen.MyGroup.GTYPE);
                        pRecordset.Fields["LeftRight"].Value = ShtGen.MyGroup.LeftToRight;

                        pRecordset.Update();
                        // The new GroupID is stored both in the window field and on the group.
                        // Every Sheet row below and the later group selection depend on it.
                        GroupID = Convert.ToInt32(pRecordset.Fields["GroupID"].Value);
                        ShtGen.MyGroup.GroupID = GroupID;
                        InsertGroupSucceeded = true;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Insert Sheet Group Failed: " + ex.Message);
                    }

                    finally
                    {
                        // The finally closes both objects whether the insert worked or not. The
                        // State checks avoid closing an ADO object that never opened, which would
                        // raise its own error.
                        if (pRecordset.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        {
                            pRecordset.Close();
                        }
                        if (oCmd.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                        {
                            oCmd.Close();
                        }
                    }

                    try
                    {
                        // Without a Group row the handler stops here, logging to the progress box.
                        if (InsertGroupSucceeded == false)
                        {
                            Globals.ProgressBox.WriteLine("Insert Group Failed.", false);
                            Cursor = System.Windows.Input.Cursors.Arrow;
                            return;
                        }

                        var rsFileNames = new ADODB.RecordsetClass();

                        try
                        {
                            // The file name format comes from the project defaults. It is used
                            // only when exactly one matching row exists with a non-null VALUE;
                            // otherwise an empty format is handed to GetFileName.
                            String sFormatFileName = "";
                            DataTable pTable = new DataTable();
                            pTable = GlobalFunctions.QueryDataTable("SELECT * FROM [Defaults] WHERE ProjID = " + ProjID + " AND [CATEGORY] = 'Sheets' AND [SETTING] = 'FormatFileName'");
                            if (pTable.Rows.Count == 1)
                            {
                                if ((pTable.Rows[0]["VALUE"] is DBNull) == false)
                                {

                                    sFormatFileName = pTable.Rows[0]["VALUE"].ToString();
                                }
                            }

                            // Rows[0] throws when the alignment or project row is missing. The
                            // catch below logs that and no Sheet rows are written.
                            drAlignment = GlobalFunctions.QueryDataTable($"SELECT TOP 1 * FROM [Alignment] WHERE [AID] = {AID}").Rows[0];
                            DataRow drProject = GlobalFunctions.QueryDataTable($"SELECT TOP 1 * FROM [Project] WHERE [ProjID] = {ProjID}").Rows[0];

                            // The connection object closed in the earlier finally is reopened here
                            // for the Sheet inserts.
                            oCmd.Open(Settings.Default.ProjectConnectionString);
                            rsFileNames.Open("SELECT * FROM [Sheet]", oCmd, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic);
                            foreach (Tile pTile in ShtGen.MyGroup.pTiles)
                            {

                                // The drawing number is project_alignment with invalid file name
                                // characters and spaces turned into underscores. The page number
                                // is zero-padded to three digits, so page 7 gives "-007", 42 gives
                                // "-042", and 1234 stays "-1234".
                                string sFileName2 = (sProject + "_" + sAlignmentName);
                                foreach (char c in Path.GetInvalidFileNameChars())
                                {
                                    sFileName2 = sFileName2.Replace(c, '_');
                                }

                                sFileName2 = sFileName2.Replace(" ", "_");
                                if (pTile.iPage.ToString().Length == 1)
                                {
                                    sFileName2 += "-" + "00" + pTile.iPage.ToString();
                                }
                                else if (pTile.iPage.ToString().Length == 2)
                                {
                                    sFileName2 += "-" + "0" + pTile.iPage.ToString();
                                }
                                else if (pTile.iPage.ToString().Length == 3)
                                {
                                    sFileName2 += "-" + pTile.iPage.ToString();
                                }
                                else
                                {
                                    sFileName2 += "-" + pTile.iPage.ToString();
                                }

                                // Tiles without elevations report NaN, which is stored as 0 so the
                                // numeric columns always receive a number.
                                double dMinimum = 0;
                                dMinimum = pTile.dMinimumZ;
                                if (double.IsNaN(dMinimum) == true)
                                {
                                    dMinimum = 0;
                                }
                                double dMaximum = 0;
                                dMaximum = pTile.dMaximumZ;
                                if (double.IsNaN(dMaximum) == true)
                                {
                                    dMaximum = 0;
                                }

                                try
                                {
                                    rsFileNames.AddNew();
                                    rsFileNames.Fields["AID"].Value = AID;
                                    rsFileNames.Fields["GroupID"].Value = GroupID;
                                    // Main, slope and equation stations are rounded to whole units
                                    // before storing.
                                    rsFileNames.Fields["Beg_Sta"].Value = Math.Round(pTile.dBeginStation);
                                    rsFileNames.Fields["End_Sta"].Value = Math.Round(pTile.dEndStation);
                                    rsFileNames.Fields["Beg_SlopeSta"].Value = Math.Round(pTile.dBeginSlopeStation);
                                    rsFileNames.Fields["End_SlopeSta"].Value = Math.Round(pTile.dEndSlopeStation);
                                    rsFileNames.Fields["Beg_StaEQ"].Value = Math.Round(pTile.dBeginEquationStation);
                                    rsFileNames.Fields["End_StaEQ"].Value = Math.Round(pTile.dEndEquationStation);
                                    rsFileNames.Fields["DWGName"].Value = "Sheet " + pTile.iPage;
                                    rsFileNames.Fields["SheetNo"].Value = pTile.iPage.ToString();
                                    rsFileNames.Fields["DWGNo"].Value = pTile.iPage.ToString();
                                    rsFileNames.Fields["Scale"].Value = iScale;
                                    rsFileNames.Fields["MidLeftPtX"].Value = pTile.CoordsLeft.X;
                                    rsFileNames.Fields["MidLeftPtY"].Value = pTile.CoordsLeft.Y;
                                    rsFileNames.Fields["MidRightPtX"].Value = pTile.CoordsRight.X;
                                    rsFileNames.Fields["MidRightPtY"].Value = pTile.CoordsRight.Y;
                                    rsFileNames.Fields["Date_Created"].Value = DateTime.Now;
                                    rsFileNames.Fields["CreatedBy"].Value = Environment.UserName;
                                    rsFileNames.Fields["MatchLineMargin"].Value = pTile.dMatchLineWidth;
                                    rsFileNames.Fields["MinElevation"].Value = dMinimum;
                                    rsFileNames.Fields["MaxElevation"].Value = dMaximum;
                                    rsFileNames.Fields["Modified"].Value = true;
                                    rsFileNames.Fields["DrawingNumberText"].Value = sFileName2;
                                    pTile.sDrawingName = sFileName2;

                                    // int.MinValue marks an unset milepost or plus footage on the
                                    // tile. Those columns are left untouched on the new record.
                                    if (pTile.iBeginMP != int.MinValue) { rsFileNames.Fields["BeginMilepost"].Value = pTile.iBeginMP; }
                                    if (pTile.iEndMP != int.MinValue) { rsFileNames.Fields["EndMilepost"].Value = pTile.iEndMP; }
                                    if (pTile.dBeginPlusFootage != int.MinValue) { rsFileNames.Fields["BeginPlusFootage"].Value = pTile.dBeginPlusFootage; }
                                    if (pTile.dEndPlusFootage != int.MinValue) { rsFileNames.Fields["EndPlusFootage"].Value = pTile.dEndPlusFootage; }

                                    rsFileNames.Fields["County"].Value = "";
                                    rsFileNames.Fields["Regenerate"].Value = false;

                                    rsFileNames.Fields["EntryAngle"].Value = pTile.EntryAngle;
                                    rsFileNames.Fields["ExitAngle"].Value = pTile.ExitAngle;
                                    // GetFileName receives the pending record's Fields. Only the
                                    // values assigned above this line are visible to it, so moving
                                    // assignments below it changes the built file name.
                                    pTile.sFileName = GetFileName(ShtGen, pTile, sFormatFileName, rsFileNames.Fields, drProject);
                                    rsFileNames.Fields["BuiltFile"].Value = pTile.sFileName;

                                    rsFileNames.Update();

                                    // SID is read back after Update, linking the in-memory tile to
                                    // its new Sheet row.
                                    pTile.SID = (int)rsFileNames.Fields["SID"].Value;
                                }
                                catch (Exception ex)
                                {
                                    // The first failing tile ends the loop and the handler. Rows
                                    // already written for earlier tiles and the Group row stay in
                                    // the database, because each Update commits on its own.
                                    Globals.ProgressBox.WriteLine("Insert Sheet Failed: " + ex.Message, false);
                                    if (rsFileNames.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                    {
                                        rsFileNames.Close();
                                    }
                                    if (oCmd.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                                    {
                                        oCmd.Close();
                                    }
                                    Cursor = System.Windows.Input.Cursors.Arrow;
                                    return;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors outside the per-tile insert are only logged. The handler then
                            // continues to reload groups and open the editor.
                            Globals.ProgressBox.WriteLine("Error Saving Tiles: " + ex.Message, false);
                        }

                        finally
                        {
                            if (rsFileNames.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                            {
                                rsFileNames.Close();
                            }
                            if (oCmd.State == (int)ADODB.ObjectStateEnum.adStateOpen)
                            {
                                oCmd.Close();
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error Inserting Group into Seed File:  " + ex.Message);
                    }

                    // The group list is reloaded from the database. ItemsSource is cleared before
                    // Items.Clear because WPF rejects changes to Items while ItemsSource is set.
                    lstSheetGroups = GlobalFunctions.LoadGroups(AID);
                    cboSheetGroup.ItemsSource = null;
                    cboSheetGroup.Items.Clear();
                    cboSheetGroup.ItemsSource = lstSheetGroups;

                    try
                    {
                        // FirstOrDefault yields null when the new GroupID is not in the reloaded
                        // list, leaving the combo box with no selection.
                        Group grp = lstSheetGroups.FirstOrDefault(x => x.GroupID == ShtGen.MyGroup.GroupID);
                        cboSheetGroup.SelectedItem = grp;


                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Could not get sheet group with Group ID " + ShtGen.MyGroup.GroupID + ":  " + ex.Message);
                        return;
                    }

                    Globals.ProgressBox.WriteLine("Completed Saving Sheet Group " + sFileName + ".  (Group ID " + ShtGen.MyGroup.GroupID + ")", false);
                    Globals.ProgressBox.WriteLine("Completed Saving Sheet Group File Names for " + sFileName + ".  (Group ID " + ShtGen.MyGroup.GroupID + "). " + " Importing group...", false);
                    try
                    {
                        Cursor = System.Windows.Input.Cursors.AppStarting;

                        // Blocks the UI thread for three seconds with the AppStarting cursor set
                        // before the sheet name editor opens.
                        System.Threading.Thread.Sleep(3000);

                        Cursor = System.Windows.Input.Cursors.Arrow;


                        // The sheet name editor opens modally for the new group, receiving the
                        // project, alignment and station format it needs.
                        var frmEditFileName = new wndSheetNames { GroupID = ShtGen.MyGroup.GroupID, ProjID = ProjID, sFormatStation = LNXProj.StationFormat,
                            AID = AID, Owner = this, sProject = sProject, sAlignmentName = sAlignmentName, WindowStartupLocation = WindowStartupLocation.CenterOwner };
                        frmEditFileName.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Could not access database.  An error occurred:  " + ex.Message, "Lightning NexGen",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    

                    // The grid is detached and then repopulated by invoking the import handler
                    // directly with null arguments.
                    GridViewTiles.ItemsSource = null;
                    cmdImportSheets_Click(null, null);




                    Globals.ProgressBox.WriteLine("Completed Importing.", false);
                }
                else
                {
                    // When the name dialog is not confirmed, no rows are written and only the grid
                    // is cleared. ShtGen still holds the generated tiles.
                    GridViewTiles.ItemsSource = null;
                }
            
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error generating tiles: " + ex.Message);
            }

            // A full garbage collection is forced after every run, including runs that ended in
            // the outer catch.
            GC.Collect();

            // Reached by normal completion and by the outer catch, restoring the cursor and the
            // button.
            Cursor = System.Windows.Input.Cursors.Arrow;
            
            cmdGenerateTiles.IsEnabled = true;
        }

        /// <summary>
        /// Recomputes linear units per sheet when the match line width changes, unless
        /// bMatchLineWidthDirty is set. bLinearUnitsDirty stays true for the duration of the
        /// recalculation.
        /// </summary>
        private void numSetMatchLineWidth_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                bLinearUnitsDirty = true;
                if (!(this.bMatchLineWidthDirty)) 
                {
                    CalculateLinearUnitsPerSheet();
                }

            }
            catch (Exception ex)
            {

            }
            // The reset sits outside the try, so bLinearUnitsDirty returns to false even when
            // CalculateLinearUnitsPerSheet throws.
            bLinearUnitsDirty = false;

        }
    }
}
