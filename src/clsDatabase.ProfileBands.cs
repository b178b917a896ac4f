/*
 * Saves the main form's depth-of-cover, surface-label, cross-section and profile settings into the
 * [Defaults] table, with one category per method. Each method first deletes the existing rows for
 * its category. When bIsSeed is true it deletes the seed rows, where ProjID is NULL; otherwise it
 * deletes the rows for MainForm.ProjID. It then opens an ADODB connection from the project
 * connection string and an updatable recordset over all of [Defaults], and hands that recordset to
 * GlobalFunctions.InsertDefault once per setting. The wait cursor is shown while the method works
 * and is reset in finally, where the recordset and connection are also closed if open. Errors
 * inside the main try are written to the progress box and not rethrown.
 */
using System;
using System.Windows;
using System.Data.OleDb;

using System.Security.Cryptography;
using System.Windows.Input;

using ADODB;
using System.Windows.Media.Media3D;
using System.Windows.Controls;


namespace LightningNexGen
{
    public partial class clsDatabase
    {
        /// <summary>
        /// Writes the "DOC" category. The two show flags are always attempted. The depth-of-cover
        /// keys are added only when chkShowDOC is checked, and the soil keys only when
        /// chkShowSoilData is checked.
        /// </summary>
        public void InsertDepthOfCover(bool bIsSeed)
        {
            MainForm.Cursor = Cursors.Wait;

            // Both ADODB objects are created before the try block, so the finally block can test
            // their State even when Open fails.
            ADODB.Connection OleDBcon = new ADODB.Connection();
            ADODB.Recordset rst = new ADODB.Recordset();

            // The delete scope follows bIsSeed. A seed save clears the ProjID IS NULL rows, and a
            // project save clears only its own rows. So saving project 7 leaves the seed rows and
            // other projects' rows untouched.
            if (bIsSeed)
            {
                GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='DOC' AND [ProjID] IS NULL", "");
            }
            else
            {
                // MainForm.ProjID is interpolated straight into the SQL text. For example, a
                // ProjID of 7 produces "[ProjID] = 7".
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='DOC' AND [ProjID] = {MainForm.ProjID}", "");
            }

            try
            {

                OleDBcon.Open(Properties.Settings.Default.ProjectConnectionString);

                // A dynamic cursor with optimistic locking gives an updatable recordset. The query
                // selects the whole table, and every InsertDefault call in this method adds rows
                // through this same recordset.
                rst.Open("SELECT * FROM [Defaults]",
                  OleDBcon, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic);

                //SHOW DOC Global function
                try
                {
                    // Casting the nullable IsChecked to bool throws when the checkbox is
                    // indeterminate (null). This inner catch swallows that exception, so only this
                    // key is skipped and the rest still run.
                    GlobalFunctions.InsertDefault(rst, "DOC", "bShowDOC", GlobalFunctions.booltostr((bool)MainForm.chkShowDOC.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                catch (Exception e)
                {

                }

                ////Global Function ShowSoilData
                try
                {
                    GlobalFunctions.InsertDefault(rst, "DOC", "bShowSoilData", GlobalFunctions.booltostr((bool)MainForm.chkShowSoilData.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }
                catch (Exception e)
                {

                }

                // When chkShowDOC is unchecked, none of the keys in this block are written.
                // Because the earlier delete already removed them, they are then absent from the
                // table rather than stale.
                if ((bool)MainForm.chkShowDOC.IsChecked)
                {
                    // A SelectedIndex of -1 means nothing is selected, and in that case the key is
                    // left out instead of stored empty. The cast assumes the combo's items are
                    // Surface objects.
                    if (MainForm.cboTopSurface.SelectedIndex > -1)
                    {
                        var selectedTopSurface = (Surface)MainForm.cboTopSurface.SelectedItem;
                        var tempTopSurface = selectedTopSurface.SurfaceName;

                        GlobalFunctions.InsertDefault(rst, "DOC", "TopSurface", tempTopSurface, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    if (MainForm.cboBottomSurface.SelectedIndex > -1)
                    {
                        var selectedBottomSurface = (Surface)MainForm.cboBottomSurface.SelectedItem;
                        var tempBottomSurface = selectedBottomSurface.SurfaceName;

                        GlobalFunctions.InsertDefault(rst, "DOC", "BottomSurface", tempBottomSurface, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    // The band is stored by its BandName, so the saved value refers to a band by
                    // name rather than by object.
                    if (MainForm.cboDOCBand.SelectedIndex > -1)
                    {
                        var selectedDOCBand = (Band)MainForm.cboDOCBand.SelectedItem;
                        GlobalFunctions.InsertDefault(rst, "DOC", "DOCBand", selectedDOCBand.BandName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    if (MainForm.cboTextStyleDOC.SelectedIndex > -1)
                    {
                        var selectedTextStyle = (TextStyle)MainForm.cboTextStyleDOC.SelectedItem;
                        GlobalFunctions.InsertDefault(rst, "DOC", "DOCTextStyle", selectedTextStyle.TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                    }

                    // These four keys sit outside any inner try. An exception here, such as a null
                    // IsChecked, jumps to the outer catch and skips the soil block and rst.Update.
                    GlobalFunctions.InsertDefault(rst, "DOC", "bDOCFilter", GlobalFunctions.booltostr((bool)MainForm.chkDOCFilter.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(rst, "DOC", "bDOCConstantWidth", GlobalFunctions.booltostr((bool)MainForm.chkDOCConstantWidth.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    // The numeric controls' Value is stored as its ToString text. The column type
                    // passed to InsertDefault is "TEXT" in every call here.
                    GlobalFunctions.InsertDefault(rst, "DOC", "DOCFilter", MainForm.numDOCFilter.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                    GlobalFunctions.InsertDefault(rst, "DOC", "DOCStationValue", MainForm.numDOCConstantWidth.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                }

                // The whole soil block has its own try. A failure inside it ends the block early,
                // but the outer flow still reaches rst.Update, so keys added before the failure
                // are kept.
                if ((bool)MainForm.chkShowSoilData.IsChecked)
                {
                    try
                    {
                        // bDOCPolygonSymbol is written only when the box is checked, so any stored
                        // value is always the true form. An unchecked box leaves no row at all.
                        if ((bool)MainForm.chkDOCPolygonSymbol.IsChecked)
                        {
                            GlobalFunctions.InsertDefault(rst, "DOC", "bDOCPolygonSymbol", GlobalFunctions.booltostr((bool)MainForm.chkDOCPolygonSymbol.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                            try
                            {
                                // If the button's Tag is null, ToString throws. The nested catch
                                // drops only the symbol key, and the layer and surface keys below
                                // still run.
                                GlobalFunctions.InsertDefault(rst, "DOC", "DOCPolygonSymbolKey", MainForm.cmdDOCSymbolKey.Tag.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                        if (MainForm.cboTopOfPipeSurface.SelectedIndex > -1)
                        {
                            GlobalFunctions.InsertDefault(rst, "DOC", "TopOfPipeSurface", ((Surface)MainForm.cboTopOfPipeSurface.SelectedItem).SurfaceName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        }

                        if (MainForm.cboNaturalGroundSurface.SelectedIndex > -1)
                        {
                            GlobalFunctions.InsertDefault(rst, "DOC", "NaturalGroundSurface", ((Surface)MainForm.cboNaturalGroundSurface.SelectedItem).SurfaceName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        }

                        if (MainForm.cboSoilCrossingLayer.SelectedIndex > -1)
                        {
                            // SoilLayer is stored from SelectedItem.ToString(), unlike the
                            // surfaces, which are cast to Surface and stored by SurfaceName.
                            GlobalFunctions.InsertDefault(rst, "DOC", "SoilLayer", MainForm.cboSoilCrossingLayer.SelectedItem.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                        }
                    }
                    catch (Exception ex)
                    {

                    }

                }

                // Saves pending changes on the recordset before it is closed. It is reached only
                // if no exception escaped to the outer catch.
                rst.Update();
            }
            catch (Exception e)
            {
                // The error is only logged, with the exception message, and the caller gets no
                // exception back.
                Globals.ProgressBox.WriteLine("Error inserting DOC data:  " + e.Message, false);
            }
            finally
            {
                // The cursor is reset in finally, so it returns to the arrow after both success
                // and logged failure.
                MainForm.Cursor = Cursors.Arrow;

                // State is checked first because Open may have failed, leaving the object closed.
                if (rst.State == (int)ObjectStateEnum.adStateOpen) rst.Close();
                if (OleDBcon.State == (int)ObjectStateEnum.adStateOpen) OleDBcon.Close();
            }
        }


        /// <summary>
        /// Writes the "Surfaces" category, which holds two label settings, using the same
        /// delete-then-insert pattern.
        /// </summary>
        public void InsertSurfaces(bool bIsSeed)
        {
            MainForm.Cursor = Cursors.Wait;
            if (bIsSeed)
            {
                GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Surfaces' AND [ProjID] IS NULL", "");
            }
            else
            {
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Surfaces' AND [ProjID] = {MainForm.ProjID}", "");
            }

            // These objects are created after the delete. The delete runs through ExecuteCommand
            // on its own, not through this connection.
            ADODB.Connection OleDBcon = new ADODB.Connection();
            ADODB.Recordset rst = new ADODB.Recordset();

            try
            {

                OleDBcon.Open(Properties.Settings.Default.ProjectConnectionString);

                rst.Open("SELECT * FROM [Defaults]",
                  OleDBcon, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic);

                //Horizontal Surface Labels
                GlobalFunctions.InsertDefault(rst, "Surfaces", "HorizontalSurfaceLabels", GlobalFunctions.booltostr((bool)MainForm.chkHorizontalProfileLabels.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // This key stores IsChecked.Value.ToString(), which gives "True" or "False",
                // instead of going through booltostr like the other flags. Its stored text can
                // therefore differ in form, and .Value throws if the checkbox is null.
                GlobalFunctions.InsertDefault(rst, "Surfaces", "SurfaceLabelLeaders", MainForm.chkProfileLeaderLineArrow.IsChecked.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
            }

            catch (Exception e)
            {
                // With no inner try blocks in this method, any exception abandons the remaining
                // calls and lands here.
                Globals.ProgressBox.WriteLine("Error inserting Profile data:  " + e.Message, false);
            }
            finally
            {
                MainForm.Cursor = Cursors.Arrow;

                // The same state-guarded cleanup as in the other methods.
                if (rst.State == (int)ObjectStateEnum.adStateOpen) rst.Close();
                if (OleDBcon.State == (int)ObjectStateEnum.adStateOpen) OleDBcon.Close();
            }

        }


        /// <summary>
        /// Writes the "CrossSection" category: the draw flag, the optional band, the graph offset
        /// and the exaggeration.
        /// </summary>
        public void InsertCrossSections(bool bIsSeed)
        {
            MainForm.Cursor = Cursors.Wait;
            if (bIsSeed)
            {
                GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='CrossSection' AND [ProjID] IS NULL", "");
            }
            else
            {
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='CrossSection' AND [ProjID] = {MainForm.ProjID}", "");
            }

            ADODB.Connection OleDBcon = new ADODB.Connection();
            ADODB.Recordset rst = new ADODB.Recordset();

            try
            {

                OleDBcon.Open(Properties.Settings.Default.ProjectConnectionString);

                rst.Open("SELECT * FROM [Defaults]",
                  OleDBcon, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic);

                // The draw flag is stored whatever its value, and unlike the DOC keys, the other
                // cross-section keys do not depend on it.
                GlobalFunctions.InsertDefault(rst, "CrossSection", "bDrawCrossSections", GlobalFunctions.booltostr((bool)MainForm.chkDrawCrossSections.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // The band key is skipped when no band is selected. The two numeric keys after it
                // are always written.
                if (MainForm.cboCrossSectionBand.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rst, "CrossSection", "CrossSectionBand", ((Band)MainForm.cboCrossSectionBand.SelectedItem).BandName.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }

                GlobalFunctions.InsertDefault(rst, "CrossSection", "OffsetPercentage", MainForm.numCrossSectGraphOffset.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                // HorizontalExaggeration passes true as the eighth argument, while
                // OffsetPercentage just above passes false.
                GlobalFunctions.InsertDefault(rst, "CrossSection", "HorizontalExaggeration", MainForm.numCrossSectExaggeration.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
            }

            catch (Exception e)
            {
                // This message text is the same one used by InsertSurfaces and InsertProfile.
                Globals.ProgressBox.WriteLine("Error inserting Profile data:  " + e.Message, false);
            }
            finally
            {
                MainForm.Cursor = Cursors.Arrow;

                if (rst.State == (int)ObjectStateEnum.adStateOpen) rst.Close();
                if (OleDBcon.State == (int)ObjectStateEnum.adStateOpen) OleDBcon.Close();
            }

        }

        /// <summary>
        /// Writes the "Profile" category. The keys cover the draw and inches flags, the band, the
        /// grid-line toggles and spacings, the scale and offset values, the station and elevation
        /// placements, and the elevation text style. Every key except the two combo-based ones is
        /// written whatever is selected.
        /// </summary>
        public void InsertProfile(bool bIsSeed)
        {
            MainForm.Cursor = Cursors.Wait;
            if (bIsSeed)
            {
                GlobalFunctions.ExecuteCommand("DELETE FROM [Defaults] WHERE [CATEGORY]='Profile' AND [ProjID] IS NULL", "");
            }
            else
            {
                GlobalFunctions.ExecuteCommand($"DELETE FROM [Defaults] WHERE [CATEGORY]='Profile' AND [ProjID] = {MainForm.ProjID}", "");
            }

            ADODB.Connection OleDBcon = new ADODB.Connection();
            ADODB.Recordset rst = new ADODB.Recordset();

            try
            {

                OleDBcon.Open(Properties.Settings.Default.ProjectConnectionString);

                rst.Open("SELECT * FROM [Defaults]",
                  OleDBcon, CursorTypeEnum.adOpenDynamic, LockTypeEnum.adLockOptimistic);

                //Profile Check Box
                GlobalFunctions.InsertDefault(rst, "Profile", "bDrawProfile", GlobalFunctions.booltostr((bool)MainForm.chkProfDrawProfile.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "bDrawInches", GlobalFunctions.booltostr((bool)MainForm.chkProfInchesProfile.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                // Like the other combo keys, ProfileBand is omitted when nothing is selected.
                // BandName.ToString() gives the same text as BandName, assuming BandName is a
                // string.
                if (MainForm.cboProfileBand.SelectedIndex > -1)
                {
                    GlobalFunctions.InsertDefault(rst, "Profile", "ProfileBand", ((Band)MainForm.cboProfileBand.SelectedItem).BandName.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }

                GlobalFunctions.InsertDefault(rst, "Profile", "bShowMinorHorizontalLines", GlobalFunctions.booltostr((bool)MainForm.chkProfShowMinorHorizLines.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "bShowMinorVerticalLines", GlobalFunctions.booltostr((bool)MainForm.chkProfShowMinorVerticalLines.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                // The key name bInvertYAxis is fed from chkProfFlipData. The stored key and the
                // control name differ, so matching on either name alone will miss the link.
                GlobalFunctions.InsertDefault(rst, "Profile", "bInvertYAxis", GlobalFunctions.booltostr((bool)MainForm.chkProfFlipData.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "bConstantScale", GlobalFunctions.booltostr((bool)MainForm.chkProfConstantRange.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                GlobalFunctions.InsertDefault(rst, "Profile", "BottomValue", MainForm.numProfBottomValue.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "VerticalScale", MainForm.numProfVerticalScale.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "OffsetPercentage", MainForm.numProfOffset.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                // ShiftProfile is fed from chkProfCenterGridInBand, another case where the key
                // name differs from its control.
                GlobalFunctions.InsertDefault(rst, "Profile", "ShiftProfile", GlobalFunctions.booltostr((bool)MainForm.chkProfCenterGridInBand.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", true, MainForm.ProjID, bIsSeed);

                if (MainForm.cboTextStyleElevations.SelectedIndex > -1)
                {
                    // SelectedItem is cast through object before the cast to TextStyle. The result
                    // is the same as a direct cast, and it throws if the item is not a TextStyle.
                    GlobalFunctions.InsertDefault(rst, "Profile", "TextStyleElevations", ((TextStyle)(object)MainForm.cboTextStyleElevations.SelectedItem).TextStyleName, "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                }

                // Major line spacing and minor line count are stored as separate keys for each
                // axis. Horizontal and vertical follow the same pattern on the next lines.
                GlobalFunctions.InsertDefault(rst, "Profile", "SpacingHorizontalLines", MainForm.numProfSpacingMajorHorizontalLines.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "MinorHorizontalLines", MainForm.numProfMinorHorizontalLines.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                GlobalFunctions.InsertDefault(rst, "Profile", "SpacingVerticalLines", MainForm.numProfSpacingVerticalLines.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "MinorVerticalLines", MainForm.numProfMinorVerticalLines.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                GlobalFunctions.InsertDefault(rst, "Profile", "StationRotation", MainForm.numProfStationAngle.Value.ToString(), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                // The station and elevation placement flags pass false as the eighth argument,
                // while the earlier profile flags pass true.
                GlobalFunctions.InsertDefault(rst, "Profile", "StationsTop", GlobalFunctions.booltostr((bool)MainForm.chkProfStationsTop.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "StationsBottom", GlobalFunctions.booltostr((bool)MainForm.chkProfStationsBottom.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);

                GlobalFunctions.InsertDefault(rst, "Profile", "ElevationsLeft", GlobalFunctions.booltostr((bool)MainForm.chkProfDrawElevationsOnLeft.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
                GlobalFunctions.InsertDefault(rst, "Profile", "ElevationsRight", GlobalFunctions.booltostr((bool)MainForm.chkProfDrawElevationsOnRight.IsChecked), "Lightning NexGen", Environment.UserName, "TEXT", false, MainForm.ProjID, bIsSeed);
            }

            catch (Exception e)
            {
                // Any exception stops the remaining inserts. Only the keys already added are kept,
                // and this method has no explicit rst.Update call.
                Globals.ProgressBox.WriteLine("Error inserting Profile data:  " + e.Message, false);
            }
            finally
            {
                MainForm.Cursor = Cursors.Arrow;

                // The recordset is closed before its connection, matching the other methods.
                if (rst.State == (int)ObjectStateEnum.adStateOpen) rst.Close();
                if (OleDBcon.State == (int)ObjectStateEnum.adStateOpen) OleDBcon.Close();
            }

        }
    }
}
