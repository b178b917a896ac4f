/*
 * Cuts a measured route into rotated rectangular map-sheet tiles and fills each tile's stations,
 * midline end points, rotation, match-line widths, elevation range and entry/exit angles.
 * DoGeneration walks the route tile by tile. ConstructTileByLength calls MakeTileBackwards, which
 * shrinks a measure span from one sheet length until CreatePolygonWithCorridor yields a rectangle;
 * RebuildPolygon normalizes that rectangle and Validate accepts it by counting route crossings on
 * each edge. GenerateFromPoints rebuilds tiles from saved Sheet rows, while ChangeWidth,
 * MakeTileBetweenTiles and SplitMyTile/SplitTile edit existing tiles. All of them read routes and
 * settings from the shared MyGroup and write progress to Globals.ProgressBox.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using static System.Linq.Enumerable;
using static LightningNexGen.GlobalFunctions;

namespace LightningNexGen
{
    /// <summary>
    /// Holds the group being tiled and the surfaces used for elevation. Each method reads routes,
    /// units and sheet settings from MyGroup. Several failure paths set MyGroup to null, so a later
    /// DoGeneration call returns at its first check until a group is assigned again.
    /// </summary>
    public class TileGeneration
    {
        /// <summary>
        /// When true, DoGeneration splits each tile's start and end distance into a whole count and
        /// a remainder. When false, it only replaces int.MinValue or negative values already on the
        /// tile with 0.
        /// </summary>
        public bool bReturnMilePostData { get; set; }

        /// <summary>
        /// Group whose routes (pRouteLine, pRouteHorizontal, pRouteSlope, pRouteEquation), units
        /// and sheet settings every tiling method reads, and whose pTiles collection receives new
        /// tiles. Methods that take a Group parameter named MyGroup hide this property inside their
        /// own body, but the helpers they call still reach the property.
        /// </summary>
        public Group MyGroup { get; set; }
        /// <summary>
        /// Surfaces for elevation lookups. Before asking GetMinMaxZfromMultipleSurfacesInTile for a
        /// tile's Z range, each tiling path keeps only the surfaces whose Type is not GraphFeature
        /// and whose DrawInProfile is set.
        /// </summary>
        public ObservableCollection<Surface> SurfaceList { get; set; }

        /// <summary>
        /// Builds tiles from dStartFromDistance toward the route's end measure, each new tile
        /// starting where the previous one ended, and appends them to MyGroup.pTiles. The
        /// dLinearUnitsPerSheet argument is replaced by MyGroup.LinearUnitsPerSheet before use.
        /// Fatal errors set MyGroup to null and stop the run. Errors in the optional steps (mile
        /// posts, entry/exit angles) are only logged, and the tile is still added.
        /// </summary>
        public void DoGeneration(int iScale, double dLinearUnitsPerSheet, bool bResizeNotChecked, CancelableProgressorSource cps, Map map, double dBufferDistance = 0.0, bool bDraw = false, double dStartFromDistance = 0.0, bool bTiltOption = false, double dOffset = 0.0)
        {
            try
            {
                if (MyGroup == null)
                {
                    return;
                }

                // Chooses the divisor for the whole-count/remainder split further down: true gives
                // 1000, false gives 5280.
                bool bUseFeet = false;
                // End of the run, in the same measure space as the running station; the loop stops
                // once the station reaches it, compared at two decimals. A group type not matched
                // below leaves it at 0, so the do-while makes a single pass.
                double dMeasureSegmentLength = 0.0;
                double dMinStation = 0.0;
                double dMaxStation = 0.0;
                if (MyGroup.GTYPE == Globals.GroupType.EquationGroup)
                {
                    // Equation groups run to the largest M value on the equation route.
                    GeometryEngine.Instance.GetMinMaxM(MyGroup.pRouteEquation, out dMinStation, out dMaxStation);

                    dMeasureSegmentLength = dMaxStation;
                }
                else if (MyGroup.GTYPE == Globals.GroupType.Horizontal)
                {
                    // Horizontal groups end at the 2D length of pRouteLine, and slope groups below
                    // end at its 3D length.
                    dMeasureSegmentLength = MyGroup.pRouteLine.Length;
                }
                else if (MyGroup.GTYPE == Globals.GroupType.SlopeGroup)
                {
                    dMeasureSegmentLength = MyGroup.pRouteLine.Length3D;
                }

                // Passed down as bHook and then as bHooksOk. Validate receives it in
                // MakeTileBackwards' re-checks: true accepts one or more route crossings per end
                // edge, false demands exactly one.
                bool bIgnoreHooks = MyGroup.bIgnoreHooks;

                // if startfromdistance isn't greater than 0, then create a new observable collection
                if (dStartFromDistance == 0)
                {
                    // Replacing the collection drops the tiles of any earlier run. A non-zero
                    // start keeps them, so new tiles are appended after the existing ones.
                    MyGroup.pTiles = new ObservableCollection<Tile>();
                }

                bool bRedraw = bDraw;

                // lScale divides ground lengths to give page lengths for the margins below. With
                // iScale 1200 and inches, lScale is 100, so a 2500-unit segment measures 25 page
                // units. Centimeters use 100, and any other unit falls back to 12 with bUseFeet
                // set.
                double dScaleRatio = 12.0;
                double lScale = iScale / 12.0;
                if (MyGroup.Unit == LinearUnit.Inches)
                {
                    dScaleRatio = 12.0;
                    lScale = iScale / 12.0;
                    bUseFeet = false;
                }
                else if (MyGroup.Unit == LinearUnit.Centimeters)
                {
                    dScaleRatio = 100.0;
                    lScale = iScale / 100.0;
                    bUseFeet = true;
                }
                else
                {
                    dScaleRatio = 12.0;
                    lScale = iScale / 12.0;
                    bUseFeet = true;
                }

                // Half of the height from GetLineHeight. CreatePolygonWithCorridor offsets the
                // tile midline by this amount to each side, so a tile is twice this tall, and
                // corridors wider than that are rejected.
                double dHeightMargin = GetLineHeight(iScale, MyGroup.dDataFrameHeight, dScaleRatio) * 0.5;

                // Page numbers restart at 1 on every call, including runs that append from a
                // non-zero start.
                var iPage = 1;

                // The caller's value is replaced by the group setting here, and it is read again
                // after the route checks.
                dLinearUnitsPerSheet = MyGroup.LinearUnitsPerSheet;

                // Both routes must exist, be non-empty and have non-zero length. Each failure
                // shows a message box, clears MyGroup and returns. By then pTiles may already have
                // been replaced above when the start was 0.
                if ((MyGroup.pRouteLine == null) | (MyGroup.pRouteEquation == null))
                {
                    System.Windows.MessageBox.Show("Error - The Route is Not Set. ", "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                    MyGroup = null;
                    return;
                }

                if ((MyGroup.pRouteLine.IsEmpty) | (MyGroup.pRouteEquation.IsEmpty))
                {
                    System.Windows.MessageBox.Show("Error - The Route Geometry is Empty,", "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                    MyGroup = null;
                    return;
                }

                if ((MyGroup.pRouteLine.Length == 0) | (MyGroup.pRouteEquation.Length == 0))
                {
                    System.Windows.MessageBox.Show("Error - The Route Length is 0.", "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                    MyGroup = null;
                    return;
                }

                dLinearUnitsPerSheet = MyGroup.LinearUnitsPerSheet;

                // Logging is best effort. A null SurfaceList makes the Count call throw, and the
                // empty catch lets generation go on without that line.
                try
                {
                    wndTrackProgress wnd = Globals.ProgressBox;
                    wnd.WriteLine($"Began generating tiles. Scale: {MyGroup.GroupScale.ToString()}. Linear Units per Sheet: {dLinearUnitsPerSheet.ToString()}. Resize Increment: {MyGroup.ResizeIncrement.ToString()}.");
                    Globals.ProgressBox.WriteLine("Surfaces: " + this.SurfaceList.Count.ToString() + ".");
                }
                catch (Exception)
                {
                }

                // Running station, shared with ConstructTileByLength by reference. Each call moves
                // it to the end of the tile it built, and that end becomes the next tile's start.
                double dStationDISTANCE = dStartFromDistance;
                do
                {
                    // Create tile by length
                    try
                    {
                        // Start of this tile. It is kept because dStationDISTANCE is overwritten
                        // during construction, and the whole-count split below needs both values.
                        double dStartDISTANCE = dStationDISTANCE;

                        Tile pTile = new Tile();

                        pTile.iPage = iPage;

                        // Filled by reference. pPolylineDISTANCE is the route piece the tile
                        // covers, chosen by group type; the other three are the horizontal, slope
                        // and equation sub-curves.
                        Polyline pPolylineDISTANCE = null;

                        Polyline hPolylineDISTANCE = null;

                        Polyline sPolylineDISTANCE = null;

                        Polyline ePolylineDISTANCE = null;

                        // A non-null polygon means pTile already has its polygon, six stations and
                        // midline end points. Null ends the run below.
                        if (ConstructTileByLength(ref pTile, dStartDISTANCE, ref dStationDISTANCE, dHeightMargin, dBufferDistance, bRedraw, cps, bIgnoreHooks, dMeasureSegmentLength, ref pPolylineDISTANCE, ref hPolylineDISTANCE, ref sPolylineDISTANCE, ref ePolylineDISTANCE) != null)
                        {
                            // The page label is the same number as text, and lScale on the tile
                            // stores the scale passed in.
                            pTile.iPageNumber = iPage.ToString();
                            pTile.lScale = iScale;

                            try
                            {
                                // The segment joins the two midline end points, so its angle is
                                // the sheet's rotation, converted to degrees and rounded to two
                                // places. For example, an angle of π/6 gives 30.
                                LineSegment pLineSegment = LineBuilderEx.CreateLineSegment(pTile.CoordsLeft, pTile.CoordsRight, MyGroup.pRouteLine.SpatialReference);

                                // tile map rotation angle
                                pTile.dRotationAngle = Math.Round(RadiansToDegrees(pLineSegment.Angle), 2);

                                // match line width
                                double dMatchLineLength = (Conversion.Val((pLineSegment.Length / lScale)));
                                // The midline length is turned into page units by lScale, and half
                                // the leftover EnvMap width goes to each side. With width 30, a
                                // 2500-unit midline and lScale 100: (30 - 25) / 2 = 2.5.
                                double dMatchLineWidth = ((MyGroup.EnvMap.Width - dMatchLineLength) * 0.5);
                                pTile.dMatchLineWidth = Math.Round(dMatchLineWidth, 5);

                                //Calculate EngineerMatchLine
                                double dEngineerMatchLength = (Conversion.Val((pTile.dEndStation - pTile.dBeginStation) / lScale));
                                // Same margin, but taken from the station span instead of the
                                // drawn length and measured against the data frame width. The two
                                // widths differ whenever the station span and the midline length
                                // differ.
                                double dEngineerMatchLineWidth = Math.Round((MyGroup.dDataFrameWidth - dEngineerMatchLength) * 0.5, 2);
                                pTile.dEngineerMatchLineWidth = Math.Round(dEngineerMatchLineWidth, 5);
                            }
                            catch (Exception ex)
                            {
                                // A failure here clears MyGroup and stops the whole run, unlike
                                // the optional steps further down.
                                Globals.ProgressBox.WriteLine("Could not retrieve Layout units:  " + ex.Message);
                                MyGroup = null;
                                return;
                            }

                            try
                            {
                                // With no surface list, the Z fields are zeroed. With a list, a
                                // true lookup result stores min, max and their difference, while
                                // false zeroes min and max only. An exception stores whatever the
                                // ref variables held at that moment, which is 0 unless the lookup
                                // had already written them.
                                if (SurfaceList != null)
                                {
                                    double dMinimumZ = 0.0;
                                    double dMaximumZ = 0.0;

                                    try
                                    {
                                        if (GetMinMaxZfromMultipleSurfacesInTile(SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).Where(y => y.DrawInProfile).ToList(), pTile, ref dMinimumZ, ref dMaximumZ))
                                        {
                                            pTile.dMaximumZ = dMaximumZ;
                                            pTile.dMinimumZ = dMinimumZ;
                                            pTile.dElevationRange = pTile.dMaximumZ - pTile.dMinimumZ;
                                        }
                                        else
                                        {
                                            pTile.dMinimumZ = 0.0;
                                            pTile.dMaximumZ = 0.0;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        pTile.dMaximumZ = dMaximumZ;
                                        pTile.dMinimumZ = dMinimumZ;
                                        pTile.dElevationRange = pTile.dMaximumZ - pTile.dMinimumZ;
                                    }
                                }
                                else
                                {
                                    pTile.dMinimumZ = 0.0;
                                    pTile.dMaximumZ = 0.0;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Elevation errors outside the lookup itself clear MyGroup and
                                // stop the run.
                                Globals.ProgressBox.WriteLine($"Error getting elevation data for tile {pTile.iPage}:  {ex.Message}");
                                MyGroup = null;
                                return;
                            }

                            try
                            {
                                // Splits start and end distance into a truncated whole count and a
                                // truncated remainder. With divisor 5280, 12345.6 gives 2 and
                                // 1785, since 12345.6 - 10560 = 1785.6. With divisor 1000, it
                                // gives 12 and 345.
                                if (bReturnMilePostData)
                                {
                                    if (bUseFeet)
                                    {
                                        pTile.iBeginMP = (int)Conversion.Fix(dStartDISTANCE / 1000.0);
                                        pTile.dBeginPlusFootage = (int)Conversion.Fix(dStartDISTANCE % 1000.0);
                                        pTile.iEndMP = (int)Conversion.Fix(dStationDISTANCE / 1000.0);
                                        pTile.dEndPlusFootage = (int)Conversion.Fix(dStationDISTANCE % 1000.0);
                                    }
                                    else
                                    {
                                        pTile.iBeginMP = (int)Conversion.Fix(dStartDISTANCE / 5280.0);
                                        pTile.dBeginPlusFootage = (int)Conversion.Fix(dStartDISTANCE % 5280.0);
                                        pTile.iEndMP = (int)Conversion.Fix(dStationDISTANCE / 5280.0);
                                        pTile.dEndPlusFootage = (int)Conversion.Fix(dStationDISTANCE % 5280.0);
                                    }
                                }
                                //else don't get mile post data
                                else
                                {
                                    // Without that split, int.MinValue counts and negative
                                    // remainders already on the tile are replaced with 0.
                                    if (pTile.iBeginMP == int.MinValue)
                                    {
                                        pTile.iBeginMP = 0;
                                    }
                                    if (pTile.iEndMP == int.MinValue)
                                    {
                                        pTile.iEndMP = 0;
                                    }
                                    if (pTile.dBeginPlusFootage < 0)
                                    {
                                        pTile.dBeginPlusFootage = 0;
                                    }
                                    if (pTile.dEndPlusFootage < 0)
                                    {
                                        pTile.dEndPlusFootage = 0;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Failures here are logged, and the tile is still added.
                                Globals.ProgressBox.WriteLine("Could not get mile post / plus distance: " + ex.Message + ".  " + ex.StackTrace);
                            }

                            try
                            {
                                // NearestPoint of the tile's own first and last vertex returns the
                                // index of the segment at each end. Entry and exit angles are the
                                // rotation minus that segment's direction: a rotation of 45 with a
                                // 30 degree first segment gives an entry angle of 15.
                                ProximityResult pBeginProximityResult = GeometryEngine.Instance.NearestPoint(pPolylineDISTANCE, pPolylineDISTANCE.Points[0]);
                                ProximityResult pEndProximityResult = GeometryEngine.Instance.NearestPoint(pPolylineDISTANCE, pPolylineDISTANCE.Points[pPolylineDISTANCE.PointCount - 1]);

                                LineSegment pLSBegin = GetSegmentFromPolyline(pPolylineDISTANCE, pPolylineDISTANCE, (int)pBeginProximityResult.SegmentIndex);
                                LineSegment pLSEnd = GetSegmentFromPolyline(pPolylineDISTANCE, pPolylineDISTANCE, (int)pEndProximityResult.SegmentIndex);

                                pTile.EntryAngle = pTile.dRotationAngle - Math.Round(RadiansToDegrees(pLSBegin.Angle), 2);
                                pTile.ExitAngle = pTile.dRotationAngle - Math.Round(RadiansToDegrees(pLSEnd.Angle), 2);
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Could not get entry/exit angles: " + ex.Message + ".  " + ex.StackTrace);
                            }

                            // The tile is added even if the mile-post or angle steps failed. Only
                            // geometry, layout and elevation failures stop the run.
                            MyGroup.pTiles.Add(pTile);
                            Globals.ProgressBox.WriteLine($"Added Tile {pTile.iPage}. Beg H Sta {pTile.dBeginStation}. End H Sta {pTile.dEndStation}. Beg S Sta {pTile.dBeginSlopeStation}.  End S Sta {pTile.dEndSlopeStation}.  Beg E Sta {pTile.dBeginEquationStation}.  End E Sta {pTile.dEndEquationStation}");
                        }
                        else
                        {
                            // Breaking rather than returning means the completion line below is
                            // still written, although MyGroup is now null.
                            Globals.ProgressBox.WriteLine("Could not generate a tile.  An error occured making the polygon.");
                            MyGroup = null;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Windows.MessageBox.Show("Error Generating Tile: " + ex.Message, "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                        Globals.ProgressBox.WriteLine("Error Generating Sheet Group:  " + ex.Message);
                        MyGroup = null;
                        return;
                    }

                    // Check the tool's cancellation status
                    if (cps.CancellationTokenSource.IsCancellationRequested)
                    {
                        MyGroup = null;
                        return;
                    }

                    GC.Collect();

                    // The loop condition compares values rounded to two decimals. A station of
                    // 999.996 against an end of 1000 therefore counts as finished, because both
                    // round to 1000.00.
                    iPage += 1;
                } while (
                    Math.Round(dStationDISTANCE, 2) < Math.Round(dMeasureSegmentLength, 2)
                );

                Globals.ProgressBox.WriteLine("Completed generated tiles.");
            }
            catch (Exception e)
            {
                // Errors outside the inner blocks end here with a dialog. One example is a null
                // cps, which throws at the cancellation check.
                ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Error generating tiles: " + e.Message);
            }
        }

        /// <summary>
        /// Finds the longest acceptable span for one tile starting at dStartDISTANCE, then stores
        /// its polygon, midline end points and six stations on pTile. dCurrentDISTANCE comes back
        /// as the tile's end measure, and the four polylines come back from MakeTileBackwards.
        /// Returns the rebuilt polygon, or null on failure or cancellation.
        /// </summary>
        private Polygon ConstructTileByLength(ref Tile pTile, double dStartDISTANCE, ref double dCurrentDISTANCE,
            double dTileHeight, double dBufferDistance,
            bool bDraw, CancelableProgressorSource prg,
            bool bHook, double LastM, ref Polyline pPolylineDISTANCE,
            ref Polyline hPolylineDISTANCE,
            ref Polyline sPolylineDISTANCE,
            ref Polyline ePolylineDISTANCE)
        {
            try
            {
                Polygon pPolygon = null;

                bool bHookOk = false;
                bool bCorridorOk = false;
                bool bResizeBuffer = false;

                do
                {
                    // Positionally, bHookOk receives MakeTileBackwards' hook result and
                    // bResizeBuffer its corridor result. A non-null polygon only comes back after
                    // one of them is set, so this loop ends after one pass. bCorridorOk is never
                    // assigned here, so the second half of the condition repeats the hook test.
                    pPolygon = MakeTileBackwards(dStartDISTANCE, ref dCurrentDISTANCE, dTileHeight, dBufferDistance, prg, ref bHookOk, ref bResizeBuffer, bDraw, ref pPolylineDISTANCE, ref hPolylineDISTANCE, ref sPolylineDISTANCE, ref ePolylineDISTANCE, bHook, LastM);

                    if (pPolygon == null)
                    {
                        return null;
                    }

                    // prg is null when called from ChangeWidth. Otherwise, a cancellation
                    // requested during the search discards the polygon, even if the user chose to
                    // continue at the prompt, because the token stays cancelled.
                    if (prg != null && prg.CancellationTokenSource.IsCancellationRequested)
                    {
                        return null;
                    }
                }
                while (!(bHookOk == true | bResizeBuffer == true) && !(bCorridorOk == true | bHookOk == true));
                if (pPolygon == null)
                {
                    return null;
                }

                try
                {
                    MapPoint pMidLeftPoint = null;
                    MapPoint pMidRightPoint = null;
                    Multipoint pFromPointCollection = null;
                    Multipoint pToPointCollection = null;
                    Multipoint pTopPointCollection = null;
                    Multipoint pBottomPointCollection = null;
                    List<Coordinate2D> pPRRebuiltNew = null;

                    // Normalizes the vertex order and, with bMidPoints true, returns the midpoints
                    // of the two end edges; these become the tile's CoordsLeft and CoordsRight.
                    // The crossing collections it fills are not checked here.
                    Polygon pPolygonNew = RebuildPolygon(pPolygon, pPolylineDISTANCE, ref pFromPointCollection, ref pToPointCollection, ref pTopPointCollection, ref pBottomPointCollection, ref pPRRebuiltNew, ref pMidLeftPoint, ref pMidRightPoint, true, true);

                    if (pPolygonNew == null)
                    {
                        Globals.ProgressBox.WriteLine("Error rebuilding polygon.");
                        return null;
                    }

                    double dBeginSTATION = 0.0;
                    double dEndSTATION = 0.0;
                    double dBeginSlopeSTATION = 0.0;
                    double dEndSlopeSTATION = 0.0;
                    double dBeginEqSTATION = 0.0;
                    double dEndEqSTATION = 0.0;
                    // Stations are measured at the ends of the tile's route piece. A slope
                    // alignment with a slope group uses pPolylineDISTANCE, the slope piece; the
                    // other handled combinations use the horizontal piece. Equation groups on a
                    // horizontal alignment take all three value pairs from pRouteEquation. Any
                    // other combination leaves all six at 0.
                    if (MyGroup.ATYPE == Globals.AlignmentType.Slope)
                    {
                        if (MyGroup.GTYPE == Globals.GroupType.SlopeGroup)
                        {
                            dBeginSTATION = GetMeasureAtPoint(pPolylineDISTANCE.Points[0], MyGroup.pRouteHorizontal);
                            dEndSTATION = GetMeasureAtPoint(pPolylineDISTANCE.Points[pPolylineDISTANCE.PointCount - 1], MyGroup.pRouteHorizontal);

                            dBeginSlopeSTATION = GetMeasureAtPoint(pPolylineDISTANCE.Points[0], MyGroup.pRouteSlope);
                            dEndSlopeSTATION = GetMeasureAtPoint(pPolylineDISTANCE.Points[pPolylineDISTANCE.PointCount - 1], MyGroup.pRouteSlope);

                            dBeginEqSTATION = GetMeasureAtPoint(pPolylineDISTANCE.Points[0], MyGroup.pRouteEquation);
                            dEndEqSTATION = GetMeasureAtPoint(pPolylineDISTANCE.Points[pPolylineDISTANCE.PointCount - 1], MyGroup.pRouteEquation);
                        }
                        else if (MyGroup.GTYPE == Globals.GroupType.Horizontal)
                        {
                            dBeginSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteHorizontal);
                            dEndSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteHorizontal);

                            dBeginSlopeSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteSlope);
                            dEndSlopeSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteSlope);

                            dBeginEqSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteEquation);
                            dEndEqSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteEquation);
                        }
                    }
                    else if (MyGroup.ATYPE == Globals.AlignmentType.Horizontal)
                    {
                        if (MyGroup.GTYPE == Globals.GroupType.Horizontal)
                        {
                            dBeginSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteHorizontal);
                            dEndSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteHorizontal);

                            dBeginSlopeSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteSlope);
                            dEndSlopeSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteSlope);

                            dBeginEqSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteEquation);
                            dEndEqSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteEquation);
                        }
                        else if (MyGroup.GTYPE == Globals.GroupType.EquationGroup)
                        {
                            dBeginSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteEquation);
                            dEndSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteEquation);

                            dBeginSlopeSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteEquation);
                            dEndSlopeSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteEquation);

                            dBeginEqSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[0], MyGroup.pRouteEquation);
                            dEndEqSTATION = GetMeasureAtPoint(hPolylineDISTANCE.Points[hPolylineDISTANCE.PointCount - 1], MyGroup.pRouteEquation);
                        }
                    }

                    pTile.dBeginStation = dBeginSTATION;
                    pTile.dEndStation = dEndSTATION;
                    pTile.dBeginSlopeStation = dBeginSlopeSTATION;
                    pTile.dEndSlopeStation = dEndSlopeSTATION;
                    pTile.dBeginEquationStation = dBeginEqSTATION;
                    pTile.dEndEquationStation = dEndEqSTATION;

                    // If RebuildPolygon could not set the midpoints, reading Coordinate2D throws,
                    // the catch below reports the failure, and the method returns null.
                    pTile.pPolygon = pPolygonNew;
                    pTile.CoordsLeft = pMidLeftPoint.Coordinate2D;
                    pTile.CoordsRight = pMidRightPoint.Coordinate2D;

                    return pPolygonNew;
                }
                catch (Exception ex)
                {
                    // Empty-geometry errors get a short log line. Anything else is logged with the
                    // AID and the next tile number (count + 1) and shown in a message box.
                    if (ex.Message.ToString().ToLower().Contains("empty geometry"))
                    {
                        Globals.ProgressBox.WriteLine($"The tile for page {pTile.iPage} could not be generated.");
                    }
                    else
                    {
                        Globals.ProgressBox.WriteLine("Error making tile for AID " + MyGroup.AID.ToString() + ", Tile number " + (MyGroup.pTiles.Count + 1).ToString() + ": " + ex.Message);
                        System.Windows.MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Searches for the longest span starting at dStartDISTANCE that yields a valid tile. It
        /// first tries buffered corridors at one sheet length, shrinking by ResizeIncrement. When
        /// those run out, it switches to unbuffered hook rectangles from one sheet length again,
        /// shrinking by whole increments and then by tenths. Returns the tile polygon with
        /// dCurrentDISTANCE at its end, or null when the search, the equation sub-curve or the
        /// user's cancel ends it.
        /// </summary>
        public Polygon MakeTileBackwards(double dStartDISTANCE, ref double dCurrentDISTANCE, double dTileHeight,
            double dBufferDistance, CancelableProgressorSource cps, ref bool bHookValid, ref bool bCorridorValid,
            bool bMonitorDrawing, ref Polyline pPolylineDISTANCE, ref Polyline hPolylineDISTANCE, ref Polyline sPolylineDISTANCE,
            ref Polyline ePolylineDISTANCE, bool bHooksOk, double LastM)
        {
            // Marks that the switch to hook mode has happened. The second time whole increments
            // run out, the search therefore moves to tenth-sized steps instead of switching again.
            bool bCancelBufferDistanceCalled = false;
            int iResize = 0;
            bool bTryingResizeBackwards = false;
            // Current span length, starting at one full sheet.
            double dTempResizeOfResize = MyGroup.LinearUnitsPerSheet;

            //working polygon
            Polygon pPolygon = null;
            Polygon pHookPolygon = null;
            Polygon pCorridorPolygon = null;

            // Passed into CreatePolygonWithCorridor's bHooksOk slot, so the Validate calls there
            // always allow one or more crossings on each end edge.
            bool bRequireAnother = true;

            try
            {
                do
                {
                    pHookPolygon = null;
                    pCorridorPolygon = null;

                    // The candidate end is start plus the current span, clamped to LastM. Near the
                    // route's end, the clamp makes several spans give the same piece until the
                    // span drops below what remains.
                    dCurrentDISTANCE = dStartDISTANCE + dTempResizeOfResize;
                    if (dCurrentDISTANCE >= LastM)
                    {
                        dCurrentDISTANCE = LastM;
                    }
                    // Both sub-curves are cut by M between the start and the candidate end.
                    hPolylineDISTANCE = GeometryEngine.Instance.GetSubCurveBetweenMs(MyGroup.pRouteHorizontal, dStartDISTANCE, dCurrentDISTANCE);
                    sPolylineDISTANCE = GeometryEngine.Instance.GetSubCurveBetweenMs(MyGroup.pRouteSlope, dStartDISTANCE, dCurrentDISTANCE);

                    // The piece the tile must cover depends on the group type. For an equation
                    // group on a horizontal alignment, an empty or zero-length equation piece ends
                    // the search with null.
                    if (MyGroup.GTYPE == Globals.GroupType.Horizontal)
                    {
                        pPolylineDISTANCE = hPolylineDISTANCE;
                    }
                    else if (MyGroup.GTYPE == Globals.GroupType.SlopeGroup)
                    {
                        pPolylineDISTANCE = sPolylineDISTANCE;
                    }
                    else if (MyGroup.GTYPE == Globals.GroupType.EquationGroup && (int)MyGroup.ATYPE == (int)Globals.AlignmentType.Horizontal)
                    {
                        try
                        {
                            ePolylineDISTANCE = GeometryEngine.Instance.GetSubCurveBetweenMs(MyGroup.pRouteEquation, dStartDISTANCE, dCurrentDISTANCE);

                            if (ePolylineDISTANCE.IsEmpty == true)
                            {
                                return null;
                            }
                            if (ePolylineDISTANCE.Length <= 0)
                            {
                                return null;
                            }
                            pPolylineDISTANCE = ePolylineDISTANCE;
                        }
                        catch (Exception)
                        {
                            // If cutting the equation piece throws, the message is logged, and the
                            // search goes on with pPolylineDISTANCE holding whatever it held
                            // before.
                            Globals.ProgressBox.WriteLine($"Could not build EQ Sta tile for AID: {MyGroup.AID}, PIPELINEID: {MyGroup.PIPELINEID}.  Please check the centerline geometry / M values near measure: {dStartDISTANCE} to {dCurrentDISTANCE}.");
                        }
                    }

                    // While bTryingResizeBackwards is false, this asks for a buffered corridor;
                    // after the switch, it asks for an unbuffered hook rectangle. Positionally,
                    // bHooksOk lands in the callee's bDraw slot and bRequireAnother in its
                    // bHooksOk slot.
                    pPolygon = CreatePolygonWithCorridor(pPolylineDISTANCE, dTileHeight, ref bTryingResizeBackwards, dBufferDistance, ref pHookPolygon, ref pCorridorPolygon, bHooksOk, bRequireAnother);

                    if (pPolygon != null)
                    {
                        // The corridor and hook shapes handed back are checked again against the
                        // span's piece, and the first that passes ends the search with pPolygon.
                        // Validate treats From and To alike, so their swapped order in the hook
                        // check makes no difference.
                        if (pCorridorPolygon != null)
                        {
                            Multipoint pFromPointCollection = null;
                            Multipoint pToPointCollection = null;
                            Multipoint pTopPointCollection = null;
                            Multipoint pBottomPointCollection = null;
                            List<Coordinate2D> pPRRebuilt = null;
                            MapPoint pMidLeftPoint = null;
                            MapPoint pMidRightPoint = null;

                            pCorridorPolygon = RebuildPolygon(pCorridorPolygon, pPolylineDISTANCE, ref pTopPointCollection, ref pBottomPointCollection, ref pFromPointCollection, ref pToPointCollection, ref pPRRebuilt, ref pMidLeftPoint, ref pMidRightPoint, bMonitorDrawing, false);

                            bCorridorValid = Validate(pFromPointCollection, pToPointCollection, pTopPointCollection, pBottomPointCollection, bHooksOk);

                            if (bCorridorValid == true)
                            {
                                GC.Collect();
                                break;
                            }
                        }

                        if (pHookPolygon != null)
                        {
                            Multipoint pFromPointCollection = null;
                            Multipoint pToPointCollection = null;
                            Multipoint pTopPointCollection = null;
                            Multipoint pBottomPointCollection = null;
                            List<Coordinate2D> pPrRebuilt = null;
                            MapPoint pMidLeftPoint = null;
                            MapPoint pMidRightPoint = null;

                            pHookPolygon = RebuildPolygon(pHookPolygon, pPolylineDISTANCE, ref pTopPointCollection, ref pBottomPointCollection, ref pFromPointCollection, ref pToPointCollection, ref pPrRebuilt, ref pMidLeftPoint, ref pMidRightPoint, bMonitorDrawing, false);

                            bHookValid = Validate(pToPointCollection, pFromPointCollection, pTopPointCollection, pBottomPointCollection, bHooksOk);

                            if (bHookValid == true)
                            {
                                GC.Collect();
                                break;
                            }
                        }
                    }

                    // Shrink schedule, traced for a 1050 sheet and a 100 increment. Buffered spans
                    // run 1050, 950 … 50. Hook mode then runs from 1050 down to 50 again, then 40,
                    // 30, 20 and 10, after which null is returned.
                    if (dTempResizeOfResize >= MyGroup.ResizeIncrement)
                    {
                        dTempResizeOfResize = dTempResizeOfResize - MyGroup.ResizeIncrement;
                    }
                    else if (bCancelBufferDistanceCalled == false)
                    {
                        bCancelBufferDistanceCalled = true;
                        dTempResizeOfResize = MyGroup.LinearUnitsPerSheet;
                        bTryingResizeBackwards = true;
                    }
                    else
                    {
                        if (dTempResizeOfResize <= MyGroup.ResizeIncrement * 0.1)
                        {
                            GC.Collect();
                            return null;
                        }
                        dTempResizeOfResize = dTempResizeOfResize - (MyGroup.ResizeIncrement * 0.1);
                    }

                    // Every tenth attempt updates the progress value to the candidate end. If
                    // cancellation was requested, it asks whether to stop: Yes returns null, and
                    // any other answer continues the search with the token still cancelled.
                    if (iResize % 10 == 0 && cps != null)
                    {
                        cps.Value = (uint)Math.Round(dCurrentDISTANCE);

                        if (cps.CancellationTokenSource.IsCancellationRequested)
                        {
                            if (ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show("Would you like to cancel creating tiles for all alignments?", "Lightning Multi-Line", MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                return null;
                            }
                        }
                    }

                    iResize++;
                } while (
                    !(bHookValid)
                );

                // Reached after one of the re-checks passed. pPolygon is the tile rectangle
                // returned by CreatePolygonWithCorridor.
                GC.Collect();
                return pPolygon;
            }
            catch (Exception)
            {
                // Any exception is logged with the start measure and returns null, and the caller
                // then gets no tile.
                Globals.ProgressBox.WriteLine($"Could not build tile for AID: {MyGroup.AID}, PIPELINEID: {MyGroup.PIPELINEID}.  Please check the geometry near measure: {dStartDISTANCE}.");
                GC.Collect();
                return null;
            }
        }

        /// <summary>
        /// Builds a rectangle around a route piece and returns the tile polygon, or null. With
        /// bCancelBufferDistance false, it tries a corridor widened by dBufferDistance on each side
        /// and exposes it through pCorridorPolygon. With it true, it tries the tighter hook shape
        /// through pHookPolygon. Either shape must be no wider than 2 × dHeight and pass Validate;
        /// the tile is then a rectangle of height 2 × dHeight around the line joining the shape's
        /// end-edge midpoints.
        /// </summary>
        public Polygon CreatePolygonWithCorridor(Polyline pPolylineMEASURE, double dHeight, ref bool bCancelBufferDistance,
                double dBufferDistance, ref Polygon pHookPolygon, ref Polygon pCorridorPolygon, bool bDraw, bool bHooksOk,
                double dDistanceOffset = 0)
        {
            // A zero buffer becomes 1, so the buffered corridor is then one unit wider per side
            // than the hook shape.
            if (dBufferDistance == 0.0)
            {
                dBufferDistance = 1.0;
            }

            // Chord from the piece's first vertex to its last; both shapes are built by offsetting
            // this chord.
            Segment startEndLine = LineBuilderEx.CreateLineSegment(pPolylineMEASURE.Points[0],
                pPolylineMEASURE.Points[pPolylineMEASURE.PointCount - 1], MyGroup.pRouteLine.SpatialReference);

            Polyline startEndPolyline = PolylineBuilderEx.CreatePolyline(startEndLine, MyGroup.pRouteLine.SpatialReference);

            MapPoint pObjHookMidLeft = null;
            MapPoint pObjHookMidRight = null;

            // Full tile height, since dHeight is the half height. A shape whose two side offsets
            // add up to more than this cannot fit on the sheet.
            double dBeingCheckedAgainst = dHeight * 2;
            try
            {
                double dDistanceLeft = 0.0;
                double dDistanceRight = 0.0;
                double dDistanceLeftFinal = 0.0;
                double dDistanceRightFinal = 0.0;

                List<double> leftValues = new List<double>();
                List<double> rightValues = new List<double>();

                Polyline pPolylineLeft = null;
                Polyline pPolylineRight = null;

                Polyline pPolylineLeftHook = null;
                Polyline pPolylineRightHook = null;

                Polygon pPolygon = null;

                bool bHookValid = false;
                bool bCorridorValid = false;

                //get distance to extend corridor
                foreach (var pPt in pPolylineMEASURE.Points)
                {
                    ProximityResult pProximityResult = GeometryEngine.Instance.NearestPoint(startEndPolyline, pPt);
                    if (pProximityResult.IsRightSide == true)
                    {
                        leftValues.Add(pProximityResult.Distance);
                    }
                    else
                    {
                        rightValues.Add(pProximityResult.Distance);
                    }
                }

                // Each side reaches 0.1 beyond its farthest vertex, or 0.1 when no vertex lies on
                // that side. Distances of 3.2 and 5.0 on one side give 5.1.
                if (leftValues.Count > 0)
                {
                    dDistanceLeft = leftValues.Max() + 0.1;
                }
                else
                {
                    dDistanceLeft = 0.1;
                }

                if (rightValues.Count > 0)
                {
                    dDistanceRight = rightValues.Max() + 0.1;
                }
                else
                {
                    dDistanceRight = 0.1;
                }

                if (!bCancelBufferDistance)
                {
                    // Adds the buffer to both sides. With sides of 5.1 and 0.1 and a buffer of 1,
                    // the corridor is 6.1 + 1.1 = 7.2 wide, which passes the width test only if
                    // dHeight is at least 3.6.
                    dDistanceLeftFinal = dDistanceLeft + dBufferDistance;
                    dDistanceRightFinal = dDistanceRight + dBufferDistance;

                    pPolylineLeft = (Polyline)GeometryEngine.Instance.Offset(startEndPolyline, dDistanceLeftFinal, OffsetType.Round, 0);
                    pPolylineRight = (Polyline)GeometryEngine.Instance.Offset(startEndPolyline, dDistanceRightFinal * -1, OffsetType.Round, 0);

                    //X1 - X2 + X4 - X3
                    List<MapPoint> polygonMapPointCollection = new List<MapPoint>() { pPolylineLeft.Points[0], pPolylineLeft.Points[pPolylineLeft.PointCount - 1], pPolylineRight.Points[pPolylineRight.PointCount - 1], pPolylineRight.Points[0] };

                    // Corners run from the start to the end of the positive-offset line, then from
                    // the end back to the start of the negative-offset line, giving a ring whose
                    // sides do not cross.
                    pCorridorPolygon = PolygonBuilderEx.CreatePolygon(polygonMapPointCollection, MyGroup.pRouteLine.SpatialReference);

                    // Corridors that are too wide are rejected without running Validate.
                    if ((dDistanceRightFinal + dDistanceLeftFinal) > dBeingCheckedAgainst)
                    {
                        bCorridorValid = false;
                    }
                    else
                    {
                        Multipoint pFromPointCollection = null;
                        Multipoint pToPointCollection = null;
                        Multipoint pTopPointCollection = null;
                        Multipoint pBottomPointCollection = null;
                        List<Coordinate2D> pPoints = null;

                        // With bMidPoints true, this also returns the midpoints of the two end
                        // edges in pObjHookMidLeft and pObjHookMidRight, which define the tile
                        // midline.
                        pCorridorPolygon = RebuildPolygon(pCorridorPolygon, pPolylineMEASURE, ref pTopPointCollection, ref pBottomPointCollection, ref pFromPointCollection, ref pToPointCollection, ref pPoints, ref pObjHookMidLeft, ref pObjHookMidRight, bDraw, true);
                        bCorridorValid = Validate(pFromPointCollection, pToPointCollection, pTopPointCollection, pBottomPointCollection, bHooksOk);
                    }

                    // The tile reuses the shape's end-edge midpoints, so its ends sit where the
                    // corridor's did, but its height is exactly 2 × dHeight instead of the
                    // corridor's width.
                    if (bCorridorValid == true)
                    {
                        Polyline pMidLine = PolylineBuilderEx.CreatePolyline(new List<MapPoint>() { pObjHookMidLeft, pObjHookMidRight }, MyGroup.pRouteLine.SpatialReference);
                        Polyline pTopLine = (Polyline)GeometryEngine.Instance.Offset(pMidLine, dHeight, OffsetType.Round, 0);
                        Polyline pBottomLine = (Polyline)GeometryEngine.Instance.Offset(pMidLine, dHeight * -1, OffsetType.Round, 0);

                        Polygon pTilePolygon = PolygonBuilderEx.CreatePolygon(new List<MapPoint>() { pTopLine.Points[0], pTopLine.Points[pTopLine.PointCount - 1], pBottomLine.Points[pBottomLine.PointCount - 1], pBottomLine.Points[0] }, MyGroup.pRouteLine.SpatialReference);

                        Multipoint pTopPointCollection = null;
                        Multipoint pBottomPointCollection = null;
                        Multipoint pFromPointCollection = null;
                        Multipoint pToPointCollection = null;
                        List<Coordinate2D> pPoints = null;
                        MapPoint pTempMapPointLeft = null;
                        MapPoint pTempMapPointRight = null;

                        pPolygon = RebuildPolygon(pTilePolygon, pPolylineMEASURE, ref pTopPointCollection, ref pBottomPointCollection, ref pFromPointCollection, ref pToPointCollection, ref pPoints, ref pTempMapPointLeft, ref pTempMapPointRight, bDraw, false);

                        return pPolygon;
                    }
                    else
                    {
                        // In buffered mode, a failed corridor returns null straight away. The hook
                        // shape is only tried in a later call with bCancelBufferDistance true.
                        return null;
                    }
                }

                // Reached only in hook mode, where bCorridorValid is still false.
                if (bCorridorValid == false)
                {
                    pCorridorPolygon = null;

                    Polyline myLineSegment = PolylineBuilderEx.CreatePolyline(new List<MapPoint>() { startEndLine.StartPoint, startEndLine.EndPoint }, MyGroup.pRouteLine.SpatialReference);

                    // Hook shape: the same chord offsets without the buffer, so it is the tightest
                    // such rectangle that holds every vertex plus 0.1.
                    pPolylineLeftHook = (Polyline)GeometryEngine.Instance.Offset(myLineSegment, dDistanceLeft, OffsetType.Round, 0);
                    pPolylineRightHook = (Polyline)GeometryEngine.Instance.Offset(myLineSegment, dDistanceRight * -1, OffsetType.Round, 0);

                    List<MapPoint> hookMapPointCollection = new List<MapPoint>();
                    hookMapPointCollection.Add(pPolylineLeftHook.Points[0]);
                    hookMapPointCollection.Add(pPolylineLeftHook.Points[pPolylineLeftHook.PointCount - 1]);
                    hookMapPointCollection.Add(pPolylineRightHook.Points[pPolylineRightHook.PointCount - 1]);
                    hookMapPointCollection.Add(pPolylineRightHook.Points[0]);

                    pHookPolygon = PolygonBuilderEx.CreatePolygon(hookMapPointCollection, MyGroup.pRouteLine.SpatialReference);

                    // The width test and validation mirror the corridor branch. RebuildPolygon's
                    // From and To outputs are swapped here, which Validate does not distinguish.
                    if ((dDistanceRight + dDistanceLeft) > dBeingCheckedAgainst)
                    {
                        bHookValid = false;
                    }
                    else
                    {
                        Multipoint pFromPointCollection = null;
                        Multipoint pToPointCollection = null;
                        Multipoint pTopPointCollection = null;
                        Multipoint pBottomPointCollection = null;
                        List<Coordinate2D> pPoints = null;

                        pHookPolygon = RebuildPolygon(pHookPolygon, pPolylineMEASURE, ref pTopPointCollection, ref pBottomPointCollection, ref pToPointCollection, ref pFromPointCollection, ref pPoints, ref pObjHookMidLeft, ref pObjHookMidRight, bDraw, true);
                        bHookValid = Validate(pToPointCollection, pFromPointCollection, pTopPointCollection, pBottomPointCollection, bHooksOk);
                    }

                    if (bHookValid == true)
                    {
                        Polyline pMidLine = PolylineBuilderEx.CreatePolyline(new List<MapPoint>() { pObjHookMidLeft, pObjHookMidRight }, MyGroup.pRouteLine.SpatialReference);
                        Polyline pTopLine = (Polyline)GeometryEngine.Instance.Offset(pMidLine, dHeight, OffsetType.Round, 0);
                        Polyline pBottomLine = (Polyline)GeometryEngine.Instance.Offset(pMidLine, dHeight * -1, OffsetType.Round, 0);

                        Polygon pTilePolygon = PolygonBuilderEx.CreatePolygon(new List<MapPoint>() { pTopLine.Points[0], pTopLine.Points[pTopLine.PointCount - 1], pBottomLine.Points[pBottomLine.PointCount - 1], pBottomLine.Points[0] }, MyGroup.pRouteLine.SpatialReference);

                        Multipoint pTopPointCollection = null;
                        Multipoint pBottomPointCollection = null;
                        Multipoint pFromPointCollection = null;
                        Multipoint pToPointCollection = null;
                        List<Coordinate2D> pPoints = null;
                        MapPoint pTempMapPointLeft = null;
                        MapPoint pTempMapPointRight = null;

                        pPolygon = RebuildPolygon(pTilePolygon, pPolylineMEASURE, ref pTopPointCollection, ref pBottomPointCollection, ref pFromPointCollection, ref pToPointCollection, ref pPoints, ref pTempMapPointLeft, ref pTempMapPointRight, bDraw, false);

                        return pPolygon;
                    }
                    else
                    {
                        // Null tells MakeTileBackwards to shrink the span and try again.
                        Globals.ProgressBox.WriteLine("Could not create tile geometry without corridor buffer.  Will attempt to re-size.");

                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from the offsets or polygon building are logged with the next tile number
                // and return null.
                Globals.ProgressBox.WriteLine("Error making tile for AID " + MyGroup.AID.ToString() + ", Tile number " + (MyGroup.pTiles.Count + 1).ToString() + ": " + e.Message);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Reorders a four-sided polygon so its first edge lies at the start of pPolylineMEASURE
        /// and its third at the end, then reports where the route crosses each edge. The edges
        /// nearest the piece's first and last vertex become From (points 0–1) and To (points 2–3),
        /// with Top (1–2) and Bottom (3–0) between them. Crossings with MyGroup.pRouteLine go into
        /// the four multipoints. With bMidPoints true, the midpoints of From and To go into
        /// pMidFrom and pMidTo. Returns null on any error.
        /// </summary>
        public Polygon RebuildPolygon(Polygon pPolygon, Polyline pPolylineMEASURE, ref Multipoint pTopPointCollection, ref Multipoint pBottomPointCollection, ref Multipoint pFromPointCollection, ref Multipoint pToPointCollection, ref List<Coordinate2D> pPCRebuilt, ref MapPoint pMidFrom, ref MapPoint pMidTo, bool bDraw = false, bool bMidPoints = false)
        {
            try
            {
                int iBegin = -1;
                int iEnd = -1;

                MapPoint pPolylineMEASUREBegin = pPolylineMEASURE.Points[0];
                MapPoint pPolylineMEASUREEnd = pPolylineMEASURE.Points[pPolylineMEASURE.PointCount - 1];

                // NearestPoint on the polygon gives the index of the ring segment closest to each
                // end of the piece; these two segments become the From and To edges.
                ProximityResult pProxResBegin = GeometryEngine.Instance.NearestPoint(pPolygon, pPolylineMEASUREBegin);
                ProximityResult pProxResEnd = GeometryEngine.Instance.NearestPoint(pPolygon, pPolylineMEASUREEnd);

                iBegin = (int)pProxResBegin.SegmentIndex;
                iEnd = (int)pProxResEnd.SegmentIndex;

                // Only the first ring is used. Each chosen segment must be a straight LineSegment,
                // or the cast throws and the method returns null.
                ReadOnlySegmentCollection pSegCol = pPolygon.Parts.FirstOrDefault();

                LineSegment pLineSeg = (LineSegment)pSegCol[iBegin];
                LineSegment pLineSeg1 = (LineSegment)pSegCol[iEnd];

                double dbl = 0;
                double dbl1 = 0;

                try
                {
                    dbl = pPolylineMEASURE.Points[0].Z;
                    dbl1 = pPolylineMEASURE.Points[pPolylineMEASURE.PointCount - 1].Z;
                }
                catch (Exception)
                {
                }

                // Copies both edges as 2D segments in the horizontal route's spatial reference,
                // dropping Z and M.
                Coordinate2D pCoordPt = new Coordinate2D(pLineSeg.StartCoordinate.X, pLineSeg.StartCoordinate.Y);
                Coordinate2D pCoordPt1 = new Coordinate2D(pLineSeg.EndCoordinate.X, pLineSeg.EndCoordinate.Y);

                Coordinate2D pCoordPt2 = new Coordinate2D(pLineSeg1.StartCoordinate.X, pLineSeg1.StartCoordinate.Y);
                Coordinate2D pCoordPt3 = new Coordinate2D(pLineSeg1.EndCoordinate.X, pLineSeg1.EndCoordinate.Y);

                pLineSeg = LineBuilderEx.CreateLineSegment(pCoordPt, pCoordPt1, MyGroup.pRouteHorizontal.SpatialReference);
                pLineSeg1 = LineBuilderEx.CreateLineSegment(pCoordPt2, pCoordPt3, MyGroup.pRouteHorizontal.SpatialReference);

                ArcGIS.Core.Geometry.LeftOrRightSide relationshipFirst;
                ArcGIS.Core.Geometry.LeftOrRightSide relationshipLast;

                double distanceAlongCurve = 0;
                double distanceFromcurve = 0;

                // Only the side results are used: which side of the piece each edge's start point
                // lies on.
                GeometryEngine.Instance.QueryPointAndDistance(pPolylineMEASURE, SegmentExtensionType.NoExtension, pLineSeg.StartPoint, AsRatioOrLength.AsLength, out distanceAlongCurve, out distanceFromcurve, out relationshipFirst);
                GeometryEngine.Instance.QueryPointAndDistance(pPolylineMEASURE, SegmentExtensionType.NoExtension, pLineSeg1.StartPoint, AsRatioOrLength.AsLength, out distanceAlongCurve, out distanceFromcurve, out relationshipLast);

                pPCRebuilt = new List<Coordinate2D>();

                // The four branches come down to relationshipFirst alone. RightSide keeps both
                // edges in their stored direction, and LeftSide reverses both, which fixes which
                // end of each edge comes first in the ring built below.
                if (relationshipFirst == ArcGIS.Core.Geometry.LeftOrRightSide.RightSide & relationshipLast == ArcGIS.Core.Geometry.LeftOrRightSide.RightSide)
                {
                    pPCRebuilt.Add(pLineSeg.StartPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg.EndPoint.Coordinate2D);

                    pPCRebuilt.Add(pLineSeg1.StartPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg1.EndPoint.Coordinate2D);
                }
                else if (relationshipFirst == ArcGIS.Core.Geometry.LeftOrRightSide.LeftSide && relationshipLast == ArcGIS.Core.Geometry.LeftOrRightSide.LeftSide)
                {
                    pPCRebuilt.Add(pLineSeg.EndPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg.StartPoint.Coordinate2D);

                    pPCRebuilt.Add(pLineSeg1.EndPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg1.StartPoint.Coordinate2D);
                }
                else if (relationshipFirst == ArcGIS.Core.Geometry.LeftOrRightSide.LeftSide && relationshipLast == ArcGIS.Core.Geometry.LeftOrRightSide.RightSide)
                {
                    pPCRebuilt.Add(pLineSeg.EndPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg.StartPoint.Coordinate2D);

                    pPCRebuilt.Add(pLineSeg1.EndPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg1.StartPoint.Coordinate2D);
                }
                else if (relationshipFirst == ArcGIS.Core.Geometry.LeftOrRightSide.RightSide && relationshipLast == ArcGIS.Core.Geometry.LeftOrRightSide.LeftSide)
                {
                    pPCRebuilt.Add(pLineSeg.StartPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg.EndPoint.Coordinate2D);

                    pPCRebuilt.Add(pLineSeg1.StartPoint.Coordinate2D);
                    pPCRebuilt.Add(pLineSeg1.EndPoint.Coordinate2D);
                }

                // Built in the active map view's spatial reference, so with no active map view
                // this throws and the method returns null.
                Polygon pPDRebuilt = PolygonBuilderEx.CreatePolygon(pPCRebuilt, MapView.Active.Map.SpatialReference);
                if (pPDRebuilt.Area < 0)
                {
                    GeometryEngine.Instance.ReverseOrientation(pPDRebuilt);
                }

                // Edge polylines: From is points 0–1 and To is points 2–3, at the ends of the
                // piece; Top is points 1–2 and Bottom is points 3–0.
                Polyline pPolylineTo = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { pPCRebuilt[2], pPCRebuilt[3] }, MyGroup.pRouteLine.SpatialReference);
                Polyline pPolylineFrom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { pPCRebuilt[0], pPCRebuilt[1] }, MyGroup.pRouteLine.SpatialReference);
                Polyline pPolylineTop = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { pPCRebuilt[1], pPCRebuilt[2] }, MyGroup.pRouteLine.SpatialReference);
                Polyline pPolylineBottom = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { pPCRebuilt[3], pPCRebuilt[0] }, MyGroup.pRouteLine.SpatialReference);

                // Zero-dimensional intersections with pRouteLine give the crossing points on each
                // edge, which Validate later counts.
                pTopPointCollection = GeometryEngine.Instance.Intersection(MyGroup.pRouteLine, pPolylineTop, GeometryDimensionType.EsriGeometry0Dimension) as Multipoint;
                pBottomPointCollection = GeometryEngine.Instance.Intersection(MyGroup.pRouteLine, pPolylineBottom, GeometryDimensionType.EsriGeometry0Dimension) as Multipoint;
                pFromPointCollection = GeometryEngine.Instance.Intersection(MyGroup.pRouteLine, pPolylineFrom, GeometryDimensionType.EsriGeometry0Dimension) as Multipoint;
                pToPointCollection = GeometryEngine.Instance.Intersection(MyGroup.pRouteLine, pPolylineTo, GeometryDimensionType.EsriGeometry0Dimension) as Multipoint;

                try
                {
                    // Midpoints are taken at ratio 0.5 of the stored From and To segments rather
                    // than of the reordered list; a segment's midpoint is the same either way.
                    if (bMidPoints)
                    {
                        List<Coordinate2D> pLine = new List<Coordinate2D>();
                        List<Coordinate2D> pLine1 = new List<Coordinate2D>();

                        if (pLineSeg != null && pLineSeg1 != null)
                        {
                            pLine.Add(pLineSeg.StartPoint.Coordinate2D);
                            pLine.Add(pLineSeg.EndPoint.Coordinate2D);
                            pLine1.Add(pLineSeg1.StartPoint.Coordinate2D);
                            pLine1.Add(pLineSeg1.EndPoint.Coordinate2D);

                            Polyline pMidPolyline = PolylineBuilderEx.CreatePolyline(pLine, null);
                            Polyline pMidPolyline1 = PolylineBuilderEx.CreatePolyline(pLine1, null);

                            //Create a point in the center of the first segment
                            MapPoint pPoint = GeometryEngine.Instance.QueryPoint(pMidPolyline, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio);
                            Coordinate2D pPt = new Coordinate2D(pPoint.X, pPoint.Y);

                            pMidFrom = pPt.ToMapPoint();

                            //Create a point in the center of the second segment
                            MapPoint pPoint1 =
                                GeometryEngine.Instance.QueryPoint(pMidPolyline1, SegmentExtensionType.NoExtension, 0.5, AsRatioOrLength.AsRatio);
                            Coordinate2D pPt1 = new Coordinate2D(pPoint1.X, pPoint1.Y);

                            pMidTo = pPt1.ToMapPoint();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine("Could not get mid points for tile.  " + ex.Message);
                }

                // For every group type except slope groups, the result is passed through
                // PolygonBuilderEx.CreatePolygon once more before being returned.
                if (MyGroup.GTYPE != Globals.GroupType.SlopeGroup)
                {
                    pPDRebuilt = PolygonBuilderEx.CreatePolygon(pPDRebuilt);
                }

                return pPDRebuilt;
            }

            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Unable to rebuild the polygon: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Accepts a tile shape when the route crosses neither long side (Top, Bottom) and enters
        /// and leaves through the end edges. That means exactly one crossing on From and on To when
        /// bIgnoreHook is false, or one or more each when it is true. From and To are treated
        /// alike, so callers may pass them in either order. A null collection makes PointCount
        /// throw, which returns false. Example: a route entering through From once and leaving
        /// through Top gives a Top count of 1, so false.
        /// </summary>
        public bool Validate(Multipoint pFromPointCollection, Multipoint pToPointCollection, Multipoint pTopPointCollection, Multipoint pBottomPointCollection, bool bIgnoreHook)
        {
            try
            {
                if (bIgnoreHook)
                {
                    if (pTopPointCollection.PointCount == 0 & pBottomPointCollection.PointCount == 0 & pToPointCollection.PointCount >= 1 & pFromPointCollection.PointCount >= 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    if (pTopPointCollection.PointCount == 0 & pBottomPointCollection.PointCount == 0 & pToPointCollection.PointCount == 1 & pFromPointCollection.PointCount == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }

            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the segment at segmentIndex in the first part of polyline, cast to LineSegment.
        /// A null polyline, a negative index, an index past the end and a curve segment all throw
        /// and are caught. Each caught error shows a message box and returns null, so callers
        /// reading Angle then fail inside their own try blocks.
        /// </summary>
        public static LineSegment GetSegmentFromPolyline(Polyline polyline, Polyline pPolylineDISTANCE, int segmentIndex)
        {
            try
            {
                #region Guards
                if (polyline == null)
                {
                    throw new ArgumentNullException(nameof(polyline));
                }

                if (segmentIndex < 0)
                {
                    throw new ArgumentOutOfRangeException($"Indexes must be >= 0.");
                }
                #endregion

                var resultPolyline = new PolylineBuilderEx(polyline).ToGeometry();
                // Parts[0] is the first part, and the index is counted within it.
                var returnSegment = ((ArcGIS.Core.Geometry.LineSegment)polyline.Parts[0][segmentIndex]);

                if (returnSegment != null)
                {
                    return returnSegment;
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error regenerating tile / group:  " + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Rebuilds MyGroup.pTiles from the saved rows of the Sheet table for the group, one tile
        /// per row in SID order, instead of searching the route again. Each tile takes its stored
        /// stations, mile-post values, names and midline end points; rotation, margins, lengths,
        /// entry/exit angles, polygon and Z range are then recomputed. Each step has its own catch,
        /// so a failed step leaves its fields unset and the tile is still added. The parameter
        /// hides the MyGroup property, but ReconstructPolygonFromMidLine reads the property's
        /// pRouteHorizontal.
        /// </summary>
        public void GenerateFromPoints(Group MyGroup)
        {
            try
            {
                double dScaleRatio = 12.0;
                // Units are matched by Name here, with Feet giving 12 and Meters 100, unlike
                // DoGeneration's comparison with Inches and Centimeters.
                if (MyGroup.Unit.Name == LinearUnit.Feet.Name)
                {
                    dScaleRatio = 12.0;
                }
                else if (MyGroup.Unit.Name == LinearUnit.Meters.Name)
                {
                    dScaleRatio = 100.0;
                }
                else
                {
                    dScaleRatio = 12.0;
                }

                // All three routes are required. Setting MyGroup to null in these branches clears
                // only the parameter, not the property.
                if ((MyGroup.pRouteHorizontal == null) | (MyGroup.pRouteSlope == null) | (MyGroup.pRouteEquation == null))
                {
                    System.Windows.MessageBox.Show("The Route is Not Set.", "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                    MyGroup = null;
                    return;
                }

                if ((MyGroup.pRouteHorizontal.IsEmpty) | (MyGroup.pRouteSlope.IsEmpty) | (MyGroup.pRouteEquation.IsEmpty))
                {
                    System.Windows.MessageBox.Show("The Route Geometry is Empty,", "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                    MyGroup = null;
                    return;
                }

                if ((MyGroup.pRouteHorizontal.Length == 0) | (MyGroup.pRouteSlope.Length == 0) | (MyGroup.pRouteEquation.Length == 0))
                {
                    System.Windows.MessageBox.Show("The Route Length is 0.", "Generate Tiles", MessageBoxButton.OK, MessageBoxImage.Error);
                    MyGroup = null;
                    return;
                }

                // Ground-to-page divisor for the margin formulas: GroupScale / 12, or / 100 for
                // meters. A scale of 2400 in feet gives 200.
                double dScaleRatio1 = Conversion.Val((double)MyGroup.GroupScale) / 12;
                if (MyGroup.Unit.Name == LinearUnit.Feet.Name)
                {
                    dScaleRatio1 = Conversion.Val((double)MyGroup.GroupScale) / 12;
                }
                else if (MyGroup.Unit.Name == LinearUnit.Meters.Name)
                {
                    dScaleRatio1 = Conversion.Val((double)MyGroup.GroupScale) / 100;
                }
                else
                {
                    dScaleRatio1 = Conversion.Val((double)MyGroup.GroupScale) / 12;
                }

                int iPage = 1;

                double dMinMp = 0;
                double dMaxMp = 0;
                double dBslsta = 0;
                double dEslsta = 0;
                double dBqdsta = 0;
                double dEqdsta = 0;

                GeometryEngine.Instance.GetMinMaxM(MyGroup.pRouteHorizontal, out dMinMp, out dMaxMp);
                GeometryEngine.Instance.GetMinMaxM(MyGroup.pRouteSlope, out dBslsta, out dEslsta);
                GeometryEngine.Instance.GetMinMaxM(MyGroup.pRouteEquation, out dBqdsta, out dEqdsta);

                // Rows for this group in SID order. Each row becomes one tile, and error messages
                // number the tiles by iPage as it counts up from 1.
                DataTable tblSheets = QueryDataTable($"SELECT * FROM [Sheet] WHERE [GroupID] = {MyGroup.GroupID} ORDER BY [SID]", "");

                // Replaces any existing tiles, even if the loop below adds none.
                MyGroup.pTiles = new ObservableCollection<Tile>();

                // Half-height from GetLineHeight with this method's unit ratio, used for the
                // rebuilt rectangle.
                double dHeightMargin = GetLineHeight(MyGroup.GroupScale, MyGroup.dDataFrameHeight, dScaleRatio) / 2;

                foreach (DataRow dRow in tblSheets.Rows)
                {
                    // Built with the Tile(true) constructor and then filled column by column;
                    // DBNull columns keep whatever that constructor set.
                    Tile pTile = new Tile(true);
                    //set putstuff values
                    try
                    {
                        // Direct casts such as (int) and (double) unbox, so the stored type must
                        // match exactly. A single mismatched column throws here, and the remaining
                        // columns in this block are skipped for this row.
                        if (!(dRow["SID"] is DBNull))
                        {
                            pTile.SID = (int)dRow["SID"];
                        }

                        if (!(dRow["SheetNo"] is DBNull))
                        {
                            pTile.iPage = Convert.ToInt32(dRow["SheetNo"]);
                        }
                        if (!(dRow["DWGNo"] is DBNull))
                        {
                            pTile.iPageNumber = dRow["DWGNo"].ToString();
                        }

                        if (!(dRow["Beg_Sta"] is DBNull))
                        {
                            pTile.dBeginStation = (double)dRow["Beg_Sta"];
                        }

                        if (!(dRow["End_Sta"] is DBNull))
                        {
                            pTile.dEndStation = (double)dRow["End_Sta"];
                        }

                        if (!(dRow["Beg_SlopeSta"] is DBNull))
                        {
                            pTile.dBeginSlopeStation = (double)dRow["Beg_SlopeSta"];
                        }
                        if (!(dRow["End_SlopeSta"] is DBNull))
                        {
                            pTile.dEndSlopeStation = (double)dRow["End_SlopeSta"];
                        }

                        if (!(dRow["Beg_StaEQ"] is DBNull))
                        {
                            pTile.dBeginEquationStation = (double)dRow["Beg_StaEQ"];
                        }
                        if (!(dRow["End_StaEQ"] is DBNull))
                        {
                            pTile.dEndEquationStation = (double)dRow["End_StaEQ"];
                        }

                        if (!(dRow["BeginMilepost"] is DBNull))
                        {
                            pTile.iBeginMP = (int)dRow["BeginMilepost"];
                        }
                        if (!(dRow["EndMilepost"] is DBNull))
                        {
                            pTile.iEndMP = (int)dRow["EndMilepost"];
                        }

                        if (!(dRow["BeginPlusFootage"] is DBNull))
                        {
                            pTile.dBeginPlusFootage = (double)dRow["BeginPlusFootage"];
                        }
                        if (!(dRow["EndPlusFootage"] is DBNull))
                        {
                            pTile.dEndPlusFootage = (double)dRow["EndPlusFootage"];
                        }

                        if (!(dRow["BuiltFile"] is DBNull))
                        {
                            pTile.sFileName = dRow["BuiltFile"].ToString();
                        }
                        if (!(dRow["DrawingNumberText"] is DBNull))
                        {
                            pTile.sDrawingName = dRow["DrawingNumberText"].ToString();
                        }
                        if (!(dRow["MatchLineMargin"] is DBNull))
                        {
                            pTile.dMatchLineWidth = Convert.ToDouble(dRow["MatchLineMargin"]);
                        }
                        if (!(dRow["Scale"] is DBNull))
                        {
                            pTile.lScale = (int)dRow["Scale"];
                        }

                        if (!(dRow["County"] is DBNull))
                        {
                            pTile.sCountyName = dRow["County"].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error getting mile post data for page {iPage}: {ex.Message}");
                    }

                    // Mile-post values are read again with Convert, which accepts any convertible
                    // numeric type, so they are set even when a cast in the block above threw.
                    try
                    {
                        if (!(dRow["BeginMilepost"] is DBNull))
                        {
                            pTile.iBeginMP = Convert.ToInt32(dRow["BeginMilepost"]);
                        }
                        if (!(dRow["BeginPlusFootage"] is DBNull))
                        {
                            pTile.dBeginPlusFootage = Convert.ToDouble(dRow["BeginPlusFootage"]);
                        }
                        if (!(dRow["EndMilepost"] is DBNull))
                        {
                            pTile.iEndMP = Convert.ToInt32(dRow["EndMilepost"]);
                        }
                        if (!(dRow["EndPlusFootage"] is DBNull))
                        {
                            pTile.dEndPlusFootage = Convert.ToDouble(dRow["EndPlusFootage"]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error getting mile post data for tile {iPage}: {ex.Message}");
                    }

                    try
                    {
                        // A DBNull X or Y stays 0, so a row without coordinates gives a midline
                        // from or to the origin.
                        Coordinate2D coordLeft = new Coordinate2D();
                        if (!(dRow["MidLeftPtX"] is DBNull))
                        {
                            coordLeft.X = Convert.ToDouble(dRow["MidLeftPtX"]);

                        }
                        if (!(dRow["MidLeftPtY"] is DBNull))
                        {
                            coordLeft.Y = Convert.ToDouble(dRow["MidLeftPtY"]);

                        }

                        Coordinate2D coordRight = new Coordinate2D();
                        if (!(dRow["MidRightPtX"] is DBNull))
                        {
                            coordRight.X = Convert.ToDouble(dRow["MidRightPtX"]);
                        }
                        if (!(dRow["MidRightPtY"] is DBNull))
                        {
                            coordRight.Y = Convert.ToDouble(dRow["MidRightPtY"]);
                        }

                        pTile.CoordsLeft = coordLeft;
                        pTile.CoordsRight = coordRight;

                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error getting coordinates for tile {iPage}: {ex.Message}");
                    }

                    Polyline pPolyline = null;
                    LineSegment pLine = null;

                    // tile map rotation angle
                    try
                    {
                        // The two-point midline drives both the rotation angle and, further down,
                        // the rebuilt polygon.
                        pPolyline = PolylineBuilderEx.CreatePolyline(new List<Coordinate2D>() { pTile.CoordsLeft, pTile.CoordsRight }, MyGroup.pRouteHorizontal.SpatialReference);
                        pLine = LineBuilderEx.CreateLineSegment(pTile.CoordsLeft, pTile.CoordsRight, MyGroup.pRouteHorizontal.SpatialReference);

                        pTile.dRotationAngle = Math.Round(RadiansToDegrees(pLine.Angle), 2);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error creating line from provided coordinates: " + ex.Message);
                    }


                    try
                    {
                        // Same margin formula as DoGeneration, with dScaleRatio1 as the divisor.
                        // If the midline could not be built, pPolyline is null, and only this step
                        // is logged and skipped.
                        double dMatchLineLength = (Conversion.Val(pPolyline.Length / dScaleRatio1));
                        double dMatchLineWidth = (MyGroup.EnvMap.Width - dMatchLineLength) * 0.5;
                        pTile.dMatchLineWidth = Math.Round(dMatchLineWidth, 5);

                        //Calculate EngineerMatchLine
                        double dEngineerMatchLength = Conversion.Val((pTile.dEndStation - pTile.dBeginStation) / dScaleRatio1);
                        double dEngineerMatchLineWidth = (MyGroup.dDataFrameWidth - dEngineerMatchLength) * 0.5;
                        pTile.dEngineerMatchLineWidth = Math.Round(dEngineerMatchLineWidth, 5);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Could not get match line margins: " + ex.Message + ".  " + ex.StackTrace);

                    }

                    //Get tile polyline within route and calculate the length
                    Polyline pPolylineTile = null;

                    try
                    {

                        // GetSubCurve with AsLength treats the stored horizontal stations as
                        // distances along pRouteHorizontal. Slope groups take both lengths from
                        // the slope route between the slope stations. Other groups take the 2D
                        // length from this piece and the 3D length from the slope route, or that
                        // piece's 2D length when it has no Z.
                        pPolylineTile = GeometryEngine.Instance.GetSubCurve(MyGroup.pRouteHorizontal, pTile.dBeginStation, pTile.dEndStation, AsRatioOrLength.AsLength);
                        if (MyGroup.GTYPE == Globals.GroupType.SlopeGroup)
                        {
                            try
                            {
                                Polyline pPolylineSlope = null;
                                pPolylineSlope = GeometryEngine.Instance.GetSubCurve3D(MyGroup.pRouteSlope, pTile.dBeginSlopeStation, pTile.dEndSlopeStation, AsRatioOrLength.AsLength);

                                pTile.Length2D = Math.Round(pPolylineSlope.Length, 2);
                                if (pPolylineSlope.HasZ)
                                {
                                    pTile.Length3D = Math.Round(pPolylineSlope.Length3D, 2);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Error: could not return the length for this portion of the tile. " + ex.Message);
                            }
                        }
                        else
                        {
                            try
                            {
                                Polyline pPolylineEq = null;
                                pPolylineEq = GeometryEngine.Instance.GetSubCurve3D(MyGroup.pRouteSlope, pTile.dBeginSlopeStation, pTile.dEndSlopeStation, AsRatioOrLength.AsLength);
                                if (pPolylineEq.HasZ)
                                {
                                    pTile.Length2D = Math.Round(pPolylineTile.Length, 2);
                                    pTile.Length3D = Math.Round(pPolylineEq.Length3D, 2);
                                }
                                else
                                {
                                    pTile.Length2D = Math.Round(pPolylineTile.Length, 2);
                                    pTile.Length3D = Math.Round(pPolylineEq.Length, 2);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.ProgressBox.WriteLine("Error: could not return the length for this portion of the tile. " + ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Error: could not return the length for this portion of the tile. " + ex.Message);
                    }

                    try
                    {
                        // Stored angles are rounded to whole degrees. Angles with no stored value
                        // are recomputed from the route segment nearest each end of the tile's
                        // piece, as rotation minus segment direction, and kept to five decimals.
                        if (!(dRow["EntryAngle"] is DBNull))
                        {
                            pTile.EntryAngle = Math.Round((double)dRow["EntryAngle"]);
                        }
                        else
                        {
                            //get nearest point
                            ProximityResult pProximityBegin = GeometryEngine.Instance.NearestPoint(MyGroup.pRouteHorizontal, pPolylineTile.Points[0]);
                            LineSegment pBeginSegment = GetSegmentFromPolyline(MyGroup.pRouteHorizontal, pPolylineTile, (int)pProximityBegin.SegmentIndex);
                            double dblBC = pTile.dRotationAngle - Math.Round(RadiansToDegrees(pBeginSegment.Angle), 5);

                            pTile.EntryAngle = Math.Round(dblBC, 5);
                        }

                        if (!(dRow["ExitAngle"] is DBNull))
                        {
                            pTile.ExitAngle = Math.Round((double)dRow["ExitAngle"]);
                        }
                        else
                        {
                            //get nearest point
                            ProximityResult pProximityEnd = GeometryEngine.Instance.NearestPoint(MyGroup.pRouteHorizontal, pPolylineTile.Points[(pPolylineTile.PointCount - 1)]);
                            LineSegment pEndSegment = GetSegmentFromPolyline(MyGroup.pRouteHorizontal, pPolylineTile, (int)pProximityEnd.SegmentIndex);
                            double dblAB = pTile.dRotationAngle - Math.Round(RadiansToDegrees(pEndSegment.Angle), 5);

                            pTile.ExitAngle = Math.Round(dblAB, 5);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Could not get entry/exit angles: " + ex.Message + ".  " + ex.StackTrace);
                    }

                    try
                    {
                        // The polygon is rebuilt as a rectangle around the stored midline,
                        // dHeightMargin to each side, rather than read from the table. A null
                        // result leaves the tile's polygon unset.
                        Polygon pRebuilt = ReconstructPolygonFromMidLine(pPolyline, dHeightMargin);

                        if (pRebuilt != null)
                        {
                            pTile.pPolygon = pRebuilt;
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Could not get polygon or map rotation angle: " + ex.Message + ".  " + ex.StackTrace);
                    }

                    try
                    {
                        // NaN marks values the surface lookup did not set, and those become 0; a
                        // tile with both values at 0 gets a range of 0. With a null or empty
                        // SurfaceList, the Z fields are left as the constructor set them.
                        double dMinimumZ = double.NaN;
                        double dMaximumZ = double.NaN;

                        if (SurfaceList != null && SurfaceList.Count > 0)
                        {
                            try
                            {
                                GetMinMaxZfromMultipleSurfacesInTile(SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature && x.DrawInProfile).ToList(), pTile, ref dMinimumZ, ref dMaximumZ);

                                if (!double.IsNaN(dMinimumZ))
                                {
                                    pTile.dMinimumZ = Math.Round(dMinimumZ, 2);
                                }
                                else
                                {
                                    pTile.dMinimumZ = 0.0;
                                }

                                if (!double.IsNaN(dMaximumZ))
                                {
                                    pTile.dMaximumZ = Math.Round(dMaximumZ, 2);
                                }
                                else
                                {
                                    pTile.dMaximumZ = 0.0;
                                }

                                if (pTile.dMinimumZ == 0.0 & pTile.dMaximumZ == 0.0)
                                {
                                    pTile.dElevationRange = 0.0;
                                }
                                else
                                {
                                    pTile.dElevationRange = pTile.dMaximumZ - pTile.dMinimumZ;
                                }
                            }
                            catch (Exception ex)
                            {
                                pTile.dMinimumZ = 0.0;
                                pTile.dMaximumZ = 0.0;
                                Globals.ProgressBox.WriteLine("Error getting minimum and maximum elevation values for this tile (" + pTile.iPage.ToString() + ").  " + ex.Message);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        pTile.dMinimumZ = 0.0;
                        pTile.dMaximumZ = 0.0;
                        pTile.dElevationRange = 0.0;
                    }

                    // Every row yields a tile, whatever steps failed above.
                    MyGroup.pTiles.Add(pTile);

                    iPage = iPage + 1;

                    GC.Collect();
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show("Error regenerating tile / group:  " + e.Message);
            }
        }

        /// <summary>
        /// Returns a rectangle of height 2 × dHeight around a two-point midline. It offsets the
        /// midline to both sides, joins the offset lines end to end and closes the ring on the
        /// first point. For a midline from (0, 0) to (100, 0) and a height of 5, the corners lie 5
        /// units to either side of each end. Only the first two points of each offset line are
        /// read, and any error returns null.
        /// </summary>
        public Polygon ReconstructPolygonFromMidLine(Polyline pMidLine, double dHeight)
        {
            try
            {
                Polyline pPolyline = (Polyline)GeometryEngine.Instance.Offset(pMidLine, dHeight, OffsetType.Round, 0);
                Polyline pPolyline1 = (Polyline)GeometryEngine.Instance.Offset(pMidLine, dHeight * -1.0, OffsetType.Round, 0);

                Polygon pPolygonRebuilt = PolygonBuilderEx.CreatePolygon(new List<Coordinate2D>() { pPolyline.Points[0].Coordinate2D, pPolyline.Points[1].Coordinate2D, pPolyline1.Points[1].Coordinate2D, pPolyline1.Points[0].Coordinate2D, pPolyline.Points[0].Coordinate2D }, MyGroup.pRouteHorizontal.SpatialReference);

                if (pPolygonRebuilt != null)
                {
                    return pPolygonRebuilt;
                }

                return null;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Rebuilds a tile between two given stations through ConstructTileByLength, with no
        /// progressor, bHook false and drawing off. The end is passed both by reference and as
        /// LastM; LastM takes its value at the call, so the search can shorten the tile but never
        /// move its end past the given dEndStation. The Group parameter hides the property here,
        /// while ConstructTileByLength works on the MyGroup property. Returns the same tile object,
        /// or null.
        /// </summary>
        public Tile ChangeWidth(Polyline pRouteLine, Tile tile, double dBeginStation, double dEndStation, double dBeginEQStation, double dEndEQStation, int indx, int dBufferDistance, bool bPreserveOffsetAndAngle, double dResizeIncrement, Group MyGroup)
        {
            double dScaleRatio = 12;
            // Inches use 12 and centimeters 100, as elsewhere, but any other unit uses 1 here
            // rather than 12.
            if (MyGroup.Unit == LinearUnit.Inches)
            {
                dScaleRatio = 12.0;
            }
            else if (MyGroup.Unit == LinearUnit.Centimeters)
            {
                dScaleRatio = 100.0;
            }
            else
            {
                dScaleRatio = 1;
            }

            bool bHookOk = false;

            // Half-height for the rectangle, computed with this method's scale ratio.
            double dHeightMargin = GetLineHeight(MyGroup.GroupScale, MyGroup.dDataFrameHeight, dScaleRatio) * 0.5;

            GetTileWidth(MyGroup.GroupScale, tile.dMatchLineWidth, MyGroup.dDataFrameWidth, dScaleRatio);

            Polyline pPolyline = null;
            Polyline pPolylineSlope = null;
            Polyline pPolylineHorizontal = null;
            Polyline pPolylineEquations = null;

            if (ConstructTileByLength(ref tile, dBeginStation, ref dEndStation, dHeightMargin, dBufferDistance, false, null, bHookOk, dEndStation, ref pPolyline, ref pPolylineHorizontal, ref pPolylineSlope, ref pPolylineEquations) == null)
            {
                return null;
            }

            // pPolyline is the route piece returned by the search; a zero-length piece is reported
            // with both measures.
            if (pPolyline.Length <= 0)
            {
                Globals.ProgressBox.WriteLine($"Could not create tile between measures: Begin Measure: {dBeginStation}, End Measure: {dEndStation}");
                return null;
            }

            return tile;
        }

        /// <summary>
        /// Builds one tile to fill the gap after TileBack. It covers the route from TileBack's end
        /// up to the chosen new begin, capped at one sheet length, and sets TileNext.dBeginStation
        /// to that new begin. The tile is appended to MyGroup.pTiles with page TileBack.iPage + 1.
        /// Only a buffered corridor is tried. Returns the new tile, or null on failure.
        /// </summary>
        public Tile MakeTileBetweenTiles(Polyline pRouteLine, Tile TileBack, Tile TileNext, int indx, int dBufferDistance)
        {
            // indx is current position of slider (pMov), used to make a larger width request for the hook size.
            try
            {
                Polygon pPolygon = null;
                Polygon pPolygonCrr = null;

                Tile newTile = new Tile();

                double dScaleRatio = 12;
                // lScale divides ground lengths into page lengths for the margins below:
                // GroupScale / 12, or / 100 for centimeters.
                double lScale = MyGroup.GroupScale / 12.0;
                if (MyGroup.Unit == LinearUnit.Inches)
                {
                    dScaleRatio = 12.0;
                    lScale = MyGroup.GroupScale / 12.0;
                }
                else if (MyGroup.Unit == LinearUnit.Centimeters)
                {
                    dScaleRatio = 100.0;
                    lScale = MyGroup.GroupScale / 100.0;
                }
                else
                {
                    dScaleRatio = 12.0;
                    lScale = MyGroup.GroupScale / 12.0;
                }
                GetTileWidth(MyGroup.GroupScale, MyGroup.dMatchLineWidth, MyGroup.dDataFrameWidth, dScaleRatio);
                double dHeightMargin = GetLineHeight(MyGroup.GroupScale, MyGroup.dDataFrameHeight, dScaleRatio) * 0.5;


                Polyline pPolyline = null;

                // The new begin defaults to TileNext's begin. When TileBack's end exceeds that
                // begin by more than a sheet length, it becomes TileBack's end plus a sheet.
                // Example: an end of 5000, a begin of 3500 and a 1000 sheet give 1500 > 1000, so
                // 6000.
                double dNewBeginSTATION = TileNext.dBeginStation;
                if (TileBack.dEndStation - TileNext.dBeginStation > MyGroup.LinearUnitsPerSheet)
                {
                    dNewBeginSTATION = TileBack.dEndStation + MyGroup.LinearUnitsPerSheet;
                }

                // The piece is cut by length along pRouteLine and trimmed to one sheet from
                // TileBack's end when it is longer. With TileBack ending at 1000, TileNext
                // beginning at 3500 and a 1000 sheet, it covers 1000 to 2000.
                pPolyline = GeometryEngine.Instance.GetSubCurve(pRouteLine, TileBack.dEndStation, dNewBeginSTATION, AsRatioOrLength.AsLength);


                if (pPolyline.Length > MyGroup.LinearUnitsPerSheet)
                {
                    pPolyline = GeometryEngine.Instance.GetSubCurve(pRouteLine, TileBack.dEndStation, TileBack.dEndStation + MyGroup.LinearUnitsPerSheet, AsRatioOrLength.AsLength);
                }


                // The caller's TileNext is changed here, before the length check, so it keeps the
                // new begin even when this method returns null.
                TileNext.dBeginStation = dNewBeginSTATION;

                if (pPolyline.Length <= 0)
                {
                    Globals.ProgressBox.WriteLine($"Could not create tile between measures: Begin Measure: {TileBack.dEndStation}, End Measure: {TileNext.dBeginStation}");
                    return null;
                }


                MapPoint pT = GeometryEngine.Instance.QueryPoint(MyGroup.pRouteHorizontal, SegmentExtensionType.NoExtension, TileBack.dEndStation, AsRatioOrLength.AsLength);
                MapPoint pT1 = GeometryEngine.Instance.QueryPoint(MyGroup.pRouteHorizontal, SegmentExtensionType.NoExtension, TileNext.dBeginStation, AsRatioOrLength.AsLength);

                bool bCancelBufferDistanceCalled = false;

                // bCancelBufferDistanceCalled is false, so only the buffered corridor is tried,
                // with bIgnoreHooks deciding how many end crossings Validate allows.
                Polygon pPolygon1 = CreatePolygonWithCorridor(pPolyline, dHeightMargin, ref bCancelBufferDistanceCalled, dBufferDistance, ref pPolygon, ref pPolygonCrr, false, MyGroup.bIgnoreHooks, MyGroup.dCorridorBuffer);

                MapPoint pMidLeftPoint = null;
                MapPoint pMidRightPoint = null;

                if (pPolygon1 != null)
                {
                    newTile.pPolygon = pPolygon1;
                    // Stations are read at the piece's ends on all three routes.
                    newTile.dBeginStation = GetMeasureAtPoint(pPolyline.Points[0], MyGroup.pRouteHorizontal);
                    newTile.dEndStation = GetMeasureAtPoint(pPolyline.Points[pPolyline.PointCount - 1], MyGroup.pRouteHorizontal);
                    newTile.dBeginSlopeStation = GetMeasureAtPoint(pPolyline.Points[0], MyGroup.pRouteSlope);
                    newTile.dEndSlopeStation = GetMeasureAtPoint(pPolyline.Points[pPolyline.PointCount - 1], MyGroup.pRouteSlope);
                    newTile.dBeginEquationStation = GetMeasureAtPoint(pPolyline.Points[0], MyGroup.pRouteEquation);
                    newTile.dEndEquationStation = GetMeasureAtPoint(pPolyline.Points[pPolyline.PointCount - 1], MyGroup.pRouteEquation);

                    bool bCorridorUsed = false;

                    if (pPolygonCrr != null)
                    {
                        Multipoint pFromPointCollection = null;
                        Multipoint pToPointCollection = null;
                        Multipoint pTopPointCollection = null;
                        Multipoint pBottomPointCollection = null;
                        List<Coordinate2D> pPRRebuilt = null;

                        // Rebuilding the returned corridor again yields the end-edge midpoints.
                        // They are stored only when Validate passes; otherwise CoordsLeft and
                        // CoordsRight keep their defaults.
                        pPolygonCrr = RebuildPolygon(pPolygonCrr, pPolyline, ref pTopPointCollection, ref pBottomPointCollection, ref pToPointCollection, ref pFromPointCollection, ref pPRRebuilt, ref pMidLeftPoint, ref pMidRightPoint, false, true);

                        if (Validate(pToPointCollection, pFromPointCollection, pTopPointCollection, pBottomPointCollection, MyGroup.bIgnoreHooks) == true)
                        {
                            //Validated result, use corridor to create the polygon
                            newTile.CoordsLeft = pMidLeftPoint.Coordinate2D;
                            newTile.CoordsRight = pMidRightPoint.Coordinate2D;
                            bCorridorUsed = true;
                        }
                    }

                    if (!bCorridorUsed && pPolygon != null)
                    {
                        Multipoint pFromPointCollection1 = null;
                        Multipoint pToPointCollection1 = null;
                        Multipoint pTopPointCollection1 = null;
                        Multipoint pBottomPointCollection1 = null;
                        List<Coordinate2D> pPRRebuilt1 = null;
                        pPolygon = RebuildPolygon(pPolygon, pPolyline, ref pTopPointCollection1, ref pBottomPointCollection1, ref pToPointCollection1, ref pFromPointCollection1, ref pPRRebuilt1, ref pMidLeftPoint, ref pMidRightPoint, false, true);

                        if (Validate(pToPointCollection1, pFromPointCollection1, pTopPointCollection1, pBottomPointCollection1, MyGroup.bIgnoreHooks) == true)
                        {
                            newTile.CoordsLeft = pMidLeftPoint.Coordinate2D;
                            newTile.CoordsRight = pMidRightPoint.Coordinate2D;
                        }
                    }
                }

                try
                {
                    // Runs whether or not the polygon was built. MakeGraphicElement uses its
                    // default green outline and swallows its own errors.
                    MakeGraphicElement(ref newTile, MyGroup);
                    // The page number follows TileBack, and other tiles' pages are not renumbered.
                    newTile.iPage = TileBack.iPage + 1;

                    //new tile map rotation angle
                    try
                    {
                        // Rotation and margins are computed as in DoGeneration, from the midline
                        // end points and lScale.
                        LineSegment pLine = LineBuilderEx.CreateLineSegment(newTile.CoordsLeft, newTile.CoordsRight, MyGroup.pRouteLine.SpatialReference);
                        newTile.dRotationAngle = Math.Round(RadiansToDegrees(pLine.Angle), 2);


                        double dMatchLineLength = (Conversion.Val(pLine.Length / lScale));
                        double dMatchLineWidth = (MyGroup.EnvMap.Width - dMatchLineLength) * 0.5;
                        newTile.dMatchLineWidth = Math.Round(dMatchLineWidth, 5);

                        //Calculate EngineerMatchLine
                        double dEngineerMatchLength = (Conversion.Val((newTile.dEndStation - newTile.dBeginStation) / lScale));
                        double dEngineerMatchLineWidth = Math.Round((MyGroup.dDataFrameWidth - dEngineerMatchLength) * 0.5, 2);
                        newTile.dEngineerMatchLineWidth = Math.Round(dEngineerMatchLineWidth, 5);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Could not retrieve Layout units:  " + ex.Message);
                        // Here MyGroup is the property, so this failure clears it for every later
                        // call.
                        MyGroup = null;
                        return null;
                    }

                    try
                    {
                        if (SurfaceList != null)
                        {
                            double dMinimumZ = 0.0;
                            double dMaximumZ = 0.0;

                            try
                            {
                                if (GetMinMaxZfromMultipleSurfacesInTile(SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).Where(y => y.DrawInProfile).ToList(), newTile, ref dMinimumZ, ref dMaximumZ))
                                {
                                    newTile.dMaximumZ = dMaximumZ;
                                    newTile.dMinimumZ = dMinimumZ;
                                    newTile.dElevationRange = newTile.dMaximumZ - newTile.dMinimumZ;
                                }
                                else
                                {
                                    newTile.dMinimumZ = 0.0;
                                    newTile.dMaximumZ = 0.0;
                                }
                            }
                            catch (Exception)
                            {
                                newTile.dMaximumZ = dMaximumZ;
                                newTile.dMinimumZ = dMinimumZ;
                                newTile.dElevationRange = newTile.dMaximumZ - newTile.dMinimumZ;
                            }

                        }
                        else
                        {
                            newTile.dMinimumZ = 0.0;
                            newTile.dMaximumZ = 0.0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine($"Error getting elevation data for tile {newTile.iPage}:  {ex.Message}");
                        MyGroup = null;
                        return null;
                    }

                    try
                    {
                        // Entry and exit angles as in DoGeneration, but the segment direction is
                        // rounded to five decimals instead of two.
                        ProximityResult pBeginProximityResult = GeometryEngine.Instance.NearestPoint(pPolyline, pPolyline.Points[0]);
                        ProximityResult pEndProximityResult = GeometryEngine.Instance.NearestPoint(pPolyline, pPolyline.Points[pPolyline.PointCount - 1]);

                        LineSegment pLSBegin = GetSegmentFromPolyline(pPolyline, pPolyline, (int)pBeginProximityResult.SegmentIndex);
                        LineSegment pLSEnd = GetSegmentFromPolyline(pPolyline, pPolyline, (int)pEndProximityResult.SegmentIndex);

                        newTile.EntryAngle = newTile.dRotationAngle - Math.Round(RadiansToDegrees(pLSBegin.Angle), 5);
                        newTile.ExitAngle = newTile.dRotationAngle - Math.Round(RadiansToDegrees(pLSEnd.Angle), 5);
                    }
                    catch (Exception ex)
                    {
                        Globals.ProgressBox.WriteLine("Could not get entry/exit angles: " + ex.Message + ".  " + ex.StackTrace);
                    }

                    // Appended at the end of pTiles, not inserted next to TileBack.
                    MyGroup.pTiles.Add(newTile);

                    Globals.ProgressBox.WriteLine($"Successfully added tile {newTile.iPage} to group with AID {MyGroup.AID}. \nBeg H Sta {newTile.dBeginStation}. End H Sta {newTile.dEndStation}. Beg S Sta {newTile.dBeginSlopeStation}.  End S Sta {newTile.dEndSlopeStation}.  Beg E Sta {newTile.dBeginEquationStation}.  End E Sta {newTile.dEndEquationStation}");

                    return newTile;
                }
                catch (Exception ex)
                {
                    Globals.ProgressBox.WriteLine($"Error making tile for AID {MyGroup.AID}, Tile number {MyGroup.pTiles.Count + 1}: {ex.Message}");
                    return null;
                }

            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error making tile for AID " + MyGroup.AID.ToString() + ", Tile number " + (MyGroup.pTiles.Count + 1).ToString() + ": " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the features of pCountyLayer that contain the centroid of pPolygon, or null when
        /// the layer is null or nothing is found. It blocks on the task's Result until the query
        /// finishes on the QueuedTask thread. A null polygon sends a null point to the search.
        /// </summary>
        public List<Feature> GetCountyAndState(FeatureLayer pCountyLayer, Polygon pPolygon, string sCountyField, string sStateField)
        {
            if (pCountyLayer != null)
            {
                MapPoint pPoint = null;
                if (pPolygon != null)
                {
                    pPoint = GeometryEngine.Instance.Centroid(pPolygon);
                }

                List<Feature> pFeatures = GetFeaturesFromPointSearchInGeoFeatureLayer(pPoint, pCountyLayer).Result;

                if (pFeatures != null)
                {
                    if (pFeatures.Count > 0)
                    {
                        return pFeatures;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs an Intersects spatial query with the point on the QueuedTask thread and collects
        /// every returned row as a Feature. An empty result gives an empty list. Any exception,
        /// including one thrown inside the task and rethrown by await, is swallowed and gives null.
        /// </summary>
        public async Task<List<Feature>> GetFeaturesFromPointSearchInGeoFeatureLayer(MapPoint pPoint, FeatureLayer pFeatureLayer)
        {
            try
            {
                return await QueuedTask.Run(() =>
                    {
                        List<Feature> featurelist = new List<Feature>();

                        SpatialQueryFilter searchFilter = new SpatialQueryFilter();

                        searchFilter.FilterGeometry = pPoint;
                        searchFilter.SpatialRelationship = SpatialRelationship.Intersects;

                        // The cursor is disposed once all matches have been read.
                        using (RowCursor cursor = pFeatureLayer.Search(searchFilter))
                        {
                            while (cursor.MoveNext())
                            {
                                Feature feature = (Feature)cursor.Current;
                                featurelist.Add(feature);
                            }
                        }

                        return featurelist;
                    }
                );
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// Creates a graphic element for tile.pPolygon on the active map and stores it in
        /// tile.TileElement. All three symbols have a zero-alpha diagonal-cross fill and a 1-point
        /// solid outline: blue for sym 0, green for 1 and red for 2. Any other sym leaves the
        /// graphic without a symbol. Errors are swallowed and leave TileElement as it was.
        /// </summary>
        public void MakeGraphicElement(ref Tile tile, Group MyGroup, int sym = 1)
        {
            try
            {
                CIMPolygonSymbol pFillSym0 = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0), SimpleFillStyle.DiagonalCross, SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.BlueRGB, 1, SimpleLineStyle.Solid));
                CIMPolygonSymbol pFillSym1 = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0), SimpleFillStyle.DiagonalCross, SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.GreenRGB, 1, SimpleLineStyle.Solid));
                CIMPolygonSymbol pFillSym2 = SymbolFactory.Instance.ConstructPolygonSymbol(ColorFactory.Instance.CreateRGBColor(0, 0, 0, 0), SimpleFillStyle.DiagonalCross, SymbolFactory.Instance.ConstructStroke(ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Solid));

                CIMPolygonGraphic shpElement = new CIMPolygonGraphic();
                shpElement.Polygon = tile.pPolygon;
                if (sym == 0)
                {
                    shpElement.Symbol = pFillSym0.MakeSymbolReference();
                }
                else if (sym == 1)
                {
                    shpElement.Symbol = pFillSym1.MakeSymbolReference();
                }
                else if (sym == 2)
                {
                    shpElement.Symbol = pFillSym2.MakeSymbolReference();
                }

                GraphicElement pGraE_L = ElementFactory.Instance.CreateGraphicElement(MapView.Active.Map, shpElement, "", true);

                tile.TileElement = pGraE_L;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Splits MyGroup.pTileToSplit at its dRatio into pLeftTile and pRightTile through
        /// SplitTile, then makes the two tiles share one break station. The left tile runs from
        /// pTileToSplit's begin to the break, and the right tile from the break to pTileToSplit's
        /// end; the equation station at the break comes from GetMeasureAtDistance. Finally it sets
        /// each tile's match-line width from its station span.
        /// </summary>
        public void SplitMyTile(long lScale, double dLinearUnitsPerSheet, string sCountyLayer, string sCountyField, string sStateField, Tile pTileToSplit, ref Tile pLeftTile, ref Tile pRightTile, wndProgress wnd)
        {
            try
            {
                // wnd must be non-null. Otherwise this first line throws, and the outer empty
                // catch ends the call with both ref tiles unchanged.
                wnd.txtNotice.Text = $"Splitting Tile for Page {pTileToSplit.iPage}...";
                double dScaleRatio;
                double lScaleRatio = 0;
                // lScaleRatio divides station spans into page lengths: lScale / 12 for inches, /
                // 100 for centimeters, and lScale itself for any other unit.
                if (MyGroup.Unit == LinearUnit.Inches)
                {
                    dScaleRatio = 12.0;
                    lScaleRatio = Conversion.Val(lScale) / 12.0;
                }
                else if (MyGroup.Unit == LinearUnit.Centimeters)
                {
                    dScaleRatio = 100.0;
                    lScaleRatio = Conversion.Val(lScale) / 100.0;
                }
                else
                {
                    dScaleRatio = 1;
                    lScaleRatio = Conversion.Val(lScale) / dScaleRatio;
                }

                // New tiles are assigned before the split, so the caller receives new objects even
                // if SplitTile fails.
                pLeftTile = new Tile();
                pRightTile = new Tile();

                double distance = -1;

                try
                {
                    SplitTile(MyGroup.pTileToSplit, ref pLeftTile, ref pRightTile, MyGroup.pRouteLine, MyGroup.pTileToSplit.dRatio);
                    // The left tile's end station from SplitTile is the break point that both
                    // tiles share below.
                    distance = pLeftTile.dEndStation;

                    pLeftTile.dBeginStation = pTileToSplit.dBeginStation;
                    pLeftTile.dEndStation = distance;
                    pLeftTile.dBeginEquationStation = pTileToSplit.dBeginEquationStation;
                    pLeftTile.dEndEquationStation = GetMeasureAtDistance(distance, MyGroup.pRouteEquation);
                    pRightTile.dBeginStation = pLeftTile.dEndStation;
                    pRightTile.dEndStation = pTileToSplit.dEndStation;
                    pRightTile.dBeginEquationStation = pLeftTile.dEndEquationStation;
                    pRightTile.dEndEquationStation = pTileToSplit.dEndEquationStation;
                }

                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error Splitting Tile: " + ex.Message, "Generate Sheets", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                try
                {
                    try
                    {
                        // Margin from the station span. A span of 1200, a ratio of 100 and a frame
                        // width of 20 give (20 - 12) / 2 = 4.
                        double dLeftMatchLength = Conversion.Val((pLeftTile.dEndStation - pLeftTile.dBeginStation) / lScaleRatio);
                        double dLeftMatchLineWidth = (MyGroup.dDataFrameWidth - dLeftMatchLength) * 0.5;
                        pLeftTile.dMatchLineWidth = Math.Round(dLeftMatchLineWidth, 5);
                    }
                    catch (Exception)
                    {
                    }

                    try
                    {
                        double dRightMatchLength = Conversion.Val((pRightTile.dEndStation - pRightTile.dBeginStation) / lScaleRatio);
                        double dRightMatchLineWidth = (MyGroup.dDataFrameWidth - dRightMatchLength) * 0.5;
                        pRightTile.dMatchLineWidth = Math.Round(dRightMatchLineWidth, 5);
                    }
                    catch (Exception)
                    {
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error Splitting Tile: " + ex.Message, "Generate Sheets", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Cuts a tile at dRatio along its midline, from CoordsLeft to CoordsRight. Each half
        /// becomes a rectangle around its part of the midline, is normalized by RebuildPolygon to
        /// get its midpoints, and gets stations measured at its midline ends on the three routes.
        /// The left tile keeps the page number and bSplit true; the right tile gets page + 1 and
        /// bSplit false; both keep the rotation angle.
        /// </summary>
        public void SplitTile(Tile pOriginalTile, ref Tile pLeftTile, ref Tile pRightTile, Polyline pRouteline, double dRatio)
        {
            try
            {
                if (!(pOriginalTile.pPolygon == null) & !pOriginalTile.pPolygon.IsEmpty)
                {
                    double lastDIST = pOriginalTile.dEndStation;
                    pLeftTile = new Tile();
                    pRightTile = new Tile();

                    Polyline pLPR = GeometryEngine.Instance.GetSubCurve(MyGroup.pRouteHorizontal, pOriginalTile.dBeginStation, pOriginalTile.dEndStation, AsRatioOrLength.AsLength);
                    pOriginalTile.dEndStation = lastDIST;

                    // Any unit other than inches or centimeters uses 1, as in ChangeWidth.
                    double dScaleRatio = 12;

                    if (MyGroup.Unit == LinearUnit.Inches)
                    {
                        dScaleRatio = 12.0;
                    }
                    else if (MyGroup.Unit == LinearUnit.Centimeters)
                    {
                        dScaleRatio = 100.0;
                    }
                    else
                    {
                        dScaleRatio = 1;
                    }
                    // Half-height for both halves, computed with this method's scale ratio.
                    double dHeightMargin = (GetLineHeight(MyGroup.GroupScale, MyGroup.dDataFrameHeight, dScaleRatio) * 0.5);

                    try
                    {
                        LineSegment pL = LineBuilderEx.CreateLineSegment(pOriginalTile.CoordsLeft, pOriginalTile.CoordsRight, MyGroup.pRouteLine.SpatialReference);
                        // Break point at dRatio along the midline: a ratio of 0.4 on a midline
                        // 1000 long lies 400 from CoordsLeft.
                        Coordinate2D polyLPR = GeometryEngine.Instance.QueryPoint(pL, SegmentExtensionType.NoExtension, dRatio, AsRatioOrLength.AsRatio).Coordinate2D;

                        List<Coordinate2D> pLeftCoords = new List<Coordinate2D> { pOriginalTile.CoordsLeft, polyLPR };

                        List<Coordinate2D> pRightCoords = new List<Coordinate2D>();
                        pRightCoords.Add(polyLPR);
                        pRightCoords.Add(pOriginalTile.CoordsRight);

                        Polyline pL1 = PolylineBuilderEx.CreatePolyline(pLeftCoords, MyGroup.pRouteHorizontal.SpatialReference);
                        Polyline pL2 = PolylineBuilderEx.CreatePolyline(pRightCoords, MyGroup.pRouteHorizontal.SpatialReference);

                        try
                        {
                            Polygon pLeft = ReconstructPolygonFromMidLine(pL1, dHeightMargin);

                            try
                            {
                                MapPoint pMidPointLeft = null;
                                MapPoint pMidPointRight = null;
                                Multipoint pFromPointCollection = null;
                                Multipoint pToPointCollection = null;
                                Multipoint pTopPointCollection = null;
                                Multipoint pBottomPointCollection = null;
                                List<Coordinate2D> pTempPointCollection = null;

                                // The left half's midline end points come from its rebuilt end
                                // edges. If those are not set, reading them further down throws,
                                // and the catch below logs the failure.
                                Polygon pPolygonLeft = RebuildPolygon(pLeft, pL1, ref pTopPointCollection, ref pBottomPointCollection, ref pFromPointCollection, ref pToPointCollection, ref pTempPointCollection, ref pMidPointLeft, ref pMidPointRight, true, true);
                                Validate(pFromPointCollection, pToPointCollection, pTopPointCollection, pBottomPointCollection, true);


                                if (pPolygonLeft == null)
                                {
                                    Globals.ProgressBox.WriteLine("Error rebuilding left polygon.");
                                    return;
                                }

                                double dBeginSTALeft = 0;
                                double dEndSTALeft = 0;
                                double dBeginSlopeSTALeft = 0;
                                double dEndSlopeSTALeft = 0;
                                double dBeginEqSTALeft = 0;
                                double dEndEqSTALeft = 0;

                                // Measured at the midline's end points on each of the three
                                // routes.
                                dBeginSTALeft = GetMeasureAtPoint(pL1.Points[0], MyGroup.pRouteHorizontal);
                                dEndSTALeft = GetMeasureAtPoint(pL1.Points[pL1.PointCount - 1], MyGroup.pRouteHorizontal);

                                dBeginSlopeSTALeft = GetMeasureAtPoint(pL1.Points[0], MyGroup.pRouteSlope);
                                dEndSlopeSTALeft = GetMeasureAtPoint(pL1.Points[pL1.PointCount - 1], MyGroup.pRouteSlope);

                                dBeginEqSTALeft = GetMeasureAtPoint(pL1.Points[0], MyGroup.pRouteEquation);
                                dEndEqSTALeft = GetMeasureAtPoint(pL1.Points[pL1.PointCount - 1], MyGroup.pRouteEquation);

                                pLeftTile.dBeginStation = dBeginSTALeft;
                                pLeftTile.dEndStation = dEndSTALeft;
                                pLeftTile.dBeginSlopeStation = dBeginSlopeSTALeft;
                                pLeftTile.dEndSlopeStation = dEndSlopeSTALeft;
                                pLeftTile.dBeginEquationStation = dBeginEqSTALeft;
                                pLeftTile.dEndEquationStation = dEndEqSTALeft;

                                pLeftTile.CoordsLeft = pMidPointLeft.Coordinate2D;
                                pLeftTile.CoordsRight = pMidPointRight.Coordinate2D;

                                pLeftTile.iPage = pOriginalTile.iPage;
                                pLeftTile.pPolygon = pPolygonLeft;
                                pLeftTile.lScale = MyGroup.GroupScale;
                                pLeftTile.bSplit = true;
                                // updated rotation angle after splitting tile
                                pLeftTile.dRotationAngle = pOriginalTile.dRotationAngle;

                                // Elevation handling matches DoGeneration. An error here clears
                                // MyGroup and returns before the right half is built.
                                try
                                {
                                    if (SurfaceList != null)
                                    {
                                        double dMinimumZ = 0.0;
                                        double dMaximumZ = 0.0;

                                        try
                                        {
                                            if (GetMinMaxZfromMultipleSurfacesInTile(SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).Where(y => y.DrawInProfile).ToList(), pLeftTile, ref dMinimumZ, ref dMaximumZ))
                                            {
                                                pLeftTile.dMaximumZ = dMaximumZ;
                                                pLeftTile.dMinimumZ = dMinimumZ;
                                                pLeftTile.dElevationRange = pLeftTile.dMaximumZ - pLeftTile.dMinimumZ;
                                            }
                                            else
                                            {
                                                pLeftTile.dMinimumZ = 0.0;
                                                pLeftTile.dMaximumZ = 0.0;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            pLeftTile.dMaximumZ = dMaximumZ;
                                            pLeftTile.dMinimumZ = dMinimumZ;
                                            pLeftTile.dElevationRange = pLeftTile.dMaximumZ - pLeftTile.dMinimumZ;
                                        }

                                    }
                                    else
                                    {
                                        pLeftTile.dMinimumZ = 0.0;
                                        pLeftTile.dMaximumZ = 0.0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine($"Error getting elevation data for tile {pOriginalTile.iPage}:  {ex.Message}");
                                    MyGroup = null;
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Empty-geometry errors are logged briefly; other errors also show
                                // a message box.
                                if (ex.Message.ToString().ToLower().Contains("empty geometry"))
                                {
                                    Globals.ProgressBox.WriteLine($"The tile for page {pOriginalTile.iPage} could not be generated.");
                                }
                                else
                                {
                                    Globals.ProgressBox.WriteLine("Error making tile for AID " + MyGroup.AID.ToString() + ", Tile number " + (MyGroup.pTiles.Count + 1).ToString() + ": " + ex.Message);
                                    System.Windows.MessageBox.Show(ex.Message);
                                }
                            }

                            try
                            {
                                MapPoint pMidPointLeft = null;
                                MapPoint pMidPointRight = null;
                                Multipoint pFromPointCollection = null;
                                Multipoint pToPointCollection = null;
                                Multipoint pTopPointCollection = null;
                                Multipoint pBottomPointCollection = null;
                                List<Coordinate2D> pTempPoints = null;


                                Polygon pRight = ReconstructPolygonFromMidLine(pL2, dHeightMargin);

                                // The variables are passed to RebuildPolygon and Validate in
                                // matching positions, so each collection keeps its role even
                                // though the names do not line up.
                                Polygon pPolygonRight = RebuildPolygon(pRight, pL2, ref pFromPointCollection, ref pToPointCollection, ref pTopPointCollection, ref pBottomPointCollection, ref pTempPoints, ref pMidPointLeft, ref pMidPointRight, true, true);
                                Validate(pTopPointCollection, pBottomPointCollection, pFromPointCollection, pToPointCollection, true);

                                if (pPolygonRight == null)
                                {
                                    Globals.ProgressBox.WriteLine("Error rebuilding right polygon.");
                                    return;
                                }

                                double dBeginSTARight = 0;
                                double dEndSTARight = 0;
                                double dBeginSlopeSTARight = 0;
                                double dEndSlopeSTARight = 0;
                                double dBeginEqSTARight = 0;
                                double dEndEqSTARight = 0;

                                dBeginSTARight = GetMeasureAtPoint(pL2.Points[0], MyGroup.pRouteHorizontal);
                                dEndSTARight = GetMeasureAtPoint(pL2.Points[pL2.PointCount - 1], MyGroup.pRouteHorizontal);

                                dBeginSlopeSTARight = GetMeasureAtPoint(pL2.Points[0], MyGroup.pRouteSlope);
                                dEndSlopeSTARight = GetMeasureAtPoint(pL2.Points[pL2.PointCount - 1], MyGroup.pRouteSlope);

                                dBeginEqSTARight = GetMeasureAtPoint(pL2.Points[0], MyGroup.pRouteEquation);
                                dEndEqSTARight = GetMeasureAtPoint(pL2.Points[pL2.PointCount - 1], MyGroup.pRouteEquation);

                                pRightTile.dBeginStation = dBeginSTARight;
                                pRightTile.dEndStation = dEndSTARight;
                                pRightTile.dBeginSlopeStation = dBeginSlopeSTARight;
                                pRightTile.dEndSlopeStation = dEndSlopeSTARight;
                                pRightTile.dBeginEquationStation = dBeginEqSTARight;
                                pRightTile.dEndEquationStation = dEndEqSTARight;

                                pRightTile.CoordsLeft = pMidPointLeft.Coordinate2D;
                                pRightTile.CoordsRight = pMidPointRight.Coordinate2D;

                                // The right tile takes the next page number; tiles after it are
                                // not renumbered here.
                                pRightTile.iPage = pOriginalTile.iPage + 1;
                                pRightTile.pPolygon = pPolygonRight;

                                pRightTile.bSplit = false;
                                // updated rotation angle after splitting tile
                                pRightTile.dRotationAngle = pOriginalTile.dRotationAngle;

                                // Same elevation steps as the left half; an error clears MyGroup
                                // and returns.
                                try
                                {
                                    if (SurfaceList != null)
                                    {
                                        double dMinimumZ = 0.0;
                                        double dMaximumZ = 0.0;

                                        try
                                        {
                                            if (GetMinMaxZfromMultipleSurfacesInTile(SurfaceList.Where(x => x.Type != (int)Globals.SurfaceType.GraphFeature).Where(y => y.DrawInProfile).ToList(), pRightTile, ref dMinimumZ, ref dMaximumZ))
                                            {
                                                pRightTile.dMaximumZ = dMaximumZ;
                                                pRightTile.dMinimumZ = dMinimumZ;
                                                pRightTile.dElevationRange = pRightTile.dMaximumZ - pRightTile.dMinimumZ;
                                            }
                                            else
                                            {
                                                pRightTile.dMinimumZ = 0.0;
                                                pRightTile.dMaximumZ = 0.0;
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            pRightTile.dMaximumZ = dMaximumZ;
                                            pRightTile.dMinimumZ = dMinimumZ;
                                            pRightTile.dElevationRange = pRightTile.dMaximumZ - pRightTile.dMinimumZ;
                                        }

                                    }
                                    else
                                    {
                                        pRightTile.dMinimumZ = 0.0;
                                        pRightTile.dMaximumZ = 0.0;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Globals.ProgressBox.WriteLine($"Error getting elevation data for tile {pOriginalTile.iPage}:  {ex.Message}");
                                    MyGroup = null;
                                    return;
                                }
                            }
                            catch (Exception ex)
                            {
                                if (ex.Message.ToString().ToLower().Contains("empty geometry"))
                                {
                                    Globals.ProgressBox.WriteLine($"The tile for page {pOriginalTile.iPage + 1} could not be generated.");
                                }
                                else
                                {
                                    Globals.ProgressBox.WriteLine("Error making tile for AID " + MyGroup.AID.ToString() + ", Tile number " + (MyGroup.pTiles.Count + 1).ToString() + ": " + ex.Message);
                                    System.Windows.MessageBox.Show(ex.Message);
                                }
                            }


                        }

                        catch (Exception ex)
                        {
                            Globals.ProgressBox.WriteLine("Could not split polygon: " + ex.Message + ".  " + ex.StackTrace);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                Globals.ProgressBox.WriteLine("Error splitting polygon element:  " + ex.Message);

            }
        }

        /// <summary>
        /// Multiplies by 180/π: π/4 radians gives 45.
        /// </summary>
        private double RadiansToDegrees(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        /// <summary>
        /// Multiplies by π/180: 90 degrees gives π/2.
        /// </summary>
        private double DegreesToRadians(double degrees)
        {
            return degrees * (Math.PI / 180.0);
        }

    }
}
