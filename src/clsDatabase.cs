/*
 * Saves the option controls of the sheet-generation window as keyword rows in a [Defaults] table,
 * grouped by category. Each Insert method reads its controls through MainForm and first deletes
 * its category's rows in one scope: seed rows have a NULL ProjID, and project rows match
 * MainForm.ProjID. It then opens an ADODB connection and a recordset over the table and passes
 * that recordset to GlobalFunctions.InsertDefault once per keyword. SaveAllDefaults runs a fixed
 * sequence of these methods with one seed flag. Most failures are written to Globals.ProgressBox
 * instead of being thrown, and the wait cursor is reset to an arrow on the way out.
 */
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Dialogs;
using DevExpress.Xpf.Grid;
using LightningNexGen.Properties;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;

namespace LightningNexGen
{
    public partial class clsDatabase
    {
        #region Properties
        /// <summary>
        /// The window whose controls supply every saved value; it must be set before any Insert
        /// method runs, since each one dereferences it at once to set the cursor.
        /// </summary>
        public wndAlignmentSheetGeneration MainForm { get; set; }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Runs one Insert method per category, in this order, all with the same bIsSeed flag, so a
        /// single call rewrites every category in either the seed scope or the current project's
        /// scope. The mainform argument is not read here; the methods use the MainForm property
        /// instead.
        /// </summary>
        public void SaveAllDefaults(wndAlignmentSheetGeneration mainform, bool bIsSeed = false)
        {
            // The project category goes first, and it also writes the station format straight into
            // the [Project] table.
            InsertProject(bIsSeed);
            InsertSheetGroup(bIsSeed);
            InsertTextStyles(bIsSeed);
            InsertSymbols(bIsSeed);
            InsertTitleBlock(bIsSeed);
            InsertNorthArrow(bIsSeed);
            InsertStationBandOptions(bIsSeed);
            InsertCrossingLayers(bIsSeed);
            InsertOwnership(bIsSeed);
            InsertSurfaces(bIsSeed);
            InsertCrossSections(bIsSeed);
            InsertProfile(bIsSeed);
            InsertSurfaceFeatures(bIsSeed);
            InsertDepthOfCover(bIsSeed);
            InsertMaterial(bIsSeed);
            InsertSummaryTables(bIsSeed);
            InsertGraphEventBands(bIsSeed);
            InsertMaterialEventBand(bIsSeed);
            InsertExportOptions(bIsSeed);
        }

