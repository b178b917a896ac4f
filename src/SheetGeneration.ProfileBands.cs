/*
 * Prepares one page of a sheet layout for a tile. It writes title-block text such as stations,
 * mileposts, names, dates and scales into named text elements, and copies SHEET table columns into
 * elements whose names carry a "CustomTag." prefix. It also works out the elevation range for
 * graph and profile bands, then hands the drawing to GraphBandGeneration and
 * ProfileBandGeneration. Both band methods share one range algorithm: find minimum and maximum Z
 * over all surfaces or inside the tile, list grid elevations stepping down from a rounded top,
 * shift that window toward the data, then round to the decimal places of the grid spacing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
    public partial class SheetGeneration
    {
        /// <summary>
        /// Writes every per-page value into the layout by element name. An absent element is
        /// skipped. An element that exists but is not a text element throws on the cast, and its
        /// empty catch skips it. Each block reads TextProperties, replaces the text, applies
        /// optional upper-casing and writes the properties back with SetTextProperties. Custom tags
        /// come last, and the method returns early when the layout has none.
        /// </summary>
        private void ModifyIndividualTileElements(Layout pPageLayout, string sPageNumberText, string sApprovedBy, string sCheckedBy, string sDrawnBy, string sClientName,
            string sCompanyName, string sProjectName, string sDateApproved, string sDateChecked, string sDateDrawn, string sDrawingNumber, string sFileName, string sFromStation,
            string sToStation, string sVerticalScale, string sHorizontalScale, bool bUpperCase, int lScale, string sOutputFolder, DataTable dtRevisions, string sLastRevisionNo, 
            string sRevisionTableName, Tile tile)
        {
            // sCountyState is never filled from a parameter, so COUNTYSTATE is set to an empty
            // string on every page.
            string sCountyState = "";

            try
            {
                // PAGENUMBER receives sPageNumberText as passed, upper-cased only when bUpperCase
                // is set.
                Element pageNumberElement = pPageLayout.FindElement("PAGENUMBER");
                if (pageNumberElement != null)
                {
                    TextElement textElement = (TextElement)pageNumberElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sPageNumberText;
                    // Upper-casing runs after the text is set, so it applies to whatever value
                    // arrived, including dates and file names.
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set revision number
            try
            {
                // REVISION shows sLastRevisionNo as passed in.
                Element revisionElement = pPageLayout.FindElement("REVISION");
                if (revisionElement != null)
                {
                    TextElement textElement = (TextElement)revisionElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sLastRevisionNo;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set from station
            try
            {
                // Station strings are written exactly as passed, with no reformatting here.
                Element fromStationElement = pPageLayout.FindElement("FROMSTA");
                if (fromStationElement != null)
                {
                    TextElement textElement = (TextElement)fromStationElement;
                    TextProperties modifierText = textElement.TextProperties;

                    modifierText.Text = sFromStation;
                    if (bUpperCase)
                    {
                        modifierText.Text = modifierText.Text.ToUpper();
                    }

                    textElement.SetTextProperties(modifierText);
                }
            }
            catch (Exception) { }

            //set to station
            try
            {
                Element toStationElement = pPageLayout.FindElement("TOSTA");
                if (toStationElement != null)
                {
                    TextElement textElement = (TextElement)toStationElement;
                    TextProperties modifierText = textElement.TextProperties;

                    modifierText.Text = sToStation;
                    if (bUpperCase)
                    {
                        modifierText.Text = modifierText.Text.ToUpper();
                    }

                    textElement.SetTextProperties(modifierText);
                }
            }
            catch (Exception) { }

            //set county state
            try
            {
                Element countyElement = pPageLayout.FindElement("COUNTYSTATE");
                if (countyElement != null)
                {
                    TextElement textElement = (TextElement)countyElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sCountyState;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            try
            {
                Element companyNameElement = pPageLayout.FindElement("COMPANYNAME");
                if (companyNameElement != null)
                {
                    TextElement textElement = (TextElement)companyNameElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sCompanyName;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                    // Company, client and project names are re-anchored at their center point
                    // after the new text is applied; the other elements keep their existing
                    // anchor.
                    textElement.SetAnchor(ArcGIS.Core.CIM.Anchor.CenterPoint);
                }

            }
            catch (Exception) { }
            //set project sClientName
            try
            {
                Element clientNameElement = pPageLayout.FindElement("CLIENTNAME");
                if (clientNameElement != null)
                {
                    TextElement textElement = (TextElement)clientNameElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sClientName;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                    textElement.SetAnchor(ArcGIS.Core.CIM.Anchor.CenterPoint);
                }

            }
            catch (Exception) { }

            //set project name;
            try
            {
                Element projectNameElement = pPageLayout.FindElement("PROJECTNAME");
                if (projectNameElement != null)
                {
                    TextElement textElement = (TextElement)projectNameElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sProjectName;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                    textElement.SetAnchor(ArcGIS.Core.CIM.Anchor.CenterPoint);
                }

            }
            catch (Exception) { }

            //set Drawn by
            try
            {
                // The by-name and date elements are written separately, so a layout may contain
                // either one without the other.
                Element drawnByElement = pPageLayout.FindElement("DRAWNBY");
                if (drawnByElement != null)
                {
                    TextElement textElement = (TextElement)drawnByElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sDrawnBy;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set date
            try
            {
                Element dateDrawnElement = pPageLayout.FindElement("DRAWNBYDATE");
                if (dateDrawnElement != null)
                {
                    TextElement textElement = (TextElement)dateDrawnElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sDateDrawn;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set checked by
            try
            {
                Element checkedByElement = pPageLayout.FindElement("CHECKEDBY");
                if (checkedByElement != null)
                {
                    TextElement textElement = (TextElement)checkedByElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sCheckedBy;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set date
            try
            {
                Element checkedDateElement = pPageLayout.FindElement("CHECKEDBYDATE");
                if (checkedDateElement != null)
                {
                    TextElement textElement = (TextElement)checkedDateElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sDateChecked;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set approved by
            try
            {
                Element approvedByElement = pPageLayout.FindElement("APPROVEDBY");
                if (approvedByElement != null)
                {
                    TextElement textElement = (TextElement)approvedByElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sApprovedBy;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set date
            try
            {
                Element approvedDateElement = pPageLayout.FindElement("APPROVEDBYDATE");
                if (approvedDateElement != null)
                {
                    TextElement textElement = (TextElement)approvedDateElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sDateApproved;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //set scale
            try
            {
                // SCALETEXT receives the horizontal scale; the vertical scale goes to the
                // VERTICALSCALE element below.
                Element scaleElement = pPageLayout.FindElement("SCALETEXT");
                if (scaleElement != null)
                {
                    TextElement textElement = (TextElement)scaleElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sHorizontalScale;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }


            try
            {
                Element verticalScaleElement = pPageLayout.FindElement("VERTICALSCALE");
                if (verticalScaleElement != null)
                {
                    TextElement textElement = (TextElement)verticalScaleElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sVerticalScale;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            try
            {
                Element referenceElement = pPageLayout.FindElement("DRAWINGNUMBER");
                if (referenceElement != null)
                {
                    TextElement textElement = (TextElement)referenceElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sDrawingNumber;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            try
            {
                Element dwgFilenameElement = pPageLayout.FindElement("DRAWINGFILENAME");
                if (dwgFilenameElement != null)
                {
                    TextElement textElement = (TextElement)dwgFilenameElement;
                    TextProperties tp = textElement.TextProperties;

                    tp.Text = sFileName;
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    textElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }


            //from MP
            try
            {
                Element fromMPElement = pPageLayout.FindElement("FROMMP");
                if (fromMPElement != null)
                {
                    TextElement txtElement = (TextElement)fromMPElement;
                    TextProperties tp = txtElement.TextProperties;

                    // The format "##0.00" keeps at least one integer digit and exactly two
                    // decimals, so 3 prints "3.00" and 125 prints "125.00".
                    tp.Text = tile.iBeginMP.ToString("##0.00");
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    txtElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //to MP
            try
            {
                Element toMPElement = pPageLayout.FindElement("TOMP");
                if (toMPElement != null)
                {
                    TextElement txtElement = (TextElement)toMPElement;
                    TextProperties tp = txtElement.TextProperties;

                    tp.Text = tile.iEndMP.ToString("##0.00");
                    if (bUpperCase)
                    {
                        tp.Text = tp.Text.ToUpper();
                    }

                    txtElement.SetTextProperties(tp);
                }
            }
            catch (Exception) { }

            //now write the custom tags
            try
            {
                // Custom elements are matched by a case-sensitive "CustomTag." prefix, and the
                // rest of the name is read as a SHEET column name; "CustomTag.OWNER" reads column
                // OWNER.
                var taggedElements = pPageLayout.Elements
                    .Where(x => x.Name.StartsWith("CustomTag."))
                    .ToList();

                
                // With no tagged elements the SHEET query is skipped altogether.
                if (taggedElements.Count == 0)
                {
                    return;
                }

                // The tile's SID is concatenated into the SQL text. Only the row count and column
                // names of the result matter below.
                DataTable dtSheetDataTable = GlobalFunctions.QueryDataTable("SELECT * FROM [SHEET] WHERE [SID] = " + tile.SID, "");

                using (dtSheetDataTable)
                {
                    // Values are written only when exactly one SHEET row has this SID; zero or
                    // several rows leave every custom element unchanged.
                    if (dtSheetDataTable.Rows.Count == 1)
                    {
                        DataRow drSheetDataRow = dtSheetDataTable.Rows[0];

                        foreach (Element taggedElement in taggedElements)
                        {
                            // Replace removes the prefix wherever it occurs in the name, not only
                            // at the start.
                            string fieldName = taggedElement.Name.Replace("CustomTag.", "");

                            // Each tagged element has its own try, so one failing cast or value is
                            // logged and the rest are still written.
                            try
                            {
                                // A tag naming no SHEET column is skipped silently. A column
                                // holding DBNull prints as an empty string, because
                                // DBNull.ToString() returns "".
                                if (dtSheetDataTable.Columns.IndexOf(fieldName) > -1)
                                {
                                    string fieldValue = drSheetDataRow[fieldName].ToString();

                                    TextElement textElement = (TextElement)taggedElement;
                                    TextProperties tp = textElement.TextProperties;

                                    tp.Text = fieldValue;
                                    if (bUpperCase)
                                    {
                                        tp.Text = tp.Text.ToUpper();
                                    }

                                    textElement.SetTextProperties(tp);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Error writing custom text from the sheet table on layout (2):" + ex.Message,false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors enumerating layout elements or querying SHEET are logged once and end the
                // method.
                Globals.ProgressBox.WriteLine("Error saving custom text data on layout (1):" + ex.Message,false);
            }
        }

        private void ModifyTaggedTextElements(Layout pPageLayout, List<string> lstTaggedFields, Tile tile, bool upperCase)
        {
        }

        /// <summary>
        /// Computes the elevation window for one graph band on this tile and draws it with a
        /// GraphBandGeneration built from gen's symbols and text styles. The band rectangle is
        /// found on Layout_ by gen.sBand. Its height, with the vertical scale, spacing and offset
        /// percentage, goes to GetHorizontalLineCount to fix the number of major lines. The window
        /// spans that many steps of gen.dHorizSpacing and is placed from gen.dBottomValue in
        /// constant-range mode, or around the tile's own Z range otherwise. Any exception is shown
        /// in a message box.
        /// </summary>
        public void DrawGraphBand(        
                            genGraphBand gen,
                            string tabName,
                            Tile tile,
                            int AID,
                            Layout pPageLayout,
                            Polyline pRouteH,
                            Polyline pRouteS,
                            Polyline pRouteE,
                            TextStyle StationTS,
                            TextStyle ElevationTS,
                            Layout Layout_,
                            CancelableProgressorSource cps, 
                            bool rightToLeft,
                            string formatStation
        )
        {
            try
            {
                List<Surface> lstFTSurface = gen.lstFTSurface;
                // FindElement gives null for an unknown band name, and GetBounds on that null then
                // throws into the outer catch.
                Element oBandElement = Layout_.FindElement(gen.sBand);

                Envelope oBandEnvelope = oBandElement.GetBounds();

                //get max and min for all surface for the tile
                double dMinimumZ = 0;
                double dMaximumZ = 0;
                double dMinimumZOfAllSurfaces = 0;
                double dMaximumZOfAllSurfaces = 0;

                //get max and mins for all surfaces across full extent
                GlobalFunctions.GetMinMaxZFromMultipleSurfaces(lstFTSurface, ref dMinimumZOfAllSurfaces, ref dMaximumZOfAllSurfaces);

                //get max and min from surface(s) in this tile
                if (gen.bConstantRange)
                {
                    // Constant-range mode takes the full extent of every surface, so the values do
                    // not depend on the tile. When dBottomValue lies above the overall minimum,
                    // dMaximumZ is replaced by that bottom value.
                    dMaximumZ = dMaximumZOfAllSurfaces;
                    dMinimumZ = dMinimumZOfAllSurfaces;

                    if (gen.dBottomValue > dMinimumZOfAllSurfaces)
                    {
                        dMaximumZ = gen.dBottomValue;
                        dMinimumZ = dMinimumZOfAllSurfaces;
                    }
                }
                else
                {
                    // Otherwise only Z values inside this tile count, so each page fits its own
                    // data.
                    GlobalFunctions.GetMinMaxZfromMultipleSurfacesInTile(lstFTSurface, tile, ref dMinimumZ, ref dMaximumZ, false);
                }

                double dZRange = dMaximumZ - dMinimumZ;

                double dZRangeOfAllSurfaces = dMaximumZOfAllSurfaces - dMinimumZOfAllSurfaces;

                Globals.ProgressBox.WriteLine(@"Graph """ + gen.sTabName + @""", Surfaces: " + lstFTSurface.Count
                    + ", " + @"Range (for this tile): " + Math.Round(dZRange, 2) + ", " + @"Range (of all surface(s)): " + Math.Round(dZRangeOfAllSurfaces, 2)
                    + ", Tile max: " + Math.Round(dMaximumZ, 2) + ", min: " + Math.Round(dMinimumZ, 2)
                    + @", Full surface(s) max: " + Math.Round(dMaximumZOfAllSurfaces, 2) + @", min: " + Math.Round(dMinimumZOfAllSurfaces, 2) + @".", false);

                // dHorizSpacing is the elevation step between horizontal grid lines: the rounding
                // unit for the top and the gap between list entries.
                double dHorizSpacing = gen.dHorizSpacing;
                double vertSpacing = gen.dVerticalScale;

                // dMinZClosest appears only in the fallback log message below.
                double dMaxZClosest = GlobalFunctions.RoundUpToNearestValue(dMaximumZ, dHorizSpacing);
                double dMinZClosest = GlobalFunctions.RoundDownToNearestValue(dMinimumZ, dHorizSpacing);

                //calc number of horizontal lines
                int iMajorHorizLines = 1;

                try
                {
                    double dTileHeight = oBandEnvelope.Height;
                    double dOffsetPercent = gen.dOffsetPercentage;

                    // If the line count cannot be computed, the error is logged and one major line
                    // is used.
                    iMajorHorizLines = GlobalFunctions.GetHorizontalLineCount(dTileHeight, gen.dHorizSpacing, gen.dVerticalScale, dOffsetPercent);
                }
                catch (Exception oEx)
                {
                    Globals.ProgressBox.WriteLine("Error getting major horizontal lines..." + oEx.Message, false);
                }

                List<double> dGraphRangeElevations = new List<double>();

                double dNewTopOfRange;
                double dNewBottomOfRange;

                // In constant mode the list starts from the rounded overall maximum instead of the
                // tile's.
                if (gen.bConstantRange)
                {
                    dMaxZClosest = GlobalFunctions.RoundUpToNearestValue(dMaximumZOfAllSurfaces, dHorizSpacing);
                }

                double dMaxZ2 = dMaxZClosest;

                int iNumberOver = 0, iNumberUnder = 0;

                double dX = dMaxZ2;

                // The loop runs iMajorHorizLines + 1 times and subtracts before adding, so the
                // list starts one step below dMaxZClosest. For example, 105 with spacing 5 and
                // four lines gives 100, 95, 90, 85, 80. Against a tile range of 86 to 103.2, no
                // entry lies above the maximum, and two entries (85 and 80) lie below the minimum.
                for (int i = 0; i <= iMajorHorizLines; i++)
                {
                    dX = dX - dHorizSpacing;

                    dGraphRangeElevations.Add(dX);

                    if (dX > dMaximumZ)
                    {
                        iNumberOver++;
                    }
                    if (dX < dMinimumZ)
                    {
                        iNumberUnder++;
                    }
                }

                // The first and last entries become the provisional top and bottom, 100 and 80 in
                // that example.
                dNewTopOfRange = (double)dGraphRangeElevations[0];
                dNewBottomOfRange = (double)dGraphRangeElevations[dGraphRangeElevations.Count - 1];

                //adjust or up 0r down the entire range
                //start off by calculating the number of decimal
                //places in the graph
                //set initial value to zero (none) and get from horizontal graduations decimal value
                int iDecPlaces = 0;

                try
                {
                    iDecPlaces = 0;

                    // The decimal count is the number of digits after the dot in the spacing's
                    // invariant-culture text, so 0.25 gives 2 and 5 gives 0. Invariant culture
                    // keeps the separator a dot in every locale. When there is no dot,
                    // gen.iDecimalPlaces keeps its earlier value.
                    if (dHorizSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOf(".") > -1)
                    {
                        iDecPlaces = 0;
                        iDecPlaces = dHorizSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(".")[1].Length;
                        gen.iDecimalPlaces = iDecPlaces;
                    }
                }
                catch (Exception x)
                {
                    gen.iDecimalPlaces = iDecPlaces;
                }

                // When more list entries sit above the data than below it, the window moves down
                // one spacing per pass while its top is still above the maximum. The number of
                // passes is half the excess count, as rounded by the helper. The opposite case
                // moves the window up while its bottom is still below the minimum, and equal
                // counts leave it alone. In the example, one upward pass gives 105 to 85.
                if (gen.bConstantRange == false)
                {
                    try
                    {
                        //need to make sure there is enough Z data to draw line
                        if (iNumberUnder < iNumberOver)
                        {
                            for (int i = 1; i <= GlobalFunctions.RoundUpToNearestValue((iNumberOver * 0.50), 1); i++)
                            {
                                if (dNewTopOfRange > dMaximumZ)
                                {
                                    dNewTopOfRange = dNewTopOfRange - dHorizSpacing;
                                    dNewBottomOfRange = dNewBottomOfRange - dHorizSpacing;
                                }
                            }
                        }
                        else if (iNumberUnder > iNumberOver)
                        {
                            for (int i = 1; i <= (GlobalFunctions.RoundDownToNearestValue((iNumberUnder * 0.50), 1)); i++)
                            {
                                if (dNewBottomOfRange < dMinimumZ)
                                {
                                    dNewTopOfRange = dNewTopOfRange + dHorizSpacing;
                                    dNewBottomOfRange = dNewBottomOfRange + dHorizSpacing;
                                }

                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // If shifting throws, the window is rebuilt upward from the configured
                        // bottom value, spanning the major line count.
                        dNewBottomOfRange = gen.dBottomValue;
                        dNewTopOfRange = gen.dBottomValue + (dHorizSpacing * iMajorHorizLines);

                        Globals.ProgressBox.WriteLine("Graph Range Calculation Issue.  Max Closest: "
                            + dMaxZClosest.ToString() + ", Min Closest: " + dMinZClosest.ToString()
                            + " Min Z: " + tile.dMinimumZ.ToString() + " Max Z: " + tile.dMaximumZ.ToString()
                            + " New Top Range: " + dNewTopOfRange.ToString() + " New Bottom Range: " + dNewBottomOfRange.ToString(), false);
                    }
                }

                // A last single step follows: if data dips below the bottom the window moves down
                // one spacing, otherwise if data rises above the top it moves up one. In the
                // example, 86 is not below 85 and 103.2 is not above 105, so 105 to 85 stands.
                if (gen.bConstantRange == false)
                {
                    //move up or down to make sure data is equally distributed
                    if (dMinimumZ < dNewBottomOfRange)
                    {
                        //move down by one...
                        dNewTopOfRange = dNewTopOfRange - dHorizSpacing;
                        dNewBottomOfRange = dNewBottomOfRange - dHorizSpacing;
                    }
                    else if (dMaximumZ > dNewTopOfRange)
                    {
                        //move up by one...
                        dNewTopOfRange = dNewTopOfRange + dHorizSpacing;
                        dNewBottomOfRange = dNewBottomOfRange + dHorizSpacing;
                    }
                }
                else//it's constant...
                {
                    // Constant mode rebuilds the window from dBottomValue and the line count and
                    // ignores the list. When every Z is at or below zero, dBottomValue becomes the
                    // top and the window extends downward; otherwise it becomes the bottom and
                    // extends upward. With bottom value 0, spacing 10 and five lines, that gives
                    // -50 to 0 or 0 to 50. If dMinimumZ is positive while dMaximumZ is not,
                    // neither inner branch matches and the listed window is kept.
                    if (dMinimumZ <= 0 || dMaximumZ <= 0)//some y's are negative
                    {
                        if (dMaximumZ <= 0 & dMinimumZ <= 0)//all are negative
                        {
                            dNewTopOfRange = gen.dBottomValue;
                            dNewBottomOfRange = dNewTopOfRange - (iMajorHorizLines * dHorizSpacing);
                        }
                        else if (dMaximumZ >= 0 & dMinimumZ <= 0)//some are negative
                        {
                            dNewBottomOfRange = gen.dBottomValue;
                            dNewTopOfRange = dNewBottomOfRange + (iMajorHorizLines * dHorizSpacing);
                        }
                    }
                    else//all y's are positive
                    {
                        dNewBottomOfRange = gen.dBottomValue;
                        dNewTopOfRange = dNewBottomOfRange + (iMajorHorizLines * dHorizSpacing);
                    }
                }

                // Rounding to the spacing's decimals trims floating-point residue left by
                // repeatedly adding and subtracting the spacing.
                dNewTopOfRange = Math.Round(dNewTopOfRange, iDecPlaces);
                dNewBottomOfRange = Math.Round(dNewBottomOfRange, iDecPlaces);

                Globals.ProgressBox.WriteLine(@"Graph """ + gen.sTabName + @""", Range Top: " + Math.Round(dNewTopOfRange, 2) + @", " + @"Range Bottom: " + Math.Round(dNewBottomOfRange, 2) + @".", false);

                // sUnits is the class's own units value, not one of gen's. The station text style
                // comes from the StationTS parameter, while the elevation style comes from gen.
                GraphBandGeneration graphBand = new GraphBandGeneration()
                {
                    Units = sUnits,
                    BandRectangle = oBandElement,
                    ElevationRotation = gen.ElevationRotation,
                    StationRotation = gen.StationRotation,
                    ElevationTS = gen.ElevationTS,
                    StationsTS = StationTS,
                    bStationsOnBottom = gen.bStationsOnBottom,
                    bLabelsOnRight = gen.bLabelsOnRight,
                    bStationsOnTop = gen.bStationsOnTop,
                    bLabelsOnLeft = gen.bLabelsOnLeft,
                    MajorLinesSymbol = gen.MajorLinesSymbol,
                    MinorLinesSymbol = gen.MinorLinesSymbol
                };

                // Bottom goes before top, after the three route polylines. gen.iDecimalPlaces
                // carries the decimals found above whenever the spacing has a dot.
                graphBand.DrawGridAndElevation(
                    tile,
                    AID,
                    gen.dVerticalScale,
                    gen.dHorizSpacing,
                    gen.dVertSpacing,
                    gen.iMinorHorizontalLines,
                    gen.iMinorVerticalLines,
                    pPageLayout,
                    pRouteH,
                    pRouteS,
                    pRouteE,
                    dNewBottomOfRange,
                    dNewTopOfRange,
                    lstFTSurface,
                    gen.iDecimalPlaces,
                    gen.dOffsetPercentage,
                    gen.bFlipData,
                    rightToLeft,
                    gen.bCenterGraphOnly,
                    true,
                    iMajorHorizLines,
                    cps,
                    formatStation,
                    new List<Coordinate2D>()
                );
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Profile-band counterpart of DrawGraphBand; it takes its settings as arguments and draws
        /// through genProfileBand. In constant-range mode dMinimumZ becomes dBottomValue, and the
        /// window is always built upward from dBottomValue whatever the sign of the data. The line
        /// count comes from genProfileBand.EnvBand's height, and the decimals computed from
        /// dHorizSpacing replace the iDecPlaces argument. Errors are shown in a message box and
        /// also logged.
        /// </summary>
        public void DrawProfile(Tile pTile, ProfileBandGeneration genProfileBand, Layout pPageLayout, ArcGIS.Desktop.Mapping.Map map,
            Polyline pRouteH, Polyline pRouteS, Polyline pRouteE, int AID, string Units,
            double dVerticalScale, double dHorizSpacing,
            double dVertSpacing, bool bConstantRange, double dBottomValue, int iDecPlaces, double offsetGapPercentage, bool bFlipData, 
            int iMinorVerticalLines, int iMinorHorizontalLines, List<Surface> lstProfileSurfaces,
            bool bCenterGraphOnly, bool lastPage, bool drawHorizontalLabels, bool drawLabelLeaderLines, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {

            try
            {
                double dMinimumZ = 0;
                double dMaximumZ = 0;
                double dMinimumZOfAllSurfaces = 0;
                double dMaximumZOfAllSurfaces = 0;
                double dMaximumZLogged = 0;
                double dMinimumZLogged = 0;

                //get max and mins for all surfaces...
                GlobalFunctions.GetMinMaxZFromMultipleSurfaces(lstProfileSurfaces, ref dMinimumZOfAllSurfaces, ref dMaximumZOfAllSurfaces);

                //get max and min from surface(s) in this tile
                if (bConstantRange)
                {
                    GlobalFunctions.GetMinMaxZFromMultipleSurfaces(lstProfileSurfaces, ref dMinimumZOfAllSurfaces, ref dMaximumZOfAllSurfaces);

                    dMaximumZ = dMaximumZOfAllSurfaces;
                    dMinimumZ = dMinimumZOfAllSurfaces;

                    // Replacing the minimum with dBottomValue means the logged tile minimum, and
                    // the under-count below, are measured from the configured bottom.
                    dMinimumZ = dBottomValue;
                }
                else
                {
                    GlobalFunctions.GetMinMaxZfromMultipleSurfacesInTile(lstProfileSurfaces, pTile, ref dMinimumZ, ref dMaximumZ, false);
                }

                // Math.Abs keeps the logged ranges non-negative even when the minimum exceeds the
                // maximum.
                double dZRange = Math.Abs(dMaximumZ - dMinimumZ);

                double dZRangeOfAllSurfaces = Math.Abs(dMaximumZOfAllSurfaces - dMinimumZOfAllSurfaces);

                Globals.ProgressBox.WriteLine("Surfaces: " + lstProfileSurfaces.Count
                        + ", " + "Range (for this tile): " + Math.Round(dZRange, 2) + ", " + "Range (of all profile surface(s)): " + Math.Round(dZRangeOfAllSurfaces, 2)
                        + ", Tile max: " + Math.Round(dMaximumZ, 2) + ", min: " + Math.Round(dMinimumZ, 2)
                        + ", Full surface(s) max: " + Math.Round(dMaximumZOfAllSurfaces, 2) + ", min: " + Math.Round(dMinimumZOfAllSurfaces, 2) + ".", false);

                //start off by calculating the number of decimal
                //places in the graph
                int iDecPlcs = 0;

                // Same decimal rule as DrawGraphBand: a spacing of 2.5 gives one place, and 10
                // gives none.
                if (dHorizSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture).IndexOfAny(".".ToCharArray()) > -1)
                {
                    iDecPlcs = 0;
                    iDecPlcs = dHorizSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(".")[1].Length;
                }

                // The caller's iDecPlaces is overwritten here, so the later rounding and
                // DrawGridAndElevation both use the spacing's decimals.
                iDecPlaces = iDecPlcs;

                double dMaxZClosest = GlobalFunctions.RoundUpToNearestValue(dMaximumZ, dHorizSpacing);
                double dMinZClosest = GlobalFunctions.RoundDownToNearestValue(dMinimumZ, dHorizSpacing);

                //calc number of horizontal lines
                int iMajorHorizLines = 1;
                try
                {
                    // The band height comes from EnvBand rather than from a layout element lookup.
                    iMajorHorizLines = GlobalFunctions.GetHorizontalLineCount(genProfileBand.EnvBand.Height, dHorizSpacing, dVerticalScale, offsetGapPercentage);
                }
                catch (Exception oEx)
                {
                    Globals.ProgressBox.WriteLine("Error getting major horizontal lines..." + oEx.Message, false);
                }

                //figure out range of elevations here:
                double dActualRange = Math.Abs(dMaximumZ - dMinimumZ);

                List<double> dGraphRangeElevations = new List<double>();

                if (bConstantRange)
                {
                    dMaxZClosest = GlobalFunctions.RoundUpToNearestValue(dMaximumZOfAllSurfaces, dHorizSpacing);
                }

                double dMaxZ2 = dMaxZClosest;

                int iNumberOver = 0, iNumberUnder = 0;

                double dX = dMaxZ2;

                // Builds the same list as DrawGraphBand: iMajorHorizLines + 1 entries, the first
                // one spacing below dMaxZClosest.
                for (int i = 0; i <= iMajorHorizLines; i++)
                {
                    dX = dX - dHorizSpacing;

                    dGraphRangeElevations.Add(dX);

                    if (dX > dMaximumZ)
                    {
                        iNumberOver++;
                    }
                    if (dX < dMinimumZ)
                    {
                        iNumberUnder++;
                    }
                }

                double dTop = (double)dGraphRangeElevations[0];
                double dBottom = (double)dGraphRangeElevations[dGraphRangeElevations.Count - 1];

                if (bConstantRange == false)
                {
                    try
                    {                        
                        // Example: with dMaxZClosest 220, spacing 10 and three lines, the list is
                        // 210, 200, 190, 180, and a tile range of 150 to 178 puts all four above
                        // the maximum and none below. Two downward passes give 190 to 160. The
                        // final step then sees 150 below 160 and moves the window to 180 to 150.
                        if (iNumberUnder < iNumberOver)
                        {
                            for (int i = 1; i <= GlobalFunctions.RoundUpToNearestValue((iNumberOver * 0.50), 1); i++)
                            {
                                if (dTop > dMaximumZ)
                                {
                                    dTop -= dHorizSpacing;
                                    dBottom -= dHorizSpacing;                                    
                                }
                            }
                        }
                        else if (iNumberUnder > iNumberOver)
                        {
                            for (int i = 1; i <= (GlobalFunctions.RoundDownToNearestValue((iNumberUnder * 0.50), 1)); i++)
                            {
                                if (dBottom < dMinimumZ)
                                {
                                    dTop += dHorizSpacing;
                                    dBottom += dHorizSpacing;
                                }
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // If shifting throws, the window falls back to dBottomValue plus the major
                        // line count times the spacing.
                        dBottom = dBottomValue;
                        dTop = dBottomValue + (dHorizSpacing * iMajorHorizLines);

                        Globals.ProgressBox.WriteLine("Graph Range Calculation Issue.  Max Closest: "
                            + dMaxZClosest.ToString() + ", Min Closest: " + dMinZClosest.ToString()
                            + " Min Z: " + pTile.dMinimumZ.ToString() + " Max Z: " + pTile.dMaximumZ.ToString()
                            + " New Top Range: " + dTop.ToString() + " New Bottom Range: " + dBottom.ToString(), false);
                    }
                }

                if (bConstantRange == false)
                {
                    //move up or down to make sure data is equally distributed
                    if (dMinimumZ < dBottom)
                    {
                        //move down by one...
                        dTop -= dHorizSpacing;
                        dBottom -= dHorizSpacing;
                    }
                    else if (dMaximumZ > dTop)
                    {
                        //move up by one...
                        dTop += dHorizSpacing;
                        dBottom += dHorizSpacing;
                    }
                }
                else//it's constant...
                {
                    // Constant mode ignores the list and the sign of the data: bottom value 100,
                    // spacing 20 and four lines give 100 to 180.
                    dBottom = dBottomValue;
                    dTop = dBottom + (iMajorHorizLines * dHorizSpacing);
                }

                dTop = Math.Round(dTop, iDecPlcs);
                dBottom = Math.Round(dBottom, iDecPlcs);


                Globals.ProgressBox.WriteLine("Profile Range Top: " + Math.Round(dTop, 2) + ", Range Bottom: " + Math.Round(dBottom, 2) + ".", false);

                // genProfileBand.Units is set from the class's sUnits field.
                genProfileBand.Units = sUnits;

                dTop = Math.Round(dTop, iDecPlaces);
                dBottom = Math.Round(dBottom, iDecPlaces);

                Globals.ProgressBox.WriteLine("Max Elevation:  " + dMaximumZ + ", Min Elevation: " + dMinimumZ, false);
                Globals.ProgressBox.WriteLine("Top Range: " + dTop + ", Range Bottom: " + dBottom + ", Major 2D Lines: " + iMajorHorizLines, false);
                Globals.ProgressBox.WriteLine("dMaximumZ:  " + dMaximumZLogged + ", dMinimumZ: " + dMinimumZLogged, false);
                Globals.ProgressBox.WriteLine("Beginning Profile Drawing for page " + pTile.iPage, false);


                // Passes bottom before top, the major line count computed here, and the last-page,
                // horizontal-label and leader-line flags unchanged.
                genProfileBand.DrawGridAndElevation(pTile, AID, dVerticalScale, dHorizSpacing, dVertSpacing, iMinorHorizontalLines,
                    iMinorVerticalLines, iMajorHorizLines, pPageLayout, pRouteH, pRouteS, pRouteE, dBottom, dTop, 
                    lstProfileSurfaces, iDecPlaces, offsetGapPercentage, bFlipData, bCenterGraphOnly,
                    lastPage, drawHorizontalLabels, drawLabelLeaderLines, cps, formatStation, rightToLeft);

                Globals.ProgressBox.WriteLine("Completed Profile Drawing Successfully.", false);
            }
            catch (Exception x)
            {
                // Any failure while computing the range or drawing is shown to the user and also
                // written to the progress log.
                System.Windows.MessageBox.Show("Error preparing to draw profile:  " + x.Message, "Lightning NexGen", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error preparing to draw profile:  " + x.Message, false);             
            }
        }
    }
}
