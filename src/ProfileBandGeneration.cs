/*
 * Draws one profile band on an ArcGIS Pro layout for the station range of a tile. The band gets a
 * grid of major and minor elevation lines and station lines inside the bounds of BandRectangle,
 * elevation and station labels, and each surface drawn as a line, points or bars, with optional
 * surface labels and surface-feature symbols and text. DrawGridAndElevation does the work in one
 * pass: the public properties act as layout and style settings read during the call, and every
 * element it makes goes into one of several lists that are merged into a single group named
 * ProfileGroup at the end. DrawBar turns one plotted point into a rectangle bounded by the grid
 * area. CreateArrowLine wraps a polyline in a thin black line element, and IsEven tests an
 * integer's low bit.
 */
using ADODB;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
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
    /// Settings object plus drawing routine: callers set the properties first, then call
    /// DrawGridAndElevation once per band, because the method reads the properties directly and
    /// keeps no other state between calls.
    /// </summary>
    public class ProfileBandGeneration
    {
        /// <summary>
        /// Compared in upper case, so "us", "Metric" and "inch" all match. "US" and any
        /// unrecognised value give a multiplier of 1, and "METRIC" and "INCH" give 2.54, which only
        /// scales the 0.02 gap between grid lines and their labels.
        /// </summary>
        public string Units { get; set; } = "US";
        /// <summary>
        /// When true, every major horizontal grid line gets an elevation label just left of the
        /// grid, right-aligned and anchored at its right midpoint.
        /// </summary>
        public bool bLabelsOnLeft { get; set; } = true;
        /// <summary>
        /// When true, each vertical station line gets a label above the grid top; the closing
        /// end-station label follows the same switch.
        /// </summary>
        public bool bStationsOnTop { get; set; } = true;
        /// <summary>
        /// Not read by the drawing code in this class; the horizontal inset of the grid comes from
        /// the tile's dEngineerMatchLineWidth instead.
        /// </summary>
        public double MatchlineWidth { get; set; }
        /// <summary>
        /// Text style for the elevation labels on both sides of the grid, passed unchanged to the
        /// text-element helper.
        /// </summary>
        public TextStyle ElevationTS { get; set; }
        /// <summary>
        /// Read only for vertical surface-feature text: Bottom, Center and Top choose the text's
        /// vertical alignment and, in some combinations, its anchor.
        /// </summary>
        public VerticalAlignment VTextAlignment { get; set; }
        /// <summary>
        /// Read only for vertical surface-feature text, where the 90 degree rotation turns it into
        /// a height choice: Left puts the text near the grid bottom, Center at the band's centre
        /// and Right near the grid top.
        /// </summary>
        public HorizontalAlignment HTextAlignment { get; set; }
        /// <summary>
        /// Controls whether each surface feature in range also gets its point symbol, looked up by
        /// the feature's SymbolKey, drawn at the feature's plotted position raised by its Bump.
        /// </summary>
        public bool bDrawPointSymbols { get; set; }
        /// <summary>
        /// Counterpart of bLabelsOnLeft, placing the same elevation text just right of the grid,
        /// left-aligned and anchored at its left midpoint.
        /// </summary>
        public bool bLabelsOnRight { get; set; }
        public bool bStationsOnBottom { get; set; }
        /// <summary>
        /// Text style shared by every station label, top and bottom, including the end-station
        /// label.
        /// </summary>
        public TextStyle pStationsTextStyle { get; set; }
        /// <summary>
        /// When set, replaces the default black 0.5 point line used for major grid lines and for
        /// the four border lines.
        /// </summary>
        public CIMLineSymbol MajorLinesSymbol { get; set; }
        /// <summary>
        /// When set, replaces the default half-transparent black 0.5 point line used for minor grid
        /// lines in both directions.
        /// </summary>
        public CIMLineSymbol MinorLinesSymbol { get; set; }
        /// <summary>
        /// Rotation passed to every elevation label; it does not affect which alignment is chosen
        /// for those labels.
        /// </summary>
        public int ElevationRotation { get; set; }
        /// <summary>
        /// Rotation passed to every station label and also used to choose the alignments those
        /// labels receive, so changing it can change where the text sits relative to its anchor
        /// point.
        /// </summary>
        public int StationRotation { get; set; }
        /// <summary>
        /// Its bounds are read before anything else is built and define the band envelope from
        /// which the grid corners, the vertical buffer and the group's centring point are all
        /// derived.
        /// </summary>
        public ArcGIS.Desktop.Layouts.Element BandRectangle { get; set; }
        /// <summary>
        /// Master switch for the surface-feature pass, which runs once for each surface after that
        /// surface's profile has been plotted.
        /// </summary>
        public bool bDrawSurfaceFeatures { get; set; }
        /// <summary>
        /// When true, the feature's station, formatted with the caller's station format, is put in
        /// front of its description with a single space between them.
        /// </summary>
        public bool bDrawSurfaceFeatureStations { get; set; }
        /// <summary>
        /// Default true; when false no surface-feature text is made, and so no feature leaders
        /// either, since leaders are drawn only with horizontal text.
        /// </summary>
        public bool bDrawSurfaceFeatureText { get; set; } = true;
        public Envelope EnvBand { get; set; }
        public Globals.AlignmentType ATYPE { get; set; }
        /// <summary>
        /// Leaders are drawn only in the horizontal text mode and only when this is true; default
        /// true.
        /// </summary>
        public bool bDrawSurfaceFeatureLeaders { get; set; } = true;
        /// <summary>
        /// Optional symbol for leader lines; when null, a black 0.65 point solid line is built in
        /// its place each time a leader is drawn.
        /// </summary>
        public CIMLineSymbol LeaderLineSym { get; set; }
        /// <summary>
        /// Switches surface-feature text between horizontal text placed above or below the feature
        /// and text rotated 90 degrees placed by HTextAlignment and VTextAlignment.
        /// </summary>
        public bool bDrawSurfaceFeaturesHorizontal { get; set; }
        /// <summary>
        /// When true, each elevation label shows the rounded grid value times 12 followed by an
        /// inch mark, for example 1.5 becomes 18 with format "#0".
        /// </summary>
        public bool isInches { get; set; }
        /// <summary>
        /// Builds the whole band in fixed order: grid lines and elevation labels, station lines and
        /// labels, border, then each surface and its features, and finally the group. Many later
        /// steps depend on earlier ones: the last major line's Y becomes the plot bottom, and the
        /// station label elements are reused to avoid overlap. A cancellation request returns at
        /// several checkpoints, and so does a null surface entry; in those cases nothing is
        /// grouped. Errors are written to the progress box rather than thrown.
        /// </summary>
        public void DrawGridAndElevation(Tile tile, long AID, double dVerticalScale,
            double dMajorHorizontalLineSpacing, double dMajorVerticalLineSpacing,
            int iMinorHorizontalLines, int iMinorVerticalLines, int iMajorLinesCount,
            Layout pageLayout, Polyline pRouteH, Polyline pRouteS, Polyline pRouteE,
            double dMinRange, double dMaxRange, List<Surface> lstSurfaces, int iDecimalPlaces,
            double dOffsetPercentage, bool bFlipData, bool bCenterGridOnly, bool lastPage, bool drawLabelsHorizontally,
            bool drawLabelsWithLeaders, CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            Globals.ProgressBox.WriteLine("Drawing Profile...", false);
            Globals.ProgressBox.WriteLine($"Surfaces: {lstSurfaces.Count}", false);
            try
            {
                // The multiplier only scales the fixed 0.02 offsets between the grid and its
                // labels, for example 0.02 with METRIC gives 0.0508 layout units.
                double dUnitMultiplier = 1;
                if (Units.ToUpper() == "US")
                {
                    dUnitMultiplier = 1;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dUnitMultiplier = 2.54;
                }
                else if (Units.ToUpper() == "INCH")
                {
                    dUnitMultiplier = 2.54;
                }
                else
                {
                    dUnitMultiplier = 1;
                }



                #region Elevation and Station Text Properties
                VerticalAlignment valignment_bottom = VerticalAlignment.Center;
                VerticalAlignment valignment_top = VerticalAlignment.Center;
                HorizontalAlignment halignment_left = HorizontalAlignment.Center;
                HorizontalAlignment halignment_right = HorizontalAlignment.Center;

                // Resulting station label alignments: rotations between 0 and 75 exclusive get top
                // and bottom vertical alignment with left and right horizontal alignment; above 75
                // only the horizontal alignments change; from -75 to just below 0 the vertical
                // alignments change and the left label ends up Left while the right label stays
                // Center; below -75 the left label ends up Left; zero changes only the vertical
                // alignment; exactly 75 matches no branch and keeps every alignment Center.
                if (StationRotation > 0 & StationRotation < 75)
                {
                    valignment_bottom = VerticalAlignment.Top;
                    valignment_top = VerticalAlignment.Bottom;
                    halignment_left = HorizontalAlignment.Left;
                    halignment_right = HorizontalAlignment.Right;
                }
                else if (StationRotation > 75)
                {
                    halignment_left = HorizontalAlignment.Left;
                    halignment_right = HorizontalAlignment.Right;
                }
                else if (StationRotation < 0 & StationRotation >= -75)
                {
                    valignment_bottom = VerticalAlignment.Top;
                    valignment_top = VerticalAlignment.Bottom;
                    halignment_left = HorizontalAlignment.Right;
                    halignment_left = HorizontalAlignment.Left;
                }
                else if (StationRotation < -75)
                {
                    halignment_left = HorizontalAlignment.Right;
                    halignment_left = HorizontalAlignment.Left;
                }
                else if (StationRotation == 0)
                {
                    valignment_bottom = VerticalAlignment.Top;
                    valignment_top = VerticalAlignment.Bottom;
                }
                #endregion

                // All layout positions in this method are in the page units of these bounds; a
                // null BandRectangle throws here and is reported by the outer catch.
                Envelope pTilesEnvelope = BandRectangle.GetBounds();
                // Vertical inset applied to both the top and bottom of the grid, as a percentage
                // of band height; for example a height of 4 with dOffsetPercentage 5 gives 4 ×
                // 0.01 × 5 = 0.2.
                double dybuffer = pTilesEnvelope.Height * .01 * dOffsetPercentage;

                // The four grid corners sit inside the band by the tile's match-line width on each
                // side and by dybuffer at top and bottom; the bottom pair is later moved up to the
                // last major grid line.
                Coordinate2D bottomLeft = new Coordinate2D(pTilesEnvelope.XMin + tile.dEngineerMatchLineWidth, pTilesEnvelope.YMin + dybuffer);
                Coordinate2D topLeft = new Coordinate2D(pTilesEnvelope.XMin + tile.dEngineerMatchLineWidth, pTilesEnvelope.YMax - dybuffer);
                Coordinate2D bottomRight = new Coordinate2D(pTilesEnvelope.XMax - tile.dEngineerMatchLineWidth, pTilesEnvelope.YMin + dybuffer);
                Coordinate2D topRight = new Coordinate2D(pTilesEnvelope.XMax - tile.dEngineerMatchLineWidth, pTilesEnvelope.YMax - dybuffer);

                // Page distance between major horizontal lines: elevation spacing divided by the
                // vertical scale, for example 10 / 20 gives 0.5.
                double dInverseMajorYAxis = dMajorHorizontalLineSpacing / dVerticalScale;

                // Built defaults: an opaque black line for major lines and a 50 percent
                // transparent black line for minor lines, both 0.5 points wide.
                CIMLineSymbol MajorLines = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 100), .5);
                CIMLineSymbol MinorLines = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 50), .5);
                if (MajorLinesSymbol != null)
                {
                    MajorLines = MajorLinesSymbol;
                }
                if (MinorLinesSymbol != null)
                {
                    MinorLines = MinorLinesSymbol;
                }
                // Numeric format for elevation labels: "#0" keeps whole numbers, and
                // iDecimalPlaces 2 appends ".00" to give "#0.00"; zero or a negative count leaves
                // "#0".
                string formatString = "#0";
                if (iDecimalPlaces > 0)
                {
                    formatString += ".";
                    for (int i = 0; i <= iDecimalPlaces - 1; i++)
                        formatString += "0";
                }

                // Grid width in page units, used to turn a station offset into an x offset for
                // surfaces and features.
                double dXaxisLength = topRight.X - bottomLeft.X;

                // Separate lists keep grid lines, station text, elevation labels, surface
                // graphics, feature symbols, feature text and feature leaders apart until they are
                // merged into the group in that order.
                var lstMajorGridLineElements = new List<ArcGIS.Desktop.Layouts.Element>();
                var lstMajorGridLabelElements = new List<ArcGIS.Desktop.Layouts.Element>();
                var lstTextElements = new List<ArcGIS.Desktop.Layouts.Element>();
                var lstSurfaces_contentElements = new List<ArcGIS.Desktop.Layouts.Element>();
                var BandGraphListOfElements = new List<ArcGIS.Desktop.Layouts.Element>();
                var lst_surfaceFeatures_Elements = new List<ArcGIS.Desktop.Layouts.Element>();
                var lstSurfaceFeatureTextElements = new List<ArcGIS.Desktop.Layouts.Element>();
                var Lst_surfaceFeatureLeaders_Elements = new List<ArcGIS.Desktop.Layouts.Element>();

                // dYStart is the grid top and dYEnd the grid bottom, so horizontal lines are laid
                // downward from dYStart.
                double dXStart = bottomLeft.X;
                double dXEnd = bottomRight.X;
                double dYStart = topLeft.Y;
                double dYEnd = bottomLeft.Y;

                // dYLinesSpacingX holds the major horizontal spacing here and is reused later for
                // the spacing between vertical lines.
                double dYLinesSpacingX = dInverseMajorYAxis;
                // Minor lines split each major interval into iMinorHorizontalLines + 1 equal
                // parts, for example 0.5 / (4 + 1) = 0.1.
                double dMinorYSpacing = dYLinesSpacingX / (iMinorHorizontalLines + 1);
                // Tracks the Y of the most recent major line; after the loop it holds the lowest
                // major line, which becomes the bottom of the vertical lines, the border and the
                // plotting area.
                double dMinorGridLineTopBottomY = dYStart;

                // Despite the Y in its name this is the horizontal grid width, the same value as
                // dXaxisLength, and it drives the vertical-line spacing and the equal-interval bar
                // positions.
                double dAxisLengthY = topRight.X - bottomLeft.X;
                try
                {
                    dYLinesSpacingX = dInverseMajorYAxis;
                    Globals.ProgressBox.WriteLine($"Major Y Spacing Inches: {dYLinesSpacingX}");
                }
                catch (System.Exception ex)
                {
                    Globals.ProgressBox.WriteLine("error getting major Y spacing." + ex.Message);
                }
                try
                {
                    dMinorYSpacing = dYLinesSpacingX / (iMinorHorizontalLines + 1);
                }
                catch (System.Exception ex)
                {
                    Globals.ProgressBox.WriteLine("error getting minor Y spacing." + ex.Message);
                }
                // Returning here leaves nothing grouped.
                if (cps.CancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                // Draws iMajorLinesCount + 1 major lines, counting the top one, going downward;
                // with spacing 0.5 and a count of 4 they fall at dYStart, dYStart − 0.5, and so on
                // down to dYStart − 2.0.
                for (int i = 0; i <= iMajorLinesCount; i++)
                {
                    Coordinate2D pBeginPoint = new Coordinate2D() { X = dXStart, Y = dYStart - dYLinesSpacingX * i };
                    Coordinate2D pEndPoint = new Coordinate2D() { X = dXEnd, Y = dYStart - dYLinesSpacingX * i };

                    ArcGIS.Desktop.Layouts.GraphicElement pGridLinesGE = null;
                    ArcGIS.Desktop.Layouts.GraphicElement pGridLabelGE = null;
                    var pG = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pBeginPoint, pEndPoint });
                    pGridLinesGE = ElementFactory.Instance.CreateGraphicElement(pageLayout, pG, MajorLines);
                    lstMajorGridLineElements.Add(pGridLinesGE);

                    dMinorGridLineTopBottomY = pBeginPoint.Y;
                    ArcGIS.Desktop.Layouts.Element leftElevationTextLabel = null;
                    ArcGIS.Desktop.Layouts.Element rightElevationTextLabel = null;

                    // Label anchor points sit 0.02 × multiplier outside the line ends, left of the
                    // start and right of the end, on the line's height.
                    Coordinate2D pLabelPtBeginPoint = new Coordinate2D()
                    {
                        X = pBeginPoint.X - (0.02 * dUnitMultiplier),
                        Y = pBeginPoint.Y
                    };

                    Coordinate2D pLabelPtEndPoint = new Coordinate2D()
                    {
                        X = pEndPoint.X + (0.02 * dUnitMultiplier),
                        Y = pBeginPoint.Y
                    };


                    // Unflipped labels fall from dMaxRange at the top line to dMinRange at the
                    // bottom; with max 100, min 0 and 4 lines, i = 1 gives 100 − 25 × 1 = 75.
                    double dRoundedGridLabelValue = 0;
                    if (bFlipData == false)
                        dRoundedGridLabelValue = System.Math.Round(dMaxRange - ((dMaxRange - dMinRange) / iMajorLinesCount) * i, iDecimalPlaces);
                    else
                    {
                        // Flipped labels rise from top to bottom: the top line shows dMinRange,
                        // and line i uses the unflipped formula with iMajorLinesCount − i, so with
                        // the same numbers i = 1 gives 100 − 25 × 3 = 25 and i = 4 gives 100.
                        if (i == 0)
                            dRoundedGridLabelValue = System.Math.Round(dMinRange, iDecimalPlaces);
                        else
                        {
                            int iBackwards = iMajorLinesCount - i;
                            dRoundedGridLabelValue = System.Math.Round(dMaxRange - ((dMaxRange - dMinRange) / iMajorLinesCount) * iBackwards, iDecimalPlaces);
                        }


                    }

                    string sElevationLabelText = "";
                    if (isInches)
                    {
                        sElevationLabelText = ((dRoundedGridLabelValue * 12.0)).ToString(formatString) + "\"";
                    }
                    else
                    {
                        sElevationLabelText = dRoundedGridLabelValue.ToString(formatString);
                    }

                    if (bLabelsOnLeft == true)
                    {
                        // Created with a bottom-left anchor, then re-anchored at its right
                        // midpoint and moved so the text ends exactly at the label point,
                        // vertically centred on the grid line.
                        leftElevationTextLabel = GlobalFunctions.MakeTextElement(pLabelPtBeginPoint, pageLayout, sElevationLabelText.ToString(),
                            ElevationTS, ElevationRotation, HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.BottomLeftCorner);


                        leftElevationTextLabel.SetAnchor(Anchor.RightMidPoint);
                        leftElevationTextLabel.SetX(pLabelPtBeginPoint.X);
                        leftElevationTextLabel.SetY(pLabelPtBeginPoint.Y);

                    }
                    if (bLabelsOnRight == true)
                    {
                        // Mirror of the left label: re-anchored at its left midpoint so the text
                        // starts at the point right of the line end.
                        rightElevationTextLabel = GlobalFunctions.MakeTextElement(pLabelPtEndPoint, pageLayout, sElevationLabelText.ToString(),
                            ElevationTS, ElevationRotation, HorizontalAlignment.Left, VerticalAlignment.Top, null, Anchor.BottomLeftCorner);


                        rightElevationTextLabel.SetAnchor(Anchor.LeftMidPoint);
                        rightElevationTextLabel.SetX(pLabelPtEndPoint.X);
                        rightElevationTextLabel.SetY(pLabelPtEndPoint.Y);
                    }


                    if (leftElevationTextLabel != null)
                    {
                        lstMajorGridLabelElements.Add(leftElevationTextLabel);
                    }
                    if (rightElevationTextLabel != null)
                    {
                        lstMajorGridLabelElements.Add(rightElevationTextLabel);
                    }



                    // The last major line is labelled but gets no minor lines beneath it, so
                    // nothing is drawn below the lowest major line.
                    if (i == iMajorLinesCount)
                    {
                        break;
                    }

                    if (iMinorHorizontalLines > 0)
                    {
                        for (int j = 1; j <= iMinorHorizontalLines; j++)
                        {
                            // Minor line j below major line i; for example with major spacing 0.5
                            // and minor spacing 0.1, i = 1 and j = 2 gives dYStart − 0.7.
                            double dSpace = dYStart - dYLinesSpacingX * i - dMinorYSpacing * j;

                            // Keeps minor lines strictly above the buffered band bottom; any that
                            // would fall on or below it are skipped.
                            if (dSpace > dYEnd)
                            {
                                Coordinate2D pMinorBeginPoint = new Coordinate2D() { X = dXStart, Y = dSpace };

                                Coordinate2D pMinorEndPoint = new Coordinate2D() { X = dXEnd, Y = dSpace };

                                var pGMinor = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pMinorBeginPoint, pMinorEndPoint });
                                pGridLabelGE = ElementFactory.Instance.CreateGraphicElement(pageLayout, pGMinor, MinorLines) as ArcGIS.Desktop.Layouts.GraphicElement;
                                lstMajorGridLineElements.Add(pGridLabelGE);
                            }

                        }
                    }
                }


                //Draw vertical lines...
                ArcGIS.Desktop.Layouts.GraphicElement stationElement_top = null;
                ArcGIS.Desktop.Layouts.GraphicElement stationElement_bottom = null;

                // Both label heights are reset for each vertical line below, so the values set
                // here matter only if the station loop runs no iteration.
                double dBottomLabelY = bottomRight.Y;
                double dTopLabelY = topRight.Y;
                double dFileLength = tile.dEndStation - tile.dBeginStation;
                // Horizontal page distance between vertical lines: width divided by the tile's
                // station length, times the station spacing; for a width of 10 and stations 0 to
                // 1000 with spacing 100 this gives 1.0.
                dYLinesSpacingX = dAxisLengthY / dFileLength * dMajorVerticalLineSpacing;
                // Minor vertical spacing splits each major gap into iMinorVerticalLines + 1 parts,
                // for example 1.0 / 3 with two minor lines.
                dMinorYSpacing = dYLinesSpacingX / (iMinorVerticalLines + 1);
                double dStationStationValue = tile.dBeginStation;
                double dEndEquationStationValue = tile.dBeginEquationStation;


                // The pointer is the x of the current vertical line; it starts at the left edge,
                // or at the right edge and moves left when rightToLeft is true.
                double dPointerStartPoint = dXStart;
                if (rightToLeft == true)
                    dPointerStartPoint = dXEnd;

                double dCurStationToUse = tile.dBeginStation;
                double dCurXLoc = dXStart;
                // Counts vertical lines drawn; zero marks the first line, which is labelled with
                // the tile's begin equation station instead of a measure lookup.
                int seedStation = 0;
                if (cps.CancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }
                do
                {
                    // Remembers where this pass starts: dCurXLoc is the previous line's x used to
                    // place the minor lines, and dCurStationToUse ends up as the station of the
                    // last pass, which decides whether an end label is needed.
                    dCurStationToUse = dStationStationValue;
                    dCurXLoc = dPointerStartPoint;

                    if (seedStation > 0)
                    {
                        //this is not the first page, so handle the ranges correctly...
                        if (rightToLeft == false)
                        {
                            // Steps the pointer one major gap from the previous line, right or
                            // left depending on direction.
                            dPointerStartPoint = dPointerStartPoint + dYLinesSpacingX;
                        }
                        else
                            dPointerStartPoint = dPointerStartPoint - dYLinesSpacingX;

                        if (dStationStationValue < tile.dEndStation)
                        {
                            dEndEquationStationValue = GlobalFunctions.GetMeasureAtDistance(tile.dBeginEquationStation + (seedStation * dMajorVerticalLineSpacing), pRouteH);
                        }
                        else
                        {
                            dEndEquationStationValue = tile.dEndEquationStation;
                        }
                    }
                    else
                    {
                        if (rightToLeft == false)
                        {
                            dPointerStartPoint = dXStart;
                        }
                        else
                            dPointerStartPoint = dXEnd;
                        dEndEquationStationValue = tile.dBeginEquationStation;
                    }

                    // Ends the loop once the next line would fall beyond the far grid edge, even
                    // if stations remain.
                    if (rightToLeft == false)
                    {
                        if (dPointerStartPoint > dXEnd)
                            break;
                    }
                    else
                    {
                        if (dPointerStartPoint < dXStart)
                            break;
                    }

                    //process minor lines...
                    if ((seedStation > 0) && (iMinorVerticalLines > 0))
                    {
                        for (int j = 1; j <= iMinorVerticalLines; j++)
                        {
                            double dSpace = 0;
                            if (rightToLeft == false)
                            {
                                dSpace = dCurXLoc + (dMinorYSpacing * j);
                            }
                            else
                                dSpace = dCurXLoc - (dMinorYSpacing * j);

                            // Accepts only positions strictly between the previous line and the
                            // new pointer in the drawing direction; this extra condition
                            // additionally requires the position to be left of the right grid
                            // edge.
                            if (rightToLeft == false
                                ? (dSpace > dCurXLoc) & (dSpace < dPointerStartPoint)
                                : (dSpace < dCurXLoc) & (dSpace > dPointerStartPoint))
                            {
                                if ((dSpace < dXEnd))
                                {
                                    Coordinate2D topSpace = new Coordinate2D() { X = dSpace, Y = dYStart };
                                    // Vertical lines run from the grid top down to the lowest
                                    // major horizontal line, not to the buffered band bottom.
                                    Coordinate2D bottomSpace = new Coordinate2D() { X = dSpace, Y = dMinorGridLineTopBottomY };



                                    var pGMinor = PolylineBuilderEx.CreatePolyline(new[] { topSpace, bottomSpace });
                                    var minorGridline = ElementFactory.Instance.CreateGraphicElement(pageLayout, pGMinor, MinorLines) as ArcGIS.Desktop.Layouts.GraphicElement;
                                    if (minorGridline != null)
                                    {
                                        lstMajorGridLineElements.Add(minorGridline);
                                    }
                                }
                            }
                        }
                    }

                    Coordinate2D pBeginPoint = new Coordinate2D()
                    {
                        Y = dYStart,
                        X = dPointerStartPoint
                    };

                    Coordinate2D pEndPoint =
                        new Coordinate2D()
                        {
                            Y = dMinorGridLineTopBottomY,
                            X = dPointerStartPoint,
                        };


                    // Station labels sit 0.02 × multiplier above the grid top and the same
                    // distance below the line's lower end.
                    dTopLabelY = pBeginPoint.Y + (0.02 * dUnitMultiplier);
                    dBottomLabelY = pEndPoint.Y - (0.02 * dUnitMultiplier);
                    Coordinate2D pBeginLabel = new Coordinate2D() { X = pBeginPoint.X, Y = dTopLabelY };
                    Coordinate2D pEndLabel = new Coordinate2D() { X = pBeginPoint.X, Y = dBottomLabelY };


                    var pG = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pBeginPoint, pEndPoint });


                    var pGridLabelGE = ElementFactory.Instance.CreateGraphicElement(pageLayout, pG, MajorLines) as ArcGIS.Desktop.Layouts.GraphicElement;
                    if (pGridLabelGE != null)
                    {
                        lstMajorGridLineElements.Add(pGridLabelGE);
                    }
                    // The first line uses the begin equation station as stored. Later lines look
                    // up the measure on pRouteE at the plain station value and round it with
                    // Convert.ToInt32, which rounds halves to even, so 1234.6 shows as 1235. A
                    // middle dot in the formatted text is replaced by a period.
                    if (seedStation == 0)
                    {
                        var t = tile.dBeginEquationStation.ToString(formatStation).Replace("·", ".");
                        if (bStationsOnTop == true)
                        {
                            stationElement_top = GlobalFunctions.MakeTextElement(pBeginLabel, pageLayout, t,
                                pStationsTextStyle, StationRotation, halignment_left, valignment_top, null, Anchor.BottomLeftCorner);
                            lstTextElements.Add(stationElement_top);
                        }
                        if (bStationsOnBottom == true)
                        {
                            stationElement_bottom = GlobalFunctions.MakeTextElement(pEndLabel, pageLayout, t,
                                pStationsTextStyle, StationRotation, halignment_right, valignment_bottom, null, Anchor.BottomLeftCorner);
                            lstTextElements.Add(stationElement_bottom);
                        }
                    }
                    else
                    {
                        dEndEquationStationValue = GlobalFunctions.GetMeasureAtDistance(dStationStationValue, pRouteE);
                        var sStation = Convert.ToInt32(dEndEquationStationValue).ToString(formatStation).Replace("·", ".");

                        if (bStationsOnTop == true)
                        {
                            stationElement_top = GlobalFunctions.MakeTextElement(pBeginLabel, pageLayout, sStation,
                                pStationsTextStyle, StationRotation, halignment_left, valignment_top, null, Anchor.BottomLeftCorner);
                            lstTextElements.Add(stationElement_top);
                        }
                        if (bStationsOnBottom == true)
                        {
                            stationElement_bottom = GlobalFunctions.MakeTextElement(pEndLabel, pageLayout, sStation,
                                pStationsTextStyle, StationRotation, halignment_right, valignment_bottom, null, Anchor.BottomLeftCorner);
                            lstTextElements.Add(stationElement_bottom);
                        }
                    }

                    // Advances one major station step; the loop repeats while the station is below
                    // the tile end minus a 0.01 tolerance, so with stations 0 to 1000 in steps of
                    // 100 the last pass handles station 900.
                    seedStation++;
                    dStationStationValue = dStationStationValue + dMajorVerticalLineSpacing;
                } while (dStationStationValue < tile.dEndStation - 0.01);

                // Adds an end label at the far grid edge when the last pass's rounded station is
                // below the rounded tile end; in the 0 to 1000 case 900 is below 1000, so the end
                // station is labelled at the edge.
                if (Convert.ToInt32(Math.Round(dCurStationToUse)) < Convert.ToInt32(Math.Round(tile.dEndStation)))
                {
                    ArcGIS.Desktop.Layouts.GraphicElement ge_topText = null;
                    ArcGIS.Desktop.Layouts.GraphicElement ge_bottomText = null;

                    Coordinate2D pTopPoint = new Coordinate2D();
                    Coordinate2D pBottomPoint = new Coordinate2D();
                    var strFieldValue = "";
                    if (rightToLeft == false)
                    {
                        pBottomPoint = new Coordinate2D() { X = bottomRight.X, Y = dBottomLabelY }; //bottom point
                        strFieldValue = tile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                        pTopPoint = new Coordinate2D() { X = topRight.X, Y = dTopLabelY }; //top point
                    }
                    else
                    {
                        pBottomPoint = new Coordinate2D() { X = bottomLeft.X, Y = dBottomLabelY }; //bottom point
                        strFieldValue = tile.dEndEquationStation.ToString(formatStation).Replace("·", ".");
                        pTopPoint = new Coordinate2D() { X = topLeft.X, Y = dTopLabelY }; //top point
                    }


                    if (bStationsOnTop == true)
                    {
                        ge_topText = GlobalFunctions.MakeTextElement(pTopPoint, pageLayout, strFieldValue, pStationsTextStyle,
                            StationRotation, halignment_left, valignment_top, null, Anchor.BottomLeftCorner);

                        // If the end label's bounds intersect the last station label's bounds, the
                        // end label is moved to that label's far edge, XMax for left-to-right or
                        // XMin for right-to-left, so the two do not overlap.
                        var et = stationElement_top.GetBounds(true);
                        var gt = ge_topText.GetBounds(true);
                        if (GeometryEngine.Instance.Intersects(et, gt) == true)
                        {
                            double xuse = et.XMax;
                            if (rightToLeft == true)
                                xuse = et.XMin;
                            pTopPoint = new Coordinate2D(xuse, dTopLabelY);
                            ge_topText.SetAnchorPoint(pTopPoint);
                            ge_topText.SetX(xuse);
                        }
                        if (ge_topText != null)
                        {
                            lstTextElements.Add(ge_topText);
                        }
                    }

                    if (bStationsOnBottom == true)
                    {
                        ge_bottomText = GlobalFunctions.MakeTextElement(pBottomPoint, pageLayout, strFieldValue, pStationsTextStyle, StationRotation,
                            halignment_right, valignment_bottom, null, Anchor.BottomLeftCorner);

                        // Same overlap check and shift as for the top label, using the bottom
                        // station label.
                        var gb = stationElement_bottom.GetBounds(true);
                        var eb = ge_bottomText.GetBounds(true);
                        if (GeometryEngine.Instance.Intersects(gb, eb) == true)
                        {
                            double xuse = gb.XMax;
                            if (rightToLeft == true)
                                xuse = gb.XMin;
                            pBottomPoint = new Coordinate2D(xuse, dBottomLabelY);
                            ge_bottomText.SetAnchorPoint(pBottomPoint);
                            ge_bottomText.SetX(xuse);
                        }

                        if (ge_bottomText != null)
                        {
                            lstTextElements.Add(ge_bottomText);
                        }
                    }
                }


                // Moves the bottom corners up to the lowest major line so the border, the bar
                // bounds and the elevation-to-Y mapping below all use the grid's drawn extent.
                bottomLeft.Y = dMinorGridLineTopBottomY;
                bottomRight.Y = dMinorGridLineTopBottomY;

                Polyline dGraphicAreaTopBorder = ArcGIS.Core.Internal.Geometry.PolylineBuilder.CreatePolyline(new List<Coordinate2D> { topLeft, topRight });
                Polyline dGraphicAreaBottomBorder = ArcGIS.Core.Internal.Geometry.PolylineBuilder.CreatePolyline(new List<Coordinate2D> { bottomLeft, bottomRight });
                Polyline dGraphicAreaLeftBorder = ArcGIS.Core.Internal.Geometry.PolylineBuilder.CreatePolyline(new List<Coordinate2D> { topLeft, bottomLeft });
                Polyline dGraphicAreaRightBorder = ArcGIS.Core.Internal.Geometry.PolylineBuilder.CreatePolyline(new List<Coordinate2D> { topRight, bottomRight });
                // Closed rectangle of the grid; DrawBar uses its extent to bound bars, and the
                // surface-feature text uses its centre X to decide left or right placement.
                Polygon pGraphicArea = ArcGIS.Core.Internal.Geometry.PolygonBuilder.CreatePolygon(new List<Coordinate2D> { topLeft, topRight, bottomRight, bottomLeft, topLeft });

                ArcGIS.Desktop.Layouts.GraphicElement ge_topLine = ElementFactory.Instance.CreateGraphicElement(pageLayout, dGraphicAreaTopBorder, MajorLines);
                ArcGIS.Desktop.Layouts.GraphicElement ge_bottomLine = ElementFactory.Instance.CreateGraphicElement(pageLayout, dGraphicAreaBottomBorder, MajorLines);
                ArcGIS.Desktop.Layouts.GraphicElement ge_leftLine = ElementFactory.Instance.CreateGraphicElement(pageLayout, dGraphicAreaLeftBorder, MajorLines);
                ArcGIS.Desktop.Layouts.GraphicElement ge_rightLine = ElementFactory.Instance.CreateGraphicElement(pageLayout, dGraphicAreaRightBorder, MajorLines);

                //add border elements
                lstMajorGridLineElements.Add(ge_leftLine);
                lstMajorGridLineElements.Add(ge_topLine);
                lstMajorGridLineElements.Add(ge_rightLine);
                lstMajorGridLineElements.Add(ge_bottomLine);

                // Elevation span mapped onto the grid height; when dMaxRange equals dMinRange
                // every percentage below becomes infinite or NaN.
                double ddPlotRange = dMaxRange - dMinRange;

                // Position of the current surface in the list; it picks the built-in default
                // symbol colour and the slice of the line used for the surface label. It increases
                // only when a surface reaches the end of its loop body.
                int iMult = 0;

                #region Surface drawing
                CIMSymbol pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 1, SimpleLineStyle.Solid);


                var iNumberOfProfileLines = lstSurfaces.Count;
                // Each surface's label goes into its own equal slice of its line, for example 3
                // surfaces give slices of one third.
                var seed = 1.0 / iNumberOfProfileLines;


                foreach (var surf in lstSurfaces)
                {
                    // A null entry ends the whole method rather than skipping one surface, so
                    // nothing is grouped.
                    if (surf == null)
                    {
                        Globals.ProgressBox.WriteLine("Obtained no surfaces from the list!");
                        return;
                    }

                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    // Cleared for each surface so a symbol from the previous surface is never
                    // reused; the type of symbol chosen here later decides whether points form a
                    // line, become point graphics or become bars.
                    pSymbol = null;
                    Polyline polyline = null;
                    List<Coordinate2D> listCoords = new List<Coordinate2D>();


                    var dPlotStartX = bottomLeft.X;
                    if (rightToLeft == true)
                        dPlotStartX = bottomRight.X;

                    List<SurfDef> lstBetween;
                    try
                    {

                        // A surface without definitions is skipped; because continue bypasses the
                        // end of the loop body, iMult is not increased for it.
                        if (surf.SurfaceDef.Count == 0)
                        {
                            Globals.ProgressBox.WriteLine($"There are no surface definitions for this sheet for surface {surf.SurfaceName} (SID {surf.SID}).");
                            continue;
                        }

                    }
                    catch (System.Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error getting surface row from table for the Profile Band. Exiting for surface {surf.SID}.  Error: {ex.Message}");
                        continue;
                    }



                    try
                    {
                        // A stored symbol is looked up by key for each graph type; a lookup or
                        // cast failure is caught and leaves pSymbol null so the defaults below
                        // apply.
                        switch (surf.GraphType)
                        {
                            case LNXGraphType.Linear:
                                if (!string.IsNullOrEmpty(surf.SymbolKey))
                                {
                                    pSymbol = (CIMLineSymbol)GlobalFunctions.GetMyLinearSymbolFromLSYMS(surf.SymbolKey).Symbol;
                                }

                                break;
                            case LNXGraphType.Point:
                                if (!string.IsNullOrEmpty(surf.SymbolKey))
                                {
                                    pSymbol = (CIMPointSymbol)GlobalFunctions.GetMyPointSymbolFromPSYMS(surf.SymbolKey).Symbol;
                                }

                                break;

                            case LNXGraphType.Bar:

                                if (!string.IsNullOrEmpty(surf.SymbolKey))
                                {
                                    pSymbol = (CIMPolygonSymbol)GlobalFunctions.GetMyPolygonSymbolFromPGONSYMS(surf.SymbolKey).Symbol;
                                }

                                break;
                        }
                    }
                    catch (System.Exception)
                    {
                        Globals.ProgressBox.WriteLine("Could not find symbol for graph.  Using default.");
                    }

                    // Defaults exist for the first four positions, iMult 0 to 3: line defaults are
                    // 1.5 point solid lines, point defaults are size 2, and bar defaults are solid
                    // red, blue, green and grey fills with a white 2 point round-cornered outline.
                    if (surf.GraphType == LNXGraphType.Linear)
                    {
                        try
                        {
                            if (pSymbol == null)
                            {
                                if (iMult == 0)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(255, 0, 0, 100), 1.5, SimpleLineStyle.Solid);
                                }

                                else if (iMult == 1)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(100, 200, 150, 100), 1.5, SimpleLineStyle.Solid);
                                }
                                else if (iMult == 2)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(220, 100, 250, 100), 1.5, SimpleLineStyle.Solid);
                                }
                                else if (iMult == 3)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.CreateRGBColor(255, 170, 100, 100), 1.5, SimpleLineStyle.Solid);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            Globals.ProgressBox.WriteLine($"Error getting symbol for the Graph Band. Line Symbol could not be obtained (SID: {surf.SID}), Symbol Key {surf.SymbolKey}.  Using default symbol.");

                        }
                    }
                    else if (surf.GraphType == LNXGraphType.Point)
                    {
                        try
                        {
                            if (pSymbol == null)
                            {
                                if (iMult == 0)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(75, 150, 200, 100), 2);
                                }

                                else if (iMult == 1)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(100, 200, 150, 100), 2);
                                }
                                else if (iMult == 2)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(220, 100, 255, 100), 2);
                                }
                                else if (iMult == 3)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.CreateRGBColor(255, 170, 100, 100), 2);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            Globals.ProgressBox.WriteLine($"Error getting symbol for the Graph Band. Point Symbol could not be obtained (SID: {surf.SID}), Symbol Key {surf.SymbolKey}.  Using default symbol.");

                        }

                    }

                    else if (surf.GraphType == LNXGraphType.Bar)
                    {
                        try
                        {
                            if (pSymbol == null)
                            {
                                var sol = new CIMSolidStroke();
                                sol.CapStyle = LineCapStyle.Round;
                                sol.JoinStyle = LineJoinStyle.Round;
                                sol.Color = ColorFactory.Instance.CreateRGBColor(255, 255, 255, 100);
                                sol.Width = 2.0;
                                if (iMult == 0)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(
                                        ColorFactory.Instance.RedRGB, SimpleFillStyle.Solid, sol);
                                }
                                else if (iMult == 1)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(
                                        ColorFactory.Instance.BlueRGB, SimpleFillStyle.Solid, sol);
                                }
                                else if (iMult == 2)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(
                                        ColorFactory.Instance.GreenRGB, SimpleFillStyle.Solid, sol);
                                }
                                else if (iMult == 3)
                                {
                                    pSymbol = SymbolFactory.Instance.ConstructPolygonSymbol(
                                        ColorFactory.Instance.GreyRGB, SimpleFillStyle.Solid, sol);
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            Globals.ProgressBox.WriteLine($"Error getting symbol for the Graph Band. Point Symbol could not be obtained (SID: {surf.SID}), Symbol Key {surf.SymbolKey}.  Using default symbol.");

                        }
                    }






                    // Definitions inside the tile range are sorted by station so the points of a
                    // line are joined in station order.
                    lstBetween = GlobalFunctions.GetSurfDefBetween(surf, tile.dBeginStation, tile.dEndStation, surf.ConnectBetweenSheets).ToList().OrderBy(x => x.Station).ToList();




                    if (lstBetween.Count > 0)
                    {
                        // Equal-interval bars ignore the stored definitions and sample the
                        // elevation every BarInterval from the tile start. The count is
                        // Convert.ToInt32 of the length divided by the interval, so 1000 / 250
                        // gives 4 and bars are drawn at offsets 0, 250, 500, 750 and 1000.
                        if (surf.GraphType == LNXGraphType.Bar && surf.EqualInterval == true)
                        {
                            int iInterval = Convert.ToInt32((tile.dEndStation - tile.dBeginStation) / surf.BarInterval);
                            dPlotStartX = bottomLeft.X;
                            if (rightToLeft == true)
                                dPlotStartX = bottomRight.X;

                            double dDeltaStations = tile.dEndStation - tile.dBeginStation;
                            for (int i = 0; i <= iInterval; i++)
                            {
                                double dElev = GlobalFunctions.GetElevationAtStation(surf, tile.dBeginStation + (i * surf.BarInterval));

                                if (!double.IsNaN(dElev))
                                {
                                    double dStation = (tile.dBeginStation + (i * surf.BarInterval)) -
                                                      tile.dBeginStation;
                                    double dAdjustedPlotHeight = dElev - dMinRange;
                                    // Converts elevation to a percentage of the plot range,
                                    // inverted when flipped, then to a Y between the grid bottom
                                    // and top; with min 100, max 200 and elevation 120 this is 20
                                    // percent, or 80 percent flipped.
                                    double dElevPercentage = dAdjustedPlotHeight / ddPlotRange * 100;
                                    if (bFlipData == true)
                                        dElevPercentage = 100 - dElevPercentage;
                                    double dyelevation = ((topLeft.Y - bottomLeft.Y) * (.01) * dElevPercentage) +
                                                         bottomLeft.Y;
                                    // X is the station offset's share of the tile length times the
                                    // grid width, measured from the left edge or back from the
                                    // right edge when rightToLeft is true.
                                    double dxlocation = (dStation / dDeltaStations) * dAxisLengthY;
                                    if (rightToLeft == false)
                                    {
                                        if (dxlocation == 0)
                                            dxlocation = dPlotStartX;
                                        else
                                            dxlocation = dPlotStartX + dxlocation;
                                    }
                                    else
                                    {
                                        if (dxlocation == 0)
                                            dxlocation = dPlotStartX;
                                        else
                                            dxlocation = dPlotStartX - dxlocation;
                                    }

                                    var pnt = new Coordinate2D(dxlocation, dyelevation);
                                    if (pnt.IsEmpty == false)
                                    {
                                        var bPolygonUse = DrawBar(pnt, pGraphicArea, pSymbol,
                                            surf, pnt.Y, pageLayout, bFlipData);
                                        if (bPolygonUse != null)
                                        { lstSurfaces_contentElements.Add(bPolygonUse); }
                                    }
                                }
                            }

                            if (cps.CancellationTokenSource.IsCancellationRequested)
                            {
                                return;
                            }

                            // Equal-interval bars finish this surface here, which skips its label,
                            // its surface features and the iMult increase.
                            continue;
                        }
                        else
                        {
                            foreach (var sp in lstBetween)
                            {
                                try
                                {

                                    if (!double.IsNaN(sp.Elevation))
                                    {
                                        // Same elevation-to-Y mapping as for bars; with min 100,
                                        // max 200, an elevation of 150 lands halfway between the
                                        // grid bottom and top whether flipped or not.
                                        double dAdjustedPlotHeight = sp.Elevation - dMinRange;

                                        double dElevPercentage = dAdjustedPlotHeight / ddPlotRange * 100;

                                        if (bFlipData == true)
                                            dElevPercentage = 100 - dElevPercentage;
                                        double dyelevation = ((topLeft.Y - bottomLeft.Y) * (.01) * dElevPercentage) + bottomLeft.Y;

                                        // For begin station 1000, length 1000 and width 10,
                                        // station 1250 gives an offset of 2.5 from the start edge.
                                        double dxlocation = ((sp.Station - tile.dBeginStation) / dFileLength) * dXaxisLength;

                                        if (rightToLeft == false)
                                        {
                                            if (dxlocation == 0)
                                                dxlocation = dXStart;
                                            else
                                                dxlocation = dXStart + dxlocation;

                                        }
                                        else
                                        {
                                            if (dxlocation == 0)
                                                dxlocation = dXEnd;
                                            else
                                                dxlocation = dXEnd - dxlocation;
                                        }

                                        var pnt = new Coordinate2D() { Y = dyelevation, X = dxlocation };

                                        // Line symbols collect the point for one polyline, point
                                        // symbols draw a graphic at once, and polygon symbols draw
                                        // a bar; if pSymbol is still null the point is dropped.
                                        if (pSymbol is CIMLineSymbol)
                                        {
                                            listCoords.Add(pnt);
                                        }
                                        else if (pSymbol is CIMPointSymbol)
                                        {
                                            var mapPnt = pnt.ToMapPoint();
                                            var ge = ElementFactory.Instance.CreateGraphicElement(pageLayout, mapPnt, pSymbol);
                                            lstSurfaces_contentElements.Add(ge);
                                        }
                                        else if (pSymbol is CIMPolygonSymbol)
                                        {
                                            var bPolygonUse = DrawBar(pnt, pGraphicArea, pSymbol, surf, pnt.Y, pageLayout, bFlipData);
                                            if (bPolygonUse != null)
                                            { lstSurfaces_contentElements.Add(bPolygonUse); }
                                        }
                                    }
                                    else
                                    {
                                        //INSERT GAP IN THE DATA
                                        if ((surf.ConnectBetweenSheets == false) && (pSymbol is CIMLineSymbol) && (listCoords.Count > 1))
                                        {
                                            polyline = PolylineBuilderEx.CreatePolyline(listCoords);

                                            var polygonElementUse = ElementFactory.Instance.CreateGraphicElement(pageLayout, polyline, pSymbol);
                                            if (polygonElementUse != null)
                                            { lstSurfaces_contentElements.Add(polygonElementUse); }
                                            listCoords = new List<Coordinate2D>();
                                        }
                                    }
                                }
                                catch (System.Exception e)
                                {
                                    // Errors at a single point show a message box and the loop
                                    // continues with the next point.
                                    System.Windows.MessageBox.Show("Error preparing profile line / points / bars:  " + e.Message);
                                }


                                if (cps.CancellationTokenSource.IsCancellationRequested)
                                {
                                    return;
                                }
                            }

                            // Draws the remaining points as the final line piece; polyline then
                            // holds the last piece built, which is the one the surface label is
                            // placed on.
                            if (listCoords.Count > 0)
                            {
                                ArcGIS.Desktop.Layouts.GraphicElement polygonElementUse = null;
                                polyline = PolylineBuilderEx.CreatePolyline(listCoords);
                                polygonElementUse = ElementFactory.Instance.CreateGraphicElement(pageLayout, polyline, pSymbol);
                                if (polygonElementUse != null)
                                { lstSurfaces_contentElements.Add(polygonElementUse); }
                            }

                            try
                            {
                                if (surf.Label == true)
                                {
                                    try
                                    {
                                        // The label slice for this surface runs from seed × iMult
                                        // to seed × (iMult + 1) of the line, for example the
                                        // second of three surfaces uses 1/3 to 2/3.
                                        double beginval = seed * iMult;
                                        double endval = seed * (iMult + 1);

                                        TextStyle tsUse = GlobalFunctions.GetTextStyleByTSYMID(surf.TSYMID);

                                        ArcGIS.Desktop.Layouts.Element textElement = null;

                                        // pntUse is the midpoint of the slice by ratio and serves
                                        // as the leader's end point; pnt is the point 0.5 length
                                        // units along the slice and serves as the horizontal
                                        // label's position.
                                        var subCurve = GeometryEngine.Instance.GetSubCurve(polyline, beginval, endval, AsRatioOrLength.AsRatio);
                                        var labelPoint =
                                            GeometryEngine.Instance.QueryPoint(subCurve, SegmentExtensionType.NoExtension, .5, AsRatioOrLength.AsRatio);

                                        var pntUse = labelPoint.Coordinate2D;


                                        var labelPointOffset = GeometryEngine.Instance.QueryPoint(subCurve, SegmentExtensionType.NoExtension, .5, AsRatioOrLength.AsLength);

                                        var pnt = labelPointOffset.Coordinate2D;

                                        // Non-horizontal labels pass the slice itself to the text
                                        // helper together with an empty coordinate, so placement
                                        // follows the curve; horizontal labels are dropped to the
                                        // line's lowest Y and anchored by their top-right corner.
                                        if (drawLabelsHorizontally == false)
                                        {
                                            Coordinate2D topLabel = new Coordinate2D();
                                            textElement = GlobalFunctions.MakeTextElement(topLabel, pageLayout, surf.SurfaceName.ToUpper(), tsUse, 0,
                                                HorizontalAlignment.Center, VerticalAlignment.Baseline, subCurve, Anchor.BottomLeftCorner);

                                            if (textElement != null)
                                            {
                                                BandGraphListOfElements.Add(textElement);
                                            }
                                        }
                                        else
                                        {
                                            if (drawLabelsHorizontally == true)
                                            {
                                                pnt.Y = polyline.Extent.YMin;

                                                textElement = GlobalFunctions.MakeTextElement(pnt, pageLayout, surf.SurfaceName.ToUpper(), tsUse, 0,
                                                    HorizontalAlignment.Right, VerticalAlignment.Top, null, Anchor.TopRightCorner);
                                                if (textElement != null)
                                                {
                                                    BandGraphListOfElements.Add(textElement);
                                                }

                                            }
                                        }

                                        //do leader elements...
                                        if (drawLabelsWithLeaders == true)
                                        {
                                            var textEnv = textElement.GetBounds();

                                            var mx = textEnv.XMax;
                                            var my = textEnv.CenterCoordinate.Y;

                                            var pntText = new Coordinate2D(mx, my);

                                            var pntPoint = new Coordinate2D(pntUse.X, pntUse.Y);

                                            var polylineLeader = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pntText, pntPoint });

                                            CIMLineSymbol leaderLine = null;
                                            if (LeaderLineSym == null)
                                            {
                                                leaderLine = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0, 100), .65, SimpleLineStyle.Solid);
                                            }
                                            else
                                            {
                                                leaderLine = LeaderLineSym;
                                            }
                                            var le = ElementFactory.Instance.CreateGraphicElement(pageLayout, polylineLeader, leaderLine);
                                        }


                                    }
                                    catch (System.Exception)
                                    {

                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                Globals.ProgressBox.WriteLine($"Could not draw label on event surface due to error: {ex.Message}");

                            }
                        }
                    }

                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }

                    // Forces a garbage collection once per surface.
                    System.GC.Collect();
                    if (bDrawSurfaceFeatures == true)
                    {
                        try
                        {

                            ArcGIS.Desktop.Layouts.TextElement textPointElement = null;
                            // Only features whose station lies inside the tile, both ends
                            // included, are drawn; for right-to-left bands the list is reversed to
                            // follow the drawing direction.
                            var lstSurfaceFeatures = surf.SurfaceFeatures.Where(x => x.Station >= tile.dBeginStation && x.Station <= tile.dEndStation).ToList();
                            if (rightToLeft == true)
                            {
                                lstSurfaceFeatures.Reverse();
                            }
                            Globals.ProgressBox.WriteLine($"Drawing Surface Features. {lstSurfaceFeatures.Count()} Surface Features");

                            foreach (var s in lstSurfaceFeatures)
                            {

                                if ((s.Station >= tile.dBeginStation) & s.Station <= tile.dEndStation)
                                {
                                    try
                                    {
                                        double dAdjustedPlotHeight = s.Elevation - dMinRange;

                                        double dElevPercentage = dAdjustedPlotHeight / ddPlotRange * 100;

                                        if (bFlipData == true)
                                            dElevPercentage = 100 - dElevPercentage;
                                        double dyelevation = ((topLeft.Y - bottomLeft.Y) * (.01) * dElevPercentage) + bottomLeft.Y;

                                        var dstaadjust = s.Station - tile.dBeginStation;
                                        // Same station-to-X mapping as the profile, measured from
                                        // dPlotStartX, which is the left or right grid edge
                                        // depending on direction.
                                        var x_loc = (dstaadjust / dFileLength) * dXaxisLength;
                                        if (rightToLeft == false)
                                            x_loc = dPlotStartX + ((dstaadjust / dFileLength) * dXaxisLength);
                                        else
                                            x_loc = dPlotStartX - ((dstaadjust / dFileLength) * dXaxisLength);


                                        TextStyle tsUse = GlobalFunctions.GetTextStyleByTSYMID(s.TSYMID);

                                        // Falls back to the style named "Default" when the
                                        // feature's text style is not found.
                                        if (tsUse == null)
                                        {
                                            tsUse = GlobalFunctions.GetTextStyleByName("Default");
                                        }

                                        VerticalAlignment valignment = VerticalAlignment.Center;
                                        HorizontalAlignment halignment = HorizontalAlignment.Left;
                                        ArcGIS.Core.CIM.Anchor anchor_text = Anchor.LeftMidPoint;


                                        #region Point Symbol
                                        if (bDrawPointSymbols == true)
                                        {
                                            try
                                            {
                                                var pMP = (CIMPointSymbol)GlobalFunctions.GetMyPointSymbolFromPSYMS(s.SymbolKey).Symbol;

                                                // A scale other than 1 multiplies the symbol size
                                                // and sets its ScaleX to 0.35.
                                                if (s.SymbolScale != 1)
                                                {
                                                    // Calculate new size for symbol
                                                    var mySize = pMP.GetSize();
                                                    pMP.SetSize(mySize * s.SymbolScale);
                                                    pMP.ScaleX = .35;
                                                }

                                                if (pMP != null)
                                                {
                                                    // The symbol sits above the feature's plotted
                                                    // elevation by its Bump, in page units.
                                                    var ptLabel = new Coordinate2D(x_loc, dyelevation + s.Bump);
                                                    var mapPnt = ptLabel.ToMapPoint();
                                                    var ge = ElementFactory.Instance.CreateGraphicElement(pageLayout, mapPnt,
                                                        pMP);
                                                    lst_surfaceFeatures_Elements.Add(ge);
                                                }
                                            }
                                            catch (System.Exception)
                                            {
                                                Globals.ProgressBox.WriteLine("Could not find point symbol " + s.SymbolKey);
                                            }
                                        }
                                        #endregion


                                        #region do text...
                                        if (bDrawSurfaceFeatureText == true)
                                        {
                                            var sTextUse = s.Description;
                                            var station = s.Station.ToString(formatStation);
                                            if (bDrawSurfaceFeatureStations == true)
                                            {
                                                sTextUse = (station + " " + sTextUse).ToString();
                                            }
                                            else
                                            {
                                                sTextUse = (sTextUse).ToString();
                                            }

                                            // Text is rotated 90 degrees unless horizontal mode is
                                            // on, which uses 0.
                                            int ang = 90;
                                            if (bDrawSurfaceFeaturesHorizontal == true)
                                            {
                                                ang = 0;
                                                var x = x_loc;
                                                // Features left of or on the grid's centre X get
                                                // left-aligned text anchored at its left midpoint,
                                                // and the others right-aligned text anchored at its
                                                // right midpoint, so text grows toward the middle of
                                                // the grid.
                                                if (x <= pGraphicArea.Extent.CenterCoordinate.X)
                                                {
                                                    valignment = VerticalAlignment.Center;
                                                    halignment = HorizontalAlignment.Left;
                                                    anchor_text = Anchor.LeftMidPoint;
                                                }
                                                else
                                                {
                                                    valignment = VerticalAlignment.Center;
                                                    halignment = HorizontalAlignment.Right;
                                                    anchor_text = Anchor.RightMidPoint;
                                                }

                                                var ptText = new Coordinate2D(x_loc, dyelevation);

                                                textPointElement = GlobalFunctions.MakeTextElement(ptText, pageLayout, sTextUse, tsUse, ang,
                                                    halignment, valignment, null, anchor_text);
                                                // These bounds are taken before the text is moved,
                                                // so the leader below starts at the text's original
                                                // height.
                                                var etn = textPointElement.GetBounds();
                                                // Above moves the text up to its own top plus one
                                                // text height; below moves it to its bottom minus
                                                // one height. For bounds from 5.0 to 5.2 this gives
                                                // 5.4 or 4.8.
                                                if (s.Above == true)
                                                {
                                                    var er = textPointElement.GetBounds(true);
                                                    var addAmount = er.YMax + er.Height;
                                                    ptText.Y = addAmount;
                                                    textPointElement.SetAnchorPoint(ptText);
                                                    textPointElement.SetY(addAmount);
                                                }
                                                else
                                                {
                                                    var er = textPointElement.GetBounds(true);
                                                    var subAmount = er.YMin - er.Height;
                                                    ptText.Y = subAmount;
                                                    textPointElement.SetAnchorPoint(ptText);
                                                    textPointElement.SetY(subAmount);
                                                }
                                                lstSurfaceFeatureTextElements.Add(textPointElement);

                                                // The leader has three points: from the text's
                                                // original left edge, a 0.125 unit horizontal step
                                                // (right for left-half features, left otherwise),
                                                // then to the feature point raised by its Bump.
                                                if (bDrawSurfaceFeatureLeaders == true)
                                                {
                                                    var ptAnchorX = 0.0;
                                                    var ptAnchorY = 0.0;
                                                    var ptLocationX = 0.0;
                                                    var ptLocationY = 0.0;
                                                    if (x_loc <= pGraphicArea.Extent.CenterCoordinate.X)
                                                    {
                                                        ptAnchorX = etn.XMin;
                                                        ptAnchorY = etn.CenterCoordinate.Y;
                                                        ptLocationX = ptAnchorX + .125;
                                                        ptLocationY = ptAnchorY;

                                                    }
                                                    else
                                                    {
                                                        if (x_loc >= pGraphicArea.Extent.CenterCoordinate.X)
                                                        {
                                                            ptAnchorX = etn.XMin;
                                                            ptAnchorY = etn.CenterCoordinate.Y;
                                                            ptLocationX = ptAnchorX - .125;
                                                            ptLocationY = ptAnchorY;
                                                        }
                                                    }

                                                    var pntAnchorText = new Coordinate2D(ptAnchorX, ptAnchorY);
                                                    var pntLocText = new Coordinate2D(ptLocationX, ptLocationY);
                                                    var pntPoint = new Coordinate2D(x_loc, dyelevation + s.Bump);



                                                    var polylineLeader = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D> { pntAnchorText, pntLocText, pntPoint });

                                                    CIMLineSymbol leaderLine = null;
                                                    if (LeaderLineSym != null)
                                                    {
                                                        leaderLine = LeaderLineSym;
                                                    }
                                                    else
                                                    {
                                                        leaderLine = SymbolFactory.Instance.ConstructLineSymbol(CIMColor.CreateRGBColor(0, 0, 0, 100), .65, SimpleLineStyle.Solid);
                                                    }
                                                    var le = ElementFactory.Instance.CreateGraphicElement(pageLayout, polylineLeader, leaderLine);

                                                    Lst_surfaceFeatureLeaders_Elements.Add(le);
                                                }


                                            }
                                            else
                                            {
                                                // Vertical text first takes an alignment from the
                                                // feature's side of the grid centre, then
                                                // HTextAlignment and VTextAlignment may override it;
                                                // only the alignment combinations listed below
                                                // change the anchor.
                                                ang = 90;
                                                var xl = x_loc;
                                                var yl = dyelevation;
                                                var ptLoc = new Coordinate2D(xl, yl);
                                                valignment = VerticalAlignment.Center;
                                                halignment = HorizontalAlignment.Left;
                                                anchor_text = Anchor.BottomLeftCorner;
                                                if (xl <= pGraphicArea.Extent.CenterCoordinate.X)
                                                {
                                                    valignment = VerticalAlignment.Center;
                                                    halignment = HorizontalAlignment.Right;
                                                    anchor_text = Anchor.LeftMidPoint;
                                                }
                                                else
                                                {
                                                    valignment = VerticalAlignment.Center;
                                                    halignment = HorizontalAlignment.Left;
                                                    anchor_text = Anchor.RightMidPoint;
                                                }

                                                // Because the text is rotated, the horizontal
                                                // setting chooses the height: Left puts it 2 ×
                                                // dybuffer above the buffered grid bottom, Center at
                                                // the band centroid, and Right 2 × dybuffer below
                                                // the grid top. With dybuffer 0.2, Left is 0.6 above
                                                // the band's YMin.
                                                if (HTextAlignment == HorizontalAlignment.Left)
                                                {
                                                    halignment = HorizontalAlignment.Left;
                                                    ptLoc = new Coordinate2D(xl, dYEnd + dybuffer * 2);
                                                }
                                                else if (HTextAlignment == HorizontalAlignment.Center)
                                                {
                                                    halignment = HorizontalAlignment.Center;
                                                    ptLoc = new Coordinate2D(xl, GeometryEngine.Instance.Centroid(pTilesEnvelope).Coordinate2D.Y);
                                                }
                                                else
                                                {
                                                    if (HTextAlignment == HorizontalAlignment.Right)
                                                    {
                                                        halignment = HorizontalAlignment.Right;
                                                        ptLoc = new Coordinate2D(xl, dYStart - (dybuffer * 2));
                                                    }
                                                }

                                                // Bottom with Left alignment anchors at the top
                                                // midpoint, Center with Center alignment at the
                                                // centre point, and Top with Right alignment at the
                                                // bottom-right corner; other combinations keep the
                                                // anchor chosen by side.
                                                if (VTextAlignment == VerticalAlignment.Bottom)
                                                {
                                                    valignment = VerticalAlignment.Bottom;
                                                    if (halignment == HorizontalAlignment.Left)
                                                    {
                                                        anchor_text = Anchor.TopMidPoint;
                                                    };
                                                }
                                                else
                                                {
                                                    if (VTextAlignment == VerticalAlignment.Center)
                                                    {
                                                        valignment = VerticalAlignment.Center;
                                                        if (halignment == HorizontalAlignment.Center)
                                                        { anchor_text = Anchor.CenterPoint; }
                                                    }
                                                    else
                                                    {
                                                        if (VTextAlignment == VerticalAlignment.Top)
                                                        {
                                                            valignment = VerticalAlignment.Top;
                                                            if (halignment == HorizontalAlignment.Right)
                                                            {
                                                                anchor_text = Anchor.BottomRightCorner;
                                                            }
                                                        }
                                                    }
                                                }

                                                textPointElement = GlobalFunctions.MakeTextElement(ptLoc, pageLayout, sTextUse, tsUse, ang, halignment, valignment, null, anchor_text);

                                                lstSurfaceFeatureTextElements.Add(textPointElement);
                                            }
                                        }
                                        #endregion



                                    }
                                    catch (System.Exception ex)
                                    {
                                        // Errors for one feature are logged by its SFID and the
                                        // remaining features still draw.
                                        Globals.ProgressBox.WriteLine($"Could not add surface feature {s.SFID}: {ex.Message}");
                                    }
                                }
                            }

                            Globals.ProgressBox.WriteLine("Completed Drawing Surface Features");
                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Could not render surface features: " + ex.Message);
                        }


                    }

                    // Reached only when the surface was not skipped and was not drawn as
                    // equal-interval bars.
                    iMult++;
                }
                #endregion

                if (cps.CancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                try
                {
                    string groupname = "ProfileGroup";
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        return;
                    }
                    // Both branches group the same seven lists in the same order. The centred
                    // branch makes the group with an empty name, names it ProfileGroup, then
                    // anchors it at its centre and sets its Y to the band's centre, shifting the
                    // whole graph vertically but not horizontally.
                    if (bCenterGridOnly == true)
                    {
                        try
                        {

                            var eles = new List<ArcGIS.Desktop.Layouts.Element>();
                            eles.AddRange(lstMajorGridLineElements);
                            eles.AddRange(lstTextElements);
                            eles.AddRange(lstMajorGridLabelElements);
                            eles.AddRange(lstSurfaces_contentElements);
                            eles.AddRange(lst_surfaceFeatures_Elements);
                            eles.AddRange(lstSurfaceFeatureTextElements);
                            eles.AddRange(Lst_surfaceFeatureLeaders_Elements);
                            IList<ArcGIS.Desktop.Layouts.Element> elementsToGroup = eles;

                            var g = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pageLayout, elementsToGroup, "", true);
                            g.SetName(groupname);
                            //Now move it...
                            var p1 = pTilesEnvelope.CenterCoordinate;

                            g.SetAnchor(Anchor.CenterPoint);

                            g.SetY(p1.Y);
                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error grouping profile graph: " + ex.Message);
                        }
                    }
                    else
                    {
                        try
                        {

                            var eles = new List<ArcGIS.Desktop.Layouts.Element>();
                            eles.AddRange(lstMajorGridLineElements);
                            eles.AddRange(lstTextElements);
                            eles.AddRange(lstMajorGridLabelElements);
                            eles.AddRange(lstSurfaces_contentElements);
                            eles.AddRange(lst_surfaceFeatures_Elements);
                            eles.AddRange(lstSurfaceFeatureTextElements);
                            eles.AddRange(Lst_surfaceFeatureLeaders_Elements);

                            IList<ArcGIS.Desktop.Layouts.Element> elementsToGroup = eles;
                            // Groups the same elements under the name ProfileGroup without moving
                            // them.
                            var g = ArcGIS.Desktop.Layouts.ElementFactory.Instance.CreateGroupElement(pageLayout, elementsToGroup, groupname, false);
                            g.SetName(groupname);



                        }
                        catch (System.Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Error grouping or moving profile graph: " + ex.Message);
                        }
                    }

                }
                catch (System.Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Error grouping profile:  " + ex.Message);
                }
            }
            catch (System.Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Drawing Profile:  " + ex.Message);
            }
        }
        /// <summary>
        /// Returns a graphic element for a rectangle BarWidth wide, centred on pnt.X, running from
        /// the bounds' bottom (or top when flipped) to dYLocation's point Y. It returns null when
        /// the symbol is null or any step throws.
        /// </summary>
        private ArcGIS.Desktop.Layouts.GraphicElement DrawBar(Coordinate2D pnt, Polygon pBoundsPolygon, CIMSymbol pPolygonSymbol,
                                             Surface surf, double dYLocation, ArcGIS.Desktop.Layouts.Layout pageLayout, bool flip)
        {
            try
            {
                if (pPolygonSymbol != null)
                {
                    // A zero width is replaced with 0.05 and written back to the surface, so later
                    // bars for the same surface use that width too.
                    if (surf.BarWidth == 0)
                        surf.BarWidth = .05;
                    Coordinate2D min = new Coordinate2D(pnt.X - surf.BarWidth * .5,
                        pBoundsPolygon.Extent.YMin);
                    if (flip)
                        min.Y = pBoundsPolygon.Extent.YMax;
                    Coordinate2D max = new Coordinate2D(pnt.X + surf.BarWidth * .5, pnt.Y);
                    // Keeps the full bar width inside the bounds: a bar crossing the left edge is
                    // shifted to start at XMin, and one crossing the right edge to end at XMax.
                    // With XMin 1, a width of 0.2 and x = 1.05, the bar spans 1.0 to 1.2.
                    if (min.X < pBoundsPolygon.Extent.XMin)
                    {
                        min.X = pBoundsPolygon.Extent.XMin;
                        max.X = pBoundsPolygon.Extent.XMin + surf.BarWidth;
                    }
                    else if (max.X > pBoundsPolygon.Extent.XMax)
                    {
                        min.X = pBoundsPolygon.Extent.XMax - surf.BarWidth;
                        max.X = pBoundsPolygon.Extent.XMax;
                    }
                    else
                    {
                        min.X = pnt.X - surf.BarWidth * .5;
                        max.X = pnt.X + surf.BarWidth * .5;
                    }

                    // The envelope is built from the two corners, so a flipped bar whose top
                    // corner lies above its bottom corner still forms a valid rectangle.
                    Polygon myBar = PolygonBuilderEx.CreatePolygon(
                        EnvelopeBuilderEx.CreateEnvelope(min, max), null);
                    return ElementFactory.Instance.CreateGraphicElement(pageLayout, myBar, pPolygonSymbol);
                }
            }
            catch (System.Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Wraps the given polyline in a line symbol with one round-capped, round-joined black
        /// solid stroke 0.5 points wide, returning null if element creation throws.
        /// </summary>
        public ArcGIS.Desktop.Layouts.Element CreateArrowLine(Polyline mainline, ArcGIS.Desktop.Layouts.Layout pPageLayout)
        {
            try
            {
                var myarrowheadLineSym = new CIMLineSymbol();
                CIMStroke outline = new CIMSolidStroke { Color = ColorFactory.Instance.BlackRGB, Enable = true, ColorLocked = true, CapStyle = LineCapStyle.Round, JoinStyle = LineJoinStyle.Round, MiterLimit = 10, Width = .5 };
                myarrowheadLineSym.SymbolLayers = new CIMSymbolLayer[1] { outline };
                return ElementFactory.Instance.CreateGraphicElement(pPageLayout, mainline, myarrowheadLineSym);
            }
            catch (System.Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Tests the lowest bit, which also works for negative numbers in two's complement, for
        /// example -4 gives true and -3 gives false.
        /// </summary>
        public static bool IsEven(int n) => (n & 1) == 0;

    }
}
