/*
 * Draws one tile's band of vertical station labels on a layout, inside the bounds of a band
 * rectangle element. DrawLabelBand selects the label rows that fall within the tile's station
 * range in ascending station order. For each row it builds a text element turned 90 degrees at the
 * row's page x, word-wraps it when it would pass the band top, and then slides it sideways to
 * clear the previous label and every label already kept. It then optionally draws a Bezier leader
 * and a point symbol, the symbol coming either from a map layer's renderer through
 * RenderSymbolFromFields or from a symbol key. Position and width of the previous label, plus the
 * list of kept texts, carry across rows, and at the end the kept texts and symbols are grouped
 * into one named group element.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;

namespace LightningNexGen
{
    /// <summary>
    /// Callers set the properties before calling DrawLabelBand. LabelTable rows are read through
    /// the columns Station, PageX, AllText, TextStyle, WordWrap, LeaderLine, SymbolFromMap,
    /// SymbolFromKey, SymbolLocation, LayerName, CatNum and SymbolKey.
    /// </summary>
    public class clsDrawLabelBand
    {
        /// <summary>
        /// Compared case-sensitively against "US"; any other value scales the placement tolerance
        /// by 2.54.
        /// </summary>
        public string Units { get; set; } = "US";
        /// <summary>
        /// Its bounds define the drawing area and its Name prefixes the name of the output group.
        /// </summary>
        public Element BandRectangle { get; set; }
        /// <summary>
        /// When null, DrawLabelBand returns at once and nothing is drawn.
        /// </summary>
        public DataTable LabelTable { get; set; }
        public bool bWordWrap { get; set; }
        public long AID { get; set; }
        public bool bLeaderToMapFrame { get; set; } = true;
        public string sFormatStation { get; set; } = "";
        /// <summary>
        /// Added to the band bottom to raise the text baseline, which leaves vertical room below
        /// the labels for leader lines.
        /// </summary>
        public double leaderSpace { get; set; }
        public double leaderLocation { get; set; }

        /// <summary>
        /// tile supplies the station range, the match line inset and the rotation angle. pRouteH is
        /// the route measured by station, cps is checked for cancellation before each row, and
        /// rightToLeft reverses the direction in which colliding labels are pushed and the edge
        /// test used to keep them.
        /// </summary>
        public void DrawLabelBand(Tile tile, Layout layout, MapFrame mapFrame, Map map,
            Polyline pRouteH, Polyline pRouteS, Polyline pRouteE,
            ObservableCollection<TextStyle> lstTextStyles,
            CancelableProgressorSource cps, bool rightToLeft)
        {
            // A null table means no label group is created for this band.
            if (LabelTable == null)
                return;

            // Any exception outside the per-row handler is written to the progress box and not
            // rethrown.
            try
            {
                // Only the initial multiplier feeds the tolerance: 0.018 page units when Units is
                // "US", otherwise 0.018 * 2.54 = 0.04572.
                double dUnitMultiplier = 1.0;
                if (Units != "US")
                    dUnitMultiplier = 2.54;

                double toleranceDistance = 0.018 * dUnitMultiplier;
                // The fixed gap left between neighbouring labels after a push; unlike the
                // tolerance it is not scaled by units.
                double StationWidthMoveDistance = 0.019;
                string stationWidthMoveDirection = string.Empty;

                if (Units.ToUpper() == "US")
                    dUnitMultiplier = 1.0;
                else if (Units.ToUpper() == "METRIC")
                    dUnitMultiplier = 2.54;
                else
                    dUnitMultiplier = 1.0;

                //Base band no-longer has to be within black bars, band BandRectangle is the base band and safe zone
                Envelope BandRect = BandRectangle.GetBounds(false);

                // Match lines are inset from the band's left and right edges by the tile's match
                // line width; for example XMin 1.0 with width 0.25 puts the start line at x 1.25,
                // running from band bottom to band top.
                Coordinate2D tileStartLineStart = new Coordinate2D(BandRect.XMin + tile.dEngineerMatchLineWidth, BandRect.YMin);
                Coordinate2D tileStartLineEnd = new Coordinate2D(BandRect.XMin + tile.dEngineerMatchLineWidth, BandRect.YMax);
                Coordinate2D tileEndLineStart = new Coordinate2D(BandRect.XMax - tile.dEngineerMatchLineWidth, BandRect.YMin);
                Coordinate2D tileEndLineEnd = new Coordinate2D(BandRect.XMax - tile.dEngineerMatchLineWidth, BandRect.YMax);

                // Used later to turn a row's SymbolLocation percentage into a y position.
                double bandHeight = BandRectangle.GetHeight();
                double bandLeftSafeX = tileEndLineEnd.X;
                double bandRightSafeX = tileStartLineStart.X;

                // Labels accepted so far; each new label is tested for collisions against these,
                // and they form the text subgroup at the end.
                List<Element> m_elements = new List<Element>();

                //held the background symbols for the band
                List<Element> m_BandBackgroundElements = new List<Element>();
                List<Element> m_ClickTextElements = new List<Element>();
                List<Element> m_ClickPointElements = new List<Element>();

                if (true)
                {
                    double bandMinX = BandRect.XMin;
                    double bandMaxX = BandRect.XMax;
                    double bandMaxY = BandRect.YMax;

                    //Get the Band bar behind the text
                    CIMStroke cimStroke = SymbolFactory.Instance.ConstructStroke(CIMColor.CreateRGBColor(0, 0, 0), 0.25d, SimpleLineStyle.Solid);
                    // A black 0.25 point solid line symbol, used for every leader curve.
                    CIMLineSymbol lineSymbol1 = SymbolFactory.Instance.ConstructLineSymbol(cimStroke);

                    // Shared baseline for all labels. For example, YMin 2.0, tolerance 0.018 and
                    // leaderSpace 0.5 give r_y = 2.518.
                    double r_y = BandRect.YMin + toleranceDistance + leaderSpace;

                    //Clone Polyline
                    var routeH = GeometryEngine.Instance.GetSubCurve(pRouteH, 0, pRouteH.Length, AsRatioOrLength.AsLength);
                    // Rotation is applied to the sub-curve copy, so pRouteH itself is not turned;
                    // a rotation failure is only printed to debug output.
                    try
                    {
                        GeometryEngine.Instance.Rotate(routeH, routeH.Points[0], tile.dRotationAngle);
                    }
                    catch (Exception ex1)
                    {
                        Debug.Print("rotation error:" + ex1.Message);
                    }

                    double current_x = tileStartLineStart.X; // start the x at left side (not safezone)
                    if (rightToLeft)
                        current_x = tileEndLineEnd.X; // start the x at right side (not safezone)

                    // AllText of the last row that was actually processed, used to skip
                    // consecutive duplicates.
                    string priorAllText = "";

                    // The prior_* values hold the previous row's label x and width for the
                    // neighbour overlap push.
                    double prior_height = 0;
                    double prior_width = 0;
                    double prior_x = 0;

                    double thisTextHeight = 0;
                    double thisTextUpperLeftX = 0;
                    double thisTextLowerRightX = 0;

                    double thisSymbolX = 0;
                    double thisSymbolY = 0;
                    double priorSymbolX = 0;
                    double priorSymbolY = 0;

                    double dMLow = 0, dMHigh = 0;

                    // Invariant formatting keeps a '.' decimal separator in the filter whatever
                    // the locale. For example, begin 100 and end 250.5 give "Station >= 100 AND
                    // Station <= 250.5"; both bounds are inclusive.
                    foreach (DataRow labelRow in LabelTable.Select(FormattableString.Invariant($"Station >= {tile.dBeginStation} AND Station <= {tile.dEndStation}"), "Station ASC"))
                    {
                        // Cancelling stops reading rows but still falls through to group the
                        // labels collected so far.
                        if (cps.CancellationTokenSource.IsCancellationRequested)
                            break;

                        GeometryEngine.Instance.GetMsAtDistance(pRouteH, Convert.ToDouble(labelRow["Station"].ToString()), AsRatioOrLength.AsLength, out double dMLow2, out double dMHigh2);

                        // dMLow and dMHigh are never reassigned, so they are both zero here. A row
                        // is therefore skipped whenever its AllText equals that of the last
                        // processed row, and a skipped row leaves priorAllText unchanged.
                        if ((dMLow == dMHigh && priorAllText == labelRow["AllText"].ToString()))
                        {
                            // This line is used disable from creating the station band place holders "-"...
                            // again, because sometimes it appears on this tile, but has no affect at all on any other part of the band
                            // as a result, heights, widths, and leader lines will never be correct
                            continue;
                        }

                        Coordinate2D pt = new Coordinate2D();
                        // Page x of the station; it is the text anchor and the bottom end of the
                        // leader line.
                        double line_x = Convert.ToDouble(labelRow["PageX"]);
                        pt = new Coordinate2D(line_x, r_y);

                        string tText = labelRow["AllText"].ToString();
                        // Segments are separated by '|'. eText is rebuilt for each nonempty
                        // segment, so only the element for the last nonempty segment goes on to
                        // placement.
                        string[] TextLines = tText.Split('|');
                        string tTextfinal = string.Empty;

                        // Count of wrapped lines, used later to find the centre of the first line
                        // when starting the leader.
                        int MaxLinesinLane = 1;
                        int pointSizeReduction = 0;

                        Element eText = null;
                        foreach (string t in TextLines)
                        {
                            if (!string.IsNullOrEmpty(t))
                            {
                                tTextfinal = t;
                                TextStyle myTextStyle = GlobalFunctions.GetTextStyleByName(labelRow["TextStyle"].ToString());
                                // Text is rotated 90 degrees with left and top alignment at the
                                // station point, so it reads upward from the baseline.
                                eText = GlobalFunctions.MakeTextElement(pt, layout, tTextfinal, myTextStyle, 90, ArcGIS.Core.CIM.HorizontalAlignment.Left, ArcGIS.Core.CIM.VerticalAlignment.Top);

                                do
                                {
                                    // Pins the element to the baseline before it is measured.
                                    eText.SetY(r_y);

                                    if (eText != null)
                                        thisTextHeight = eText.GetBounds(true).Height;

                                    // A label overflows when its top plus two tolerances passes
                                    // the band top, with both sides rounded to four decimals. For
                                    // example, r_y 2.518, height 1.4 and tolerance 0.018 give
                                    // 3.918 + 0.036 = 3.954, which is more than a YMax of 3.9, so
                                    // the label must wrap.
                                    bool keepChecking = Math.Round(r_y + thisTextHeight, 4) + toleranceDistance * 2 > Math.Round(BandRect.YMax, 4);
                                    // Wrapping happens only when the row's WordWrap value parses
                                    // true and the label overflows; otherwise the loop exits with
                                    // the text as it is.
                                    if (GlobalFunctions.boolfromstr(labelRow["WordWrap"].ToString()) && keepChecking)
                                    {
                                        //Split this Text up into two or more lines
                                        string strBuild = "";
                                        // we measure and measure, we don't know how big the text will be from AGO
                                        var words = t.Split(' ');

                                        List<string> wordLines = new List<string>();
                                        List<string> wordLine = new List<string>();

                                        strBuild = "";
                                        // Greedy fill: each word is appended and the whole text is
                                        // re-measured. When the text overflows, the current line
                                        // is closed without that word and a new line starts with
                                        // it. For example, if "NEW POLE 45FT" is too tall, "NEW
                                        // POLE" is stored and "45FT" begins the next line. If a
                                        // word overflows on its own, an empty line is stored
                                        // before it.
                                        foreach (var word in words)
                                        {
                                            strBuild += word + " ";
                                            wordLine.Add(word);

                                            // The element's text is replaced so that GetBounds
                                            // measures the candidate line.
                                            TextProperties props = ((TextElement)eText).TextProperties;
                                            // Update the properties' text property
                                            props.Text = strBuild.Trim();

                                            // Apply the text changes to the element
                                            ((TextElement)eText).SetTextProperties(props);

                                            thisTextHeight = eText.GetBounds(true).Height;
                                            if (Math.Round(r_y + thisTextHeight, 4) + toleranceDistance * 2 > Math.Round(BandRect.YMax, 4))
                                            {
                                                //remove the last word we found
                                                wordLine.RemoveAt(wordLine.Count - 1);

                                                //rebuild the string
                                                strBuild = "";
                                                foreach (var w in wordLine)
                                                {
                                                    strBuild += w + " ";
                                                }
                                                strBuild.Trim();

                                                //Store that as the line
                                                wordLine.Clear();
                                                wordLines.Add(strBuild.Trim());

                                                //collect the rest
                                                wordLine.Add(word);
                                                strBuild = word + " ";
                                            }
                                        }

                                        //add the final word
                                        wordLines.Add(strBuild.Trim());

                                        //Rebuild t
                                        string thisLine = "";
                                        // Lines are joined with a newline plus three spaces, so
                                        // continuation lines are indented. For example, ["NEW
                                        // POLE", "45FT"] becomes "NEW POLE\n   45FT".
                                        for (int x = 0; x <= wordLines.Count - 1; x++)
                                        {
                                            if (x < wordLines.Count - 1)
                                            {
                                                thisLine += wordLines[x].Trim() + "\n   ";
                                            }
                                            else
                                            {
                                                thisLine += wordLines[x].Trim();
                                            }
                                        }

                                        tTextfinal = thisLine;

                                        // Puts the joined multi-line text on the element and
                                        // re-measures the final height.
                                        TextProperties propsReset = ((TextElement)eText).TextProperties;
                                        // Update the properties' text property
                                        propsReset.Text = thisLine;

                                        // Apply the text changes to the element
                                        ((TextElement)eText).SetTextProperties(propsReset);

                                        thisTextHeight = eText.GetBounds(true).Height;

                                        MaxLinesinLane = wordLines.Count;

                                        // This is the big trick... continue to reduce the
                                        // point size until a fit is found
                                        if ((Math.Round(r_y + thisTextHeight, 4) + toleranceDistance * 2 > Math.Round(BandRect.YMax, 4)) && pointSizeReduction > 0)
                                        {
                                            pointSizeReduction--; //find a better size
                                            continue; //do again
                                        }
                                        else
                                            break; //we are out of here
                                    }
                                    else
                                        break; //we're out of options, stop trying

                                } while (Math.Round(r_y + thisTextHeight, 4) + toleranceDistance * 2 > Math.Round(BandRect.YMax, 4)); //knockout case is we found the smallest point size and it still does not fit, we have to bail...
                            }
                        }

                        //eText should now have the perfect text string, placed, and point sized to fit

                        try
                        {
                            // Despite its name, this holds the label's width, while
                            // thisTextUpperLeftX holds its x.
                            thisTextLowerRightX = eText.GetBounds(true).Width;
                            thisTextUpperLeftX = eText.GetX();

                            // The first label has no predecessor (prior_width is 0), so it is not
                            // pushed.
                            if (prior_width > 0)
                            {
                                if (!rightToLeft)
                                {
                                    // Left to right: if the previous label's right edge passes
                                    // this label's x, the label is moved to prior_x plus its own
                                    // width plus the gap. For example, prior_x 5.0 and width 0.2
                                    // give x = 5.219.
                                    if ((prior_x + prior_width) > (thisTextUpperLeftX))
                                    {
                                        eText.SetX(prior_x + (thisTextLowerRightX + StationWidthMoveDistance));
                                        thisTextUpperLeftX = prior_x + (thisTextLowerRightX + StationWidthMoveDistance);
                                    }
                                }
                                else
                                {
                                    // Right to left: the label is moved left to prior_x minus its
                                    // own width minus the gap.
                                    if ((prior_x - thisTextLowerRightX) < (thisTextUpperLeftX))
                                    {
                                        eText.SetX(prior_x - (thisTextLowerRightX + StationWidthMoveDistance));
                                        thisTextUpperLeftX = prior_x - (thisTextLowerRightX + StationWidthMoveDistance);
                                    }
                                }
                            }

                            //Change made to prevent text overwrite (like in the case of the Description below text does not matter a row like Elevation or Engr U/D
                            //Always Call GetBounds() after initialization
                            var thisTextEnv = eText.GetBounds(true);
                            double currentX = thisTextEnv.XMax;

                            try
                            {
                                // While any kept label overlaps this one, the label jumps past the
                                // first overlapping label it finds: to that label's XMax plus the
                                // gap when going left to right, or to its XMin minus the gap when
                                // going right to left. Each jump is followed by re-measuring.
                                // Exceptions here are swallowed, so placement continues from
                                // wherever the label stands.
                                while (m_elements.Any(element => GeometryEngine.Instance.Intersects(thisTextEnv, element.GetBounds(true))))
                                {
                                    foreach (var element in m_elements)
                                    {
                                        if (GeometryEngine.Instance.Intersects(thisTextEnv, element.GetBounds(true)))
                                        {
                                            if (!rightToLeft)
                                            {
                                                currentX = element.GetBounds(true).XMax + StationWidthMoveDistance;
                                                var anchorPoint = new Coordinate2D(currentX, r_y);
                                                eText.SetAnchorPoint(anchorPoint);
                                                eText.SetX(currentX);
                                                break;
                                            }
                                            else
                                            {
                                                currentX = element.GetBounds(true).XMin - StationWidthMoveDistance;
                                                var anchorPoint = new Coordinate2D(currentX, r_y);
                                                eText.SetAnchorPoint(anchorPoint);
                                                eText.SetX(currentX);
                                                break;
                                            }
                                        }
                                    }
                                    // The loop condition tests thisTextEnv, so it must be
                                    // refreshed after each move.
                                    thisTextEnv = eText.GetBounds(true);
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // The leader starts a quarter tolerance below the baseline and ends at
                            // the band bottom.
                            var upperLeftY = r_y - toleranceDistance * 0.25;
                            var lowerRightY = BandRect.YMin;

                            thisTextEnv = eText.GetBounds(true);
                            var textWidth = thisTextEnv.Width;
                            // Half the width of one wrapped line. For example, a width of 0.3 over
                            // 2 lines gives 0.075, putting the leader's top at the centre of the
                            // first line.
                            var textPartWidth = textWidth / MaxLinesinLane * .5;

                            var textCenterX = thisTextEnv.XMin + textPartWidth;

                            // A quarter of the leader's vertical span, used to offset the inner
                            // control points. For example, 2.5135 down to 2.0 gives 0.128375.
                            var textCenterY = (upperLeftY - lowerRightY) * .25;

                            // The four control points form an S-curve that leaves the label
                            // vertically and arrives vertically at the station x on the band
                            // bottom.
                            Coordinate2D controlPoint1 = new Coordinate2D(textCenterX, upperLeftY);
                            Coordinate2D controlPoint2 = new Coordinate2D(textCenterX, upperLeftY - textCenterY);
                            Coordinate2D controlPoint3 = new Coordinate2D(line_x, lowerRightY + textCenterY);
                            Coordinate2D controlPoint4 = new Coordinate2D(line_x, lowerRightY);

                            try
                            {
                                // A DBNull LeaderLine value counts as no leader.
                                if (!(labelRow["LeaderLine"] is DBNull) && Convert.ToBoolean(labelRow["LeaderLine"]))
                                {
                                    // The curve is built from a single cubic Bezier segment and
                                    // created directly on the layout with the thin black symbol.
                                    Polyline tempLinePline = PolylineBuilderEx.CreatePolyline(new CubicBezierBuilderEx(controlPoint1, controlPoint2, controlPoint3, controlPoint4, null).ToSegment());
                                    GraphicElement gLine = ElementFactory.Instance.CreateGraphicElement(layout, tempLinePline, lineSymbol1);
                                }
                            }
                            catch (Exception) { }

                            //Draw the Symbol from PSYM with the key in the DB, or from a Feature Layer source using a market, or return null
                            try
                            {
                                // SymbolFromMap takes precedence over SymbolFromKey; DBNull flags
                                // count as false.
                                bool SymbolFind = false;
                                bool SymbolKey = false;
                                double SymbolLocation = 0;
                                double SymbolY = lowerRightY;
                                string LayerName = "";
                                if (!(labelRow["SymbolFromMap"] is DBNull))
                                    SymbolFind = Convert.ToBoolean(labelRow["SymbolFromMap"]);
                                if (!(labelRow["SymbolFromKey"] is DBNull))
                                    SymbolKey = Convert.ToBoolean(labelRow["SymbolFromKey"]);
                                if (!(labelRow["SymbolLocation"] is DBNull))
                                {
                                    SymbolLocation = Convert.ToDouble(labelRow["SymbolLocation"]);
                                    // SymbolLocation is a percentage of the band height above the
                                    // band bottom. For example, YMin 2.0, height 1.9 and 50 give y
                                    // = 2.95; without it the symbol sits on the band bottom.
                                    SymbolY = tileStartLineStart.Y + bandHeight * 0.01 * SymbolLocation;
                                }
                                if (!(labelRow["LayerName"] is DBNull))
                                    LayerName = labelRow["LayerName"].ToString();

                                if (SymbolFind)
                                {
                                    if (!(labelRow["CatNum"] is DBNull))
                                    {
                                        string markerInfo = labelRow["CatNum"].ToString();
                                        // The layer is found by name, and CatNum is matched
                                        // against that layer's renderer classes.
                                        FeatureLayer fLayer = GlobalFunctions.FindLayerByName(map, LayerName);

                                        Envelope tTextEnv = eText.GetBounds(true);

                                        // Symbols are centred horizontally on the placed label.
                                        Coordinate2D symPt = tTextEnv.CenterCoordinate;
                                        Coordinate2D gPt = new Coordinate2D(symPt.X, SymbolY);
                                        GraphicElement gEle = RenderSymbolFromFields(fLayer, gPt, layout, markerInfo);

                                        // A null result, meaning no matching class or an unhandled
                                        // renderer type, adds nothing to the symbol group.
                                        if (gEle != null)
                                            m_BandBackgroundElements.Add(gEle);
                                    }
                                }
                                else if (SymbolKey)
                                {
                                    //Draw a Point Symbol from a Symbol Key in the DB
                                    if (!(labelRow["SymbolKey"] is DBNull))
                                    {
                                        // Looks up a point symbol by the row's key and renders it
                                        // at the same label-centred position.
                                        SymbolStyleItem markerInfo = GlobalFunctions.GetMyPointSymbolFromPSYMS(labelRow["SymbolKey"].ToString());

                                        Envelope tTextEnv = eText.GetBounds(true);

                                        Coordinate2D symPt = tTextEnv.CenterCoordinate;
                                        Coordinate2D gPt = new Coordinate2D(symPt.X, SymbolY);
                                        GraphicElement gEle = GlobalFunctions.RenderPointSymbol(markerInfo.Symbol, gPt, layout);

                                        if (gEle != null)
                                            m_BandBackgroundElements.Add(gEle);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A symbol failure is logged, and the label is still kept and
                                // tracked.
                                Globals.ProgressBox.WriteLine($"Could not draw point symbol: {ex.Message}");
                            }

                            //All good, lets start keeping track
                            if (!rightToLeft)
                            {
                                // Left to right, a label is kept only if x + width, rounded to
                                // four decimals, stays left of the band's XMax. A rejected label
                                // is neither grouped nor used in later collision tests.
                                if (Math.Round(thisTextUpperLeftX + thisTextLowerRightX, 4) < Math.Round(BandRect.XMax, 4) && eText != null)
                                {
                                    m_elements.Add(eText);
                                }
                            }
                            else
                            {
                                // Right to left, the test uses the station x plus the width
                                // against the band's XMin.
                                if (Math.Round(line_x + thisTextLowerRightX, 4) > Math.Round(BandRect.XMin, 4) && eText != null)
                                {
                                    m_elements.Add(eText);
                                }
                            }

                            //allow every run to be able to access this from the band boundary point
                            prior_width = thisTextLowerRightX;
                            prior_height = thisTextHeight;
                            prior_x = thisTextUpperLeftX;

                            GC.Collect();
                        }
                        catch (Exception ex)
                        {
                            // A placement error shows a modal message and returns immediately, so
                            // the grouping below does not run for this call.
                            MessageBox.Show($"Error creating Label Band Text: {ex.Message}", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }

                        // Updated only for rows that reach this point, which the duplicate check
                        // at the top of the loop relies on.
                        priorAllText = labelRow["AllText"].ToString();
                    }

                    // For example, a band rectangle named "Band1" produces a group named
                    // "Band1.LABELGROUP".
                    string bandElementName = $"{BandRectangle.Name}.LABELGROUP";

                    List<Element> elements = new List<Element>();

                    // Each category becomes a subgroup only when it has members, and the subgroups
                    // are nested in the outer named group.
                    if (m_elements != null && m_elements.Count > 0)
                    {
                        GroupElement eTxt = ElementFactory.Instance.CreateGroupElement(layout, m_elements);
                        elements.Add(eTxt);
                    }

                    if (m_ClickTextElements != null && m_ClickTextElements.Count > 0)
                    {
                        GroupElement gClkTxt = ElementFactory.Instance.CreateGroupElement(layout, m_ClickTextElements);
                        elements.Add(gClkTxt);
                    }

                    if (m_BandBackgroundElements != null && m_BandBackgroundElements.Count > 0)
                    {
                        GroupElement eSym = ElementFactory.Instance.CreateGroupElement(layout, m_BandBackgroundElements);
                        elements.Add(eSym);
                    }

                    GroupElement eLband = ElementFactory.Instance.CreateGroupElement(layout, elements);
                    eLband.SetName(bandElementName);
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"Error creating Label Band Text: {ex.Message}");
            }
        }

        /// <summary>
        /// This method creates a Placemarker Symbol from a CIMRenderer and returns a Symbol with the provided CatNum
        /// </summary>
        GraphicElement RenderSymbolFromFields(FeatureLayer pflayer, Coordinate2D pt, Layout pPageLayout, string sUniqueCatName)
        {
            try
            {
                // A simple renderer returns its single symbol whatever sUniqueCatName is. A unique
                // value renderer is searched only when it has exactly one field. A null layer
                // throws here, and the error is logged with null returned.
                CIMRenderer cimRenderer = pflayer.GetRenderer(); // Get the renderer from the map layer

                if (cimRenderer is CIMSimpleRenderer) //We get the Symbol out of the CIMSimpleRenderer
                {
                    var renderer = cimRenderer as CIMSimpleRenderer;
                    return GlobalFunctions.RenderPointSymbol(renderer.Symbol.Symbol, pt, pPageLayout);
                }
                else if (cimRenderer is CIMUniqueValueRenderer)
                {
                    var renderer = pflayer.GetRenderer() as CIMUniqueValueRenderer;

                    //check to see if there are multiple fields, if we have multiple for this to work then we need to figure that out!
                    if (renderer.Fields.Count() == 1)
                    {
                        // Only the first group's classes are searched, and the first match wins.
                        foreach (var cls in renderer.Groups[0].Classes)
                        {
                            // Ordinal, case-sensitive comparison of the class's first value
                            // against the CatNum text.
                            if (cls.Values[0].FieldValues[0] == sUniqueCatName)
                            {
                                return GlobalFunctions.RenderPointSymbol(cls.Symbol.Symbol, pt, pPageLayout);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine($"Could not render symbol for {sUniqueCatName}. Error: {ex.Message}.");
                return null;
            }
            // Null is also returned for any other renderer type or when no class matches.
            return null;
        }

        /// <summary>
        /// Clamps percent to the range 0–100 and returns rectTopY plus that fraction of rectHeight;
        /// pageTopY does not affect the result. For example, rectTopY 2.0, rectHeight 1.9 and
        /// percent 150 clamp to 100 and give 3.9.
        /// </summary>
        public static double YFromPercentage(double pageTopY, double rectTopY, double rectHeight, double percent)
        {
            // Ensure the percent is between 0 and 100
            if (percent < 0) percent = 0;
            if (percent > 100) percent = 100;

            // Calculate the Y-coordinate
            double yCoordinate = (percent / 100) * rectHeight;
            return rectTopY + yCoordinate;
        }
    }
}
