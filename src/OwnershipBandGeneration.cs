/*
 * Draws an ownership band on a page layout for one tile of a route. The parcels whose station
 * ranges touch the tile are laid out along a band rectangle as segments divided by vertical lines,
 * each holding stacked text lines, with rotated station labels along the top and optional distance
 * brackets along the bottom. DrawOwnershipLTR and DrawOwnershipRTL follow the same flow: select
 * location rows for the tile, turn each into a row of a working table through PopulateDTOwnership
 * (which maps stations to page X and builds the text), sort by station, then draw segment by
 * segment. When a segment's text overlaps its boundaries, the text is moved past the segment start
 * and the boundary line is bent around it, and the next segment's start can be pushed beyond it.
 * Every drawn element is collected by category and ends up in one named nested group whose
 * subgroups are shown or hidden by the boolean settings.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LightningNexGen
{
    /// <summary>
    /// Carries the band's data tables, geometry and display options as settable properties that
    /// both draw methods read. The draw methods build all layout elements from these and keep no
    /// other state between calls, except that a null tsDistanceTextStyle is filled in with the
    /// station style on the first draw.
    /// </summary>
    public class OwnershipBandGeneration
    {
        /// <summary>
        /// Parcel attributes, looked up by PARCEL_ID for each location row. It must contain every
        /// field named in lstFieldsTextStyles other than Width and WidthRods, because reading a
        /// missing column throws and that parcel is dropped from the band.
        /// </summary>
        public DataTable dtProperties { get; set; }
        /// <summary>
        /// Parcel extents along the route, read through the columns Station1, Station2, EQStation1,
        /// EQStation2, SlopeStation1, SlopeStation2 and PARCEL_ID; the Station1 and Station2 pair
        /// decides which rows touch a tile.
        /// </summary>
        public DataTable dtProplocation { get; set; }
        /// <summary>
        /// Page element whose bounds give the band's top, bottom and horizontal extent; when it is
        /// null both draw methods return without drawing, and its Name prefixes the name of the
        /// final group.
        /// </summary>
        public Element BandRectangle { get; set; }
        public Polyline pRouteLine { get; set; }
        /// <summary>
        /// Ordered entries of the form field name, marker ‡, text style name; each entry becomes
        /// one text line in every segment, top to bottom in list order. An entry without the marker
        /// makes the split index fail, and then no parcel gets a row.
        /// </summary>
        public List<string> lstFieldsTextStyles { get; set; }
        /// <summary>
        /// Compared case-insensitively with METRIC to scale the padding by 2.54 and to choose the M
        /// or FT suffix and the rod factor of the Width fields; the bottom distance labels instead
        /// use the sUnits argument, which is compared case-sensitively with US and METRIC.
        /// </summary>
        public string Units { get; set; } = "US";
        public TextStyle tsStationsTextStyle { get; set; }
        /// <summary>
        /// Style of the distance labels under each segment; a null value is replaced by
        /// tsStationsTextStyle on the first draw call and stays replaced on this object.
        /// </summary>
        public TextStyle tsDistanceTextStyle { get; set; }
        /// <summary>
        /// When true, the Width field uses SlopeStation2 minus SlopeStation1 instead of the clamped
        /// station difference; the bottom distance labels are unaffected because they are computed
        /// from FromStation and ToStation.
        /// </summary>
        public bool bUseSlopeAsDistance { get; set; }
        /// <summary>
        /// Sets only the visibility of the station label group; the labels are created either way.
        /// </summary>
        public bool bDrawStations { get; set; } = true;
        /// <summary>
        /// Turns the bottom distance labels into rod counts and makes PopulateDTOwnership compute
        /// the rod length. When false, a WidthRods field shows zero, for example 0.00 RODS with two
        /// decimal places, because the rod length is never set.
        /// </summary>
        public bool bRoddageDistance { get; set; }
        /// <summary>
        /// Controls whether distance labels and brackets are created under each segment and whether
        /// their group is visible. When true it also lifts the bent foot of dog-leg lines by the
        /// measured height of distance text, so the leg meets the bracket top.
        /// </summary>
        public bool bWidthAtBottom { get; set; } = true;
        /// <summary>
        /// Enables the word-wrap loop, which breaks a text line onto several lines until it is
        /// narrower than its segment or the pass limit is reached.
        /// </summary>
        public bool bWordWrap { get; set; }
        /// <summary>
        /// Sets the visibility of the group holding the start, end and boundary lines, dog-leg
        /// lines included; those lines are created either way.
        /// </summary>
        public bool bBreaklines { get; set; }
        /// <summary>
        /// Lets a segment's start move to the clearance point just past the previous segment's
        /// text. Text that overlaps its boundaries is relocated and the boundary bent whether or
        /// not this flag is set.
        /// </summary>
        public bool DogLegsEnabled { get; set; }
        /// <summary>
        /// When set, replaces the default black solid stroke of width 0.5 for boundary lines, dog
        /// legs and distance brackets.
        /// </summary>
        public CIMLineSymbol BreakLinesSymbol { get; set; }
        /// <summary>
        /// Wraps the unit word of a distance label in an FNT tag at 0.6 of the distance style's
        /// font size instead of showing it at full size.
        /// </summary>
        public bool useSmallFontforDistance { get; set; } = true;
        /// <summary>
        /// For US distances without roddage, appends a single quote instead of FT; it takes
        /// precedence over useSmallFontforDistance.
        /// </summary>
        public bool useSingleQuoteInsteadOfFT { get; set; }

        /// <summary>
        /// Draws the band for a tile whose stations increase left to right. decplaces sets the
        /// rounding of Width field text, of dog-legged station labels and of the begin-station
        /// test; sUnits picks the distance suffix and rod factor. upperCase upper-cases segment
        /// text and the station labels of segments without a dog leg, and sFormatStation is the
        /// numeric format of station labels. cps is polled after each owner, and any exception
        /// outside the per-owner guards ends the draw with a message in the progress box.
        /// </summary>
        public void DrawOwnershipLTR(Tile pTile, Layout pPageLayout, int decplaces, string sUnits, CancelableProgressorSource cps, bool upperCase, string sFormatStation)
        {
            if (BandRectangle == null)
            {
                return;
            }
            try
            {
                // dScale is 2.54 for METRIC and 1 otherwise. It scales dPadding only; the fixed
                // 0.015 gaps between text lines below are not scaled.
                bool bMetric = Units.ToUpper() == "METRIC";
                double dScale = bMetric ? 2.54 : 1;

                Envelope pBandEnvelope = BandRectangle.GetBounds(false);
                double dTop = pBandEnvelope.YMax;
                double dBottom = pBandEnvelope.YMin;
                // The band is inset on both sides by the tile's match line width, so the tile
                // begin station maps to dLeftX and the tile end to dRightX. Example: bounds 0.5 to
                // 10.5 with a 0.25 inset give dLeftX 0.75, dRightX 10.25 and dBandWidth 9.5.
                double dLeftX = pBandEnvelope.XMin + pTile.dEngineerMatchLineWidth;
                double dRightX = pBandEnvelope.XMax - pTile.dEngineerMatchLineWidth;
                double dPadding = 0.0125 * dScale;
                double dBandWidth = dRightX - dLeftX;
                // Furthest X reached so far by overlapping text or its dog leg. It decides whether
                // a break line is drawn at a parcel's own start, and where the end line and end
                // station label go.
                double dRightMostX = dLeftX;

                // Elements go into four lists that become the four subgroups of the final group,
                // so each category can be shown or hidden as a whole.
                List<Element> lstOtherElements = new List<Element>();
                List<Element> lstWidthElements = new List<Element>();
                List<Element> lstStationElements = new List<Element>();
                List<Element> lstBreakLineElements = new List<Element>();

                // Default symbol for boundary lines and brackets, replaced below when
                // BreakLinesSymbol is set.
                CIMStroke pStroke = SymbolFactory.Instance.ConstructStroke(CIMColor.CreateRGBColor(0, 0, 0, 100), 0.5, SimpleLineStyle.Solid);
                CIMLineSymbol pLineSymbol = SymbolFactory.Instance.ConstructLineSymbol(pStroke);
                if (BreakLinesSymbol != null)
                {
                    pLineSymbol = BreakLinesSymbol;
                }
                if (tsDistanceTextStyle == null)
                {
                    tsDistanceTextStyle = tsStationsTextStyle;
                }

                DataTable dtOwners = MakeDT();
                List<double> lstStations = new List<double>();
                List<double> lstEQStations = new List<double>();
                // Station span of the tile, used by PopulateDTOwnership as the divisor when
                // mapping stations to X; a zero span gives infinite or NaN positions instead of an
                // exception.
                double dTileLength = pTile.dEndStation - pTile.dBeginStation;

                // Left boundary of the band, added before any segment.
                Polyline pStartLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dLeftX, dTop), new Coordinate2D(dLeftX, dBottom) });
                lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pStartLine, pLineSymbol, "", true));

                string sStationField = "Station";
                // The three filters split location rows into those straddling the tile begin,
                // those lying wholly inside, and those straddling the tile end. Values are
                // formatted with invariant culture so the expression sees a decimal point. A row
                // ending exactly at the tile begin, or starting exactly at the tile end, matches
                // none of them.
                DataRow[] drStartRows = dtProplocation.Select(FormattableString.Invariant($"{sStationField}1 < {pTile.dBeginStation} AND {sStationField}2 > {pTile.dBeginStation}"));
                DataRow[] drInnerRows = dtProplocation.Select(FormattableString.Invariant($"{sStationField}1 >= {pTile.dBeginStation} AND {sStationField}2 <= {pTile.dEndStation}"));
                DataRow[] drEndRows = dtProplocation.Select(FormattableString.Invariant($"{sStationField}1 < {pTile.dEndStation} AND {sStationField}2 > {pTile.dEndStation}"));
                string sPreviousText = "";
                // Only the first straddling row is used at each end; inner rows are taken in the
                // order Select returns them.
                if (drStartRows != null && drStartRows.Length > 0)
                {
                    PopulateDTOwnership(ref dtOwners, drStartRows[0], ref lstStations, ref lstEQStations, dLeftX, dTileLength, dBandWidth, pTile.dBeginStation, pTile.dEndStation, pTile.dBeginEquationStation, pTile.dEndEquationStation, ref sPreviousText, bUseSlopeAsDistance, bMetric, decplaces, bRoddageDistance, false);
                }
                foreach (DataRow drInner in drInnerRows)
                {
                    PopulateDTOwnership(ref dtOwners, drInner, ref lstStations, ref lstEQStations, dLeftX, dTileLength, dBandWidth, pTile.dBeginStation, pTile.dEndStation, pTile.dBeginEquationStation, pTile.dEndEquationStation, ref sPreviousText, bUseSlopeAsDistance, bMetric, decplaces, bRoddageDistance, false);
                }
                if (drEndRows != null && drEndRows.Length > 0)
                {
                    // A parcel covering the whole tile straddles both ends. DataRow.Equals
                    // compares references here, so that same row is not added a second time.
                    if (drStartRows.Length == 0 || !drStartRows[0].Equals(drEndRows[0]))
                    {
                        PopulateDTOwnership(ref dtOwners, drEndRows[0], ref lstStations, ref lstEQStations, dLeftX, dTileLength, dBandWidth, pTile.dBeginStation, pTile.dEndStation, pTile.dBeginEquationStation, pTile.dEndEquationStation, ref sPreviousText, bUseSlopeAsDistance, bMetric, decplaces, bRoddageDistance, false);
                    }
                }

                // Sorting on the numeric Station column, which holds the clamped and rounded start
                // station, puts segments in route order whatever order rows were added in,
                // including a merged row that replaced an earlier one.
                DataRow[] drSortedRows = dtOwners.Select("", "Station ASC");
                // Starts true so the first segment gets no label at its start, which coincides
                // with the begin station label. It is cleared after each owner, and also when no
                // row straddles the tile begin, so that the first inner parcel is labelled.
                bool bSkipStationLabel = true;
                // X where the next segment may start when dog legs are enabled. Starting at zero,
                // it moves the first segment only if that segment's FromX is zero or less.
                double dNextMinX = 0;
                double dStationLabelY = dTop - dPadding;
                // Tile end labels use the equation stations; any middle dot the station format
                // produces is replaced with a period.
                string sBeginStation = pTile.dBeginEquationStation.ToString(sFormatStation).Replace("·", ".");
                string sEndStation = pTile.dEndEquationStation.ToString(sFormatStation).Replace("·", ".");
                // The begin label is rotated 90 degrees and anchored by its bottom-right corner at
                // a point one padding left of dLeftX and one padding below the top.
                Element pBeginStationElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dLeftX - dPadding, dStationLabelY), pPageLayout, sBeginStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                lstStationElements.Add(pBeginStationElement);
                // The width of the rotated begin label serves as the footprint of every station
                // label; it is added as clearance wherever text is moved or a dog leg is placed.
                double dStationLabelWidth = pBeginStationElement.GetBounds(false).Width;

                double dDistanceTextHeight = 0;
                if (bWidthAtBottom)
                {
                    // A throwaway TEST label, set at the midpoint of a unit line on the band
                    // bottom, measures the height of text in tsDistanceTextStyle. It is deleted at
                    // once, and the height sets where dog-leg lines bend back to the parcel end.
                    Polyline pTestLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(1, dBottom), new Coordinate2D(0, dBottom) });
                    GraphicElement pTestElement = GlobalFunctions.MakeTextElement(GeometryEngine.Instance.QueryPoint(pTestLine, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio).Coordinate2D, pPageLayout, "TEST", tsDistanceTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Bottom, null, Anchor.BottomMidPoint, null);
                    dDistanceTextHeight = pTestElement.GetBounds(false).Height;
                    pPageLayout.DeleteElement(pTestElement);
                }

                foreach (DataRow drOwner in drSortedRows)
                {
                    List<Element> lstTextElements = new List<Element>();
                    Envelope pPreviousTextBounds = null;
                    Envelope pTextBounds = null;
                    double dFromX = Convert.ToDouble(drOwner["FromX"]);
                    double dToX = Convert.ToDouble(drOwner["ToX"]);

                    // Adds a line at the parcel's own FromX whenever it lies right of dRightMostX,
                    // compared to five decimals. dRightMostX moves only in the overlap branch, so
                    // after segments without overlaps this test passes, and the parcel edge is
                    // kept even when the start is moved below.
                    if (Math.Round(dFromX, 5) > Math.Round(dRightMostX, 5))
                    {
                        Polyline pBreakLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dFromX, dTop), new Coordinate2D(dFromX, dBottom) });
                        lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBreakLine, pLineSymbol, "", true));
                    }

                    bool bStartsAtDogLeg = false;
                    // When dog legs are on and the previous text's clearance point reaches or
                    // passes this FromX, the segment starts at that point instead, and its left
                    // line is not added.
                    if (DogLegsEnabled && dNextMinX >= dFromX)
                    {
                        bStartsAtDogLeg = true;
                        dFromX = dNextMinX;
                    }
                    // The width shrinks when the start has moved, and it is zero or negative when
                    // the clearance point reaches ToX. Example: FromX 3, ToX 4 and a clearance
                    // point of 3.6 give a width of 0.4.
                    double dSegmentWidth = dToX - dFromX;

                    Polyline pLeftLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dFromX, dTop), new Coordinate2D(dFromX, dBottom) });
                    Polyline pRightLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dToX, dTop), new Coordinate2D(dToX, dBottom) });
                    if (!bStartsAtDogLeg)
                    {
                        lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLeftLine, pLineSymbol, "", true));
                    }
                    // The right line element is kept so that the overlap step can replace its
                    // geometry with the dog leg.
                    GraphicElement pRightLineElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pRightLine, pLineSymbol, "", true);
                    lstBreakLineElements.Add(pRightLineElement);

                    // Text is centred in the segment, shifted start included, just below the top;
                    // the Y of each line is set again after wrapping.
                    Coordinate2D pTextPoint = new Coordinate2D(dFromX + dSegmentWidth * 0.5, dTop - dPadding * 2);
                    // AllText holds one entry per configured field, separated by |, each written
                    // as value‡style. Upper-casing applies to the whole entry, so the style name
                    // after the marker is upper-cased too.
                    IEnumerable<string> lstLines = drOwner["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line);
                    foreach (string sLine in lstLines)
                    {
                        if (string.IsNullOrEmpty(sLine))
                        {
                            continue;
                        }
                        // The word count bounds the wrap passes. The do-while runs once, then
                        // repeats while the count, decremented each pass, is still at least two,
                        // so three words allow two passes and one word allows one.
                        int iWordCount = sLine.Split(' ').Length;
                        string sText = "";
                        TextStyle pTextStyle;
                        try
                        {
                            // Text before the marker is shown and the name after it picks the
                            // style; lines without a marker use the Default style.
                            if (sLine.Contains("‡"))
                            {
                                sText = sLine.Split('‡')[0];
                                pTextStyle = GlobalFunctions.GetTextStyleByName(sLine.Split('‡')[1]);
                            }
                            else
                            {
                                sText = sLine;
                                pTextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            }
                        }
                        catch (Exception)
                        {
                            // If the lookup throws, Default is tried, and the line is dropped only
                            // when that returns null.
                            pTextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            if (pTextStyle == null)
                            {
                                continue;
                            }
                        }
                        // An empty value, such as a DBNull field that PopulateDTOwnership turned
                        // into an empty string, produces no line and takes no vertical space.
                        if (string.IsNullOrEmpty(sText))
                        {
                            continue;
                        }

                        // Created with a top-mid anchor at the segment centre; its final Y is set
                        // after wrapping.
                        TextElement pTextElement = GlobalFunctions.MakeTextElement(pTextPoint, pPageLayout, sText, pTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Center, null, Anchor.TopMidPoint, null);
                        // Wrapping rewrites the element's text and re-measures its width on the
                        // layout. Widths are compared after rounding to four decimals, and a line
                        // fits only when it is strictly narrower than the segment.
                        if (bWordWrap)
                        {
                            double dTextWidth;
                            do
                            {
                                dTextWidth = pTextElement.GetBounds(false).Width;
                                if (Math.Round(dTextWidth, 4) < Math.Round(dSegmentWidth, 4))
                                {
                                    break;
                                }
                                List<string> lstWrappedLines = new List<string>();
                                List<string> lstLineWords = new List<string>();
                                string sCurrentLine = "";
                                // Greedy pass: words are appended one at a time and the element is
                                // re-measured. When a word makes the line reach the segment width,
                                // the line without that word is stored and the word starts a new
                                // line. Example: SMITH FAMILY TRUST in a segment where two words
                                // fit gives SMITH FAMILY and TRUST.
                                foreach (string sWord in sText.Split(' '))
                                {
                                    sCurrentLine = sCurrentLine + sWord + " ";
                                    lstLineWords.Add(sWord);
                                    TextProperties pProps = pTextElement.TextProperties;
                                    pProps.Text = sCurrentLine.Trim();
                                    pTextElement.SetTextProperties(pProps);
                                    dTextWidth = pTextElement.GetWidth();
                                    if (Math.Round(dTextWidth, 4) >= Math.Round(dSegmentWidth, 4))
                                    {
                                        // If the first word alone reaches the width, removing it
                                        // leaves the list empty. An empty string is then stored,
                                        // so the wrapped text begins with a blank line.
                                        lstLineWords.RemoveAt(lstLineWords.Count - 1);
                                        lstWrappedLines.Add(string.Join(" ", lstLineWords).Trim());
                                        lstLineWords.Clear();
                                        lstLineWords.Add(sWord);
                                        sCurrentLine = sWord + " ";
                                    }
                                }
                                // Adds the last line, made of the words after the latest break.
                                if (sCurrentLine.Length > 0)
                                {
                                    lstWrappedLines.Add(sCurrentLine.Trim());
                                }
                                // On a later pass sText already contains newlines, so splitting on
                                // spaces yields tokens that join words across a line break.
                                sText = string.Join("\n", lstWrappedLines.Select(s => s.Trim()));
                                TextProperties pWrappedProps = pTextElement.TextProperties;
                                pWrappedProps.Text = sText.Trim();
                                pTextElement.SetTextProperties(pWrappedProps);
                                dTextWidth = pTextElement.GetWidth();
                                // Stops as soon as the wrapped block is narrower than the segment;
                                // otherwise another pass re-wraps the current text until the pass
                                // limit is reached.
                                if (Math.Round(dTextWidth, 4) < Math.Round(dSegmentWidth, 4))
                                {
                                    break;
                                }
                                iWordCount--;
                            } while (iWordCount >= 2);
                        }

                        // Lines are stacked top-down using the top-mid anchor. Each line's top is
                        // set 0.015 below the previous line's bottom, and the first line's top
                        // 0.015 below the band top; the anchor then becomes bottom-mid.
                        pTextElement.SetAnchor(Anchor.TopMidPoint);
                        if (pPreviousTextBounds != null)
                        {
                            pTextElement.SetY(pPreviousTextBounds.YMin - 0.015);
                        }
                        else
                        {
                            pTextElement.SetY(dTop - 0.015);
                        }
                        pTextElement.SetAnchor(Anchor.BottomMidPoint);

                        Envelope pLineBounds = pTextElement.GetBounds(false);
                        lstTextElements.Add(pTextElement);
                        pPreviousTextBounds = pLineBounds;
                        if (pTextBounds == null)
                        {
                            pTextBounds = pLineBounds;
                        }
                        else
                        {
                            // pTextBounds grows to the extent of all lines so far. It stays null
                            // when every line was skipped, and then no overlap is possible.
                            pTextBounds = GeometryEngine.Instance.Union(pLineBounds, pTextBounds).Extent;
                        }
                    }

                    // Lines are grouped so they can be moved together if they overlap.
                    GroupElement pTextGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstTextElements, "", true);
                    // Text overlaps when its extent touches either boundary line, or when its
                    // width leaves less than one station label width of room in the segment.
                    // Example: a segment 1.0 wide, a label width of 0.15 and text 0.9 wide give
                    // 0.9 >= 0.85, so the text overlaps.
                    bool bOverlaps = pTextBounds != null && (GeometryEngine.Instance.Intersects(pTextBounds, pRightLine)
                        || GeometryEngine.Instance.Intersects(pTextBounds, pLeftLine)
                        || pTextBounds.Width >= dSegmentWidth - dStationLabelWidth);

                    if (bOverlaps)
                    {
                        try
                        {
                            // The group's top-left corner is placed one padding plus one label
                            // width right of the segment's left line, so the text clears the
                            // station label drawn at that line and may run past the right
                            // boundary.
                            double dGroupX = pLeftLine.Extent.XMin + dPadding + dStationLabelWidth;
                            pTextGroup.SetAnchor(Anchor.TopLeftCorner);
                            pTextGroup.SetAnchorPoint(new Coordinate2D(dGroupX, pTextBounds.YMax));
                            pTextGroup.SetX(dGroupX);
                            pTextBounds = pTextGroup.GetBounds(true);

                            // The dog leg rises at the text's right edge plus padding and a label
                            // width; this is also where the next segment may start.
                            double dDogLegX = pTextBounds.XMin + pTextBounds.Width + dPadding + dStationLabelWidth;
                            dNextMinX = dDogLegX;
                            // Four points: straight down from the band top at the dog-leg X to one
                            // padding below the text, diagonally back to ToX at the distance-text
                            // height, then down to the band bottom, so the foot of the boundary
                            // stays at the parcel's true end.
                            List<Coordinate2D> lstDogLegPoints = new List<Coordinate2D>
                            {
                                new Coordinate2D(dDogLegX, pRightLine.Points[0].Y),
                                new Coordinate2D(dDogLegX, pTextBounds.YMin - dPadding),
                                new Coordinate2D(dToX, dBottom + dDistanceTextHeight),
                                new Coordinate2D(dToX, dBottom)
                            };
                            // dRightMostX takes ToX if it was behind it, or else the dog-leg X if
                            // that is further; the check after the station label also raises it to
                            // the clearance point.
                            if (dRightMostX < dToX)
                            {
                                dRightMostX = dToX;
                            }
                            else if (dRightMostX < dDogLegX)
                            {
                                dRightMostX = dDogLegX;
                            }
                            // Both top X columns of the row record where the bent boundary meets
                            // the band top.
                            drOwner["ToXTop"] = dDogLegX;
                            drOwner["FromXTop"] = dDogLegX;
                            pRightLineElement.SetGeometry(PolylineBuilderEx.CreatePolyline(lstDogLegPoints));
                        }
                        catch (Exception ex)
                        {
                            // A failure here is shown in a message box, and the text keeps
                            // whatever position it had reached; the owner's label and distance are
                            // still drawn.
                            System.Windows.MessageBox.Show("Error Creating Dog Leg: " + ex.Message);
                        }
                    }
                    // Set for every owner with text, not only overlapping ones, so a centred label
                    // whose right edge plus padding and label width passes ToX also moves the next
                    // segment's start when dog legs are on.
                    if (pTextBounds != null) dNextMinX = pTextBounds.XMax + dPadding + dStationLabelWidth;

                    // Columns 0 and 1 are FromStation and ToStation. They are stored as strings
                    // and parsed back here, rounded to whole stations for the distance label.
                    double dFromStation = Math.Round(Convert.ToDouble(drOwner[0]));
                    double dToStation = Math.Round(Convert.ToDouble(drOwner[1]));
                    if (drStartRows.Length == 0)
                    {
                        bSkipStationLabel = false;
                    }
                    // A segment starting at the tile begin station gets no label, because the
                    // begin label already marks that spot. The station is rounded to decplaces and
                    // then to a whole number before the comparison.
                    if (Math.Round(Math.Round(Convert.ToDouble(drOwner["Station"]), decplaces)) == Math.Round(pTile.dBeginStation))
                    {
                        bSkipStationLabel = true;
                    }
                    // The label point is the segment's left line, which is the shifted start when
                    // the segment began at a dog leg.
                    Coordinate2D pStationPoint = new Coordinate2D(pLeftLine.Extent.XMax, dStationLabelY);
                    if (bOverlaps)
                    {
                        // Overlapping segments label the equation start station rounded to
                        // decplaces; the other branch rounds it to a whole number.
                        string sStation = Math.Round(Convert.ToDouble(drOwner["EQFromStation"]), decplaces).ToString(sFormatStation).Replace("·", ".");
                        Element pStationElement = null;
                        if (!bSkipStationLabel)
                        {
                            pStationElement = GlobalFunctions.MakeTextElement(pStationPoint, pPageLayout, sStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                            lstStationElements.Add(pStationElement);
                        }
                        if (pStationElement != null)
                        {
                            lstStationElements.Add(pStationElement);
                        }
                        // Layout results are written back to the row: an overlapping segment gets
                        // DogLegged true and CanAbsorbBy 0, while the other branch stores the
                        // segment width as CanAbsorbBy. DogLegsDeep is 0 in both cases.
                        drOwner["CanAbsorbBy"] = 0;
                        drOwner["TotalAvailableWidth"] = dSegmentWidth;
                        drOwner["DogLegsDeep"] = 0;
                        drOwner["DogLegged"] = true;
                        // Keeps dRightMostX at or beyond the clearance point, so the end label
                        // moves right of text pushed past the band edge.
                        if (dRightMostX < dNextMinX)
                        {
                            dRightMostX = dNextMinX;
                        }
                    }
                    else
                    {
                        string sStation = Math.Round(Convert.ToDouble(drOwner["EQFromStation"])).ToString(sFormatStation).Replace("·", ".");
                        // Upper-casing affects only letters that the station format emits.
                        if (upperCase)
                        {
                            sStation = sStation.ToUpper();
                        }
                        if (!bSkipStationLabel)
                        {
                            lstStationElements.Add(GlobalFunctions.MakeTextElement(pStationPoint, pPageLayout, sStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null));
                        }
                        drOwner["CanAbsorbBy"] = dSegmentWidth;
                        drOwner["DogLegged"] = false;
                        drOwner["DogLegsDeep"] = 0;
                        drOwner["TotalAvailableWidth"] = dSegmentWidth;
                    }
                    // Cleared so that later segments are labelled unless the begin-station test
                    // matches.
                    bSkipStationLabel = false;

                    if (bWidthAtBottom)
                    {
                        try
                        {
                            // The distance comes from whole-station FromStation and ToStation, so
                            // it follows the clamped horizontal span and not the slope length.
                            double dDistance = dToStation - dFromStation;
                            string sDistance;
                            // Smaller unit text uses 60 percent of the distance style's font size;
                            // for example, 10 gives 6.00.
                            string sFontSize = (tsDistanceTextStyle.FontSize * 0.6).ToString("0.00");
                            if (bRoddageDistance)
                            {
                                if (sUnits == "US")
                                {
                                    // The rod factor applies only when sUnits is US or METRIC;
                                    // with any other value the rod label shows the unconverted
                                    // number.
                                    dDistance *= 0.0606060606061; // feet to rods
                                }
                                else if (sUnits == "METRIC")
                                {
                                    dDistance *= 0.198838782; // meters to rods
                                }
                                if (useSmallFontforDistance)
                                {
                                    // The group format drops decimals and empty digits, so 1234.6
                                    // shows as 1,235 and a value below 0.5 shows no number at all.
                                    sDistance = dDistance.ToString("###,###,###,###") + "<FNT size=\"" + sFontSize + "\"> RODS</FNT>";
                                }
                                else
                                {
                                    sDistance = dDistance.ToString("###,###,###,###") + " RODS";
                                }
                            }
                            else
                            {
                                sDistance = dDistance.ToString("###,###,###,###");
                                if (sUnits == "US")
                                {
                                    // The single quote wins over the small-font option; sUnits
                                    // values other than US and METRIC get a bare number.
                                    if (useSingleQuoteInsteadOfFT)
                                    {
                                        sDistance += "'";
                                    }
                                    else if (useSmallFontforDistance)
                                    {
                                        sDistance = sDistance + "<FNT size=\"" + sFontSize + "\"> FT</FNT>";
                                    }
                                    else
                                    {
                                        sDistance += " FT";
                                    }
                                }
                                else if (sUnits == "METRIC")
                                {
                                    if (useSmallFontforDistance)
                                    {
                                        sDistance = sDistance + "<FNT size=\"" + sFontSize + "\"> M</FNT>";
                                    }
                                    else
                                    {
                                        sDistance += " M";
                                    }
                                }
                            }
                            // Zero or negative distances get no label and no bracket.
                            if (dDistance > 0)
                            {
                                // The bracket spans the parcel's own FromX and ToX from the row,
                                // not the start shifted by a dog leg.
                                double dDistanceFromX = Convert.ToDouble(drOwner["FromX"]);
                                double dDistanceToX = Convert.ToDouble(drOwner["ToX"]);
                                Coordinate2D pFromPoint = new Coordinate2D(dDistanceFromX, dBottom);
                                Coordinate2D pToPoint = new Coordinate2D(dDistanceToX, dBottom);
                                Polyline pDistanceLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pToPoint, pFromPoint });
                                GraphicElement pDistanceElement = GlobalFunctions.MakeTextElement(GeometryEngine.Instance.QueryPoint(pDistanceLine, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio).Coordinate2D, pPageLayout, sDistance, tsDistanceTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Bottom, null, Anchor.BottomMidPoint, null);
                                double dTextHeight = pDistanceElement.GetBounds(false).Height;
                                // The bracket rises from ToX to the measured label height, crosses
                                // to FromX and drops again, enclosing the label centred between
                                // them.
                                Polyline pBracketLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>
                                {
                                    pToPoint,
                                    new Coordinate2D(dDistanceToX, dBottom + dTextHeight),
                                    new Coordinate2D(dDistanceFromX, dBottom + dTextHeight),
                                    pFromPoint
                                });
                                GraphicElement pBracketElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBracketLine, pLineSymbol, "", true);
                                lstWidthElements.Add(pDistanceElement);
                                lstWidthElements.Add(pBracketElement);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure for one owner is logged and the loop moves on to the next.
                            Globals.ProgressBox.WriteLine("Could not draw distance for owner.  " + ex.Message);
                        }
                    }

                    // Cancellation returns at once: the end line, end label and grouping are
                    // skipped, and elements made so far stay on the layout ungrouped.
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                }

                Polyline pEndLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dRightX, dTop), new Coordinate2D(dRightX, dBottom) });
                // dRightMostX moves only through overlapping segments, so this line is omitted
                // only when one of those has reached the inset right edge.
                if (dRightMostX < dRightX)
                {
                    lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pEndLine, pLineSymbol, "", true));
                }
                // The end label sits at the right edge, or further right when text ran past it.
                double dEndLabelX = dRightMostX > dRightX ? dRightMostX : dRightX;
                Element pEndStationElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dEndLabelX, dStationLabelY), pPageLayout, sEndStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                lstStationElements.Add(pBeginStationElement);
                lstStationElements.Add(pEndStationElement);

                // Each category becomes a group, and the four groups are wrapped in one parent
                // group named after the band rectangle.
                GroupElement pStationsGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstStationElements, "", true);
                GroupElement pOtherGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstOtherElements, "", true);
                GroupElement pWidthsGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstWidthElements, "", true);
                GroupElement pBreakLinesGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstBreakLineElements, "", true);
                pStationsGroup.SetVisible(bDrawStations);
                pBreakLinesGroup.SetVisible(bBreaklines);
                pWidthsGroup.SetVisible(bWidthAtBottom);
                List<Element> lstGroups = new List<Element> { pStationsGroup, pBreakLinesGroup, pWidthsGroup, pOtherGroup };
                ElementFactory.Instance.CreateGroupElement(pPageLayout, lstGroups, "", true).SetName(BandRectangle.Name + ".OwnershipGroup");
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Drawing Ownership:  " + ex.Message);
            }
        }
        /// <summary>
        /// Mirror of DrawOwnershipLTR for tiles whose stations increase right to left. The begin is
        /// at dRightX and X falls as the station rises. Text that overlaps is moved left of the
        /// segment's right line, and dog legs and the next start move leftwards. The parameters
        /// have the same roles.
        /// </summary>
        public void DrawOwnershipRTL(Tile pTile, Layout pPageLayout, int decplaces, string sUnits, CancelableProgressorSource cps, bool upperCase, string sFormatStation)
        {
            if (BandRectangle == null)
            {
                return;
            }
            try
            {
                bool bMetric = Units.ToUpper() == "METRIC";
                double dScale = bMetric ? 2.54 : 1;

                Envelope pBandEnvelope = BandRectangle.GetBounds(false);
                double dTop = pBandEnvelope.YMax;
                double dBottom = pBandEnvelope.YMin;
                double dLeftX = pBandEnvelope.XMin + pTile.dEngineerMatchLineWidth;
                double dRightX = pBandEnvelope.XMax - pTile.dEngineerMatchLineWidth;
                double dPadding = 0.0125 * dScale;
                double dBandWidth = dRightX - dLeftX;
                // Leftmost X reached by a dog leg; it starts at the right edge and decides where
                // the end station label sits.
                double dLeftMostX = dRightX;

                List<Element> lstOtherElements = new List<Element>();
                List<Element> lstWidthElements = new List<Element>();
                List<Element> lstStationElements = new List<Element>();
                List<Element> lstBreakLineElements = new List<Element>();

                CIMStroke pStroke = SymbolFactory.Instance.ConstructStroke(CIMColor.CreateRGBColor(0, 0, 0, 100), 0.5, SimpleLineStyle.Solid);
                CIMLineSymbol pLineSymbol = SymbolFactory.Instance.ConstructLineSymbol(pStroke);
                if (BreakLinesSymbol != null)
                {
                    pLineSymbol = BreakLinesSymbol;
                }
                if (tsDistanceTextStyle == null)
                {
                    tsDistanceTextStyle = tsStationsTextStyle;
                }

                DataTable dtOwners = MakeDT();
                List<double> lstStations = new List<double>();
                List<double> lstEQStations = new List<double>();
                double dTileLength = pTile.dEndStation - pTile.dBeginStation;

                // The band's right edge is the start boundary in this direction.
                Polyline pStartLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dRightX, dTop), new Coordinate2D(dRightX, dBottom) });
                lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pStartLine, pLineSymbol, "", true));

                string sStationField = "Station";
                DataRow[] drStartRows = dtProplocation.Select(FormattableString.Invariant($"{sStationField}1 < {pTile.dBeginStation} AND {sStationField}2 > {pTile.dBeginStation}"));
                DataRow[] drInnerRows = dtProplocation.Select(FormattableString.Invariant($"{sStationField}1 >= {pTile.dBeginStation} AND {sStationField}2 <= {pTile.dEndStation}"));
                DataRow[] drEndRows = dtProplocation.Select(FormattableString.Invariant($"{sStationField}1 < {pTile.dEndStation} AND {sStationField}2 > {pTile.dEndStation}"));
                string sPreviousText = "";
                if (drStartRows != null && drStartRows.Length > 0)
                {
                    // dRightX is passed as the begin X with rightToLeft set, so
                    // PopulateDTOwnership subtracts station offsets from it.
                    PopulateDTOwnership(ref dtOwners, drStartRows[0], ref lstStations, ref lstEQStations, dRightX, dTileLength, dBandWidth, pTile.dBeginStation, pTile.dEndStation, pTile.dBeginEquationStation, pTile.dEndEquationStation, ref sPreviousText, bUseSlopeAsDistance, bMetric, decplaces, bRoddageDistance, true);
                }
                foreach (DataRow drInner in drInnerRows)
                {
                    PopulateDTOwnership(ref dtOwners, drInner, ref lstStations, ref lstEQStations, dRightX, dTileLength, dBandWidth, pTile.dBeginStation, pTile.dEndStation, pTile.dBeginEquationStation, pTile.dEndEquationStation, ref sPreviousText, bUseSlopeAsDistance, bMetric, decplaces, bRoddageDistance, true);
                }
                if (drEndRows != null && drEndRows.Length > 0)
                {
                    if (drStartRows.Length == 0 || !drStartRows[0].Equals(drEndRows[0]))
                    {
                        PopulateDTOwnership(ref dtOwners, drEndRows[0], ref lstStations, ref lstEQStations, dRightX, dTileLength, dBandWidth, pTile.dBeginStation, pTile.dEndStation, pTile.dBeginEquationStation, pTile.dEndEquationStation, ref sPreviousText, bUseSlopeAsDistance, bMetric, decplaces, bRoddageDistance, true);
                    }
                }

                DataRow[] drSortedRows = dtOwners.Select("", "Station ASC");
                bool bSkipStationLabel = true;
                // Left limit for the next segment's start. Starting at dRightX leaves a first
                // segment that begins at the tile start unchanged, because its FromX is then
                // dRightX.
                double dNextMaxX = dRightX;
                double dStationLabelY = dTop - dPadding;
                // Whether the previous segment was dog-legged. If so, the current segment's right
                // line is not added, and after the loop the flag decides whether the left end line
                // is drawn.
                bool bLastDogLegged = false;
                string sEndStation = pTile.dEndEquationStation.ToString(sFormatStation).Replace("·", ".");
                string sBeginStation = pTile.dBeginEquationStation.ToString(sFormatStation).Replace("·", ".");
                // The begin label is anchored at the right edge itself, without the padding offset
                // used in the other direction.
                Element pBeginStationElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dRightX, dStationLabelY), pPageLayout, sBeginStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                lstStationElements.Add(pBeginStationElement);
                double dStationLabelWidth = pBeginStationElement.GetBounds(false).Width;

                double dDistanceTextHeight = 0;
                if (bWidthAtBottom)
                {
                    Polyline pTestLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(1, dBottom), new Coordinate2D(0, dBottom) });
                    GraphicElement pTestElement = GlobalFunctions.MakeTextElement(GeometryEngine.Instance.QueryPoint(pTestLine, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio).Coordinate2D, pPageLayout, "TEST", tsDistanceTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Bottom, null, Anchor.BottomMidPoint, null);
                    dDistanceTextHeight = pTestElement.GetBounds(false).Height;
                    pPageLayout.DeleteElement(pTestElement);
                }

                foreach (DataRow drOwner in drSortedRows)
                {
                    List<Element> lstTextElements = new List<Element>();
                    Envelope pPreviousTextBounds = null;
                    Envelope pTextBounds = null;
                    double dFromX = Convert.ToDouble(drOwner["FromX"]);
                    double dToX = Convert.ToDouble(drOwner["ToX"]);
                    // With dog legs on, a segment whose FromX lies at or right of the previous
                    // clearance point starts at that point instead.
                    if (DogLegsEnabled && dNextMaxX <= dFromX)
                    {
                        dFromX = dNextMaxX;
                    }
                    // Width is FromX minus ToX, because ToX is the left end in this direction.
                    double dSegmentWidth = dFromX - dToX;

                    Polyline pRightLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dFromX, dTop), new Coordinate2D(dFromX, dBottom) });
                    Polyline pLeftLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dToX, dTop), new Coordinate2D(dToX, dBottom) });
                    if (!bLastDogLegged)
                    {
                        lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pRightLine, pLineSymbol, "", true));
                    }
                    GraphicElement pLeftLineElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLeftLine, pLineSymbol, "", true);
                    lstBreakLineElements.Add(pLeftLineElement);

                    // Centred between the right line at FromX and the left line at ToX.
                    Coordinate2D pTextPoint = new Coordinate2D(dFromX - dSegmentWidth * 0.5, dTop - dPadding * 2);
                    IEnumerable<string> lstLines = drOwner["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line);
                    foreach (string sLine in lstLines)
                    {
                        if (string.IsNullOrEmpty(sLine))
                        {
                            continue;
                        }
                        int iWordCount = sLine.Split(' ').Length;
                        string sText = "";
                        TextStyle pTextStyle;
                        try
                        {
                            if (sLine.Contains("‡"))
                            {
                                sText = sLine.Split('‡')[0];
                                pTextStyle = GlobalFunctions.GetTextStyleByName(sLine.Split('‡')[1]);
                            }
                            else
                            {
                                sText = sLine;
                                pTextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            }
                        }
                        catch (Exception)
                        {
                            pTextStyle = GlobalFunctions.GetTextStyleByName("Default");
                            if (pTextStyle == null)
                            {
                                continue;
                            }
                        }
                        if (string.IsNullOrEmpty(sText))
                        {
                            continue;
                        }

                        TextElement pTextElement = GlobalFunctions.MakeTextElement(pTextPoint, pPageLayout, sText, pTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Center, null, Anchor.TopMidPoint, null);
                        // Same word-wrap procedure as in DrawOwnershipLTR, with the same pass
                        // limit and blank-line case.
                        if (bWordWrap)
                        {
                            double dTextWidth;
                            do
                            {
                                dTextWidth = pTextElement.GetBounds(false).Width;
                                if (Math.Round(dTextWidth, 4) < Math.Round(dSegmentWidth, 4))
                                {
                                    break;
                                }
                                List<string> lstWrappedLines = new List<string>();
                                List<string> lstLineWords = new List<string>();
                                string sCurrentLine = "";
                                foreach (string sWord in sText.Split(' '))
                                {
                                    sCurrentLine = sCurrentLine + sWord + " ";
                                    lstLineWords.Add(sWord);
                                    TextProperties pProps = pTextElement.TextProperties;
                                    pProps.Text = sCurrentLine.Trim();
                                    pTextElement.SetTextProperties(pProps);
                                    dTextWidth = pTextElement.GetWidth();
                                    if (Math.Round(dTextWidth, 4) >= Math.Round(dSegmentWidth, 4))
                                    {
                                        lstLineWords.RemoveAt(lstLineWords.Count - 1);
                                        lstWrappedLines.Add(string.Join(" ", lstLineWords).Trim());
                                        lstLineWords.Clear();
                                        lstLineWords.Add(sWord);
                                        sCurrentLine = sWord + " ";
                                    }
                                }
                                if (sCurrentLine.Length > 0)
                                {
                                    lstWrappedLines.Add(sCurrentLine.Trim());
                                }
                                sText = string.Join("\n", lstWrappedLines.Select(s => s.Trim()));
                                TextProperties pWrappedProps = pTextElement.TextProperties;
                                pWrappedProps.Text = sText.Trim();
                                pTextElement.SetTextProperties(pWrappedProps);
                                dTextWidth = pTextElement.GetWidth();
                                if (Math.Round(dTextWidth, 4) < Math.Round(dSegmentWidth, 4))
                                {
                                    break;
                                }
                                iWordCount--;
                            } while (iWordCount >= 2);
                        }

                        pTextElement.SetAnchor(Anchor.TopMidPoint);
                        if (pPreviousTextBounds != null)
                        {
                            pTextElement.SetY(pPreviousTextBounds.YMin - 0.015);
                        }
                        else
                        {
                            pTextElement.SetY(dTop - 0.015);
                        }
                        pTextElement.SetAnchor(Anchor.BottomMidPoint);

                        Envelope pLineBounds = pTextElement.GetBounds(false);
                        lstTextElements.Add(pTextElement);
                        pPreviousTextBounds = pLineBounds;
                        if (pTextBounds == null)
                        {
                            pTextBounds = pLineBounds;
                        }
                        else
                        {
                            pTextBounds = GeometryEngine.Instance.Union(pLineBounds, pTextBounds).Extent;
                        }
                    }

                    GroupElement pTextGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstTextElements, "", true);
                    // Reset before the overlap test so that only the current owner's result
                    // carries into the next one; a failed dog leg leaves it false.
                    bLastDogLegged = false;
                    bool bOverlaps = pTextBounds != null && (GeometryEngine.Instance.Intersects(pTextBounds, pLeftLine)
                        || GeometryEngine.Instance.Intersects(pTextBounds, pRightLine)
                        || pTextBounds.Width >= dSegmentWidth - dStationLabelWidth);

                    if (bOverlaps)
                    {
                        try
                        {
                            // The group's top-right corner goes one label width left of the right
                            // line and then one padding further left, leaving room for the station
                            // label at that line.
                            double dGroupX = pRightLine.Extent.XMin - dStationLabelWidth;
                            pTextGroup.SetAnchor(Anchor.TopRightCorner);
                            pTextGroup.SetAnchorPoint(new Coordinate2D(dGroupX, pTextBounds.YMax));
                            pTextGroup.SetX(dGroupX - dPadding);
                            pTextBounds = pTextGroup.GetBounds(true);

                            // The dog-leg X is the text's left edge minus a label width; it
                            // becomes both the leftmost extent and the next segment's start limit.
                            double dDogLegX = pTextBounds.XMin - dStationLabelWidth;
                            List<Coordinate2D> lstDogLegPoints = new List<Coordinate2D>
                            {
                                new Coordinate2D(dDogLegX, pLeftLine.Points[0].Y),
                                new Coordinate2D(dDogLegX, pTextBounds.YMin - dPadding),
                                new Coordinate2D(dToX, dBottom + dDistanceTextHeight),
                                new Coordinate2D(dToX, dBottom)
                            };
                            dLeftMostX = dDogLegX;
                            dNextMaxX = dLeftMostX;
                            drOwner["ToXTop"] = dDogLegX;
                            drOwner["FromXTop"] = dDogLegX;
                            pLeftLineElement.SetGeometry(PolylineBuilderEx.CreatePolyline(lstDogLegPoints));
                            bLastDogLegged = true;
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Error Creating Dog Leg: " + ex.Message);
                        }
                    }
                    // Set for every owner with text, so a centred label whose left clearance
                    // reaches past ToX also moves the next segment's start.
                    if (pTextBounds != null) dNextMaxX = pTextBounds.XMin - dStationLabelWidth;

                    double dFromStation = Math.Round(Convert.ToDouble(drOwner[0]));
                    double dToStation = Math.Round(Convert.ToDouble(drOwner[1]));
                    if (drStartRows.Length == 0)
                    {
                        bSkipStationLabel = false;
                    }
                    if (bOverlaps)
                    {
                        // In this direction an overlapping segment goes unlabelled when it starts
                        // at the tile end station, and a plain one when it starts at the tile
                        // begin station; both tests round to decplaces and then to a whole number.
                        if (Math.Round(Math.Round(Convert.ToDouble(drOwner["Station"]), decplaces)) == Math.Round(pTile.dEndStation))
                        {
                            bSkipStationLabel = true;
                        }
                        string sStation = Math.Round(Convert.ToDouble(drOwner["EQFromStation"]), decplaces).ToString(sFormatStation).Replace("·", ".");
                        if (upperCase)
                        {
                            sStation = sStation.ToUpper();
                        }
                        Coordinate2D pStationPoint = new Coordinate2D(pRightLine.Extent.XMax, dStationLabelY);
                        Element pStationElement = null;
                        if (!bSkipStationLabel)
                        {
                            pStationElement = GlobalFunctions.MakeTextElement(pStationPoint, pPageLayout, sStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                            lstStationElements.Add(pStationElement);
                        }
                        if (pStationElement != null)
                        {
                            lstStationElements.Add(pStationElement);
                        }
                        drOwner["CanAbsorbBy"] = 0;
                        drOwner["TotalAvailableWidth"] = dSegmentWidth;
                        drOwner["DogLegsDeep"] = 0;
                        drOwner["DogLegged"] = true;
                        // Keeps dLeftMostX at or left of the clearance point.
                        if (dLeftMostX > dNextMaxX)
                        {
                            dLeftMostX = dNextMaxX;
                        }
                    }
                    else
                    {
                        if (Math.Round(Math.Round(Convert.ToDouble(drOwner["Station"]), decplaces)) == Math.Round(pTile.dBeginStation))
                        {
                            bSkipStationLabel = true;
                        }
                        string sStation = Math.Round(Convert.ToDouble(drOwner["EQFromStation"])).ToString(sFormatStation).Replace("·", ".");
                        Coordinate2D pStationPoint = new Coordinate2D(pRightLine.Extent.XMin, dStationLabelY);
                        if (!bSkipStationLabel)
                        {
                            lstStationElements.Add(GlobalFunctions.MakeTextElement(pStationPoint, pPageLayout, sStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null));
                        }
                        drOwner["CanAbsorbBy"] = dSegmentWidth;
                        drOwner["DogLegged"] = false;
                        drOwner["DogLegsDeep"] = 0;
                        drOwner["TotalAvailableWidth"] = dSegmentWidth;
                    }
                    bSkipStationLabel = false;

                    if (bWidthAtBottom)
                    {
                        try
                        {
                            // The distance label and bracket follow the same rules as in
                            // DrawOwnershipLTR, with the bracket between the row's FromX on the
                            // right and ToX on the left.
                            double dDistance = dToStation - dFromStation;
                            string sDistance;
                            string sFontSize = (tsDistanceTextStyle.FontSize * 0.6).ToString("0.00");
                            if (bRoddageDistance)
                            {
                                if (sUnits == "US")
                                {
                                    dDistance *= 0.0606060606061; // feet to rods
                                }
                                else if (sUnits == "METRIC")
                                {
                                    dDistance *= 0.198838782; // meters to rods
                                }
                                if (useSmallFontforDistance)
                                {
                                    sDistance = dDistance.ToString("###,###,###,###") + "<FNT size=\"" + sFontSize + "\"> RODS</FNT>";
                                }
                                else
                                {
                                    sDistance = dDistance.ToString("###,###,###,###") + " RODS";
                                }
                            }
                            else
                            {
                                sDistance = dDistance.ToString("###,###,###,###");
                                if (sUnits == "US")
                                {
                                    if (useSingleQuoteInsteadOfFT)
                                    {
                                        sDistance += "'";
                                    }
                                    else if (useSmallFontforDistance)
                                    {
                                        sDistance = sDistance + "<FNT size=\"" + sFontSize + "\"> FT</FNT>";
                                    }
                                    else
                                    {
                                        sDistance += " FT";
                                    }
                                }
                                else if (sUnits == "METRIC")
                                {
                                    if (useSmallFontforDistance)
                                    {
                                        sDistance = sDistance + "<FNT size=\"" + sFontSize + "\"> M</FNT>";
                                    }
                                    else
                                    {
                                        sDistance += " M";
                                    }
                                }
                            }
                            if (dDistance > 0)
                            {
                                double dDistanceFromX = Convert.ToDouble(drOwner["FromX"]);
                                double dDistanceToX = Convert.ToDouble(drOwner["ToX"]);
                                Coordinate2D pFromPoint = new Coordinate2D(dDistanceFromX, dBottom);
                                Coordinate2D pToPoint = new Coordinate2D(dDistanceToX, dBottom);
                                Polyline pDistanceLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pToPoint, pFromPoint });
                                GraphicElement pDistanceElement = GlobalFunctions.MakeTextElement(GeometryEngine.Instance.QueryPoint(pDistanceLine, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio).Coordinate2D, pPageLayout, sDistance, tsDistanceTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Bottom, null, Anchor.BottomMidPoint, null);
                                double dTextHeight = pDistanceElement.GetBounds(false).Height;
                                Polyline pBracketLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>
                                {
                                    pToPoint,
                                    new Coordinate2D(dDistanceToX, dBottom + dTextHeight),
                                    new Coordinate2D(dDistanceFromX, dBottom + dTextHeight),
                                    pFromPoint
                                });
                                GraphicElement pBracketElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBracketLine, pLineSymbol, "", true);
                                lstWidthElements.Add(pDistanceElement);
                                lstWidthElements.Add(pBracketElement);
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Could not draw distance for owner.  " + ex.Message);
                        }
                    }

                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                }

                Polyline pEndLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dLeftX, dTop), new Coordinate2D(dLeftX, dBottom) });
                // The left end line is not added when the last owner was dog-legged.
                if (!bLastDogLegged)
                {
                    lstBreakLineElements.Add(ElementFactory.Instance.CreateGraphicElement(pPageLayout, pEndLine, pLineSymbol, "", true));
                }
                // The end label sits at the inset left edge, or further left when a dog leg
                // reached past it.
                double dEndLabelX = dLeftMostX < dLeftX ? dLeftMostX : dLeftX;
                Element pEndStationElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dEndLabelX, dStationLabelY), pPageLayout, sEndStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                lstStationElements.Add(pEndStationElement);
                lstStationElements.Add(pBeginStationElement);

                GroupElement pStationsGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstStationElements, "", true);
                GroupElement pOtherGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstOtherElements, "", true);
                GroupElement pWidthsGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstWidthElements, "", true);
                GroupElement pBreakLinesGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, lstBreakLineElements, "", true);
                pStationsGroup.SetVisible(bDrawStations);
                pBreakLinesGroup.SetVisible(bBreaklines);
                pWidthsGroup.SetVisible(bWidthAtBottom);
                List<Element> lstGroups = new List<Element> { pStationsGroup, pBreakLinesGroup, pWidthsGroup, pOtherGroup };
                ElementFactory.Instance.CreateGroupElement(pPageLayout, lstGroups, "", true).SetName(BandRectangle.Name + ".OwnershipGroup");
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Drawing Ownership:  " + ex.Message);
            }
        }
        /// <summary>
        /// Turns one location row into one row of the ownership table. It looks up the parcel's
        /// attributes, clamps its stations to the tile, maps them to page X along the band, builds
        /// the text block, and merges the result with the previous row when the text repeats and
        /// the spans touch. dt, lstStations and sPreviousText are shared across the calls for one
        /// tile, and merging compares against the row added last, so the result depends on the
        /// order of calls.
        /// </summary>
        private void PopulateDTOwnership(ref DataTable dt, System.Data.DataRow drPropLocation, ref System.Collections.Generic.List<double> lstStations, ref System.Collections.Generic.List<double> lstEQStations, double dBeginX, double iLineLength, double dWidth, double dFromMeasure, double dToMeasure, double dFromMeasureEQ, double dToMeasureEQ,
            ref string sPreviousText, bool bUseSlopeAsDistance, bool bMetric, int decplaces, bool bDisplayRoddage, bool rightToLeft)
        {
            try
            {
                // The PARCEL_ID value goes into the filter expression without quotes. Only the
                // first match is used; with no match nothing is added and sPreviousText stays as
                // it was.
                DataRow[] propRows = dtProperties.Select("PARCEL_ID = " + drPropLocation["PARCEL_ID"]?.ToString());
                DataRow pRow = null;
                if (propRows.Length > 0)
                {
                    pRow = propRows[0];
                }
                else
                {
                    return;
                }

                // Stations are rounded to whole units and clamped to the tile, so a parcel from
                // 950 to 1300 on a tile from 1000 to 2000 is treated as 1000 to 1300.
                double dXX1 = Math.Round(Convert.ToDouble(drPropLocation["Station1"]));
                if (dXX1 < dFromMeasure)
                {
                    dXX1 = dFromMeasure;
                }
                // Equation and slope stations are rounded but not clamped.
                double dXEQ1 = Math.Round(Convert.ToDouble(drPropLocation["EQStation1"]));
                double dXEQ2 = Math.Round(Convert.ToDouble(drPropLocation["EQStation2"]));

                double dXSlopeSta1 = Math.Round(Convert.ToDouble(drPropLocation["SlopeStation1"]));
                double dXSlopeSta2 = Math.Round(Convert.ToDouble(drPropLocation["SlopeStation2"]));

                double dXX2 = Math.Round(Convert.ToDouble(drPropLocation["Station2"]));
                if (dXX2 > dToMeasure)
                {
                    dXX2 = dToMeasure;
                }
                // A station and its equation station are added together only when the station is
                // new, which keeps the two lists index-aligned.
                if (!lstStations.Contains(dXX1))
                {
                    lstStations.Add(dXX1);
                    lstEQStations.Add(dXEQ1);
                }
                if (!lstStations.Contains(dXX2))
                {
                    lstStations.Add(dXX2);
                    lstEQStations.Add(dXEQ2);
                }

                double dX1;
                double dX2;

                // The length is the clamped span, or the unclamped slope span when
                // bUseSlopeAsDistance is set.
                double dLength = dXX2 - dXX1;
                double dRodLength = 0;
                if (bUseSlopeAsDistance)
                {
                    dLength = dXSlopeSta2 - dXSlopeSta1;
                }
                // The rod length stays at zero unless roddage is requested; dividing by 16.5
                // converts feet, so 330 gives 20.
                if (bDisplayRoddage)
                {
                    if (bMetric)
                    {
                        dRodLength = dLength * 0.198838782;  //meters to rods
                    }
                    else
                    {
                        dRodLength = dLength * 1 / 16.5; // feet to rods
                    }
                }

                // Linear map of station to X: the offset from the tile begin, as a fraction of
                // tile length, times the band width. Example: a tile from 1000 to 2000, band width
                // 8, begin X 1 and station 1250 give 1 + 0.25 × 8 = 3; right to left with begin X
                // 9 gives 9 − 2 = 7.
                if (rightToLeft)
                {
                    dX1 = dBeginX - (dXX1 - dFromMeasure) / iLineLength * dWidth; //X1;
                    dX2 = dBeginX - (dXX2 - dFromMeasure) / iLineLength * dWidth; //X2;                             
                }
                else
                {
                    dX1 = dBeginX + (dXX1 - dFromMeasure) / iLineLength * dWidth; //X1;
                    dX2 = dBeginX + (dXX2 - dFromMeasure) / iLineLength * dWidth; //X2;                             
                }
                string sAllText = "";
                // The en-US culture fixes the number format of Width values; with decplaces 2,
                // 1234.5 becomes 1,234.50 FT.
                System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-us");
                // Lines are built in list order, so the order of lstFieldsTextStyles sets their
                // top-to-bottom order in the segment.
                foreach (string fieldStyle in lstFieldsTextStyles)
                {
                    string sField = fieldStyle.Split('‡')[0];
                    string sTextStyle = fieldStyle.Split('‡')[1];
                    string sFieldValue = "";
                    // Width and WidthRods are computed values, not parcel columns. Any other name
                    // is read from the parcel row, and DBNull gives an empty value that the draw
                    // methods skip.
                    if (sField == "Width")
                    {
                        sFieldValue = dLength.ToString("N" + decplaces, provider) + (bMetric ? " M" : " FT");
                    }
                    else if (sField == "WidthRods")
                    {
                        sFieldValue = dRodLength.ToString("N" + decplaces, provider) + " RODS";
                    }
                    else if (!(pRow[sField] is DBNull))
                    {
                        sFieldValue = pRow[sField].ToString();
                    }

                    // Entries are joined with | and each keeps its style after ‡; two entries with
                    // styles A and B give valueA‡A|valueB‡B.
                    if (sAllText.Length == 0)
                    {
                        sAllText = sFieldValue + "‡" + sTextStyle;
                    }
                    else
                    {
                        sAllText = sAllText + "|" + sFieldValue + "‡" + sTextStyle;
                    }
                }

                // Repeated text is merged with the last row. The start values are first taken from
                // that row; when that row ends at this parcel's rounded Station1, it is removed
                // and its width added. Example: rows 1000–1200 (width 200) and 1200–1500 (width
                // 300) with identical text become one row 1000–1500 with width 500.
                if ((sAllText ?? "") == (sPreviousText ?? "") && dt.Rows.Count > 0)
                {
                    var lastOwnersRow = dt.Rows[dt.Rows.Count - 1];
                    dX1 = Math.Round(Convert.ToDouble(lastOwnersRow[2]));
                    dXX1 = Math.Round(Convert.ToDouble(lastOwnersRow["FromStation"]));
                    dXEQ1 = Math.Round(Convert.ToDouble(lastOwnersRow["EQFromStation"]));
                    if (Convert.ToDouble(lastOwnersRow["ToStation"]) == Math.Round(Convert.ToDouble(drPropLocation["Station1"])))
                    {
                        dXEQ1 = Math.Round(Convert.ToDouble(lastOwnersRow["EQToStation"]));
                        dX1 = Math.Round(Convert.ToDouble(lastOwnersRow["ToXTop"]));
                        dLength += Math.Round(Convert.ToDouble(lastOwnersRow["Width"]));
                        dt.Rows.Remove(lastOwnersRow);
                    }
                }
                // The new row stores the clamped, rounded start in Station and FromStation, the
                // end in ToStation, the equation stations, and the mapped X in both the bottom and
                // top X columns; the draw methods later overwrite the top X when they bend a
                // boundary.
                DataRow dr2 = dt.NewRow();
                dr2.BeginEdit();
                dr2["FromX"] = dX1;
                dr2["ToX"] = dX2;
                dr2["AllText"] = sAllText;
                dr2["Station"] = dXX1;
                dr2["FromStation"] = dXX1;
                dr2["ToStation"] = dXX2;
                dr2["Width"] = dLength;
                dr2["WidthRods"] = dRodLength;
                dr2["EQFromStation"] = dXEQ1;
                dr2["EQToStation"] = dXEQ2;
                dr2["FromXTop"] = dX1;
                dr2["ToXTop"] = dX2;
                dr2.EndEdit();
                dt.Rows.Add(dr2);
                dt.AcceptChanges();
                // sPreviousText changes only when a row is added, so a parcel that was skipped
                // leaves the comparison with the text of the last added row.
                sPreviousText = sAllText;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing column or a style entry without the marker, logs
                // a message and adds no row.
                Globals.ProgressBox.WriteLine("Error getting data for properties. " + ex.Message);
            }
        }
        /// <summary>
        /// Builds the empty working table for one draw. Column order matters, because FromStation,
        /// ToStation and FromX are read by index 0, 1 and 2.
        /// </summary>
        private DataTable MakeDT()
        {
            System.Data.DataTable pownersDT = new System.Data.DataTable("Ownership");
            System.Data.DataColumn pColumn;
            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "FromStation";
            pColumn.DataType = System.Type.GetType("System.String");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "ToStation";
            pColumn.DataType = System.Type.GetType("System.String");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "FromX";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "ToX";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "FromXTop";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "ToXTop";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "AllText";
            pColumn.DataType = System.Type.GetType("System.String");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "Station";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "Width";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "EQFromStation";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            // CanAbsorbBy, DogLegged, DogLegsDeep and TotalAvailableWidth are filled in by the
            // draw methods after layout, not by PopulateDTOwnership.
            pColumn.ColumnName = "CanAbsorbBy";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "DogLegged";
            pColumn.DataType = System.Type.GetType("System.Boolean");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "DogLegBeginsPastLast";
            pColumn.DataType = System.Type.GetType("System.Boolean");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "DogLegsDeep";
            pColumn.DataType = System.Type.GetType("System.Int32");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "TotalAvailableWidth";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "EQToStation";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            pColumn = new System.Data.DataColumn();
            pColumn.ColumnName = "WidthRods";
            pColumn.DataType = System.Type.GetType("System.Double");
            pColumn.ReadOnly = false;
            pownersDT.Columns.Add(pColumn);

            return pownersDT;
        }
    }
}
