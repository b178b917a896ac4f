/*
 * Loads saved settings from the Defaults table into the alignment sheet generation window. It
 * first reads the rows for the form's current project and, only if there are none, the shared rows
 * whose ProjID is null. Each row is a CATEGORY, SETTING and VALUE triple: an outer switch on the
 * category and an inner switch on the setting pick the control, and the value text is converted
 * with the GlobalFunctions helpers. Three things are applied only after every row has been read:
 * the DOC band name, the sheet group index, and a KeyMapSettings object that collects the key map
 * values and is handed to the form. Failures are handled at three levels (one list entry, one row,
 * the whole load), and most of them write a message to Globals.ProgressBox.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using System.Data.Common;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using DevExpress.Mvvm.Native;
using ArcGIS.Desktop.Framework.Dialogs;



using System.Windows;

namespace LightningNexGen
{
    public partial class clsDatabase
    {
        /// <summary>
        /// Fills the controls of frm directly and returns nothing. The form's ProjID selects which
        /// rows are read. Drop-downs that are set by IndexOf or by the SelectItem helpers can only
        /// match items that are already in their lists, so those lists need to be filled before
        /// this runs. Values saved as a SelectedIndex (such as Scale or ImageQuality) are positions
        /// in the list, not names, so they only restore correctly if the list order has not changed
        /// since the values were saved.
        /// </summary>
        public void PopulateFormFromDefaultsTable(wndAlignmentSheetGeneration frm, bool bNoProjID = false)
        {
            // The outer handler catches anything the per-row handler does not, such as a failed
            // query or an error in the steps after the loop. It logs "Error Loading from Defaults"
            // and ends the load, leaving the form with whatever rows had already been applied.
            // GC.Collect below still runs after this catch.
            try
            {

                // Holds the project rows first and, if that result is empty, is replaced by the
                // shared default rows; the loop reads from whichever table is left here.
                System.Data.DataTable dt;
                // The fallback query selects the shared defaults: rows with the fixed NAME value
                // and a null ProjID, which belong to no project.
                string sqlClause = "Select * FROM Defaults WHERE [NAME] = 'Lightning NexGen' AND [ProjID] IS NULL";

                // The project's id is added to the SQL text through ToString, so the filter reads,
                // for example, "[ProjID] = 12" for a ProjID of 12. Both queries use the same NAME
                // filter, so the only difference between project and shared rows is the ProjID
                // test.
                dt = GlobalFunctions.QueryDataTable("Select * FROM Defaults WHERE [NAME] = 'Lightning NexGen' AND [ProjID] = " + frm.ProjID.ToString());

                // The fallback is used only when the project has no rows at all. The two sets are
                // never merged: if a project has even one saved row, none of the shared defaults
                // are read, and any setting missing from the project's rows keeps whatever the
                // control already shows.
                if (dt.Rows.Count == 0) { dt = GlobalFunctions.QueryDataTable(sqlClause); } //load original defaults

                // With no project rows and no shared rows, the method logs a message and returns
                // before touching any control. It also skips the steps after the loop (key map
                // settings, DOC band, sheet group) and the GC.Collect at the end, because the
                // return leaves the method directly rather than just the try block.
                if (dt.Rows.Count == 0) { Globals.ProgressBox.WriteLine("There are no records for this project in the Defaults table.  There are no records in the original defaults."); return; }

                List<double> revcol = new List<double>();
                List<double> serviceType = new List<double>();
                List<string> qControls = new List<string>();

                // These three keep the most recent raw text of their ownership rows. Each row is
                // split and applied inside its own case as soon as it is read, so keeping the
                // value here does not postpone anything.
                string ownerBandText = "";
                string sourceTargetForOwnership = "";
                string templateTableToTargetFieldForOwnership = "";
                // The sheet group index is stored rather than applied straight away. It is set
                // after the loop with a fallback to the first group, so it stays 0 when no
                // Sheets/iSelectedGroup row exists.
                int iSelectedGroup = 0;
                // The DOC band name is held until after the loop. If no DOC/DOCBand row exists it
                // stays empty, and that empty name is still passed to the band selection helper.
                string docBand = "";

                // Gathers the KeyMapOptions values alongside their controls. Any property with no
                // matching row keeps the value a new KeyMapSettings object starts with. The object
                // is assigned to the form after the loop, replacing whatever settings object the
                // form held before.
                KeyMapSettings keyMapSettings = new KeyMapSettings();

                // Rows are applied in the order the query returns them, and neither query has an
                // ORDER BY. Order matters when two rows set the same control, because the last one
                // wins. It also matters for linked controls such as the bPages and bAllPages radio
                // buttons, where each case overwrites the other button.
                foreach (DataRow row in dt.Rows)
                {
                    // A row with DBNull in any of its three columns is skipped without a message.
                    // An empty string is not DBNull, so empty values do get through, and several
                    // cases below check Length before using them.
                    if (!(row["CATEGORY"] is DBNull) && !(row["SETTING"] is DBNull) && !(row["VALUE"] is DBNull))
                    {
                        string element = row["CATEGORY"].ToString();
                        string setting = row["SETTING"].ToString();
                        // The VALUE column text is what every case below converts or assigns,
                        // whatever kind of setting the row holds.
                        string mergedName = row["VALUE"].ToString();

                        // The per-row try makes a bad value cost only its own row. Any exception
                        // from a conversion helper, a cast or a control assignment is logged with
                        // the category, setting and value, and the loop continues with the next
                        // row.
                        try
                        {

                            // Matching is exact and case-sensitive, because a C# switch on a
                            // string compares ordinally. A category not listed here, or a setting
                            // not listed in its category, matches no case and the row is ignored
                            // without a message. The ?? "" turns a null into an empty string,
                            // which matches no case.
                            switch (element ?? "")
                            {
                                // The station text style is picked by name through the shared
                                // helper, which searches the items already in the drop-down.
                                case "TextStyles":
                                    switch (setting ?? "")
                                    {
                                        case "StationTextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleStations, mergedName); break;
                                    }
                                    break;

                                case "MatchLineOptions":

                                    // Each match line setting fills exactly one control: flags go
                                    // through boolfromstr into IsChecked, numbers through
                                    // decfromstr into a spinner's Value, and symbols and styles
                                    // through the name-based selection helpers.
                                    switch (setting ?? "")
                                    {
                                        case "drawMatchLines":
                                            frm.chkDrawMatchLines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "drawMatchLineText":
                                            frm.chkDrawMLText.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "matchLineTextPrefix":
                                            frm.txtMLTextPrefix.Text = mergedName; break;
                                        case "drawMatchLinePageReference":
                                            frm.chkDrawMLPageReference.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "drawMatchLinePageReferenceNewLine":
                                            frm.chkDrawMLPageReferenceOutside.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "MatchLinesTextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleMatchLines, mergedName); break;
                                        case "drawMatchLineTextAtTop":
                                            frm.chkMLTextAtTop.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "drawMatchLineTextAtMiddle":
                                            frm.chkMLTextAtCenter.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "drawMatchLineTextAtBottom":
                                            frm.chkMLTextAtBottom.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "drawMatchLineOffsetText":
                                            frm.chkMLTextOffset.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "drawMatchLineOffsetTextBy":
                                            // The offset is converted with decfromstr because the
                                            // spinner's Value is assigned a decimal. The Profile
                                            // case further down shows a double being cast to
                                            // decimal for the same kind of control.
                                            frm.numMLOffsetTextBy.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "drawMatchLinePerpendicular":
                                            frm.chkMLPerpendicular.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "MatchLinesSymbol":
                                            // Linear symbols are matched by the stored name
                                            // through a helper, not by position, so the stored
                                            // text has to match an item in the symbol drop-down.
                                            GlobalFunctions.SelectItemInLinearSymbolDropDown(frm.cboMatchLinesSymbol, mergedName); break;
                                        case "drawMatchLineReferenceSheetField":
                                            frm.chkMLFieldFromSheetTable.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "MatchLineReferenceSheetField":
                                            // When the sheet field list is empty, the current
                                            // selection is left as it is. When the list has items
                                            // but none equals the stored name, IndexOf returns -1
                                            // and that -1 is assigned to SelectedIndex.
                                            if (frm.cboMLSheetFields.Items.Count <= 0) { } else
                                                frm.cboMLSheetFields.SelectedIndex = frm.cboMLSheetFields.Items.IndexOf(mergedName);
                                            break;
                                    }
                                    break;
                                case "TitleBlock":
                                    switch (setting ?? "")
                                    {
                                        case "CompanyName":
                                            frm.txtCompanyName.Text = mergedName; break;
                                        case "ClientName":
                                            frm.txtClientName.Text = mergedName; break;
                                        case "ProjectName":
                                            frm.txtProjectName.Text = mergedName; break;
                                        case "DrawnBy":
                                            frm.txtDrawnBy.Text = mergedName; break;
                                        case "DrawnDate":
                                            // The drawn date is applied only if DateTime.TryParse
                                            // accepts the text, so an unreadable value leaves
                                            // dateDrawn unchanged instead of reaching the row's
                                            // catch. When it does parse, the control still gets
                                            // its value from datefromstr rather than from result.
                                            DateTime result;
                                            if (!DateTime.TryParse(mergedName, out result)) { break; }
                                            frm.dateDrawn.DateTime = GlobalFunctions.datefromstr(mergedName);
                                            Console.WriteLine((object)result);
                                            break;
                                        case "CheckedBy":
                                            frm.txtCheckedBy.Text = mergedName; break;
                                        case "CheckedDate":
                                            // Unlike DrawnDate, the checked and approved dates go
                                            // straight to datefromstr with no TryParse guard. If
                                            // that helper throws, the row's catch handles it.
                                            frm.dateChecked.DateTime = GlobalFunctions.datefromstr(mergedName); break;
                                        case "ApprovedBy":
                                            frm.txtApprovedBy.Text = mergedName; break;
                                        case "ApprovedDate":
                                            frm.dateApproved.DateTime = GlobalFunctions.datefromstr(mergedName); break;
                                        case "radPageNumberFormatPageOnly":
                                            // The four page number format radio buttons each have
                                            // their own row. Each row sets only its own button, so
                                            // the final state depends on every one of those rows
                                            // and the order they arrive in.
                                            frm.radPageNumberFormatPageOnly.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "radPageNumberFormatXofX":
                                            frm.radPageNumberFormatXofX.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "radPageNumberFormatPageXofX":
                                            frm.radPageNumberFormatPageXofX.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "radPageNumberFormatPageX":
                                            frm.radPageNumberFormatPageX.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "Revision":
                                            // An empty Revision value is skipped. Each non-empty
                                            // row adds one revision to the form, so a project with
                                            // several Revision rows builds its revision list in
                                            // row order.
                                            if (mergedName.Length <= 0) { break; }
                                            // The value must contain exactly four comma-separated
                                            // parts: number, description, author and date, for
                                            // example "3,Reroute at crossing,XY,<date text>". A
                                            // description that itself contains a comma splits into
                                            // five parts and fails the length check, so that row
                                            // is dropped without a message.
                                            string[] aParts = mergedName.Split(",");
                                            try
                                            {
                                                if (aParts.Length == 4)
                                                {
                                                    Revision aRev = new Revision();
                                                    aRev.revNumber = aParts[0]; //revnumber
                                                    aRev.revisionDescription = aParts[1]; //revdescription
                                                    aRev.revBy = aParts[2]; //Revby;
                                                    // The date part goes through datefromstr. If it
                                                    // throws, the inner catch logs a "Could not load
                                                    // elem" message and the revision is not added,
                                                    // because AddRevision is never reached.
                                                    aRev.revDate = GlobalFunctions.datefromstr(aParts[3]);
                                                    frm.AddRevision(aRev);
                                                }
                                            }
                                            catch (Exception ex) { Globals.ProgressBox.WriteLine("Could not load elem: " + element + ", setting: " + setting + ", mergedname: " + mergedName + ":  " + ex.Message); }
                                            break;
                                        case "TaggedElement":
                                            // Each TaggedElement row adds one sheet field to tag
                                            // mapping. Empty values are skipped, and the value
                                            // must split on commas into exactly two parts, for
                                            // example "SHEET_NO,PageTag". Any other part count is
                                            // dropped without a message.
                                            if (mergedName.Length <= 0) { break; }
                                            string[] aParts2 = mergedName.Split(",");
                                            try
                                            {
                                                if (aParts2.Length == 2)
                                                {
                                                    TaggedElement aElement = new TaggedElement();
                                                    aElement.SheetField = aParts2[0]; //SheetField
                                                    aElement.TagName = aParts2[1]; //TagName
                                                    frm.AddTaggedElement(aElement);
                                                }
                                            }
                                            catch (Exception ex) { Globals.ProgressBox.WriteLine("Could not load elem: " + element + ", setting: " + setting + ", mergedname: " + mergedName + ":  " + ex.Message); }
                                            break;
                                        case "chkDrawRevisionsTable":
                                            frm.chkDrawRevisionsTable.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "RevisionTable":
                                            // The revision table and its four field drop-downs all
                                            // use the same guard. An empty list keeps its current
                                            // state, while a name that is missing from a non-empty
                                            // list gives SelectedIndex -1.
                                            if (frm.cboTableRevisions.Items.Count <= 0) { } else
                                                frm.cboTableRevisions.SelectedIndex = frm.cboTableRevisions.Items.IndexOf(mergedName);
                                            break;
                                        case "cboRevisionTableNumberField":
                                            if (frm.cboRevisionTableNumberField.Items.Count <= 0) { } else
                                                frm.cboRevisionTableNumberField.SelectedIndex = frm.cboRevisionTableNumberField.Items.IndexOf(mergedName);
                                            break;
                                        case "cboRevisionTableCheckedByField":
                                            if (frm.cboRevisionTableCheckedByField.Items.Count <= 0) { } else
                                                frm.cboRevisionTableCheckedByField.SelectedIndex = frm.cboRevisionTableCheckedByField.Items.IndexOf(mergedName);
                                            break;
                                        case "cboRevisionTableCheckedDateField":
                                            if (frm.cboRevisionTableCheckedDateField.Items.Count <= 0) { } else
                                                frm.cboRevisionTableCheckedDateField.SelectedIndex = frm.cboRevisionTableCheckedDateField.Items.IndexOf(mergedName);
                                            break;
                                        case "cboRevisionTableRevisionField":
                                            if (frm.cboRevisionTableRevisionField.Items.Count <= 0) { } else
                                                frm.cboRevisionTableRevisionField.SelectedIndex = frm.cboRevisionTableRevisionField.Items.IndexOf(mergedName);
                                            break;
                                    }
                                    break;
                                case "Sheets":
                                    switch (setting ?? "")
                                    {
                                        case "CorridorBuffer":
                                            // Sheet corridor and length values are stored as
                                            // decimal text and read with decfromstr into the
                                            // numeric spinners.
                                            frm.numCorridorBuffer.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "bCorridorBuffer":
                                            frm.chkCorridorBuffer.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "LinearUnitsPerSheet":
                                            frm.numLinearUnitsPerSheet.Value = GlobalFunctions.decfromstr(mergedName); break;

                                        case "Scale":
                                            // Scale is saved as a position in cboScale, not as a
                                            // scale value. For example, a stored "2" selects the
                                            // third entry, whatever that entry's text is.
                                            frm.cboScale.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "iSelectedGroup":
                                            // Only remembered here; the index is applied to
                                            // cboSheetGroup after the loop, and the first group is
                                            // used when that fails.
                                            iSelectedGroup = GlobalFunctions.intfromstr(mergedName); break;
                                        case "3DTiles":
                                            frm.chk3DTiles.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "OffsetTilesLeft":
                                            // Left and right tile offsets are separate rows. Each
                                            // row sets only its own radio button, so the two rows
                                            // together decide which side ends up checked.
                                            frm.radOffsetTilesLeft.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "OffsetTilesRight":
                                            frm.radOffsetTilesRight.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "OffsetTilesBy":
                                            frm.numCorridorSide.Value = GlobalFunctions.decfromstr(mergedName); break;
                                    }
                                    break;
                                case "Symbols":
                                    switch (setting ?? "")
                                    {
                                        // All five grid and line symbol drop-downs are set by name
                                        // through the linear symbol helper.
                                        case "MajorGridSymbol":
                                            GlobalFunctions.SelectItemInLinearSymbolDropDown(frm.cboProfileMajorLinesSymbol, mergedName); break;
                                        case "MinorGridSymbol":
                                            GlobalFunctions.SelectItemInLinearSymbolDropDown(frm.cboProfileMinorLinesSymbol, mergedName); break;
                                        case "BreakLinesSymbol":
                                            GlobalFunctions.SelectItemInLinearSymbolDropDown(frm.cboBreakLinesSymbol, mergedName); break;
                                        case "DimensionsSymbol":
                                            GlobalFunctions.SelectItemInLinearSymbolDropDown(frm.cboDimensionsLinesSymbol, mergedName); break;
                                        case "LeaderLineSymbol":
                                            GlobalFunctions.SelectItemInLinearSymbolDropDown(frm.cboLeadersLinesSymbol, mergedName); break;
                                    }
                                    break;
                                case "Surfaces":
                                    switch (setting ?? "")
                                    {
                                        case "HorizontalSurfaceLabels":
                                            // Both surface label options are simple flags read
                                            // through boolfromstr.
                                            frm.chkHorizontalProfileLabels.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "SurfaceLabelLeaders":
                                            frm.chkProfileLeaderLineArrow.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                    }
                                    break;
                                case "ExportOptions":
                                    switch (setting ?? "")
                                    {
                                        case "bSavePAGXfiles":
                                            // Export flags map one to one onto check boxes;
                                            // nothing here enforces any dependency between them,
                                            // such as replacing PDFs when PDF export is off.
                                            frm.chkExportPAGX.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bExportPDFs":
                                            frm.chkExportPDFs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bReplace":
                                            frm.chkReplacePDFs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bSaveLayouts":
                                            frm.chkSaveLayouts.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bRasterizeAll":
                                            frm.chkRasterize.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDeleteLayouts":
                                            frm.chkDeleteLayouts.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bEmbedFonts":
                                            frm.chkEmbedFonts.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bEmbedGeoreference":
                                            frm.chkEmbedGeoInfo.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bVectorizeMarkerSymbols":
                                            frm.chkConvertSymbolsToPolygons.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "IncludeLayerAttributes":
                                            // These three drop-downs store a position, not text,
                                            // so the saved number only means the same option while
                                            // the list order stays the same.
                                            frm.cboLayerAttributes.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "OutputImageQuality":
                                            frm.cboImageQuality.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "ImageCompression":
                                            frm.cboImageCompression.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "iResolution":
                                            // The resolution and JPEG quality numbers go into
                                            // spinners as decimals through decfromstr.
                                            frm.numDPI.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "JPEGCompressionQuality":
                                            frm.numCompression.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "CompressVectors":
                                            frm.chkCompressVectorGraphics.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "sPages":
                                            frm.txtPages.Text = mergedName.ToString(); break;
                                        case "bPages":
                                            // bPages always clears radAllPages, and bAllPages sets
                                            // radPages to the opposite of its own value, so
                                            // whichever row comes last decides the pair. Example:
                                            // bPages "true" then bAllPages "true" ends with
                                            // radAllPages checked and radPages cleared. With the
                                            // rows the other way round, radPages ends up checked.
                                            frm.radPages.IsChecked = GlobalFunctions.boolfromstr(mergedName); frm.radAllPages.IsChecked = false; break;
                                        case "bAllPages":
                                            frm.radAllPages.IsChecked = GlobalFunctions.boolfromstr(mergedName); frm.radPages.IsChecked = !GlobalFunctions.boolfromstr(mergedName); break;

                                        case "sOutputFolder":
                                            // The output folder and merged file name are copied as
                                            // plain text; nothing here checks that the folder
                                            // exists.
                                            frm.txtOutputFolder.Text = mergedName; break;
                                        case "MergedFileName":
                                            frm.txtMergedFileName.Text = mergedName; break;
                                        case "bMergePDFs":
                                            frm.chkMergePDFs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;

                                    }
                                    break;
                                case "NorthArrow":
                                    switch (setting ?? "")
                                    {
                                        case "NorthArrowSize":
                                            // North arrow size, halo and offsets are read as
                                            // decimals into their spinners. NAOffsetFromTop fills
                                            // numOffsetY and NAOffsetFromRight fills numOffsetX.
                                            frm.numNorthArrowSize.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "NorthArrowHaloSize":
                                            frm.numNorthArrowHaloSize.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "NAOffsetFromTop":
                                            frm.numOffsetY.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "NAOffsetFromRight":
                                            frm.numOffsetX.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "NAOffset":
                                            // The corner is compared after ToLower, so "Top-Left"
                                            // and "top-left" both match. A match calls the form's
                                            // own corner button handler, passing null for both the
                                            // sender and the event arguments, so those handlers
                                            // must not use either one. Text that matches none of
                                            // the four corners does nothing.
                                            if (mergedName.ToLower() == "top-left") { frm.cmdNATopLeft_click(null, null); break; }
                                            if (mergedName.ToLower() == "top-right") { frm.cmdNATopRight_click(null, null); break; }
                                            if (mergedName.ToLower() == "bottom-left") { frm.cmdNABottomLeft_click(null, null); break; }
                                            if (mergedName.ToLower() == "bottom-right") { frm.cmdNABottomRight_click(null, null); break; }
                                            break;

                                        case "bDrawNorthArrow":
                                            frm.chkDrawNorthArrow.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;

                                        case "NameNorthArrowItem":
                                            // The north arrow item is picked by name through its
                                            // own drop-down helper.
                                            GlobalFunctions.SelectItemInNorthArrowDropDownByName(frm.cboNorthArrowItem, mergedName.ToString()); break;
                                        case "iNorthArrowColor":
                                            // Colours are stored as a single integer. intfromstr
                                            // reads the integer and mediacolorfromint turns it
                                            // into a WPF Media colour for the colour picker.
                                            System.Windows.Media.Color nColor = GlobalFunctions.mediacolorfromint(GlobalFunctions.intfromstr(mergedName));
                                            frm.clrNorthArrow.Color = nColor;
                                            break;
                                        case "iNorthArrowHaloColor":
                                            System.Windows.Media.Color nColor2 = GlobalFunctions.mediacolorfromint(GlobalFunctions.intfromstr(mergedName));
                                            frm.clrNorthArrowHalo.Color = nColor2;
                                            break;
                                    }
                                    break;
                                case "CrossSection":
                                    switch (setting ?? "")
                                    {
                                        case "bDrawCrossSections":
                                            // The cross section band is matched by name, and the
                                            // exaggeration and graph offset are read as decimals.
                                            frm.chkDrawCrossSections.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "CrossSectionBand":
                                            GlobalFunctions.SelectItemInBandDropDownByName(frm.cboCrossSectionBand, mergedName); break;
                                        case "HorizontalExaggeration":
                                            frm.numCrossSectExaggeration.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "OffsetPercentage":
                                            frm.numCrossSectGraphOffset.Value = GlobalFunctions.decfromstr(mergedName); break;
                                    }
                                    break;
                                case "Profile":
                                    switch (setting ?? "")
                                    {
                                        case "ProfileSourceType":
                                            break;
                                        case "MaxValidElevation":
                                            break;
                                        case "ProfileLayerName":
                                            break;
                                        case "ProfileTableName":
                                            break;
                                        case "ProfileElevationField":
                                            break;
                                        case "ProfileStationField":
                                            break;
                                        case "bDrawProfile":
                                            // Profile flags and numbers follow the same pattern as
                                            // the other categories: boolfromstr into a check box
                                            // and decfromstr into a spinner.
                                            frm.chkProfDrawProfile.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDrawInches":
                                            frm.chkProfInchesProfile.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "ProfileBufferDistance":
                                            double bDist = GlobalFunctions.intfromstr(mergedName); break;
                                        case "ProfileBand":
                                            GlobalFunctions.SelectItemInBandDropDownByName(frm.cboProfileBand, mergedName); break;
                                        case "bShowMinorHorizontalLines":
                                            frm.chkProfShowMinorHorizLines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bShowMinorVerticalLines":
                                            frm.chkProfShowMinorVerticalLines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bInvertYAxis":
                                            frm.chkProfFlipData.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bConstantScale":
                                            frm.chkProfConstantRange.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "BottomValue":
                                            frm.numProfBottomValue.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "ProfileLineSymbol":
                                            int ipts = GlobalFunctions.intfromstr(mergedName);
                                            break;
                                        case "NaturalGroundLineSymbol":
                                            int ipts2 = GlobalFunctions.intfromstr(mergedName);
                                            break;
                                        case "VerticalScale":
                                            // The vertical scale is kept twice: as a double in the
                                            // form's ProfileVerticalScale property and as a
                                            // decimal in the spinner. The (decimal) cast throws
                                            // OverflowException for NaN, infinity or values beyond
                                            // decimal's range, and the row's catch then logs the
                                            // row.
                                            frm.ProfileVerticalScale = GlobalFunctions.doublefromstr(mergedName);
                                            frm.numProfVerticalScale.Value = (decimal)frm.ProfileVerticalScale;
                                            break;
                                        case "SpacingHorizontalLines":
                                            // Horizontal line spacing uses the same pattern as the
                                            // vertical scale: a double property on the form, plus
                                            // a decimal copy for the spinner.
                                            frm.ProfileHorizontalSpacing = GlobalFunctions.doublefromstr(mergedName);
                                            frm.numProfSpacingMajorHorizontalLines.Value = (decimal)frm.ProfileHorizontalSpacing;
                                            break;
                                        case "OffsetPercentage":
                                            frm.numProfOffset.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "MinValidElevation":
                                            // The minimum valid elevation goes into a text box
                                            // exactly as stored, with no numeric conversion here.
                                            frm.tbProfMinValidElevation.Text = mergedName;
                                            break;
                                        case "MinorHorizontalLines":
                                            frm.numProfMinorHorizontalLines.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "SpacingVerticalLines":
                                            frm.numProfSpacingVerticalLines.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "MinorVerticalLines":
                                            frm.numProfMinorVerticalLines.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "ShiftProfile":
                                            frm.chkProfCenterGridInBand.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;

                                        case "TextStyleElevations":
                                            // The elevation text style is matched by name, and the
                                            // station angle and decimal places are read with
                                            // decfromstr.
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleElevations, mergedName); break;
                                        case "StationRotation":
                                            frm.numProfStationAngle.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "ProfileElevationDecimalPlaces":
                                            frm.numElevationDecimalPlaces.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "StationsTop":
                                            // Station labels at the top and bottom are separate
                                            // flags, so both, one or neither can end up checked.
                                            frm.chkProfStationsTop.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "StationsBottom":
                                            frm.chkProfStationsBottom.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;

                                        case "ElevationsLeft":
                                            frm.chkProfDrawElevationsOnLeft.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "ElevationsRight":
                                            frm.chkProfDrawElevationsOnRight.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                    }
                                    break;
                                case "DOC":
                                    switch (setting ?? "")
                                    {
                                        case "bShowSoilData":
                                            // Soil data and DOC display are simple flags; the DOC
                                            // band is handled separately because it is applied
                                            // after the loop.
                                            frm.chkShowSoilData.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bShowDOC":
                                            frm.chkShowDOC.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DOCBand":
                                            // Only stored here; the band drop-down is set after
                                            // the loop from the last DOCBand value read.
                                            docBand = mergedName; break;
                                        case "DOCTextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleDOC, mergedName); break;
                                        case "TopSurface":
                                            // An empty surface name skips the lookup, so the
                                            // drop-down keeps its current surface. The same guard
                                            // is used for the bottom, top of pipe and natural
                                            // ground surfaces.
                                            if (mergedName.ToString().Length <= 0) { break; }
                                            GlobalFunctions.SelectItemInDOCDropDownByName(frm.cboTopSurface, mergedName.ToString()); break;
                                        case "BottomSurface":
                                            if (mergedName.ToString().Length <= 0) { break; }
                                            GlobalFunctions.SelectItemInDOCDropDownByName(frm.cboBottomSurface, mergedName.ToString()); break;
                                        case "TopOfPipeSurface":
                                            if (mergedName.ToString().Length <= 0) { break; }
                                            GlobalFunctions.SelectItemInDOCDropDownByName(frm.cboTopOfPipeSurface, mergedName.ToString()); break;
                                        case "NaturalGroundSurface":
                                            if (mergedName.ToString().Length <= 0) { break; }
                                            GlobalFunctions.SelectItemInDOCDropDownByName(frm.cboNaturalGroundSurface, mergedName.ToString()); break;
                                        case "DOCPolygonSymbolKey":
                                            // The polygon symbol key is not shown in any control.
                                            // It is stored as text in the button's Tag.
                                            frm.cmdDOCSymbolKey.Tag = mergedName; break;
                                        case "DOCStationValue":
                                            // DOCStationValue fills the constant width spinner,
                                            // and DOCFilter fills the filter spinner; each has a
                                            // separate on/off flag.
                                            frm.numDOCConstantWidth.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "bDOCFilter":
                                            frm.chkDOCFilter.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDOCConstantWidth":
                                            frm.chkDOCConstantWidth.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DOCFilter":
                                            frm.numDOCFilter.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "bDOCPolygonSymbol":
                                            frm.chkDOCPolygonSymbol.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "SoilLayer":
                                            // The soil layer has a guard against an empty value
                                            // but none against an empty list, so a name that is
                                            // not in the list gives SelectedIndex -1.
                                            if (mergedName.ToString().Length <= 0) { break; }
                                            frm.cboSoilCrossingLayer.SelectedIndex = frm.cboSoilCrossingLayer.Items.IndexOf(mergedName); break;
                                    }
                                    break;
                                case "Project":
                                    switch (setting ?? "")
                                    {
                                        case "DrawUpperCase":
                                            // The Project category has one setting: a flag that
                                            // switches upper case drawing on or off.
                                            frm.chkUpperCase.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                    }
                                    break;
                                case "PIOptions":
                                    switch (setting ?? "")
                                    {
                                        case "PIBand":
                                            // The PI band and PI text style are matched by name
                                            // through their helpers.
                                            GlobalFunctions.SelectItemInBandDropDownByName(frm.cboStationBand, mergedName); break;
                                        case "PITextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStylePIBand, mergedName); break;
                                        case "bDrawPILabels":
                                            frm.chkDrawPIs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "WordWrapAllText":
                                            frm.chkWordWrapPIs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bStationLeadersToBandBottom":
                                            frm.chkStationLeadersToBandBottom.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bLeadersToBandEdgeLocaton":
                                            // The value of bLeadersToBandEdgeLocaton is read as an
                                            // integer and used as a position in
                                            // cboBandEdgeLocation, not as a true/false flag.
                                            frm.cboBandEdgeLocation.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "numStationSpaceLeaderLines":
                                            // Leader spacing and the minimum PI angle are read as
                                            // decimals into their spinners.
                                            frm.numStationSpaceLeaderLines.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "numMinimumPI":
                                            frm.numMinimumPIAngle.Value = GlobalFunctions.decfromstr(mergedName); break;
                                    }
                                    break;
                                case "KeyMapOptions":
                                    switch (setting ?? "")
                                    {
                                        case "bDrawKeyMap":
                                            // Each key map case writes the same value twice: once
                                            // into keyMapSettings and once into the matching
                                            // control, so the settings object and the controls
                                            // start out in agreement.
                                            keyMapSettings.DrawKeyMap = GlobalFunctions.boolfromstr(mergedName);
                                            frm.chkDrawOverviewMap.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "KeyMapFrame":
                                            // The frame and map names are stored as raw text in
                                            // the settings object even when the selection helper
                                            // finds no matching entry in the drop-down.
                                            keyMapSettings.KeyMapFrame = mergedName;
                                            GlobalFunctions.SelectItemInMapFrameDropDownByName(frm.cboKeyMapFrame, mergedName);
                                            break;
                                        case "KeyMapMap":
                                            keyMapSettings.KeyMap = mergedName;
                                            GlobalFunctions.SelectItemInMapDropDownByName(frm.cboKeyMap, mergedName);
                                            break;
                                        case "iColorInactiveTile":
                                            // The colour integer is parsed twice: once to build
                                            // the Media colour for the picker, and once to keep
                                            // the raw integer in InactiveColor. The same happens
                                            // for the active tile colour below.
                                            System.Windows.Media.Color iColor = GlobalFunctions.mediacolorfromint(GlobalFunctions.intfromstr(mergedName));
                                            keyMapSettings.InactiveColor = GlobalFunctions.intfromstr(mergedName);
                                            frm.clrInactiveTile.Color = iColor; break;
                                        case "iColorActiveTile":
                                            System.Windows.Media.Color aColor = GlobalFunctions.mediacolorfromint(GlobalFunctions.intfromstr(mergedName));
                                            keyMapSettings.ActiveColor = GlobalFunctions.intfromstr(mergedName);
                                            frm.clrActiveTile.Color = aColor; break;
                                        case "bDrawInactiveTiles":
                                            keyMapSettings.DrawInactive = GlobalFunctions.boolfromstr(mergedName);
                                            frm.chkDrawInactiveTiles.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bZoomOutByPercentage":
                                            keyMapSettings.ZoomToPercentage = GlobalFunctions.boolfromstr(mergedName);
                                            frm.radKeyMapZoomPercentage.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "KeyMapZoomOutPercent":
                                            // The zoom percentage is stored as an integer in the
                                            // settings object but read with decfromstr for the
                                            // spinner, so the two copies come from different
                                            // conversions of the same text.
                                            keyMapSettings.PercentScale = GlobalFunctions.intfromstr(mergedName);
                                            frm.numKeyMapZoomOutBy.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "bConstantScale":
                                            // The percentage, constant scale and centerline extent
                                            // options are separate flags set on both the radio
                                            // buttons and the object, each by its own row, so
                                            // their final values depend on all three rows.
                                            keyMapSettings.ZoomToConstantScale = GlobalFunctions.boolfromstr(mergedName);
                                            frm.radKeyMapConstantScale.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "KeyMapConstantScale":
                                            // As with the percentage, the constant scale is stored
                                            // as an integer in the settings object and as a
                                            // decimal in the spinner.
                                            keyMapSettings.ConstantScale = GlobalFunctions.intfromstr(mergedName);
                                            frm.numKeyMapScale.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "bExtentOfCenterline":
                                            keyMapSettings.ZoomToCenterlineExtent = GlobalFunctions.boolfromstr(mergedName);
                                            frm.radKeyMapExtentOfCenterline.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bRotateMapToCurrentPageAngle":
                                            keyMapSettings.RotateMapToCurentAngle = GlobalFunctions.boolfromstr(mergedName);
                                            frm.chkRotateMap.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                    }
                                    break;
                                case "PITable":
                                    switch (setting ?? "")
                                    {
                                        case "bDrawPITable":
                                            // The PI table flags map one to one onto check boxes.
                                            frm.chkDrawPITable.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bUseDMSinPITable":
                                            frm.chkPITableDMS.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bOnlyIncludePIs":
                                            frm.chkOnlyIncludePIs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;

                                        case "PITable":
                                            // The PI table drop-down and its seven field
                                            // drop-downs are set by IndexOf with no empty-list
                                            // guard, unlike the revision table drop-downs. A
                                            // missing name, or an empty list, gives SelectedIndex
                                            // -1.
                                            frm.cboTablePI.SelectedIndex = frm.cboTablePI.Items.IndexOf(mergedName);
                                            break;
                                        case "StationField":
                                            frm.cboPITableStationField.SelectedIndex = frm.cboPITableStationField.Items.IndexOf(mergedName);
                                            break;
                                        case "DeflectionAngleField":
                                            frm.cboPITableDefAngleField.SelectedIndex = frm.cboPITableDefAngleField.Items.IndexOf(mergedName);
                                            break;
                                        case "LatitudeField":
                                            frm.cboPITableLatitudeField.SelectedIndex = frm.cboPITableLatitudeField.Items.IndexOf(mergedName);
                                            break;
                                        case "LongitudeField":
                                            frm.cboPITableLongitudeField.SelectedIndex = frm.cboPITableLongitudeField.Items.IndexOf(mergedName);
                                            break;
                                        case "NorthingField":
                                            frm.cboPITableNorthingField.SelectedIndex = frm.cboPITableNorthingField.Items.IndexOf(mergedName);
                                            break;
                                        case "EastingField":
                                            frm.cboPITableEastingField.SelectedIndex = frm.cboPITableEastingField.Items.IndexOf(mergedName);
                                            break;
                                        case "TypeField":
                                            frm.cboPITableTypeField.SelectedIndex = frm.cboPITableTypeField.Items.IndexOf(mergedName);
                                            break;
                                    }
                                    break;
                                case "Ownership":
                                    switch (setting ?? "")
                                    {
                                        case "bDrawOwnershipBand":
                                            // Ownership band flags map one to one onto check
                                            // boxes; bUseRodsAsUnits fills chkDisplayRoddage.
                                            frm.chkDrawOwnership.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDrawOwnershipTable":
                                            frm.chkDrawOwnershipTable.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDrawOwnershipBreaklines":
                                            frm.chkOwnershipBreaklines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bOwnershipDrawStations":
                                            frm.chkOwnershipDrawStations.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bWordWrapOwnershipBand":
                                            frm.chkOwnershipWordWrap.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bOwnershipDogLegs":
                                            frm.chkOwnershipDogLegs.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bShowWidthAtBottom":
                                            frm.chkOwnershipShowWidthAtBottom.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bUseSingleQuote":
                                            frm.chkOwnershipUseSingleQuote.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bUseRodsAsUnits":
                                            frm.chkDisplayRoddage.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bOwnershipSlopeAsDistance":
                                            frm.chkOwnershipSlopeAsDistance.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DistanceDecimalPrecision":
                                            // The decimal precision goes into a spinner, and the
                                            // distance text style is matched by name.
                                            frm.numOwnershipDecimalPlaces.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "DistanceTextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleOwnershipDistance, mergedName); break;
                                        case "OwnershipFieldTextStyles":
                                            // Each row adds one ownership band field, and the
                                            // value has the form "property;lookupColumn", for
                                            // example "OwnerName;OWNER". Several rows add several
                                            // fields.
                                            ownerBandText = mergedName;
                                            try
                                            {
                                                string sToken = ownerBandText.ToString();
                                                // If there is no semicolon, aParts[1] throws
                                                // IndexOutOfRangeException and the empty catch drops
                                                // the row without logging it. Anything after a
                                                // second semicolon is ignored.
                                                string[] aParts = sToken.Split(";");
                                                string propName = aParts[0];
                                                string lookupColumnName = aParts[1];
                                                // Adding a field goes through a form method rather
                                                // than setting a control directly.
                                                frm.AddOwnershipFieldToOwnerBandX(propName, lookupColumnName);
                                            }
                                            catch (Exception) { }
                                            break;
                                        case "OwnershipSourceTargetForScanning":
                                            // Each row adds a source to target field pair used for
                                            // ownership scanning, written as "source;target". A
                                            // value without a semicolon is dropped without a
                                            // message, the same way as the band fields above.
                                            sourceTargetForOwnership = mergedName;
                                            try
                                            {
                                                string sToken = sourceTargetForOwnership.ToString();
                                                string[] aParts = sToken.Split(";");
                                                string sSourceField = aParts[0];
                                                string sTargetField = aParts[1];
                                                frm.AddCustomOwnershipFieldToSourceTargetForScanningX(sSourceField, sTargetField);
                                            }
                                            catch (Exception) { }
                                            break;
                                        case "OwnershipTableToTemplateFields":
                                            // Each row adds a template table and its matching
                                            // field, written as "table;field", with the same
                                            // silent handling of malformed values.
                                            templateTableToTargetFieldForOwnership = mergedName;
                                            try
                                            {
                                                string sToken = templateTableToTargetFieldForOwnership.ToString();
                                                string[] aParts = sToken.Split(";");
                                                string sTable = aParts[0];
                                                string sMatchingField = aParts[1];
                                                frm.AddOwnershipCustomTableX(sTable, sMatchingField);
                                            }
                                            catch (Exception) { }
                                            break;
                                        case "OwnershipBand":
                                            // The band is matched by name, while the ownership
                                            // layer and template table are matched by IndexOf on
                                            // their lists, with no guard for an empty list.
                                            GlobalFunctions.SelectItemInBandDropDownByName(frm.cboOwnershipBand, mergedName); break;
                                        case "OwnershipLayer":
                                            frm.cboOwnershipLayer.SelectedIndex = frm.cboOwnershipLayer.Items.IndexOf(mergedName); break;
                                        case "OwnershipTemplateTable":
                                            frm.cboOwnershipTemplateTable.SelectedIndex = frm.cboOwnershipTemplateTable.Items.IndexOf(mergedName); break;
                                        case "bReplaceProperties":
                                            // Replace and append are separate rows and separate
                                            // radio buttons, so the last relevant row decides
                                            // which one is checked.
                                            frm.radReplaceProperties.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bAppendProperties":
                                            frm.radAppendProperties.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bOwnershipWriteProperties":
                                            frm.chkOwnershipWriteProperties.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                    }
                                    break;
                                case "Materials":
                                    switch (setting ?? "")
                                    {
                                        case "bDrawMaterials":
                                            // Material flags map one to one onto check boxes, and
                                            // the band is matched by name.
                                            frm.chkDrawMaterials.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "MaterialsBand":
                                            GlobalFunctions.SelectItemInBandDropDownByName(frm.cboMaterialsBand, mergedName.ToString()); break;
                                        case "bDrawBOMTable":
                                            frm.chkBOMTable.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "BOMTableName":
                                            // The BOM table and its column drop-downs are set by
                                            // IndexOf on the stored names; a name that is not in
                                            // the list gives SelectedIndex -1.
                                            frm.cboTableBOM.SelectedIndex = frm.cboTableBOM.Items.IndexOf(mergedName.ToString()); break;
                                        case "ItemColumnName":
                                            frm.cboBOMItemNum.SelectedIndex = frm.cboBOMItemNum.Items.IndexOf(mergedName.ToString()); break;
                                        case "DescriptionColumnName":
                                            frm.cboBOMDescription.SelectedIndex = frm.cboBOMDescription.Items.IndexOf(mergedName); break;
                                        case "QtyColumnName":
                                            frm.cboBOMQty.SelectedIndex = frm.cboBOMQty.Items.IndexOf(mergedName); break;
                                        case "UOMColumnName":
                                            frm.cboBOMUOM.SelectedIndex = frm.cboBOMUOM.Items.IndexOf(mergedName); break;
                                        case "AppendUOM":
                                            frm.chkAppendUOMToQuantity.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "LinearMaterialTextStyle":
                                            // The linear and point material text styles use the
                                            // same name-based helper as the other text styles.
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleLinearMaterialText, mergedName); break;
                                        case "PointMaterialTextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStylePointMaterialText, mergedName); break;
                                        case "DrawBubble":
                                            frm.chkBubbleAroundMatNum.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DrawLeaders":
                                            frm.chkMaterialLeader.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "LinearMaterialTextOffset":
                                            // Text offsets and station placement are read as
                                            // decimals into their spinners.
                                            frm.numLinearMaterialTextOffset.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "PointMaterialTextOffset":
                                            frm.numPointMaterialTextOffset.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "bMaterialsShowStations":
                                            frm.chkMaterialStationsShow.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "iStationPlacement":
                                            frm.numStationPlacement.Value = GlobalFunctions.decfromstr(mergedName); break;
                                        case "iStationAlignment":
                                            // Station alignment is stored as a position in its
                                            // drop-down, not as text.
                                            frm.cboMaterialAlignmentStations.SelectedIndex = GlobalFunctions.intfromstr(mergedName.ToString()); break;
                                        case "bShowDimensionLines":
                                            frm.chkDrawDimensionLines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bShowDimensionText":
                                            frm.chkDrawDimensionText.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDoNotOverlapLabels":
                                            frm.chkMaterialNumbersNoOverlap.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "StationLeaders":
                                            frm.chkStationLeader.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "FlipSecondaryLabels":
                                            frm.chkFlipSecondaryLabels.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "FlipSecondaryStations":
                                            frm.chkFlipSecondaryStations.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bDoNotDrawMarkerSymbols":
                                            frm.chkNoPointSymbols.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bNoMaterialDuplicateStations":
                                            frm.chkNoMaterialDuplicateStations.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bShowMaterialBreakLines":
                                            frm.chkMaterialDrawBreakLines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "bShowMaterialBreakLinesBottomToTop":
                                            // bShowMaterialBreakLinesBottomToTop fills
                                            // chkMaterialDrawMatchLines, not a break line check
                                            // box.
                                            frm.chkMaterialDrawMatchLines.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DimensionsTextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleDimensionText, mergedName); break;
                                        case "LinearMaterialPlacement":
                                            // The two placement values go through intfromstr, not
                                            // decfromstr. The int is converted implicitly to the
                                            // spinner's decimal Value, so any fractional part is
                                            // lost if intfromstr drops it.
                                            frm.numLinearMaterialPlacement.Value = GlobalFunctions.intfromstr(mergedName); break;
                                        case "PointMaterialPlacement":
                                            frm.numPointMaterialPlacement.Value = GlobalFunctions.intfromstr(mergedName); break;
                                    }
                                    break;
                                case "SurfaceFeatures":
                                    switch (setting ?? "")
                                    {
                                        case "DrawSurfaceFeatures":
                                            // Surface feature flags map one to one onto check
                                            // boxes, and the text style and point symbol are
                                            // matched by name.
                                            frm.chkDrawSurfaceFeatures.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "TextStyle":
                                            GlobalFunctions.SelectItemInTextStylesDropDownByName(frm.cboTextStyleSurfaceFeatures, mergedName); break;
                                        case "PointSymbol":
                                            GlobalFunctions.SelectItemInPointSymbolDropDown(frm.cboSuraceFeaturePointSymbol, mergedName); break;
                                        case "HorizontalTextJustification":
                                            // Both justification drop-downs store a position, so
                                            // the saved numbers depend on the list order.
                                            frm.cboSurfaceFeaturesTextJustificationH.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "VerticalTextJustification":
                                            frm.cboSurfaceFeaturesTextJustificationV.SelectedIndex = GlobalFunctions.intfromstr(mergedName); break;
                                        case "DrawPointSymbol":
                                            frm.chkSurfaceFeaturesDrawPointSymbols.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DrawStations":
                                            frm.chkSurfaceFeaturesDrawStations.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DrawHorizontalText":
                                            frm.chkSurfaceFeaturesDrawTextHorizontally.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                        case "DrawTextLeaders":
                                            frm.chkSurfaceFeaturesDrawTextLeaders.IsChecked = GlobalFunctions.boolfromstr(mergedName); break;
                                    }
                                    break;
                            }
                        }
                        catch (Exception ex) { Globals.ProgressBox.WriteLine("There was an issue loading category: " + element + ", setting: " + setting + ", mergedname: " + mergedName + ":  " + ex.Message); }
                    }
                }

                // The collected key map settings replace the form's object even when no
                // KeyMapOptions rows were read; in that case the form gets a newly constructed
                // object with its starting values.
                frm.thisKeyMapSettings = keyMapSettings;

                // Applied after every row has been read, using the last DOCBand value, or an empty
                // name if there was none.
                GlobalFunctions.SelectItemInBandDropDownByName(frm.cboDOCBand, docBand);
 
                try
                {
                    // A stored index that leaves the drop-down with no selection falls back to the
                    // first group; for example, a saved 4 that the list does not accept, leaving
                    // SelectedIndex at -1, gives 0. If the assignment itself throws, the empty
                    // catch leaves the earlier selection in place.
                    frm.cboSheetGroup.SelectedIndex = iSelectedGroup;
                    if (frm.cboSheetGroup.SelectedIndex == -1) { frm.cboSheetGroup.SelectedIndex = 0; }
                }
                catch (Exception) { }

            }
            catch (Exception ex) { Globals.ProgressBox.WriteLine("Error Loading from Defaults:  " + ex.Message); }

            // Forces a garbage collection once the load is finished, whether it ended normally or
            // in the outer catch. The early return for an empty Defaults table does not reach this
            // line.
            GC.Collect();
        }
    }
}
