/*
 * Draws a polygon crossing band on a page layout for one tile of a route, turning station-ranged
 * rows of PolygonsTable into break lines, dog legs, description labels and station labels. Each of
 * the four drawing methods first selects the rows that straddle the tile begin, lie inside the
 * tile, or straddle the tile end. It feeds them in station order through PopulateDTPolygons and
 * PopulateDTPolygonsLast into a table from MakeDT, which adds gap and trailing filler rows and
 * page X positions. The caller sets BandRectangle, PolygonsTable, aCrossingLayer, map and the text
 * styles before calling; every method ends by placing its elements in named layout groups.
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
using Anchor = ArcGIS.Core.CIM.Anchor;
using Coordinate2D = ArcGIS.Core.Geometry.Coordinate2D;
using Envelope = ArcGIS.Core.Geometry.Envelope;
using GraphicElement = ArcGIS.Desktop.Layouts.GraphicElement;
using HorizontalAlignment = ArcGIS.Core.CIM.HorizontalAlignment;
using MessageBox = System.Windows.MessageBox;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using VerticalAlignment = ArcGIS.Core.CIM.VerticalAlignment;

namespace LightningNexGen
{

    public class PolygonBandGeneration
    {
        /// <summary>
        /// Text style passed for every rotated station number label (begin, end and per-row
        /// stations) in all four drawing methods.
        /// </summary>
        public TextStyle tsStationsTextStyle { get; set; }
        /// <summary>
        /// Layout element whose bounds define the band. The right-to-left and left-to-right methods
        /// draw nothing when it is null, while Compress and Decompress read its bounds directly, so
        /// a null there ends in their outer catch. Its Name also prefixes the name of the final
        /// group in those methods that name one.
        /// </summary>
        public Element BandRectangle { get; set; }
        /// <summary>
        /// Read only by Compress: when true, each description line is drawn with rotation 90 and
        /// moved to the band bottom; otherwise it is drawn with rotation 0 from the band top.
        /// </summary>
        public bool bRotateVertically { get; set; }
        public Polyline pRouteLine { get; set; }
        public CrossingLayer aCrossingLayer { get; set; }
        public double iStationDecPlaces { get; set; }
        /// <summary>
        /// Map searched by layer name for the crossing layer, whose renderer supplies the category
        /// colors in GetLineSymbolFromCatField.
        /// </summary>
        public Map map { get; set; }
        /// <summary>
        /// Read only by Compress: when true and all four milepost and plus-footage columns of a row
        /// hold values, the station labels become milepost text such as 12+0345 instead of
        /// formatted stations.
        /// </summary>
        public bool bMilePosts { get; set; }
        public int iHorizontalAlignmentStations { get; set; }
        /// <summary>
        /// Compared case-insensitively: METRIC scales the tick size by 2.54, while US or any other
        /// value leaves the multiplier at 1.
        /// </summary>
        public string Units { get; set; } = "US";
        /// <summary>
        /// Source rows for every drawing method. They are filtered with DataTable.Select on
        /// Station1 and Station2, and the populate methods read EQStation1, EQStation2, one
        /// description column and an optional CatNum column from them.
        /// </summary>
        public DataTable PolygonsTable { get; set; }
        /// <summary>
        /// When set, replaces the default 0.5 solid black line symbol for break lines, separators
        /// and band edges.
        /// </summary>
        public CIMLineSymbol BreakLinesSymbol { get; set; }
        public bool replacePlusWithDot { get; set; }
        public bool colorizeStations { get; set; }
        public bool colorizeBreaklines { get; set; }
        public PolygonBandGeneration() { }

        /// <summary>
        /// Draws the band for a right-to-left tile, where X decreases from BottomRight.X as
        /// stations increase. It builds the working table, then walks its rows by ascending
        /// FromStation, placing each row's description group between its two break lines. When the
        /// labels do not fit, it moves the group and bends the closing break line into a dog leg.
        /// It adds station labels at row starts and groups everything. Options come from flags on
        /// aCrossingLayer together with the upperCase, bWetlandsDoglegs, decplaces and
        /// formatStation arguments.
        /// </summary>
        public void DrawPolygonsBand_RTL(Tile pTile, Layout pPageLayout, Boolean bWidthAtBottom, Boolean bDisplayRoddage, Int32 decplaces, Boolean upperCase, Boolean bWordWrap, Boolean bWetlandsDoglegs, String sUnits, Boolean bUseSlopeAsDistance, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {

            // Nothing is drawn when BandRectangle is null; any failure past this point is caught
            // by the outer try and logged with the tag (2).
            if (BandRectangle != null)
            {
                try
                {
                    double dDistanceTransformer = 1;
                    if (Units.ToUpper() == "US")
                    {
                        dDistanceTransformer = 1;
                    }
                    else if (Units.ToUpper() == "METRIC")
                    {
                        dDistanceTransformer = 2.54;
                    }
                    else
                    {
                        dDistanceTransformer = 1;
                    }
                    Envelope ExtentPolygonBand = BandRectangle.GetBounds();

                    // The band corners are inset horizontally by the tile's engineer match line
                    // width on both sides, so stations map onto the inner width only. Example:
                    // bounds from X 1 to 9 with a width of 0.5 give BottomLeft.X 1.5 and
                    // BottomRight.X 8.5.
                    Coordinate2D BottomLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                    Coordinate2D BottomRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                    Coordinate2D TopRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                    // The tick is 0.0125 page units in US mode and 0.03175 in METRIC mode (0.0125
                    // × 2.54). It sets the gap between the band top and the station labels and the
                    // short drop at the foot of each dog leg.
                    double dTickSize = 0.10 * 0.125 * dDistanceTransformer;

                    double dMinX = 0.0;

                    SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);

                    // This is the default break line symbol. When BreakLinesSymbol is set, it
                    // takes its place for the right edge line and for every row that does not
                    // colorize its break lines.
                    CIMLineSymbol lineSymbolBreakLines = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0, 100), 0.50, SimpleLineStyle.Solid);
                    if (BreakLinesSymbol != null)
                    {
                        lineSymbolBreakLines = BreakLinesSymbol;
                    }

                    string sCatNum = "";

                    FeatureLayer flayer = null;
                    // The crossing layer is looked up by name so GetLineSymbolFromCatField can
                    // read its renderer; a null result there leads to the black fallback color.
                    flayer = GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);

                    // aBreakLinesWithStationNumbers collects every line that ends up in the break
                    // line group, starting with the right band edge; aStationLabels collects the
                    // station numbers.
                    IList<Element> aBreakLinesWithStationNumbers = new List<Element>();
                    IList<Element> aStationLabels = new List<Element>();
                    IList<Element> aDogLegsWithStationNumbers = new List<Element>();

                    // In right-to-left mode the first break line is the right inner edge, where
                    // the tile's begin station sits.
                    Polyline pTopLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                        TopRight, BottomRight
                    });

                    GraphicElement gTopLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pTopLine, lineSymbolBreakLines, "");

                    aBreakLinesWithStationNumbers.Add(gTopLine);

                    // dXOrigin is the inner band width that the whole tile spans and dLineLength
                    // is the band height; dTopX and dBottomX hold the band's top and bottom Y.
                    double dXOrigin = (BottomRight.X - BottomLeft.X);
                    double dLineLength = (TopRight.Y - BottomLeft.Y);

                    double dTopX = ExtentPolygonBand.YMax;
                    double dBottomX = ExtentPolygonBand.YMin;

                    System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);

                    // Tile length in stations, rounded to a whole number, used as the divisor when
                    // a station is mapped to X. Example: stations 1000 to 2000 give 1000, so with
                    // the corners above station 1250 lands at 8.5 - 250/1000 × 7 = 6.75.
                    int iSectionLength = Convert.ToInt32(Math.Round((pTile.dEndStation - pTile.dBeginStation)));

                    double dFromX = BottomRight.X;

                    // Three filters are built with invariant formatting so the decimal point
                    // survives any culture in the DataTable expression. They select rows that
                    // straddle the tile begin, rows that lie wholly inside, and rows that straddle
                    // the tile end; a row spanning the whole tile matches both the first and the
                    // third. Example for tile 1000 to 2000: 900–1100 is a start row, 1100–1300 an
                    // inner row and 1900–2100 an end row.
                    string sOld = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                    string sNew = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                    string sOld1 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                    // Only the first start row (lowest Station1) and the first end row (highest
                    // Station1) are used below. No sort is given for the inner rows, so they are
                    // taken in the order Select returns them.
                    System.Data.DataRow[] foundRowsSTART = PolygonsTable.Select(sOld, "Station1 ASC");
                    System.Data.DataRow[] foundRows = PolygonsTable.Select(sNew);
                    System.Data.DataRow[] foundRowsEND = PolygonsTable.Select(sOld1, "Station1 DESC");

                    string sLastText = "";
                    string sThisText = "";

                    // This running state is shared with the populate methods by reference. It
                    // holds the previous row's end station and end equation station, which decide
                    // whether a gap row is needed, plus carried milepost and plus-footage values
                    // and the merge flag. The values start at the tile's begin stations, so a gap
                    // from the tile start to the first polygon gets filled.
                    double dBeginStation = 0;
                    double dBeingEqStation = 0;
                    int iPreviousMP = 0;
                    int iPreviousPlusFootage = 0;
                    bool bCollapsed = false;

                    dBeginStation = pTile.dBeginStation;
                    dBeingEqStation = pTile.dBeginEquationStation;

                    double dRowCount = 0;
                    double dPreviousStation = 0;

                    // PopulateDTPolygons clips the straddling start row to the tile begin. Its
                    // Station2 and EQStation2 then become the previous end for the next row.
                    if (foundRowsSTART != null && foundRowsSTART.Length > 0)
                    {
                        DataRow row = foundRowsSTART[0];
                        PopulateDTPolygons(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, "", ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                        dBeginStation = Convert.ToDouble(foundRowsSTART[0]["Station2"]);
                        dBeingEqStation = Convert.ToDouble(foundRowsSTART[0]["EQStation2"]);
                        sLastText = sThisText;
                    }

                    // The inner and end rows are skipped when the start row alone produced one
                    // table row covering the whole tile. FromStation is rounded before it is
                    // compared, while ToStation is compared as stored against the rounded tile
                    // end. Example: a polygon from 900 to 2100 on tile 1000–2000 is clipped to
                    // 1000–2000 and becomes the only row.
                    if (!(dt.Rows.Count == 1 && Math.Round(Convert.ToDouble(dt.Rows[0]["FromStation"])) == Math.Round(pTile.dBeginStation) && Convert.ToDouble(dt.Rows[0]["ToStation"]) == Math.Round(pTile.dEndStation)))
                    {
                        foreach (System.Data.DataRow drEvent in foundRows)
                        {
                            // Each inner row may first add a --btwn-- gap row, or merge into the
                            // previous row when the description repeats. Afterwards its ends
                            // become the running previous end for the next call.
                            PopulateDTPolygons(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                            dBeginStation = Convert.ToDouble(drEvent["Station2"]);
                            dBeingEqStation = Convert.ToDouble(drEvent["EQStation2"]);
                            sLastText = sThisText;
                            dRowCount++;
                            // dPreviousStation keeps the greatest Station2 seen so far, so an
                            // overlapping shorter row cannot move the coverage end backwards.
                            if (Convert.ToDouble(drEvent["Station2"]) > Convert.ToDouble(dPreviousStation))
                            {
                                dPreviousStation = Convert.ToDouble(drEvent["Station2"]);
                            }

                            // After the last inner row, if coverage stops short of the tile end
                            // and no row straddles the end, PopulateDTPolygonsLast reprocesses
                            // that same row. It replaces the row with an equal one and appends a
                            // --last-- filler up to the tile end. Example for tile 1000–2000: rows
                            // 1100–1300 A and 1500–1800 B yield gap 1000–1100, A, gap 1300–1500, B
                            // and filler 1800–2000. The non-short-circuit & evaluates all three
                            // tests every time.
                            if (dRowCount == foundRows.Length & Math.Round(dPreviousStation) < Math.Round(pTile.dEndStation) & foundRowsEND.Length == 0)
                            {
                                PopulateDTPolygonsLast(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);
                            }
                        }
                        // A row straddling the tile end is clipped to it; if it starts past the
                        // previous end, a gap row comes first.
                        if (foundRowsEND != null && foundRowsEND.Length > 0)
                        {
                            DataRow row = foundRowsEND[0];

                            PopulateDTPolygonsLast(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);

                            dBeginStation = Convert.ToDouble(foundRowsEND[0]["Station2"]);
                            dBeingEqStation = Convert.ToDouble(foundRowsEND[0]["EQStation2"]);
                        }
                    }
                    TextStyle stylePolyDescrip = aCrossingLayer.TextStyle;
                    // Rows are drawn by ascending FromStation, which on this right-to-left band
                    // means descending X, from the right edge leftwards.
                    System.Data.DataRow[] foundRowsFinaL = dt.Select("", "FromStation ASC");
                    // bFirstRow suppresses the first row's station label, which would otherwise
                    // sit on the begin station label. It stays true only when a start row exists,
                    // because the check inside the loop clears it otherwise.
                    bool bFirstRow = true;
                    // dCurrentLocationX tracks how far left the previous row's labels or dog leg
                    // reached; it starts at the right inner edge.
                    double dCurrentLocationX = 0.0;
                    int iRow = 0;
                    double dPolyBandLocationPreviousXMax = 0.0;
                    VerticalAlignment verticalAlignment = VerticalAlignment.Bottom;
                    dCurrentLocationX = BottomRight.X;

                    // Station text uses formatStation with any middle dot turned into a period.
                    // The width of sStationBegin is later reserved beside every break line.
                    string sEndStation = pTile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                    string sBeginStation = pTile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                    Element sStationBegin = GlobalFunctions.MakeTextElement(new Coordinate2D(BottomRight.X, dTopX - dTickSize), pPageLayout, sBeginStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomRightCorner, null);
                    double sStationBeginWidth = sStationBegin.GetBounds().Width;

                    foreach (System.Data.DataRow drEvent in foundRowsFinaL)
                    {
                        Envelope descriptionGroupEnvelope = null;

                        // Columns 2 and 3 are FromX and ToX from MakeDT; on this band FromX is the
                        // larger value.
                        double dFromXPos = Convert.ToDouble(drEvent[2]);
                        double dToXPos = Convert.ToDouble(drEvent[3]);

                        // With wetland dog legs, if the previous row's labels ended at or left of
                        // this row's start X, this row starts at that point instead.
                        if (bWetlandsDoglegs && dCurrentLocationX <= dFromXPos)
                        {
                            dFromXPos = dCurrentLocationX;
                        }

                        // Column 11 is CatNum. A row whose CatNum is null keeps the value from the
                        // last row that had one, and so takes that row's color.
                        if (!(drEvent[11] is System.DBNull))
                        {
                            sCatNum = drEvent[11].ToString();
                        }

                        // Segment width on the page, rounded to 3 places. Example: FromX 6.75 and
                        // ToX 5.0 give 1.75, and the label center topY below is 6.75 - 0.875 =
                        // 5.875.
                        double segLength = Math.Round(dFromXPos - dToXPos, 3);

                        Polyline pFirstDogLeg = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dFromXPos, ExtentPolygonBand.YMax), new Coordinate2D(dFromXPos, ExtentPolygonBand.YMin) });

                        Polyline pSecondDogLeg = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dToXPos, ExtentPolygonBand.YMax), new Coordinate2D(dToXPos, ExtentPolygonBand.YMin) });

                        // The row's category color, or the black fallback. Break lines,
                        // descriptions and station labels use it when the layer's matching
                        // colorize flag is set.
                        CIMColor cColorNow = GetLineSymbolFromCatField(flayer, sCatNum);

                        // With ColorizeBreaklines the row gets a new solid line in its category
                        // color at the default symbol's width; otherwise it uses BreakLinesSymbol
                        // when that is set.
                        CIMLineSymbol csBreakLine = lineSymbolBreakLines;
                        double dBreakLineSize = lineSymbolBreakLines.GetSize();
                        if (aCrossingLayer.ColorizeBreaklines)
                        {
                            csBreakLine = SymbolFactory.Instance.ConstructLineSymbol(cColorNow, dBreakLineSize, SimpleLineStyle.Solid);
                        }
                        else if (BreakLinesSymbol != null)
                        {
                            csBreakLine = BreakLinesSymbol;
                        }

                        gTopLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pTopLine, csBreakLine, "");

                        // The closing break line at ToX starts straight; the dog leg branch below
                        // replaces its geometry.
                        GraphicElement gSecondDogLegGraphic = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pSecondDogLeg, csBreakLine, "");
                        // AllText holds the row's description lines separated by |, upper-cased
                        // when requested; the loop skips empty pieces.
                        IEnumerable<string> descriptions = drEvent["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line);

                        bool bRotateText = false;

                        IList<Element> aTextElements = new List<Element>();

                        Envelope leftBreakLineTextPolygon2 = null;
                        TextElement labelDescription = null;

                        bool isFullyVisible = true;
                        // topY holds an X coordinate, the middle of the segment, where each
                        // description line is centered.
                        double topY = dFromXPos - segLength * 0.5;
                        GroupElement eTextElementGroup = null;
                        foreach (string sThisTS in descriptions)
                        {
                            if (string.IsNullOrEmpty(sThisTS)) continue;
                            string temp = sThisTS;
                            temp.Split(" ");

                            string temp1 = temp;
                            if (string.IsNullOrEmpty(temp1)) continue;

                            double yPosition = 0;
                            // The first line hangs from the band top. Each later line goes below
                            // the height of the lines gathered so far, so the lines stack
                            // downwards.
                            if (leftBreakLineTextPolygon2 != null)
                            {
                                yPosition = ExtentPolygonBand.YMax - descriptionGroupEnvelope.Height;
                            }
                            else
                            {
                                yPosition = ExtentPolygonBand.YMax;
                            }

                            CIMColor labelColor = null;
                            if (aCrossingLayer.ColorizeDescriptions)
                            {
                                labelColor = cColorNow;
                            }
                            else
                            {
                                labelColor = null;
                            }
                            // Each line is created at rotation 0, centered on the segment midpoint
                            // and hanging from yPosition.
                            labelDescription = GlobalFunctions.MakeTextElement(new Coordinate2D(topY, yPosition), pPageLayout, temp, stylePolyDescrip, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null, default(Anchor), labelColor);
                            if (!(drEvent[4].ToString().Length == 0 | drEvent[4] is System.DBNull))
                            {
                                // Filler rows from the populate methods (--frst--, --btwn--,
                                // --last--) get a single hidden period in place of the marker. The
                                // hidden element still joins the label group below, and
                                // isFullyVisible set to false also hides every later line of the
                                // row.
                                if (drEvent[4].ToString().ToLower().Contains("--frst--") | drEvent[4].ToString().ToLower().Contains("--btwn--") | drEvent[4].ToString().ToLower().Contains("--last--"))
                                {
                                    TextProperties textProps = labelDescription.TextProperties;
                                    textProps.Text = ".";
                                    labelDescription.SetTextProperties(textProps);
                                    labelDescription.SetVisible(false);
                                    isFullyVisible = false;
                                    leftBreakLineTextPolygon2 = labelDescription.GetBounds();
                                }
                                else
                                {
                                    leftBreakLineTextPolygon2 = labelDescription.GetBounds();
                                    // A line at least as wide as the segment is rewrapped when the
                                    // layer's WordWrap is on. Wrap widths are tried from the full
                                    // length downwards until the text fits, the text grows as tall
                                    // as the band, or the width would drop to 5. Example: a
                                    // 19-character line tries widths 19, 18 and so on, and stops
                                    // at the first width whose wrapped text is no wider than
                                    // segLength; the last width tried is 6.
                                    if (!(leftBreakLineTextPolygon2.Width < segLength))
                                    {
                                        //A much quicker method of making text fit in shorter space than using wordwrap
                                        int iLength = temp1.Length;

                                        if (aCrossingLayer.WordWrap)
                                        {
                                            do
                                            {
                                                temp = WordWrap(temp1, iLength);

                                                TextProperties textProps = labelDescription.TextProperties;
                                                textProps.Text = temp.Trim();
                                                labelDescription.SetTextProperties(textProps);

                                                double textWidth = Math.Round(labelDescription.GetWidth(), 2);
                                                double textHeight = Math.Round(labelDescription.GetHeight(), 2);

                                                // Either test ends the search: the text fits the
                                                // segment width, or the wrapped block is already as
                                                // tall as the band, where more breaks would only add
                                                // height.
                                                if (textWidth <= segLength || textHeight >= ExtentPolygonBand.Height)
                                                {
                                                    break;
                                                }

                                                iLength--;
                                            } while (iLength > 5);
                                        }
                                    }
                                }
                                // The bounds are taken after any rewrap, so the running envelope
                                // measures the final text.
                                leftBreakLineTextPolygon2 = labelDescription.GetBounds();
                                labelDescription.GetWidth();

                                aTextElements.Add(labelDescription);
                                // descriptionGroupEnvelope grows as the union of all lines so far;
                                // if the union throws, it falls back to this line's bounds.
                                if (aTextElements.Count > 1)
                                {
                                    try
                                    {
                                        descriptionGroupEnvelope = descriptionGroupEnvelope.Union(labelDescription.GetBounds());
                                    }
                                    catch (Exception)
                                    {
                                        descriptionGroupEnvelope = leftBreakLineTextPolygon2;
                                    }
                                }
                                else if (aTextElements.Count == 1)
                                {
                                    descriptionGroupEnvelope = leftBreakLineTextPolygon2;
                                }

                                labelDescription.SetVisible(isFullyVisible);
                            }
                        }

                        // The lines become one group, centered vertically at LabelLocation percent
                        // of the band height. Example: band bottom 2, height 1.5 and LabelLocation
                        // 50 give Y 2.75.
                        eTextElementGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, aTextElements);
                        descriptionGroupEnvelope = eTextElementGroup.GetBounds();
                        double adjustedY = BottomLeft.Y + dLineLength * 0.01 * aCrossingLayer.LabelLocation;
                        eTextElementGroup.SetAnchor(Anchor.CenterPoint);
                        eTextElementGroup.SetY(adjustedY);
                        descriptionGroupEnvelope = eTextElementGroup.GetBounds();

                        bRotateText = false;

                        // The group is moved aside when it touches either break line or is at
                        // least as wide as the segment minus one station label width; turning
                        // DogLegs off cancels the move. Example: with segLength 1.75 and a station
                        // label 0.12 wide, any group 1.63 or wider is moved.
                        if (GeometryEngine.Instance.Intersects(descriptionGroupEnvelope, pSecondDogLeg))
                        {
                            bRotateText = true;
                        }
                        if (GeometryEngine.Instance.Intersects(descriptionGroupEnvelope, pFirstDogLeg))
                        {
                            bRotateText = true;
                        }

                        if (descriptionGroupEnvelope.Width >= segLength - sStationBeginWidth)
                        {
                            bRotateText = true;
                        }
                        if (!aCrossingLayer.DogLegs)
                        {
                            bRotateText = false;
                        }

                        // Dog leg: the group's right edge is set one station label width and one
                        // tick left of the starting break line, so the group extends leftwards
                        // past ToX. The closing break line becomes a four-point line. It runs from
                        // the band top, one label width left of the group, down below the group,
                        // across to ToX one tick above the bottom, then down to the bottom.
                        if (bRotateText)
                        {
                            try
                            {
                                double minX = 0;
                                minX = pFirstDogLeg.Extent.XMin - sStationBeginWidth;
                                eTextElementGroup.SetAnchor(Anchor.BottomRightCorner);
                                eTextElementGroup.SetAnchorPoint(new Coordinate2D(minX, descriptionGroupEnvelope.YMax));
                                eTextElementGroup.SetX(minX - dTickSize);
                                descriptionGroupEnvelope = eTextElementGroup.GetBounds(true);

                                // The first point of the straight closing line supplies the dog
                                // leg's top Y, which is the band top.
                                Multipoint mline = MultipointBuilderEx.CreateMultipoint((Multipart)pSecondDogLeg);

                                double dRightOfDogLeg = dToXPos;

                                double descripAreaMinX = descriptionGroupEnvelope.XMin;
                                double descripAreaMinY = descriptionGroupEnvelope.YMin;

                                double dDogLegX = descripAreaMinX - sStationBeginWidth;

                                dCurrentLocationX = dDogLegX;

                                if (iRow > 0 && dPolyBandLocationPreviousXMax > dRightOfDogLeg)
                                {
                                    descripAreaMinY = descriptionGroupEnvelope.YMin;
                                    iRow = 0;
                                }
                                Coordinate2D cSecondDogLegTop = new Coordinate2D() { X = dDogLegX, Y = mline.Points[0].Y };
                                Coordinate2D cDogLegMiddle = new Coordinate2D() { X = dDogLegX, Y = descripAreaMinY - dTickSize };

                                Coordinate2D cDogLegbehindBreakline = new Coordinate2D() { X = dRightOfDogLeg, Y = dBottomX + dTickSize };
                                Coordinate2D cThisEndPos = new Coordinate2D() { X = dRightOfDogLeg, Y = dBottomX };
                                List<Coordinate2D> ptsDogLeg = new List<Coordinate2D> { cSecondDogLegTop, cDogLegMiddle, cDogLegbehindBreakline, cThisEndPos };
                                // dMinX and dCurrentLocationX take the dog leg's top X, the
                                // leftmost point reached so far.
                                dMinX = dDogLegX;
                                dCurrentLocationX = dMinX;
                                dPolyBandLocationPreviousXMax = dDogLegX;

                                Polyline pDogLeg = PolylineBuilderEx.CreatePolyline(ptsDogLeg);
                                gSecondDogLegGraphic.SetGeometry(pDogLeg);

                                aBreakLinesWithStationNumbers.Add(gSecondDogLegGraphic);
                            }
                            catch (Exception ex)
                            {
                                // On failure a message box is shown and the closing break line
                                // stays out of the group, since the add below is skipped.
                                MessageBox.Show("Error Creating Dog Leg: " + ex.Message);
                            }
                        }
                        else
                        {
                            // Without a dog leg, the straight closing line at ToX is used.
                            aBreakLinesWithStationNumbers.Add(gSecondDogLegGraphic);
                        }

                        // The next row's reference point is one station label width left of this
                        // row's labels, whether or not they were moved.
                        dCurrentLocationX = descriptionGroupEnvelope.XMin - sStationBeginWidth;

                        double dFromEQStation = Math.Round(Convert.ToDouble(drEvent["FromStation"]));
                        double dToEQStation = Math.Round(Convert.ToDouble(drEvent["ToStation"]));

                        if (foundRowsSTART.Length == 0)
                        {
                            bFirstRow = false;
                        }
                        CIMColor cColorStation = null;

                        if (aCrossingLayer.ColorizeStations)
                        {
                            cColorStation = cColorNow;
                        }
                        else
                        {
                            cColorStation = null;
                        }

                        // Station numbers sit at the row's starting break line, rotated 90 degrees
                        // and anchored by the top-right corner just below the band top. In this
                        // dog leg branch, a row whose rounded start equation station equals the
                        // rounded tile end gets no label, and the text keeps decplaces decimals.
                        // The other branch suppresses a start equal to the tile begin and rounds
                        // to a whole station.
                        if (bRotateText)
                        {
                            double FromXa = Convert.ToDouble(drEvent["FromX"]);
                            double ToXa = Convert.ToDouble(drEvent["ToX"]);
                            if (Math.Round(Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), decplaces)) == Math.Round(pTile.dEndStation))
                            {
                                bFirstRow = true;
                            }
                            string lineLabel = Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), decplaces).ToString(formatStation).Replace("·", ".");

                            GraphicElement tsPolyStationBreakLineSegment = null;

                            Coordinate2D tsCoord = new Coordinate2D() { X = pFirstDogLeg.Extent.XMax, Y = dTopX - dTickSize };

                            if (!bFirstRow)
                            {
                                tsPolyStationBreakLineSegment = GlobalFunctions.MakeTextElement(tsCoord, pPageLayout, lineLabel, tsStationsTextStyle, 90, HorizontalAlignment.Right, verticalAlignment, null, Anchor.TopRightCorner, cColorStation);
                                aStationLabels.Add(tsPolyStationBreakLineSegment);
                            }

                            if (tsPolyStationBreakLineSegment != null)
                            {
                                tsPolyStationBreakLineSegment.GetBounds(true);
                                aStationLabels.Add(tsPolyStationBreakLineSegment);
                            }

                            double FromEQStationa = Convert.ToDouble(drEvent["FromEQStation"]);

                            // dMinX keeps the smallest X reached, which later places the end
                            // station label.
                            if (dMinX > dCurrentLocationX)
                            {
                                dMinX = dCurrentLocationX;
                            }
                        }
                        else
                        {
                            if (Math.Round(Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), decplaces)) == Math.Round(pTile.dBeginStation))
                            {
                                bFirstRow = true;
                            }
                            string lineLabel = Math.Round(Convert.ToDouble(drEvent["FromEQStation"])).ToString(formatStation).Replace("·", ".");
                            Coordinate2D tsCoord = new Coordinate2D(pFirstDogLeg.Extent.XMin, dTopX - dTickSize);

                            GraphicElement tsPolyStationBreakLine = null;

                            if (!bFirstRow)
                            {
                                tsPolyStationBreakLine = GlobalFunctions.MakeTextElement(tsCoord, pPageLayout, lineLabel, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, cColorStation);
                            }

                            if (tsPolyStationBreakLine != null)
                            {
                                tsPolyStationBreakLine.GetBounds(true);
                                aStationLabels.Add(tsPolyStationBreakLine);
                            }
                        }
                        // The initial value can suppress only the first row; every later row is
                        // judged by the station tests alone.
                        bFirstRow = false;

                        // Cancelling returns at once, before the groups below are built.
                        if (cps.CancellationTokenSource.IsCancellationRequested) { return; }
                    }

                    // With colored break lines, the last line's geometry is drawn once more with
                    // BreakLinesSymbol and inserted first in the list.
                    if (aBreakLinesWithStationNumbers.Count >= 2)
                    {
                        try
                        {
                            if (aCrossingLayer.ColorizeBreaklines)
                            {
                                Polyline poly = (Polyline)aBreakLinesWithStationNumbers[aBreakLinesWithStationNumbers.Count - 1].GetGeometry();
                                GraphicElement lastBreakLineGeom = ElementFactory.Instance.CreateGraphicElement(pPageLayout, poly, BreakLinesSymbol, "");
                                aBreakLinesWithStationNumbers.Insert(0, lastBreakLineGeom);
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error last break line: " + ex.Message);
                        }
                    }

                    // The end station label goes at dMinX when that lies right of the inner left
                    // edge, otherwise at the edge. With no dog leg, dMinX keeps 0, so the edge is
                    // used whenever BottomLeft.X is positive.
                    double breaklinesLabelX = BottomLeft.X;
                    if (dMinX > BottomLeft.X)
                    {
                        breaklinesLabelX = dMinX;
                    }
                    else
                    {
                        breaklinesLabelX = BottomLeft.X;
                    }

                    IList<Element> polyGroupElements = new List<Element>();

                    Element sStationFinal = GlobalFunctions.MakeTextElement(new Coordinate2D(breaklinesLabelX, dTopX - dTickSize), pPageLayout, sEndStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, null);

                    aStationLabels.Add(sStationFinal);
                    aStationLabels.Add(sStationBegin);

                    // Three child groups are built: station numbers, the dog leg list and the
                    // break lines. The first and last follow the layer's StationLabels and
                    // BreakLines flags, and the parent group is named band name, dot, layer name,
                    // such as Band1.Wetlands.
                    GroupElement StationGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, aStationLabels);
                    GroupElement DogLegGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, aDogLegsWithStationNumbers);
                    GroupElement BreakLineGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, aBreakLinesWithStationNumbers);

                    try
                    {
                        StationGroup.SetVisible(aCrossingLayer.StationLabels);
                        BreakLineGroup.SetVisible(aCrossingLayer.BreakLines);
                        polyGroupElements.Add(StationGroup);
                        polyGroupElements.Add(DogLegGroup);
                        polyGroupElements.Add(BreakLineGroup);
                        GroupElement polyGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, polyGroupElements);
                        polyGroup.SetName(BandRectangle.Name + "." + aCrossingLayer.LayerName);
                    }
                    catch (Exception ex)
                    {
                        // Grouping failures are logged with the tag (1); any earlier failure
                        // reaches the outer catch, tagged (2).
                        Globals.ProgressBox.WriteLine($"(1) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {ex.Message}");
                    }

                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"(2) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Draws the band for a left-to-right tile as a mirror of the right-to-left method.
        /// Stations grow in X from BottomLeft.X, the first break line is the left inner edge, and
        /// labels are centered at FromX plus half the segment. Dog legs push label groups
        /// rightwards, and dMinX tracks the largest X reached. It also seeds the merge flag from
        /// MergeMatchingDescriptions and builds its colored break line symbol from a single stroke
        /// layer.
        /// </summary>
        public void DrawPolygonsBand_LTR(Tile pTile, Layout pPageLayout, Boolean bWidthAtBottom, Boolean bDisplayRoddage, Int32 decplaces, Boolean upperCase, Boolean bWordWrap,
                            Boolean bWetlandsDoglegs, String sUnits, Boolean bUseSlopeAsDistance, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {

            if (BandRectangle != null)
            {
                try
                {
                    double dDistanceTransformer = 1;
                    if (Units.ToUpper() == "US")
                    {
                        dDistanceTransformer = 1;
                    }
                    else if (Units.ToUpper() == "METRIC")
                    {
                        dDistanceTransformer = 2.54;
                    }
                    else
                    {
                        dDistanceTransformer = 1;
                    }
                    Envelope ExtentPolygonBand = BandRectangle.GetBounds();

                    Coordinate2D BottomLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                    Coordinate2D TopLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                    Coordinate2D BottomRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                    Coordinate2D TopRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                    double dTickSize = 0.10 * 0.125 * dDistanceTransformer;

                    double dMinX = 0.0;

                    SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);

                    CIMLineSymbol lineSymbolBreakLines = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0, 100), 0.50, SimpleLineStyle.Solid);
                    if (BreakLinesSymbol != null)
                    {
                        lineSymbolBreakLines = BreakLinesSymbol;
                    }

                    IList<Element> features = new List<Element>();
                    IList<Element> aStationLabels = new List<Element>();
                    IList<Element> aDogLegsWithStationNumbers = new List<Element>();
                    string sCatNumCol = "";

                    FeatureLayer flayer = null;
                    flayer = GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);

                    // The left inner edge, at the tile's begin station, is the first break line.
                    Polyline polyLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                    new Coordinate2D(BottomLeft.X, BottomLeft.Y),
                    new Coordinate2D(TopLeft.X, TopLeft.Y)});
                    GraphicElement graphicElement2 = null;
                    graphicElement2 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, polyLine, lineSymbolBreakLines, "");
                    features.Add(graphicElement2);
                    double dXOrigin = (BottomRight.X - BottomLeft.X);
                    double dLineLength = (TopRight.Y - BottomLeft.Y);

                    double dTopX = ExtentPolygonBand.YMax;
                    double dBottomX = ExtentPolygonBand.YMin;
                    GlobalFunctions.GetTextStyleByName("Default");

                    System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);

                    int iSectionLength = Convert.ToInt32(Math.Round((pTile.dEndStation - pTile.dBeginStation)));

                    // dFromX is the X of the tile begin station; the populate methods add the
                    // scaled station offsets to it.
                    double dFromX = BottomLeft.X;

                    string sOld = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                    string sNew = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                    string sOld1 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                    System.Data.DataRow[] foundRowsSTART = PolygonsTable.Select(sOld, "Station1 ASC");
                    System.Data.DataRow[] foundRows = PolygonsTable.Select(sNew);
                    System.Data.DataRow[] foundRowsEND = PolygonsTable.Select(sOld1, "Station1 DESC");

                    string sLastText = "";
                    string sThisText = "";

                    double dBeginStation = 0;
                    double dBeingEqStation = 0;
                    int iPreviousMP = 0;
                    int iPreviousPlusFootage = 0;
                    // The merge flag is seeded from the layer. PopulateDTPolygons overwrites it by
                    // reference at each merge test, setting it true when a row merges into the
                    // previous one and false otherwise. PopulateDTPolygonsLast reads it to decide
                    // which start values a merged last row keeps.
                    bool bCollapsed = aCrossingLayer.MergeMatchingDescriptions;

                    dBeginStation = pTile.dBeginStation;
                    dBeingEqStation = pTile.dBeginEquationStation;

                    double dRowCount = 0;
                    double dPreviousStation = 0;

                    if (foundRowsSTART != null && foundRowsSTART.Length > 0)
                    {
                        DataRow row = foundRowsSTART[0];
                        PopulateDTPolygons(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, "", ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                        dBeginStation = Convert.ToDouble(foundRowsSTART[0]["Station2"]);
                        dBeingEqStation = Convert.ToDouble(foundRowsSTART[0]["EQStation2"]);
                        sLastText = sThisText;
                    }

                    // As on the right-to-left band, a single clipped start row covering the whole
                    // tile skips the inner and end rows.
                    if (!(dt.Rows.Count == 1 && Math.Round(Convert.ToDouble(dt.Rows[0]["FromStation"])) == Math.Round(pTile.dBeginStation) && Convert.ToDouble(dt.Rows[0]["ToStation"]) == Math.Round(pTile.dEndStation)))
                    {
                        foreach (System.Data.DataRow drEvent in foundRows)
                        {
                            PopulateDTPolygons(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                            dBeginStation = Convert.ToDouble(drEvent["Station2"]);
                            dBeingEqStation = Convert.ToDouble(drEvent["EQStation2"]);
                            sLastText = sThisText;
                            dRowCount++;
                            if (Convert.ToDouble(drEvent["Station2"]) > Convert.ToDouble(dPreviousStation))
                            {
                                dPreviousStation = Convert.ToDouble(drEvent["Station2"]);
                            }

                            if (dRowCount == foundRows.Length & Math.Round(dPreviousStation) < Math.Round(pTile.dEndStation) & foundRowsEND.Length == 0)
                            {
                                PopulateDTPolygonsLast(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);
                            }
                        }
                        if (foundRowsEND != null && foundRowsEND.Length > 0)
                        {
                            DataRow row = foundRowsEND[0];

                            PopulateDTPolygonsLast(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);

                            dBeginStation = Convert.ToDouble(foundRowsEND[0]["Station2"]);
                            dBeingEqStation = Convert.ToDouble(foundRowsEND[0]["EQStation2"]);
                        }
                    }
                    TextStyle stylePolyDescrip = aCrossingLayer.TextStyle;
                    // Ascending FromStation means ascending X here, left to right.
                    System.Data.DataRow[] foundRowsFinaL = dt.Select("", "FromStation ASC");
                    bool bFirstRow = true;
                    double dCurrentLocationX = 0.0;
                    int iRow = 0;
                    double dPolyBandLocationPreviousXMax = 0.0;
                    dCurrentLocationX = BottomLeft.X;

                    string sBeginStation = pTile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                    string sEndStation = pTile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                    // The begin station label sits at the left inner edge; its width is reserved
                    // beside each break line and dog leg.
                    Element sStationNB = GlobalFunctions.MakeTextElement(new Coordinate2D(BottomLeft.X, ExtentPolygonBand.YMax - dTickSize), pPageLayout, sBeginStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, null);
                    double sStationNBWidth = sStationNB.GetBounds().Width;

                    foreach (System.Data.DataRow drEvent in foundRowsFinaL)
                    {
                        Envelope descriptionGroupEnvelope = null;

                        double dFromXPos = Convert.ToDouble(drEvent[2]);
                        double dToXPos = Convert.ToDouble(drEvent[3]);

                        // With wetland dog legs, if the previous row's labels ended at or right of
                        // this row's start X, the row starts there instead, since X grows
                        // rightwards on this band.
                        if (bWetlandsDoglegs && dCurrentLocationX >= dFromXPos)
                        {
                            dFromXPos = dCurrentLocationX;
                        }

                        if (!(drEvent[11] is System.DBNull))
                        {
                            sCatNumCol = drEvent[11].ToString();
                        }

                        CIMColor cColorNow = GetLineSymbolFromCatField(flayer, sCatNumCol);

                        CIMLineSymbol csBreakLine = lineSymbolBreakLines;
                        double dBreakLineSize = lineSymbolBreakLines.GetSize();

                        // Colored break lines use a symbol with one solid stroke in the category
                        // color, butt caps, miter joins and the current width.
                        // lineSymbolBreakLines is reassigned too, so the next row reads its width
                        // from the colored symbol. Without the flag, lineSymbolBreakLines reverts
                        // to BreakLinesSymbol when that is set.
                        if (aCrossingLayer.ColorizeBreaklines)
                        {
                            lineSymbolBreakLines = SymbolFactory.Instance.ConstructLineSymbol(cColorNow, dBreakLineSize, SimpleLineStyle.Solid);
                            csBreakLine = new CIMLineSymbol();
                            csBreakLine.SymbolLayers = new CIMSymbolLayer[]
                            {
                                new CIMSolidStroke()
                                {
                                    CapStyle = LineCapStyle.Butt,
                                    Color = cColorNow,
                                    JoinStyle = LineJoinStyle.Miter,
                                    Width = dBreakLineSize
                                }
                            };
                        }
                        else
                        {
                            if (BreakLinesSymbol != null)
                            {
                                lineSymbolBreakLines = BreakLinesSymbol;
                            }
                            csBreakLine = lineSymbolBreakLines;
                        }

                        // Width in page units, positive because ToX exceeds FromX on this band.
                        // Example: FromX 3.25 and ToX 5.0 give 1.75, and the label center x below
                        // is 3.25 + 0.875 = 4.125.
                        double segLength = Math.Round(dToXPos - dFromXPos, 3);

                        Polyline pFirstDogLeg = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dFromXPos, ExtentPolygonBand.YMax), new Coordinate2D(dFromXPos, ExtentPolygonBand.YMin) });

                        Polyline pSecondDogLeg = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dToXPos, ExtentPolygonBand.YMax), new Coordinate2D(dToXPos, ExtentPolygonBand.YMin) });

                        GraphicElement gSecondDogLegGraphic = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pSecondDogLeg, csBreakLine, "");
                        IEnumerable<string> descriptions = drEvent["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line);
                        bool bRotateText = false;

                        IList<Element> features1 = new List<Element>();

                        Envelope leftBreakLineTextPolygon = null;
                        TextElement labelDescription = null;
                        bool isFullyVisible = true;
                        // x is the segment midpoint where every description line of the row is
                        // centered before any move.
                        double x = dFromXPos + segLength * 0.5;
                        GroupElement groupElement = null;
                        foreach (string sThisTS in descriptions)
                        {
                            if (string.IsNullOrEmpty(sThisTS)) continue;
                            string temp = sThisTS;
                            temp.Split(" ");

                            string temp1 = temp;
                            if (string.IsNullOrEmpty(temp1)) continue;

                            double yPosition = 0;
                            if (leftBreakLineTextPolygon != null)
                            {
                                yPosition = ExtentPolygonBand.YMax - descriptionGroupEnvelope.Height;
                            }
                            else
                            {
                                yPosition = ExtentPolygonBand.YMax;
                            }

                            CIMColor labelColor = null;
                            if (aCrossingLayer.ColorizeDescriptions)
                            {
                                labelColor = cColorNow;
                            }
                            else
                            {
                                labelColor = null;
                            }
                            labelDescription = GlobalFunctions.MakeTextElement(new Coordinate2D(x, yPosition), pPageLayout, temp, stylePolyDescrip, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null, default(Anchor), labelColor);

                            if (!(drEvent[4].ToString().Length == 0 | drEvent[4] is System.DBNull))
                            {
                                if (drEvent[4].ToString().ToLower().Contains("--frst--") | drEvent[4].ToString().ToLower().Contains("--btwn--") | drEvent[4].ToString().ToLower().Contains("--last--"))
                                {
                                    TextProperties textProps = labelDescription.TextProperties;
                                    textProps.Text = ".";
                                    labelDescription.SetTextProperties(textProps);
                                    labelDescription.SetVisible(false);
                                    isFullyVisible = false;
                                    leftBreakLineTextPolygon = labelDescription.GetBounds();
                                }
                                else
                                {
                                    leftBreakLineTextPolygon = labelDescription.GetBounds();
                                    if (!(leftBreakLineTextPolygon.Width < segLength))
                                    {
                                        //A much quicker method of making text fit in shorter space than using wordwrap
                                        int iLength = temp1.Length;

                                        if (aCrossingLayer.WordWrap)
                                        {
                                            do
                                            {
                                                temp = WordWrap(temp1, iLength);

                                                TextProperties textProps = labelDescription.TextProperties;
                                                textProps.Text = temp.Trim();
                                                labelDescription.SetTextProperties(textProps);

                                                double textWidth = Math.Round(labelDescription.GetWidth(), 2);
                                                double textHeight = Math.Round(labelDescription.GetHeight(), 2);

                                                if (textWidth <= segLength || textHeight >= ExtentPolygonBand.Height)
                                                {
                                                    break;
                                                }

                                                iLength--;
                                            } while (iLength > 5);
                                        }
                                    }
                                }
                                leftBreakLineTextPolygon = labelDescription.GetBounds();
                                labelDescription.GetWidth();

                                features1.Add(labelDescription);
                                if (features1.Count > 1)
                                {
                                    try
                                    {
                                        descriptionGroupEnvelope = descriptionGroupEnvelope.Union(labelDescription.GetBounds());
                                    }
                                    catch (Exception)
                                    {
                                        descriptionGroupEnvelope = leftBreakLineTextPolygon;
                                    }
                                }
                                else if (features1.Count == 1)
                                {
                                    descriptionGroupEnvelope = leftBreakLineTextPolygon;
                                }
                                // Only rows marked hidden by a filler marker call SetVisible here.
                                if (!isFullyVisible)
                                {
                                    labelDescription.SetVisible(isFullyVisible);
                                }
                            }
                        }
                        groupElement = ElementFactory.Instance.CreateGroupElement(pPageLayout, features1);
                        descriptionGroupEnvelope = groupElement.GetBounds();
                        double adjustedY = BottomLeft.Y + dLineLength * 0.01 * aCrossingLayer.LabelLocation;
                        groupElement.SetAnchor(Anchor.CenterPoint);
                        groupElement.SetY(adjustedY);
                        descriptionGroupEnvelope = groupElement.GetBounds();

                        bRotateText = false;

                        if (GeometryEngine.Instance.Intersects(descriptionGroupEnvelope, pSecondDogLeg))
                        {
                            bRotateText = true;
                        }
                        if (GeometryEngine.Instance.Intersects(descriptionGroupEnvelope, pFirstDogLeg))
                        {
                            bRotateText = true;
                        }

                        if (descriptionGroupEnvelope.Width >= segLength - sStationNBWidth)
                        {
                            bRotateText = true;
                        }
                        if (!aCrossingLayer.DogLegs)
                        {
                            bRotateText = false;
                        }

                        // Dog leg to the right: the group's left edge sits one tick and one
                        // station label width right of the starting break line. The closing line
                        // starts one tick plus one label width right of the group at the band top,
                        // drops below the group, slants back to ToX one tick above the bottom, and
                        // ends at the bottom.
                        if (bRotateText)
                        {
                            try
                            {
                                double minX = 0;
                                minX = pFirstDogLeg.Extent.XMax + dTickSize + sStationNBWidth;
                                groupElement.SetAnchor(Anchor.BottomLeftCorner);
                                groupElement.SetAnchorPoint(new Coordinate2D(minX, descriptionGroupEnvelope.YMax));
                                groupElement.SetX(minX);
                                descriptionGroupEnvelope = groupElement.GetBounds(true);

                                Multipoint mline = MultipointBuilderEx.CreateMultipoint((Multipart)pSecondDogLeg);

                                double dRightOfDogLeg = dToXPos;

                                double descripAreaMaxX = descriptionGroupEnvelope.XMax;
                                double descripAreaMinY = descriptionGroupEnvelope.YMin;

                                double descrupAreaMinX1 = descripAreaMaxX + sStationNBWidth + dTickSize;
                                descrupAreaMinX1 = descriptionGroupEnvelope.XMin + descriptionGroupEnvelope.Width + dTickSize + sStationNBWidth;
                                dCurrentLocationX = descrupAreaMinX1;

                                if (iRow > 0 && dPolyBandLocationPreviousXMax < dRightOfDogLeg)
                                {
                                    descripAreaMinY = descriptionGroupEnvelope.YMin;
                                    iRow = 0;
                                }
                                Coordinate2D cSecondDogLegTop = new Coordinate2D() { X = descrupAreaMinX1, Y = mline.Points[0].Y };
                                Coordinate2D cDogLegMiddle = new Coordinate2D() { X = descrupAreaMinX1, Y = descripAreaMinY - dTickSize };

                                Coordinate2D cDogLegbehindBreakline = new Coordinate2D() { X = dRightOfDogLeg, Y = dBottomX + dTickSize };
                                Coordinate2D cThisEndPos = new Coordinate2D() { X = dRightOfDogLeg, Y = dBottomX };
                                List<Coordinate2D> ptsDogLeg = new List<Coordinate2D> { cSecondDogLegTop, cDogLegMiddle, cDogLegbehindBreakline, cThisEndPos };
                                dMinX = descrupAreaMinX1;
                                dCurrentLocationX = dMinX;
                                dPolyBandLocationPreviousXMax = descrupAreaMinX1;

                                Polyline pDogLeg = PolylineBuilderEx.CreatePolyline(ptsDogLeg);
                                gSecondDogLegGraphic.SetGeometry(pDogLeg);

                                features.Add(gSecondDogLegGraphic);
                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show("Error Creating Dog Leg: " + ex.Message);
                            }
                        }
                        else
                        {
                            features.Add(gSecondDogLegGraphic);
                        }

                        // The next row's reference point is right of this row's labels by one tick
                        // and one station label width.
                        dCurrentLocationX = descriptionGroupEnvelope.XMax + dTickSize + sStationNBWidth;

                        double dFromEQStation = Math.Round(Convert.ToDouble(drEvent["FromStation"]));
                        double dToEQStation = Math.Round(Convert.ToDouble(drEvent["ToStation"]));

                        if (foundRowsSTART.Length == 0)
                        {
                            bFirstRow = false;
                        }
                        CIMColor cColorStation = null;

                        if (aCrossingLayer.ColorizeStations)
                        {
                            cColorStation = cColorNow;
                        }
                        else
                        {
                            cColorStation = null;
                        }

                        // In this dog leg branch, the label is dropped when the row's rounded
                        // FromStation equals the rounded tile begin or end. The other branch tests
                        // FromEQStation against the tile begin, as on the right-to-left band.
                        if (bRotateText)
                        {
                            double realBeginStation = Math.Round(Convert.ToDouble(drEvent["FromStation"]), decplaces);
                            if (Math.Round(realBeginStation) == Math.Round(pTile.dEndStation))
                            {
                                bFirstRow = true;
                            }

                            string lineLabel = Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), decplaces).ToString(formatStation).Replace("·", ".");
                            GraphicElement tsPolyStationBreakLine = null;
                            Coordinate2D tsCoord = new Coordinate2D() { X = pFirstDogLeg.Extent.XMax, Y = dTopX - dTickSize };

                            if (Math.Round(realBeginStation) == Math.Round(pTile.dBeginStation))
                            {
                                bFirstRow = true;
                            }

                            if (!bFirstRow)
                            {
                                tsPolyStationBreakLine = GlobalFunctions.MakeTextElement(tsCoord, pPageLayout, lineLabel, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, cColorStation);
                                aStationLabels.Add(tsPolyStationBreakLine);
                            }

                            if (tsPolyStationBreakLine != null)
                            {
                                aStationLabels.Add(tsPolyStationBreakLine);
                            }

                            double FromEQStationa = Convert.ToDouble(drEvent["FromEQStation"]);

                            // dMinX keeps the largest X reached, so the end label can move right
                            // of the edge.
                            if (dMinX < dCurrentLocationX)
                            {
                                dMinX = dCurrentLocationX;
                            }
                        }
                        else
                        {
                            if (Math.Round(Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), decplaces)) == Math.Round(pTile.dBeginStation))
                            {
                                bFirstRow = true;
                            }
                            string lineLabel = Math.Round(Convert.ToDouble(drEvent["FromEQStation"])).ToString(formatStation).Replace("·", ".");

                            Coordinate2D tsCoord = new Coordinate2D(pFirstDogLeg.Extent.XMax, dTopX - dTickSize);
                            GraphicElement tsPolyStationBreakLine = null;
                            if (!bFirstRow)
                            {
                                tsPolyStationBreakLine = GlobalFunctions.MakeTextElement(tsCoord, pPageLayout, lineLabel, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, cColorStation);
                            }

                            if (tsPolyStationBreakLine != null)
                            {
                                tsPolyStationBreakLine.GetBounds(true);
                                aStationLabels.Add(tsPolyStationBreakLine);
                            }
                        }

                        bFirstRow = false;

                        if (cps.CancellationTokenSource.IsCancellationRequested) { return; }
                    }
                    // With colored break lines, the last line is copied once more in
                    // BreakLinesSymbol and placed first in the list.
                    if (features.Count >= 2)
                    {
                        try
                        {
                            if (aCrossingLayer.ColorizeBreaklines)
                            {
                                Polyline poly = (Polyline)features[features.Count - 1].GetGeometry();
                                GraphicElement lastBreakLineGeom = ElementFactory.Instance.CreateGraphicElement(pPageLayout, poly, BreakLinesSymbol, "");
                                features.Insert(0, lastBreakLineGeom);
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error last break line: " + ex.Message);
                        }
                    }

                    // The end station label sits at dMinX when that passes the right inner edge,
                    // otherwise at the edge.
                    double breaklinesLabelX = BottomRight.X;
                    if (dMinX > BottomRight.X)
                    {
                        breaklinesLabelX = dMinX;
                    }
                    else
                    {
                        breaklinesLabelX = BottomRight.X;
                    }

                    IList<Element> polyGroupElements = new List<Element>();

                    // The end label uses the bottom-right anchor with top alignment, while the
                    // begin label uses the top-right anchor with bottom alignment.
                    Element sStationFinal = GlobalFunctions.MakeTextElement(new Coordinate2D(breaklinesLabelX, ExtentPolygonBand.YMax - dTickSize), pPageLayout, sEndStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomRightCorner, null);

                    aStationLabels.Add(sStationNB);
                    aStationLabels.Add(sStationFinal);

                    GroupElement StationGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, aStationLabels);
                    GroupElement DogLegGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, aDogLegsWithStationNumbers);
                    GroupElement BreakLineGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, features);
                    try
                    {
                        StationGroup.SetVisible(aCrossingLayer.StationLabels);
                        BreakLineGroup.SetVisible(aCrossingLayer.BreakLines);
                        polyGroupElements.Add(StationGroup);
                        polyGroupElements.Add(DogLegGroup);
                        polyGroupElements.Add(BreakLineGroup);
                        GroupElement polyGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, polyGroupElements);
                        polyGroup.SetName(BandRectangle.Name + "." + aCrossingLayer.LayerName);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"(1) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {ex.Message}");
                    }

                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"(2) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Draws the band in compressed form. The working table is built as in the other methods,
        /// then each row gets bottom separator ticks at its true station X, rotated from and to
        /// station labels, and description lines. The labels are laid out one row after another
        /// along the top. The label block is centered over the bottom ticks, and each top separator
        /// is then linked to its bottom tick by a four-point line.
        /// </summary>
        public void Compress(Tile pTile, Layout pPageLayout, Boolean upperCase, Boolean bDecompressDoglegs, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {

            try
            {
                double dDistanceTransformer = 1;
                if (Units.ToUpper() == "US")
                {
                    dDistanceTransformer = 1;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dDistanceTransformer = 2.54;
                }
                else
                {
                    dDistanceTransformer = 1;
                }
                Envelope ExtentPolygonBand = BandRectangle.GetBounds();

                Coordinate2D BottomLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                Coordinate2D TopLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                Coordinate2D BottomRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                Coordinate2D TopRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                double dTickSize = 0.10 * 0.125 * dDistanceTransformer;
                double dXOrigin = (BottomRight.X - BottomLeft.X);
                double dBottomX = ExtentPolygonBand.YMin;

                SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);

                CIMLineSymbol lineSymbolBreakLines = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0, 100), 0.50, SimpleLineStyle.Solid);
                if (BreakLinesSymbol != null)
                {
                    lineSymbolBreakLines = BreakLinesSymbol;
                }
                IList<Element> separatorsTop = new List<Element>();
                IList<Element> separatorsBottom = new List<Element>();
                IList<Element> stationLabels = new List<Element>();
                IList<Element> labels = new List<Element>();
                IList<Element> symbols = new List<Element>();

                // dFromX starts at the left inner edge while the table is built and switches to
                // the right edge for right-to-left drawing; all positions below are recomputed
                // from the stations.
                double dFromX = BottomLeft.X;
                int iSectionLength = Convert.ToInt32(Math.Round((pTile.dEndStation - pTile.dBeginStation)));

                List<Coordinate2D> baseLinePoints = new List<Coordinate2D>()
                {
                    new Coordinate2D(){X = TopLeft.X,Y= ExtentPolygonBand.YMax},
                    new Coordinate2D(){X = TopLeft.X,Y= ExtentPolygonBand.YMin}
                };

                string sOld = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                string sNew = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                string sOld1 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                System.Data.DataRow[] foundRowsSTART = PolygonsTable.Select(sOld, "Station1 ASC");
                System.Data.DataRow[] foundRows = PolygonsTable.Select(sNew);
                System.Data.DataRow[] foundRowsEND = PolygonsTable.Select(sOld1, "Station1 DESC");

                string sLastText = "";
                double dBeingEqStation = 0;
                double dBeginStation = 0;
                int iPreviousMP = 0;
                int iPreviousPlusFootage = 0;
                bool bCollapsed = aCrossingLayer.MergeMatchingDescriptions;

                dBeginStation = pTile.dBeginStation;
                dBeingEqStation = pTile.dBeginEquationStation;

                string sThisText = "";
                double dRowCount = 0;
                double dPreviousStation = 0;
                GlobalFunctions.GetTextStyleByName("Default");
                System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);
                if (foundRowsSTART != null && foundRowsSTART.Length > 0)
                {
                    DataRow row = foundRowsSTART[0];
                    PopulateDTPolygons(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, "", ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                    dBeginStation = Convert.ToDouble(foundRowsSTART[0]["Station2"]);
                    dBeingEqStation = Convert.ToDouble(foundRowsSTART[0]["EQStation2"]);
                    sLastText = sThisText;
                }

                // Unlike the two drawing methods, every inner row is processed even when a start
                // row already covers the whole tile.
                foreach (System.Data.DataRow drEvent in foundRows)
                {
                    PopulateDTPolygons(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                    dBeginStation = Convert.ToDouble(drEvent["Station2"]);
                    dBeingEqStation = Convert.ToDouble(drEvent["EQStation2"]);
                    sLastText = sThisText;
                    dRowCount++;
                    if (Convert.ToDouble(drEvent["Station2"]) > Convert.ToDouble(dPreviousStation))
                    {
                        dPreviousStation = Convert.ToDouble(drEvent["Station2"]);
                    }

                    if (dRowCount == foundRows.Length & Math.Round(dPreviousStation) < Math.Round(pTile.dEndStation) & foundRowsEND.Length == 0)
                    {
                        PopulateDTPolygonsLast(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);
                    }
                }
                if (foundRowsEND != null && foundRowsEND.Length > 0)
                {
                    DataRow row = foundRowsEND[0];
                    PopulateDTPolygonsLast(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);
                    dBeginStation = Convert.ToDouble(foundRowsEND[0]["Station2"]);
                    dBeingEqStation = Convert.ToDouble(foundRowsEND[0]["EQStation2"]);
                }

                if (rightToLeft)
                {
                    dFromX = BottomRight.X;
                }
                double labelLVersion = dFromX;
                // A tile with no rows ends here with nothing drawn.
                if (dt.Rows.Count == 0) { return; }
                dBeginStation = pTile.dBeginStation;
                dBeingEqStation = pTile.dBeginEquationStation;
                // Right-to-left tiles are walked by descending ToStation, and since X falls as
                // stations rise there, rows still come out left to right on the page.
                string sorter = "FromStation ASC";
                if (rightToLeft)
                {
                    sorter = "ToStation DESC";
                }
                System.Data.DataRow[] foundRowsFinaL = dt.Select("", sorter);
                TextStyle stylePolyDescrip = aCrossingLayer.TextStyle;
                double previousBreakline = 0;
                try
                {
                    GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);
                }
                catch (Exception)
                {
                }
                double dCurrentLocationX = 0;
                double dLastLocationX = 0;
                int iRow = 1;

                PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D{X=BottomLeft.X,Y=ExtentPolygonBand.YMax },
                    new Coordinate2D{X=BottomRight.X,Y=1 } });

                foreach (System.Data.DataRow drEvent in foundRowsFinaL)
                {
                    // Rows with a null AllText are skipped and do not advance iRow.
                    if (!(drEvent["AllText"] is System.DBNull))
                    {
                        List<string> descriptions = drEvent["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line).ToList();
                        // Stations are rounded to 4 decimals before they are formatted and
                        // positioned.
                        double dStart = Math.Round(Convert.ToDouble(drEvent["FromStation"]), 4);
                        double dEnd = Math.Round(Convert.ToDouble(drEvent["ToStation"]), 4);
                        double dStartEQ = Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), 4);
                        double dEndEQ = Math.Round(Convert.ToDouble(drEvent["ToEQStation"]), 4);

                        string sFromFormattedStation = dStartEQ.ToString(formatStation.ToString());
                        string sToFormattedStation = dEndEQ.ToString(formatStation.ToString());

                        try
                        {
                            // Milepost text replaces both labels only when bMilePosts is set and
                            // all four milepost and plus-footage columns hold values. The plus
                            // footage is padded to four digits, so milepost 12 with 345 gives
                            // 12+0345. Any conversion error keeps the formatted stations.
                            if (!(drEvent["FromMPlocation"] is System.DBNull) & !(drEvent["ToMPlocation"] is System.DBNull) & !(drEvent["BeginPlusFootage"] is System.DBNull) & !(drEvent["EndPlusFootage"] is System.DBNull))
                            {
                                if (bMilePosts)
                                {
                                    sFromFormattedStation = drEvent["FromMPlocation"].ToString() + "+" + Convert.ToDouble(drEvent["BeginPlusFootage"]).ToString("0000");
                                }
                                if (bMilePosts)
                                {
                                    sToFormattedStation = drEvent["ToMPlocation"].ToString() + "+" + Convert.ToDouble(drEvent["EndPlusFootage"]).ToString("0000");
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        if (!rightToLeft)
                        {
                            // The true page X of the row's ends. Example: left edge 1.5, width 7,
                            // tile 1000–2000: stations 1250 and 1500 give 3.25 and 5.0, while
                            // right to left from 8.5 they give 6.75 and 5.0.
                            dCurrentLocationX = dFromX + (dStart - pTile.dBeginStation) / iSectionLength * dXOrigin;
                            dLastLocationX = dFromX + (dEnd - pTile.dBeginStation) / iSectionLength * dXOrigin;

                            // previousBreakline seeds the first from-station label at the first
                            // row's left end: the start X when left to right, the end X when right
                            // to left.
                            if (previousBreakline == 0) { previousBreakline = dCurrentLocationX; }
                        }
                        else
                        {
                            dCurrentLocationX = dFromX - (dStart - pTile.dBeginStation) / iSectionLength * dXOrigin;
                            dLastLocationX = dFromX - (dEnd - pTile.dBeginStation) / iSectionLength * dXOrigin;
                            if (previousBreakline == 0) { previousBreakline = dLastLocationX; }
                        }

                        bool bIsVisible = true;
                        bool bStationLabels = aCrossingLayer.StationLabels;
                        try
                        {
                            if (!(drEvent[11] is System.DBNull))
                            {
                                drEvent[11].ToString();
                            }
                        }
                        catch (Exception)
                        {
                            Globals.ProgressBox.WriteLine("Could not get value for Category Number for Crossing Line Event Layer " + aCrossingLayer.LayerName);
                        }

                        Envelope fromStationEnv = null;
                        Envelope toStationEnv = null;
                        Element fromStationLabel = null;
                        Element toStationLabel = null;
                        double dMaxDescripAreaWidth = 0;

                        Polyline pTopLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                            new Coordinate2D(){X = dCurrentLocationX,Y= ExtentPolygonBand.YMax},
                            new Coordinate2D(){X = dCurrentLocationX,Y= ExtentPolygonBand.YMin}
                        });
                        Polyline pBottomLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                            new Coordinate2D(){X = dLastLocationX,Y= ExtentPolygonBand.YMax},
                            new Coordinate2D(){X = dLastLocationX,Y= ExtentPolygonBand.YMin}
                        });
                        GraphicElement pTopLineLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pTopLine, lineSymbolBreakLines, "");
                        GraphicElement pBottomLineLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBottomLine, lineSymbolBreakLines, "");

                        Polyline sideLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { BottomLeft, TopLeft });
                        // dSeparatorY is the point 7.5 percent of the way up the left inner edge;
                        // the bottom separators run from there down to the band bottom. Example:
                        // bottom 2 and height 1.5 give 2.1125.
                        Coordinate2D separatorPoint = GeometryEngine.Instance.QueryPoint(sideLine, SegmentExtensionType.NoExtension, 0.075, AsRatioOrLength.AsRatio).Coordinate2D;
                        double dSeparatorY = separatorPoint.Y;

                        Polyline pTopSeparatorBottom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                            new Coordinate2D(){X = dCurrentLocationX,Y= dSeparatorY},
                            new Coordinate2D(){X = dCurrentLocationX,Y= ExtentPolygonBand.YMin}
                        });
                        Polyline pBottomSeparatorBottom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                            new Coordinate2D(){X = dLastLocationX,Y= dSeparatorY},
                            new Coordinate2D(){X = dLastLocationX,Y= ExtentPolygonBand.YMin}
                        });
                        // Bottom separators are named BandName.SeparatorBottom.From.n and .To.n by
                        // row and are added from-then-to, two per row. The linking loop below
                        // pairs them with the top separators by index.
                        GraphicElement gSeparatorFrom = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pTopSeparatorBottom, lineSymbolBreakLines, "");
                        gSeparatorFrom.SetName($"{aCrossingLayer.BandName}.SeparatorBottom.From.{iRow}");
                        separatorsBottom.Add(gSeparatorFrom);
                        GraphicElement gSeparatorTo = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBottomSeparatorBottom, lineSymbolBreakLines, "");
                        gSeparatorTo.SetName($"{aCrossingLayer.BandName}.SeparatorBottom.To.{iRow}");
                        separatorsBottom.Add(gSeparatorTo);

                        // The from-station label is placed at previousBreakline, not at the row's
                        // true X, so the labels follow one another along the top;
                        // previousBreakline then moves to the label's right edge.
                        fromStationLabel = GlobalFunctions.MakeTextElement(new Coordinate2D() { X = previousBreakline, Y = TopLeft.Y }, pPageLayout, sFromFormattedStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomLeftCorner, null);
                        fromStationEnv = fromStationLabel.GetBounds(true);
                        fromStationLabel.SetName($"{aCrossingLayer.BandName}.Station1.{iRow}");
                        stationLabels.Add(fromStationLabel);
                        previousBreakline = fromStationEnv.XMax;

                        if (sThisText.Contains("| -From Station To Station-"))
                        {
                            sThisText = sThisText.Replace("| -From Station To Station-", "\n" + sFromFormattedStation + " To " + sToFormattedStation);
                            if (upperCase)
                            {
                                sThisText = sThisText.ToUpper();
                            }
                        }

                        GraphicElement labelDescription = null;
                        string sLabelText = "";

                        Coordinate2D labelPosition = new Coordinate2D() { X = previousBreakline + fromStationEnv.Width * 2 + dTickSize * 2, Y = ExtentPolygonBand.YMax };

                        double dLabelHeight = 0;
                        double dLabelWidth = 0;
                        foreach (string sThisTS in descriptions)
                        {
                            labelPosition.X = fromStationEnv.XMax;
                            if (sThisTS.Length > 0)
                            {
                                int iRotation = 0;
                                if (!bRotateVertically)
                                {
                                    iRotation = 0;
                                }
                                else if (bRotateVertically)
                                {
                                    labelPosition.Y = dBottomX;
                                    iRotation = 90;
                                }
                                string text = sThisTS;
                                // A bare --btwn-- gap row shows a period and hides the row's
                                // label, top separators and station labels.
                                if (text == "--btwn--")
                                {
                                    text = ".";
                                }
                                sLabelText = text;
                                labelDescription = GlobalFunctions.MakeTextElement(labelPosition, pPageLayout, sLabelText, stylePolyDescrip, iRotation, HorizontalAlignment.Center, VerticalAlignment.Top, null, Anchor.BottomLeftCorner, null);
                                if (sLabelText == ".")
                                {
                                    bIsVisible = false;
                                    if (iRow == 1 | iRow == foundRowsFinaL.Length)
                                    {
                                        bStationLabels = aCrossingLayer.StationLabels;
                                    }
                                }

                                dLabelHeight += labelDescription.GetHeight();
                                dLabelWidth = labelDescription.GetWidth();

                                if (dLabelWidth > dMaxDescripAreaWidth)
                                {
                                    dMaxDescripAreaWidth = dLabelWidth;
                                }

                                CIMTextGraphic cgTS = (CIMTextGraphic)labelDescription.GetGraphic();
                                cgTS.Shape = MapPointBuilderEx.CreateMapPoint(fromStationEnv.XMax + dMaxDescripAreaWidth * 0.5, ExtentPolygonBand.YMax);
                                labelDescription.SetGraphic(cgTS);

                                labelDescription.SetName($"{aCrossingLayer.BandName}.Label.{iRow}");
                                labelDescription.SetVisible(bIsVisible);

                                labels.Add(labelDescription);

                                // labelLVersion ends at the right edge of the last line drawn for
                                // the row, and places the to-station label.
                                labelLVersion = labelDescription.GetBounds().XMax;
                            }
                        }

                        // The to-station label sits one from-label width past the descriptions,
                        // anchored by its bottom-right corner. If creating it fails, toStationEnv
                        // stays null and reading its Height below throws into the outer catch.
                        Coordinate2D toStationPosition = new Coordinate2D() { X = labelLVersion + fromStationEnv.Width, Y = TopLeft.Y };
                        try
                        {
                            toStationLabel = GlobalFunctions.MakeTextElement(toStationPosition, pPageLayout, sToFormattedStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                            toStationEnv = toStationLabel.GetBounds(true);
                            toStationLabel.SetName($"{aCrossingLayer.BandName}.Station2.{iRow}");
                            stationLabels.Add(toStationLabel);
                        }
                        catch (Exception)
                        {
                        }

                        // Each top separator drops from the band top by the larger of its station
                        // label's height and the summed description height, at the outer edge of
                        // its station label.
                        double dFromSeparatorHeight = fromStationEnv.Height;
                        double dToSeparatorHeight = toStationEnv.Height;
                        if (dLabelHeight > dFromSeparatorHeight)
                        {
                            dFromSeparatorHeight = dLabelHeight;
                        }
                        if (dLabelHeight > dToSeparatorHeight)
                        {
                            dToSeparatorHeight = dLabelHeight;
                        }

                        Polyline pFromSeparatorTop = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                            new Coordinate2D(){X = fromStationEnv.XMin,Y= ExtentPolygonBand.YMax},
                            new Coordinate2D(){X = fromStationEnv.XMin,Y= ExtentPolygonBand.YMax - dFromSeparatorHeight}
                        });
                        Polyline pToSeparatorTop = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() {
                            new Coordinate2D(){X = toStationEnv.XMax,Y= ExtentPolygonBand.YMax},
                            new Coordinate2D(){X = toStationEnv.XMax,Y= ExtentPolygonBand.YMax - dToSeparatorHeight}
                        });

                        try
                        {
                            // The full-height line elements created earlier are reshaped into
                            // these short top separators and named BandName.SeparatorTop.From.n
                            // and .To.n.
                            CIMLineGraphic topGraphic = (CIMLineGraphic)pTopLineLine.GetGraphic();
                            topGraphic.Line = pFromSeparatorTop;
                            pTopLineLine.SetGraphic(topGraphic);
                            pTopLineLine.SetName($"{aCrossingLayer.BandName}.SeparatorTop.From.{iRow}");
                            separatorsTop.Add(pTopLineLine);
                        }
                        catch (Exception)
                        {
                        }
                        try
                        {
                            CIMLineGraphic bottomGraphic = (CIMLineGraphic)pBottomLineLine.GetGraphic();
                            bottomGraphic.Line = pToSeparatorTop;
                            pBottomLineLine.SetGraphic(bottomGraphic);
                            pBottomLineLine.SetName($"{aCrossingLayer.BandName}.SeparatorTop.To.{iRow}");
                            separatorsTop.Add(pBottomLineLine);
                        }
                        catch (Exception)
                        {
                        }

                        pTopLineLine.SetVisible(bIsVisible);
                        pBottomLineLine.SetVisible(bIsVisible);
                        fromStationLabel.SetVisible(bIsVisible);
                        toStationLabel.SetVisible(bIsVisible);
                        // With station labels off, the first row keeps only its from side and the
                        // last row only its to side, so just the tile ends show. A lone row
                        // matches both tests and ends with only its to side.
                        if (iRow == 1 & !bStationLabels)
                        {
                            pBottomLineLine.SetVisible(false);
                            pTopLineLine.SetVisible(true);
                            fromStationLabel.SetVisible(true);
                            toStationLabel.SetVisible(false);
                        }
                        if (iRow == foundRowsFinaL.Length & !bStationLabels)
                        {
                            pBottomLineLine.SetVisible(true);
                            pTopLineLine.SetVisible(false);
                            fromStationLabel.SetVisible(false);
                            toStationLabel.SetVisible(true);
                        }
                        // The next row's from label starts at this row's to-label edge.
                        previousBreakline = toStationEnv.XMax;
                        iRow++;
                    }
                }

                // allElements copies the lists as they are now, so the end station label added to
                // stationLabels below joins only the later station group, not the label group.
                List<Element> allElements = new List<Element>();
                allElements.AddRange(stationLabels);
                allElements.AddRange(separatorsTop);
                allElements.AddRange(labels);

                // The closing edge line is the right inner edge when drawing left to right and the
                // left inner edge when drawing right to left.
                List<Coordinate2D> points = new List<Coordinate2D>()
                {
                    new Coordinate2D()
                    {
                        X=TopRight.X,Y=TopRight.Y
                    },
                    new Coordinate2D()
                    {
                        X=TopRight.X,Y=BottomRight.Y
                    }
                };

                if (rightToLeft)
                {
                    points = new List<Coordinate2D>()
                    {
                        new Coordinate2D()
                        {
                            X=TopLeft.X,Y=TopLeft.Y
                        },
                        new Coordinate2D()
                        {
                            X=TopLeft.X,Y=BottomLeft.Y
                        }
                    };
                }

                Polyline pEndLine = PolylineBuilderEx.CreatePolyline(points);
                GraphicElement gEndLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pEndLine, lineSymbolBreakLines, "");
                separatorsBottom.Add(gEndLine);

                // The end station label is placed at the right inner edge with the end equation
                // station in both directions.
                GraphicElement sStationFinal = GlobalFunctions.MakeTextElement(new Coordinate2D() { X = BottomRight.X, Y = TopLeft.Y }, pPageLayout, pTile.dEndEquationStation.ToString(formatStation), tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner, null);
                stationLabels.Add(sStationFinal);

                GroupElement labelGroup = null;
                GroupElement breaklineGroup = null;
                try
                {
                    labelGroup = pPageLayout.GroupElements(allElements);
                }
                catch (Exception)
                {
                }
                if (symbols.Count > 0)
                {
                    try
                    {
                        pPageLayout.GroupElements(symbols).SetName(aCrossingLayer.BandName + ".Symbols");
                    }
                    catch (Exception)
                    {
                    }
                }
                try
                {
                    breaklineGroup = pPageLayout.GroupElements(separatorsBottom);
                }
                catch (Exception)
                {
                }

                // The label group is anchored at its bottom middle and moved so its center X
                // matches the center of the bottom separators, which centers the label sequence
                // over the true station span.
                Coordinate2D breaklineGroupCenter = breaklineGroup.GetBounds().CenterCoordinate;
                labelGroup.SetAnchor(Anchor.BottomMidPoint);
                labelGroup.SetX(breaklineGroupCenter.X);
                labelGroup.SetAnchor(Anchor.BottomMidPoint);

                GraphicElement pbe7 = null;
                GraphicElement pbe8 = null;
                // Links each top separator to the bottom separator at the same index. The top one
                // becomes its own two points followed by the bottom one's two points, a single
                // line from the label area down to the station position. The bottom element
                // becomes its own two points twice. The pairing relies on both lists being filled
                // in the same from-then-to order for each row.
                for (int i = 0; i <= separatorsTop.Count - 1; i++)
                {
                    pbe7 = (GraphicElement)separatorsTop[i];
                    pbe8 = (GraphicElement)separatorsBottom[i];
                    CIMLineGraphic glE7 = (CIMLineGraphic)pbe7.GetGraphic();
                    CIMLineGraphic glE8 = (CIMLineGraphic)pbe8.GetGraphic();

                    if (glE7 != null & glE8 != null)
                    {
                        List<Coordinate2D> lineT7 = (List<Coordinate2D>)PolylineBuilderEx.CreatePolyline(glE7.Line).Copy2DCoordinatesToList();
                        List<Coordinate2D> lineT8 = (List<Coordinate2D>)PolylineBuilderEx.CreatePolyline(glE8.Line).Copy2DCoordinatesToList();

                        List<Coordinate2D> newE7Line = new List<Coordinate2D>() {
                                        lineT7[0],
                                        lineT7[1],
                                        lineT8[0],
                                        lineT8[1]
                                    };
                        List<Coordinate2D> newE8Line = new List<Coordinate2D>();
                        newE8Line.Add(lineT8[0]);
                        newE8Line.Add(lineT8[1]);
                        newE8Line.Add(lineT8[0]);
                        newE8Line.Add(lineT8[1]);

                        Polyline nE7 = PolylineBuilderEx.CreatePolyline(newE7Line);
                        Polyline nE8 = PolylineBuilderEx.CreatePolyline(newE8Line);

                        glE7.Line = nE7;
                        glE8.Line = nE8;

                        pbe7.SetGraphic(glE7);
                        pbe8.SetGraphic(glE8);
                        pbe7.SetName($"{aCrossingLayer.BandName}.Separator.Linked.From.{i}");
                        pbe8.SetName($"{aCrossingLayer.BandName}.Separator.Linked.To.{i}");
                    }
                }

                // The bottom separator group is deleted once linking is done, since the linked top
                // separators carry the bottom points.
                try
                {
                    pPageLayout.DeleteElement(breaklineGroup);
                }
                catch (Exception)
                {
                }
                try
                {
                    GroupElement stationGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, stationLabels);
                    breaklineGroup.SetVisible(aCrossingLayer.BreakLines);
                    stationGroup.SetVisible(aCrossingLayer.StationLabels);
                }
                catch (Exception)
                {
                }

            }
            catch (Exception ex)
            {
                // A failed row index on an empty table, which .NET reports as "There is no row at
                // position n", is logged as no data for the page; anything else is logged as a
                // drawing error.
                if (ex.Message.Contains("no row at"))
                {
                    Globals.ProgressBox.WriteLine("There is no data for linear event band: " + aCrossingLayer.LayerName + " on page " + pTile.iPage + ".");
                }
                else
                {
                    Globals.ProgressBox.WriteLine("Error Drawing Linear Events Band " + aCrossingLayer.LayerName + ":  " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Draws the band in expanded form. Station labels and description groups are laid out one
        /// after another along the top, regardless of station length, and each row's start is
        /// joined to its true station X near the bottom by a bent break line. The whole label strip
        /// is centered over the band. A single row instead gets the two band edges as break lines,
        /// with begin and end labels at the edges.
        /// </summary>
        public void Decompress(Tile pTile, Layout pPageLayout, Boolean upperCase, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            try
            {
                double dDistanceTransformer = 1;
                if (Units.ToUpper() == "US")
                {
                    dDistanceTransformer = 1;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dDistanceTransformer = 2.54;
                }
                else
                {
                    dDistanceTransformer = 1;
                }
                Envelope ExtentPolygonBand = BandRectangle.GetBounds();

                Coordinate2D BottomLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                Coordinate2D TopLeft = new Coordinate2D(ExtentPolygonBand.XMin + pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                Coordinate2D BottomRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMin);
                Coordinate2D TopRight = new Coordinate2D(ExtentPolygonBand.XMax - pTile.dEngineerMatchLineWidth, ExtentPolygonBand.YMax);
                double dTickSize = 0.10 * 0.125 * dDistanceTransformer;
                double dXOrigin = (BottomRight.X - BottomLeft.X);

                double dLeftX = BottomLeft.X;
                double dRightX = BottomRight.X;
                double dTopX = ExtentPolygonBand.YMax;
                double dBottomX = ExtentPolygonBand.YMin;
                // This starting value is replaced for each row by the point 8.5 percent up the
                // left inner edge.
                double dSeparatorY = ExtentPolygonBand.YMax - dTickSize;

                SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);

                CIMLineSymbol lineSymbolBreakLines = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0, 100), 0.50, SimpleLineStyle.Solid);
                if (BreakLinesSymbol != null)
                {
                    lineSymbolBreakLines = BreakLinesSymbol;
                }

                IList<Element> stationBreakLines = new List<Element>();
                IList<Element> breakLines = new List<Element>();
                IList<Element> specialLabels = new List<Element>();
                IList<Element> stationLabels = new List<Element>();

                double dFromX = BottomLeft.X;
                int iSectionLength = Convert.ToInt32(Math.Round((pTile.dEndStation - pTile.dBeginStation)));

                string sOld = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                string sNew = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                string sOld1 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                System.Data.DataRow[] foundRowsSTART = PolygonsTable.Select(sOld, "Station1 ASC");
                System.Data.DataRow[] foundRows = PolygonsTable.Select(sNew);
                System.Data.DataRow[] foundRowsEND = PolygonsTable.Select(sOld1, "Station1 DESC");

                string sLastText = "";
                double dBeingEqStation = 0;
                double dBeginStation = 0;
                int iPreviousMP = 0;
                int iPreviousPlusFootage = 0;
                bool bCollapsed = aCrossingLayer.MergeMatchingDescriptions;

                dBeginStation = pTile.dBeginStation;
                dBeingEqStation = pTile.dBeginEquationStation;

                string sThisText = "";
                double dRowCount = 0;
                double dPreviousStation = 0;
                System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);
                if (foundRowsSTART != null && foundRowsSTART.Length > 0)
                {
                    DataRow row = foundRowsSTART[0];
                    PopulateDTPolygons(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, "", ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                    dBeginStation = Convert.ToDouble(foundRowsSTART[0]["Station2"]);
                    dBeingEqStation = Convert.ToDouble(foundRowsSTART[0]["EQStation2"]);
                    sLastText = sThisText;
                }

                foreach (System.Data.DataRow drEvent in foundRows)
                {
                    PopulateDTPolygons(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, ref bCollapsed, rightToLeft: rightToLeft);
                    dBeginStation = Convert.ToDouble(drEvent["Station2"]);
                    dBeingEqStation = Convert.ToDouble(drEvent["EQStation2"]);
                    sLastText = sThisText;
                    dRowCount++;
                    if (Convert.ToDouble(drEvent["Station2"]) > Convert.ToDouble(dPreviousStation))
                    {
                        dPreviousStation = Convert.ToDouble(drEvent["Station2"]);
                    }

                    if (dRowCount == foundRows.Length & Math.Round(dPreviousStation) < Math.Round(pTile.dEndStation) & foundRowsEND.Length == 0)
                    {
                        PopulateDTPolygonsLast(ref dt, drEvent, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);
                    }
                }
                if (foundRowsEND != null && foundRowsEND.Length > 0)
                {
                    DataRow row = foundRowsEND[0];
                    PopulateDTPolygonsLast(ref dt, row, pTile, ref iPreviousMP, ref iPreviousPlusFootage, ref dBeginStation, ref dBeingEqStation, dFromX, iSectionLength, dXOrigin, sLastText, ref sThisText, bCollapsed, rightToLeft: rightToLeft);
                    dBeginStation = Convert.ToDouble(row["Station2"]);
                    dBeingEqStation = Convert.ToDouble(row["EQStation2"]);
                }

                if (rightToLeft)
                {
                    dFromX = BottomRight.X;
                }
                if (dt.Rows.Count == 0) { return; }
                dBeginStation = pTile.dBeginStation;
                dBeingEqStation = pTile.dBeginEquationStation;
                string sorter = "FromStation ASC";
                if (rightToLeft)
                {
                    sorter = "ToStation DESC";
                }
                System.Data.DataRow[] foundRowsFinaL = dt.Select("", sorter);
                TextStyle stylePolyDescrip = aCrossingLayer.TextStyle;
                // dLabelX is the running right edge of the label strip; the start label placed
                // below sets its first value.
                double dLabelX = 0.2;
                List<double> DescriptionYMaxes = new List<double>();
                double dCurrentLocationX = 0;
                double dLastLocationX = 0;
                int rowCount = foundRowsFinaL.Length;

                string sBeginStationText = pTile.dBeginEquationStation.ToString(formatStation);
                string sEndStationText = pTile.dEndEquationStation.ToString(formatStation);
                // Right to left, the strip starts with the tile's end equation station and ends
                // with its begin station.
                if (rightToLeft)
                {
                    sBeginStationText = pTile.dEndEquationStation.ToString(formatStation);
                    sEndStationText = pTile.dBeginEquationStation.ToString(formatStation);
                }

                // The start label is created at x -5 and measured. Its width, and its height plus
                // one tick, set the strip spacing and the height of the first break line.
                Coordinate2D startStationCoord = new Coordinate2D(-5, ExtentPolygonBand.YMax - dTickSize);
                Element sStationStart = GlobalFunctions.MakeTextElement(startStationCoord, pPageLayout, sBeginStationText, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, null);

                Envelope stationEnv = sStationStart.GetBounds();
                dLabelX = stationEnv.XMax;
                double sStationStartHeight = stationEnv.Height;
                sStationStartHeight = stationEnv.Height + dTickSize;
                double sStationStartLabelWidth = stationEnv.Width;
                Polyline topLineStart = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dLeftX, dTopX), new Coordinate2D(dRightX, dTopX) });
                double segRatio = 0;
                // segRatio is the band width shared evenly among the rows, the width description
                // lines wrap toward. Example: width 7 and 4 rows give 1.75; a single row gets the
                // whole width.
                if (rowCount > 1)
                {
                    segRatio = topLineStart.Length / rowCount;
                }
                else if (rowCount <= 1)
                {
                    segRatio = topLineStart.Length;
                }

                foreach (System.Data.DataRow drEvent in foundRowsFinaL)
                {
                    if (!(drEvent["AllText"] is System.DBNull))
                    {
                        List<string> descriptions = drEvent["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line).ToList();
                        double dStart = Math.Round(Convert.ToDouble(drEvent["FromStation"]), 4);
                        double dEnd = Math.Round(Convert.ToDouble(drEvent["ToStation"]), 4);
                        double dStartEQ = Math.Round(Convert.ToDouble(drEvent["FromEQStation"]), 4);
                        double dEndEQ = Math.Round(Convert.ToDouble(drEvent["ToEQStation"]), 4);

                        string dStartC = dStartEQ.ToString(formatStation);
                        string dEndC = dEndEQ.ToString(formatStation);

                        if (!rightToLeft)
                        {
                            dCurrentLocationX = dFromX + (dStart - pTile.dBeginStation) / iSectionLength * dXOrigin;
                            dLastLocationX = dFromX + (dEnd - pTile.dBeginStation) / iSectionLength * dXOrigin;
                        }
                        else
                        {
                            dCurrentLocationX = dFromX - (dStart - pTile.dBeginStation) / iSectionLength * dXOrigin;
                            dLastLocationX = dFromX - (dEnd - pTile.dBeginStation) / iSectionLength * dXOrigin;
                        }

                        Envelope stationLabelEnv = null;
                        Element stationLabel = null;
                        // Each row starts with its from-station label just right of the strip,
                        // then a short break line one tick past it, as tall as the strip height so
                        // far.
                        stationLabel = GlobalFunctions.MakeTextElement(new Coordinate2D(dLabelX + dTickSize, ExtentPolygonBand.YMax - dTickSize), pPageLayout, dStartC, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomRightCorner, null);
                        stationLabels.Add(stationLabel);
                        stationLabelEnv = stationLabel.GetBounds(true);
                        dLabelX = stationLabelEnv.XMax;

                        Polyline firstBreakline = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>()
                        {
                            new Coordinate2D(dLabelX + dTickSize, ExtentPolygonBand.YMax),
                            new Coordinate2D(dLabelX + dTickSize, ExtentPolygonBand.YMax - sStationStartHeight)
                        });

                        if (sThisText.Contains("| -From Station To Station-"))
                        {
                            sThisText = sThisText.Replace("| -From Station To Station-", "\n" + dStartC + " To " + dEndC);
                            if (upperCase)
                            {
                                sThisText = sThisText.ToUpper();
                            }
                        }

                        IList<Element> features1 = new List<Element>();
                        TextElement labelDescription = null;
                        Envelope leftBreakLineTextPolygon = null;
                        Envelope descriptionGroupEnvelope = null;
                        GroupElement groupElement = null;
                        bool isFullyVisible = true;

                        foreach (string sThisTS in descriptions)
                        {
                            if (string.IsNullOrEmpty(sThisTS)) continue;
                            string temp = sThisTS;
                            temp.Split(" ");

                            string temp1 = temp;
                            if (string.IsNullOrEmpty(temp1)) continue;

                            double yPosition = 0;
                            // The first line is anchored by its bottom-left corner right of the
                            // station label; later lines are centered under the block, one tick
                            // below its current height.
                            if (leftBreakLineTextPolygon != null)
                            {
                                yPosition = ExtentPolygonBand.YMax - descriptionGroupEnvelope.Height - dTickSize;
                                labelDescription = GlobalFunctions.MakeTextElement(new Coordinate2D(descriptionGroupEnvelope.Center.X, yPosition), pPageLayout, temp, stylePolyDescrip, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null, Anchor.BottomMidPoint, null);
                            }
                            else
                            {
                                yPosition = ExtentPolygonBand.YMax - dTickSize;
                                labelDescription = GlobalFunctions.MakeTextElement(new Coordinate2D(dLabelX + dTickSize, yPosition), pPageLayout, temp, stylePolyDescrip, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null, Anchor.BottomLeftCorner, null);
                            }

                            if (!(drEvent[4].ToString().Length == 0 | drEvent[4] is System.DBNull))
                            {
                                if (drEvent[4].ToString().ToLower().Contains("--frst--") | drEvent[4].ToString().ToLower().Contains("--btwn--") | drEvent[4].ToString().ToLower().Contains("--last--"))
                                {
                                    TextProperties textProps = labelDescription.TextProperties;
                                    textProps.Text = ".";
                                    labelDescription.SetTextProperties(textProps);
                                    labelDescription.SetVisible(false);
                                    isFullyVisible = false;
                                    leftBreakLineTextPolygon = labelDescription.GetBounds();
                                }
                                else
                                {
                                    int iLength = temp1.Length;

                                    if (aCrossingLayer.WordWrap)
                                    {
                                        do
                                        {
                                            temp = WordWrap(temp1, iLength);

                                            TextProperties textProps = labelDescription.TextProperties;
                                            textProps.Text = temp.Trim();
                                            labelDescription.SetTextProperties(textProps);

                                            double textWidth = Math.Round(labelDescription.GetWidth(), 2);
                                            double textHeight = Math.Round(labelDescription.GetHeight(), 2);

                                            // Wrapping aims at segRatio instead of the segment
                                            // width and can go down to a wrap width of 4.
                                            if (textWidth <= segRatio | textHeight >= ExtentPolygonBand.Height)
                                            {
                                                break;
                                            }

                                            iLength--;
                                        } while (iLength > 3);
                                    }
                                }
                                leftBreakLineTextPolygon = labelDescription.GetBounds();

                                features1.Add(labelDescription);
                                if (features1.Count > 1)
                                {
                                    try
                                    {
                                        descriptionGroupEnvelope = descriptionGroupEnvelope.Union(labelDescription.GetBounds());
                                    }
                                    catch (Exception)
                                    {
                                        descriptionGroupEnvelope = leftBreakLineTextPolygon;
                                    }
                                }
                                else if (features1.Count == 1)
                                {
                                    descriptionGroupEnvelope = leftBreakLineTextPolygon;
                                }
                            }
                        }
                        // The row's lines are grouped, and the group's bottom-left corner is moved
                        // one start-label width right of the strip. If no lines were made, the
                        // station label's envelope supplies the height reference.
                        groupElement = ElementFactory.Instance.CreateGroupElement(pPageLayout, features1);
                        groupElement.SetAnchor(Anchor.BottomLeftCorner);
                        groupElement.SetAnchorPoint(new Coordinate2D(dLabelX + sStationStartLabelWidth, (descriptionGroupEnvelope ?? stationLabelEnv).YMax - dTickSize));
                        groupElement.SetX(dLabelX + sStationStartLabelWidth);
                        descriptionGroupEnvelope = groupElement.GetBounds();
                        // sStationStartHeight becomes the group height plus a tick when the group
                        // is taller than the current value, otherwise the station label height
                        // plus a tick. Each row's value goes into DescriptionYMaxes, whose maximum
                        // sets where the connectors bend.
                        if (descriptionGroupEnvelope.Height > sStationStartHeight)
                        {
                            sStationStartHeight = descriptionGroupEnvelope.Height + dTickSize;
                        }
                        else
                        {
                            sStationStartHeight = stationLabelEnv.Height + dTickSize;
                        }
                        DescriptionYMaxes.Add(sStationStartHeight);

                        if (!isFullyVisible)
                        {
                            labelDescription.SetVisible(isFullyVisible);
                        }

                        dLabelX = descriptionGroupEnvelope.XMax;

                        specialLabels.Add(groupElement);
                        // With one row nothing else is drawn in the loop; the single-row branch
                        // after the loop adds the edges.
                        if (rowCount == 1)
                        {
                            break;
                        }

                        // The row's closing tick sits one tick past its labels. The from tick and
                        // closing tick are added as a pair, so stationBreakLines holds two per row
                        // in the same order as breakLines.
                        Polyline lastBreakLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>()
                        {
                            new Coordinate2D(dLabelX + dTickSize, ExtentPolygonBand.YMax),
                            new Coordinate2D(dLabelX + dTickSize, ExtentPolygonBand.YMax - sStationStartHeight)
                        });

                        GraphicElement gFirstBreakLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, firstBreakline, lineSymbolBreakLines, "");
                        stationBreakLines.Add(gFirstBreakLine);
                        GraphicElement gLastBreakLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, lastBreakLine, lineSymbolBreakLines, "");
                        stationBreakLines.Add(gLastBreakLine);

                        Polyline sideLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { BottomLeft, TopLeft });
                        Coordinate2D separatorPoint = GeometryEngine.Instance.QueryPoint(sideLine, SegmentExtensionType.NoExtension, 0.085, AsRatioOrLength.AsRatio).Coordinate2D;
                        dSeparatorY = separatorPoint.Y;

                        // breakLines gets the row's true from and to X as lines from the separator
                        // height to the band bottom, two per row.
                        Polyline pFromLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dCurrentLocationX, dSeparatorY), new Coordinate2D(dCurrentLocationX, ExtentPolygonBand.YMin) });
                        GraphicElement gFromLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pFromLine, lineSymbolBreakLines, "");
                        breakLines.Add(gFromLine);
                        Polyline pToLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { new Coordinate2D(dLastLocationX, dSeparatorY), new Coordinate2D(dLastLocationX, ExtentPolygonBand.YMin) });
                        GraphicElement gToLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pToLine, lineSymbolBreakLines, "");
                        breakLines.Add(gToLine);
                    }
                }

                List<Element> allElements = new List<Element>();
                allElements.AddRange(stationLabels);
                allElements.AddRange(specialLabels);
                allElements.AddRange(stationBreakLines);
                // The strip and its ticks are grouped and anchored at their bottom middle on the
                // center of the band top, which centers the strip over the band.
                GroupElement lablesGroupElement = ElementFactory.Instance.CreateGroupElement(pPageLayout, allElements);
                lablesGroupElement.GetBounds();
                Coordinate2D bandTopCenter = ExtentPolygonBand.CenterCoordinate;
                bandTopCenter.Y = ExtentPolygonBand.YMax;
                lablesGroupElement.SetAnchor(Anchor.BottomMidPoint);
                lablesGroupElement.SetAnchorPoint(bandTopCenter);
                lablesGroupElement.SetX(bandTopCenter.X);
                double maxDescriptionHeight = DescriptionYMaxes.Max();
                IList<Element> finalBreakLines = new List<Element>();

                // With one row, the inner band edges become the break lines. When station labels
                // are on, the old labels are deleted and new begin and end labels are drawn at the
                // left and right inner edges.
                if (rowCount <= 1)
                {
                    try
                    {
                        Polyline leftEdge = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { TopLeft, BottomLeft });
                        Polyline rightEdge = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { TopRight, BottomRight });
                        GraphicElement gLeftEdge = ElementFactory.Instance.CreateGraphicElement(pPageLayout, leftEdge, BreakLinesSymbol, "");
                        GraphicElement gRightEdge = ElementFactory.Instance.CreateGraphicElement(pPageLayout, rightEdge, BreakLinesSymbol, "");
                        finalBreakLines.Add(gLeftEdge);
                        finalBreakLines.Add(gRightEdge);
                        if (aCrossingLayer.StationLabels)
                        {
                            try
                            {
                                pPageLayout.DeleteElements(stationLabels);
                                if (stationLabels.Count > 0)
                                {
                                    stationLabels.RemoveAt(0);
                                    pPageLayout.DeleteElement(sStationStart);
                                }
                                if (sStationStart != null)
                                {
                                    pPageLayout.DeleteElement(sStationStart);
                                }
                            }
                            catch (Exception)
                            {
                            }
                            sStationStart = GlobalFunctions.MakeTextElement(startStationCoord, pPageLayout, sBeginStationText, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, null);
                            Coordinate2D beginCoord = new Coordinate2D(TopLeft.X, ExtentPolygonBand.YMax - dTickSize);
                            sStationStart = GlobalFunctions.MakeTextElement(beginCoord, pPageLayout, sBeginStationText, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner, null);
                            sStationStart.SetAnchorPoint(beginCoord);
                            sStationStart.SetX(beginCoord.X);
                            Coordinate2D endCoord = new Coordinate2D(TopRight.X, ExtentPolygonBand.YMax - dTickSize);
                            Element sStationEnd = GlobalFunctions.MakeTextElement(endCoord, pPageLayout, sEndStationText, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomRightCorner, null);
                            sStationEnd.SetAnchor(Anchor.BottomRightCorner);
                            sStationEnd.SetAnchorPoint(endCoord);
                            sStationEnd.SetX(endCoord.X);
                            stationLabels.Add(sStationStart);
                            stationLabels.Add(sStationEnd);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (rowCount > 1)
                {
                    // Each connector runs down from a strip tick to the strip bottom (the band top
                    // minus the tallest row height). It then slants to the true station X, the
                    // bottom line's height above the band bottom, and drops to the band bottom.
                    // Connectors are drawn for index 0, the last index and even interior indices.
                    // With 3 rows that is 0, 2, 4 and 5 out of 0–5, so an interior row's closing
                    // line gives way to the next row's start.
                    for (int i = 0; i <= breakLines.Count - 1; i++)
                    {
                        try
                        {
                            GraphicElement bE7 = (GraphicElement)stationBreakLines[i];
                            GraphicElement bE8 = (GraphicElement)breakLines[i];
                            double X20 = bE7.GetX();
                            double X28 = bE8.GetX();
                            bE7.GetY();
                            bE8.GetY();
                            double dLength = maxDescriptionHeight;
                            double dBottomHeight = bE8.GetHeight();

                            List<Coordinate2D> Line1 = new List<Coordinate2D>(){
                                    new Coordinate2D(X20, ExtentPolygonBand.YMax),
                                    new Coordinate2D(X20, dTopX - dLength),
                                    new Coordinate2D(X28, dBottomX + dBottomHeight),
                                    new Coordinate2D(X28, ExtentPolygonBand.YMin),
                                };

                            if (i > 0 && i < breakLines.Count - 1)
                            {
                                if (i % 2 == 0)
                                {
                                    Polyline pLine1 = PolylineBuilderEx.CreatePolyline(Line1);
                                    GraphicElement gLine1 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLine1, BreakLinesSymbol, "");
                                    finalBreakLines.Add(gLine1);
                                }
                            }
                            else if (i == 0 || i == breakLines.Count - 1)
                            {
                                Polyline pLine1 = PolylineBuilderEx.CreatePolyline(Line1);
                                GraphicElement gLine1 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLine1, BreakLinesSymbol, "");
                                finalBreakLines.Add(gLine1);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    try
                    {
                        if (stationBreakLines.Count > breakLines.Count)
                        {
                            GraphicElement bE7 = (GraphicElement)stationBreakLines[stationBreakLines.Count - 1];
                            GraphicElement bE8 = (GraphicElement)breakLines[breakLines.Count - 1];
                            double X20 = bE7.GetX();
                            double X28 = bE8.GetX();
                            bE7.GetY();
                            bE8.GetY();
                            double dLength = maxDescriptionHeight;
                            double dBottomHeight = bE8.GetHeight();
                            Polyline pLastLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>()
                            {
                                new Coordinate2D(X20, ExtentPolygonBand.YMax),
                                new Coordinate2D(X20, dTopX - dLength),
                                new Coordinate2D(X28, dBottomX + dBottomHeight),
                                new Coordinate2D(X28, ExtentPolygonBand.YMin)
                            });
                            GraphicElement gLastLine = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pLastLine, BreakLinesSymbol, "");
                            finalBreakLines.Add(gLastLine);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // The end station label goes one tick right of the centered strip.
                        if (aCrossingLayer.StationLabels)
                        {
                            Envelope labelsExtent = lablesGroupElement.GetBounds();
                            Coordinate2D finalCoord = new Coordinate2D(labelsExtent.XMax + dTickSize, ExtentPolygonBand.YMax - dTickSize);
                            TextElement LastFinalStation = GlobalFunctions.MakeTextElement(finalCoord, pPageLayout, sEndStationText, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomRightCorner, null);
                            LastFinalStation.SetAnchor(Anchor.BottomRightCorner);
                            LastFinalStation.SetAnchorPoint(finalCoord);
                            LastFinalStation.SetX(finalCoord.X);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // The straight ticks and station lines are deleted once the connectors stand in
                // for them.
                for (int i = 0; i <= breakLines.Count - 1; i++)
                {
                    try
                    {
                        GraphicElement bE7 = (GraphicElement)stationBreakLines[i];
                        GraphicElement bE8 = (GraphicElement)breakLines[i];
                        pPageLayout.DeleteElement(bE7);
                        pPageLayout.DeleteElement(bE8);
                    }
                    catch (Exception)
                    {
                    }
                }

                try
                {
                    // Three named child groups are built: BandName.Stations, .Breaklines and
                    // .Labels. The labels group is hidden when DrawNoText is set, and the parent
                    // group takes the band and layer name.
                    IList<Element> polyGroupElements = new List<Element>();
                    GroupElement firstStationGroupElement = ElementFactory.Instance.CreateGroupElement(pPageLayout, stationLabels);
                    GroupElement breakLinesGroupElement = ElementFactory.Instance.CreateGroupElement(pPageLayout, finalBreakLines);
                    GroupElement labelsGroupElement = ElementFactory.Instance.CreateGroupElement(pPageLayout, specialLabels);
                    firstStationGroupElement.SetName(aCrossingLayer.BandName + ".Stations");
                    breakLinesGroupElement.SetName(aCrossingLayer.BandName + ".Breaklines");
                    labelsGroupElement.SetName(aCrossingLayer.BandName + ".Labels");
                    firstStationGroupElement.SetVisible(aCrossingLayer.StationLabels);
                    breakLinesGroupElement.SetVisible(aCrossingLayer.BreakLines);
                    labelsGroupElement.SetVisible(!aCrossingLayer.DrawNoText);
                    polyGroupElements.Add(firstStationGroupElement);
                    polyGroupElements.Add(breakLinesGroupElement);
                    polyGroupElements.Add(labelsGroupElement);
                    GroupElement polyGroup = ElementFactory.Instance.CreateGroupElement(pPageLayout, polyGroupElements);
                    polyGroup.SetName(BandRectangle.Name + "." + aCrossingLayer.LayerName);
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"(1) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {ex.Message}");
                }
            }
            catch (Exception ex)
            {
                // As in Compress, a failed row index on an empty table is logged as no data for
                // the page.
                if (ex.Message.Contains("no row at"))
                {
                    Globals.ProgressBox.WriteLine($"There is no data for polygon band: {aCrossingLayer.LayerName} on page {pTile.iPage}:  {ex.Message}");
                }
                else
                {
                    Globals.ProgressBox.WriteLine("Error Drawing Polygon Band " + aCrossingLayer.LayerName + ":  " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Adds one source row to the working table, clipped to the tile. First it adds a --btwn--
        /// gap row from the previous end when the row starts later, then the row itself with page X
        /// positions. If the description matches the previous one and the row starts at or before
        /// the previous end, the previous table row is removed and the new row takes over its start
        /// values. Rows that start past the tile end add nothing.
        /// </summary>
        private void PopulateDTPolygons(ref System.Data.DataTable dt, System.Data.DataRow drWetLocation, Tile pTile, ref int iPreviousBeginMP, ref int iPreviousBeginPlusFootage, ref double dPreviousStation2, ref double dPreviousEQStation2, double dCurrentX, double iLineLength, double dWidth, string sPreviousText, ref string sThisText, ref bool bCollapsed, bool rightToLeft)
        {
            try
            {
                // The description column is Wetlands.Description, or Description1 when only that
                // exists. With neither column, the lookup below throws and the catch logs it
                // without adding a row.
                string wlDescriptionFieldName = "Wetlands.Description";
                if (drWetLocation.Table.Columns.IndexOf("Wetlands.Description") > -1)
                {
                    wlDescriptionFieldName = "Wetlands.Description";
                }
                else if (drWetLocation.Table.Columns.IndexOf("Description1") > -1)
                {
                    wlDescriptionFieldName = "Description1";
                }
                double dFromXa = 0;
                double dToXa = 0;

                double dPreviousX = 0;
                double newToX = 0;

                double dBegin = Convert.ToDouble(drWetLocation["Station1"]);
                double dEnd = Convert.ToDouble(drWetLocation["Station2"]);
                double dEqBegin = Convert.ToDouble(drWetLocation["EQStation1"]);
                double dEqEnd = Convert.ToDouble(drWetLocation["EQStation2"]);

                string sDescription = drWetLocation[wlDescriptionFieldName].ToString();
                int iLastMP = 0;
                int iBeginMP = 0;
                int iLastPlusFootage = 0;
                int iBeginPlusFootage = 0;
                // Clipping example for tile 1000–2000: a row 900–1100 becomes 1000–1100, a row
                // 1900–2100 becomes 1900–2000, and a row starting at 2050 is skipped.
                if (dBegin > pTile.dEndStation)
                {
                    return;
                }
                else if (dBegin < pTile.dBeginStation)
                {
                    dBegin = pTile.dBeginStation;
                }
                if (dEnd > pTile.dEndStation)
                {
                    dEnd = pTile.dEndStation;
                }

                DataRow drPrevious = dt.NewRow();
                // The gap test uses rounded stations. A previous end of 1300 and a start of 1500
                // add a --btwn-- row for 1300–1500, while a start of 1300.4 rounds to 1300 and
                // adds none.
                if (Math.Round(dBegin) > Math.Round(dPreviousStation2))
                {
                    if (rightToLeft)
                    {
                        // X maps stations across the width as dCurrentX plus or minus (station -
                        // tile begin) / tile length × width, with minus for right to left.
                        dPreviousX = dCurrentX - (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        newToX = dCurrentX - (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    else
                    {
                        dPreviousX = dCurrentX + (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        newToX = dCurrentX + (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                    }

                    // A gap row stores the previous end equation station and the carried milepost
                    // values, with DrawFromToStation 0 and ORDERBYME set to this row's start.
                    drPrevious[2] = dPreviousX;
                    drPrevious[3] = newToX;
                    drPrevious[4] = "--btwn--";
                    drPrevious[5] = dPreviousStation2;
                    drPrevious[6] = dBegin;

                    drPrevious[7] = dPreviousEQStation2;
                    drPrevious[8] = dEqBegin;

                    if (!double.IsNaN(iPreviousBeginMP))
                    {
                        drPrevious[9] = iPreviousBeginMP;
                    }
                    if (!double.IsNaN(iLastMP))
                    {
                        drPrevious[10] = iLastMP;
                    }

                    if (!double.IsNaN(iPreviousBeginPlusFootage))
                    {
                        drPrevious[12] = iPreviousBeginPlusFootage;
                    }
                    if (!double.IsNaN(iLastPlusFootage))
                    {
                        drPrevious[13] = iLastPlusFootage;
                    }
                    drPrevious[14] = Convert.ToInt32(false);
                    drPrevious[15] = dBegin;
                    dt.Rows.Add(drPrevious);
                }

                if (rightToLeft)
                {
                    dFromXa = dCurrentX - (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                    dToXa = dCurrentX - (dEnd - pTile.dBeginStation) / iLineLength * dWidth;
                }
                else
                {
                    dFromXa = dCurrentX + (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                    dToXa = dCurrentX + (dEnd - pTile.dBeginStation) / iLineLength * dWidth;
                }

                bool bOutputFromToStationAtThisPosition = false;

                if (!(drWetLocation[wlDescriptionFieldName] is System.DBNull))
                {
                    sDescription = drWetLocation[wlDescriptionFieldName].ToString();
                }
                // A description containing the From Station To Station marker has it removed and
                // gets DrawFromToStation 1.
                if (sDescription.Contains("| -From Station To Station-"))
                {
                    sDescription = sDescription.Replace("| -From Station To Station-", "");
                    bOutputFromToStationAtThisPosition = true;
                }

                // sThisText returns the cleaned description, which the caller passes back as the
                // previous text for the next row.
                sThisText = sDescription;

                DataRow dr;
                // Merge example: with a previous row 1100–1300 A and this row 1300–1600 A, the
                // 1100–1300 row is removed and a single 1100–1600 row with the earlier FromX and
                // FromEQStation is added. The gap test and the merge test exclude each other, so
                // the row removed is never a gap row from this call.
                if (sDescription == sPreviousText && Math.Round(dBegin) <= Math.Round(dPreviousStation2))
                {
                    if (dt.Rows.Count > 0)
                    {
                        DataRow drtemp = dt.Rows[dt.Rows.Count - 1];
                        dFromXa = Convert.ToDouble(drtemp[2]);
                        dBegin = Convert.ToDouble(drtemp[5]);
                        dEqBegin = Convert.ToDouble(drtemp[7]);
                        iLastMP = Convert.ToInt32(drtemp[9]);
                        iLastPlusFootage = Convert.ToInt32(drtemp[12]);
                        dt.Rows.Remove(drtemp);

                        iPreviousBeginMP = iLastMP;
                        iPreviousBeginPlusFootage = iLastPlusFootage;

                        bCollapsed = true;
                    }
                }
                else
                {
                    bCollapsed = false;
                }
                // Columns by index: 2 FromX, 3 ToX, 4 AllText, 5 FromStation, 6 ToStation, 7
                // FromEQStation, 8 ToEQStation, 9 and 10 milepost values, 11 CatNum, 12 and 13
                // plus footage, 14 DrawFromToStation, 15 ORDERBYME.
                dr = dt.NewRow();
                dr[2] = dFromXa;
                dr[3] = dToXa;
                dr[4] = sDescription;
                dr[5] = dBegin;
                dr[6] = dEnd;

                dr[7] = dEqBegin;
                dr[8] = dEqEnd;

                if (!double.IsNaN(iLastMP))
                {
                    dr[9] = iLastMP;
                }
                if (!double.IsNaN(iBeginMP))
                {
                    dr[10] = iBeginMP;
                }

                if (!double.IsNaN(iLastPlusFootage))
                {
                    dr[12] = iLastPlusFootage;
                }
                if (!double.IsNaN(iBeginPlusFootage))
                {
                    dr[13] = iBeginPlusFootage;
                }

                dr[14] = Convert.ToInt32(bOutputFromToStationAtThisPosition);
                dr[15] = dBegin;

                try
                {
                    // CatNum is copied only when the source has that column and a value; errors
                    // here are ignored, so the row is still added.
                    if (drWetLocation.Table.Columns.IndexOf("CatNum") > -1)
                    {
                        if (!(drWetLocation["CatNum"] is System.DBNull))
                        {
                            dr[11] = drWetLocation["CatNum"];
                        }
                    }
                }
                catch (Exception)
                {
                }

                dt.Rows.Add(dr);
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("There was an error reading from the table WetLocation: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the last row of a tile the same way as PopulateDTPolygons, then completes the tile.
        /// If the row ends before the tile end at one decimal, a --last-- filler row runs from its
        /// end to the tile end. Otherwise the row itself is stretched to the tile end and takes the
        /// tile's end equation station, milepost and plus footage. bCollapsed is only read here.
        /// </summary>
        private void PopulateDTPolygonsLast(ref System.Data.DataTable dt, System.Data.DataRow drWetLocation, Tile pTile, ref int iPreviousMP, ref int iPreviousPlusFootage, ref double dPreviousStation2, ref double dPreviousEQStation2, double dCurrentX, int iLineLength, double dWidth, string sLastText, ref string sThisText, bool bCollapsed, bool rightToLeft)
        {
            try
            {
                string wlDescriptionFieldName = "Wetlands.Description";
                if (drWetLocation.Table.Columns.IndexOf("Wetlands.Description") > -1)
                {
                    wlDescriptionFieldName = "Wetlands.Description";
                }
                else if (drWetLocation.Table.Columns.IndexOf("Description1") > -1)
                {
                    wlDescriptionFieldName = "Description1";
                }
                double dFromXa = 0;
                double dToXa = 0;
                double dPreviousX = 0;
                double newToX = 0;

                double dBegin = Convert.ToDouble(drWetLocation["Station1"]);
                double dEnd = Convert.ToDouble(drWetLocation["Station2"]);
                double dEqBegin = Convert.ToDouble(drWetLocation["EQStation1"]);
                double dEqEnd = Convert.ToDouble(drWetLocation["EQStation2"]);
                string sDescription = drWetLocation[wlDescriptionFieldName].ToString();
                int iLastMP = 0;
                int iBeginMP = 0;
                int iLastPlusFootage = 0;
                int iBeginPlusFootage = 0;

                DataRow drPrevious = dt.NewRow();
                if (dBegin > pTile.dEndStation)
                {
                    return;
                }
                else if (dBegin < pTile.dBeginStation)
                {
                    dBegin = pTile.dBeginStation;
                }
                if (dEnd > pTile.dEndStation)
                {
                    dEnd = pTile.dEndStation;
                }

                if (Convert.ToInt32(Math.Round(dBegin)) > Convert.ToInt32(Math.Round(dPreviousStation2)))
                {
                    if (rightToLeft)
                    {
                        dPreviousX = dCurrentX - (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        newToX = dCurrentX - (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    else
                    {
                        newToX = dCurrentX + (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                        dPreviousX = dCurrentX + (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    drPrevious[2] = dPreviousX;
                    drPrevious[3] = newToX;
                    drPrevious[4] = "--btwn--";
                    drPrevious[5] = dPreviousStation2;
                    drPrevious[6] = dBegin;

                    drPrevious[7] = dPreviousEQStation2;
                    drPrevious[8] = dEqBegin;

                    if (!double.IsNaN(iPreviousMP))
                    {
                        drPrevious[9] = iPreviousMP;
                    }
                    if (!double.IsNaN(iLastMP))
                    {
                        drPrevious[10] = iLastMP;
                    }

                    if (!double.IsNaN(iPreviousPlusFootage))
                    {
                        drPrevious[12] = iPreviousPlusFootage;
                    }
                    if (!double.IsNaN(iLastPlusFootage))
                    {
                        drPrevious[13] = iLastPlusFootage;
                    }
                    drPrevious[14] = Convert.ToInt32(false);
                    drPrevious[15] = dBegin;
                    dt.Rows.Add(drPrevious);
                }
                if (rightToLeft)
                {
                    dFromXa = dCurrentX - (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                    dToXa = dCurrentX - (dEnd - pTile.dBeginStation) / iLineLength * dWidth;
                }
                else
                {
                    dToXa = dCurrentX + (dEnd - pTile.dBeginStation) / iLineLength * dWidth;
                    dFromXa = dCurrentX + (dBegin - pTile.dBeginStation) / iLineLength * dWidth;
                }

                bool bOutputFromToStationAtThisPosition = false;

                if (!(drWetLocation[wlDescriptionFieldName] is System.DBNull))
                {
                    sDescription = drWetLocation[wlDescriptionFieldName].ToString();
                }
                if (sDescription.Contains("| -From Station To Station-"))
                {
                    sDescription = sDescription.Replace("| -From Station To Station-", "");
                    bOutputFromToStationAtThisPosition = true;
                }

                sThisText = sDescription;

                if (sDescription == sLastText && Math.Round(dBegin) <= Math.Round(dPreviousStation2))
                {
                    if (dt.Rows.Count > 0)
                    {
                        DataRow drtemp = dt.Rows[dt.Rows.Count - 1];
                        dFromXa = Convert.ToDouble(drtemp[2]);
                        dBegin = Convert.ToDouble(drtemp[5]);
                        dEqBegin = Convert.ToDouble(drtemp[7]);

                        iLastMP = Convert.ToInt32(drtemp[9]);
                        iLastPlusFootage = Convert.ToInt32(drtemp[12]);

                        // When the previous call merged rows, the merged row takes its start
                        // equation station and milepost values from the running previous end
                        // instead of from the removed row.
                        if (bCollapsed == true)
                        {
                            dEqBegin = dPreviousEQStation2;
                            iLastMP = iPreviousMP;
                            iLastPlusFootage = iPreviousPlusFootage;
                        }

                        dt.Rows.Remove(drtemp);
                    }
                }
                DataRow dr = dt.NewRow();
                dr[2] = dFromXa;
                dr[3] = dToXa;
                dr[4] = sDescription;
                dr[5] = dBegin;
                dr[6] = dEnd;
                dr[7] = dEqBegin;
                dr[8] = dEqEnd;

                if (!double.IsNaN(iLastMP))
                {
                    dr[9] = iLastMP;
                }

                if (!double.IsNaN(iBeginMP))
                {
                    dr[10] = iBeginMP;
                }

                if (!double.IsNaN(iLastPlusFootage))
                {
                    dr[12] = iLastPlusFootage;
                }
                if (!double.IsNaN(iBeginPlusFootage))
                {
                    dr[13] = iBeginPlusFootage;
                }

                dr[14] = Convert.ToInt32(bOutputFromToStationAtThisPosition);
                dr[15] = dBegin;

                try
                {
                    if (drWetLocation.Table.Columns.IndexOf("CatNum") > -1)
                    {
                        if (!(drWetLocation["CatNum"] is System.DBNull))
                        {
                            dr[11] = drWetLocation["CatNum"];
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Example with tile end 2000: a row ending at 1800 gets a filler for 1800–2000,
                // while one ending at 1999.96 rounds to 2000.0 and is stretched instead. The
                // filler's ORDERBYME is the source row's Station1 plus 0.1, so ordering by that
                // column puts it just after the row it follows.
                if (Math.Round(dEnd, 1) < Math.Round(pTile.dEndStation, 1))
                {
                    double dFromXa1 = 0;
                    double dToXa1 = 0;

                    DataRow drFinal = dt.NewRow();
                    if (rightToLeft)
                    {
                        dFromXa1 = dCurrentX - (dEnd - pTile.dBeginStation) / iLineLength * dWidth;
                        dToXa1 = dCurrentX - (pTile.dEndStation - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    else
                    {
                        dToXa1 = dCurrentX + (pTile.dEndStation - pTile.dBeginStation) / iLineLength * dWidth;
                        dFromXa1 = dCurrentX + (dEnd - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    drFinal[2] = dFromXa1;
                    drFinal[3] = dToXa1;
                    drFinal[4] = "--last--";
                    drFinal[5] = dEnd;
                    drFinal[6] = pTile.dEndStation;
                    drFinal[7] = dEqEnd;
                    drFinal[8] = pTile.dEndEquationStation;

                    if (!double.IsNaN(iBeginMP))
                    {
                        drFinal[9] = iBeginMP;
                    }
                    if (!double.IsNaN(pTile.iEndMP))
                    {
                        drFinal[10] = pTile.iEndMP;
                    }

                    if (!double.IsNaN(iBeginPlusFootage))
                    {
                        drFinal[12] = iBeginPlusFootage;
                    }
                    if (!double.IsNaN(pTile.dEndPlusFootage))
                    {
                        drFinal[13] = pTile.dEndPlusFootage;
                    }

                    drFinal[14] = Convert.ToInt32(false);
                    drFinal[15] = Convert.ToDouble(drWetLocation["Station1"]) + .1;
                    dt.Rows.Add(dr);
                    dt.Rows.Add(drFinal);
                }
                else
                {
                    dr[6] = pTile.dEndStation;
                    dr[8] = pTile.dEndEquationStation;

                    if (!double.IsNaN(pTile.iEndMP))
                    {
                        dr[10] = pTile.iEndMP;
                    }

                    if (!double.IsNaN(pTile.dEndPlusFootage))
                    {
                        dr[13] = pTile.dEndPlusFootage;
                    }

                    // In the stretched case ORDERBYME is the unclipped Station1 of the source row.
                    dr[15] = drWetLocation["Station1"];
                    dt.Rows.Add(dr);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("There was an error reading from the table WetLocation: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the outline color for a category. A simple renderer gives the outline of its one
        /// polygon symbol. A unique value renderer on exactly one field gives the outline of the
        /// first class in its first group whose first value equals the category text exactly. Every
        /// other case, including a null layer, a non-polygon symbol or no matching class, gives the
        /// black fallback.
        /// </summary>
        private CIMColor GetLineSymbolFromCatField(FeatureLayer flayer, string sUniqueCatName)
        {
            try
            {
                CIMRenderer renderer = flayer.GetRenderer();
                if (renderer is CIMSimpleRenderer simpleRenderer)
                {
                    return ((CIMPolygonSymbol)simpleRenderer.Symbol.Symbol).GetOutlineColor();
                }
                if (renderer is CIMUniqueValueRenderer)
                {
                    CIMUniqueValueRenderer uniqueValueRenderer = (CIMUniqueValueRenderer)flayer.GetRenderer();

                    // Only single-field renderers are searched; a renderer keyed on several fields
                    // returns the fallback at once.
                    if (uniqueValueRenderer.Fields.Count() == 1)
                    {
                        foreach (CIMUniqueValueClass item in uniqueValueRenderer.Groups[0].Classes)
                        {
                            if (item.Values[0].FieldValues[0] == sUniqueCatName)
                            {
                                CIMPolygonSymbol polySym = (CIMPolygonSymbol)item.Symbol.Symbol;
                                if (polySym != null)
                                {
                                    return polySym.GetOutlineColor();
                                }
                                return CIMColor.CreateRGBColor(0, 0, 0, 100);
                            }
                        }
                    }
                    else
                    {
                        return CIMColor.CreateRGBColor(0, 0, 0, 100);
                    }
                }
            }
            catch (Exception)
            {
                return CIMColor.CreateRGBColor(0, 0, 0, 100);
            }
            return CIMColor.CreateRGBColor(0, 0, 0, 100);
        }

        /// <summary>
        /// Builds the empty working table named after the layer, with sixteen columns that the
        /// other methods address by index. Columns 2 and 3 hold X positions, 4 the description
        /// text, 5 to 8 the stations, 11 CatNum, 14 a 0 or 1 flag and 15 an ordering value. Adding,
        /// removing or reordering columns shifts those indexes.
        /// </summary>
        private System.Data.DataTable MakeDT(string sName)
        {
            System.Data.DataTable ts = new System.Data.DataTable(sName);

            DataColumn dc1 = new DataColumn();
            dc1.ColumnName = "FromStationFormatted";
            dc1.DataType = System.Type.GetType("System.String");
            dc1.ReadOnly = false;
            ts.Columns.Add(dc1);

            DataColumn dc2 = new DataColumn();
            dc2.ColumnName = "ToStationFormatted";
            dc2.DataType = System.Type.GetType("System.String");
            dc2.ReadOnly = false;
            ts.Columns.Add(dc2);

            DataColumn dc3 = new DataColumn();
            dc3.ColumnName = "FromX";
            dc3.DataType = System.Type.GetType("System.Double");
            dc3.ReadOnly = false;
            ts.Columns.Add(dc3);

            DataColumn dc4 = new DataColumn();
            dc4.ColumnName = "ToX";
            dc4.DataType = System.Type.GetType("System.Double");
            dc4.ReadOnly = false;
            ts.Columns.Add(dc4);

            DataColumn dc5 = new DataColumn();
            dc5.ColumnName = "AllText";
            dc5.DataType = System.Type.GetType("System.String");
            dc5.ReadOnly = false;
            ts.Columns.Add(dc5);

            DataColumn dc6 = new DataColumn();
            dc6.ColumnName = "FromStation";
            dc6.DataType = System.Type.GetType("System.Double");
            dc6.ReadOnly = false;
            ts.Columns.Add(dc6);

            DataColumn dc7 = new DataColumn();
            dc7.ColumnName = "ToStation";
            dc7.DataType = System.Type.GetType("System.Double");
            dc7.ReadOnly = false;
            ts.Columns.Add(dc7);

            DataColumn dc8 = new DataColumn();
            dc8.ColumnName = "FromEQStation";
            dc8.DataType = System.Type.GetType("System.Double");
            dc8.ReadOnly = false;
            ts.Columns.Add(dc8);

            DataColumn dc9 = new DataColumn();
            dc9.ColumnName = "ToEQStation";
            dc9.DataType = System.Type.GetType("System.Double");
            dc9.ReadOnly = false;
            ts.Columns.Add(dc9);

            DataColumn dc10 = new DataColumn();
            dc10.ColumnName = "FromMPlocation";
            dc10.DataType = System.Type.GetType("System.Int32");
            dc10.ReadOnly = false;
            ts.Columns.Add(dc10);

            DataColumn dc11 = new DataColumn();
            dc11.ColumnName = "ToMPlocation";
            dc11.DataType = System.Type.GetType("System.Int32");
            dc11.ReadOnly = false;
            ts.Columns.Add(dc11);

            DataColumn dc12 = new DataColumn();
            dc12.ColumnName = "CatNum";
            dc12.DataType = System.Type.GetType("System.String");
            dc12.ReadOnly = false;
            ts.Columns.Add(dc12);

            DataColumn dc13 = new DataColumn();
            dc13.ColumnName = "BeginPlusFootage";
            dc13.DataType = System.Type.GetType("System.Int32");
            dc13.ReadOnly = false;
            ts.Columns.Add(dc13);

            DataColumn dc14 = new DataColumn();
            dc14.ColumnName = "EndPlusFootage";
            dc14.DataType = System.Type.GetType("System.Int32");
            dc14.ReadOnly = false;
            ts.Columns.Add(dc14);

            DataColumn dc15 = new DataColumn();
            dc15.ColumnName = "DrawFromToStation";
            dc15.DataType = System.Type.GetType("System.Int32");
            dc15.ReadOnly = false;
            ts.Columns.Add(dc15);

            // ORDERBYME holds a row's start station, or the following row's start plus 0.1 for a
            // --last-- filler.
            DataColumn dc16 = new DataColumn();
            dc16.ColumnName = "ORDERBYME";
            dc16.DataType = System.Type.GetType("System.Double");
            dc16.ReadOnly = false;
            ts.Columns.Add(dc16);

            return ts;
        }

        /// <summary>
        /// Breaks text into lines of about dChars characters. From each position dChars past the
        /// last break it finds the next space and breaks there, so lines can run longer than dChars
        /// but words are never split. Example: "RIVER CROSSING AREA" with 6 gives "RIVER CROSSING"
        /// and " AREA"; with 3 it gives "RIVER", " CROSSING" and " AREA". Text no longer than
        /// dChars, or with no space after the first dChars characters, comes back unchanged.
        /// </summary>
        private string WordWrap(string sText, int dChars)
        {
            int iChars = dChars;
            string sWordLine = "";
            string sOutputStr;
            string sRemain = sText;
            int iRetHold = 0;
            int j = iChars;

            while (j < sRemain.Length)
            {
                int iPreviousHold = iRetHold;
                // The search starts at j, so earlier spaces are ignored; with no further space,
                // the last break is kept and the loop stops.
                iRetHold = sRemain.IndexOf(" ", j, System.StringComparison.Ordinal);
                if (iRetHold == -1)
                {
                    iRetHold = iPreviousHold;
                    break;
                }

                // The piece since the previous break is the last iRetHold - iPreviousHold
                // characters before the space; after the first break it begins with that space.
                string sRep = sRemain.Substring(0, iRetHold);
                int iWordLength = iRetHold - iPreviousHold;
                sOutputStr = sRep.Substring(sRep.Length - iWordLength);
                sWordLine += sOutputStr;

                if (!sWordLine.EndsWith("\n"))
                {
                    sWordLine += "\n";
                }
                j = iRetHold + iChars;
            }
            // The remainder from the last break, including its leading space, ends the result.
            sOutputStr = sRemain.Substring(iRetHold);
            sWordLine += sOutputStr;
            return sWordLine;
        }
    }
}
