/*
 * Places rotated text labels of DOC values along a band rectangle on a layout, mapping each
 * station in a tile's begin-to-end range to an x position across the band, inset by the tile's
 * match-line width on both sides. DrawLabelBand labels the DOC values stored on the ground
 * surface's SurfDef entries and skips values close to the last kept one. DrawLabelBandOnTheFly
 * steps through stations at a fixed interval and computes each DOC as ground minus pipe elevation
 * through CalculateDOCAtLocation. Both methods move a label that would overlap the previous one so
 * it sits against it, and leave out labels that start past the band's right limit. The kept labels
 * are grouped under a name built from the band and the pipe surface. BandRectangle, txtStyle,
 * groundsurface and pipesurface must be set before either draw method is called.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Layouts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace LightningNexGen
{
    public class DOCBandGeneration
    {
        /// <summary>
        /// Layout element whose bounds set the band's placement; its Name is also the prefix of the
        /// created group's name.
        /// </summary>
        public Element BandRectangle { get; set; }

        public TextStyle txtStyle { get; set; }

        /// <summary>
        /// Read only by DrawLabelBandOnTheFly, where it enables trimming a label one character at a
        /// time until it fits the band height.
        /// </summary>
        public bool bWordWrap { get; set; }

        public List<SurfDef> theseSurfDefs { get; set; }

        public Surface pipesurface { get; set; }

        public Surface groundsurface { get; set; }


        /// <summary>
        /// Compared case-insensitively with "US" and "METRIC"; any other value is handled like "US"
        /// when the vertical spacer is scaled.
        /// </summary>
        public string Units { get; set; } = "US";

        public string sFormatStation { get; set; } = "";

        public void DrawLabelBand(Tile pTile, Layout ThePageLayout, double dFilter, string formatStation, bool rightToLeft)
        {
            try
            {
                // Multiplier for the vertical spacer: 1.0 for US and 2.54 for METRIC, so the
                // spacer is 0.0125 or 0.03175 layout units.
                double dInchesPerFT = 1.0;

                if (Units.ToUpper() == "US") // US Units
                {
                    dInchesPerFT = 1.0;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dInchesPerFT = 2.54d;
                }
                else
                {
                    dInchesPerFT = 1.0;
                }

                Envelope EnvBandRectangle = BandRectangle.GetBounds();
                // The band's usable span runs from XMin + match-line width to XMax - match-line
                // width, despite the corner names; all labels sit on the band's bottom edge.
                Coordinate2D topLeftCornerOfBand = new Coordinate2D(EnvBandRectangle.XMin + pTile.dEngineerMatchLineWidth, EnvBandRectangle.YMin);
                Coordinate2D bottomLeftCornerOfBand = new Coordinate2D(EnvBandRectangle.XMax - pTile.dEngineerMatchLineWidth, EnvBandRectangle.YMin);
                Coordinate2D bottomRightCornerOfBand = new Coordinate2D(EnvBandRectangle.XMax - pTile.dEngineerMatchLineWidth, EnvBandRectangle.YMax);
                double dAvailableBandWidth = bottomLeftCornerOfBand.X - topLeftCornerOfBand.X;
                IList<Element> allLabels = new List<Element>();
                Envelope lastlabelextent = null;
                Envelope thislabelextent = null;
                Element thislabel = null;
                double DistanceFromBeginSta;
                // Station length covered by the tile; the ratio of a station's offset to this
                // length gives its fraction of the band width.
                double allTiledStationDistance = pTile.dEndStation - pTile.dBeginStation;
                double xDraw;
                double XBandPosition = topLeftCornerOfBand.X;

                // Right-to-left drawing starts at the right inset edge and moves leftward as the
                // station grows.
                if (rightToLeft == true)
                {
                    XBandPosition = bottomLeftCornerOfBand.X;
                }
                // With no ground SurfDef entries there is nothing to label, so no group is
                // created.
                if (groundsurface.SurfaceDef.Count == 0)
                {
                    return;
                }

                double dLastDOC = 0;
                int iLabelCounter = 0;
                double dVertSpacer = (0.0125d * dInchesPerFT);
                // Only entries whose station lies inside the tile, inclusive at both ends, are
                // visited, in ascending station order so overlap checks compare neighbours.
                foreach (SurfDef eachSurfDef in groundsurface.SurfaceDef.OrderBy(x => x.Station).Where(x => x.Station >= pTile.dBeginStation && x.Station <= pTile.dEndStation))
                {
                    if (double.IsNaN(eachSurfDef.DOC) || eachSurfDef.DOC == double.PositiveInfinity || eachSurfDef.DOC == double.NegativeInfinity)
                    { continue; }

                    //aply filter

                    double dLabelValue;
                    string sLabel;
                    // Filter example: last kept DOC 3.0 and filter 0.5 give the open range 2.5 to
                    // 3.5, so 3.4 is skipped while 3.5 is drawn. The first entry always passes
                    // because iLabelCounter is still zero.
                    if (dFilter > 0.0d)
                    {
                        double dThisContourVal = eachSurfDef.DOC;
                        double dRange = dLastDOC;
                        double dThisUpper = dRange + dFilter;
                        double dThisLower = dRange - dFilter;
                        if (iLabelCounter > 0)
                        {
                            if (dThisContourVal > dThisLower && dThisContourVal < dThisUpper)
                            {
                                continue;
                            }
                        }
                    }

                    DistanceFromBeginSta = (eachSurfDef.Station - pTile.dBeginStation);
                    xDraw = 0;
                    if (rightToLeft == false)
                    {
                        // Example: tile from station 100 to 600 and SurfDef at 350 gives 250 / 500
                        // = 0.5, so the label goes half the available width from the start edge.
                        xDraw = XBandPosition + (DistanceFromBeginSta / allTiledStationDistance) * dAvailableBandWidth;
                    }
                    else
                    {
                        xDraw = XBandPosition - (DistanceFromBeginSta / allTiledStationDistance) * dAvailableBandWidth;
                    }
                    // Raised two spacer heights above the band's bottom edge.
                    Coordinate2D coordDraw = new Coordinate2D(xDraw, EnvBandRectangle.YMin + (dVertSpacer * 2.0));

                    if (double.IsNaN(eachSurfDef.DOC) || eachSurfDef.DOC == double.PositiveInfinity || eachSurfDef.DOC == double.NegativeInfinity)
                    { continue; }
                    dLabelValue = eachSurfDef.DOC;

                    // "#0.0" keeps a leading zero, so 0.44 prints as "0.4".
                    sLabel = Math.Round(dLabelValue, 1).ToString("#0.0");

                    // Rotated 90 degrees and anchored at its bottom-left corner, so the label's
                    // width along the band is the text height and its length runs upward.
                    thislabel = GlobalFunctions.MakeTextElement(coordDraw,
                            ThePageLayout, sLabel, txtStyle, 90, ArcGIS.Core.CIM.HorizontalAlignment.Left,
                          ArcGIS.Core.CIM.VerticalAlignment.Bottom, null, ArcGIS.Core.CIM.Anchor.BottomLeftCorner, null);

                    thislabelextent = thislabel.GetBounds();
                    // If this label's extent overlaps the previous one, its x is moved so it abuts
                    // the previous label: to the left of it when drawing right-to-left, to its
                    // right edge otherwise.
                    if (rightToLeft == true)
                    {
                        if (lastlabelextent == null ||
                       lastlabelextent.IsEmpty == true ||
                       ((thislabelextent.XMax <= lastlabelextent.XMin)))
                        {
                            //nothing must be here...proceed
                        }
                        else
                        {
                            coordDraw.X = lastlabelextent.XMin - thislabelextent.Width;
                        }
                    }
                    else
                    {
                        if (lastlabelextent == null || lastlabelextent.IsEmpty == true ||
                       (lastlabelextent.XMax <= thislabelextent.XMin))
                        {
                            //nothing must be here...proceed
                        }
                        else
                        {
                            coordDraw.X = lastlabelextent.XMax;
                        }
                    }

                    thislabel.SetX(coordDraw.X);


                    // Labels starting at or past the band's right inset edge are left out of the
                    // group, but the last DOC for the filter is updated only for kept labels.
                    if (coordDraw.X < bottomRightCornerOfBand.X)
                    {
                        allLabels.Add(thislabel);
                        dLastDOC = dLabelValue;
                    }
                    // Counted whether or not the label was kept, so the filter applies from the
                    // second drawn entry on.
                    iLabelCounter++;

                    if (thislabel != null)
                    {
                        // Recorded for every drawn label, kept or not, so the next label is spaced
                        // against it.
                        lastlabelextent = thislabel.GetBounds();
                    }
                }

                // The group is built even from an empty list; it is only named when it holds
                // labels.
                GroupElement thisGroup = ElementFactory.Instance.CreateGroupElement(ThePageLayout, allLabels);
                ////rename with the surface containing the group so we can remove them later:
                if (allLabels.Count > 0)
                {
                    thisGroup.SetName(this.BandRectangle.Name + "." + pipesurface.SurfaceName + ".DOCGROUP");
                }
            }
            catch (Exception ex)
            {
                // Any failure is reported to the progress box and the band is left as drawn so
                // far.
                Globals.ProgressBox.WriteLine("Could not generate DOC Band due to an error:  " + ex.Message);
            }
        }

        public void DrawLabelBandOnTheFly(Tile pTile, Layout ThePageLayout, double dConstantWidthValue, double dFilter, string formatStation, bool rightToLeft) //will read the tile envelope to determine extents
        {
            try
            {

                double dInchesPerFT = 1.0;
                if (Units == "Metric")
                {
                    dInchesPerFT = 2.54d;
                }

                if (Units.ToUpper() == "US") // US Units
                {
                    dInchesPerFT = 1.0;
                }
                else if (Units.ToUpper() == "METRIC")
                {
                    dInchesPerFT = 2.54d;
                }
                else
                {
                    dInchesPerFT = 1.0;
                }

                // Same spacer as DrawLabelBand: 0.0125 for US, scaled by 2.54 for METRIC.
                double dVertSpacer = (0.0125d * dInchesPerFT);

                Envelope EnvBandRectangle = BandRectangle.GetBounds();
                Coordinate2D topLeftCornerOfBand = new Coordinate2D(EnvBandRectangle.XMin + pTile.dEngineerMatchLineWidth, EnvBandRectangle.YMin);
                Coordinate2D topRightCornerOfBand = new Coordinate2D(EnvBandRectangle.XMin + pTile.dEngineerMatchLineWidth, EnvBandRectangle.YMax);
                Coordinate2D bottomLeftCornerOfBand = new Coordinate2D(EnvBandRectangle.XMax - pTile.dEngineerMatchLineWidth, EnvBandRectangle.YMin);

                double dAvailableBandWidth = bottomLeftCornerOfBand.X - topLeftCornerOfBand.X;

                // Band height from YMin to YMax; the word-wrap loop compares each label's height
                // against it.
                double dBandHeight = topRightCornerOfBand.Y - topLeftCornerOfBand.Y;

                Envelope lastlabelextent = null;
                Envelope thislabelextent = null;

                double allTiledStationDistance = pTile.dEndStation - pTile.dBeginStation;

                Element DOCLabel = null;

                IList<Element> AllDOCLabelsElements = new List<Element>();

                double xBegPosition = topLeftCornerOfBand.X;
                if (rightToLeft == true)
                {
                    xBegPosition = bottomLeftCornerOfBand.X;
                }

                double ydraw = topLeftCornerOfBand.Y;

                // Sets DOCValue before the loop, though the loop recomputes it at the first
                // station.
                double dLastRefValue = CalculateDOCAtLocation(pTile.dBeginStation, pipesurface, groundsurface);

                Double DOCValue = Math.Round(dLastRefValue, 1);
                double dCurrentSta = pTile.dBeginStation;
                double dWhileStaEndValue = pTile.dEndStation;


                // A non-negative step walks up from begin to end station inclusive; a negative
                // step walks while the station stays at or above the end station.
                while (dConstantWidthValue >= 0.0d ? dCurrentSta <= dWhileStaEndValue : dCurrentSta >= dWhileStaEndValue)
                {

                    double xDraw;
                    double DistanceFromBeginSta;

                    DistanceFromBeginSta = (dCurrentSta - pTile.dBeginStation);
                    // Same fraction-of-tile mapping as DrawLabelBand; right-to-left mirrors it
                    // from the right inset edge.
                    xDraw = xBegPosition + (DistanceFromBeginSta / allTiledStationDistance) * dAvailableBandWidth;
                    if (rightToLeft == true)
                    {
                        xDraw = xBegPosition - (DistanceFromBeginSta / allTiledStationDistance) * dAvailableBandWidth;
                    }


                    DOCValue = Math.Round(CalculateDOCAtLocation(dCurrentSta, pipesurface, groundsurface), 1);

                    // Unlike DrawLabelBand, this filter is absolute: with filter 0.5, a DOC of 0.3
                    // or -0.4 is not labelled, while 0.5 is.
                    if (!(Math.Abs(DOCValue) < dFilter))
                    {
                        // "#.0" drops the leading zero, so 0.4 prints as ".4".
                        string[] measureLabels = {
                                            DOCValue.ToString("#.0")
                                            };

                        Coordinate2D drawLabelCoordinate = new Coordinate2D(xDraw, ydraw + dVertSpacer * 2.0);

                        foreach (string eachMeasureLabel in measureLabels)
                        {
                            if (!string.IsNullOrEmpty(eachMeasureLabel))
                            {
                                int strcount = eachMeasureLabel.Length;
                                string sTest = "";
                                // Each pass redraws the label from the first strcount characters;
                                // without bWordWrap it runs once with the full string.
                                do
                                {
                                    // sTest is empty on the first pass, so the previous station's
                                    // label is never deleted; only this station's earlier, longer
                                    // attempt is removed.
                                    if (DOCLabel != null && sTest != "")
                                    {
                                        ThePageLayout.DeleteElement(DOCLabel);
                                    }
                                    sTest = eachMeasureLabel.Substring(0, strcount);
                                    DOCLabel = GlobalFunctions.MakeTextElement(drawLabelCoordinate,
                                          ThePageLayout, sTest, this.txtStyle, 90, ArcGIS.Core.CIM.HorizontalAlignment.Left,
                                          ArcGIS.Core.CIM.VerticalAlignment.Bottom, null, ArcGIS.Core.CIM.Anchor.BottomLeftCorner, null);
                                    thislabelextent = DOCLabel.GetBounds();
                                    //now that the text is drawn, we need to see if it'll fit

                                    if (rightToLeft == true)
                                    {
                                        if (lastlabelextent == null ||
                                       lastlabelextent.IsEmpty == true ||
                                       ((thislabelextent.XMax <= lastlabelextent.XMin)))
                                        {
                                            //nothing must be here...proceed
                                        }
                                        else
                                        {
                                            drawLabelCoordinate.X = lastlabelextent.XMin - thislabelextent.Width;
                                        }
                                    }
                                    else
                                    {

                                        if (lastlabelextent == null || lastlabelextent.IsEmpty == true ||
                                       (lastlabelextent.XMax <= thislabelextent.XMin))
                                        {
                                            //nothing must be here...proceed
                                        }
                                        else
                                        {
                                            drawLabelCoordinate.X = lastlabelextent.XMax;
                                        }

                                    }

                                    // Shortened after the Substring call, so the next pass draws
                                    // one character fewer.
                                    strcount = strcount - 1;
                                    DOCLabel.SetAnchorPoint(drawLabelCoordinate);
                                    thislabelextent = DOCLabel.GetBounds();

                                } while (bWordWrap == true && !(thislabelextent.Height <= dBandHeight || strcount <= 3));
                                // Compared with the band's outer XMax here, not the inset edge
                                // used by DrawLabelBand.
                                if (drawLabelCoordinate.X < EnvBandRectangle.XMax)
                                {
                                    AllDOCLabelsElements.Add(DOCLabel);
                                }
                            }
                        }
                        // Remembers the last drawn label's final extent, kept or not, for the next
                        // overlap check; filtered-out stations leave it unchanged.
                        lastlabelextent = ArcGIS.Core.Internal.Geometry.EnvelopeBuilder.CreateEnvelope(thislabelextent, null);
                    }

                    dCurrentSta = dCurrentSta + dConstantWidthValue;
                }
                if (AllDOCLabelsElements.Count > 0)
                {
                    GroupElement thisGroup = ElementFactory.Instance.CreateGroupElement(ThePageLayout, AllDOCLabelsElements);
                    ////rename with the surface containing the group so we can remove them later:
                    thisGroup.SetName(this.BandRectangle.Name + "." + pipesurface.SurfaceName + ".DOCGROUP");
                }
            }
            catch (Exception ex)
            {

                // Errors here go to a message box instead of the progress box.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns ground elevation minus pipe elevation at the station, for example 105.2 - 99.7 =
        /// 5.5. If either elevation is NaN or a call throws, it returns 0, which the on-the-fly
        /// filter then hides whenever dFilter is above 0.
        /// </summary>
        private double CalculateDOCAtLocation(double sta, Surface pipesurface, Surface groundsurface)
        {
            try
            {
                double dHoldResult = 0.0d;
                double dGroundElevation = GlobalFunctions.GetElevationAtStation(groundsurface, sta);
                double dPipeElevation = GlobalFunctions.GetElevationAtStation(pipesurface, sta);

                if (double.IsNaN(dGroundElevation) == false & double.IsNaN(dPipeElevation) == false)
                {
                    dHoldResult = dGroundElevation - dPipeElevation;
                }
                return dHoldResult;
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error Calculating DOC: " + ex.Message);
            }
            return 0.0d;
        }
    }


}
