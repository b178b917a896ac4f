/*
 * Prepares and draws the per-tile pieces of a generated sheet on an ArcGIS Pro layout: a
 * cross-section band, left and right match lines with station labels, and a north arrow. For the
 * cross-section, DrawCrossSections looks up the section for one AID and derives evenly stepped
 * offset grid values with GetHorizontalLineValues. It then sizes the grid spacing from the band
 * envelope, stores the values on the band generator and hands the drawing to it. DrawMatchLines
 * builds two vertical polylines inside the map frame, adds a text pair for each requested
 * placement and groups each side's elements by name. DrawNorthArrow resolves a style item, places
 * and restyles a north-arrow surround, and converts it to graphics when allowed. Each method
 * catches its own errors and reports them in message boxes or the shared progress box rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using LightningNexGen;
using Microsoft.VisualBasic.CompilerServices;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Geometry = ArcGIS.Core.Geometry.Geometry;
using ComboBox = System.Windows.Controls.ComboBox;
using Element = ArcGIS.Desktop.Layouts.Element;
using ProgressBar = System.Windows.Controls.ProgressBar;
using MessageBox = System.Windows.MessageBox;
using HorizontalAlignment = ArcGIS.Core.CIM.HorizontalAlignment;
using VerticalAlignment = ArcGIS.Core.CIM.VerticalAlignment;

namespace LightningNexGen
{
    public partial class SheetGeneration
    {

        /// <summary>
        /// Takes the first cross-section whose AID matches and stops with a progress message when
        /// none exists or it has no definition rows. The grid values span that section's smallest
        /// to largest definition Offset, so the vertical scale comes from its own data. The full
        /// CrossSections list is still passed on to the band generator, together with the line
        /// spacing and offset range computed here.
        /// </summary>
        public void DrawCrossSections(Tile pTile, CrossSectionBandGeneration genCrossSection, int iDecPlaces,
             Layout pPageLayout, Map map, Polyline pRouteH, Polyline pRouteS, Polyline pRouteE, int AID,
             string Units, double topBottomOffset, double exaggeration, List<CrossSection> CrossSections,
              CancelableProgressorSource cps, string formatStation, bool rightToLeft)
        {
            try
            {
                // Corner points come from the band envelope; only their Y values are used below,
                // where ll.Y - ul.Y equals the envelope height (YMax - YMin).
                var ul = new Coordinate2D(genCrossSection.EnvBand.XMin, genCrossSection.EnvBand.YMin);
                var ur = new Coordinate2D(genCrossSection.EnvBand.XMax, genCrossSection.EnvBand.YMin);
                var lr = new Coordinate2D(genCrossSection.EnvBand.XMax, genCrossSection.EnvBand.YMax);
                var ll = new Coordinate2D(genCrossSection.EnvBand.XMin, genCrossSection.EnvBand.YMax);

                CrossSection pCrossSection = CrossSections.FirstOrDefault(x => x.AID == AID);

                if (pCrossSection == null)
                {
                    Globals.ProgressBox.WriteLine($"There are no CrossSections for AID {AID} that could be found..", false);
                    return;
                }

                if (pCrossSection.CrossSectDef == null || pCrossSection.CrossSectDef.Count == 0)
                {
                    Globals.ProgressBox.WriteLine(
                        $"There are no CrossSection Definitions that could be found for AID {AID}." +
                        $"\nCheck the CrossSectDef table for records related to the CrossSection {pCrossSection.CSID}...");
                    return;
                }

                var definitions = pCrossSection.CrossSectDef.ToList();

                // The empty-definition check above guarantees at least one element here; Max and
                // Min throw on an empty sequence.
                double dMaxOffset = definitions.Max(x => x.Offset);
                double dMinOffset = definitions.Min(x => x.Offset);

                // Asks for about ten grid lines; for example offsets from -3.2 to 12.7 give step 2
                // and the values -4, -2, ..., 14.
                List<double> lstHorzLines = GetHorizontalLineValues(dMinOffset, dMaxOffset, 10);

                genCrossSection.lstMajorHorizontalLines = lstHorzLines;

                int iHorizLines = lstHorzLines.Count;

                var totalHeight = ll.Y - ul.Y;
                // topBottomOffset is a percentage removed from both top and bottom: a band 4 units
                // tall with topBottomOffset 5 leaves 4 - 4*0.01*5*2 = 3.6 for the graph.
                var graphHeight = totalHeight - (totalHeight * 0.01 * topBottomOffset * 2);
                var lineSpace = 1.0;
                // Spacing divides the usable height by the number of grid values, not the number
                // of gaps between them; 10 values over 3.6 units give 0.36 each.
                lineSpace = graphHeight / iHorizLines;
                List<double> lstMinorHorizontalLines = new List<double> {};
                // Sorting then reversing puts the largest offset first, so index 0 is the topmost
                // line when the band generator reads the list.
                lstHorzLines.Sort();
                lstHorzLines.Reverse();
                genCrossSection.lstMajorHorizontalLines = lstHorzLines;
                genCrossSection.Units = Units;

                Globals.ProgressBox.WriteLine("Completed Preparing Cross-Section");

                genCrossSection.DrawGridAndCrossSections(pTile,
                    AID, lineSpace, pPageLayout, pRouteH, pRouteS, pRouteE, dMinOffset, dMaxOffset, CrossSections, iDecPlaces,
                    topBottomOffset, exaggeration, rightToLeft, cps);
                Globals.ProgressBox.WriteLine("Completed process 5");
            }
            catch (Exception ex)
            {
                // Any failure during preparation or drawing is shown to the user and logged, and
                // the method returns normally without rethrowing.
                MessageBox.Show("Error preparing to draw profile:  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error preparing to draw profile:  " + ex.Message);
            }
        }

        /// <summary>
        /// Picks the first entry of an ascending list of round step sizes that covers the range in
        /// at most desiredLabels steps, then lists every multiple of that step from the one at or
        /// below minValue to the one at or above maxValue. Because both ends are widened to step
        /// multiples, the result can hold up to two more values than desiredLabels. When even step
        /// 100 needs more than desiredLabels steps, 100 is kept and the count grows with the range.
        /// Equal min and max give range 0, so the smallest step 0.05 is chosen.
        /// </summary>
        private List<double> GetHorizontalLineValues(double minValue, double maxValue, int desiredLabels)
        {
            var niceSteps = new List<double> { 0.05, 0.1, 0.2, 0.25, 0.5, 1, 2, 5, 10, 20, 25, 50, 100 };
            double range = maxValue - minValue;
            double step = niceSteps[niceSteps.Count - 1]; // Default largest step

            // Find the smallest nice step that results in fewer than or equal to desiredLabels
            foreach (var niceStep in niceSteps)
            {
                // Example: range 15.9 needs 16 labels at step 1 but ceil(7.95) = 8 at step 2, so 2
                // is taken.
                int labelCount = (int)Math.Ceiling(range / niceStep);
                if (labelCount <= desiredLabels)
                {
                    step = niceStep;
                    break;
                }
            }

            var lines = new List<double>();

            // Find the nearest multiple of step that is less than or equal to minValue
            double minStart = Math.Floor(minValue / step) * step;

            // Find the nearest multiple of step that is greater than or equal to maxValue
            double maxEnd = Math.Ceiling(maxValue / step) * step;

            // Generate values starting from the computed minimum to the computed maximum
            for (double value = minStart; value <= maxEnd; value += step)
            {
                lines.Add(value);
            }

            return lines;
        }

        /// <summary>
        /// Returns the multiples of stepSize that fall within start and end for non-negative
        /// inputs; for example start 3, end 17, step 5: nearStart 0 is below 3 and moves up to 5,
        /// nearEnd 20 is above 17 and moves back to 15, giving 5, 10, 15.
        /// </summary>
        private List<double> GetListInNearStepSizes(double start, double end, double stepSize)
        {
            List<double> list = new List<double>();

            // Calculate the nearest step sizes
            double nearStart = start - (start % stepSize);
            // For an end already on a multiple, such as 15 with step 5, this yields 20, which the
            // check below pulls back to 15.
            double nearEnd = end + (stepSize - end % stepSize);

            // Check if nearStart is actually less than start
            if (nearStart < start)
            {
                nearStart += stepSize;  // Adjust to get the next step size
            }

            if (nearEnd > end)
            {
                nearEnd -= stepSize; // Adjust back to get the previous step size
            }

            for (double i = nearStart; i <= nearEnd; i += stepSize)
            {
                list.Add(i);
            }

            return list;
        }

        /// <summary>
        /// Draws one vertical match line near each side edge of the map frame, inset by
        /// tile.dMatchLineWidth and optionally shortened at both ends by MLoffsetPercentage of the
        /// frame height. It then adds a station label pair for every entry in matchLineLocations.
        /// Left text carries the tile's begin station and right text its end station unless
        /// rightToLeft swaps them. Each side's line and texts are collected in separate lists and
        /// grouped as LeftMatchLines and RightMatchLines; the grouping happens only when text is
        /// drawn.
        /// </summary>
        private void DrawMatchLines(Layout pPageLayout, Tile tile, int GroupScale, LinearUnit Unit,
             double dUnitConvert, MapFrame mf, TextStyle tsMatchLine, CIMLineSymbol MatchLineSymbol, int iTileCount,
            ObservableCollection<TextStyle> lstTextStyles, bool drawMatchLineGraphics, bool drawMatchLineText,
            bool drawPageReference, bool drawPageReferenceOnNewLine, double distanceFromMatchLine, List<MatchLinePlacement> matchLineLocations,
            string formatStation, string matchlinePrefix, bool MLoffset, int MLoffsetPercentage, bool drawRefTextFromSheetTable, string refTextLeft, string refTextRight, bool drawPerpendicular, bool upperCase, bool rightToLeft)
        {
            try
            {
                // Only the prefix is upper-cased; station numbers and the reference texts passed
                // in are used as given.
                matchlinePrefix = upperCase ? matchlinePrefix.ToUpper() : matchlinePrefix;
                int prevoiusPage = 0;
                int nextPage = 0;
                // Neighbouring page numbers for the "SEE PAGE" references; whether each one is
                // shown is decided in the text section.
                prevoiusPage = tile.iPage - 1;
                nextPage = tile.iPage + 1;

                Polyline pPoly1 = null;
                Polyline pPoly2 = null;


                // Default symbol used when no MatchLineSymbol is passed: two stroke layers, black
                // 0.5 wide and white 1.5 wide.
                var pStroke1 = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlackRGB, 0.5, SimpleLineStyle.Solid);
                var pStroke2 = SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.WhiteRGB, 1.5, SimpleLineStyle.Solid);
                CIMLineSymbol useMatchlineSymbology = new CIMLineSymbol { SymbolLayers = new CIMSymbolLayer[] { pStroke1, pStroke2 } };
                if (MatchLineSymbol != null)
                {
                    useMatchlineSymbology = MatchLineSymbol;
                }


                List<Element> lstLeftMatchLines;
                List<Element> lstRightMatchLines;
                lstLeftMatchLines = new List<Element>();
                lstRightMatchLines = new List<Element>();

                List<Coordinate2D> ptarr = new List<Coordinate2D>();
                List<Coordinate2D> ptarr1 = new List<Coordinate2D>();
                double left = 0.0;
                double right = 0.0;
                Envelope bounds = null;
                // A failure here is shown to the user but does not stop the method; bounds and the
                // polylines then remain null for the sections below.
                try
                {
                    bounds = mf.GetBounds();
                    var pageWidth = pPageLayout.GetPage().Width;
                    // Example: frame XMin 0.5 with dMatchLineWidth 0.25 puts the left line at x
                    // 0.75; the right line is inset the same amount from XMax.
                    var x1 = bounds.XMin + tile.dMatchLineWidth;
                    var x2 = bounds.XMax - tile.dMatchLineWidth;
                    var maxY = bounds.YMax;
                    var minY = bounds.YMin;
                    if (MLoffset)
                    {
                        // Example: frame height 8 with MLoffsetPercentage 5 trims 0.4 from each
                        // end, so the lines run from YMin + 0.4 to YMax - 0.4.
                        minY = bounds.YMin + bounds.Height * 0.01 * MLoffsetPercentage;
                        maxY = bounds.YMax - bounds.Height * 0.01 * MLoffsetPercentage;
                    }
                    left = x1;
                    right = x2;

                    Coordinate2D pt1 = new Coordinate2D { X = left, Y = maxY };
                    Coordinate2D pt2 = new Coordinate2D { X = right, Y = maxY };


                    Coordinate2D pt3 = new Coordinate2D { X = left, Y = minY };
                    Coordinate2D pt4 = new Coordinate2D { X = right, Y = minY };

                    // The left line runs bottom to top (pt3 then pt1) and the right line top to
                    // bottom (pt2 then pt4).
                    ptarr.Add(pt3);
                    ptarr.Add(pt1);

                    ptarr1.Add(pt2);
                    ptarr1.Add(pt4);

                    pPoly1 = PolylineBuilder.CreatePolyline(ptarr);
                    pPoly2 = PolylineBuilder.CreatePolyline(ptarr1);
                    //Rotate them both
                    if (drawPerpendicular)
                    {
                        // Exceptions from the angle handling are ignored silently, unlike the
                        // enclosing block, which reports them.
                        try
                        {
                            var eAngle = tile.EntryAngle;
                            var XAngle = tile.ExitAngle;
                            var rotate = tile.dRotationAngle;

                            MapPoint left1 = new Coordinate2D(left, bounds.CenterCoordinate.Y).ToMapPoint();
                            MapPoint right1 = new Coordinate2D(right, bounds.CenterCoordinate.Y).ToMapPoint();
                            GeometryEngine.Instance.Rotate(pPoly1, left1, eAngle);
                            GeometryEngine.Instance.Rotate(pPoly2, right1, XAngle);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Error placing match lines on layout: " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                #region DrawMatchLineGraphics
                try
                {
                    if (drawMatchLineGraphics)
                    {
                        // Both sides share one symbol; each element is created on the layout at
                        // once and also kept in its side's list for grouping later.
                        GraphicElement elem1 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pPoly1, useMatchlineSymbology);
                        GraphicElement elem2 = ElementFactory.Instance.CreateGraphicElement(pPageLayout, pPoly2, useMatchlineSymbology);
                        lstLeftMatchLines.Add(elem1);
                        lstRightMatchLines.Add(elem2);
                    }
                }
                catch (Exception exc)
                {
                    MessageBox.Show("Error placing match lines on layout: " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                #endregion

                #region DrawMatchLineText
                try
                {
                    if (drawMatchLineText)
                    {
                        foreach (MatchLinePlacement pos in matchLineLocations)
                        {
                            // These first strings are always replaced below by one of the two text
                            // layouts.
                            var equationBegin = matchlinePrefix + tile.dBeginEquationStation.ToString(formatStation);
                            var equationEnd = matchlinePrefix + tile.dEndEquationStation.ToString(formatStation);
                            string refText1 = "";
                            string refText2 = "";
                            // Sheet-table reference text takes precedence; page references are
                            // used only when it is off.
                            if (drawRefTextFromSheetTable)
                            {
                                refText1 = refTextLeft;
                                refText2 = refTextRight;
                            }
                            else if (drawPageReference)
                            {
                                // Example: with iTileCount 5 and tile.iPage 3 the texts are "SEE
                                // PAGE 2" and "SEE PAGE 4"; page 1 gets no previous reference, and
                                // a next reference appears only while nextPage is below
                                // iTileCount.
                                if (prevoiusPage > 0)
                                {
                                    refText1 = $"SEE PAGE {prevoiusPage}";
                                }
                                if (nextPage < iTileCount)
                                {
                                    refText2 = $"SEE PAGE {nextPage}";
                                }
                            }
                            // The new-line layout puts the reference above the station; the other
                            // layout appends it after the station with a separating and a trailing
                            // space, so an empty reference still leaves spaces.
                            if (drawPageReferenceOnNewLine)
                            {
                                equationBegin = refText1 + "\n" + matchlinePrefix + tile.dBeginEquationStation.ToString(formatStation);
                                equationEnd = refText2 + "\n" + matchlinePrefix + tile.dEndEquationStation.ToString(formatStation);
                            }
                            else if (!drawPageReferenceOnNewLine)
                            {
                                equationBegin = $"{matchlinePrefix}{tile.dBeginEquationStation.ToString(formatStation)} {refText1} ";
                                equationEnd = $"{matchlinePrefix}{tile.dEndEquationStation.ToString(formatStation)} {refText2} ";
                            }
                            // For right-to-left routes the end station goes on the left line and
                            // the begin station on the right.
                            if (rightToLeft)
                            {
                                (equationBegin, equationEnd) = (equationEnd, equationBegin);
                            }
                            //Possible Locations 
                            //Top Left, Top Right, Bottom Left, Bottom Right, 
                            //Middle Left, Middle Right
                            Coordinate2D pleft = new Coordinate2D();
                            Coordinate2D pright = new Coordinate2D();
                            var buffer = 0.025; //little bit in from the color bar
                            // Labels sit distanceFromMatchLine outside each line: left of the left
                            // line and right of the right line.
                            pleft.X = left - distanceFromMatchLine;
                            pright.X = right + distanceFromMatchLine;
                            int rotationLeft = -90;
                            int rotationRight = 90;
                            Anchor anchorLeft = Anchor.BottomMidPoint;
                            Anchor anchorRight = Anchor.CenterPoint;
                            HorizontalAlignment halLeft = HorizontalAlignment.Center;
                            HorizontalAlignment halRight = HorizontalAlignment.Center;

                            //Default to those based on above
                            if (pos == MatchLinePlacement.Bottom)
                            {
                                rotationRight = -90;
                                rotationLeft = 90;
                                anchorLeft = Anchor.BottomRightCorner;
                                anchorRight = Anchor.CenterPoint;
                                halLeft = HorizontalAlignment.Left;
                                halRight = HorizontalAlignment.Right;
                                pleft.Y = bounds.YMin + buffer;
                                pright.Y = bounds.YMin + buffer;
                            }
                            else if (pos == MatchLinePlacement.Middle)
                            {
                                rotationRight = -90;
                                rotationLeft = 90;
                                anchorLeft = Anchor.BottomMidPoint;
                                anchorRight = Anchor.BottomMidPoint;
                                halLeft = HorizontalAlignment.Center;
                                halRight = HorizontalAlignment.Center;
                                pleft.Y = bounds.CenterCoordinate.Y;
                                pright.Y = bounds.CenterCoordinate.Y;
                            }
                            else if (pos == MatchLinePlacement.Top)
                            {
                                rotationRight = -90;
                                rotationLeft = 90;
                                anchorLeft = Anchor.CenterPoint;
                                anchorRight = Anchor.BottomRightCorner;
                                halLeft = HorizontalAlignment.Right;
                                halRight = HorizontalAlignment.Left;
                                pleft.Y = bounds.YMax - buffer;
                                pright.Y = bounds.YMax - buffer;
                            }

                            GraphicElement textLeft = GlobalFunctions.MakeTextElement(pleft, pPageLayout, equationBegin, tsMatchLine, rotationLeft, halLeft, VerticalAlignment.Bottom, null, anchorLeft);
                            GraphicElement textRight = GlobalFunctions.MakeTextElement(pright, pPageLayout, equationEnd, tsMatchLine, rotationRight, halRight, VerticalAlignment.Bottom, null, anchorRight);

                            // Every placement adds another text pair to the same side lists, so
                            // several placements give several labels beside each line.
                            lstLeftMatchLines.Add(textLeft);
                            lstRightMatchLines.Add(textRight);
                        }
                        // Each group holds that side's line graphic, when drawn, plus all of its
                        // labels.
                        pPageLayout.GroupElements(lstLeftMatchLines).SetName("LeftMatchLines");
                        pPageLayout.GroupElements(lstRightMatchLines).SetName("RightMatchLines");
                    }
                }
                catch (Exception e)
                {
                    // Text failures are only written to the progress box, while line failures
                    // above also show a message box.
                    Globals.ProgressBox.WriteLine("Error placing text for left and right match lines: " + e.Message);
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error drawing match lines:  " + ex.Message);
            }
        }


        /// <summary>
        /// Finds the project style whose name matches Styles.Name and takes the first north arrow
        /// found for myna.SymbolKey. It creates a surround element for mapframe at coords, then
        /// sizes, recolors and haloes its point symbol before converting it to graphics when
        /// allowed. Casts to CIMMarkerNorthArrow and CIMPointSymbol throw if the style item
        /// differs, which lands in the catch below.
        /// </summary>
        private void DrawNorthArrow(Layout pPageLayout, MapFrame mapframe, string sNorthArrowName, int iNorthArrowSize,
            double iNorthArrowHaloSize, Coordinate2D coords, System.Windows.Media.Color colorNA, System.Windows.Media.Color haloNA,
             StyleProjectItem Styles, SymbolBox myna)
        {
            try
            {
                var allStyleItems = Project.Current.GetItems<StyleProjectItem>();
                var styleProjectItem = allStyleItems.FirstOrDefault(item => item.Name.Equals(Styles.Name));
                var arrows = StyleHelper.SearchNorthArrows(styleProjectItem, myna.SymbolKey);
                var northArrow = arrows.FirstOrDefault();

                var boundss = mapframe.GetBounds();

                // WPF colors carry alpha from 0 to 255 while CreateRGBColor takes 0 to 100, so
                // alpha is rescaled: A 255 becomes 100 and A 128 about 50.2.
                var fonttemp = ColorFactory.Instance.CreateRGBColor(haloNA.R, haloNA.G, haloNA.B, haloNA.A / 255.0 * 100);
                var colortemp = ColorFactory.Instance.CreateRGBColor(colorNA.R, colorNA.G, colorNA.B, colorNA.A / 255.0 * 100);
                // The halo is a polygon symbol filled and outlined with the halo color, with an
                // outline width of iNorthArrowHaloSize.
                var backgroundFillButEvenBetter = SymbolFactory.Instance.ConstructPolygonSymbol(SymbolFactory.Instance.ConstructSolidFill(fonttemp), SymbolFactory.Instance.ConstructStroke(fonttemp, iNorthArrowHaloSize));
                var northArrowInfo = new NorthArrowInfo {
                    MapFrameName = mapframe.Name,
                    NorthArrowStyleItem = northArrow
                };
                //Build the element first, then adjust its definition.
                NorthArrow pNorthArrow = (NorthArrow)ElementFactory.Instance.CreateMapSurroundElement(pPageLayout, coords.ToMapPoint(), northArrowInfo);

                // Set the size of the north arrow (you can adjust the size as needed)
                pNorthArrow.SetHeight(iNorthArrowSize);
                // Position is applied again after the height change so the element ends up at
                // coords.
                pNorthArrow.SetX(coords.X);
                pNorthArrow.SetY(coords.Y);

                // Set the halo, color and size of the north arrow symbol
                CIMMarkerNorthArrow northArrowdef = (CIMMarkerNorthArrow)pNorthArrow.GetDefinition();
                ((CIMPointSymbol)northArrowdef.PointSymbol.Symbol).HaloSize = iNorthArrowHaloSize;
                ((CIMPointSymbol)northArrowdef.PointSymbol.Symbol).HaloSymbol = backgroundFillButEvenBetter;
                ((CIMPointSymbol)northArrowdef.PointSymbol.Symbol).SetColor(colortemp);
                ((CIMPointSymbol)northArrowdef.PointSymbol.Symbol).SetSize(iNorthArrowSize);
                // Edits to the definition take effect only when written back here.
                pNorthArrow.SetDefinition(northArrowdef);
                // Converting turns the surround into plain graphics, so it no longer updates with
                // the map frame; the name is set afterwards.
                if (pNorthArrow.CanConvertToGraphics)
                {
                    pNorthArrow.ConvertToGraphics();
                }
                pNorthArrow.SetName("North Arrow");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Placing North Arrow: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
