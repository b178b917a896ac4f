/*
 * Draws a profile graph band onto a page layout, fitted inside an existing band rectangle element.
 * The band holds an elevation grid with labels, a station grid with labels, and one graph per
 * surface, drawn as a line, points or bars. DrawGridAndElevation does the work in a fixed order:
 * it sets label alignment, computes the inset plot area, draws major and minor horizontal lines
 * from the upper Y edge downward, and then draws vertical lines across the tile's station range.
 * It then draws the outline and the surface graphs. Elements are collected in four lists, combined
 * into one named group and moved so the group's vertical middle matches the band's. DrawBar builds
 * single bar polygons for bar graphs, clamped inside the plot outline, and returns null when it
 * cannot build one.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Linq;
using static LightningNexGen.Globals;

namespace LightningNexGen
{
    /// <summary>
    /// Class that generates a graph band, which contains a grid, elevation and station labels and surface graphs
    /// </summary>
    public class GraphBandGeneration
    {

        /// <summary>
        /// Compared after ToUpper, so case does not matter. "US" and any unrecognised value give a
        /// unit factor of 1.0, and "METRIC" gives 2.54. That factor only scales the 0.02 gap left
        /// between each label and the grid line it belongs to, so for METRIC the gap is 0.0508.
        /// </summary>
        public string Units { get; set; } = "US"; //this should be set, but in case it isn't, this is the default
        
        /// <summary>
        /// StationsTS is passed to every station label made above or below the grid, and
        /// ElevationTS to every elevation label made at the ends of the horizontal lines. Both go
        /// to GlobalFunctions.MakeTextElement together with the matching rotation below.
        /// </summary>
        public TextStyle StationsTS { get; set; }
        public TextStyle ElevationTS { get; set; }
        /// <summary>
        /// Passed as the rotation of every station label. Its sign and size also pick the
        /// horizontal and vertical alignment of the top and bottom station labels at the start of
        /// DrawGridAndElevation. ElevationRotation only sets the rotation of the elevation labels;
        /// their alignment is fixed.
        /// </summary>
        public int StationRotation { get; set; } = 0;
        public int ElevationRotation { get; set; } = 0;
        /// <summary>
        /// Must be set before drawing. Its bounds give the area the grid is inset into, its
        /// vertical centre is where the finished group is moved, and its Name followed by
        /// ".IntegrityGraph" becomes the group's name.
        /// </summary>
        public Element BandRectangle { get; set; }
        public Globals.AlignmentType AType { get; set; }
        public Envelope EnvBand { get; set; }
        /// <summary>
        /// When left null, DrawGridAndElevation uses a black solid line of width 0.65 for major
        /// grid lines and the outline. MinorLinesSymbol likewise falls back to a 0.45-wide black
        /// line built with an alpha of 50 instead of 100.
        /// </summary>
        public CIMLineSymbol MajorLinesSymbol { get; set; } = null;
        public CIMLineSymbol MinorLinesSymbol { get; set; } = null;

        /// <summary>
        /// Should we write elevation labels on the left side of the band rectangle?
        /// </summary>
        public bool bLabelsOnLeft { get; set; } = true;
        /// <summary>
        /// Should we write elevation labels on the right side of the band rectangle?
        /// </summary>
        public bool bLabelsOnRight { get; set; } = false;
        /// <summary>
        /// Should we write stations on the top of the band rectangle?
        /// </summary>
        public bool bStationsOnTop { get; set; } = true;
        /// <summary>
        /// Should we write stations on the bottom of the band rectangle?
        /// </summary>
        public bool bStationsOnBottom { get; set; } = false;
        /// <summary>
        /// Builds the whole band in one pass and returns nothing; the result is a group element
        /// left on pageLayout. The tile supplies begin and end stations, begin and end equation
        /// stations and the match line width. dMinRange to dMaxRange is the elevation span mapped
        /// onto the plot height, and iMajorLinesCount is the number of intervals between major
        /// horizontal lines. Cancellation, an unreadable surface ID or a failing profile point
        /// return early, before any group is created. Exceptions are reported through ProgressBox,
        /// and for the grouping step also in a message box.
        /// </summary>
        public void DrawGridAndElevation(Tile tile,
                                        long AID,
                                        double dVerticalScale,
                                        double dMajorHorizontalLineSpacing,
                                        double dMajorVerticalLineSpacing,
                                        int iMinorHorizontalLines, 
                                        int iMinorVerticalLines,
                                        Layout pageLayout,
                                        Polyline pRouteH, 
                                        Polyline pRouteS,
                                        Polyline pRouteE,
                                        double dMinRange, 
                                        double dMaxRange,
                                        List<Surface> lstSurfacesFT,
                                        int iDecimalPlaces,
                                        double dOffsetPercentage,
                                        bool bFlipData,
                                        bool rightToLeft,
                                        bool bCenterGridOnly,
                                        bool lastPage,
                                        int iMajorLinesCount,
                                        CancelableProgressorSource cps,
                                        string formatStation,
                                        List<Coordinate2D> coordinate2Ds = null)
        {
            try
            {
                //set length units
                double dUnits = 1.0;
                if (this.Units.ToUpper() == "US")
                    dUnits = 1.0; //make everything into feet
                else if (this.Units.ToUpper() == "METRIC")
                    dUnits = 2.54;
                else
                    dUnits = 1.0;

                // The RightTop pair is used for every label placed above the grid and the LeftTop
                // pair for every label placed below it. All four start centred, and the rotation
                // tests below override some of them.
                VerticalAlignment stationVerticalAlignmentRightTop = VerticalAlignment.Center;
                VerticalAlignment stationVerticalAlignmentLeftTop = VerticalAlignment.Center;
                HorizontalAlignment stationHorizontalAlignmentRightTop = HorizontalAlignment.Center;
                HorizontalAlignment stationHorizontalAlignmentLeftTop = HorizontalAlignment.Center;
                // Worked cases: rotation 30 gives top labels Left and Bottom alignment and bottom
                // labels Right and Top. Rotation 80 changes only the horizontal alignment (Left on
                // top, Right below) and keeps vertical centring. Negative rotations swap Left and
                // Right. Zero keeps horizontal centring but gives top labels Bottom and bottom
                // labels Top alignment.
                if (StationRotation > 0 & StationRotation < 75)
                {
                    stationVerticalAlignmentRightTop = VerticalAlignment.Bottom;
                    stationVerticalAlignmentLeftTop = VerticalAlignment.Top;
                    stationHorizontalAlignmentRightTop = HorizontalAlignment.Left;
                    stationHorizontalAlignmentLeftTop = HorizontalAlignment.Right;
                }
                else if (StationRotation > 75)
                {
                    stationHorizontalAlignmentRightTop = HorizontalAlignment.Left;
                    stationHorizontalAlignmentLeftTop = HorizontalAlignment.Right;
                }
                else if (StationRotation < 0 & StationRotation >= -75)
                {
                    stationVerticalAlignmentRightTop = VerticalAlignment.Bottom;
                    stationVerticalAlignmentLeftTop = VerticalAlignment.Top;
                    stationHorizontalAlignmentRightTop = HorizontalAlignment.Right;
                    stationHorizontalAlignmentLeftTop = HorizontalAlignment.Left;
                }
                else if (StationRotation < -75)
                {
                    stationHorizontalAlignmentRightTop = HorizontalAlignment.Right;
                    stationHorizontalAlignmentLeftTop = HorizontalAlignment.Left;
                }
                else if (StationRotation == 0)
                {
                    stationVerticalAlignmentRightTop = VerticalAlignment.Bottom;
                    stationVerticalAlignmentLeftTop = VerticalAlignment.Top;
                }

                // The corners hold these values regardless of their names: TopLeft is (XMin,
                // YMin), BottomLeft is (XMax, YMin), BottomRight is (XMax, YMax) and TopRight is
                // (XMin, YMax). Everything below, including the outline and the graph math,
                // depends on these exact values, so renaming or reordering them changes where
                // lines land.
                Envelope env = this.BandRectangle.GetBounds(false);
                Coordinate2D TopLeft = new Coordinate2D(env.XMin, env.YMin);
                Coordinate2D BottomLeft = new Coordinate2D(env.XMax, env.YMin);
                Coordinate2D BottomRight = new Coordinate2D(env.XMax, env.YMax);
                Coordinate2D TopRight = new Coordinate2D(env.XMin, env.YMax);



                //// I need to offset the profile, so the lowest profile elevations don't touch the bottom of the band rectangle
                double dOffSet = (BottomRight.Y - TopLeft.Y) * 0.01 * dOffsetPercentage;

                // Page distance between major horizontal lines. With dMajorHorizontalLineSpacing
                // 10 and dVerticalScale 20 it is 0.5. How many lines are drawn comes from
                // iMajorLinesCount, not from the band height.
                double dMajorVerticalLineSpacingInBandUnits = dMajorHorizontalLineSpacing / dVerticalScale;

                //// shorten this band rectangle
                TopLeft.X += tile.dEngineerMatchLineWidth;
                TopLeft.Y += dOffSet;

                TopRight.X += tile.dEngineerMatchLineWidth;
                TopRight.Y -= dOffSet;

                BottomLeft.X -= tile.dEngineerMatchLineWidth;
                BottomLeft.Y += dOffSet;

                BottomRight.X -= tile.dEngineerMatchLineWidth;
                BottomRight.Y -= dOffSet;



                CIMLineSymbol pMajorGridLineSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), 0.65, SimpleLineStyle.Solid);
                CIMLineSymbol pMinorGridLineSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 50), 0.45, SimpleLineStyle.Solid);
                if (this.MajorLinesSymbol is not null)
                    pMajorGridLineSymbol = this.MajorLinesSymbol;
                if (this.MinorLinesSymbol is not null)
                    pMinorGridLineSymbol = this.MinorLinesSymbol;



                // Plot width after both match line insets; with the numbers above, 8.7 - 1.3 =
                // 7.4. It sets the spacing of the vertical grid lines and converts stations to X
                // positions for every graph.
                double dBandRectHorizontalDistance = (BottomRight.X - TopLeft.X);

                //// create decimal format
                string dFormat = "#0";
                // For example, iDecimalPlaces 2 appends "." and two zeros, giving "#0.00", so 125
                // prints as "125.00". Zero or a negative value keeps "#0", which prints whole
                // numbers.
                if (iDecimalPlaces > 0)
                {
                    dFormat += ".";
                    for (int i = 0; i <= iDecimalPlaces - 1; i++)
                        dFormat = dFormat + "0";
                }

                // Elements are gathered into four lists and only become one group at the end.
                // Concatenating them in a fixed order stacks grid lines first, then station
                // labels, elevation labels and finally the graphs.
                List<Element> lstGraphicElementForGrid = new List<Element>();
                List<Element> lstGraphicElementForTextElementsElevation = new List<Element>();
                List<Element> lstGraphicElementForTextElementsStations = new List<Element>();
                List<Element> lstGraphicElementForElevationProfile = new List<Element>();

                // These follow the corner values, not their names: dLeftSide and dRightSide are
                // the inset X limits, dBottomSide is the upper Y limit (YMax less the offset), and
                // dTopSide is the lower Y limit (YMin plus the offset). Major horizontal lines
                // start at dBottomSide and step toward smaller Y.
                double dLeftSide = TopLeft.X;
                double dRightSide = BottomRight.X;
                double dBottomSide = TopRight.Y;
                double dTopSide = TopLeft.Y;
                double dDistanceBetweenHorizontalLines = dMajorVerticalLineSpacingInBandUnits;
                // Minor lines divide each major interval into iMinorHorizontalLines + 1 equal
                // parts; major spacing 0.5 with 4 minor lines gives 0.5 / 5 = 0.1 between
                // neighbours. Zero minor lines gives the full major spacing, and no minor lines
                // are drawn.
                double dMinorLineSpacing = dDistanceBetweenHorizontalLines / (iMinorHorizontalLines + 1);



                double dLineB;


                // After the horizontal loop this holds the Y of the lowest major line. Vertical
                // lines, bottom station labels, the outline's lower edge and the graph baseline
                // all end there.
                double dNewLeftNextGraph = dBottomSide;

                //------------------------
                for (int i = 0; i <= iMajorLinesCount; i++)
                {
                    // The loop runs iMajorLinesCount + 1 times, so the count is a number of
                    // intervals. With 4 intervals, spacing 0.5 and an upper limit of 3.5, major
                    // lines sit at 3.5, 3.0, 2.5, 2.0 and 1.5. A cancellation request returns
                    // before anything is grouped.
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                        return;

                    //// create Polyline for major horizontal line
                    Coordinate2D lf = new Coordinate2D(dLeftSide, dBottomSide - (dDistanceBetweenHorizontalLines * i));
                    Coordinate2D rf = new Coordinate2D(dRightSide, dBottomSide - (dDistanceBetweenHorizontalLines * i));

                    Polyline pl = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { lf, rf });
                    GraphicElement graphElemLabel = ElementFactory.Instance.CreateGraphicElement(pageLayout, pl, pMajorGridLineSymbol);
                    lstGraphicElementForGrid.Add(graphElemLabel);

                    // keep track of the last major horizontal line, which bounds the vertical lines
                    dNewLeftNextGraph = lf.Y;

                    //create graphic text for major horizontal line
                    GraphicElement tmpGraphElemLabelLf = null;
                    GraphicElement tmpGraphElemLabelRt = null;

                    // Create the left and right positions for the label 
                    Coordinate2D tmpLeftLabelCoord = new Coordinate2D(lf.X - 0.02 * dUnits, lf.Y);
                    // The elevation labels sit 0.02 * dUnits beyond each end of the line, on the
                    // line's own Y.
                    Coordinate2D tmpRightLabelCoord = new Coordinate2D(rf.X + 0.02 * dUnits, lf.Y);
                    double dCurrentElevation = 0;

                    // The label value is spread evenly between dMaxRange and dMinRange over the
                    // intervals. The flip reverses which end of the range appears on the upper
                    // line.
                    if (!bFlipData)
                    {
                        // Unflipped, the top line gets the maximum. With min 100, max 200 and 4
                        // intervals: i=0 gives 200, i=1 gives 175, and so on down to 100 on the
                        // lowest line. Rounding to iDecimalPlaces keeps the value consistent with
                        // the format string.
                        dCurrentElevation = Math.Round(dMaxRange - ((dMaxRange - dMinRange) / iMajorLinesCount) * i, iDecimalPlaces);
                    }
                    else
                    {

                        // Flipped, the top line gets dMinRange and every other line uses x =
                        // iMajorLinesCount - i. With the same numbers, i=1 gives x=3 and 200 - 25
                        // * 3 = 125, and i=4 gives x=0 and 200, so values grow downward.
                        if (i == 0)
                        {
                            dCurrentElevation = Math.Round(dMinRange, iDecimalPlaces);
                        }
                        else
                        {
                            int x = iMajorLinesCount - i;
                            dCurrentElevation = Math.Round(dMaxRange - ((dMaxRange - dMinRange) / iMajorLinesCount) * x, iDecimalPlaces);
                        }


                        
                    }
                    string elevationLabel = dCurrentElevation.ToString(dFormat);

                    // The left label is created with Right/Top alignment, and then its anchor is
                    // moved to the bottom-right corner and placed on the label point. This leaves
                    // the label's bottom-right corner 0.02 * dUnits left of the line's left end.
                    if (bLabelsOnLeft)
                    {
                        // Create text graphic for the left label and apply the generic alignment
                        tmpGraphElemLabelLf = GlobalFunctions.MakeTextElement(tmpLeftLabelCoord,
                                                                              pageLayout,
                                                                              elevationLabel,
                                                                              this.ElevationTS,
                                                                              this.ElevationRotation,
                                                                              HorizontalAlignment.Right,
                                                                              VerticalAlignment.Top);

                        // Change the graphic anchor point to the bottom right corner and place the graphic in the label's final position
                        tmpGraphElemLabelLf.SetAnchor(Anchor.BottomRightCorner);
                        tmpGraphElemLabelLf.SetX(tmpLeftLabelCoord.X);
                        tmpGraphElemLabelLf.SetY(tmpLeftLabelCoord.Y);
                    }

                    if (bLabelsOnRight)
                    {
                        //// do the same for the right end...
                        tmpGraphElemLabelRt = GlobalFunctions.MakeTextElement(tmpRightLabelCoord,
                                                                              pageLayout,
                                                                              elevationLabel,
                                                                              this.ElevationTS,
                                                                              this.ElevationRotation,
                                                                              HorizontalAlignment.Left,
                                                                              VerticalAlignment.Top);

                        // The right label is pinned by its top-left corner to the point just past
                        // the line's right end, so it hangs below the line's Y on that side.
                        tmpGraphElemLabelRt.SetAnchor(Anchor.TopLeftCorner);
                        tmpGraphElemLabelRt.SetX(tmpRightLabelCoord.X);
                        tmpGraphElemLabelRt.SetY(tmpRightLabelCoord.Y);
                    }



                    if (cps.CancellationTokenSource.IsCancellationRequested)
                        return;

                    // Either side may be switched off, leaving its label null; only labels that
                    // were created are added.
                    if (tmpGraphElemLabelLf is not null)
                        lstGraphicElementForTextElementsElevation.Add(tmpGraphElemLabelLf);
                    if (tmpGraphElemLabelRt is not null)
                        lstGraphicElementForTextElementsElevation.Add(tmpGraphElemLabelRt);

                    //// dont draw minor lines if this is the last one
                    if (i == iMajorLinesCount)
                        break;

                    //create minor horizontal lines
                    if (iMinorHorizontalLines > 0)
                    {
                        // Minor lines are made only below a major line that is followed by another
                        // one, because the loop breaks on the last major line first. For x =
                        // 1..iMinorHorizontalLines each line sits x minor spacings below the
                        // current major line: with spacing 0.1 and a major line at 3.0, the minor
                        // lines fall at 2.9, 2.8, 2.7 and 2.6.
                        for (int x = 1; x <= iMinorHorizontalLines; x++)
                        {
                            dLineB = dBottomSide - (dDistanceBetweenHorizontalLines * i) - (dMinorLineSpacing * x);

                            // Drops any minor line that does not stay more than half an offset
                            // above the lower Y limit. With dTopSide 1.2 and dOffSet 0.2 the
                            // cut-off is 1.3, so a line at 1.25 is skipped and one at 1.35 is
                            // drawn.
                            if (dLineB > dTopSide + (dOffSet * 0.5))
                            {
                                Coordinate2D lfMinor = new Coordinate2D(dLeftSide, dLineB);
                                Coordinate2D rfMinor = new Coordinate2D(dRightSide, dLineB);
                                Polyline plMinor = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { lfMinor, rfMinor });
                                GraphicElement graphElemLabelMinor = ElementFactory.Instance.CreateGraphicElement(pageLayout, plMinor, pMinorGridLineSymbol);
                                lstGraphicElementForGrid.Add(graphElemLabelMinor);
                            }
                        }
                    }
                }

                GraphicElement tmpTextLabelLast = null;
                GraphicElement tmpTextLabelFirst = null;
                // Minor vertical lines on the start side of this X are skipped. It is 0 when
                // drawing left to right and dRightSide when drawing right to left.
                double firstLabelX = rightToLeft ? dRightSide : 0;
                double dHorizontalDistanceInStation = tile.dEndStation - tile.dBeginStation;
                GraphicElement tmpTextLabel0 = null;
                // The variable is reused here as the page distance between major vertical lines:
                // plot width / station range * station spacing. Width 7.0, range 350 and spacing
                // 100 give 2.0, and three minor vertical lines then give 2.0 / 4 = 0.5 between
                // minor lines.
                dDistanceBetweenHorizontalLines = dBandRectHorizontalDistance / dHorizontalDistanceInStation * dMajorVerticalLineSpacing;
                double dMinorVerticalLineSpacing = dDistanceBetweenHorizontalLines / (iMinorVerticalLines + 1);
                int lastJ = 1;
                double x1 = 0;
                // stationNew is the station of the line being drawn and grows by
                // dMajorVerticalLineSpacing after each pass. x1 is its page X, starting on the
                // left side, or the right side when drawing right to left.
                double stationNew = tile.dBeginStation;
                x1 = dLeftSide;
                if (rightToLeft)
                {
                    x1 = dRightSide;
                }
                double startStation = tile.dBeginStation;
                int j = 0;
                // Holds the station value printed on the current line's labels. It starts at the
                // tile's begin equation station and is refreshed on every later pass.
                double equationStationValue = tile.dBeginEquationStation; // Y value

                // The do/while always draws at least the first line at the start side before
                // testing the end condition.
                do
                {
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                        return;
                    // startStation keeps the station of the line drawn in this pass. After the
                    // loop it is the last drawn station, which decides whether the far-end label
                    // block below runs.
                    startStation = stationNew;
                    if (j > 0)
                    {
                        // Later lines move by one major spacing away from the start side:
                        // rightward normally, leftward when drawing right to left.
                        if (!rightToLeft)

                            x1 += dDistanceBetweenHorizontalLines;
                        else
                            x1 -= dDistanceBetweenHorizontalLines;


                        // Intermediate labels read the measure from pRouteE at begin + j *
                        // spacing; begin 1000, j=2 and spacing 100 ask for the measure at 1200.
                        // Once stationNew has reached the tile end, the tile's end equation
                        // station is used instead.
                        if (stationNew < tile.dEndStation)
                        {
                            equationStationValue = GlobalFunctions.GetMeasureAtDistance(tile.dBeginStation + j * dMajorVerticalLineSpacing, pRouteE);
                        }
                        else
                        {
                            equationStationValue = tile.dEndEquationStation;
                        }
                    }
                    else
                    {
                        // The first pass puts the line exactly on the start side and labels it
                        // with the tile's begin equation station.
                        if (!rightToLeft)
                        {
                            x1 = dLeftSide;
                        }
                        else
                        {
                            x1 = dRightSide;
                        }

                        equationStationValue = tile.dBeginEquationStation;
                    }

                    //end the loop if we're past the band rectangle.
                    if (!rightToLeft && (x1 > dRightSide || x1 < dLeftSide))
                        break;

                    //create major vertical lines
                    Coordinate2D BandRectangleTop = new Coordinate2D { Y = dBottomSide, X = x1 };
                    // Each major vertical line runs from the upper Y limit down to the lowest
                    // major horizontal line, not to the inset lower limit, so it never extends
                    // below the horizontal grid.
                    Coordinate2D BandRectangleBottom = new Coordinate2D { Y = dNewLeftNextGraph, X = x1 };

                    // Station label points sit 0.02 * dUnits above the upper line and the same
                    // distance below the lowest major line, on the vertical line's X.
                    Coordinate2D labelBoxTopVertice = new Coordinate2D { X = BandRectangleTop.X, Y = BandRectangleTop.Y + 0.02 * dUnits };
                    Coordinate2D labelBoxBottomVertice = new Coordinate2D { X = BandRectangleTop.X, Y = BandRectangleBottom.Y - 0.02 * dUnits };

                    Polyline bandRectangleVerticalLine = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { BandRectangleTop, BandRectangleBottom });
                    Element bandRectangleVerticalLineGraphicElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, bandRectangleVerticalLine, pMajorGridLineSymbol);

                    if (bandRectangleVerticalLineGraphicElement is not null)
                        lstGraphicElementForGrid.Add(bandRectangleVerticalLineGraphicElement);

                    if (j == 0)
                    {
                        // The first label formats the begin equation station as a double with
                        // formatStation, and then every "·" in the text is replaced by ".".
                        string eqNewString = tile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                        if (bStationsOnTop)
                        {
                            tmpTextLabel0 = GlobalFunctions.MakeTextElement(labelBoxTopVertice,
                                                                            pageLayout,
                                                                            eqNewString,
                                                                            this.StationsTS,
                                                                            this.StationRotation,
                                                                            stationHorizontalAlignmentRightTop,
                                                                            stationVerticalAlignmentRightTop);
                            // Top labels go to the station list here; the last one made is also
                            // remembered after this branch for the far-end crowding test.
                            lstGraphicElementForTextElementsStations.Add(tmpTextLabel0);
                        }

                        if (bStationsOnBottom) // add the stations at the bottom of the graph, as well, if needed, like for a session
                        {
                            tmpTextLabelFirst = GlobalFunctions.MakeTextElement(labelBoxBottomVertice,
                                                                                pageLayout,
                                                                                eqNewString,
                                                                                this.StationsTS,
                                                                                this.StationRotation,
                                                                                stationHorizontalAlignmentLeftTop,
                                                                                stationVerticalAlignmentLeftTop);
                            lstGraphicElementForTextElementsStations.Add(tmpTextLabelFirst);
                        }
                    }
                    else
                    {
                        // Later labels convert the measure with Convert.ToInt32 before formatting,
                        // which rounds to the nearest whole number and ties to even: 1199.6
                        // becomes 1200 and 1200.5 becomes 1200. This differs from the first label,
                        // which keeps the unrounded double.
                        string eqNewString = Convert.ToInt32(equationStationValue).ToString(formatStation).Replace("·", ".");

                        if (bStationsOnTop)
                        {
                            tmpTextLabel0 = GlobalFunctions.MakeTextElement(labelBoxTopVertice,
                                                                            pageLayout,
                                                                            eqNewString,
                                                                            this.StationsTS,
                                                                            this.StationRotation,
                                                                            stationHorizontalAlignmentRightTop,
                                                                            stationVerticalAlignmentRightTop);
                            lstGraphicElementForTextElementsStations.Add(tmpTextLabel0);
                        }

                        if (bStationsOnBottom) // add the stations at the bottom of the graph, as well, if needed, like for a session
                        {
                            tmpTextLabelFirst = GlobalFunctions.MakeTextElement(labelBoxBottomVertice,
                                                                                pageLayout,
                                                                                eqNewString,
                                                                                this.StationsTS,
                                                                                this.StationRotation,
                                                                                stationHorizontalAlignmentLeftTop,
                                                                                stationVerticalAlignmentLeftTop);
                            lstGraphicElementForTextElementsStations.Add(tmpTextLabelFirst);
                        }
                    }


                    // Remembers this pass's top label. It stays null when top labels are off, and
                    // after the loop it refers to the label nearest the far end.
                    tmpTextLabelLast = tmpTextLabel0;

                    //// create minor vertical lines
                    if (iMinorVerticalLines > 0)
                    {
                        // Minor vertical lines fill the gap after the current major line, each x
                        // minor spacings past it, and span the same Y range as the major lines.
                        for (int x = 1; x <= iMinorVerticalLines; x++)
                        {
                            if (cps.CancellationTokenSource.IsCancellationRequested)
                                return;
                            double xNew;
                            if (!rightToLeft)
                            {
                                // Left to right, for example, left side 1.3, spacing 2.0, minor
                                // spacing 0.5 and j=1 give X values of 3.8, 4.3 and 4.8. The loop
                                // stops at the first X that reaches the right side, so no minor
                                // line is drawn on or past the outline.
                                xNew = dLeftSide + (dDistanceBetweenHorizontalLines * j) + (dMinorVerticalLineSpacing * x);
                                if (xNew >= BottomRight.X)
                                    break;
                                if (xNew < firstLabelX)
                                    continue;
                                if (xNew == firstLabelX || !(xNew < BottomRight.X))
                                    break;

                                Coordinate2D RBORB = new Coordinate2D();
                                Coordinate2D LBORB = new Coordinate2D();
                                RBORB.X = xNew;
                                RBORB.Y = dBottomSide;
                                LBORB.X = xNew;
                                LBORB.Y = dNewLeftNextGraph;

                                Polyline rightBottomOfRightTopLine = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { RBORB, LBORB } );
                                Element graphElemMinorVerticalLine = ElementFactory.Instance.CreateGraphicElement(pageLayout, rightBottomOfRightTopLine, pMinorGridLineSymbol);
                                if (graphElemMinorVerticalLine is not null)
                                    lstGraphicElementForGrid.Add(graphElemMinorVerticalLine);
                            }
                            else
                            {
                                // Right to left mirrors this by subtracting from dRightSide and
                                // stopping at the first X that reaches TopRight.X, which equals
                                // dLeftSide.
                                xNew = dRightSide - (dDistanceBetweenHorizontalLines * j) - (dMinorVerticalLineSpacing * x);
                                if (xNew <= TopRight.X)
                                    break;
                                if (xNew > firstLabelX)
                                    continue;
                                if (xNew == firstLabelX || !(xNew > TopRight.X))
                                    break;

                                Coordinate2D RBORB = new Coordinate2D();
                                Coordinate2D LBORB = new Coordinate2D();
                                RBORB.X = xNew;
                                RBORB.Y = dBottomSide;
                                LBORB.X = xNew;
                                LBORB.Y = dNewLeftNextGraph;

                                Polyline rightBottomOfRightTopLine = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { RBORB, LBORB });
                                Element graphElemMinorVerticalLine = ElementFactory.Instance.CreateGraphicElement(pageLayout, rightBottomOfRightTopLine, pMinorGridLineSymbol);
                                if (graphElemMinorVerticalLine is not null)
                                    lstGraphicElementForGrid.Add(graphElemMinorVerticalLine);
                            }

                            if (cps.CancellationTokenSource.IsCancellationRequested)
                                return;
                        }
                    }
                    lastJ = j;
                    j++;

                    // The loop continues while the rounded next station is below the rounded tile
                    // end less 0.1. With begin 1000, end 1350 and spacing 100, lines are drawn at
                    // 1000, 1100, 1200 and 1300; then stationNew becomes 1400 and the loop ends.
                    // With end 1300.4, the loop stops before drawing 1300, because 1300 < 1299.9
                    // is false.
                    stationNew += dMajorVerticalLineSpacing;
                }
                while (Math.Round(stationNew) < (Math.Round(tile.dEndStation) - .1));

                //// create major vertical line and create labels for last far station
                if ((int)Math.Round(startStation) < (int)Math.Round(tile.dEndStation))
                {
                    string eqNewString = tile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                    GraphicElement tmpTextLabelGraphicTopElement = null;
                    GraphicElement tmpTextLabelGraphicBottomElement = null;

                    Coordinate2D tmpLabelBoxTopVertice;
                    Coordinate2D tmpLabelBoxBottomVertice;
                    double tmpBandRectangleBottomLineTop = dNewLeftNextGraph;
                    if (rightToLeft)
                    {
                        tmpLabelBoxTopVertice = new Coordinate2D { X = dLeftSide, Y = dBottomSide + 0.02 * dUnits };
                        tmpLabelBoxBottomVertice = new Coordinate2D { X = dLeftSide, Y = tmpBandRectangleBottomLineTop - 0.02 * dUnits };
                    }
                    else
                    {
                        tmpLabelBoxTopVertice = new Coordinate2D { X = dRightSide, Y = dBottomSide + 0.02 * dUnits };
                        tmpLabelBoxBottomVertice = new Coordinate2D { X = dRightSide, Y = tmpBandRectangleBottomLineTop - 0.02 * dUnits };
                    }

                    // label0Bounds is set only when top labels are on, so the crowding comparison
                    // below runs only in that case.
                    Envelope label0Bounds = null;
                    if (bStationsOnTop)
                    {
                        tmpTextLabelGraphicTopElement = GlobalFunctions.MakeTextElement(tmpLabelBoxTopVertice,
                                                                                        pageLayout,
                                                                                        eqNewString,
                                                                                        this.StationsTS,
                                                                                        this.StationRotation,
                                                                                        stationHorizontalAlignmentRightTop,
                                                                                        stationVerticalAlignmentRightTop);
                        lstGraphicElementForTextElementsStations.Add(tmpTextLabelGraphicTopElement);
                        label0Bounds = tmpTextLabelGraphicTopElement.GetBounds(true);
                    }

                    if (bStationsOnBottom)
                    {
                        tmpTextLabelGraphicBottomElement = GlobalFunctions.MakeTextElement(tmpLabelBoxBottomVertice,
                                                                                        pageLayout,
                                                                                        eqNewString,
                                                                                        this.StationsTS,
                                                                                        this.StationRotation,
                                                                                        stationHorizontalAlignmentLeftTop,
                                                                                        stationVerticalAlignmentLeftTop);
                        lstGraphicElementForTextElementsStations.Add(tmpTextLabelGraphicBottomElement);
                        Envelope envBottom = tmpTextLabelGraphicBottomElement.GetBounds(true);
                    }

                    // Left to right, if the previous top label's right edge reaches the end
                    // label's left edge, the previous label is removed from the station list so
                    // only the end value is shown there.
                    if (label0Bounds is not null)
                    {
                        Envelope tmpLastBounds = tmpTextLabelLast.GetBounds(true);
                        if (tmpLastBounds is not null)
                        {
                            if (rightToLeft)
                            {
                                if (tmpLastBounds.XMax <= label0Bounds.XMin)
                                {
                                    if (tmpTextLabelLast is not null)
                                        lstGraphicElementForTextElementsStations.Remove(tmpTextLabelLast);
                                }
                                else
                                {
                                    if (tmpTextLabelGraphicTopElement is not null)
                                        lstGraphicElementForTextElementsStations.Add(tmpTextLabelGraphicTopElement);
                                }
                            }
                            else
                            {
                                if (tmpLastBounds.XMax >= label0Bounds.XMin)
                                {
                                    if (tmpTextLabelLast is not null)
                                        lstGraphicElementForTextElementsStations.Remove(tmpTextLabelLast);
                                }
                                else
                                {
                                    if (tmpTextLabelGraphicTopElement is not null)
                                        lstGraphicElementForTextElementsStations.Add(tmpTextLabelGraphicTopElement);
                                }
                            }
                        }
                    }
                }

                // The outline's lower edge moves up to the lowest major line. From here on
                // TopLeft.Y is the graph baseline, used for the Y mapping of every surface and,
                // through boundsPolygon, for the base of each bar.
                TopLeft.Y = dNewLeftNextGraph;
                BottomLeft.Y = dNewLeftNextGraph;

                // create bounding rectangle

                Polyline polyRight = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { TopRight, BottomRight });
                // Going by the corner values: polyRight is the upper horizontal edge, polyTop the
                // lower horizontal edge, polyLeft the left vertical edge and polyBottom the right
                // vertical edge. boundsPolygon is the same rectangle, and DrawBar uses it to clamp
                // and base the bars.
                Polyline polyTop = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { TopLeft, BottomLeft });
                Polyline polyLeft = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { TopRight, TopLeft });
                Polyline polyBottom = PolylineBuilder.CreatePolyline(new List<Coordinate2D>() { BottomRight, BottomLeft });
                Polygon boundsPolygon = PolygonBuilder.CreatePolygon(new List<Coordinate2D>() { TopRight, BottomRight, BottomLeft, TopLeft, TopRight });


                GraphicElement polyRightElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, polyRight, pMajorGridLineSymbol);
                GraphicElement polyTopElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, polyTop, pMajorGridLineSymbol);
                GraphicElement polyLeftElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, polyLeft, pMajorGridLineSymbol);
                GraphicElement polyBottomElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, polyBottom, pMajorGridLineSymbol);

                // The four outline edges use the major grid symbol and join the grid list, so they
                // are stacked beneath every label and graph.
                lstGraphicElementForGrid.Add(polyLeftElement);
                lstGraphicElementForGrid.Add(polyRightElement);
                lstGraphicElementForGrid.Add(polyBottomElement);
                lstGraphicElementForGrid.Add(polyTopElement);


                // GRAPHS GRAPHS GRAPHS

                int tpl = 0;
                // Elevation span used to turn each value into a percentage of the plot height. Min
                // 100 and max 200 give 100.
                double dYrange = dMaxRange - dMinRange;

                CIMSymbol graphSymbol = null;
                // Each surface gets its own symbol and its own graph. tpl counts the surfaces that
                // passed the ID check and selects which default colour a surface without a stored
                // symbol receives.
                foreach (Surface surf in lstSurfacesFT)
                {
                    graphSymbol = null;
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                        return;
                    // dXP is the X where the tile's begin station lands: the left plot edge, or
                    // the right edge when drawing right to left. It is reset for every surface.
                    double dYP = BottomRight.Y;
                    double dY = TopLeft.Y;
                    double dXP = TopLeft.X;
                    if (rightToLeft)
                    {
                        dXP = BottomRight.X;
                    }

                    // If the surface ID can't be obtained, stop drawing the band.
                    int sid = -1;

                    // If reading SID throws, the whole method returns here, so no group is created
                    // for any surface.
                    try
                    {
                        sid = surf.SID;
                    }
                    catch (Exception ex)
                    {
                        ProgressBox.WriteLine("Error getting surface from table in Event Band.  Surface ID could not be obtained.");
                        return;
                    }
                    

                    try
                    {
                        // When a SymbolKey is present, the symbol is looked up by key and cast to
                        // the type that matches the graph type. Any failure during lookup or the
                        // cast is logged, and graphSymbol stays null, so the defaults below are
                        // used.
                        if (surf.GraphType == LNXGraphType.Linear) // not a point or bar graph
                        {
                            if (!string.IsNullOrEmpty(surf.SymbolKey))
                                graphSymbol = (CIMLineSymbol)GlobalFunctions.GetMyLinearSymbolFromLSYMS(surf.SymbolKey).Symbol;
                        }
                        else if (surf.GraphType == LNXGraphType.Point)
                        {
                            if (!string.IsNullOrEmpty(surf.SymbolKey))
                                graphSymbol = (CIMPointSymbol)GlobalFunctions.GetMyPointSymbolFromPSYMS(surf.SymbolKey).Symbol;
                        }
                        else if (surf.GraphType == LNXGraphType.Bar)
                        {
                            if (!string.IsNullOrEmpty(surf.SymbolKey)) // find symbol in Lightning table
                                graphSymbol = (CIMPolygonSymbol)GlobalFunctions.GetMyPolygonSymbolFromPGONSYMS(surf.SymbolKey).Symbol;
                        }
                    }
                    catch (Exception)
                    {
                        ProgressBox.WriteLine("Could not find symbol for graph.  Using default.");
                    }



                    // Defaults are chosen by tpl and only for positions 0 to 3: for lines, red,
                    // then green-grey, violet and orange, each 1.5 wide. A symbol found by key is
                    // kept as is.
                    if (surf.GraphType == LNXGraphType.Linear)
                    {
                        try
                        {
                            if (graphSymbol is null)
                            {
                                if (tpl == 0)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 1.5, SimpleLineStyle.Solid); //red
                                else if (tpl == 1)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(100, 200, 150, 100), 1.5, SimpleLineStyle.Solid);
                                else if (tpl == 2)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(220, 100, 250, 100), 1.5, SimpleLineStyle.Solid);
                                else if (tpl == 3)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(255, 170, 100, 100), 1.5, SimpleLineStyle.Solid); //yellowish
                            }
                        }
                        catch (Exception)
                        {
                            ProgressBox.WriteLine(($"Error getting symbol for the Graph Band. Line Symbol could not be obtained (SID: {surf.SID}), Symbol Key {surf.SymbolKey}.  Using default symbol."));
                        }

                    }

                    else if (surf.GraphType == LNXGraphType.Point)
                    {
                        try
                        {
                            if (graphSymbol is null)
                            {
                                // Default point symbols are size 2 and use the same kind of
                                // position-based colour choice as the line defaults.
                                if (tpl == 0)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(75, 150, 200, 100), 2);
                                else if (tpl == 1)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 2);
                                else if (tpl == 2)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(220, 100, 255, 100), 2);
                                else if (tpl == 3)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 170, 100, 100), 2);
                            }
                        }
                        catch (Exception)
                        {
                            ProgressBox.WriteLine(($"Error getting symbol for the Graph Band. Point Symbol could not be obtained (SID: {surf.SID}), Symbol Key {surf.SymbolKey}.  Using default symbol."));
                        }
                    }

                    else if (surf.GraphType == LNXGraphType.Bar)
                    {
                        try
                        {
                            if (graphSymbol is null)
                            {
                                // Default bar fills use red, blue, green or grey by position, all
                                // with a white square-capped, mitred outline of width 2.
                                CIMSolidStroke tmpStroke = new CIMSolidStroke()
                                {
                                    CapStyle = ArcGIS.Core.CIM.LineCapStyle.Square,
                                    JoinStyle = ArcGIS.Core.CIM.LineJoinStyle.Miter,
                                    Color = ColorFactory.Instance.CreateRGBColor(255, 255, 255, 100),
                                    Width = 2,
                                };

                                if (tpl == 0)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.RedRGB, SimpleFillStyle.Solid, tmpStroke);
                                else if (tpl == 1)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.BlueRGB, SimpleFillStyle.Solid, tmpStroke);
                                else if (tpl == 2)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.GreenRGB, SimpleFillStyle.Solid, tmpStroke);
                                else if (tpl == 3)
                                    graphSymbol = ArcGIS.Desktop.Mapping.SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.GreyRGB, SimpleFillStyle.Solid, tmpStroke);
                            }
                        }
                        catch (Exception)
                        {
                            ProgressBox.WriteLine(($"Error getting symbol for the Graph Band. Point Symbol could not be obtained (SID: {surf.SID}), Symbol Key {surf.SymbolKey}.  Using default symbol."));
                        }
                    }
                    // Reached when SID returned -1 itself. The message is logged, the surface is
                    // skipped and tpl is not advanced.
                    if (sid == -1)
                    {
                        ProgressBox.WriteLine("Error getting surface from table in Event Band.  Surface ID could not be obtained.");
                    }
                    else
                    {
                        List<Coordinate2D> pc = new List<Coordinate2D>();

                        // Samples between the tile's begin and end stations are sorted by station.
                        // The order matters because line graphs use the samples as polyline
                        // vertices in list order. Whether the graph is linear is passed along to
                        // GetSurfDefBetween.
                        List<SurfDef> surfDefinition = GlobalFunctions.GetSurfDefBetween(surf,
                                                                                         tile.dBeginStation,
                                                                                         tile.dEndStation,
                                                                                         surf.GraphType == LNXGraphType.Linear).ToList().OrderBy(x => x.Station).ToList();

                        if (surfDefinition.Count > 0)
                        {
                            // Equal-interval bars ignore the sampled points and read elevations at
                            // fixed steps instead. They still need at least one sample in the tile
                            // to get here, and they need BarInterval above zero.
                            if (surf.GraphType == LNXGraphType.Bar && surf.EqualInterval && surf.BarInterval > 0)
                            {
                                // Convert.ToInt32 rounds to the nearest whole number with ties to
                                // even. For a range of 350 and an interval of 50, barCount is 7,
                                // and bars are tried at 1000, 1050, and so on up to 1350, eight in
                                // all.
                                int barCount = Convert.ToInt32((tile.dEndStation - tile.dBeginStation) / surf.BarInterval);
                                dXP = TopLeft.X;
                                if (rightToLeft)
                                {
                                    dXP = BottomRight.X;
                                }
                                double dBarStationRange = tile.dEndStation - tile.dBeginStation;
                                for (int i = 0; i <= barCount; i++)
                                {
                                    // A NaN elevation at a station skips that bar only; the other
                                    // bars are still drawn.
                                    double dElevation = GlobalFunctions.GetElevationAtStation(surf, tile.dBeginStation + (i * surf.BarInterval));
                                    if (!double.IsNaN(dElevation))
                                    {
                                        double barPosition = (tile.dBeginStation + (i * surf.BarInterval)) - tile.dBeginStation;
                                        // CALCULATE PERCENT
                                        double baraboveground = ((dElevation - dMinRange) / dYrange) * 100;

                                        if (bFlipData)
                                        {
                                            //we need to "flip" the data
                                            baraboveground = 100 - baraboveground;
                                        }
                                        // use the Y coordinate of the bar itself
                                        dY = ((BottomRight.Y - TopLeft.Y) * 0.01) * baraboveground + TopLeft.Y;

                                        // Station offset scaled to the plot width: offset 175 of a
                                        // 350 range on a 7.0 wide plot gives 3.5. This is added to
                                        // dXP normally and subtracted when drawing right to left.
                                        double dX = barPosition / dBarStationRange * dBandRectHorizontalDistance;
                                        if (!rightToLeft)
                                        {
                                            if (dX == 0)
                                            {
                                                dX = dXP;
                                            }
                                            else
                                            {
                                                dX = dXP + dX;
                                            }
                                        }
                                        else
                                        {
                                            if(dX == 0)
                                            {
                                                dX = dXP;
                                            }
                                            else
                                            {
                                                dX = dXP - dX;
                                            }
                                        }
                                        Coordinate2D barPoint = new Coordinate2D(dX, dY);
                                        // A non-empty point is passed to DrawBar, which may return
                                        // null; only returned bars are kept.
                                        if (!barPoint.IsEmpty)
                                        {
                                            GraphicElement barElement = DrawBar(barPoint, boundsPolygon, graphSymbol, surf, barPoint.Y, pageLayout, bFlipData);
                                            if (barElement is not null)
                                                lstGraphicElementForElevationProfile.Add(barElement);
                                        }
                                        
                                    }
                                }
                                if (cps.CancellationTokenSource.IsCancellationRequested)
                                    return;
                                // continue moves to the next surface, so both the polyline step
                                // and the tpl increment below are skipped for an equal-interval
                                // bar surface.
                                continue;

                            }
                            // Each sample goes through the same percentage-to-Y and station-to-X
                            // mapping as the bars above, using dYP for the height.
                            foreach (SurfDef pointSurf in surfDefinition)
                            {
                                try
                                {
                                    if (!Double.IsNaN(pointSurf.Elevation))
                                    {

                                        // CALCULATE PERCENT
                                        double baraboveground = ((pointSurf.Elevation - dMinRange) / dYrange) * 100;

                                        // Flipping mirrors the percentage so that dMinRange maps
                                        // to the upper limit and dMaxRange to the baseline,
                                        // matching the flipped elevation labels.
                                        if (bFlipData)
                                        {
                                            //we need to "flip" the data
                                            baraboveground = 100 - baraboveground;
                                        }

                                        // CALCULATE YP
                                        dYP = ((BottomRight.Y - TopLeft.Y) * 0.01) * baraboveground + TopLeft.Y;

                                        // CALCULATE XP
                                        double dX = (pointSurf.Station - tile.dBeginStation) / dHorizontalDistanceInStation * dBandRectHorizontalDistance;
                                        // dX is the station offset converted to page distance. It
                                        // is added to the start edge when drawing left to right
                                        // and subtracted from it when drawing right to left.
                                        if (!rightToLeft)
                                        {
                                            if (dX == 0)
                                            {
                                                dX = dXP;
                                            }
                                            else
                                            {
                                                dX = dXP + dX;
                                            }
                                        }
                                        else
                                        {
                                            if (dX == 0)
                                            {
                                                dX = dXP;
                                            }
                                            else
                                            {
                                                dX = dXP - dX;
                                            }
                                        }

                                        // What is drawn depends on the symbol's type, not on
                                        // GraphType, so a symbol found by key decides the graph
                                        // form. When graphSymbol is null the sample is mapped but
                                        // nothing is drawn for it.
                                        Coordinate2D dPnt = new Coordinate2D(dX, dYP);
                                        if (graphSymbol is CIMLineSymbol)
                                        {

                                            // Line samples are only collected here; one polyline
                                            // is built from all of them after the loop.
                                            pc.Add(dPnt);
                                        }

                                        else if (graphSymbol is CIMPointSymbol)
                                        {
                                            // Point graphs create one graphic element per valid
                                            // sample at the mapped position.
                                            GraphicElement tmpElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, dPnt.ToMapPoint(), graphSymbol);
                                            lstGraphicElementForElevationProfile.Add(tmpElement);
                                        }

                                        else if (graphSymbol is CIMPolygonSymbol)
                                        {
                                            // Bar graphs at sampled stations create one bar per
                                            // sample, centred on the mapped X, with its top at the
                                            // mapped Y.
                                            GraphicElement barElement = DrawBar(dPnt, boundsPolygon, graphSymbol, surf, dPnt.Y, pageLayout, bFlipData);
                                            if (barElement is not null)
                                                lstGraphicElementForElevationProfile.Add(barElement);
                                        }
                                    }
                                }
                                catch (Exception Ex2)
                                {
                                    // An error on any single sample logs its message and ends the
                                    // whole drawing, not just the current surface.
                                    ProgressBox.WriteLine("Error preparing profile line / points / bars:  " + Ex2.Message);
                                    return;
                                }

                                if (cps.CancellationTokenSource.IsCancellationRequested)
                                    return;
                            }


                        }

                        // One polyline is built from the collected points in station order; a
                        // surface with no valid samples adds nothing.
                        if (graphSymbol is CIMLineSymbol)
                        {
                            GraphicElement tmpGraphElem = null;
                            if (pc.Count > 0)
                            {
                                Polyline aLine = PolylineBuilderEx.CreatePolyline(pc);
                                tmpGraphElem = ElementFactory.Instance.CreateGraphicElement(pageLayout, aLine, graphSymbol);
                                if (tmpGraphElem is not null)
                                    lstGraphicElementForElevationProfile.Add(tmpGraphElem);
                            }
                        }
                        // tpl advances only for surfaces that reached this point, so the next
                        // surface without a stored symbol takes the next default colour.
                        tpl++;
                    }
                }

                if (cps.CancellationTokenSource.IsCancellationRequested)
                    return;

                GC.Collect();

                try
                {
                    // The group is named after the band rectangle with ".IntegrityGraph" appended,
                    // as required by the BandRectangle property.
                    string bandName = this.BandRectangle.Name + ".IntegrityGraph";
                    List<Element> tmpList = [];
                    tmpList.AddRange(lstGraphicElementForGrid);
                    tmpList.AddRange(lstGraphicElementForTextElementsStations);
                    tmpList.AddRange(lstGraphicElementForTextElementsElevation);
                    tmpList.AddRange(lstGraphicElementForElevationProfile);
                    IList<Element> lstGraphicElements = tmpList;
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                        return;
                    // Combines all four lists in the order they were added to tmpList, so graphs
                    // are stacked last and labels after the grid.
                    GroupElement graphGroupElement = ElementFactory.Instance.CreateGroupElement(pageLayout, lstGraphicElements);

                    graphGroupElement.SetName(bandName);
                    Envelope graphBounds = graphGroupElement.GetBounds(false);
                    Coordinate2D bandOriginalCenterCoord = env.CenterCoordinate;
                    Coordinate2D graphOriginalCenterCoord = graphBounds.CenterCoordinate;

                    // The anchor is switched to the right midpoint and only Y is set, so the
                    // group's vertical middle lands on the band rectangle's original centre while
                    // its X position is left as built.
                    graphGroupElement.SetAnchor(Anchor.RightMidPoint);

                    graphGroupElement.SetY(bandOriginalCenterCoord.Y);


                    ProgressBox.WriteLine("Completed Drawing Graph Band.");
                }
                catch (Exception Ex3)
                {
                    // A failure while grouping or positioning is both shown in a message box and
                    // logged. Earlier failures reach the outer catch, which only logs.
                    System.Windows.MessageBox.Show("Error Drawing Graph Band (1):  " + Ex3.Message);
                    ProgressBox.WriteLine("Error Drawing Graph Band (1):  " + Ex3.Message);
                }
            }
            catch (Exception Ex3)
            {
                ProgressBox.WriteLine("Error Drawing Graph Band (2):  " + Ex3.Message);
                return;
            }

        }

        /// <summary>
        /// Draw vertical bar graph at specified location
        /// </summary>
        /// <param name="pnt"></param>
        /// <param name="pBoundsPolygon"></param>
        /// <param name="pPolygonSymbol"></param>
        /// <param name="surf"></param>
        /// <param name="dYLocation"></param>
        /// <param name="pageLayout"></param>
        /// <param name="flip"></param>
        /// <returns></returns>
        private GraphicElement DrawBar(Coordinate2D pnt,
                                       Polygon pBoundsPolygon,
                                       CIMSymbol pPolygonSymbol,
                                       Surface surf,
                                       double dYLocation,
                                       Layout pageLayout,
                                       bool flip)
        {
            try
            {

                // With a null symbol no bar is made and the method returns null.
                if (pPolygonSymbol != null)
                {
                    // A zero width is replaced with 0.05 on the surface object itself, so every
                    // later bar of the same surface also uses 0.05.
                    if (surf.BarWidth == 0)
                    {
                        surf.BarWidth = 0.05;
                    }

                    // The location defines the *center* of the bar.
                    // The bar's default width (if left 0) is 0.05, and will be on either sides of the exact location - e.g. a point at 106.0 means the bar extends to 105.975 on the left and 106.025 on the right
                    Coordinate2D LL = new Coordinate2D(pnt.X - surf.BarWidth * 0.5, pBoundsPolygon.Extent.YMin);
                    // The bar's base is the lower Y of the plot rectangle, or its upper Y when
                    // flipped, so flipped bars hang down from the top to the mapped point.
                    if (flip)
                    {
                        LL.Y = pBoundsPolygon.Extent.YMax;
                    }
                    
                    // The opposite corner takes the mapped Y, so the bar's height runs from the
                    // base to the data value.
                    Coordinate2D UR = new Coordinate2D(pnt.X + surf.BarWidth * 0.5, pnt.Y);
                    // Bars that would stick out of the plot are shifted inside, keeping their full
                    // width. With XMin 1.3, width 0.05 and X 1.31, the left edge would be 1.285,
                    // so the bar is placed from 1.3 to 1.35 instead.
                    if (LL.X < pBoundsPolygon.Extent.XMin)
                    {
                        LL.X = pBoundsPolygon.Extent.XMin;
                        UR.X = pBoundsPolygon.Extent.XMin + surf.BarWidth;
                    }
                    else if (UR.X > pBoundsPolygon.Extent.XMax)
                    {
                        LL.X = pBoundsPolygon.Extent.XMax - surf.BarWidth;
                        UR.X = pBoundsPolygon.Extent.XMax;
                    }
                    else
                    {
                        LL.X = pnt.X - surf.BarWidth * 0.5;
                        UR.X = pnt.X + surf.BarWidth * 0.5;
                    }


                    // The bar is an envelope between the two corners, turned into a polygon and
                    // drawn with the given symbol on the layout.
                    Polygon barPolygonExt = PolygonBuilderEx.CreatePolygon(EnvelopeBuilderEx.CreateEnvelope(LL, UR));
                    GraphicElement tmpGraphicElement = ElementFactory.Instance.CreateGraphicElement(pageLayout, barPolygonExt, pPolygonSymbol);

                    return tmpGraphicElement;

                }
            
            }
            catch (Exception)
            {

            }
            // Returns null when no symbol was given or when building the bar threw; every caller
            // checks for null before adding the bar to its list.
            return null;
        }


    }
}
