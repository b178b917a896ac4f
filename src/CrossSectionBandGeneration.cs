/*
 * Draws a cross-section band into a page layout for one tile. DrawGridAndCrossSections works
 * inside the band rectangle's bounds. It first draws evenly spaced horizontal offset lines with
 * labels and tick marks. It then places station labels above the first line and below the last
 * line, using GlobalFunctions.GetMeasureAtDistance for intermediate equation stations. Finally it
 * plots each cross section in the tile's station range: NormalizeValue turns elevation into a
 * horizontal shift, TransformOffset turns offset into a vertical position, and Flip mirrors that
 * position when drawing right to left. All created elements are collected in lists and grouped
 * under one group named "CrossSectionBand". Cancellation and the no-cross-section case return
 * before that grouping.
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

namespace LightningNexGen
{
    /// <summary>
    /// Holds styling and placement settings for the band and draws it. The properties are read
    /// during DrawGridAndCrossSections, so they must be set before it runs. BandRectangle,
    /// ElevationTS, StationsTS and lstMajorHorizontalLines are dereferenced without null checks.
    /// </summary>
    public class CrossSectionBandGeneration
    {
        /// <summary>
        /// Read only to choose station label alignments and passed as the rotation of every station
        /// label.
        /// </summary>
        private int StationRotation;
        /// <summary>
        /// Style for every station label: the row labels above and below the grid, and the label
        /// beside each cross-section marker.
        /// </summary>
        public TextStyle StationsTS { get; set; }
        /// <summary>
        /// Only FontColor and FontName are taken from this style; offset labels get a fixed size of
        /// 3 and their own bold setting.
        /// </summary>
        public TextStyle ElevationTS { get; set; }
        /// <summary>
        /// Rotation angle passed to each offset label placed at the ends of the horizontal lines.
        /// </summary>
        public int ElevationRotation { get; set; }
        /// <summary>
        /// Its unrotated bounds define the drawing area, with the x range narrowed on both sides by
        /// the tile's match-line width.
        /// </summary>
        public Element BandRectangle { get; set; }
        public Globals.AlignmentType AType { get; set; }
        public Envelope EnvBand { get; set; }
        public CIMLineSymbol MajorLinesSymbol { get; set; }
        /// <summary>
        /// Symbol used for the horizontal lines and their tick marks.
        /// </summary>
        public CIMLineSymbol MinorLinesSymbol { get; set; }
        public bool bTickMarksTop { get; set; }
        public bool bStationsOnTop { get; set; }
        public bool bTickMarksBottom { get; set; }
        public bool bStationsOnBottom { get; set; }
        /// <summary>
        /// Overwritten at the start of each drawing call with 0.02 * topBottomOffset, so any value
        /// set beforehand is lost; it is the gap between a line end and its label.
        /// </summary>
        public double dMarginOffset { get; set; }
        /// <summary>
        /// One offset value per horizontal line, drawn from the top of the band downward in list
        /// order; the count also fixes the line spacing.
        /// </summary>
        public List<double> lstMajorHorizontalLines { get; set; }
        public string Units { get; set; } = "US";
        public bool bTickMarksLeft { get; set; } = true;
        /// <summary>
        /// When false, neither the left label nor the left tick mark is drawn, because the tick is
        /// created only inside the label branch.
        /// </summary>
        public bool bLabelsOnLeft { get; set; } = true;
        public bool bTickMarksRight { get; set; } = true;
        /// <summary>
        /// When false, neither the right label nor the right tick mark is drawn, because the tick
        /// is created only inside the label branch.
        /// </summary>
        public bool bLabelsOnRight { get; set; } = true;
        /// <summary>
        /// Numeric format string for station values; any middle dot in the formatted text is
        /// replaced by a period.
        /// </summary>
        public string formatStation { get; set; } = "";

        /// <summary>
        /// Draws the grid, station labels and cross-section points for one tile. pTile supplies
        /// begin and end stations, equation stations, page number and match-line width. The routes
        /// and AID are passed on to GetMeasureAtDistance. dMinRange and dMaxRange only size the
        /// number mask. topBottomOffset is the percent of band height reserved at the top and at
        /// the bottom. exaggeration is the page width given to a cross section's full elevation
        /// range. rightToLeft mirrors the stations and the offset axis. Errors are logged and shown
        /// rather than thrown.
        /// </summary>
        public void DrawGridAndCrossSections(Tile pTile, long AID, double dMajorHorizontalLineSpacing, Layout pageLayout, ArcGIS.Core.Geometry.Polyline pRouteH, ArcGIS.Core.Geometry.Polyline pRouteS, ArcGIS.Core.Geometry.Polyline pRouteE, double dMinRange, double dMaxRange, List<CrossSection> lstCrossSections, int iDecimalPlaces, double topBottomOffset, double exaggeration, bool rightToLeft, CancelableProgressorSource cps)
        {
                Globals.ProgressBox.WriteLine("Drawing Cross Sections...", false);
                Globals.ProgressBox.WriteLine("Cross Sections: " + lstCrossSections.Count, false);
                try
                {
                    string majorLineLabel = string.Empty;
                    string units = string.Empty;
                    double distanceToGround = 1;
                    int num = lstMajorHorizontalLines.Count;
                    // For example, topBottomOffset 5 gives 0.05 here and a dMarginOffset of 0.1
                    // below.
                    double labelTopBottomOffset = 0.01 * topBottomOffset;
                    VerticalAlignment yOffset = VerticalAlignment.Center;
                    VerticalAlignment yOffsetG = VerticalAlignment.Center;
                    HorizontalAlignment xOffsetG = HorizontalAlignment.Center;
                    HorizontalAlignment xOffset = HorizontalAlignment.Center;
                    // Chooses alignments so station labels grow away from the grid:
                    // xOffset/yOffset apply to the top row and xOffsetG/yOffsetG to the bottom
                    // row. At rotation 0, top labels are bottom-aligned so they sit above their
                    // point, and bottom labels are top-aligned so they hang below it. A rotation
                    // of exactly 75 or -75 matches a branch only on the negative side; 75 keeps
                    // centered alignment.
                    if (StationRotation > 0 & StationRotation < 75)
                    {
                        yOffset = VerticalAlignment.Bottom;
                        yOffsetG = VerticalAlignment.Top;
                        xOffset = HorizontalAlignment.Left;
                        xOffsetG = HorizontalAlignment.Right;
                    }
                    else if (StationRotation > 75)
                    {
                        xOffset = HorizontalAlignment.Left;
                        xOffsetG = HorizontalAlignment.Right;
                    }
                    else if (StationRotation < 0 & StationRotation >= -75)
                    {
                        yOffset = VerticalAlignment.Bottom;
                        yOffsetG = VerticalAlignment.Top;
                        xOffset = HorizontalAlignment.Right;
                        xOffset = HorizontalAlignment.Left;
                    }
                    else if (StationRotation < -75)
                    {
                        xOffset = HorizontalAlignment.Right;
                        xOffset = HorizontalAlignment.Left;
                    }
                    else if (StationRotation == 0)
                    {
                        yOffset = VerticalAlignment.Bottom;
                        yOffsetG = VerticalAlignment.Top;
                    }
                    // Layout Y grows upward, so ULBox holds YMin (the band bottom) and LLBox holds
                    // YMax (the band top). Both are inset by the match-line width; bounds X 1 to 9
                    // with width 0.5 give a drawing run from 1.5 to 8.5.
                    var Bounds = BandRectangle.GetBounds(false);
                    Coordinate2D ULBox = new Coordinate2D(Bounds.XMin + pTile.dEngineerMatchLineWidth, Bounds.YMin);
                    Coordinate2D LLBox = new Coordinate2D(Bounds.XMin + pTile.dEngineerMatchLineWidth, Bounds.YMax);
                    Coordinate2D ULBoxCorner = new Coordinate2D(Bounds.XMax - pTile.dEngineerMatchLineWidth, Bounds.YMin);
                    Coordinate2D LLBoxCorner = new Coordinate2D(Bounds.XMax - pTile.dEngineerMatchLineWidth, Bounds.YMax);
                    // dSbX is the inset band width, used later as the page length covering the
                    // tile's station span.
                    double dSbX = LLBoxCorner.X - ULBox.X;
                    double dHbY = LLBoxCorner.Y - ULBox.Y;
                    double dHbX = ULBoxCorner.X - ULBox.X;
                    double numInchesforXaxis = 100.0;
                    double height = LLBox.Y - ULBox.Y;
                    // Removes topBottomOffset percent of the height twice. For example, height 4
                    // and topBottomOffset 5 leave 4 - 0.4 = 3.6, and 9 lines then get a spacing of
                    // 0.4.
                    double height2 = height - height * 0.01 * topBottomOffset * 2;
                    double distanceBetweenHorizontalLabels = height2 / num;
                    CIMLineSymbol theMajorLinesSymbol = null;
                    CIMLineSymbol theMinorLinesSymbol = null;
                    theMajorLinesSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), 0.5, SimpleLineStyle.Solid);
                    theMinorLinesSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), 0.5, SimpleLineStyle.Solid);
                    if (MinorLinesSymbol != null)
                        theMinorLinesSymbol = this.MinorLinesSymbol;
                    double dDistanceBetweenHorizontalLabels = height2 / num;
                    //Calculate the max number of integer digits
                    string integerPartMask = "########";
                    int max = 0;
                    // Samples num - 1 values stepping down from dMaxRange. It records the longest
                    // integer part among values whose text contains a decimal point; whole numbers
                    // print without a point and are not counted. Range 0 to 10 with num 4 gives
                    // 10, 7.5 and 5, and only 7.5 is counted, so max is 1.
                    for (int j = 0; j < num - 1; j++)
                    {
                        try
                        {
                            double eValue = Math.Round(dMaxRange - ((dMaxRange - dMinRange) / num) * j, iDecimalPlaces);
                            if (eValue < 0)
                                eValue = eValue * -1;
                            string strValue = eValue.ToString();
                            int iFound = strValue.IndexOf(".");
                            if (iFound > -1)
                            {
                                string intPart = strValue.Substring(0, iFound);
                                if (intPart.Length > max)
                                {
                                    max = intPart.Length;
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                    // Appends one required zero per counted digit, then a point and iDecimalPlaces
                    // zeros; with max 1 and one decimal the mask is "########0.0", so 5 formats as
                    // "5.0".
                    for (int k = 0; k <= max - 1; k++)
                    {
                        integerPartMask += "0";
                    }
                    if (iDecimalPlaces > 0)
                    {
                        integerPartMask += ".";
                    }
                    for (int l = 0; l <= iDecimalPlaces - 1; l++)
                    {
                        integerPartMask += "0";
                    }



                    // Inset band width, paired below with the tile's station span to convert
                    // stations into page distance.
                    double topEquationLength = ULBoxCorner.X - ULBox.X;
                    // The two offset label styles differ only in Bold; the bold one is used for
                    // the CENTERLINE label.
                    TextStyle textStyleMajor = new TextStyle(false)
                    {
                        FontColor = ElevationTS.FontColor,
                        FontSize = 3,
                        FontName = ElevationTS.FontName,
                        Bold = false,
                        Italic = false,
                        Underline = false,
                        HotDog = false,
                        FillHotDog = false,
                        Halo = false
                    };
                    TextStyle textStyleCenterLine = new TextStyle(false)
                    {
                        FontColor = ElevationTS.FontColor,
                        FontSize = 3,
                        FontName = ElevationTS.FontName,
                        Bold = true,
                        Italic = false,
                        Underline = false,
                        HotDog = false,
                        FillHotDog = false,
                        Halo = false
                    };
                    // These lists feed the groups built at the end: lines, line labels, station
                    // text (lstStations) and marker and dot graphics (lstStations2).
                    var lstMajorHorzLines = new List<Element>();
                    var lstMajorHorzLinesLabels = new List<Element>();
                    var lstMajorHorzLinesTickMarks = new List<Element>();
                    var lstStations2 = new List<Element>();
                    var lstStations = new List<Element>();
                    double dBegDrawPointX = ULBox.X;
                    double dEndDrawPointX = ULBoxCorner.X;
                    double dGroundPointY = LLBoxCorner.Y;
                    double dBegDrawPointY = ULBox.Y;
                    double distanceToLabels = 1;
                    dMarginOffset = labelTopBottomOffset * 2;
                    distanceToLabels = distanceBetweenHorizontalLabels;
                    // Ends up at the Y of the last horizontal line drawn; if the line list is
                    // empty it stays at the band top.
                    double holderFixedY = dGroundPointY;
                    // The first line sits one spacing below the band top. With the 0.4 spacing
                    // example, lines fall at top - 0.4 through top - 3.6, leaving 0.4 above the
                    // first line and 0.4 below the last.
                    dGroundPointY -= distanceToLabels;
                    // Major Horizontal Lines and labels
                    for (int a = 0; a < lstMajorHorizontalLines.Count; a++)
                    {

                        // Line a sits a spacings below the first line and spans the full inset
                        // width.
                        Coordinate2D coordBegin = new Coordinate2D
                        {
                            X = dBegDrawPointX,
                            Y = dGroundPointY - distanceToLabels * a
                        };
                        Coordinate2D coordEnd = new Coordinate2D
                        {
                            X = dEndDrawPointX,
                            Y = dGroundPointY - distanceToLabels * a
                        };
                        GraphicElement lineElement = null;
                        Polyline minorLineToDraw = null;
                        Coordinate2D[] path =
                        {
                     coordBegin, coordEnd
                    };
                        minorLineToDraw = PolylineBuilder.CreatePolyline(path);
                        lineElement = ElementFactory.Instance.CreateGraphicElement(
                            container: pageLayout,
                            geometry: minorLineToDraw,
                            symbol: MinorLinesSymbol
                        );
                        lstMajorHorzLines.Add(lineElement);
                        holderFixedY = coordBegin.Y;
                        double dLabelTickMarks = dMarginOffset * 0.2;
                        TextElement LineValueLabelLeft = null;
                        TextElement LineValueLabelRight = null;
                        // The rounded value picks the label text; exactly zero becomes CENTERLINE.
                        double dLineLabelValue = Math.Round(lstMajorHorizontalLines[a], iDecimalPlaces);
                        string strLineLabelValue = dLineLabelValue.ToString(integerPartMask);
                        // Label and tick positions, with dMarginOffset 0.1 as an example. The left
                        // label's right edge lands at begin - 0.12 and its tick runs from begin -
                        // 0.12 to begin - 0.10. The right label's left edge lands at end + 0.12
                        // and its tick runs from end + 0.10 to end + 0.12. Each tick is
                        // dLabelTickMarks long, 20% of the margin.
                        Coordinate2D csQuickPointLeft = new Coordinate2D((coordBegin.X - 0.02 * distanceToGround) - dMarginOffset, coordBegin.Y);
                        Coordinate2D csQuickPointRight = new Coordinate2D((coordEnd.X + 0.02 * distanceToGround) + dMarginOffset, coordBegin.Y);
                        Coordinate2D centerLinePointLeft = new Coordinate2D((csQuickPointLeft.X - 0.02 * distanceToGround) + dLabelTickMarks, coordBegin.Y);
                        Coordinate2D centerLinePointLeftTickMark = new Coordinate2D((csQuickPointLeft.X - 0.02 * distanceToGround) + (dLabelTickMarks * 2), coordBegin.Y);
                        Coordinate2D centerLinePointRight = new Coordinate2D((csQuickPointRight.X + 0.02 * distanceToGround) - (dLabelTickMarks * 2), coordBegin.Y);
                        Coordinate2D centerLinePointRightTickMark = new Coordinate2D((csQuickPointRight.X + 0.02 * distanceToGround) - dLabelTickMarks, coordBegin.Y);
                        // Positive values read LEFT and negative values read RIGHT, swapped when
                        // rightToLeft. The number is the absolute value rounded to a whole number
                        // by the ##0 pattern, so -25.4 shows "25  RIGHT" (two spaces, because
                        // majorLineLabel is empty).
                        if (bLabelsOnLeft)
                        {
                            //Make the TextElement for left projection
                            if (dLineLabelValue == 0)
                            {
                                LineValueLabelLeft = GlobalFunctions.MakeTextElement(csQuickPointLeft, pageLayout, $"CENTERLINE", textStyleCenterLine, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                            }
                            else
                            if (dLineLabelValue > 0)
                            {
                                if (!rightToLeft)
                                    LineValueLabelLeft = GlobalFunctions.MakeTextElement(csQuickPointLeft, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " LEFT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                                else
                                    LineValueLabelLeft = GlobalFunctions.MakeTextElement(csQuickPointLeft, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " RIGHT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                            }
                            else if (dLineLabelValue < 0)
                            {
                                if (!rightToLeft)
                                    LineValueLabelLeft = GlobalFunctions.MakeTextElement(csQuickPointLeft, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " RIGHT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                                else
                                    LineValueLabelLeft = GlobalFunctions.MakeTextElement(csQuickPointLeft, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " LEFT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                            }
                            // Re-anchoring and then re-setting X and Y pin the label's
                            // right-middle point to csQuickPointLeft, so the text extends
                            // leftward, away from the grid.
                            LineValueLabelLeft.SetAnchor(Anchor.RightMidPoint);
                            LineValueLabelLeft.SetX(csQuickPointLeft.X);
                            LineValueLabelLeft.SetY(csQuickPointLeft.Y);
                            // The tick is created only inside the label branch, so it is drawn
                            // only when the left label is drawn.
                            if (bTickMarksLeft)
                            {
                                Polyline centerLineLeft = PolylineBuilder.CreatePolyline(new List<Coordinate2D>
                     {
                              centerLinePointLeft, centerLinePointLeftTickMark
                     });
                                GraphicElement cLineLeft = ElementFactory.Instance.CreateGraphicElement(
                                    container:pageLayout,
                                    geometry:centerLineLeft,
                                    symbol:MinorLinesSymbol
                                );
                                lstMajorHorzLinesTickMarks.Add(cLineLeft);
                            }
                        }
                        // Mirrors the left side for the right end of the line.
                        if (bLabelsOnRight)
                        {
                            //Make the TextElement for right projection
                            if (dLineLabelValue == 0)
                            {
                                LineValueLabelRight = GlobalFunctions.MakeTextElement(csQuickPointRight, pageLayout, $"CENTERLINE", textStyleCenterLine, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                            }
                            else
                            if (dLineLabelValue > 0)
                            {
                                if (!rightToLeft)
                                    LineValueLabelRight = GlobalFunctions.MakeTextElement(csQuickPointRight, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " LEFT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                                else
                                    LineValueLabelRight = GlobalFunctions.MakeTextElement(csQuickPointRight, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " RIGHT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                            }
                            else if (dLineLabelValue < 0)
                            {
                                if (!rightToLeft)
                                    LineValueLabelRight = GlobalFunctions.MakeTextElement(csQuickPointRight, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " RIGHT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                                else
                                    LineValueLabelRight = GlobalFunctions.MakeTextElement(csQuickPointRight, pageLayout, $"{Math.Abs(dLineLabelValue):##0} " + majorLineLabel.ToUpper() + " LEFT", textStyleMajor, ElevationRotation, hAlignment: HorizontalAlignment.Right);
                            }
                            // The left-middle anchor makes the text extend rightward from
                            // csQuickPointRight, even though it was created with right alignment.
                            LineValueLabelRight.SetAnchor(Anchor.LeftMidPoint);
                            LineValueLabelRight.SetX(csQuickPointRight.X);
                            LineValueLabelRight.SetY(csQuickPointRight.Y);
                            if (bTickMarksRight)
                            {
                                Polyline centerRight = PolylineBuilder.CreatePolyline(new List<Coordinate2D>
                     {
                              centerLinePointRight, centerLinePointRightTickMark
                     });
                                GraphicElement cLineRight = ElementFactory.Instance.CreateGraphicElement(
                                    container:pageLayout,
                                    geometry:centerRight,
                                    symbol:MinorLinesSymbol
                                );
                                lstMajorHorzLinesTickMarks.Add(cLineRight);
                            }
                        }
                        // Only labels actually made are added, since either side may be switched
                        // off.
                        if (LineValueLabelLeft != null)
                            lstMajorHorzLinesLabels.Add(LineValueLabelLeft);
                        if (LineValueLabelRight != null)
                            lstMajorHorzLinesLabels.Add(LineValueLabelRight);
                        // Returning here leaves the elements already created in the layout
                        // ungrouped.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        { return; }
                    }


                    //  Stations along the top and/or bottom of the cross section
                    GraphicElement stationOnTop = null;
                    GraphicElement stationOnBottom = null;
                    double dLeftSide = ULBoxCorner.Y;
                    double dTopLineVert = LLBoxCorner.Y;
                    // Station labels are spaced 100 station units apart. distanceToStationsHoriz
                    // converts that to page distance: a tile from 1000 to 2000 drawn over 8 units
                    // gives 0.8.
                    double distanceBetweenStations = numInchesforXaxis;
                    double distanceBetweenVerticalLabels = pTile.dEndStation - pTile.dBeginStation;
                    double distanceToStationsHoriz = topEquationLength / distanceBetweenVerticalLabels * distanceBetweenStations;
                    Math.Round(pTile.dEndStation);
                    // tilePageDistance tracks the current station; lineDistance and
                    // equationDistance receive outputs from GetMeasureAtDistance.
                    double tilePageDistance = pTile.dBeginStation;
                    double lineDistance = 0;
                    double drawX = dBegDrawPointX;
                    double equationDistance = pTile.dBeginEquationStation;

                    // Right-to-left drawing starts at the right edge and steps leftward.
                    if (rightToLeft)
                    {
                        drawX = dEndDrawPointX;
                    }
                    double stationMeasureInHZ2 = pTile.dBeginStation;
                    int iCount = 0;
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    { return; }
                    // The first pass labels the begin equation station at the start edge. Each
                    // later pass moves drawX one interval and gets the equation station at begin +
                    // iCount * 100, or uses the end equation station once the end is reached. Each
                    // label goes to the top row, the bottom row, or both, as the flags allow.
                    do
                    {
                        // Remembers the station at the start of the latest pass; after the loop
                        // this decides whether an end label is still needed.
                        stationMeasureInHZ2 = tilePageDistance;
                        if (iCount > 0) //greater than 0 if after first count
                        {
                            if (!rightToLeft)
                            { drawX += distanceToStationsHoriz; }
                            else { drawX -= distanceToStationsHoriz; }
                            if (tilePageDistance < pTile.dEndStation)
                            {
                                double stationGetMeasure = pTile.dBeginStation + (iCount * distanceBetweenStations);
                                double pseudoTemp = 0;
                                // The ref arguments, including tilePageDistance, are replaced by
                                // the call, so the step of 100 at the bottom of the loop starts
                                // from whatever value the call leaves.
                                GlobalFunctions.GetMeasureAtDistance(stationGetMeasure, pRouteH, pRouteS, pRouteE,
                                    ref tilePageDistance, ref lineDistance, ref equationDistance, ref pseudoTemp,
                                    AID, Globals.AlignmentType.Horizontal, false);
                            }
                            else
                            {
                                equationDistance = pTile.dEndEquationStation;
                            }
                        }
                        else
                        {
                            if (!rightToLeft)
                            {
                                drawX = dBegDrawPointX;
                            }
                            else
                            {
                                drawX = dEndDrawPointX;
                            }
                            equationDistance = pTile.dBeginEquationStation;
                        }
                        // Stops before placing a label beyond the opposite edge; this check
                        // follows the drawX move.
                        if (!rightToLeft && drawX > dEndDrawPointX || rightToLeft && drawX < dBegDrawPointX)
                        {
                            break;
                        }
                        Coordinate2D coordToPlaceStationNumberOnTop = new Coordinate2D
                        {
                            Y = dGroundPointY,
                            X = drawX
                        };
                        Coordinate2D coordToPlaceStationNumberOnBottom = new Coordinate2D
                        {
                            Y = holderFixedY,
                            X = drawX
                        };
                        // Top-row labels sit 0.02 above the first line and bottom-row labels 0.02
                        // below the last line, since distanceToGround stays at 1.
                        dTopLineVert = coordToPlaceStationNumberOnTop.Y + 0.02 * distanceToGround;
                        dLeftSide = coordToPlaceStationNumberOnBottom.Y - 0.02 * distanceToGround;
                        Coordinate2D coordToPlaceStationNumberOnTopOffset = new Coordinate2D
                        {
                            X = coordToPlaceStationNumberOnTop.X,
                            Y = dTopLineVert
                        };
                        Coordinate2D coordToPlaceStationNumberOnBottomOffset = new Coordinate2D
                        {
                            X = coordToPlaceStationNumberOnTop.X,
                            Y = dLeftSide
                        };
                        if (iCount == 0)
                        {
                            // The first label formats the begin equation station unrounded.
                            string strStationNumber = pTile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                            if (bStationsOnTop)
                            {
                                stationOnTop = GlobalFunctions.MakeTextElement(coordToPlaceStationNumberOnTopOffset, pageLayout, strStationNumber, StationsTS,
                                    StationRotation, xOffset, yOffset);
                                lstStations.Add(stationOnTop);
                            }
                            if (bStationsOnBottom)
                            {
                                stationOnBottom = GlobalFunctions.MakeTextElement(coordToPlaceStationNumberOnBottomOffset, pageLayout, strStationNumber, StationsTS,
                                    StationRotation, xOffsetG, yOffsetG);
                                lstStations.Add(stationOnBottom);
                            } 
                        }
                        else
                        {
                            // Later labels convert to int first. Convert.ToInt32 rounds half to
                            // even, so 1250.5 becomes 1250 and 1251.5 becomes 1252, and decimals
                            // are lost whatever formatStation says.
                            int tilePage = Convert.ToInt32(equationDistance);
                            string validMeasure = tilePage.ToString(formatStation).Replace("·", ".");
                            if (bStationsOnTop)
                            {
                                stationOnTop = GlobalFunctions.MakeTextElement(coordToPlaceStationNumberOnTopOffset, pageLayout, validMeasure, StationsTS,
                                    StationRotation, xOffset, yOffset);
                                lstStations.Add(stationOnTop);
                            }
                            if (bStationsOnBottom)
                            {
                                stationOnBottom = GlobalFunctions.MakeTextElement(coordToPlaceStationNumberOnBottomOffset, pageLayout, validMeasure, StationsTS,
                                    StationRotation, xOffsetG, yOffsetG); 
                                lstStations.Add(stationOnBottom);
                            }
                        }
                        iCount++;
                        tilePageDistance += distanceBetweenStations;
                    } while (tilePageDistance < pTile.dEndStation - 0.01);
                    // If the last pass's rounded station is below the rounded end station (1900 <
                    // 2000 in that example), the end equation station is labeled at the far edge:
                    // the right edge left to right, the left edge otherwise.
                    if (Convert.ToInt32(Math.Round(stationMeasureInHZ2)) < Convert.ToInt32(Math.Round(pTile.dEndStation)))
                    {
                        GraphicElement stationOnTopLast = null;
                        GraphicElement stationOnBottomLast = null;
                        Coordinate2D coordToPlaceStationNumberOnTopOffsetLast = new Coordinate2D { X = dBegDrawPointX, Y = dTopLineVert };
                        if (!rightToLeft)
                        {
                            coordToPlaceStationNumberOnTopOffsetLast = new Coordinate2D
                            {
                                X = dEndDrawPointX,
                                Y = dTopLineVert
                            };
                        }
                        Coordinate2D coordToPlaceStationNumberOnBottomOffsetLast = new Coordinate2D { X = dBegDrawPointX, Y = dLeftSide };
                        if (!rightToLeft)
                        {
                            coordToPlaceStationNumberOnBottomOffsetLast = new Coordinate2D
                            {
                                X = ULBoxCorner.X,
                                Y = dLeftSide
                            };
                        }
                        string validMeasure = pTile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                        if (bStationsOnTop)
                        {
                            stationOnTopLast = GlobalFunctions.MakeTextElement(coordToPlaceStationNumberOnTopOffsetLast, pageLayout, validMeasure, StationsTS,
                                StationRotation, xOffset, yOffset);
                            // stationOnTop holds the most recently placed top label. If the end
                            // label's bounds intersect it, the end label is moved to that label's
                            // right edge.
                            Envelope envTopLine = stationOnTop.GetBounds(true);
                            if (GeometryEngine.Instance.Intersects(envTopLine, stationOnTopLast.GetBounds(true)))
                            {
                                double X = envTopLine.XMax;
                                coordToPlaceStationNumberOnTopOffsetLast = new Coordinate2D(X, dTopLineVert);
                                stationOnTopLast.SetAnchorPoint(coordToPlaceStationNumberOnTopOffsetLast);
                                stationOnTopLast.SetX(X);
                            }
                            if (stationOnTopLast != null)
                                lstStations.Add(stationOnTopLast);
                        }
                        if (bStationsOnBottom)
                        {
                            stationOnBottomLast = GlobalFunctions.MakeTextElement(coordToPlaceStationNumberOnBottomOffsetLast, pageLayout, validMeasure, StationsTS,
                                StationRotation, xOffsetG, yOffsetG);
                            // The same overlap adjustment for the bottom row, using the most
                            // recent bottom label.
                            Envelope envBottomLine = stationOnBottom.GetBounds(true);
                            if (GeometryEngine.Instance.Intersects(envBottomLine, stationOnBottomLast.GetBounds(true)))
                            {

                                double X = envBottomLine.XMax;
                                coordToPlaceStationNumberOnBottomOffsetLast = new Coordinate2D(X, dLeftSide);
                                stationOnBottomLast.SetAnchorPoint(coordToPlaceStationNumberOnBottomOffsetLast);
                                stationOnBottomLast.SetX(X);
                            }
                            if (stationOnBottomLast != null)
                                lstStations.Add(stationOnBottomLast);
                        }
                    }
                    // End of Stations along the top and/or bottom of the cross section

                    var lstcoord = new List<Coordinate2D>();
                    // From here on ULBox.Y means the last horizontal line, so offsets are mapped
                    // between the first and last lines rather than the whole band.
                    ULBox.Y = holderFixedY;
                    ULBoxCorner.Y = holderFixedY;
                    CIMStroke stroke = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.CreateRGBColor(150, 150, 150, 100), 0.5, SimpleLineStyle.Solid);
                    SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(150, 150, 150, 100), SimpleFillStyle.DiagonalCross, stroke);

                    // The station span and the inset width together give each cross section's
                    // proportional X position.
                    double totalTileStations = pTile.dEndStation - pTile.dBeginStation;
                    double sizeOfHorizontalEquation = dSbX;
                    var ls = new List<Coordinate2D>();
                    SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 1.0, SimpleLineStyle.Solid);
                    // With no cross sections, this logs the page and returns before grouping, so
                    // the lines and station labels stay ungrouped.
                    if (lstCrossSections.Count <= 0)
                    {
                        Globals.ProgressBox.WriteLine($"There are no cross-sections for page number {pTile.iPage}.", false);
                        return;
                    }
                        try
                        {
                            if (lstCrossSections != null)
                            {
                                //Start of Cross Section Colored Tics
                                CIMPointSymbol dot2 = SymbolFactory.Instance.ConstructPointSymbol(
                                    ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 1.75, SimpleMarkerStyle.X);
                                CIMPointSymbol dot3 = SymbolFactory.Instance.ConstructPointSymbol(
                                    ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), .5, SimpleMarkerStyle.Circle);
                                // Only cross sections with Station in the half-open range
                                // [dBeginStation, dEndStation) are drawn; one exactly on the end
                                // station is left out here.
                                foreach (CrossSection crossSect in lstCrossSections.Where(x =>
                                             x.Station >= pTile.dBeginStation && x.Station < pTile.dEndStation))
                                {
                                    if (crossSect == null) { Globals.ProgressBox.WriteLine("The cross-section for CSID " + crossSect.CSID + " is null.", false); }
                                    else
                                    {
                                        if (cps.CancellationTokenSource.IsCancellationRequested)
                                        { return; }
                                            List<TempCrossSectDef> TempCSDCollection;
                                        // An empty CrossSectDef, or an exception while reading it,
                                        // logs a message and skips just this cross section.
                                        try
                                        {
                                            if (crossSect.CrossSectDef.Count == 0)
                                            {
                                                Globals.ProgressBox.WriteLine("No CrossSection data exists for CSID " + crossSect.CSID + ".", false);
                                                continue;
                                            }
                                        }
                                        catch (Exception x)
                                        {
                                            Globals.ProgressBox.WriteLine($"Error getting CrossSectDef for the CrossSection Band. Exiting for Cross-Section {crossSect.CSID}.  Error: {x.Message}", false);
                                            continue;
                                        }
                                        // Copies only the rows whose CSID matches the parent into
                                        // TempCrossSectDef, so each point can store its computed
                                        // page X and Y.
                                        var matchingCS = crossSect.CrossSectDef.Where(x => x.CSID == crossSect.CSID).ToList();
                                        TempCSDCollection = new List<TempCrossSectDef>();
                                        foreach (var CSD in matchingCS)
                                        {
                                            TempCrossSectDef T = new TempCrossSectDef
                                            {
                                                CSDID = CSD.CSDID,
                                                Elevation = CSD.Elevation,
                                                Offset = CSD.Offset
                                            };
                                            TempCSDCollection.Add(T);
                                        }

                                        if (TempCSDCollection.Count != 0)
                                        {
                                            // Enumerable.Min and Max return NaN when any element
                                            // is NaN, so NaN elevations are dropped before the
                                            // range is taken below.
                                            TempCSDCollection.RemoveAll(x => double.IsNaN(x.Elevation));
                                            double dLocationToDrawOnXAxis = ULBox.X;
                                            if (rightToLeft)
                                                dLocationToDrawOnXAxis = LLBoxCorner.X;
                                            // For example, a tile from 1000 to 2000 over width 8
                                            // and station 1250 give 2 units from the start edge:
                                            // added to the left edge, or subtracted from the right
                                            // edge when rightToLeft.
                                            double dDistanceOfCrossSectionStationFromBegOfTileX = crossSect.Station - pTile.dBeginStation;
                                            double plot = 0;
                                            if (!rightToLeft)
                                                plot = dLocationToDrawOnXAxis + (dDistanceOfCrossSectionStationFromBegOfTileX / totalTileStations * sizeOfHorizontalEquation);
                                            else
                                                plot = dLocationToDrawOnXAxis - (dDistanceOfCrossSectionStationFromBegOfTileX / totalTileStations * sizeOfHorizontalEquation);
                                            Coordinate2D csBottomLinePoint = new Coordinate2D(plot, dGroundPointY);
                                            MapPoint mpCS = csBottomLinePoint.ToMapPoint();
                                            GraphicElement csBottomLine = ElementFactory.Instance.CreateGraphicElement(
                                                container: pageLayout,
                                                geometry: mpCS,
                                                symbol: dot2,
                                                name: "",
                                                true);

                                            TextElement val2;
                                            // A bottom-left anchor makes the station text grow
                                            // rightward from the marker; a bottom-right anchor
                                            // makes it grow leftward in right-to-left drawing.
                                            Anchor anchorBottom = rightToLeft ? Anchor.BottomRightCorner : Anchor.BottomLeftCorner;
                                            val2 = GlobalFunctions.MakeTextElement(mpCS.Coordinate2D, pageLayout, crossSect.Station.ToString(formatStation), StationsTS,
                                                StationRotation, HorizontalAlignment.Right, yOffset, anch: anchorBottom);
                                            lstStations.Add(val2);
                                            lstStations2.Add(csBottomLine);
                                            if (TempCSDCollection.Count != 0)
                                            {

                                                // The elevation range feeds NormalizeValue;
                                                // TransformOffset computes the offset range itself.
                                                var minD = TempCSDCollection.Min(item => item.Elevation);
                                                var maxD = TempCSDCollection.Max(item => item.Elevation);
                                                foreach (TempCrossSectDef csd in TempCSDCollection)
                                                {
                                                    try
                                                    {
                                                        //Start of dots "+,."

                                                        if (!double.IsNaN(csd.Offset) && !double.IsNaN(csd.Elevation))
                                                        {
                                                            double dLocationToDrawOnX = ULBox.X;
                                                            if (rightToLeft)
                                                                dLocationToDrawOnX = LLBoxCorner.X;
                                                            // Recomputes the same station X as plot above.
                                                            double a = crossSect.Station - pTile.dBeginStation;
                                                            double b = 0;
                                                            if (!rightToLeft)
                                                            {
                                                                b = dLocationToDrawOnX + ((a / totalTileStations) * sizeOfHorizontalEquation);
                                                            }
                                                            else
                                                            {
                                                                b = dLocationToDrawOnX - ((a / totalTileStations) * sizeOfHorizontalEquation);
                                                            }

                                                            // Elevation is drawn horizontally: the lowest point
                                                            // sits at b and the highest at b + exaggeration,
                                                            // always to the right of b, even when drawing right
                                                            // to left.
                                                            double z = NormalizeValue(b, csd.Elevation, minD, maxD, exaggeration);
                                                            csd.X = z;
                                                            // Offset is drawn vertically: the smallest offset
                                                            // lands on the first line and the largest on the
                                                            // last.
                                                            double y = TransformOffset(TempCSDCollection, csd, dGroundPointY, ULBox.Y);
                                                            double nFinalY = 0;
                                                            if (rightToLeft)
                                                            {
                                                                // Mirrors the offset axis so the largest offset
                                                                // lands on the first line. A y outside the two lines
                                                                // makes Flip throw, and the catch below reports it
                                                                // and moves on to the next point.
                                                                nFinalY = Flip(y, ULBox.Y, dGroundPointY);
                                                            }
                                                            else
                                                            {
                                                                nFinalY = y;
                                                            }
                                                            csd.Y = nFinalY;
                                                            Coordinate2D firstCoordinate = new Coordinate2D(csd.X, csd.Y);
                                                            MapPoint mp = firstCoordinate.ToMapPoint();
                                                            Element graphicMP = ElementFactory.Instance.CreateGraphicElement(
                                                                container: pageLayout,
                                                                geometry: mp,
                                                                symbol: dot3,
                                                                name: "",
                                                                true);


                                                            if (graphicMP != null)
                                                            {
                                                                lstStations2.Add(graphicMP);
                                                            }
                                                        }
                                                    }
                                                    catch (System.Exception ex)
                                                    {
                                                        // A failure on one point shows a message box and the
                                                        // loop continues with the next point.
                                                        System.Windows.MessageBox.Show("Error drawing cross-section dots:  " + ex.Message);
                                                    }
                                                }
                                                if (cps.CancellationTokenSource.IsCancellationRequested)
                                                { return; }
                                                // Forces a garbage collection after each cross
                                                // section's points are drawn.
                                                GC.Collect();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    catch (System.Exception x)
                    {
                        // An exception here stops the remaining cross sections, but grouping below
                        // still runs.
                        Globals.ProgressBox.WriteLine("Error drawing crosssection : " + x.Message, false);
                    }
                    //END OF CrossSection Drawing Loop

                    try
                    {
                        // Builds four groups and nests them in one outer group named
                        // "CrossSectionBand"; any failure while grouping is ignored.
                        GroupElement MajLinesLabels = ElementFactory.Instance.CreateGroupElement(
                            container: pageLayout,
                            elements: lstMajorHorzLinesLabels
                        );
                        GroupElement StationLabelsGE = ElementFactory.Instance.CreateGroupElement(
                            container: pageLayout,
                            elements: lstStations
                        );
                        GroupElement MinLinesThickLines = ElementFactory.Instance.CreateGroupElement(
                            container: pageLayout,
                            elements: lstMajorHorzLines
                        );
                        GroupElement StationsGE = ElementFactory.Instance.CreateGroupElement(
                            container: pageLayout,
                            elements: lstStations2
                        );
                        ElementFactory.Instance.CreateGroupElement(
                            container: pageLayout,
                            elements: new List<Element>
                            {
                                MajLinesLabels,
                                StationLabelsGE,
                                MinLinesThickLines,
                                StationsGE
                            }).SetName("CrossSectionBand");
                    }
                    catch (System.Exception)
                    {
                    }
                }
                catch (System.Exception x)
                {
                    // Logs the error and also shows it in a dialog; nothing is rethrown to the
                    // caller.
                    Globals.ProgressBox.WriteLine("Error Drawing Cross-Section:  " + x.Message, false);
                    ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error Drawing Cross-Section:  " + x.Message);
                }
        }
        /// <summary>
        /// Maps value from [minValue, maxValue] onto [x, x + xRange]. For example, x 2, value 105,
        /// range 100 to 110 and xRange 0.5 give 0.5 * 0.5 + 2 = 2.25. When all values are equal,
        /// every point sits at x.
        /// </summary>
        public static double NormalizeValue(double x, double value, double minValue, double maxValue, double xRange)
        {
            // Check if minValue and maxValue are the same to avoid division by zero
            if (minValue == maxValue)
            {
                return x; // Return x (value on x-axis) if there's no range to normalize
            }

            // Calculate and return the position on the x-axis for the given value
            return ((value - minValue) / (maxValue - minValue)) * xRange + x;
        }
        /// <summary>
        /// Maps csd.Offset linearly from the collection's offset range onto [newMin, newMax];
        /// newMax may be lower than newMin, so the mapping can run downward. For example, offsets
        /// -50 to 50, offset 25, newMin 7.6 and newMax 4.4 give a proportion of 0.75 and 7.6 + 0.75
        /// * -3.2 = 5.2. Min and max are rescanned on every call.
        /// </summary>
        private static double TransformOffset(List<TempCrossSectDef> TempCSDCollection, TempCrossSectDef csd, double newMin, double newMax)
        {


            // Find the min and max y-values
            double minValue = TempCSDCollection.Min(item => item.Offset);
            double maxValue = TempCSDCollection.Max(item => item.Offset);

            // Calculate the y proportion
            double yProportion = (csd.Offset - minValue) / (maxValue - minValue);

            // Map received y value to target scale
            double translatedY = newMin + (yProportion * (newMax - newMin));

            return translatedY;
        }
        /// <summary>
        /// Mirrors y about the midpoint of [min, max], so the two ends swap. For example, min 4.4
        /// and max 7.6 give a center of 6.0, and y 5.2 becomes 6.8. A y outside the range throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public double Flip(double y, double min, double max)
        {
            if (y < min || y > max)
            {
                throw new ArgumentOutOfRangeException("y", "Y value must be within the bounds of the specified portion.");
            }

            // Calculate the y value of the central line
            double centralLineY = (min + max) * 0.5;

            // Calculate how far the y value is from the central line and mirror it
            double mirroredY = centralLineY - (y - centralLineY);

            return mirroredY;
        }
        /// <summary>
        /// Working copy of one cross-section row: its id, offset and elevation, plus the page X and
        /// Y computed for plotting.
        /// </summary>
        private class TempCrossSectDef
        {
            public double CSDID { get; set; }
            public double X { get; set; }
            public double Y { get; set; }
            public double Offset { get; set; }
            public double Elevation { get; set; }
        }
    }
}
