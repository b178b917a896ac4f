/*
 * Lays out a linear-event band on a page layout: rows of PolygonsTable whose Station1 to Station2
 * ranges overlap a tile's station range become stacked text labels, separator lines, rotated
 * station numbers and symbol fills inside BandRectangle. Every drawing method first splits
 * PolygonsTable into rows straddling the tile begin, rows wholly inside and rows straddling the
 * tile end. It feeds them in that order through PopulateDTPolygons and PopulateDTPolygonsLast,
 * which fill a working table from MakeDT with gap rows, filler rows and merged runs of equal text.
 * DrawLinearEventsBand_RTL and _LTR then draw each working row at its own page position, moving
 * labels that do not fit beside their separator with a dog leg. Compress and Decompress instead
 * pack all labels end to end along the top of the band and join their separators to separators
 * standing at the true row edges. All four methods read the properties but never write them, so
 * the properties must be set before any call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using Element = ArcGIS.Desktop.Layouts.Element;
using HorizontalAlignment = ArcGIS.Core.CIM.HorizontalAlignment;
using VerticalAlignment = ArcGIS.Core.CIM.VerticalAlignment;


namespace LightningNexGen
{
    /// <summary>
    /// One instance can draw successive tiles: the drawing methods keep every per-tile value in
    /// locals and only read the properties below, so changing a property between calls changes the
    /// next band only.
    /// </summary>
    public class LinearEventBandGeneration
    {
        #region properties
        /// <summary>
        /// Band frame on the layout. Its unrotated bounds, inset horizontally on both sides by the
        /// tile's dEngineerMatchLineWidth, give the strip that stations are mapped onto. The two
        /// in-place methods do nothing when it is null; Compress and Decompress read it inside
        /// their try, so a null frame ends in their catch.
        /// </summary>
        public Element BandRectangle { get; set; }
        /// <summary>
        /// Read only by Compress: when true each label line is created rotated 90 degrees with its
        /// initial point at the band bottom, although the text graphic's shape is then reset to a
        /// point on the band top.
        /// </summary>
        public bool bRotateVertically { get; set; }

        public Polyline pRouteLine { get; set; }
        
        /// <summary>
        /// Datatable of dt_WETLOCATION that has been filtered for Wetlands only
        /// </summary>
        public System.Data.DataTable PolygonsTable { get; set; }
        /// <summary>
        /// Source of most band settings: the layer name used for map lookup and element names,
        /// TextStyle for descriptions, WordWrap, DogLegs, LabelLocation and SymbolLineLocation
        /// (used as percentages of the strip height in most paths), StationLabels, BreakLines,
        /// DrawNoText, ColorizeBreaklines and MergeMatchingDescriptions.
        /// </summary>
        public CrossingLayer aCrossingLayer { get; set; }
        /// <summary>
        /// Style for the rotated station numbers; descriptions use aCrossingLayer.TextStyle
        /// instead, so the two kinds of text can be styled apart.
        /// </summary>
        public TextStyle tsStationsTextStyle { get; set; }
        /// <summary>
        /// Searched by layer name so fills can reuse that layer's renderer symbols; when the name
        /// is not found the methods fall back to linesym.
        /// </summary>
        public ArcGIS.Desktop.Mapping.Map map { get; set; }

        /// <summary>
        /// Compared after ToUpper, so case does not matter: "METRIC" gives a multiplier of 2.54,
        /// while "US" or any other value gives 1. The multiplier only scales the 0.0125 band
        /// offset, e.g. 0.0125 for US and 0.03175 for METRIC.
        /// </summary>
        public string Units { get; set; } = "US";
        /// <summary>
        /// Read only by Compress: when set and all four MP and plus-footage columns of a row are
        /// non-null, station texts become MP plus footage padded to four digits, e.g. MP 12 and
        /// footage 345 give "12+0345".
        /// </summary>
        public bool bMilePosts { get; set; }
        public int iHorizontalAlignmentStations { get; set; }
        /// <summary>
        /// Line symbol for the per-row separators in the two in-place methods, and the fill symbol
        /// used when the map has no layer named after aCrossingLayer.
        /// </summary>
        public CIMSymbol linesym { get; set; }

        /// <summary>
        /// When set, replaces the default 0.5-point black line for borders and separators. It is
        /// also the symbol for the coloured copy of the last break line and for the joined
        /// separators and borders drawn by Decompress.
        /// </summary>
        public CIMLineSymbol BreakLinesSymbol { get; set; }

        #endregion
        #region DrawLinearEvents

        /// <summary>
        /// DRAW LINEAR EVENTS BAND RIGHT TO LEFT
        /// </summary>
        /// <param name="pTile"></param>
        /// <param name="pPageLayout"></param>
        /// <param name="bWidthAtBottom"></param>
        /// <param name="bDisplayRoddage"></param>
        /// <param name="decplaces"></param>
        /// <param name="upperCase"></param>
        /// <param name="bWordWrap"></param>
        /// <param name="sUnits"></param>
        /// <param name="bUseSlopeAsDistance"></param>
        public void DrawLinearEventsBand_RTL(Tile pTile, Layout pPageLayout, bool bWidthAtBottom, bool bDisplayRoddage, int decplaces, bool upperCase, bool bWordWrap, bool bWetlandsDoglegs, string sUnits, bool bUseSlopeAsDistance, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            
            //find corresponding XX tile band rectangle by band name
            if (BandRectangle != null)
            {
                // Any failure while mapping or drawing is caught at the end and written to the
                // progress box tagged (2), so exceptions never leave this method; only dog-leg
                // failures use a message box.
                try
                {
                    double dUnitMultiplier = 1;
                    // A null Units throws on ToUpper and lands in the outer catch; otherwise the
                    // multiplier only feeds dBandOffset below.
                    if (Units.ToUpper() == "US")
                    {
                        dUnitMultiplier = 1;
                    }
                    else if (Units.ToUpper() == "METRIC")
                    {
                        dUnitMultiplier = 2.54;
                    }
                    else
                    {
                        dUnitMultiplier = 1;
                    }
                    // Bounds are read unrotated. The three corners inset the band by the
                    // match-line width on each side, e.g. band X 1 to 10 with width 0.5 gives a
                    // strip from 1.5 to 9.5, 8 units wide.
                    Envelope envBand = BandRectangle.GetBounds(false);
                    Coordinate2D pDefaultTileLinearLowerLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMin);
                    Coordinate2D pDefaultTileLinearLowerRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMin);
                    Coordinate2D pDefaultTileLinearUpperRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMax);


                    const double cmOffset = 0.0125;
                    // Small gap kept between texts and band edges and between labels and dog legs:
                    // 0.0125 page units for US units, 0.03175 for METRIC.
                    double dBandOffset = cmOffset * dUnitMultiplier;
                    // Left-most X reached by a dog leg so far. It stays 0 when no dog leg is
                    // drawn, and the end-station placement after the loop compares it with the
                    // inset left edge.
                    double dLastDogLegX = 0;

                    SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);
                    // Default border line, black and 0.5 points wide, replaced by BreakLinesSymbol
                    // whenever that property is set.
                    CIMLineSymbol lsBlackLine = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0), 0.50);
                    if (BreakLinesSymbol != null)
                    {
                        lsBlackLine = BreakLinesSymbol;
                    }

                    string sCategoryNumber = "";
                    ArcGIS.Desktop.Mapping.FeatureLayer flayer = null;
                    // Null when the map holds no layer with this name; fills then use linesym with
                    // SymbolLineLocation as a raw Y.
                    flayer = GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);

                    // Element lists filled during the row loop; breaks, stations and mile posts
                    // are grouped after it, while fill elements are only collected in geFill.
                    IList<Element> geBreaks = new List<Element>();
                    IList<Element> geStations = new List<Element>();
                    IList<Element> geMilePosts = new List<Element>();
                    IList<Element> geFill = new List<Element>();


                    // In right-to-left order the tile begins at the right, so the first break line
                    // is the inset right edge, drawn top to bottom.
                    Polyline borderPolyline = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pDefaultTileLinearUpperRight, pDefaultTileLinearLowerRight });
                    var borderElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, borderPolyline, lsBlackLine);
                    geBreaks.Add(borderElement);

                    // Strip size in page units; station offsets are scaled by dStationsWidth
                    // divided by the tile length to get X.
                    double dStationsWidth = pDefaultTileLinearLowerRight.X - pDefaultTileLinearLowerLeft.X;
                    double dStationsHeight = pDefaultTileLinearUpperRight.Y - pDefaultTileLinearLowerLeft.Y;
                    var dMaxY = envBand.YMax;
                    var dMinY = envBand.YMin;
                    // Top of the band, used as the Y reference for the rotated station texts.
                    var totStationsHeight = envBand.YMax;

                    // make datatable for text lines
                    System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);

                    // Tile length in station units, rounded to an int, e.g. 1000 for stations 1000
                    // to 2000. Every X mapping divides by it, so a tile that rounds to zero length
                    // produces infinite or NaN X values.
                    int iLineLength = Convert.ToInt32(Math.Round(pTile.dEndStation - pTile.dBeginStation));
                    // In right-to-left order X is measured leftward from the inset right edge, so
                    // that edge is the origin passed to the table-filling methods.
                    double dWidth = pDefaultTileLinearLowerRight.X;

                    // Filters formatted with invariant culture so station decimals stay periods
                    // inside the DataTable expression: rows straddling the tile begin, rows wholly
                    // inside, and rows straddling the tile end. A row spanning the whole tile
                    // matches both the first and the third.
                    string sSelectText1 = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                    string sSelectText2 = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                    string sSelectText3 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                    // Straddlers are sorted so index 0 is the earliest start for the begin side
                    // and the latest start for the end side; inside rows keep the table's default
                    // order, which decides gap rows and merging.
                    System.Data.DataRow[] dr1 = PolygonsTable.Select(sSelectText1, "Station1 ASC");
                    System.Data.DataRow[] dr2 = PolygonsTable.Select(sSelectText2);
                    System.Data.DataRow[] dr3 = PolygonsTable.Select(sSelectText3, "Station1 DESC");

                    string sLastText = "";
                    double dLastEquationStation1 = 0;
                    double dLastStation1 = 0;
                    int iPreviousMp = 0;
                    int iPreviousMpPostedPb = 0;
                    // Starts false here, while the other three methods start it from
                    // MergeMatchingDescriptions. PopulateDTPolygons sets it true when it merges a
                    // row into the previous one and false when the text differs or the row starts
                    // later.
                    bool bWordWrapAllowed = false;



                    // The running previous end starts at the tile begin, so a first inside row
                    // starting later gets a gap row, e.g. begin 1000 and a first row at 1200 give
                    // a "--btwn--" row from 1000 to 1200.
                    dLastStation1 = pTile.dBeginStation;
                    dLastEquationStation1 = pTile.dBeginEquationStation;
                    string sThisText = "";

                    if (dr1 != null)
                    {
                        if (dr1.Length > 0)
                        {
                            // Only the earliest-starting straddler is drawn. It is clamped to the
                            // tile begin inside PopulateDTPolygons; with an empty previous text
                            // and an empty table it cannot merge.
                            DataRow drWetLocation = dr1[0];
                            PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, "", ref sThisText, ref bWordWrapAllowed, rightToLeft);
                            // Later rows compare against this row's unclamped Station2 and
                            // EQStation2, so their gap and merge tests use its true end.
                            dLastStation1 = Convert.ToDouble(dr1[0]["Station2"]);
                            dLastEquationStation1 = Convert.ToDouble(dr1[0]["EQStation2"]);
                            sLastText = sThisText;
                        }
                    }
                    // Inside and end-straddling rows are skipped only when the table holds exactly
                    // one row whose rounded FromStation equals the rounded tile begin and whose
                    // ToStation equals the rounded tile end, e.g. a begin straddler clamped to
                    // exactly 1000 to 2000.
                    if(!(dt.Rows.Count == 1 && ((Math.Round(Convert.ToDouble(dt.Rows[0]["FromStation"])) == Math.Round(pTile.dBeginStation)) && Convert.ToDouble(dt.Rows[0]["ToStation"]) == Math.Round(pTile.dEndStation))))
                    {
                        // dCount2 counts processed inside rows and dStation2 keeps the largest
                        // Station2 seen, so the last inside row can tell whether the tile end is
                        // still uncovered.
                        double dCount2 = 0;
                        double dStation2 = 0;

                        foreach (DataRow drWetLocation in dr2)
                        {
                            // Each inside row is given the previous text and end, so
                            // PopulateDTPolygons can put a gap row in front of it or merge it into
                            // the previous row.
                            PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, ref bWordWrapAllowed, rightToLeft);
                            dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                            dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                            sLastText = sThisText;
                            dCount2++;

                            // The maximum, not the last row's end, is what the tail test uses,
                            // since inside rows are not sorted by station.
                            if (Convert.ToDouble(drWetLocation["Station2"]) > Convert.ToDouble(dStation2))
                            {
                                dStation2 = Convert.ToDouble(drWetLocation["Station2"]);
                            }

                            // On the last inside row, when the furthest end still rounds short of
                            // the tile end and nothing straddles the end, the same row goes to
                            // PopulateDTPolygonsLast. Its text equals sLastText and it starts
                            // before its own end, so that call replaces the row just added and
                            // appends a "--last--" filler, e.g. filler 1800 to 2000 in a 1000 to
                            // 2000 tile.
                            if(dCount2 == dr2.Length && Math.Round(dStation2) < Math.Round(pTile.dEndStation) && dr3.Length == 0)
                            {
                                PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                            }
                        }
                        // Only the latest-starting end straddler is drawn. PopulateDTPolygonsLast
                        // clamps it to the tile end, and because it then reaches that end it is
                        // stretched to it with the tile's end values rather than followed by a
                        // filler.
                        if (dr3 != null)
                        {
                            if (dr3.Length > 0)
                            {
                                DataRow drWetLocation = dr3[0];
                                PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                                dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                                dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                            }
                        }
                    }
                    // Descriptions use the layer's text style; station numbers use
                    // tsStationsTextStyle.
                    TextStyle stationsTextStyle = aCrossingLayer.TextStyle;
                    // Ascending FromStation order means rows are drawn from the right edge
                    // leftward in this direction.
                    System.Data.DataRow[] drs = dt.Select("", "FromStation ASC");
                    // Starts true so that, when a row straddles the tile begin, the first row's
                    // begin-station text, whose station is the clamped tile begin, is not drawn.
                    // It is cleared when dr1 is empty and again after every row.
                    bool bMilePostSkipped = true;
                    double dXFrom = 0;
                    int iPostCount = 0;
                    double dPostText = 0.0d;
                    VerticalAlignment vAlign = VerticalAlignment.Bottom;
                    // dXFrom holds the left reach of the previous row's label, one station-text
                    // width further left; with bWetlandsDoglegs the next row's from edge can be
                    // pulled out to it.
                    dXFrom = pDefaultTileLinearUpperRight.X;
                    // Any middle dot in the formatted station is turned into a period before the
                    // text is drawn.
                    string ENDMPstring = pTile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                    string BEGINMPstring = pTile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                    // Rotated text anchored by its top-right corner at the inset right edge, just
                    // under the band top, showing BEGINMPstring. Its width, dStationTextWidth, is
                    // the spacing unit for dog legs and label fit tests, and the element joins
                    // geStations after the loop.
                    var ENDMP = GlobalFunctions.MakeTextElement(new Coordinate2D(pDefaultTileLinearLowerRight.X, dMaxY - dBandOffset), pPageLayout, BEGINMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopRightCorner);
                    double dStationTextWidth = ENDMP.GetBounds(false).Width;
                    // One pass per working row: build the stacked label, draw a fill, place a
                    // plain separator or a dog leg, then add the begin-station text.
                    foreach (System.Data.DataRow row in drs)
                    {
                        Envelope envText = null;
                        var bDontDrawDogleg = false;
                        // Columns are read by index: 2 is FromX and 3 is ToX; in this direction
                        // FromX is the larger value.
                        double dFromX = Convert.ToDouble(row[2]);
                        double dToX = Convert.ToDouble(row[3]);
                        double dStation = Convert.ToDouble(row["ToStation"]);
                        double dX = Convert.ToDouble(row["ToX"]);
                        // With dog legs on, a row whose from edge lies at or right of the previous
                        // label's reach starts at that reach instead, e.g. reach 6.2 and FromX 6.8
                        // give a from edge of 6.2 and a narrower row.
                        if (bWetlandsDoglegs && dXFrom <= dFromX)
                        {
                            dFromX = dXFrom;
                        }

                        // Column 11 is CatNum. sCategoryNumber is declared before the loop and is
                        // assigned only when this column is not null.
                        if (!(row[11] is DBNull))
                        {
                            sCategoryNumber = row[11].ToString();
                        }

                        // Row width in page units, from minus to because X falls in this
                        // direction, rounded to 3 decimals; it bounds word wrap and the
                        // out-of-band test.
                        double dWidth2 = Math.Round(dFromX - dToX, 3);

                        // Full-height verticals at both row edges. The to-line's element becomes
                        // either the plain separator or the dog leg.
                        Polyline pSeparatorLineFrom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dFromX, envBand.YMax), new Coordinate2D(dFromX, envBand.YMin) });
                        Polyline pSeparatorLineTo = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dToX, envBand.YMax), new Coordinate2D(dToX, envBand.YMin) });

                        borderElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, borderPolyline, linesym);
                        GraphicElement pSeparatorElementTo = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pSeparatorLineTo, linesym);
                        // AllText is split on '|' and each part becomes its own text element in
                        // the stacked label, uppercased when requested.
                        IEnumerable<string> lines = row["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line);
                        bool bOutOfBand = false;
                        IList<Element> pTextChunkElements = new List<Element>();
                        Envelope CurrentBounds = null;
                        TextElement pLabelElement = null;
                        bool verticalText = true;
                        // Labels are centred on the row, e.g. FromX 7.0 and ToX 5.0 give width 2.0
                        // and centre 6.0.
                        var xcoord = dFromX - (dWidth2 * 0.5);
                        GroupElement g = null;
                        foreach (string sthisTextLine in lines)
                        {
                            if (!string.IsNullOrEmpty(sthisTextLine))
                            {
                                var text = sthisTextLine;
                                string label = text;
                                if (!string.IsNullOrEmpty(label))
                                {
                                    double y = 0;
                                    // Lines after the first start lower by the stacked height so
                                    // far; the whole group is re-centred on LabelLocation after
                                    // the loop, so only their relative spacing matters.
                                    if (CurrentBounds != null)
                                    {
                                        y = envBand.YMax - envText.Height;
                                    }
                                    else
                                    {
                                        y = envBand.YMax;
                                    }

                                    // Each line is an unrotated text element, centred and anchored
                                    // at its top, in the layer's text style.
                                    pLabelElement = GlobalFunctions.MakeTextElement(new Coordinate2D(xcoord, y), pPageLayout, text, stationsTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null);

                                    // Column 4 holds the row text; gap and filler rows carry the
                                    // marker strings tested next.
                                    if (!(row[4].ToString().Length == 0 || row[4] is DBNull))
                                    {


                                        // Marker rows get an invisible "." placeholder so the
                                        // group still has bounds, and verticalText false keeps
                                        // those lines hidden.
                                        if (row[4].ToString().ToLower().Contains("--frst--") || row[4].ToString().ToLower().Contains("--btwn--") || row[4].ToString().ToLower().Contains("--last--"))
                                        {
                                            var txt = pLabelElement.TextProperties;
                                            txt.Text = ".";
                                            pLabelElement.SetTextProperties(txt);
                                            pLabelElement.SetVisible(false);
                                            verticalText = false;
                                            CurrentBounds = pLabelElement.GetBounds(false);
                                        }
                                        else
                                        {
                                            CurrentBounds = pLabelElement.GetBounds(false);
                                            // Only labels at least as wide as the row are wrapped;
                                            // narrower ones keep their single line.
                                            if (!(CurrentBounds.Width < dWidth2))
                                            {
                                                sThisText = "";
                                                var spcCount = label.Length;
                                                // The wrap loop calls WordWrap with a break width
                                                // starting at the label length and shrinking by one
                                                // character per pass, stopping when the text fits
                                                // the row, grows to the band height, or the width
                                                // would reach 5; a 20-character label tries widths
                                                // 20 down to 6.
                                                if (aCrossingLayer.WordWrap)
                                                {

                                                    do
                                                    {

                                                        //Remove Space From the Begining until Neat Width is Found
                                                        text = WordWrap(label, spcCount);
                                                        var txt = pLabelElement.TextProperties;
                                                        txt.Text = text.Trim();
                                                        pLabelElement.SetTextProperties(txt);

                                                        // Sizes are rounded to 2 decimals first, so a label
                                                        // up to 0.005 wider than the row still counts as
                                                        // fitting.
                                                        double dRoundedTextWidth = Math.Round(pLabelElement.GetWidth(), 2);
                                                        double dRoundedTextHeight = Math.Round(pLabelElement.GetHeight(), 2);

                                                        if (dRoundedTextWidth <= dWidth2 || dRoundedTextHeight >= envBand.Height)
                                                            break;
                                                        spcCount--;
                                                    }
                                                    while (spcCount > 5);
                                                }
                                            }
                                        }
                                        // Bounds are re-read after wrapping so envText covers the
                                        // final text.
                                        CurrentBounds = pLabelElement.GetBounds(false);

                                        pLabelElement.GetWidth();
                                        pTextChunkElements.Add(pLabelElement);

                                        // envText becomes the union of all line bounds; if Union
                                        // throws, it falls back to the current line's bounds.
                                        if (pTextChunkElements.Count > 1)
                                        {
                                            try { envText = envText.Union(pLabelElement.GetBounds(false)); } catch (Exception)
                                            {
                                                envText = CurrentBounds;
                                            }
                                        }
                                        else if (pTextChunkElements.Count == 1)
                                        {
                                            envText = CurrentBounds;
                                        }

                                        // Visibility follows verticalText, so every line of a
                                        // marker row stays hidden.
                                        pLabelElement.SetVisible(verticalText);
                                    }
                                }


                            }
                        }

                        if (!verticalText && g != null)
                        {
                            g.IsVisible = false;
                        }

                        // Gap, first and filler rows, and rows without a category number, get no
                        // fill symbol.
                        bDontDrawDogleg = (row[4].ToString().ToLower().Contains("--frst--") || row[4].ToString().ToLower().Contains("--btwn--") || row[4].ToString().ToLower().Contains("--last--"));
                        if (sCategoryNumber == "")
                        {
                            bDontDrawDogleg = true;
                        }
                        if (!bDontDrawDogleg)
                        {
                            if (flayer != null)
                            {
                                GraphicElement g2 = null;
                                CIMRenderer renderer = flayer.GetRenderer();
                                // Fill Y sits SymbolLineLocation percent up the strip, e.g. bottom
                                // 2.0, height 1.5 and 40 give 2.0 + 1.5 × 0.01 × 40 = 2.6.
                                double dLinearY2 = pDefaultTileLinearLowerLeft.Y + (dStationsHeight) * .01 * aCrossingLayer.SymbolLineLocation;
                                // A unique-value renderer is matched on the category number; a
                                // simple renderer's one symbol serves every row; other renderer
                                // types give no fill.
                                if (renderer is CIMUniqueValueRenderer)
                                {
                                    //find the symbol based on the cat num
                                    g2 = RenderSymbolFromFields(flayer, dFromX, dToX, dLinearY2, envBand, pPageLayout, sCategoryNumber);
                                }
                                else if (renderer is CIMSimpleRenderer)
                                {
                                    CIMSimpleRenderer simple = (CIMSimpleRenderer)renderer;
                                    CIMSymbol layerSymbol = simple.Symbol.Symbol;
                                    g2 = GlobalFunctions.RenderlineSymbol(layerSymbol, dFromX, dToX, dLinearY2, envBand, pPageLayout);
                                }

                                if (g2 != null)
                                {
                                    geFill.Add(g2);
                                }
                            }
                            else if (linesym != null)
                            {
                                // Without a map layer, linesym is drawn between the row edges,
                                // with SymbolLineLocation passed straight through as the Y value.
                                GraphicElement g2 = GlobalFunctions.RenderlineSymbol(linesym, dFromX, dToX, aCrossingLayer.SymbolLineLocation, envBand, pPageLayout);
                                if (g2 != null)
                                {
                                    geFill.Add(g2);
                                }
                            }
                        }


                        // Grouping the lines lets them move as one: the group is centred
                        // vertically at LabelLocation percent of the strip height, keeping its X.
                        g = ElementFactory.Instance.CreateGroupElement(pPageLayout, pTextChunkElements);
                        envText = g.GetBounds(false);
                        var yCoord = pDefaultTileLinearLowerLeft.Y + (dStationsHeight) * .01 * aCrossingLayer.LabelLocation;
                        g.SetAnchor(Anchor.CenterPoint);
                        g.SetY(yCoord);
                        envText = g.GetBounds(false);
                        bOutOfBand = false;
                        // The label counts as out of band when its bounds touch either row edge,
                        // or when it is not narrower than the row less one station-text width,
                        // e.g. row 1.2 and station text 0.3 allow at most 0.9. The DogLegs flag
                        // turns the whole test off.
                        if (GeometryEngine.Instance.Intersects(envText, pSeparatorLineTo))
                        {
                            bOutOfBand = true;
                        }
                        if (GeometryEngine.Instance.Intersects(envText, pSeparatorLineFrom))
                        {
                            bOutOfBand = true;
                        }
                        if (envText.Width >= (dWidth2 - dStationTextWidth)) bOutOfBand = true;
                        if (!aCrossingLayer.DogLegs) bOutOfBand = false;
                        // An out-of-band label is moved so its top-right corner sits one
                        // station-text width plus the band offset left of the from edge, at its
                        // previous top, and the to-separator is rebuilt as a dog leg.
                        if (bOutOfBand)
                        {
                            try
                            {
                                double xcoord2 = 0;
                                xcoord2 = pSeparatorLineFrom.Extent.XMin - dStationTextWidth;
                                g.SetAnchor(Anchor.TopRightCorner);
                                g.SetAnchorPoint(new Coordinate2D(xcoord2, envText.YMax));
                                g.SetX(xcoord2 - dBandOffset);
                                envText = g.GetBounds(true);

                                // The to-line's first vertex is its top, so the dog leg starts at
                                // the band top.
                                Multipoint mpPoint = MultipointBuilderEx.CreateMultipoint(pSeparatorLineTo);
                                double dX2 = dToX;
                                double dEnvTextXMin = envText.XMin;
                                double dEnvTextYMin = envText.YMin;
                                // The upper leg stands one station-text width left of the moved
                                // label, e.g. label XMin 5.0 and width 0.3 give X 4.7. It runs
                                // from the band top to just below the label; a slanted piece then
                                // reaches the to edge one band offset above the band bottom, and
                                // the line ends at the bottom.
                                double xCoord20 = dEnvTextXMin - dStationTextWidth;
                                dXFrom = xCoord20;
                                if ((iPostCount > 0) && dPostText > dX2)
                                {
                                    dEnvTextYMin = envText.YMin;
                                    iPostCount = 0;
                                }

                                Coordinate2D pDogLeg1StartingPoint = new Coordinate2D() { X = xCoord20, Y = mpPoint.Points[0].Y };
                                Coordinate2D pDogLeg1EndingPoint = new Coordinate2D() { X = xCoord20, Y = (dEnvTextYMin - dBandOffset) };
                                Coordinate2D pDogLeg2StartingPoint = new Coordinate2D() { X = dX2, Y = dMinY + dBandOffset };
                                Coordinate2D pDogLeg2EndingPoint = new Coordinate2D() { X = dX2, Y = dMinY };

                                List<Coordinate2D> pCoords2 = new List<Coordinate2D>();
                                pCoords2.Add(pDogLeg1StartingPoint);
                                pCoords2.Add(pDogLeg1EndingPoint);
                                pCoords2.Add(pDogLeg2StartingPoint);
                                pCoords2.Add(pDogLeg2EndingPoint);
                                // dLastDogLegX and dXFrom keep this X so the next row and the
                                // tile-end station text stay clear of the dog leg.
                                dLastDogLegX = xCoord20;
                                dXFrom = dLastDogLegX;
                                dPostText = xCoord20;

                                Polyline dogLeg = PolylineBuilderEx.CreatePolyline(pCoords2);
                                pSeparatorElementTo.SetGeometry(dogLeg);
                                geBreaks.Add(pSeparatorElementTo);

                            }
                            catch (Exception error)
                            {
                                // A failed dog leg shows a modal message box and leaves that row
                                // without a separator element in geBreaks.
                                System.Windows.MessageBox.Show("Error Creating Dog Leg: " + error.Message);
                            }
                        }
                        else
                        {
                            geBreaks.Add(pSeparatorElementTo);
                        }
                        // Whatever the branch, the next row's reach becomes the final label's left
                        // edge less one station-text width.
                        dXFrom = envText.XMin - dStationTextWidth;
                        double dBeginMp = Math.Round(Convert.ToDouble(row["FromStation"]));
                        double dEndMp = Math.Round(Convert.ToDouble(row["ToStation"]));
                        // With no row straddling the tile begin, the first row's begin-station
                        // text is drawn too.
                        if (dr1.Length == 0)
                            bMilePostSkipped = false;
                        if (bOutOfBand)
                        {
                            double dX5 = Convert.ToDouble(row["FromX"]);
                            double dX6 = Convert.ToDouble(row["ToX"]);
                            // Out-of-band rows skip their begin text when FromEQStation, rounded
                            // to decplaces and then to a whole number, equals the rounded tile end
                            // station.
                            if (Math.Round(Math.Round(Convert.ToDouble(row["FromEQStation"]), decplaces)) == Math.Round(pTile.dEndStation))
                                bMilePostSkipped = true;

                            string BEGMPstr = Math.Round(Convert.ToDouble(row["FromEQStation"]), decplaces).ToString(formatStation).Replace("·", ".");

                            GraphicElement geStationBegin = null;
                            // The rotated text's bottom-right corner goes to the from edge, one
                            // band offset below the band top.
                            Coordinate2D pStationPointBeginMP = new Coordinate2D() { X = pSeparatorLineFrom.Extent.XMax, Y = totStationsHeight - dBandOffset };
                            if (!bMilePostSkipped)
                            {
                                geStationBegin = GlobalFunctions.MakeTextElement(pStationPointBeginMP, pPageLayout, BEGMPstr, tsStationsTextStyle, 90, HorizontalAlignment.Right, vAlign, null, Anchor.BottomRightCorner);
                                geStations.Add(geStationBegin);
                            }
                            if (geStationBegin != null)
                            {
                                geStationBegin.GetBounds(true);
                                geStations.Add(geStationBegin);
                            }
                            Convert.ToDouble(row["FromEQStation"]);

                            if (dLastDogLegX > dXFrom)
                            {
                                dLastDogLegX = dXFrom;
                            }
                        }
                        else if (!bOutOfBand)
                        {
                            // In-band rows skip their begin text when it rounds to the tile begin,
                            // where the tile-begin text made before the loop already stands.
                            if (Math.Round(Math.Round(Convert.ToDouble(row["FromEQStation"]), decplaces)) == Math.Round(pTile.dBeginStation))
                                bMilePostSkipped = true;
                            // Here the station is rounded to a whole number before formatting,
                            // while the out-of-band branch keeps decplaces digits.
                            string BEGMPstr = Math.Round(Convert.ToDouble(row["FromEQStation"])).ToString(formatStation).Replace("·", ".");
                            Coordinate2D pStationPointBeginMP = new Coordinate2D(pSeparatorLineFrom.Extent.XMin, totStationsHeight - dBandOffset);
                            GraphicElement geStationBegin = null;

                            if (!bMilePostSkipped)
                            {
                                geStationBegin = GlobalFunctions.MakeTextElement(pStationPointBeginMP, pPageLayout, BEGMPstr, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);
                            }
                            if (geStationBegin != null)
                            {
                                geStationBegin.GetBounds(true);
                                geStations.Add(geStationBegin);
                            }
                        }

                        // Reset so each later row starts unsuppressed; only the rounding tests
                        // above can suppress it again.
                        bMilePostSkipped = false;
                        // Cancellation returns at once, before any grouping; elements already made
                        // on the layout remain there ungrouped.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                    // The count check requires at least one row separator beyond the border. With
                    // ColorizeBreaklines, a copy of the last break line's geometry in
                    // BreakLinesSymbol is inserted at the front; a failure is only logged.
                    if (geBreaks.Count >= 2)
                    {
                        try
                        {
                            if (aCrossingLayer.ColorizeBreaklines)
                            {

                                Polyline line0 = (Polyline)geBreaks[geBreaks.Count - 1].GetGeometry();
                                var geBreak0 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, line0, BreakLinesSymbol);
                                geBreaks.Insert(0, geBreak0);
                            }
                        }
                        catch (Exception error)
                        {
                            Globals.ProgressBox.WriteLine("Error last break line: " + error.Message);
                        }

                    }

                    // The tile-end station text goes at the last dog leg X when that lies right of
                    // the inset left edge, otherwise at the left edge; without dog legs
                    // dLastDogLegX is still 0.
                    double dUpperRightMPlocX = pDefaultTileLinearLowerLeft.X; //If no wetlands are in the tile, use the start of the tile
                    if (dLastDogLegX > pDefaultTileLinearLowerLeft.X)
                    {
                        dUpperRightMPlocX = dLastDogLegX;
                    }
                    else
                    {
                        dUpperRightMPlocX = pDefaultTileLinearLowerLeft.X;
                    }

                    IList<Element> geTextElements = new List<Element>();
                    //Always Draw Tile Station on the Drawing.
                    Element endPointText;
                    // Rotated end text with its bottom-right corner at that X, one band offset
                    // below the band top.
                    endPointText = GlobalFunctions.MakeTextElement(new Coordinate2D(dUpperRightMPlocX, totStationsHeight - dBandOffset), pPageLayout, ENDMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);

                    geStations.Add(endPointText);
                    geStations.Add(ENDMP);

                    // Three groups: station texts, the mile-post list and the break lines. Each
                    // gets its own visibility flag and all three are grouped under
                    // BandRectangle.Name plus "." plus the layer name, e.g. "Band3.Crossings".
                    GroupElement gOutlines = ElementFactory.Instance.CreateGroupElement(pPageLayout, geStations);
                    GroupElement fillet = ElementFactory.Instance.CreateGroupElement(pPageLayout, geMilePosts);
                    GroupElement gOutlines2 = ElementFactory.Instance.CreateGroupElement(pPageLayout, geBreaks);

                    try
                    {
                        // Visibility follows the layer flags: DrawNoText for fillet, StationLabels
                        // for station texts, BreakLines for the separators.
                        fillet.SetVisible(aCrossingLayer.DrawNoText);
                        gOutlines.SetVisible(aCrossingLayer.StationLabels);
                        gOutlines2.SetVisible(aCrossingLayer.BreakLines);
                        geTextElements.Add(gOutlines);
                        geTextElements.Add(fillet);
                        geTextElements.Add(gOutlines2);



                        GroupElement gBand = ElementFactory.Instance.CreateGroupElement(pPageLayout, geTextElements);
                        gBand.SetName(BandRectangle.Name + "." + aCrossingLayer.LayerName);

                    }
                    catch (Exception error)
                    {
                        // Grouping failures are tagged (1) and earlier failures (2), so the log
                        // tells the two stages apart.
                        Globals.ProgressBox.WriteLine($"(1) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {error.Message}");
                    }
                }
                catch (Exception error)
                {
                    Globals.ProgressBox.WriteLine($"(2) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {error.Message}");
                }


            }
        }
        /// <summary>
        ///  DRAW LINEAR EVENTS BAND LEFT TO RIGHT
        /// </summary>
        /// <param name="pTile"></param>
        /// <param name="pPageLayout"></param>
        /// <param name="bWidthAtBottom"></param>
        /// <param name="bDisplayRoddage"></param>
        /// <param name="decplaces"></param>
        /// <param name="upperCase"></param>
        /// <param name="bWordWrap"></param>
        /// <param name="sUnits"></param>
        /// <param name="bUseSlopeAsDistance"></param>
        public void DrawLinearEventsBand_LTR(Tile pTile, Layout pPageLayout, bool bWidthAtBottom, bool bDisplayRoddage, int decplaces, bool upperCase, bool bWordWrap, bool bWetlandsDoglegs, string sUnits, bool bUseSlopeAsDistance, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            //find corresponding XX tile band rectangle by band name
            if (BandRectangle != null)
            {
                // Same stages as the right-to-left method, mirrored: X grows from the inset left
                // edge, the border is the left edge, and labels that do not fit move right of
                // their from edge.
                try
                {
                    double dUnitMultiplier = 1;
                    if (Units.ToUpper() == "US")
                    {
                        dUnitMultiplier = 1;
                    }
                    else if (Units.ToUpper() == "METRIC")
                    {
                        dUnitMultiplier = 2.54;
                    }
                    else
                    {
                        dUnitMultiplier = 1;
                    }
                    // Unrotated band bounds inset by the match-line width, e.g. band 1 to 10 with
                    // width 0.5 gives a strip from 1.5 to 9.5.
                    Envelope envBand = BandRectangle.GetBounds(false);
                    Coordinate2D pDefaultTileLinearLowerLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMin);
                    Coordinate2D pDefaultTileLinearUpperLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMax);
                    Coordinate2D pDefaultTileLinearLowerRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMin);
                    Coordinate2D pDefaultTileLinearUpperRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMax);


                    const double cmOffset = 0.0125;
                    double dBandOffset = cmOffset * dUnitMultiplier;
                    // Right-most X reached by a dog leg; if it passes the inset right edge the
                    // tile-end station text moves out to it.
                    double dLastDogLegX = 0;

                    SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);
                    CIMLineSymbol lsBlackLine = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0), 0.50);
                    // BreakLinesSymbol, when set, replaces the default black 0.5-point line for
                    // the border.
                    if (BreakLinesSymbol != null)
                    {
                        lsBlackLine = BreakLinesSymbol;
                    }

                    IList<Element> geBreaks = new List<Element>();
                    IList<Element> geStations = new List<Element>();
                    IList<Element> geMilePosts = new List<Element>();
                    IList<Element> geFill = new List<Element>();

                    string sCategoryNumber = "";
                    ArcGIS.Desktop.Mapping.FeatureLayer flayer = null;
                    flayer = GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);
                    
                    // The tile begins at the left here, so the border is the inset left edge,
                    // drawn bottom to top.
                    Polyline borderPolyline = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(pDefaultTileLinearLowerLeft.X, pDefaultTileLinearLowerLeft.Y), new Coordinate2D(pDefaultTileLinearUpperLeft.X, pDefaultTileLinearUpperLeft.Y) });
                    var borderElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, borderPolyline, lsBlackLine);
                    geBreaks.Add(borderElement);

                    // Strip size; dStationsWidth over the tile length converts a station offset to
                    // page units.
                    double dStationsWidth = pDefaultTileLinearLowerRight.X - pDefaultTileLinearLowerLeft.X;
                    double dStationsHeight = pDefaultTileLinearUpperRight.Y - pDefaultTileLinearLowerLeft.Y;
            
                    var dMaxY = envBand.YMax;
                    var dMinY = envBand.YMin;

                    TextStyle stationsTextStyle1 = GlobalFunctions.GetTextStyleByName("Default");

                    // make datatable for text lines
                    System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);

                    int iLineLength = Convert.ToInt32(Math.Round(pTile.dEndStation - pTile.dBeginStation));
                    // X origin for left-to-right mapping: station s maps to left X + (s − begin) /
                    // length × strip width, e.g. 1.5 + (1250 − 1000) / 1000 × 8 = 3.5.
                    double dWidth = pDefaultTileLinearLowerLeft.X;

                    //Pre-Populate all polygon Text in DT, especially in regard to
                    //multi page polygons
                    string sSelectText1 = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                    // Same three filters as the other methods, formatted with invariant culture:
                    // start straddlers, inside rows and end straddlers.
                    string sSelectText2 = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                    string sSelectText3 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                    // The begin straddler sorted by ascending Station1 and the end straddler by
                    // descending Station1 put the widest-reaching row at index 0.
                    System.Data.DataRow[] dr1 = PolygonsTable.Select(sSelectText1, "Station1 ASC");
                    System.Data.DataRow[] dr2 = PolygonsTable.Select(sSelectText2);
                    System.Data.DataRow[] dr3 = PolygonsTable.Select(sSelectText3, "Station1 DESC");

                    string sLastText = string.Empty;
                    double dLastEquationStation1 = 0;
                    double dLastStation1 = 0;
                    int iPreviousMp = 0;
                    int iPreviousMpPostedPb = 0;
                    // Starts from MergeMatchingDescriptions; PopulateDTPolygons updates it by ref
                    // and PopulateDTPolygonsLast reads it to pick where a merged final row takes
                    // its start values from.
                    bool bWordWrapAllowed = aCrossingLayer.MergeMatchingDescriptions;



                    dLastStation1 = pTile.dBeginStation;
                    dLastEquationStation1 = pTile.dBeginEquationStation;
                    string sThisText = "";

                    if (dr1 != null)
                    {
                        if (dr1.Length > 0)
                        {
                            DataRow drWetLocation = dr1[0];
                            // The begin straddler is clamped to the tile begin; an empty previous
                            // text keeps it from merging.
                            PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, "", ref sThisText, ref bWordWrapAllowed, rightToLeft);
                            dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                            dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                            sLastText = sThisText;
                        }
                    }

                    // The remaining rows are skipped only when that straddler alone already runs
                    // from the rounded tile begin to the rounded tile end.
                    if (!(dt.Rows.Count == 1 && ((Math.Round(Convert.ToDouble(dt.Rows[0]["FromStation"])) == Math.Round(pTile.dBeginStation)) && Convert.ToDouble(dt.Rows[0]["ToStation"]) == Math.Round(pTile.dEndStation))))
                    {
                        double dCount2 = 0;
                        double dStation2 = 0;

                        foreach (DataRow drWetLocation in dr2)
                        {
                            // Inside rows add a gap row when they start after the previous end, or
                            // merge with the previous row when their text matches and they start
                            // at or before it.
                            PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, ref bWordWrapAllowed, rightToLeft);
                            dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                            dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                            sLastText = sThisText;
                            dCount2++;

                            if (Convert.ToDouble(drWetLocation["Station2"]) > Convert.ToDouble(dStation2))
                            {
                                dStation2 = Convert.ToDouble(drWetLocation["Station2"]);
                            }

                            // Last inside row falling short of the tile end with no end straddler:
                            // PopulateDTPolygonsLast re-adds it and appends a "--last--" filler up
                            // to the end.
                            if (dCount2 == dr2.Length && Math.Round(dStation2) < Math.Round(pTile.dEndStation) && dr3.Length == 0)
                            {
                                PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                            }
                        }
                        if (dr3 != null)
                        {
                            if (dr3.Length > 0)
                            {
                                DataRow drWetLocation = dr3[0];
                                // The end straddler is clamped to the tile end and stretched to
                                // it, taking the tile's end EQ station, MP and footage.
                                PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                                dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                                dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                            }
                        }
                    }

                    // Descriptions use the layer's text style; station numbers use
                    // tsStationsTextStyle.
                    TextStyle stationsTextStyle = aCrossingLayer.TextStyle;
                    // Ascending FromStation runs left to right in this direction.
                    System.Data.DataRow[] drs = dt.Select("", "FromStation ASC");
                    bool bMilePostSkipped = true;
                    double dXFrom = 0;
                    int iPostCount = 0;
                    double dPostText = 0.0d;

                    // dXFrom starts at the inset left edge and later holds the previous label's
                    // right reach plus the band offset and one station-text width.
                    dXFrom = pDefaultTileLinearLowerLeft.X;
                    string BEGINMPstring = pTile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                    string ENDMPstring = pTile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                    // Rotated text showing BEGINMPstring, its bottom-right corner at the inset
                    // left edge one band offset below the band top; its width sets
                    // dStationTextWidth.
                    var ENDMP = GlobalFunctions.MakeTextElement(new Coordinate2D(pDefaultTileLinearLowerLeft.X, envBand.YMax - dBandOffset), pPageLayout, BEGINMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);
                    double dStationTextWidth = ENDMP.GetBounds(false).Width;

                    foreach (System.Data.DataRow row in drs)
                    {
                        Envelope envText = null;
                        bool bDraw = false;
                        // Reset for every row, so a null CatNum means no category and therefore no
                        // fill for that row.
                        sCategoryNumber = "";
                        double dFromX = Convert.ToDouble(row[2]);
                        double dToX = Convert.ToDouble(row[3]);
                        Convert.ToDouble(row["ToStation"]);
                        Convert.ToDouble(row["ToX"]);
                        // With dog legs on, a row whose from edge lies at or left of the previous
                        // label's reach starts at that reach, e.g. reach 4.1 and FromX 3.8 give a
                        // from edge of 4.1.
                        if (bWetlandsDoglegs && dXFrom >= dFromX)
                        {
                            dFromX = dXFrom;
                        }
                        if (!(row[11] is DBNull))
                        {
                            sCategoryNumber = row[11].ToString();
                        }
                        // Width is ToX minus FromX, rounded to 3 decimals. If the from edge was
                        // pushed past the to edge it turns negative, and with DogLegs on every
                        // label then counts as out of band.
                        double dWidth2 = Math.Round(dToX - dFromX, 3);
                        Polyline pSeparatorLineFrom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dFromX, envBand.YMax), new Coordinate2D(dFromX, envBand.YMin) });
                        Polyline pSeparatorLineTo = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dToX, envBand.YMax), new Coordinate2D(dToX, envBand.YMin) });
                        GraphicElement pSeparatorElementTo = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pSeparatorLineTo, linesym);//color

                        IEnumerable<string> lines = row["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line);
                        bool bOutOfBand = false;
                        IList<Element> pTextChunkElements = new List<Element>();
                        Envelope CurrentBounds = null;
                        TextElement pLabelElement = null;
                        bool verticalText = true;
                        // Labels are centred on the row, e.g. FromX 3.5 and width 2.0 give centre
                        // 4.5.
                        double xCoord = dFromX + (dWidth2 * 0.5);
                        GroupElement g = null;
                        // bSkipToFill is set by the first marker line; it stops the line loop and
                        // skips the label group, separator and station text, but the fill step
                        // below still runs.
                        bool bSkipToFill = false;
                        foreach (string sthisTextLine in lines)
                        {
                            if (!string.IsNullOrEmpty(sthisTextLine))
                            {
                                var text = sthisTextLine;
                                string label = text;
                                if (!string.IsNullOrEmpty(label))
                                {
                                    double y = 0;
                                    if (CurrentBounds != null)
                                    {
                                        y = envBand.YMax - envText.Height;
                                    }
                                    else
                                    {
                                        y = envBand.YMax;
                                    }

                                    // Each line is an unrotated text element anchored at its top
                                    // centre in the layer's text style.
                                    pLabelElement = GlobalFunctions.MakeTextElement(new Coordinate2D(xCoord, y), pPageLayout, text, stationsTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null);

                                    if (!(row[4].ToString().Length == 0 || row[4] is DBNull))
                                    {

                                        // Gap, first and filler markers give one hidden "."
                                        // placeholder and leave the line loop at once.
                                        if (row[4].ToString().ToLower().Contains("--frst--") || row[4].ToString().ToLower().Contains("--btwn--") || row[4].ToString().ToLower().Contains("--last--"))
                                        {
                                            var txt = pLabelElement.TextProperties;
                                            txt.Text = ".";
                                            pLabelElement.SetTextProperties(txt);
                                            pLabelElement.SetVisible(false);
                                            verticalText = false;
                                            CurrentBounds = pLabelElement.GetBounds(false);
                                            bSkipToFill = true;
                                            break;
                                        }
                                        else
                                        {
                                            CurrentBounds = pLabelElement.GetBounds(false);
                                            sThisText = "";
                                            var spcCount = label.Length;
                                            // Wrapping runs only when WordWrap is on and the
                                            // unwrapped label is at least as wide as the row; it
                                            // shrinks the break width from the label length down
                                            // to 6 at most.
                                            if (aCrossingLayer.WordWrap && !(CurrentBounds.Width < dWidth2))
                                            {

                                                do
                                                {

                                                    //Remove Space From the Begining until Neat Width is Found
                                                    text = WordWrap(label, spcCount);
                                                    var txt = pLabelElement.TextProperties;
                                                    txt.Text = text.Trim();
                                                    pLabelElement.SetTextProperties(txt);


                                                    // Rounded to 2 decimals, so a label up to 0.005
                                                    // wider than the row still fits; reaching the band
                                                    // height also stops the loop.
                                                    double dRoundedTextWidth = Math.Round(pLabelElement.GetWidth(), 2);
                                                    double dRoundedTextHeight = Math.Round(pLabelElement.GetHeight(), 2);

                                                    if (dRoundedTextWidth <= dWidth2 || dRoundedTextHeight >= envBand.Height)
                                                        break;
                                                    spcCount--;
                                                } while (spcCount > 5);
                                            }
                                        }
                                        // Bounds are re-read after wrapping so the union below
                                        // covers the final text.
                                        CurrentBounds = pLabelElement.GetBounds(false);

                                        pLabelElement.GetWidth();
                                        pTextChunkElements.Add(pLabelElement);
                                        if (pTextChunkElements.Count > 1)
                                        {
                                            // envText grows by each line's bounds; a failing Union
                                            // falls back to the current line's bounds.
                                            try { envText = envText.Union(pLabelElement.GetBounds(false)); } catch (Exception) { envText = CurrentBounds; }
                                        }
                                        else if (pTextChunkElements.Count == 1)
                                        {
                                            envText = CurrentBounds;
                                        }
                                        // Lines are only hidden here when verticalText was
                                        // cleared; otherwise their visibility is left as created.
                                        if (!verticalText)
                                            pLabelElement.SetVisible(verticalText);
                                    }
                                }
                            }
                        }

                        // Rows stopped by a marker line draw no label group, separator or station
                        // text.
                        if (!bSkipToFill)
                        {
                            g = ElementFactory.Instance.CreateGroupElement(pPageLayout, pTextChunkElements);
                            envText = g.GetBounds(false);
                            // The group is centred vertically at LabelLocation percent of the
                            // strip height, keeping its X.
                            var yCoord = pDefaultTileLinearLowerLeft.Y + (dStationsHeight) * .01 * aCrossingLayer.LabelLocation;
                            g.SetAnchor(Anchor.CenterPoint);
                            g.SetY(yCoord);
                            envText = g.GetBounds(false);
                            bOutOfBand = false;
                            if (GeometryEngine.Instance.Intersects(envText, pSeparatorLineTo))
                            {
                                bOutOfBand = true;
                            }
                            if (GeometryEngine.Instance.Intersects(envText, pSeparatorLineFrom))
                            {
                                bOutOfBand = true;
                            }
                            // Too wide means at least the row width less one station-text width,
                            // e.g. row 1.0 and station text 0.25 allow at most 0.75; DogLegs off
                            // disables the test.
                            if (envText.Width >= (dWidth2 - dStationTextWidth)) bOutOfBand = true;
                            if (!aCrossingLayer.DogLegs) bOutOfBand = false;
                            // An out-of-band label is moved so its top-left corner sits one
                            // station-text width plus the band offset right of the from edge, at
                            // its previous top.
                            if (bOutOfBand)
                            {
                                try
                                {
                                    double xcoord2 = 0;
                                    xcoord2 = pSeparatorLineFrom.Extent.XMax + dBandOffset + dStationTextWidth;
                                    g.SetAnchor(Anchor.TopLeftCorner);
                                    g.SetAnchorPoint(new Coordinate2D(xcoord2, envText.YMax));
                                    g.SetX(xcoord2);
                                    envText = g.GetBounds(true);

                                    Multipoint mpPoint = MultipointBuilderEx.CreateMultipoint(pSeparatorLineTo);
                                    double dX2 = dToX;
                                    double dEnvTextXMax = envText.XMax;
                                    double dEnvTextYMin = envText.YMin;
                                    double xCoord20 = dEnvTextXMax + dStationTextWidth + dBandOffset;
                                    // The upper leg of the dog leg stands right of the moved label
                                    // by the band offset plus one station-text width, e.g. XMin
                                    // 3.0, width 1.0, offset 0.0125 and station text 0.3 give
                                    // 4.3125.
                                    xCoord20 = envText.XMin + envText.Width + dBandOffset + dStationTextWidth;
                                    dXFrom = xCoord20;
                                    if ((iPostCount > 0) && dPostText < dX2)
                                    {
                                        dEnvTextYMin = envText.YMin;
                                        iPostCount = 0;
                                    }

                                    // Dog leg points: band top at that X, down to one offset below
                                    // the label, slanting to the to edge one offset above the band
                                    // bottom, then down to the bottom.
                                    Coordinate2D pDogLeg1StartingPoint = new Coordinate2D() { X = xCoord20, Y = mpPoint.Points[0].Y };
                                    Coordinate2D pDogLeg1EndingPoint = new Coordinate2D() { X = xCoord20, Y = (dEnvTextYMin - dBandOffset) };
                                    Coordinate2D pDogLeg2StartingPoint = new Coordinate2D() { X = dX2, Y = dMinY + dBandOffset };
                                    Coordinate2D pDogLeg2EndingPoint = new Coordinate2D() { X = dX2, Y = dMinY };

                                    List<Coordinate2D> pCoords2 = new List<Coordinate2D>();
                                    pCoords2.Add(pDogLeg1StartingPoint);
                                    pCoords2.Add(pDogLeg1EndingPoint);
                                    pCoords2.Add(pDogLeg2StartingPoint);
                                    pCoords2.Add(pDogLeg2EndingPoint);
                                    // dLastDogLegX and dXFrom keep this X so the next row and the
                                    // tile-end text start right of it.
                                    dLastDogLegX = xCoord20;
                                    dXFrom = dLastDogLegX;
                                    dPostText = xCoord20;

                                    Polyline dogLeg = PolylineBuilderEx.CreatePolyline(pCoords2);
                                    pSeparatorElementTo.SetGeometry(dogLeg);
                                    geBreaks.Add(pSeparatorElementTo);
                                }
                                catch (Exception error)
                                {
                                    // A failed dog leg shows a modal message box and leaves the
                                    // row without a separator in geBreaks.
                                    System.Windows.MessageBox.Show("Error Creating Dog Leg: " + error.Message);
                                }
                            }
                            else
                            {
                                geBreaks.Add(pSeparatorElementTo);
                            }
                            // After either branch the next row's reach is the label's right edge
                            // plus the band offset and one station-text width.
                            dXFrom = envText.XMax + dBandOffset + dStationTextWidth;
                            double dStartStation = Math.Round(Convert.ToDouble(row["FromStation"]));
                            double dEndStation = Math.Round(Convert.ToDouble(row["ToStation"]));
                            if (dr1.Length == 0)
                                bMilePostSkipped = false;
                            if (bOutOfBand)
                            {
                                // Out-of-band begin texts are suppressed when FromStation, rounded
                                // to decplaces and then to a whole number, equals the rounded tile
                                // end or tile begin.
                                double dStartMp = Math.Round(Convert.ToDouble(row["FromStation"]), decplaces);
                                if (Math.Round(dStartMp) == Math.Round(pTile.dEndStation))
                                    bMilePostSkipped = true;

                                string BEGMPstr = Math.Round(Convert.ToDouble(row["FromEQStation"]), decplaces).ToString(formatStation).Replace("·", ".");
                                GraphicElement geStationBegin = null;
                                // The rotated text's bottom-right corner goes to the from edge,
                                // one band offset below the band top.
                                Coordinate2D pStationPointBeginMP = new Coordinate2D() { X = pSeparatorLineFrom.Extent.XMax, Y = dMaxY - dBandOffset };
                                if (Math.Round(dStartMp) == Math.Round(pTile.dBeginStation))
                                    bMilePostSkipped = true;

                                if (!bMilePostSkipped)
                                {
                                    geStationBegin = GlobalFunctions.MakeTextElement(pStationPointBeginMP, pPageLayout, BEGMPstr, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);
                                    geStations.Add(geStationBegin);
                                }
                                if (geStationBegin != null)
                                {
                                    geStations.Add(geStationBegin);
                                }

                                Convert.ToDouble(row["FromEQStation"]);

                                if (dLastDogLegX < dXFrom)
                                {
                                    dLastDogLegX = dXFrom;
                                }
                            }
                            else if (!bOutOfBand)
                            {
                                // In-band rows skip their begin text when it rounds to the tile
                                // begin, where the tile-begin text already stands.
                                if (Math.Round(Math.Round(Convert.ToDouble(row["FromEQStation"]), decplaces)) == Math.Round(pTile.dBeginStation))
                                    bMilePostSkipped = true;
                                string BEGMPstr = Math.Round(Convert.ToDouble(row["FromEQStation"])).ToString(formatStation).Replace("·", ".");
                                Coordinate2D pStationPointBeginMP = new Coordinate2D(pSeparatorLineFrom.Extent.XMax, dMaxY - dBandOffset);
                                GraphicElement geStationBegin = null;
                                if (!bMilePostSkipped)
                                {
                                    geStationBegin = GlobalFunctions.MakeTextElement(pStationPointBeginMP, pPageLayout, BEGMPstr, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);
                                }
                                if (geStationBegin != null)
                                {
                                    geStationBegin.GetBounds(true);
                                    geStations.Add(geStationBegin);
                                }
                            }
                        }

                        bMilePostSkipped = false;
                        // bDraw true means no fill: it is set when the row has no category number.
                        if (sCategoryNumber == "")
                        {
                            bDraw = true;
                        }
                        else
                        {
                            bDraw = false;
                        }

                        if (!bDraw)
                        {
                            // draw the fill boxes before the text blocks
                            // so the fill boxes are in the background
                            if (flayer != null)
                            {
                                GraphicElement geFillet = null;
                                CIMRenderer renderer = flayer.GetRenderer();
                                // Fill Y sits SymbolLineLocation percent up the strip from its
                                // bottom.
                                double dLinearY2 = pDefaultTileLinearLowerLeft.Y + (dStationsHeight) * .01 * aCrossingLayer.SymbolLineLocation;
                                if (renderer is CIMUniqueValueRenderer)
                                {
                                    //find the symbol based on the cat num
                                    geFillet = RenderSymbolFromFields(flayer, dFromX, dToX, dLinearY2, envBand, pPageLayout, sCategoryNumber);
                                }
                                else if (renderer is CIMSimpleRenderer)
                                {
                                    CIMSimpleRenderer simple = (CIMSimpleRenderer)renderer;
                                    CIMSymbol layerSymbol = simple.Symbol.Symbol;
                                    geFillet = GlobalFunctions.RenderlineSymbol(layerSymbol, dFromX, dToX, dLinearY2, envBand, pPageLayout);
                                }

                                if (geFillet != null)
                                {
                                    geFill.Add(geFillet);
                                }
                            }
                            else if (linesym != null)
                            {
                                // Without a map layer, linesym is drawn with SymbolLineLocation
                                // passed straight through as the Y value.
                                GraphicElement geFillet = GlobalFunctions.RenderlineSymbol(linesym, dFromX, dToX, aCrossingLayer.SymbolLineLocation, envBand, pPageLayout);
                                if (geFillet != null)
                                {
                                    geFill.Add(geFillet);
                                }
                            }
                        }

                        // Cancellation returns before grouping; elements already created stay on
                        // the layout ungrouped.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            return;
                        }
                    }
                    if (geBreaks.Count >= 2)
                    {
                        try
                        {
                            if (aCrossingLayer.ColorizeBreaklines)
                            {
                                // With ColorizeBreaklines, the last break line's geometry is
                                // copied in BreakLinesSymbol and put first; the count check
                                // requires a row separator beyond the border.
                                Polyline line0 = (Polyline)geBreaks[geBreaks.Count - 1].GetGeometry();
                                var geBreak0 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, line0, BreakLinesSymbol);
                                geBreaks.Insert(0, geBreak0);
                            }
                        }
                        catch (Exception error)
                        {
                            Globals.ProgressBox.WriteLine("Error last break line: " + error.Message);
                        }
                    }

                    double UpperRightMPlocX = pDefaultTileLinearLowerRight.X; //If no wetlands are in the tile, use the end of the tile
                    // A dog leg that reached past the inset right edge pushes the tile-end station
                    // text out to it.
                    if (dLastDogLegX > pDefaultTileLinearLowerRight.X)
                    {
                        UpperRightMPlocX = dLastDogLegX;
                    }
                    else
                    {
                        UpperRightMPlocX = pDefaultTileLinearLowerRight.X;
                    }

                    IList<Element> geTextElements = new List<Element>();

                    Element endPointText;
                    // Rotated end text with its top-right corner at that X, one band offset below
                    // the band top.
                    endPointText = GlobalFunctions.MakeTextElement(new Coordinate2D(UpperRightMPlocX, envBand.YMax - dBandOffset), pPageLayout, ENDMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopRightCorner);

                    geStations.Add(ENDMP);
                    geStations.Add(endPointText);


                    // Station texts, the mile-post list and the break lines become three groups
                    // inside one group named BandRectangle.Name plus "." plus the layer name.
                    GroupElement gOutlines = ElementFactory.Instance.CreateGroupElement(pPageLayout, geStations);
                    GroupElement fillet = ElementFactory.Instance.CreateGroupElement(pPageLayout, geMilePosts);
                    GroupElement gOutlines2 = ElementFactory.Instance.CreateGroupElement(pPageLayout, geBreaks);
                    try
                    {
                        // Station texts follow StationLabels and separators follow BreakLines.
                        gOutlines.SetVisible(aCrossingLayer.StationLabels);
                        gOutlines2.SetVisible(aCrossingLayer.BreakLines);
                        geTextElements.Add(gOutlines);
                        geTextElements.Add(fillet);
                        geTextElements.Add(gOutlines2);


                        GroupElement gBand = ElementFactory.Instance.CreateGroupElement(pPageLayout, geTextElements);
                        gBand.SetName(BandRectangle.Name + "." + aCrossingLayer.LayerName);

                    }
                    catch (Exception error)
                    {
                        // Grouping failures are tagged (1) and earlier failures (2) so the log
                        // separates the two stages.
                        Globals.ProgressBox.WriteLine($"(1) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {error.Message}");
                    }
                }
                catch (Exception error)
                {
                    Globals.ProgressBox.WriteLine($"(2) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {error.Message}");
                }


            }
        }
     
        #endregion
        #region Compress/Decompress Prep
        /// <summary>
        ///  Compresssed bands
        /// </summary>
        /// <param name="pTile"></param>
        /// <param name="pPageLayout"></param>
        /// <param name="upperCase"></param>
        /// <param name="bDecompressDoglegs"></param>
        /// <param name="cps"></param>
        public void Compress(Tile pTile, Layout pPageLayout, bool upperCase, bool bDecompressDoglegs, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            // Labels are packed along the top instead of at their true X: station texts and label
            // lines of successive rows are laid end to end, top separators frame each row's texts,
            // and each top separator is later joined to a bottom separator standing at the row's
            // true edge.
            try
            {
                double dUnitMultiplier = 1;
                if (Units.ToUpper() == "US")
                {
                    dUnitMultiplier = 1;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dUnitMultiplier = 2.54;
                }
                else
                {
                    dUnitMultiplier = 1;
                }
                // A null BandRectangle throws here and ends in the outer catch.
                Envelope envBand = BandRectangle.GetBounds(false);
                Coordinate2D pDefaultTileLinearLowerLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMin);
                Coordinate2D pDefaultTileLinearUpperLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMax);
                Coordinate2D pDefaultTileLinearLowerRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMin);
                Coordinate2D pDefaultTileLinearUpperRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMax);


                const double cmOffset = 0.0125;
                double dBandOffset = cmOffset * dUnitMultiplier;
                double dStationsWidth = pDefaultTileLinearLowerRight.X - pDefaultTileLinearLowerLeft.X;
                double dStationsHeight = pDefaultTileLinearUpperRight.Y - pDefaultTileLinearLowerLeft.Y;

                var MinY = envBand.YMin;

                SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);
                CIMLineSymbol lsBlackLine = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0), 0.50);
                if (BreakLinesSymbol != null)
                {
                    lsBlackLine = BreakLinesSymbol;
                }


                // geBreaks receives the top separators and geBottomBreaks the bottom ones, from
                // then to for each row, so index i of one list pairs with index i of the other
                // when they are joined.
                IList<Element> geBreaks = new List<Element>();
                IList<Element> geBottomBreaks = new List<Element>();
                IList<Element> geStations = new List<Element>();
                IList<Element> geLabels = new List<Element>();
                IList<Element> geFill = new List<Element>();
                // The table is filled with the inset left edge as origin; drawing recomputes X
                // from the stations after the origin is chosen by direction.
                double dWidth = pDefaultTileLinearLowerLeft.X;
                int iLineLength = Convert.ToInt32(Math.Round(pTile.dEndStation - pTile.dBeginStation));

                string sSelectText1 = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                string sSelectText2 = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                string sSelectText3 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");

                System.Data.DataRow[] dr1 = PolygonsTable.Select(sSelectText1, "Station1 ASC");
                System.Data.DataRow[] dr2 = PolygonsTable.Select(sSelectText2);
                System.Data.DataRow[] dr3 = PolygonsTable.Select(sSelectText3, "Station1 DESC");


                string sLastText = "";
                double dLastEquationStation1 = 0;
                double dLastStation1 = 0;
                int iPreviousMp = 0;
                int iPreviousMpPostedPb = 0;
                // Merging of rows with equal descriptions starts from MergeMatchingDescriptions
                // and is updated by PopulateDTPolygons.
                bool bWordWrapAllowed = aCrossingLayer.MergeMatchingDescriptions;

                dLastStation1 = pTile.dBeginStation;
                dLastEquationStation1 = pTile.dBeginEquationStation;
                string sThisText = "";
                double dCount2 = 0;
                double dStation2 = 0;

                GlobalFunctions.GetTextStyleByName("Default");
                // Define a new DataTable
                System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);

                if (dr1 != null)
                {
                    if (dr1.Length > 0)
                    {
                        DataRow drWetLocation = dr1[0];
                        PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, "", ref sThisText, ref bWordWrapAllowed, rightToLeft);
                        dLastStation1 = Convert.ToDouble(dr1[0]["Station2"]);
                        dLastEquationStation1 = Convert.ToDouble(dr1[0]["EQStation2"]);


                        sLastText = sThisText;
                    }
                }

                // Inside rows are always processed here, with the same gap, merge and tail rules
                // as the in-place methods.
                foreach (DataRow drWetLocation in dr2)
                {
                    PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, ref bWordWrapAllowed, rightToLeft);
                    dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                    dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                    sLastText = sThisText;
                    dCount2++;

                    if (Convert.ToDouble(drWetLocation["Station2"]) > Convert.ToDouble(dStation2))
                    {
                        dStation2 = Convert.ToDouble(drWetLocation["Station2"]);
                    }

                    if (dCount2 == dr2.Length && Math.Round(dStation2) < Math.Round(pTile.dEndStation) && dr3.Length == 0)
                    {
                        PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                    }
                }
                if (dr3 != null)
                {
                    if (dr3.Length > 0)
                    {
                        DataRow drWetLocation = dr3[0];
                        PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                        dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                        dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                    }
                }

                // Right-to-left layouts measure X leftward from the inset right edge.
                if (rightToLeft)
                {
                    dWidth = pDefaultTileLinearLowerRight.X;
                }
                // Right edge of the latest label line, starting at the origin X; it places the
                // end-station text of each row.
                double dStationsWidthTopLine = dWidth;

                // No working rows means nothing to draw, and the method returns before creating
                // any element.
                if (dt.Rows.Count == 0) { return; }
                // Right-to-left sorts by descending ToStation so rows still come out left to right
                // on the page, since a larger ToStation gives a smaller ToX.
                string pSortText = "FromStation ASC";
                if (rightToLeft)
                {
                    pSortText = "ToStation DESC";
                }
                System.Data.DataRow[] drs = dt.Select("", pSortText);

                TextStyle stationsTextStyle = aCrossingLayer.TextStyle;
                double dEnd2 = 0;
                string sCatNum = "";
                FeatureLayer flayer = null;
                try
                {
                    // A failed lookup is ignored, leaving flayer null so fills fall back to
                    // linesym.
                    flayer = GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);
                }
                catch (Exception) { }
                double FromX = 0;
                double ToX = 0;
                // One-based row counter used in element names and to spot the first and last drawn
                // rows.
                int iPostCount = 1;

                foreach (DataRow drWetLocation in drs)
                {
                    sCatNum = "";
                    // Rows with null AllText are skipped whole and do not advance iPostCount.
                    if (!(drWetLocation["AllText"] is DBNull))
                    {
                        var lines = drWetLocation["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line).ToList();
                        // Stations are rounded to 4 decimals before formatting with formatStation.
                        var fromStation = Math.Round(Convert.ToDouble(drWetLocation["FromStation"]), 4);
                        var ToStation = Math.Round(Convert.ToDouble(drWetLocation["ToStation"]), 4);
                        double FromeqStation = Math.Round(Convert.ToDouble(drWetLocation["FromEQStation"]), 4);
                        double ToeqStation = Math.Round(Convert.ToDouble(drWetLocation["ToEQStation"]), 4);
                        var beginningEquationStation = FromeqStation.ToString(formatStation.ToString());
                        var endEquationStation = ToeqStation.ToString(formatStation.ToString());
                        try
                        {
                            // All four MP and footage tests are evaluated; the station texts
                            // switch to MP plus footage only when none is null and bMilePosts is
                            // set, and any conversion error keeps the formatted stations.
                            if (!(drWetLocation["FromMPlocation"] is DBNull) & !(drWetLocation["ToMPlocation"] is DBNull)
                                & !(drWetLocation["BeginPlusFootage"] is DBNull) & !(drWetLocation["EndPlusFootage"] is DBNull))
                            {
                                if (bMilePosts)
                                {
                                    beginningEquationStation = drWetLocation["FromMPlocation"].ToString() + "+" + Convert.ToDouble(drWetLocation["BeginPlusFootage"]).ToString("0000");
                                }
                                if (bMilePosts)
                                {
                                    endEquationStation = drWetLocation["ToMPlocation"].ToString() + "+" + Convert.ToDouble(drWetLocation["EndPlusFootage"]).ToString("0000");
                                }
                            }
                        }
                        catch (Exception) { }

                        if (!rightToLeft)
                        {
                            // True row edges, e.g. origin 1.5, strip 8, tile 1000 to 2000 and row
                            // 1250 to 1500 give FromX 3.5 and ToX 5.5.
                            FromX = dWidth + (fromStation - pTile.dBeginStation) / iLineLength * dStationsWidth;
                            ToX = dWidth + (ToStation - pTile.dBeginStation) / iLineLength * dStationsWidth;

                            // dEnd2 is the cursor for the packed top layout; 0 means unset, so the
                            // first row's left edge seeds it.
                            if (dEnd2 == 0) dEnd2 = FromX;
                        }
                        else
                        {
                            // Right-to-left: X is the right edge less the scaled offset, so ToX is
                            // the row's left edge and seeds the cursor.
                            FromX = dWidth - (fromStation - pTile.dBeginStation) / iLineLength * dStationsWidth;
                            ToX = dWidth - (ToStation - pTile.dBeginStation) / iLineLength * dStationsWidth;

                            if (dEnd2 == 0) dEnd2 = ToX;
                        }
                        bool bVisible = true;
                        // bWriteText starts from StationLabels and decides below whether the first
                        // and last rows show only their outer side.
                        bool bWriteText = aCrossingLayer.StationLabels;
                        bool bDraw = false;
                        try
                        {
                            // Column 11 holds CatNum; a read error is logged and the row is
                            // treated as having no category.
                            if (!(drWetLocation[11] is DBNull))
                            {
                                sCatNum = drWetLocation[11].ToString();
                            }
                        }
                        catch (Exception )
                        {
                            Globals.ProgressBox.WriteLine("Could not get value for Category Number for Crossing Line Event Layer " + aCrossingLayer.LayerName);
                        }
                        Envelope textEnvelope = null;
                        Envelope thetext1 = null;
                        Element textElement = null;
                        Element mpText = null;
                        double dInfoBoxXMax = 0;


                        // Full-height lines at the true edges create the top separator elements;
                        // their lines are swapped for short top pieces further down.
                        Polyline pSeparatorLineFrom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(FromX, envBand.YMax), new Coordinate2D(FromX, envBand.YMin) });
                        Polyline pSeparatorLineTo = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(ToX, envBand.YMax), new Coordinate2D(ToX, envBand.YMin) });
                        GraphicElement pSeparatorElementFrom = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pSeparatorLineFrom, lsBlackLine);
                        GraphicElement pSeparatorElementTo = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pSeparatorLineTo, lsBlackLine);

                        // Bottom separators start 7.5 percent up the inset left edge, e.g. band
                        // YMin 2.0 and height 1.0 give 2.075.
                        Polyline pLeftEdge = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pDefaultTileLinearLowerLeft, pDefaultTileLinearUpperLeft });
                        Coordinate2D bottomSeparatorPoint = GeometryEngine.Instance.QueryPoint(pLeftEdge, SegmentExtensionType.NoExtension, 0.075, AsRatioOrLength.AsRatio).Coordinate2D;
                        double dBottomSeparatorY = bottomSeparatorPoint.Y;

                        Polyline pBottomLineFrom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(FromX, dBottomSeparatorY), new Coordinate2D(FromX, envBand.YMin) });
                        Polyline pBottomLineTo = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(ToX, dBottomSeparatorY), new Coordinate2D(ToX, envBand.YMin) });
                        GraphicElement pBottomElementFrom = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBottomLineFrom, lsBlackLine);
                        // Names carry the band name, role and row number, e.g.
                        // "BandA.SeparatorBottom.From.3".
                        pBottomElementFrom.SetName($"{aCrossingLayer.BandName}.SeparatorBottom.From.{iPostCount}");
                        geBottomBreaks.Add(pBottomElementFrom);
                        GraphicElement pBottomElementTo = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBottomLineTo, lsBlackLine);
                        pBottomElementTo.SetName($"{aCrossingLayer.BandName}.SeparatorBottom.To.{iPostCount}");
                        geBottomBreaks.Add(pBottomElementTo);

                        // The row's begin-station text is placed at the cursor, rotated 90 degrees
                        // and anchored top-left, and the cursor moves to its right edge.
                        textElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dEnd2, pDefaultTileLinearUpperLeft.Y), pPageLayout, beginningEquationStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopLeftCorner);
                        textEnvelope = textElement.GetBounds(true);
                        textElement.SetName($"{aCrossingLayer.BandName}.Station1.{iPostCount}");
                        geStations.Add(textElement);
                        dEnd2 = textEnvelope.XMax;
                        if (sThisText.Contains("| -From Station To Station-"))
                        {
                            sThisText = sThisText.Replace("| -From Station To Station-", "\n" + beginningEquationStation + " To " + endEquationStation);
                            if (upperCase)
                            {
                                sThisText = sThisText.ToUpper();
                            }
                        }

                        GraphicElement pLabelElement = null;
                        string sLabel = "";
                        Coordinate2D labelPoint = new Coordinate2D(dEnd2 + textEnvelope.Width * 2 + dBandOffset * 2, envBand.YMax);
                        double dLabelsHeight = 0;
                        double dLabelWidth = 0;

                        foreach (string sthisTextLine2 in lines)
                        {
                            // Every line of the row starts at the right edge of this row's
                            // begin-station text.
                            labelPoint.X = textEnvelope.XMax;
                            if (sthisTextLine2.Length > 0)
                            {
                                int rotation = 0;
                                if (!bRotateVertically)
                                {
                                    rotation = 0;
                                }
                                else if (bRotateVertically)
                                {
                                    labelPoint.Y = MinY;
                                    rotation = 90;
                                }
                                string text = sthisTextLine2;
                                if (text.Length == 0)
                                {
                                    text = ".";
                                }
                                // A "--btwn--" line becomes ".", and a "." label hides this row's
                                // label lines, separators and station texts.
                                if (text == "--btwn--")
                                {
                                    text = ".";
                                }
                                sLabel = text;
                                pLabelElement = GlobalFunctions.MakeTextElement(labelPoint, pPageLayout, sLabel, stationsTextStyle, rotation, HorizontalAlignment.Center, VerticalAlignment.Top, null, Anchor.TopLeftCorner);
                                if (sLabel == ".")
                                {
                                    bVisible = false;
                                    if (iPostCount == 1 | iPostCount == drs.Length)
                                    {
                                        bWriteText = aCrossingLayer.StationLabels;
                                    }
                                }
                                // Line heights are summed to size the top separators, and the
                                // widest line so far is kept in dInfoBoxXMax.
                                dLabelsHeight += pLabelElement.GetHeight();
                                dLabelWidth = pLabelElement.GetWidth();
                                if (dLabelWidth > dInfoBoxXMax)
                                {
                                    dInfoBoxXMax = dLabelWidth;
                                }
                                CIMTextGraphic textGraphic = (CIMTextGraphic)pLabelElement.GetGraphic();
                                // Each line's point moves to the band top, centred half the widest
                                // width so far right of the begin text, e.g. 4.0 + 1.2 / 2 = 4.6.
                                textGraphic.Shape = MapPointBuilderEx.CreateMapPoint(textEnvelope.XMax + dInfoBoxXMax * 0.5, envBand.YMax);
                                pLabelElement.SetGraphic(textGraphic);
                                pLabelElement.SetName($"{aCrossingLayer.BandName}.Label.{iPostCount}");
                                pLabelElement.SetVisible(bVisible);
                                geLabels.Add(pLabelElement);
                                // Keeps the right edge of the latest line, which positions the
                                // end-station text.
                                dStationsWidthTopLine = pLabelElement.GetBounds(false).XMax;
                            }
                        }

                        // The end-station text's top-right corner sits one begin-text width past
                        // the labels, at the band top.
                        Coordinate2D pStationPointEndMP = new Coordinate2D(dStationsWidthTopLine + textEnvelope.Width, pDefaultTileLinearUpperLeft.Y);
                        try
                        {
                            mpText = GlobalFunctions.MakeTextElement(pStationPointEndMP, pPageLayout, endEquationStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner);
                            thetext1 = mpText.GetBounds(true);
                            mpText.SetName($"{aCrossingLayer.BandName}.Station2.{iPostCount}");
                            geStations.Add(mpText);
                        }
                        catch (Exception) { }

                        // Each top separator runs down from the band top by the larger of its
                        // station text's height and the summed label heights.
                        double dFromHeight = textEnvelope.Height;
                        double dToHeight = thetext1.Height;
                        if (dLabelsHeight > dFromHeight)
                        {
                            dFromHeight = dLabelsHeight;
                        }
                        if (dLabelsHeight > dToHeight)
                        {
                            dToHeight = dLabelsHeight;
                        }
                        // The from piece stands at the left edge of the begin text and the to
                        // piece at the right edge of the end text.
                        Polyline pTopLineFrom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(textEnvelope.XMin, envBand.YMax), new Coordinate2D(textEnvelope.XMin, envBand.YMax - dFromHeight) });
                        Polyline pTopLineTo = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(thetext1.XMax, envBand.YMax), new Coordinate2D(thetext1.XMax, envBand.YMax - dToHeight) });
                        try
                        {
                            // Graphic is fetched, given the new line and set back so the change
                            // reaches the element; failures skip adding it to geBreaks.
                            CIMLineGraphic lineFrom = (CIMLineGraphic)pSeparatorElementFrom.GetGraphic();
                            lineFrom.Line = pTopLineFrom;
                            pSeparatorElementFrom.SetGraphic(lineFrom);
                            pSeparatorElementFrom.SetName($"{aCrossingLayer.BandName}.SeparatorTop.From.{iPostCount}");
                            geBreaks.Add(pSeparatorElementFrom);
                        }
                        catch (Exception) { }
                        try
                        {
                            CIMLineGraphic lineTo = (CIMLineGraphic)pSeparatorElementTo.GetGraphic();
                            lineTo.Line = pTopLineTo;
                            pSeparatorElementTo.SetGraphic(lineTo);
                            pSeparatorElementTo.SetName($"{aCrossingLayer.BandName}.SeparatorTop.To.{iPostCount}");
                            geBreaks.Add(pSeparatorElementTo);
                        }
                        catch (Exception) { }
                        // Visibility of the separators and station texts follows bVisible, which a
                        // "." label clears.
                        pSeparatorElementFrom.SetVisible(bVisible);
                        pSeparatorElementTo.SetVisible(bVisible);
                        textElement.SetVisible(bVisible);
                        mpText.SetVisible(bVisible);
                        // With station labels off, the first row shows only its from side and the
                        // last row only its to side, even when bVisible cleared them.
                        if (iPostCount == 1 & !bWriteText)
                        {
                            pSeparatorElementTo.SetVisible(false);
                            pSeparatorElementFrom.SetVisible(true);
                            textElement.SetVisible(true);
                            mpText.SetVisible(false);
                        }
                        if (iPostCount == drs.Length & !bWriteText)
                        {
                            pSeparatorElementTo.SetVisible(true);
                            pSeparatorElementFrom.SetVisible(false);
                            textElement.SetVisible(false);
                            mpText.SetVisible(true);
                        }

                        // A row without a category number gets no fill.
                        if (sCatNum == "") bDraw = true; else bDraw = false;
                        if (!bDraw)
                        {
                            if (flayer != null)
                            {
                                GraphicElement fill = null;
                                CIMRenderer renderer = flayer.GetRenderer();
                                // Fill Y sits SymbolLineLocation percent up the strip.
                                double dLinearY2 = pDefaultTileLinearLowerLeft.Y + (dStationsHeight) * .01 * aCrossingLayer.SymbolLineLocation;
                                if (renderer is CIMUniqueValueRenderer)
                                {
                                    fill = RenderSymbolFromFields(flayer, FromX, ToX, dLinearY2, envBand, pPageLayout, sCatNum);
                                }
                                else if (renderer is CIMSimpleRenderer)
                                {
                                    CIMSimpleRenderer simple = (CIMSimpleRenderer)renderer;
                                    CIMSymbol layerSymbol = simple.Symbol.Symbol;
                                    fill = GlobalFunctions.RenderlineSymbol(layerSymbol, FromX, ToX, dLinearY2, envBand, pPageLayout);
                                }
                                if (fill != null)
                                {
                                    geFill.Add(fill);
                                }
                            }
                            else if (linesym != null)
                            {
                                var fill = GlobalFunctions.RenderlineSymbol(linesym, FromX, ToX, aCrossingLayer.SymbolLineLocation, envBand, pPageLayout);
                                if (fill != null)
                                {
                                    geFill.Add(fill);
                                }
                            }
                        }

                        // The cursor moves to the end text's right edge, so the next row's begin
                        // text follows it directly.
                        dEnd2 = thetext1.XMax;
                        iPostCount++;
                    }
                }
                // The top layout group is built from station texts, top separators and labels
                // before the tile-end text is added to geStations, so that text stays outside it.
                var allstations = new List<Element>();
                allstations.AddRange(geStations);
                allstations.AddRange(geBreaks);
                allstations.AddRange(geLabels);
                // The tile's far border, the inset right edge for left-to-right and the inset left
                // edge otherwise, joins the bottom separators.
                List<Coordinate2D> allpolylines8 = new List<Coordinate2D> { pDefaultTileLinearUpperRight, pDefaultTileLinearLowerRight };
                if (rightToLeft)
                {
                    allpolylines8 = new List<Coordinate2D> { pDefaultTileLinearUpperLeft, pDefaultTileLinearLowerLeft };
                }

                Polyline pBeginSeparatorLine12 = ArcGIS.Core.Geometry.PolylineBuilderEx.CreatePolyline(allpolylines8);
                var pBeginSeparatorElement12 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBeginSeparatorLine12, lsBlackLine);
                geBottomBreaks.Add(pBeginSeparatorElement12);

                // Tile-end station text with its top-right corner at the inset right edge, level
                // with the band top.
                TextElement pMpBeginText1 = GlobalFunctions.MakeTextElement(new Coordinate2D(pDefaultTileLinearLowerRight.X, pDefaultTileLinearUpperLeft.Y), pPageLayout, pTile.dEndEquationStation.ToString(formatStation), tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.TopRightCorner);
                geStations.Add(pMpBeginText1);


                GroupElement gOutlines2 = null;
                GroupElement gOutlines = null;

                try
                {
                    // Grouping failures leave gOutlines null, and the SetAnchor call below then
                    // throws into the outer catch.
                    gOutlines = pPageLayout.GroupElements(allstations) as GroupElement;
                }
                catch (Exception) { }
                if (geFill.Count > 0)
                {
                    try
                    {
                        // Fills are grouped only when any exist, and the group is named
                        // BandName.Symbols.
                        pPageLayout.GroupElements(geFill).SetName(aCrossingLayer.BandName + ".Symbols");
                    }
                    catch (Exception) { }
                }

                try
                {
                    gOutlines2 = pPageLayout.GroupElements(geBottomBreaks) as GroupElement;
                }
                catch (Exception) { }
                // The packed top layout is moved so its top-middle X matches the centre of the
                // bottom separators' extent.
                var polylinecenter = gOutlines2.GetBounds(false).CenterCoordinate;
                gOutlines.SetAnchor(Anchor.TopMidPoint);
                gOutlines.SetX(polylinecenter.X);
                gOutlines.SetAnchor(Anchor.TopMidPoint);
                GraphicElement ge2 = null;
                GraphicElement ge2a = null;
                // Each top separator i is joined to bottom separator i: the top piece's two points
                // are followed by the bottom piece's two, giving one line from the band top down
                // through a connecting segment to the band bottom.
                for (int i = 0; i <= geBreaks.Count - 1; i++)
                {
                    ge2 = (GraphicElement)geBreaks[i];
                    // geBottomBreaks gets exactly two items per drawn row plus the border, while
                    // geBreaks gets at most two per row, so index i is always valid.
                    ge2a = (GraphicElement)geBottomBreaks[i];

                    CIMLineGraphic jres = (CIMLineGraphic)ge2.GetGraphic();
                    CIMLineGraphic resLine = (CIMLineGraphic)ge2a.GetGraphic();
                    if ((jres != null) & (resLine != null))
                    {

                        var polylineLeftGeom = (List<Coordinate2D>)((Multipart)PolylineBuilderEx.CreatePolyline(jres.Line)).Copy2DCoordinatesToList();
                        var polylineRightGeom = (List<Coordinate2D>)((Multipart)PolylineBuilderEx.CreatePolyline(resLine.Line)).Copy2DCoordinatesToList();
                        var contiguousPolyline = new List<Coordinate2D> { polylineLeftGeom[0], polylineLeftGeom[1], polylineRightGeom[0], polylineRightGeom[1] };

                        // The bottom element's line becomes its own segment traced twice; the full
                        // path lives in the top element.
                        var contiguousPolyline1 = new List<Coordinate2D> {
                    polylineRightGeom[0],
                    polylineRightGeom[1],
                    polylineRightGeom[0],
                    polylineRightGeom[1] };

                        var sharedPolylineGeom = PolylineBuilderEx.CreatePolyline(contiguousPolyline);
                        var sharedPolylineGeom1 = PolylineBuilderEx.CreatePolyline(contiguousPolyline1);

                        jres.Line = sharedPolylineGeom;
                        resLine.Line = sharedPolylineGeom1;
                        ge2.SetGraphic(jres);
                        ge2a.SetGraphic(resLine);
                        ge2.SetName($"{aCrossingLayer.BandName}.Separator.Linked.From.{i}");
                        ge2a.SetName($"{aCrossingLayer.BandName}.Separator.Linked.To.{i}");
                    }
                }

                try
                {
                    // The group holding the bottom separators is deleted from the layout once
                    // their points have been copied into the joined lines.
                    pPageLayout.DeleteElement(gOutlines2);
                }
                catch (Exception) { }

                try
                {
                    GroupElement f4 = ElementFactory.Instance.CreateGroupElement(pPageLayout, geStations);
                    gOutlines2.SetVisible(aCrossingLayer.BreakLines);
                    f4.SetVisible(aCrossingLayer.StationLabels);
                }
                catch (Exception) { }
            }
            catch (Exception error)
            {
                // A message containing "no row at" is reported as a page without data; any other
                // error is logged with its message.
                if (error.Message.Contains("no row at"))
                {
                    Globals.ProgressBox.WriteLine("There is no data for linear event band: " + aCrossingLayer.LayerName + " on page " + pTile.iPage + ".");
                }
                else
                {
                    Globals.ProgressBox.WriteLine("Error Drawing Linear Events Band " + aCrossingLayer.LayerName + ":  " + error.Message);
                }
            }
        }
        public void Decompress(Tile pTile, Layout pPageLayout, bool upperCase, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            // Every row's begin-station text and stacked labels are laid end to end along the band
            // top, starting off to the left, then that strip is centred on the band and its
            // separators are joined to separators at the true row edges.
            try
            {
                double dUnitMultiplier = 1;

                if (Units.ToUpper() == "US")
                {
                    dUnitMultiplier = 1;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dUnitMultiplier = 2.54;
                }
                else
                {
                    dUnitMultiplier = 1;
                }
                // A null BandRectangle throws here and ends in the outer catch.
                Envelope envBand = BandRectangle.GetBounds(false);
                Coordinate2D pDefaultTileLinearLowerLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMin);
                Coordinate2D pDefaultTileLinearUpperLeft = new Coordinate2D(envBand.XMin + pTile.dEngineerMatchLineWidth, envBand.YMax);
                Coordinate2D pDefaultTileLinearLowerRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMin);
                Coordinate2D pDefaultTileLinearUpperRight = new Coordinate2D(envBand.XMax - pTile.dEngineerMatchLineWidth, envBand.YMax);


                const double cmOffset = 0.0125;
                double dBandOffset = cmOffset * dUnitMultiplier;
                double dStationsWidth = pDefaultTileLinearLowerRight.X - pDefaultTileLinearLowerLeft.X;

                // X and Y hold the inset left and right X values; the line between them,
                // BorderLine, is divided among the rows to give each label's wrap width.
                double X = pDefaultTileLinearLowerLeft.X;
                double Y = pDefaultTileLinearLowerRight.X;
                double dMaxY = envBand.YMax;
                var MinY = envBand.YMin;
                var dEndSeparatorY = dMaxY - dBandOffset;

                SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.35, SimpleLineStyle.Solid);
                CIMLineSymbol lsBlackLine = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0), 0.50);
                if (BreakLinesSymbol != null)
                {
                    lsBlackLine = BreakLinesSymbol;
                }


                IList<Element> geBreaks = new List<Element>();
                IList<Element> geBreaks2 = new List<Element>();
                IList<Element> geMilePosts = new List<Element>();
                IList<Element> geFill = new List<Element>();
                IList<Element> geStations = new List<Element>();
                double dWidth = pDefaultTileLinearLowerLeft.X;
                int iLineLength = Convert.ToInt32(Math.Round(pTile.dEndStation - pTile.dBeginStation));
                string sSelectText1 = FormattableString.Invariant($"[Station1] < {pTile.dBeginStation} AND [Station2] > {pTile.dBeginStation}");
                string sSelectText2 = FormattableString.Invariant($"[Station1] >= {pTile.dBeginStation} AND [Station2] <= {pTile.dEndStation}");
                string sSelectText3 = FormattableString.Invariant($"[Station1] < {pTile.dEndStation} AND [Station2] > {pTile.dEndStation}");
                System.Data.DataRow[] dr1 = PolygonsTable.Select(sSelectText1, "Station1 ASC");
                System.Data.DataRow[] dr2 = PolygonsTable.Select(sSelectText2);
                System.Data.DataRow[] dr3 = PolygonsTable.Select(sSelectText3, "Station1 DESC");

                string sLastText = string.Empty;
                double dLastEquationStation1 = 0;
                double dLastStation1 = 0;
                int iPreviousMp = 0;
                int iPreviousMpPostedPb = 0;
                // Merging of equal descriptions starts from MergeMatchingDescriptions.
                bool bWordWrapAllowed = aCrossingLayer.MergeMatchingDescriptions;
                dLastStation1 = pTile.dBeginStation;
                dLastEquationStation1 = pTile.dBeginEquationStation;
                string sThisText = "";
                double dCount2 = 0;
                double dStation2 = 0;

                // Define a new DataTable
                System.Data.DataTable dt = MakeDT(aCrossingLayer.LayerName);

                if (dr1 != null)
                {
                    if (dr1.Length > 0)
                    {
                        DataRow drWetLocation = dr1[0];
                        PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, "", ref sThisText, ref bWordWrapAllowed, rightToLeft);
                        dLastStation1 = Convert.ToDouble(dr1[0]["Station2"]);
                        dLastEquationStation1 = Convert.ToDouble(dr1[0]["EQStation2"]);
                        sLastText = sThisText;
                    }
                }

                foreach (DataRow drWetLocation in dr2)
                {
                    PopulateDTPolygons(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, ref bWordWrapAllowed, rightToLeft);
                    dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                    dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                    sLastText = sThisText;
                    dCount2++;

                    if (Convert.ToDouble(drWetLocation["Station2"]) > Convert.ToDouble(dStation2))
                    {
                        dStation2 = Convert.ToDouble(drWetLocation["Station2"]);
                    }

                    if (dCount2 == dr2.Length && Math.Round(dStation2) < Math.Round(pTile.dEndStation) && dr3.Length == 0)
                    {
                        PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                    }
                }
                if (dr3 != null)
                {
                    if (dr3.Length > 0)
                    {
                        DataRow drWetLocation = dr3[0];
                        PopulateDTPolygonsLast(ref dt, drWetLocation, pTile, ref iPreviousMp, ref iPreviousMpPostedPb, ref dLastStation1, ref dLastEquationStation1, dWidth, iLineLength, dStationsWidth, sLastText, ref sThisText, bWordWrapAllowed, rightToLeft);
                        dLastStation1 = Convert.ToDouble(drWetLocation["Station2"]);
                        dLastEquationStation1 = Convert.ToDouble(drWetLocation["EQStation2"]);
                    }
                }

                // Right-to-left measures row edges leftward from the inset right edge.
                if (rightToLeft)
                {
                    dWidth = pDefaultTileLinearLowerRight.X;
                }

                // No working rows means nothing to draw; the method returns before creating any
                // element.
                if (dt.Rows.Count == 0) { return; }
                // Right-to-left sorts by descending ToStation so rows still run left to right on
                // the page.
                string sSortText = "FromStation ASC";
                if (rightToLeft)
                {
                    sSortText = "ToStation DESC";
                }
                System.Data.DataRow[] drs = dt.Select("", sSortText);
                TextStyle stationsTextStyle = aCrossingLayer.TextStyle;
                // Used as a running X cursor for the packed strip; the starting 0.2 is replaced
                // from the measuring element below.
                double dStationTextHeight = 0.2d;
                string sCatNum = "";
                FeatureLayer flayer = null;
                try
                {
                    flayer = GlobalFunctions.FindLayerByName(map, aCrossingLayer.LayerName);
                }
                catch (Exception) { }
                List<double> Heights = new List<double>();
                double FromX = 0;
                double ToX = 0;
                // Row count, which sets the wrap width and selects the single-row or
                // joined-separator drawing after the loop.
                int allpolygons = drs.Length;
                int j = 0;

                string BEGINMPstring = pTile.dBeginEquationStation.ToString(formatStation);
                string ENDMPstring = pTile.dEndEquationStation.ToString(formatStation);
                // Right-to-left swaps the begin and end strings, so the strip starts with the tile
                // end station.
                if (rightToLeft)
                {
                    BEGINMPstring = pTile.dEndEquationStation.ToString(formatStation);
                    ENDMPstring = pTile.dBeginEquationStation.ToString(formatStation);
                }

                // A measuring text is placed at X = −5; its right edge starts the cursor and its
                // size gives the station-text width and height, and the strip built from there is
                // moved onto the band afterwards.
                var testpt = new Coordinate2D(-5, envBand.YMax - dBandOffset);
                var ENDMP = GlobalFunctions.MakeTextElement(testpt, pPageLayout, BEGINMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);


                Envelope env = ENDMP.GetBounds(false);
                dStationTextHeight = env.XMax;

                //max of heights
                var maxHeight = env.Height;
                // Minimum separator height: one station-text height plus the band offset.
                maxHeight = env.Height + dBandOffset;
                var dStationText = env.Width;
                var BorderLine = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(X, dMaxY), new Coordinate2D(Y, dMaxY) });

                // Wrap width per label: strip width over the row count, e.g. 8.0 over 4 rows gives
                // 2.0; a single row gets the whole width.
                double dStationSpacing = 0;
                if (allpolygons > 1)
                    dStationSpacing = BorderLine.Length / allpolygons;
                else if (allpolygons <= 1)
                    dStationSpacing = BorderLine.Length;

                foreach (DataRow drWetLocation in drs)
                {
                    sCatNum = "";
                    if (!(drWetLocation["AllText"] is DBNull))
                    {
                        List<string> lines = drWetLocation["AllText"].ToString().Split('|').Select(line => upperCase ? line.ToUpper() : line).ToList();
                        var fromStation = Math.Round(Convert.ToDouble(drWetLocation["FromStation"]), 4);
                        var ToStation = Math.Round(Convert.ToDouble(drWetLocation["ToStation"]), 4);
                        double FromeqStation = Math.Round(Convert.ToDouble(drWetLocation["FromEQStation"]), 4);
                        double ToeqStation = Math.Round(Convert.ToDouble(drWetLocation["ToEQStation"]), 4);
                        var beginningEquationStation = FromeqStation.ToString(formatStation);
                        var endEquationStation = ToeqStation.ToString(formatStation);
                        // True row edges, used for the bottom separators and fills rather than for
                        // the packed texts.
                        if (!rightToLeft)
                        {
                            FromX = dWidth + (fromStation - pTile.dBeginStation) / iLineLength * dStationsWidth;
                            ToX = dWidth + (ToStation - pTile.dBeginStation) / iLineLength * dStationsWidth;
                        }
                        else
                        {
                            FromX = dWidth - (fromStation - pTile.dBeginStation) / iLineLength * dStationsWidth;
                            ToX = dWidth - (ToStation - pTile.dBeginStation) / iLineLength * dStationsWidth;
                        }
                        Envelope textEnvelope = null;
                        Element textElement = null;
                        // The begin text's top-right corner goes to the cursor plus the band
                        // offset, so the cursor then advances by that offset.
                        textElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dStationTextHeight + dBandOffset, envBand.YMax - dBandOffset), pPageLayout, beginningEquationStation, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopRightCorner);
                        geStations.Add(textElement);
                        textEnvelope = textElement.GetBounds(true);
                        dStationTextHeight = textEnvelope.XMax;
                        // The separator in front of the labels runs from the band top down
                        // maxHeight, one band offset right of the begin text.
                        Polyline separator = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dStationTextHeight + dBandOffset, envBand.YMax), new Coordinate2D(dStationTextHeight + dBandOffset, envBand.YMax - maxHeight) });
                        if (sThisText.Contains("| -From Station To Station-"))
                        {
                            sThisText = sThisText.Replace("| -From Station To Station-", "\n" + beginningEquationStation + " To " + endEquationStation);
                            if (upperCase)
                            {
                                sThisText = sThisText.ToUpper();
                            }
                        }

                        IList<Element> pTextChunkElements = new List<Element>();
                        TextElement pLabelElement = null;
                        Envelope labelEnvelope = null;
                        Envelope CurrentBounds = null;
                        GroupElement g = null;
                        bool verticalText = true;
                        foreach (string sthisTextLine2 in lines)
                        {
                            bool bDraw = false;
                            if (!string.IsNullOrEmpty(sthisTextLine2))
                            {
                                var text = sthisTextLine2;
                                string label = text;
                                if (!string.IsNullOrEmpty(label))
                                {
                                    double y = 0;
                                    // The first line's top-left sits right of the begin text;
                                    // later lines hang below the stacked lines so far, centred on
                                    // them.
                                    if (labelEnvelope != null)
                                    {
                                        y = envBand.YMax - CurrentBounds.Height - dBandOffset;
                                        pLabelElement = GlobalFunctions.MakeTextElement(new Coordinate2D(CurrentBounds.Center.X, y), pPageLayout, text, stationsTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null, Anchor.TopMidPoint);
                                    }
                                    else
                                    {
                                        y = envBand.YMax - dBandOffset;
                                        pLabelElement = GlobalFunctions.MakeTextElement(new Coordinate2D(dStationTextHeight + dBandOffset, y), pPageLayout, text, stationsTextStyle, 0, HorizontalAlignment.Center, VerticalAlignment.Top, null, Anchor.TopLeftCorner);
                                    }

                                    if (!(drWetLocation[4].ToString().Length == 0 || drWetLocation[4] is DBNull))
                                    {


                                        // Marker rows get an invisible "." placeholder and
                                        // verticalText false.
                                        if (drWetLocation[4].ToString().ToLower().Contains("--frst--") || drWetLocation[4].ToString().ToLower().Contains("--btwn--") || drWetLocation[4].ToString().ToLower().Contains("--last--"))
                                        {
                                            var txt = pLabelElement.TextProperties;
                                            txt.Text = ".";
                                            pLabelElement.SetTextProperties(txt);
                                            pLabelElement.SetVisible(false);
                                            verticalText = false;
                                            labelEnvelope = pLabelElement.GetBounds(false);
                                        }
                                        else
                                        {
                                            sThisText = "";
                                            var spcCount = label.Length;
                                            // Same shrinking-width loop as the in-place methods,
                                            // but fitted to dStationSpacing and going down to a
                                            // break width of 4.
                                            if (aCrossingLayer.WordWrap)
                                            {
                                                do
                                                {
                                                    //Remove Space From the Begining until Neat Width is Found
                                                    text = WordWrap(label, spcCount);
                                                    var txt = pLabelElement.TextProperties;
                                                    txt.Text = text.Trim();
                                                    pLabelElement.SetTextProperties(txt);

                                                    double dRoundedTextWidth = Math.Round(pLabelElement.GetWidth(), 2);
                                                    double dRoundedTextHeight = Math.Round(pLabelElement.GetHeight(), 2);

                                                    if (dRoundedTextWidth <= dStationSpacing || dRoundedTextHeight >= envBand.Height)
                                                        break;
                                                    spcCount--;
                                                } while (spcCount > 3);
                                            }
                                            if (sCatNum == "")
                                            {
                                                bDraw = true;
                                            }
                                            else
                                            {
                                                bDraw = false;
                                            }
                                        }
                                        // Bounds are re-read after wrapping so the union covers
                                        // the final text.
                                        labelEnvelope = pLabelElement.GetBounds(false);

                                        pTextChunkElements.Add(pLabelElement);
                                        if (pTextChunkElements.Count > 1)
                                        {
                                            try { CurrentBounds = CurrentBounds.Union(pLabelElement.GetBounds(false)); } catch (Exception) { CurrentBounds = labelEnvelope; }
                                        }
                                        else if (pTextChunkElements.Count == 1)
                                        {
                                            CurrentBounds = labelEnvelope;
                                        }

                                        // A fill between the true row edges is made when bDraw is
                                        // false, with SymbolLineLocation passed as the Y value.
                                        if (!bDraw)
                                        {
                                            GraphicElement geFillet = null;
                                            if (flayer != null)
                                            {
                                                CIMRenderer renderer = flayer.GetRenderer();
                                                if (renderer is CIMUniqueValueRenderer)
                                                {
                                                    //find the symbol based on the cat num
                                                    geFillet = RenderSymbolFromFields(flayer, FromX, ToX, aCrossingLayer.SymbolLineLocation, envBand, pPageLayout, sCatNum);
                                                }
                                                else if (renderer is CIMSimpleRenderer)
                                                {
                                                    CIMSimpleRenderer simple = (CIMSimpleRenderer)renderer;
                                                    CIMSymbol layerSymbol = simple.Symbol.Symbol;
                                                    geFillet = GlobalFunctions.RenderlineSymbol(layerSymbol, FromX, ToX, aCrossingLayer.SymbolLineLocation, envBand, pPageLayout);
                                                }

                                                if (geFillet != null)
                                                {
                                                    geFill.Add(geFillet);
                                                }
                                            }
                                            else if (linesym != null)
                                            {
                                                geFillet = GlobalFunctions.RenderlineSymbol(linesym, FromX, ToX, aCrossingLayer.SymbolLineLocation, envBand, pPageLayout);
                                                if (geFillet != null)
                                                {
                                                    geFill.Add(geFillet);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The group's top-left moves one station-text width right of the cursor,
                        // one band offset below the stacked top.
                        g = ElementFactory.Instance.CreateGroupElement(pPageLayout, pTextChunkElements);
                        g.SetAnchor(Anchor.TopLeftCorner);
                        g.SetAnchorPoint(new Coordinate2D(dStationTextHeight + dStationText, CurrentBounds.YMax - dBandOffset));
                        g.SetX(dStationTextHeight + dStationText);
                        CurrentBounds = g.GetBounds(false);
                        // maxHeight becomes the group height plus the offset when the group is
                        // taller than the previous maxHeight, otherwise the begin text's height
                        // plus the offset; each row's value is kept in Heights.
                        if (CurrentBounds.Height > maxHeight) { maxHeight = CurrentBounds.Height + dBandOffset; } else { maxHeight = textEnvelope.Height + dBandOffset; }
                        Heights.Add(maxHeight);
                        if (!verticalText)
                            pLabelElement.SetVisible(verticalText);
                        // The cursor moves to the group's right edge.
                        dStationTextHeight = CurrentBounds.XMax;
                        geMilePosts.Add(g);
                        // With one row the loop stops here, before any separator is made; the
                        // single-row branch below draws the tile borders instead.
                        if (allpolygons == 1) break;

                        Polyline separator2 = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(dStationTextHeight + dBandOffset, envBand.YMax), new Coordinate2D(dStationTextHeight + dBandOffset, envBand.YMax - maxHeight) });
                        // Both the separator in front of the labels and the one after them are
                        // added for every row, so geBreaks holds them in pairs.
                        if (j == drs.Length - 1)
                        {
                            var sider1 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, separator, lsBlackLine);
                            geBreaks.Add(sider1);

                            var sider2 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, separator2, lsBlackLine);
                            geBreaks.Add(sider2);
                        }
                        else
                        {
                            var sider1 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, separator, lsBlackLine);
                            geBreaks.Add(sider1);

                            var sider2 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, separator2, lsBlackLine);
                            geBreaks.Add(sider2);
                        }

                        Polyline pSeparatorLine2 = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pDefaultTileLinearLowerLeft, pDefaultTileLinearUpperLeft });

                        // Bottom separators start 8.5 percent up the inset left edge.
                        var mpPoint = GeometryEngine.Instance.QueryPoint(pSeparatorLine2, SegmentExtensionType.NoExtension, 0.085, AsRatioOrLength.AsRatio);

                        dEndSeparatorY = mpPoint.Coordinate2D.Y;

                        // Bottom separators stand at the row's true from and to X, in the same
                        // pair order as geBreaks.
                        Polyline pBeginSeparatorLine2 = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(FromX, dEndSeparatorY), new Coordinate2D(FromX, envBand.YMin) });
                        GraphicElement pBeginSeparatorElement2 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pBeginSeparatorLine2, lsBlackLine);
                        geBreaks2.Add(pBeginSeparatorElement2);

                        Polyline pEndSeparatorLine21 = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { new Coordinate2D(ToX, dEndSeparatorY), new Coordinate2D(ToX, envBand.YMin) });
                        GraphicElement pEndSeparatorElement21 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pEndSeparatorLine21, lsBlackLine);
                        geBreaks2.Add(pEndSeparatorElement21);

                        j++;
                    }
                }

                var allstations = new List<Element>();
                allstations.AddRange(geStations);
                allstations.AddRange(geMilePosts);
                allstations.AddRange(geBreaks);
                // The packed strip is grouped and its top-middle placed at the band's top centre.
                GroupElement gOutlines = ElementFactory.Instance.CreateGroupElement(pPageLayout, allstations);
                Coordinate2D outlinexy3 = envBand.CenterCoordinate;
                outlinexy3.Y = envBand.YMax;
                gOutlines.SetAnchor(Anchor.TopMidPoint);
                gOutlines.SetAnchorPoint(outlinexy3);
                gOutlines.SetX(outlinexy3.X);
                // Tallest row's separator height, used for every joined line. Heights is empty
                // only when every row's AllText is null, and Max then throws into the outer catch.
                double dMaxHeight = Heights.Max();
                IList<Element> geBreakLines = new List<Element>();

                // One row: plain borders at both inset edges in BreakLinesSymbol.
                if (allpolygons <= 1)
                {
                    try
                    {
                        //handles only one crossing.
                        Polyline leftBorder = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pDefaultTileLinearUpperLeft, pDefaultTileLinearLowerLeft });
                        Polyline rightBorder = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pDefaultTileLinearUpperRight, pDefaultTileLinearLowerRight });
                        GraphicElement geLeftBorder = ElementFactory.Instance.CreateGraphicElement(pPageLayout, leftBorder, BreakLinesSymbol);
                        GraphicElement geRightBorder = ElementFactory.Instance.CreateGraphicElement(pPageLayout, rightBorder, BreakLinesSymbol);
                        geBreakLines.Add(geLeftBorder);
                        geBreakLines.Add(geRightBorder);
                        if (aCrossingLayer.StationLabels)
                        {
                            try
                            {
                                // Station texts are deleted, and the begin and end texts are
                                // rebuilt at the inset edges; deletion errors are ignored.
                                pPageLayout.DeleteElements(geStations);
                                if (geStations.Count > 0)
                                {
                                    geStations.RemoveAt(0);
                                    pPageLayout.DeleteElement(ENDMP);
                                }
                                if (ENDMP != null)
                                {
                                    pPageLayout.DeleteElement(ENDMP);
                                }
                            }
                            catch (Exception) { }
                            ENDMP = GlobalFunctions.MakeTextElement(testpt, pPageLayout, BEGINMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);
                            Coordinate2D beginPoint = new Coordinate2D(pDefaultTileLinearUpperLeft.X, envBand.YMax - dBandOffset);
                            // Rebuilt begin text with its bottom-right corner at the inset left
                            // edge, one band offset below the band top.
                            ENDMP = GlobalFunctions.MakeTextElement(beginPoint, pPageLayout, BEGINMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Bottom, null, Anchor.BottomRightCorner);
                            ENDMP.SetAnchorPoint(beginPoint);
                            ENDMP.SetX(beginPoint.X);
                            Coordinate2D endPoint = new Coordinate2D(pDefaultTileLinearUpperRight.X, envBand.YMax - dBandOffset);
                            TextElement endPointText = GlobalFunctions.MakeTextElement(endPoint, pPageLayout, ENDMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopRightCorner);
                            endPointText.SetAnchor(Anchor.TopRightCorner);
                            endPointText.SetAnchorPoint(endPoint);
                            endPointText.SetX(endPoint.X);
                            geStations.Add(ENDMP);
                            geStations.Add(endPointText);
                        }
                    }
                    catch (Exception)
                    { }
                }
                else if (allpolygons > 1)
                {
                    // Top separator i is paired with bottom separator i: the joined line drops
                    // from the band top by dMaxHeight, runs to the top of the bottom separator,
                    // then down to the band bottom.
                    for (int i = 0; i <= geBreaks2.Count - 1; i++)
                    {
                        try
                        {
                            GraphicElement ge2 = (GraphicElement)geBreaks[i];
                            GraphicElement ge3 = (GraphicElement)geBreaks2[i];

                            var polyLeftSx = ge2.GetX();
                            var polyRightSx = ge3.GetX();
                            ge2.GetY();
                            ge3.GetY();
                            var maxHead = dMaxHeight;
                            var height4 = ge3.GetHeight();

                            var xCoord1 = new Coordinate2D(polyLeftSx, envBand.YMax);
                            var yCoord1 = new Coordinate2D(polyLeftSx, dMaxY - maxHead);
                            // The bottom separator's height gives the Y where its part of the
                            // joined line starts.
                            var xCoord2 = new Coordinate2D(polyRightSx, MinY + height4);
                            var yCoord2 = new Coordinate2D(polyRightSx, envBand.YMin);

                            var mpoint = new List<Coordinate2D> { xCoord1, yCoord1, xCoord2, yCoord2 };

                            // Between the first and last pair only even indices are joined; even
                            // indices are each row's leading pair and odd ones its trailing pair.
                            if (i > 0 && i < geBreaks2.Count - 1)
                            {

                                if (i % 2 == 0)
                                {
                                    Polyline drawnLine = PolylineBuilderEx.CreatePolyline(mpoint);
                                    var geSeparatorElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, drawnLine, BreakLinesSymbol);

                                    geBreakLines.Add(geSeparatorElement);

                                }

                            }
                            else if (i == 0 || i == geBreaks2.Count - 1)
                            {
                                Polyline drawnLine = PolylineBuilderEx.CreatePolyline(mpoint);
                                var geSeparatorElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, drawnLine, BreakLinesSymbol);

                                geBreakLines.Add(geSeparatorElement);

                            }


                        }
                        catch (Exception)
                        {

                        }
                    }
                    try
                    {

                        //Handles the last odd station element number if there are an odd amount of crossings
                        if (geBreaks.Count > geBreaks2.Count)
                        {
                            GraphicElement ge2 = (GraphicElement)geBreaks[geBreaks.Count - 1];
                            GraphicElement ge3 = (GraphicElement)geBreaks2[geBreaks2.Count - 1];

                            var polyLeftSx = ge2.GetX();
                            var polyRightSx = ge3.GetX();
                            ge2.GetY();
                            ge3.GetY();
                            var maxHead = dMaxHeight;
                            var height4 = ge3.GetHeight();

                            var xCoord1 = new ArcGIS.Core.Geometry.Coordinate2D(polyLeftSx, envBand.YMax);
                            var yCoord1 = new ArcGIS.Core.Geometry.Coordinate2D(polyLeftSx, dMaxY - maxHead);
                            var xCoord2 = new ArcGIS.Core.Geometry.Coordinate2D(polyRightSx, MinY + height4);
                            var yCoord2 = new ArcGIS.Core.Geometry.Coordinate2D(polyRightSx, envBand.YMin);

                            var mpoint = new List<Coordinate2D> { xCoord1, yCoord1, xCoord2, yCoord2 };

                            Polyline lineBorder = PolylineBuilderEx.CreatePolyline(mpoint);
                            var geSeparatorElement = ElementFactory.Instance.CreateGraphicElement(pPageLayout, lineBorder, BreakLinesSymbol);

                            geBreakLines.Add(geSeparatorElement);
                        }
                    }

                    catch (Exception)
                    {

                    }

                    try
                    {

                        // The tile-end text is placed just right of the centred strip, anchored by
                        // its top-right corner.
                        if (aCrossingLayer.StationLabels)
                        {
                            Envelope polyLine1 = gOutlines.GetBounds(false);
                            Coordinate2D oCoord1 = new Coordinate2D(polyLine1.XMax + dBandOffset, envBand.YMax - dBandOffset);
                            TextElement mpText2 = GlobalFunctions.MakeTextElement(oCoord1, pPageLayout, ENDMPstring, tsStationsTextStyle, 90, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopRightCorner);
                            mpText2.SetAnchor(Anchor.TopRightCorner);
                            mpText2.SetAnchorPoint(oCoord1);
                            mpText2.SetX(oCoord1.X);

                        }
                    }

                    catch (Exception)
                    {
                    }
                }

                // The original top and bottom pieces are deleted once the joined lines stand in
                // for them.
                for (int i = 0; i <= geBreaks2.Count - 1; i++)
                {
                    try
                    {
                        pPageLayout.DeleteElement(geBreaks[i]);
                        pPageLayout.DeleteElement(geBreaks2[i]);
                    }
                    catch (Exception)
                    { }
                }

                try
                {
                    IList<Element> geTextElements = new List<Element>();
                    GroupElement gStations = ElementFactory.Instance.CreateGroupElement(pPageLayout, geStations);
                    GroupElement gBreakLines = ElementFactory.Instance.CreateGroupElement(pPageLayout, geBreakLines);
                    GroupElement gLabels = ElementFactory.Instance.CreateGroupElement(pPageLayout, geMilePosts);
                    // Groups are named after the band so they can be found on the layout by name.
                    gStations.SetName(aCrossingLayer.BandName + ".Stations");
                    gBreakLines.SetName(aCrossingLayer.BandName + ".Breaklines");
                    gLabels.SetName(aCrossingLayer.BandName + ".Labels");
                    gStations.SetVisible(aCrossingLayer.StationLabels);
                    gBreakLines.SetVisible(aCrossingLayer.BreakLines);
                    // Labels hide when DrawNoText is set; stations and break lines follow their
                    // own flags.
                    gLabels.SetVisible(!aCrossingLayer.DrawNoText);
                    geTextElements.Add(gStations);
                    geTextElements.Add(gBreakLines);
                    geTextElements.Add(gLabels);


                    GroupElement gBand = ElementFactory.Instance.CreateGroupElement(pPageLayout, geTextElements);
                    gBand.SetName(BandRectangle.Name + "." + aCrossingLayer.LayerName);


                }
                catch (Exception error)
                {
                    Globals.ProgressBox.WriteLine($"(1) Error Drawing Polygons for {aCrossingLayer.LayerName} in {aCrossingLayer.BandName}:  {error.Message}");
                }
            }
            catch (Exception error)
            {
                // A message containing "no row at" is reported as a page without data; any other
                // error is logged with its message.
                if (error.Message.Contains("no row at"))
                {
                    Globals.ProgressBox.WriteLine($"There is no data for polygon band: {aCrossingLayer.LayerName} on page {pTile.iPage}:  {error.Message}");
                }
                else
                {
                    Globals.ProgressBox.WriteLine("Error Drawing Polygon Band " + aCrossingLayer.LayerName + ":  " + error.Message);
                }
            }
        }
        #endregion
        #region DogLeg
        /// <summary>
        /// Rebuilds a separator element's line as a dog leg around a label outline. Left to right:
        /// down at Outline.XMax + modOffset from the border top to one offset below the outline,
        /// then to dToX at Outline.YMax + dOffset, then down to the border bottom.
        /// </summary>
        public void makeDogLeg(GraphicElement pSeparatorElementTo, Envelope BorderEnvelope, Envelope Outline, double dFromX, double dToX, double dOffset, double dStationsWidth, bool offsetStations, bool rightToLeft)
        {

            try
            {
                double modOffset = dOffset;
                if (offsetStations)
                {
                    // Room for a station text is added to the offset, e.g. 0.0125 + 0.3 = 0.3125.
                    modOffset = modOffset + dStationsWidth;
                }
                CIMLineGraphic jres = (CIMLineGraphic)pSeparatorElementTo.GetGraphic();
                List<Coordinate2D> contiguousPolyline = new List<Coordinate2D>();
                Polyline sharedPolylineGeom;


                // The left-to-right points are always built first and replaced when rightToLeft is
                // set.
                contiguousPolyline = new List<Coordinate2D>
                {
                    new Coordinate2D(Outline.XMax + modOffset, BorderEnvelope.YMax),
                    new Coordinate2D(Outline.XMax + modOffset, Outline.YMin - dOffset),
                    new Coordinate2D(dToX, Outline.YMax + dOffset),
                    new Coordinate2D(dToX, BorderEnvelope.YMin)
                };
                sharedPolylineGeom = PolylineBuilderEx.CreatePolyline(contiguousPolyline);



                // Right to left: the leg runs at Outline.XMin − modOffset from the outline top to
                // one offset below it, then level to dToX, then down to the border bottom.
                if (rightToLeft)
                {
                    contiguousPolyline = new List<Coordinate2D>
                    {
                        new Coordinate2D(Outline.XMin - modOffset, Outline.YMax),
                        new Coordinate2D(Outline.XMin - modOffset, Outline.YMin - dOffset),
                        new Coordinate2D(dToX, Outline.YMin - dOffset),
                        new Coordinate2D(dToX, BorderEnvelope.YMin)
                    };

                    sharedPolylineGeom = PolylineBuilderEx.CreatePolyline(contiguousPolyline);

                }

                // The graphic is fetched, edited and set back so the change reaches the element.
                jres.Line = sharedPolylineGeom;
                pSeparatorElementTo.SetGraphic(jres);
            }

            catch (Exception error)
            {
                // Errors are logged and leave the element's line as it was.
                Globals.ProgressBox.WriteLine("Could not create dogleg:  " + error.Message);

            }
        }


        #endregion
        #region Utility Functions
        /// <summary>
        /// RENDER SYMBOL
        /// uses feature properites to render line symbols 
        /// based on the feature layer
        /// </summary>
        /// <param name="pflayer"></param>
        /// <param name="dFromX"></param>
        /// <param name="dToX"></param>        
        /// <param name="dLinearY"></param>
        /// <param name="EnvBand"></param>
        /// <param name="pPageLayout"></param>
        /// <param name="sUniqueCatName"></param>
        /// <returns name="GraphicElement"></returns>
        private GraphicElement RenderSymbolFromFields(FeatureLayer pflayer, double dFromX, double dToX, double dLinearY, Envelope EnvBand, Layout pPageLayout, string sUniqueCatName)
        {
            try
            {
                // Simple renderer: its one symbol for every category. Unique-value renderer with
                // exactly one field: the first class of the first group whose first value equals
                // sUniqueCatName, compared exactly and case-sensitively. Anything else returns
                // null.
                CIMRenderer t = pflayer.GetRenderer();

                if (t is CIMSimpleRenderer)
                {
                    CIMSymbolReference symbol = ((CIMSimpleRenderer)t).Symbol;
                    return GlobalFunctions.RenderlineSymbol(symbol.Symbol, dFromX, dToX, dLinearY, EnvBand, pPageLayout);
                }
                else if (t is CIMUniqueValueRenderer)
                {
                    var r = (CIMUniqueValueRenderer)pflayer.GetRenderer();

                    // Renderers keyed on more than one field give no fill.
                    if (r.Fields.Count() == 1)
                    {
                        foreach (var gr in r.Groups[0].Classes)
                        {
                            // Only the first value of each class is compared, so extra values on a
                            // class never match.
                            string strDescription = gr.Values[0].FieldValues[0];
                            if (strDescription == sUniqueCatName)
                            {
                                return GlobalFunctions.RenderlineSymbol(gr.Symbol.Symbol, dFromX, dToX, dLinearY, EnvBand, pPageLayout);

                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                // Errors, including a renderer without groups, are logged and give null.
                Globals.ProgressBox.WriteLine($"Could not render symbol for {sUniqueCatName}. Error: {error.Message}.");
                return null;
            }
            return null;
        }
        /// <summary>
        /// POPULATES DATATABLE FROM WETLANDS TABLE IN DATABASE
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="drWetLocation"></param>
        /// <param name="pTile"></param>
        /// <param name="iPreviousBeginMP"></param>
        /// <param name="iPreviousBeginPlusFootage"></param>
        /// <param name="dPreviousStation2"></param>
        /// <param name="dPreviousEQStation2"></param>
        /// <param name="dCurrentX"></param>
        /// <param name="iLineLength"></param>
        /// <param name="dWidth"></param>
        /// <param name="sPreviousText"></param>
        /// <param name="sThisText"></param>
        /// <param name="bCollapsed"></param>
        private void PopulateDTPolygons(ref DataTable dt, DataRow drWetLocation, Tile pTile,
            ref int iPreviousBeginMP,
            ref int iPreviousBeginPlusFootage,
            ref double dPreviousStation2,
            ref double dPreviousEQStation2,
            double dCurrentX,
            double iLineLength,
            double dWidth,
            string sPreviousText,
            ref string sThisText,
            ref bool bCollapsed, bool rightToLeft)
        {
            // Adds up to two rows to dt for one source row: a "--btwn--" gap row when the row
            // starts after the previous end, then the row itself, possibly merged into the
            // previous one. The ref parameters carry the previous end, MP, footage and text to the
            // next call.
            try
            {
                // "Wetlands.Description" is used when present, else "Description1"; with neither,
                // reading the field throws and the catch logs it.
                string sDescriptionField = "Wetlands.Description";
                if (drWetLocation.Table.Columns.IndexOf("Wetlands.Description") > -1)
                {
                    sDescriptionField = "Wetlands.Description";
                }
                else if (drWetLocation.Table.Columns.IndexOf("Description1") > -1)
                {
                    sDescriptionField = "Description1";
                }
                double dFromX = 0;
                double dToX = 0;
                double dStation1 = 0;
                double dStation2 = 0;
                double eqStation1 = 0;
                double eqStation2 = 0;
                string sDescription = "";
                int MP1 = 0;
                int MP2 = 0;
                int ftStation1 = 0;
                int ftStation2 = 0;

                dStation1 = Convert.ToDouble(drWetLocation["Station1"]);
                dStation2 = Convert.ToDouble(drWetLocation["Station2"]);
                eqStation1 = Convert.ToDouble(drWetLocation["EQStation1"]);
                eqStation2 = Convert.ToDouble(drWetLocation["EQStation2"]);
                sDescription = drWetLocation[sDescriptionField].ToString();
                MP1 = 0;
                MP2 = 0;
                ftStation1 = 0;
                ftStation2 = 0;




                // Rows starting after the tile end add nothing; others are clamped to the tile,
                // e.g. 900 to 1300 in a 1000 to 2000 tile becomes 1000 to 1300.
                if (dStation1 > pTile.dEndStation)
                {
                    return;
                }
                if (dStation1 < pTile.dBeginStation) dStation1 = pTile.dBeginStation;
                if (dStation2 > pTile.dEndStation) dStation2 = pTile.dEndStation;

                System.Data.DataRow pRow;
                pRow = dt.NewRow();

                //Fill in the gap from the previous station
                if (Math.Round(dStation1) > Math.Round(dPreviousStation2))
                {


                    // The gap test compares whole-number roundings, e.g. previous end 1300.2 and
                    // start 1300.4 add no gap row, while 1300 and 1302 do.
                    if (rightToLeft)
                    {
                        dFromX = dCurrentX - (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        dToX = dCurrentX - (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    else
                    {
                        dFromX = dCurrentX + (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        dToX = dCurrentX + (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    // The gap row spans from the previous end to this start, with the previous EQ
                    // end, MP and footage.
                    pRow[2] = dFromX;
                    pRow[3] = dToX;
                    pRow[4] = "--btwn--";
                    pRow[5] = dPreviousStation2;
                    pRow[6] = dStation1;
                    pRow[7] = dPreviousEQStation2;
                    pRow[8] = eqStation1;
                    if (!double.IsNaN((double)iPreviousBeginMP))
                    {
                        pRow[9] = iPreviousBeginMP;
                    }
                    if (!double.IsNaN((double)MP1))
                    {
                        pRow[10] = MP1;
                    }
                    if (!double.IsNaN((double)iPreviousBeginPlusFootage))
                    {
                        pRow[12] = iPreviousBeginPlusFootage;
                    }
                    if (!double.IsNaN((double)ftStation1))
                    {
                        pRow[13] = ftStation1;
                    }
                    // Gap rows never ask for from-to station text.
                    pRow[14] = Convert.ToInt32(false);
                    pRow[15] = dStation1;
                    dt.Rows.Add(pRow);
                }

                //part two of table update

                if (rightToLeft)
                {
                    // Row X from the clamped stations, subtracted from dCurrentX for right-to-left
                    // and added otherwise.
                    dFromX = dCurrentX - (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                    dToX = dCurrentX - (dStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                }
                else
                {
                    dFromX = dCurrentX + (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                    dToX = dCurrentX + (dStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                }

                bool bAdd = false;

                // Null descriptions keep the earlier ToString value.
                if (!(drWetLocation[sDescriptionField] is DBNull))
                {
                    sDescription = drWetLocation[sDescriptionField].ToString();
                }


                // The marker is cut from the text and DrawFromToStation set to 1 for this row.
                if (sDescription.Contains("| -From Station To Station-"))
                {
                    sDescription = sDescription.Replace("| -From Station To Station-", "");
                    bAdd = true;
                }
                // Returned through sThisText so the caller can pass it back as the next row's
                // previous text.
                sThisText = sDescription;

                //If current text is the same as the previous one, update the existing
                //dt-table entry, versus adding a new one.  Effectively, drawing one 
                //stacked text-box versus a new one.

                if (sThisText == sPreviousText && Math.Round(dStation1) <= Math.Round(dPreviousStation2))
                {
                    // Merge: same text as the previous row and a start at or before its end. Gap
                    // and merge tests exclude each other, so the removed last row is the previous
                    // row's; e.g. "PFO" 1100 to 1300 then "PFO" 1300 to 1450 become one row 1100
                    // to 1450.
                    if (dt.Rows.Count > 0)
                    {
                        DataRow drrow = dt.Rows[dt.Rows.Count - 1];

                        dFromX = Convert.ToDouble(drrow[2]);
                        dStation1 = Convert.ToDouble(drrow[5]);
                        eqStation1 = Convert.ToDouble(drrow[7]);
                        MP1 = Convert.ToInt32(drrow[9]);
                        ftStation1 = Convert.ToInt32(drrow[12]);
                        //remove the existing row
                        dt.Rows.Remove(drrow);


                        // The merged start values go back through ref so PopulateDTPolygonsLast
                        // can reuse them.
                        iPreviousBeginMP = MP1;
                        iPreviousBeginPlusFootage = ftStation1;
                        bCollapsed = true;
                    }
                }
                else
                {

                    bCollapsed = false;
                }
                // Column order follows MakeDT: X in 2 and 3, text in 4, stations in 5 to 8, MP in
                // 9 and 10, footage in 12 and 13.
                pRow = dt.NewRow();
                pRow[2] = dFromX;
                pRow[3] = dToX;
                pRow[4] = sDescription;
                pRow[5] = dStation1;
                pRow[6] = dStation2;
                pRow[7] = eqStation1;
                pRow[8] = eqStation2;
                if (!double.IsNaN((double)MP1))
                {
                    pRow[9] = MP1;
                }
                if (!double.IsNaN((double)MP2))
                {
                    pRow[10] = MP2;
                }
                if (!double.IsNaN((double)ftStation1))
                {
                    pRow[12] = ftStation1;
                }
                if (!double.IsNaN((double)ftStation2))
                {
                    pRow[13] = ftStation2;
                }
                // ORDERBYME gets the row's start station.
                pRow[14] = Convert.ToInt32(bAdd);
                pRow[15] = dStation1;

                try
                {
                    // CatNum is copied when the source has it and it is not null; errors are
                    // ignored, leaving the row without a category.
                    if (drWetLocation.Table.Columns.IndexOf("CatNum") > -1)
                    {
                        if (!(drWetLocation["CatNum"] is System.DBNull))
                        {
                            pRow[11] = drWetLocation["CatNum"];
                        }
                    }
                }
                catch (Exception)
                { }
                dt.Rows.Add(pRow);
            }
            catch (Exception error)
            {
                // Any other failure is logged and this source row adds nothing more.
                Globals.ProgressBox.WriteLine("There was an error reading from the table WetLocation: " + error.Message);

            }
        }

        /// <summary>
        /// POPULATES DATATABLE FROM WETLANDS TABLE IN DATABASE
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="drWetLocation"></param>
        /// <param name="pTile"></param>
        /// <param name="iPreviousMP"></param>
        /// <param name="iPreviousPlusFootage"></param>
        /// <param name="dPreviousStation2"></param>
        /// <param name="dPreviousEQStation2"></param>
        /// <param name="dCurrentX"></param>
        /// <param name="iLineLength"></param>
        /// <param name="dWidth"></param>
        /// <param name="sLastText"></param>
        /// <param name="sThisText"></param>
        /// <param name="bCollapsed"></param>
        private void PopulateDTPolygonsLast(ref DataTable dt, DataRow drWetLocation, Tile pTile,
            ref int iPreviousMP,
            ref int iPreviousPlusFootage,
            ref double dPreviousStation2,
            ref double dPreviousEQStation2,
            double dCurrentX,
            int iLineLength,
            double dWidth,
            string sLastText,
            ref string sThisText,
            bool bCollapsed, bool rightToLeft)
        {
            // Variant for a tile's final row: gap and merge as in PopulateDTPolygons, then the row
            // is stretched to the tile end or followed by a "--last--" filler row. bCollapsed is
            // only read here.
            try
            {
                string sDescriptionField = "Wetlands.Description";
                if (drWetLocation.Table.Columns.IndexOf("Wetlands.Description") > -1)
                {
                    sDescriptionField = "Wetlands.Description";
                }
                else if (drWetLocation.Table.Columns.IndexOf("Description1") > -1)
                {
                    sDescriptionField = "Description1";
                }
                double dFromX = 0;
                double dToX = 0;
                double dStation1 = 0;
                double dStation2 = 0;
                double eqStation1 = 0;
                double eqStation2 = 0;
                string sDescription = "";
                int MP1 = 0;
                int MP2 = 0;
                int ftStation1 = 0;
                int ftStation2 = 0;
                System.Data.DataRow pRow;

                dStation1 = Convert.ToDouble(drWetLocation["Station1"]);
                dStation2 = Convert.ToDouble(drWetLocation["Station2"]);
                eqStation1 = Convert.ToDouble(drWetLocation["EQStation1"]);
                eqStation2 = Convert.ToDouble(drWetLocation["EQStation2"]);
                sDescription = drWetLocation[sDescriptionField].ToString();

                // The row is created before the early return; a source row starting after the tile
                // end adds nothing.
                pRow = dt.NewRow();


                if (dStation1 > pTile.dEndStation)
                {
                    return;
                }
                if (dStation1 < pTile.dBeginStation) dStation1 = pTile.dBeginStation;
                if (dStation2 > pTile.dEndStation) dStation2 = pTile.dEndStation;

                //Fill in the gap from the previous station
                if (Convert.ToInt32(Math.Round(dStation1)) > Convert.ToInt32(Math.Round(dPreviousStation2)))
                {
                    // Gap rows use the same whole-number test as PopulateDTPolygons.
                    if (rightToLeft)
                    {
                        dFromX = dCurrentX - (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        dToX = dCurrentX - (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    else
                    {
                        dToX = dCurrentX + (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                        dFromX = dCurrentX + (dPreviousStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    pRow[2] = dFromX;
                    pRow[3] = dToX;
                    pRow[4] = "--btwn--";
                    // The gap row spans from the previous end to this start with the previous EQ
                    // end, MP and footage.
                    pRow[5] = dPreviousStation2;
                    pRow[6] = dStation1;
                    pRow[7] = dPreviousEQStation2;
                    pRow[8] = eqStation1;
                    if (!double.IsNaN((double)iPreviousMP))
                    {
                        pRow[9] = iPreviousMP;
                    }
                    if (!double.IsNaN((double)MP1))
                    {
                        pRow[10] = MP1;
                    }
                    if (!double.IsNaN((double)iPreviousPlusFootage))
                    {
                        pRow[12] = iPreviousPlusFootage;
                    }
                    if (!double.IsNaN((double)ftStation1))
                    {
                        pRow[13] = ftStation1;
                    }
                    pRow[14] = Convert.ToInt32(false);
                    pRow[15] = dStation1;
                    dt.Rows.Add(pRow);
                }

                //part two of table update

                if (rightToLeft)
                {
                    dFromX = dCurrentX - (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                    dToX = dCurrentX - (dStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                }
                else
                {
                    dToX = dCurrentX + (dStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                    dFromX = dCurrentX + (dStation1 - pTile.dBeginStation) / iLineLength * dWidth;
                }

                bool bAdd = false;

                if (!(drWetLocation[sDescriptionField] is DBNull))
                {
                    sDescription = drWetLocation[sDescriptionField].ToString();
                }


                if (sDescription.Contains("| -From Station To Station-"))
                {
                    sDescription = sDescription.Replace("| -From Station To Station-", "");
                    bAdd = true;
                }
                sThisText = sDescription;
                // Merge needs equal text, a non-empty table and a start at or before the previous
                // end; the last row is removed and its start values reused.
                if ((sThisText == sLastText) && (dt.Rows.Count > 0) && (Math.Round(dStation1) <= Math.Round(dPreviousStation2)))
                {
                    DataRow drrow = dt.Rows[dt.Rows.Count - 1];

                    dFromX = Convert.ToDouble(drrow[2]);
                    dStation1 = Convert.ToDouble(drrow[5]);
                    eqStation1 = Convert.ToDouble(drrow[7]);
                    MP1 = Convert.ToInt32(drrow[9]);
                    ftStation1 = Convert.ToInt32(drrow[12]);
                    // When the earlier call had merged, EQ start, MP and footage come from the ref
                    // values instead of the removed row.
                    if (bCollapsed)
                    {
                        eqStation1 = dPreviousEQStation2;
                        MP1 = iPreviousMP;
                        ftStation1 = iPreviousPlusFootage;
                    }
                    dt.Rows.Remove(drrow);

                }

                // Column order follows MakeDT; the row is only added below, after the tail test.
                pRow = dt.NewRow();
                pRow[2] = dFromX;
                pRow[3] = dToX;
                pRow[4] = sDescription;
                pRow[5] = dStation1;
                pRow[6] = dStation2;
                pRow[7] = eqStation1;
                pRow[8] = eqStation2;
                if (!double.IsNaN((double)MP1))
                {
                    pRow[9] = MP1;
                }
                if (!double.IsNaN((double)MP2))
                {
                    pRow[10] = MP2;
                }
                if (!double.IsNaN((double)ftStation1))
                {
                    pRow[12] = ftStation1;
                }

                if (!double.IsNaN((double)ftStation2))
                {
                    pRow[13] = ftStation2;
                }
                pRow[14] = Convert.ToInt32(bAdd);
                pRow[15] = dStation1;

                try
                {
                    if (drWetLocation.Table.Columns.IndexOf("CatNum") > -1)
                    {
                        if (!(drWetLocation["CatNum"] is System.DBNull))
                        {
                            pRow[11] = drWetLocation["CatNum"];
                        }
                    }
                }
                catch (Exception)
                { }

                // add a last portion if required
                if (Math.Round(dStation2, 1) < Math.Round(pTile.dEndStation, 1))
                {

                    // The tail test rounds to one decimal, e.g. a row ending at 1999.96 in a tile
                    // ending at 2000 counts as reaching it.
                    double dFromX2 = 0;
                    double dToX2 = 0;
                    System.Data.DataRow pLastRow = dt.NewRow();

                    if (rightToLeft)
                    {
                        // Filler X runs from this row's end to the tile end, subtracted from
                        // dCurrentX for right-to-left.
                        dFromX2 = dCurrentX - (dStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                        dToX2 = dCurrentX - (pTile.dEndStation - pTile.dBeginStation) / iLineLength * dWidth;
                    }
                    else
                    {
                        dToX2 = dCurrentX + (pTile.dEndStation - pTile.dBeginStation) / iLineLength * dWidth;
                        dFromX2 = dCurrentX + (dStation2 - pTile.dBeginStation) / iLineLength * dWidth;
                    }


                    pLastRow[2] = dFromX2;
                    pLastRow[3] = dToX2;
                    // The filler takes the tile's end EQ station, iEndMP and dEndPlusFootage for
                    // its far side.
                    pLastRow[4] = "--last--";
                    pLastRow[5] = dStation2;
                    pLastRow[6] = pTile.dEndStation;
                    pLastRow[7] = eqStation2;
                    pLastRow[8] = pTile.dEndEquationStation;
                    if (!double.IsNaN((double)MP2))
                    {
                        pLastRow[9] = MP2;
                    }
                    if (!double.IsNaN((double)pTile.iEndMP))
                    {
                        pLastRow[10] = pTile.iEndMP;
                    }
                    if (!double.IsNaN((double)ftStation2))
                    {
                        pLastRow[12] = ftStation2;
                    }
                    if (!double.IsNaN(pTile.dEndPlusFootage))
                    {
                        pLastRow[13] = pTile.dEndPlusFootage;
                    }
                    pLastRow[14] = Convert.ToInt32(false);
                    // ORDERBYME for the filler is the source Station1 plus 0.1.
                    pLastRow[15] = Convert.ToDouble(drWetLocation["Station1"]) + 0.1;
                    // Row and filler are added in that order.
                    dt.Rows.Add(pRow);
                    dt.Rows.Add(pLastRow);
                }
                else
                {
                    //the last polygon runs to the end of the tile
                    pRow[6] = pTile.dEndStation;
                    // The row itself is stretched to the tile end with the tile's end EQ station,
                    // MP and footage.
                    pRow[8] = pTile.dEndEquationStation;

                    if (!double.IsNaN((double)pTile.iEndMP))
                    {
                        pRow[10] = pTile.iEndMP;
                    }
                    if (!double.IsNaN(pTile.dEndPlusFootage))
                    {
                        pRow[13] = pTile.dEndPlusFootage;
                    }

                    // ORDERBYME takes the unclamped source Station1.
                    pRow[15] = drWetLocation["Station1"];
                    dt.Rows.Add(pRow);
                }




            }
            catch (Exception error)
            {
                // Any failure is logged and the row adds nothing further.
                Globals.ProgressBox.WriteLine("There was an error reading from the table WetLocation: " + error.Message);

            }
        }
        /// <summary>
        /// Returns the color associated with a unique symbol
        /// </summary>
        /// <param name="flayer"></param>
        /// <param name="sUniqueCatName"></param>
        /// <returns></returns>
        private CIMColor GetLineSymbolFromCatField(FeatureLayer flayer, string sUniqueCatName)
        {

            // Returns the outline colour of the polygon symbol for a category, with the same
            // lookup as RenderSymbolFromFields. Black comes back for no match, more than one
            // field, non-polygon symbols (the cast throws and is caught) and any error.
            try
            {

                CIMRenderer t = flayer.GetRenderer();

                if (t is CIMSimpleRenderer)
                {
                    CIMSymbolReference symbol = ((CIMSimpleRenderer)t).Symbol;
                    return ((CIMPolygonSymbol)symbol.Symbol).GetOutlineColor();
                }
                else if (t is CIMUniqueValueRenderer)
                {
                    var r = (CIMUniqueValueRenderer)flayer.GetRenderer();

                    // More than one field gives black.
                    if (r.Fields.Count() == 1)
                    {
                        foreach (var gr in r.Groups[0].Classes)
                        {
                            string strDescription = gr.Values[0].FieldValues[0];
                            if (strDescription == sUniqueCatName)
                            {
                                var symPoly = (CIMPolygonSymbol)gr.Symbol.Symbol;
                                // Null here only when the class has no symbol, since a non-polygon
                                // symbol makes the cast throw.
                                if (symPoly != null)
                                {
                                    return symPoly.GetOutlineColor();
                                }
                                else
                                {
                                    return CIMColor.CreateRGBColor(0, 0, 0);
                                }

                            }
                        }
                    }
                    else
                    {
                        // Renderers keyed on several fields fall back to black.
                        return CIMColor.CreateRGBColor(0, 0, 0);
                    }


                }
            }
            catch (Exception)
            {

                return CIMColor.CreateRGBColor(0, 0, 0);

            }

            return CIMColor.CreateRGBColor(0, 0, 0);
        }
        /// <summary>
        /// MAKEDT
        /// creates, defines and returns datatable
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        private System.Data.DataTable MakeDT(string sName)
        {
            // Working table for one band. Callers read columns by index, so the order is fixed: 0
            // FromStationFormatted, 1 ToStationFormatted, 2 FromX, 3 ToX, 4 AllText, 5
            // FromStation, 6 ToStation, 7 FromEQStation, 8 ToEQStation, 9 FromMPlocation, 10
            // ToMPlocation, 11 CatNum, 12 BeginPlusFootage, 13 EndPlusFootage, 14
            // DrawFromToStation, 15 ORDERBYME.
            DataTable dt = new DataTable(sName);
            DataColumn dc = new DataColumn();
            dc.ColumnName = "FromStationFormatted";
            dc.DataType = System.Type.GetType("System.String");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "ToStationFormatted";
            dc.DataType = System.Type.GetType("System.String");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "FromX";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "ToX";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "AllText";
            dc.DataType = System.Type.GetType("System.String");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            // FromStation is the sort key for drawing in ascending order.
            dc.ColumnName = "FromStation";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "ToStation";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "FromEQStation";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "ToEQStation";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "FromMPlocation";
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            dc.ColumnName = "ToMPlocation";
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            // CatNum is a string, so category numbers are compared with renderer values as text.
            dc = new DataColumn();
            dc.ColumnName = "CatNum";
            dc.DataType = System.Type.GetType("System.String");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "BeginPlusFootage";
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "EndPlusFootage";
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            // DrawFromToStation holds 0 or 1, set when a description carries the from-to marker.
            dc = new DataColumn();
            dc.ColumnName = "DrawFromToStation";
            dc.DataType = System.Type.GetType("System.Int32");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);
            dc = new DataColumn();
            // ORDERBYME holds a start station; filler rows get their source start plus 0.1.
            dc.ColumnName = "ORDERBYME";
            dc.DataType = System.Type.GetType("System.Double");
            dc.ReadOnly = false;
            dt.Columns.Add(dc);

            return dt;

        }
        /// <summary>
        /// WORDWRAP
        /// for wrapping text
        /// </summary>
        /// <param name="sText"></param>
        /// <param name="dChars"></param>
        /// <returns name="string"></returns>
        private string WordWrap(string sText, int dChars)
        {
            // Puts a newline at the first space at or after every dChars characters, counted from
            // the previous break; the space stays at the start of the next chunk. "ALPHA BRAVO
            // CHARLIE" with 5 breaks at indexes 5 and 11, giving "ALPHA", " BRAVO" and " CHARLIE"
            // on three lines.
            var sWrappedText = "";
            string sOneChunk;

            string L = sText;
            int start;


            int StartVeryIndex = 0;

            // A string no longer than dChars skips the loop and comes back unchanged.
            start = dChars;
            while (start < L.Length)
            {
                int linestop = StartVeryIndex;
                // Searches for the next space from the current start position.
                StartVeryIndex = L.IndexOf(" ", start, StringComparison.Ordinal);
                // With no further space, StartVeryIndex returns to the last break so the remainder
                // starts there.
                if (StartVeryIndex == -1) { StartVeryIndex = linestop; break; }
                var found = L.Substring(0, StartVeryIndex);
                var cutLengthAt = StartVeryIndex - linestop;
                // The chunk is the text between the previous break and this space, e.g. indexes 5
                // to 11 give " BRAVO".
                sOneChunk = found.Substring((found.Length - cutLengthAt));
                sWrappedText = sWrappedText + sOneChunk;

                // A newline is added only when the text does not already end with one.
                if (!sWrappedText.EndsWith("\n"))
                {
                    sWrappedText = sWrappedText + "\n";
                }
                // The next search starts dChars past this space.
                start = StartVeryIndex + dChars;
            }

            // The rest of the text from the last break is appended without a trailing newline.
            sOneChunk = L.Substring(StartVeryIndex);
            sWrappedText = sWrappedText + sOneChunk;
            return sWrappedText;

        }

        #endregion
    }
}