        /// <summary>
        /// Saves the project-level settings in two steps: it writes the station format into the
        /// [Project] row for MainForm.ProjID, then replaces the 'Project' category rows in
        /// [Defaults] with the upper-case drawing flag.
        /// </summary>
        public void InsertProject(bool bIsSeed)
        {
            // The wait cursor is set here and is restored only by the finally block of the second
            // try.
            MainForm.Cursor = Cursors.Wait;
            try
            {
                // Each single quote is doubled so the text stays inside the SQL string literal, so
                // A'B is written as 'A''B'. Null text interpolates as an empty string, which gives
                // ''.
                GlobalFunctions.ExecuteCommand($"UPDATE [Project] SET [StationFormat] = '{MainForm.txtStationFormat.Text?.Replace("'", "''")}' WHERE [ProjID] = {MainForm.ProjID}", "");
            }
            catch (Exception e)
            {
                // A failed format update is only logged, and the method still goes on to rewrite
                // the Project defaults.
                Globals.ProgressBox.WriteLine("Error inserting Project format station data into database:  " + e.Message, false);
            }

            // Both COM objects are created before the try so the finally block can test their
            // State and close whichever ones were opened.
            var myConn = new ADODB.ConnectionClass();
            var rs = new ADODB.RecordsetClass();

            try
            {
                // The seed flag decides which scope is cleared. Seed rows carry a NULL ProjID and
                // project rows carry MainForm.ProjID, so each branch removes rows from one scope
                // only and leaves the other scope's copy untouched.
                if (bIsSeed)
                {
                    // Delete everything on the seed
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Project' AND [ProjID] IS NULL", "");
                }
                else
                {
                    // Delete everything at the project level for that specific project. CAUTION: DO NOT EVER DELETE AT THE SEED AND PROJECT LEVEL
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Project' AND [ProjID] = {MainForm.ProjID}", "");
                }

                //Open the Database in the Records Handler
                myConn.Open(Settings.Default.ProjectConnectionString, "", "", -1);
                // The recordset spans the whole [Defaults] table with a static cursor and
                // optimistic locking, so InsertDefault can add rows through it. The category and
                // scope are supplied per row, not by this query.
                rs.Open("SELECT * FROM [Defaults]", myConn, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, -1);

                //                  RECORDSET  CATEGORY  KEYWORD   VALUE  SOURCE  USER   TYPE   OMIT                    PROJID          bIsSeed
                GlobalFunctions.InsertDefault(rs, "Project", "DrawUpperCase", GlobalFunctions.booltostr(MainForm.chkUpperCase.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // ADODB Update commits any change still pending on the current record before the
                // recordset is closed.
                rs.Update(Type.Missing, Type.Missing);
            }
            catch (Exception e)
            {
                // A failure in the delete, the open or an insert lands here, and the rows removed
                // earlier in the same try are not restored.
                Globals.ProgressBox.WriteLine("Error inserting PIBandOptions defaults data:  " + e.Message, false);
            }
            finally
            {
                // The recordset is closed before its connection, and each is closed only if it
                // actually reached the open state, so a failed Open does not cause a second error
                // here.
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen) rs.Close();
                if (myConn.State == (int)ADODB.ObjectStateEnum.adStateOpen) myConn.Close();
                MainForm.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Rewrites the 'ExportOptions' category from the export controls, then copies the merged
        /// file name into the current sheet group and its [Group] row.
        /// </summary>
        public void InsertExportOptions(bool bIsSeed)
        {
            MainForm.Cursor = Cursors.Wait;
            // These deletes sit outside the try below, so an exception from them is not caught by
            // it.
            if (bIsSeed)
            {
                // Delete everything on the seed
                GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='ExportOptions' AND [ProjID] IS NULL", "");
            }
            else
            {
                // Delete everything at the project level for that specific project. CAUTION: DO NOT EVER DELETE AT THE SEED AND PROJECT LEVEL
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='ExportOptions' AND [ProjID] = {MainForm.ProjID}", "");
            }

            // As in InsertProject, the objects are created before the try so the finally block can
            // close them.
            var myConn = new ADODB.ConnectionClass();
            var rs = new ADODB.RecordsetClass();
            try
            {
                // The connection string comes from application settings, so every category writes
                // to the same project database.
                myConn.Open(Settings.Default.ProjectConnectionString, "", "", -1);
                rs.Open("SELECT * FROM [Defaults]", myConn, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, -1);

                //                 RECORDSET  CATEGORY        KEYWORD           VALUE                     SOURCE             USER               TYPE   OMIT                    PROJID          bIsSeed
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bPages", GlobalFunctions.booltostr(MainForm.radPages.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bAllPages", GlobalFunctions.booltostr(MainForm.radAllPages.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bMergePDFs", GlobalFunctions.booltostr(MainForm.chkMergePDFs.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // An empty output folder writes no row at all, and because the category was just
                // deleted, any earlier sOutputFolder value is gone afterwards, not kept.
                if (MainForm.txtOutputFolder.Text.Length > 0) { GlobalFunctions.InsertDefault(rs, "ExportOptions", "sOutputFolder", MainForm.txtOutputFolder.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed); }

                // The merged file name follows the same rule: it is saved only when not empty.
                if (MainForm.txtMergedFileName.Text.Length > 0) { GlobalFunctions.InsertDefault(rs, "ExportOptions", "MergedFileName", MainForm.txtMergedFileName.Text, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed); }
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bSaveLayouts", GlobalFunctions.booltostr(MainForm.chkSaveLayouts.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bRasterizeAll", GlobalFunctions.booltostr(MainForm.chkRasterize.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bReplace", GlobalFunctions.booltostr(MainForm.chkReplacePDFs.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bExportPDFs", GlobalFunctions.booltostr(MainForm.chkExportPDFs.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bDeleteLayouts", GlobalFunctions.booltostr(MainForm.chkDeleteLayouts.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bSavePAGXfiles", GlobalFunctions.booltostr(MainForm.chkExportPAGX.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bEmbedFonts", GlobalFunctions.booltostr(MainForm.chkEmbedFonts.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bVectorizeMarkerSymbols", GlobalFunctions.booltostr(MainForm.chkConvertSymbolsToPolygons.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "bEmbedGeoreference", GlobalFunctions.booltostr(MainForm.chkEmbedGeoInfo.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The DPI value is stored as its ToString text, so 300 is saved as "300".
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "iResolution", MainForm.numDPI.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // Combo boxes are stored by SelectedIndex, not by their text, so picking the third
                // entry stores "2" and having no selection stores "-1". Reloading therefore
                // depends on the item order staying the same.
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "OutputImageQuality", MainForm.cboImageQuality.SelectedIndex.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "ImageCompression", MainForm.cboImageCompression.SelectedIndex.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "IncludeLayerAttributes", MainForm.cboLayerAttributes.SelectedIndex.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "CompressVectors", GlobalFunctions.booltostr(MainForm.chkCompressVectorGraphics.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "ExportOptions", "JPEGCompressionQuality", MainForm.numCompression.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // A page list is saved only when a sheet generator exists, its group has a
                // positive GroupID and the pages box is not empty. Otherwise neither sPages nor
                // PageRange is written for this scope.
                if (MainForm.ShtGen != null && MainForm.ShtGen.MyGroup.GroupID > 0 && MainForm.txtPages.Text.Length > 0)
                {
                    GlobalFunctions.InsertDefault(rs, "ExportOptions", "sPages", MainForm.txtPages.Text
                        , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    // Inside the outer check this condition always holds, so the same text is also
                    // stored under the PageRange keyword.
                    if (MainForm.txtPages.Text != "" && MainForm.txtPages.Text.ToString().Length > 0)
                    {
                        GlobalFunctions.InsertDefault(rs, "ExportOptions", "PageRange", MainForm.txtPages.Text
                            , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    }
                }
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error inserting Export Options data:  " + e.Message, false);
            }
            finally
            {
                // Here the cursor is reset before the recordset and connection are closed. Nothing
                // between these calls depends on that order.
                MainForm.Cursor = Cursors.Arrow;
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen) rs.Close();
                if (myConn.State == (int)ADODB.ObjectStateEnum.adStateOpen) myConn.Close();
            }

            // This step runs after the connection is closed and in its own try, so it goes ahead
            // even if saving the defaults failed.
            try
            {
                // It runs only for an existing group with a positive GroupID, matching the
                // condition used for the page range above.
                if (MainForm.ShtGen != null && MainForm.ShtGen.MyGroup != null && MainForm.ShtGen.MyGroup.GroupID > 0 && MainForm.ShtGen.MyGroup != null)
                {
                    // The merged file name is kept on the in-memory group and written to the
                    // [Group] table. For GroupID 7 and the text Route, the [Group] row with
                    // GroupID 7 gets Gr_Description set to Route.
                    string sMergedFileName = MainForm.txtMergedFileName.Text;
                    MainForm.ShtGen.MyGroup.MergedFileName = sMergedFileName;
                    GlobalFunctions.UpdateStringFieldUsingInt("Group", "Gr_Description", "GroupID", MainForm.ShtGen.MyGroup.GroupID, sMergedFileName);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns the input with all single quotes removed, so O'Neil becomes ONeil. Null and
        /// empty strings come back unchanged. Unlike the quote doubling in InsertProject, this
        /// changes the stored text.
        /// </summary>
        public static string SanitizeForSql(string input)
        {
            // This early return covers null input, which would otherwise throw on Replace.
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Remove single quotes
            return input.Replace("'", "");
        }

        /// <summary>
        /// Clears only the 'Maps' category in the chosen scope and writes no rows back, so after a
        /// call that category is empty for the seed or for the project.
        /// </summary>
        public void InsertPlanView(bool bIsSeed)
        {
            // The cursor is restored in the finally block, so it returns to an arrow whether or
            // not a delete fails.
            MainForm.Cursor = Cursors.Wait;
            var myConn = new ADODB.ConnectionClass();
            var rs = new ADODB.RecordsetClass();

            try
            {
                if (bIsSeed)
                {
                    // Delete everything on the seed
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Maps' AND [ProjID] IS NULL", "");
                }
                else
                {
                    // Delete everything at the project level for that specific project. CAUTION: DO NOT EVER DELETE AT THE SEED AND PROJECT LEVEL
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Maps' AND [ProjID] = {MainForm.ProjID}", "");
                }
            }
            catch (Exception e)
            {
                Globals.ProgressBox.WriteLine("Error inserting mapping data:  " + e.Message, false);
            }
            finally
            {
                MainForm.Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// Rewrites two categories in one pass, 'NorthArrow' and 'MatchLineOptions'. Both are
        /// deleted in the chosen scope first and then refilled through the same recordset.
        /// </summary>
        public void InsertNorthArrow(bool bIsSeed)
        {
            MainForm.Cursor = Cursors.Wait;
            var myConn = new ADODB.ConnectionClass();
            var rs = new ADODB.RecordsetClass();

            try
            {
                // Both categories are cleared before any insert, so a failure partway through the
                // inserts leaves them partly rewritten.
                if (bIsSeed)
                {
                    // Delete everything on the seed
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='NorthArrow' AND [ProjID] IS NULL", "");
                    // The match-line options share this method, so they must be cleared together
                    // with the north arrow rows.
                    GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='MatchLineOptions' AND [ProjID] IS NULL", "");
                }
                else
                {
                    // Delete everything at the project level for that specific project. CAUTION: DO NOT EVER DELETE AT THE SEED AND PROJECT LEVEL
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='NorthArrow' AND [ProjID] = {MainForm.ProjID}", "");
                    GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='MatchLineOptions' AND [ProjID] = {MainForm.ProjID}", "");
                }

                //Open the Database in the Records Handler
                myConn.Open(Settings.Default.ProjectConnectionString, "", "", -1);
                // The recordset covers the whole table, so rows of both categories are added
                // through this single open recordset.
                rs.Open("SELECT * FROM [Defaults]", myConn, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockOptimistic, -1);

                //                  RECORDSET  CATEGORY  KEYWORD   VALUE  SOURCE  USER   TYPE   OMIT                    PROJID          bIsSeed
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "bDrawNorthArrow", GlobalFunctions.booltostr(MainForm.chkDrawNorthArrow.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // Numeric controls are saved as their ToString text, and the offsets are read back
                // as strings under these keywords.
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "NorthArrowSize", MainForm.numNorthArrowSize.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "NorthArrowHaloSize", MainForm.numNorthArrowHaloSize.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "NAOffsetFromTop", MainForm.numOffsetY.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "NAOffsetFromRight", MainForm.numOffsetX.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // The docking choice is stored by its displayed Text, not by index, unlike the
                // export combo boxes.
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "NAOffset", MainForm.cboNorthArrowDocking.Text.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // With no symbol selected, no NameNorthArrowItem row is written, and since the
                // category was deleted, the symbol name is cleared for this scope.
                if (MainForm.cboNorthArrowItem.SelectedItem != null)
                {
                    GlobalFunctions.InsertDefault(rs, "NorthArrow", "NameNorthArrowItem", ((SymbolBox)MainForm.cboNorthArrowItem.SelectedItem).Name
                        , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                // The same keyword and checkbox value are passed to InsertDefault a second time
                // here.
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "bDrawNorthArrow", GlobalFunctions.booltostr(MainForm.chkDrawNorthArrow.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The media color is turned into an int by mediacolortoint and saved as that
                // number's decimal text.
                int iNorthArrowColor = GlobalFunctions.mediacolortoint(MainForm.clrNorthArrow.Color);
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "iNorthArrowColor", iNorthArrowColor.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                int iNorthArrowHaloColor = GlobalFunctions.mediacolortoint(MainForm.clrNorthArrowHalo.Color);
                GlobalFunctions.InsertDefault(rs, "NorthArrow", "iNorthArrowHaloColor", iNorthArrowHaloColor.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLines", GlobalFunctions.booltostr(MainForm.chkDrawMatchLines.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineText", GlobalFunctions.booltostr(MainForm.chkDrawMLText.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "matchLineTextPrefix", MainForm.txtMLTextPrefix.Text
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLinePageReference", GlobalFunctions.booltostr(MainForm.chkDrawMLPageReference.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLinePageReferenceNewLine", GlobalFunctions.booltostr(MainForm.chkDrawMLPageReferenceOutside.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // The SelectedIndex guard means the cast to TextStyle runs only when an item is
                // selected, and in that case no MatchLinesTextStyle row is written otherwise.
                if (MainForm.cboTextStyleMatchLines.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "MatchLinesTextStyle", ((TextStyle)MainForm.cboTextStyleMatchLines.SelectedItem).TextStyleName
                        , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineReferenceSheetField", GlobalFunctions.booltostr(MainForm.chkMLFieldFromSheetTable.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                if (MainForm.cboMLSheetFields.SelectedIndex > -1)
                {
                    // This field is stored through the selected item's ToString, so it records
                    // whatever text that item shows for itself.
                    GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "MatchLineReferenceSheetField", MainForm.cboMLSheetFields.SelectedItem.ToString()
                        , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineTextAtTop", GlobalFunctions.booltostr(MainForm.chkMLTextAtTop.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineTextAtMiddle", GlobalFunctions.booltostr(MainForm.chkMLTextAtCenter.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineTextAtBottom", GlobalFunctions.booltostr(MainForm.chkMLTextAtBottom.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineOffsetText", GlobalFunctions.booltostr(MainForm.chkMLTextOffset.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLineOffsetTextBy", MainForm.numMLOffsetTextBy.Value.ToString()
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "drawMatchLinePerpendicular", GlobalFunctions.booltostr(MainForm.chkMLPerpendicular.IsChecked.Value)
                    , "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // The match-line symbol is saved by its style item Key, not by its name.
                if (MainForm.cboMatchLinesSymbol.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rs, "MatchLineOptions", "MatchLinesSymbol", ((SymbolStyleItem)MainForm.cboMatchLinesSymbol.SelectedItem).Key
                        , "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }

                // This commits any pending edit on the current record before the finally block
                // closes the recordset.
                rs.Update(Type.Missing, Type.Missing);
            }
            catch (Exception e)
            {
                // A failure at any point in the try is reported only here. Rows already deleted
                // for both categories stay deleted.
                Globals.ProgressBox.WriteLine("Error inserting North Arrow data:  " + e.Message, false);
            }
            finally
            {
                // Only objects that reached the open state are closed, and the recordset is closed
                // before its connection.
                if (rs.State == (int)ADODB.ObjectStateEnum.adStateOpen) rs.Close();
                if (myConn.State == (int)ADODB.ObjectStateEnum.adStateOpen) myConn.Close();
                MainForm.Cursor = Cursors.Arrow;
            }
        }
        #endregion Public methods
    }
}
