/*
 * Converts between distance along an M-aware polyline, its M values (stations) and map points
 * using the ArcGIS GeometryEngine, clamping out-of-range input to the route ends and mostly
 * rounding stations to two decimals. It also finds elevations along a profile, from a Surface's
 * list of SurfDef station/elevation entries or from DataTable rows, by nearest-entry search,
 * neighbour lookup and linear interpolation. ConvertBeforeToAfterMeasure chains point, distance
 * and measure lookups. GetMinMaxZfromMultipleSurfacesInTile builds on GetSurfDefBetween, which
 * calls getOrCreateSurfDefBetween, which uses GetClosestSD, GetPrevSD, GetNextSD and ElevationAt.
 * Most failures are logged to Globals.ProgressBox and reported through return values such as -1,
 * NaN, null, 0 or false instead of exceptions.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace LightningNexGen {
    public static partial class GlobalFunctions {

        /// <summary>
        /// Finds the lowest and highest elevation that any of the given surfaces reaches between
        /// the tile's begin and end stations. Each surface contributes the min and max of its
        /// GetSurfDefBetween range after NaN elevations are dropped. It returns true with the min
        /// of the minimums and the max of the maximums. If no surface contributes, Min() on the
        /// empty list throws, and the outer catch sets both outputs to 0 and returns false. An
        /// empty surface list also returns false with both outputs set to 0.
        /// </summary>
        public static bool GetMinMaxZfromMultipleSurfacesInTile(List<Surface> lstOfSurfaces, Tile tile, ref double MinElevation, ref double MaxElevation, bool useMTile = false) {
            try {
                List<double> lstOfMinElevations = new();
                List<double> lstofMaxElevations = new();
                if (lstOfSurfaces.Count > 0) {
                    foreach (Surface pSurface in lstOfSurfaces) {
                        if (pSurface != null) {
                            List<SurfDef> lstSurfaceDef = pSurface.SurfaceDef.ToList();

                            if (lstSurfaceDef.Count > 0) {
                                lstSurfaceDef.RemoveAll(x => double.IsNaN(x.Elevation));
                                double dMin = 0;
                                double dMax = 0;

                                // The range gets extra entries at both tile ends. These are built
                                // with calcElevation false, so they carry the elevation of the
                                // entry before the closest one. A null result from
                                // GetSurfDefBetween makes the next RemoveAll throw, and the inner
                                // catch absorbs that.
                                lstSurfaceDef = GetSurfDefBetween(pSurface, tile.dBeginStation, tile.dEndStation, true);
                                try {
                                    lstSurfaceDef.RemoveAll(x => double.IsNaN(x.Elevation));
                                    // Min and Max throw on an empty list, for example when every
                                    // elevation in range is NaN. The catch then leaves this
                                    // surface out. Both values are added only after both are
                                    // computed, so the two lists stay the same length.
                                    dMin = lstSurfaceDef.Min(x => x.Elevation);
                                    dMax = lstSurfaceDef.Max(x => x.Elevation);
                                    lstOfMinElevations.Add(dMin);
                                    lstofMaxElevations.Add(dMax);
                                } catch (Exception) {
                                }
                            }
                        }
                    }
                    // For example, surfaces spanning 100–120 and 95–110 give 95 and 120.
                    MinElevation = lstOfMinElevations.Min();
                    MaxElevation = lstofMaxElevations.Max();
                    return true;
                } else if (lstOfSurfaces.Count == 0) {
                    MinElevation = 0;
                    MaxElevation = 0;
                    return false;
                }
            } catch (Exception) {
                MinElevation = 0;
                MaxElevation = 0;
            }
            return false;
        }

        /// <summary>
        /// Converts the measurement "M" from the linear unit sytem of route A to the linear unit system of route B, based on the equal part to part mapping at the distance along the route.
        /// The units are not necessarily the same, but the measurements use the same format on both routes. 
        /// </summary>
        /// <param name="M">Measure to be converted in terms of the base linear unit system associated with the Polyline class.</param>
        /// <param name="pRouteBefore">Route to get the linear distance from.</param>
        /// <param name="pRouteAfter">Route to get the M value from.</param>
        /// <returns>The measure on the target route.</returns>
        public static double ConvertBeforeToAfterMeasure(double M, Polyline pRouteBefore, Polyline pRouteAfter) {
            try {
                // The measure carries across as an absolute length along the line, not a ratio. A
                // measure 250 length units along the before route becomes the M at 250 units along
                // the after route, and a distance past the after route's end gives its maximum M.
                // If the distance lookup throws, GetDistanceAtPoint returns -1, and
                // GetMeasureAtDistance then answers with the after route's minimum M.
                MapPoint pMapPoint = GetPointAtMeasure(M, pRouteBefore);

                return GetMeasureAtDistance(GetDistanceAtPoint(pRouteBefore, pMapPoint), pRouteAfter);
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("Error getting distance at measure: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// Projects the point onto the nearest place on the route, with no segment extension, and
        /// returns the length from the route's start to that place. A point off the line still gets
        /// a distance. Any exception yields -1.
        /// </summary>
        public static double GetDistanceAtPoint(Polyline pRouteLine, MapPoint pPoint) {
            double dResult = 0;
            try {
                GeometryEngine.Instance.QueryPointAndDistance(pRouteLine, SegmentExtensionType.NoExtension, pPoint, AsRatioOrLength.AsLength, out dResult, out _, out _);
                return dResult;
            } catch (Exception) { }
            return -1;
        }

        public static double GetDistanceAtMeasure(double M, Polyline pRouteLine) {
            double dResult = 0;
            double dMin = -1;
            double dMax = -1;
            try {
                GeometryEngine.Instance.GetMinMaxM(pRouteLine, out dMin, out dMax);
                if (M >= dMax) {  //return the full length of the line if we are past the end.
                    return pRouteLine.Length;
                } else if (M <= dMin) {  //return zero distance if we are past the start.
                    return 0;
                }

                // GetDistancesAtM lists every distance where the route takes this M, which can be
                // more than one when measures are not monotonic. The first one listed is used. An
                // empty list leaves the result at 0, and an exception returns -1.
                IReadOnlyList<double> lstDistance = GeometryEngine.Instance.GetDistancesAtM(pRouteLine, AsRatioOrLength.AsLength, M);
                if (lstDistance.Count > 0) {
                    dResult = lstDistance[0];
                }

                return dResult;
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("Error getting point at measure: " + ex.Message);
                return -1;
            }
        }

        public static MapPoint GetPointAtMeasure(double M, Polyline polyline) {
            // Rounding to two decimals happens before the range checks and the lookup, so M =
            // 105.678 is looked up as 105.68. The min and max are rounded the same way, but only
            // for the comparisons.
            double measure = Math.Round(M, 2);
            if (polyline == null) {
                Globals.ProgressBox.WriteLine($"The polyline parameter is null.  Cannot get point at measure {measure}.");
                return null;
            }

            double dMin = double.NaN;
            double dMax = double.NaN;
            try {
                GeometryEngine.Instance.GetMinMaxM(polyline, out dMin, out dMax);
                double round_dMin = Math.Round(dMin, 2);
                double round_dMax = Math.Round(dMax, 2);

                // A measure equal to the rounded minimum also takes this branch and logs: min
                // 100.004 and M 100.003 both round to 100.00. The point is fetched at the
                // unrounded minimum so that it lies on the line.
                if (measure <= round_dMin) {
                    Globals.ProgressBox.WriteLine($"Could not get point at measure {measure}: The value is lower than the minimum boundary of the line.  Returning the first point instead.");
                    Multipoint mp = GeometryEngine.Instance.GetPointsAtM(polyline, dMin, 0);
                    return mp.Points[0]; //first point
                }

                // Same as the minimum case, but fetched at the unrounded maximum, taking the last
                // point returned.
                if (measure >= round_dMax) {
                    Globals.ProgressBox.WriteLine($"Could not get point at measure {measure}: The value is higher than the maximum boundary of the line.  Returning the last point instead.");
                    Multipoint mp1 = GeometryEngine.Instance.GetPointsAtM(polyline, dMax, 0);
                    return mp1.Points[mp1.Points.Count - 1]; //last point
                }

                // Offset 0 keeps the point on the line itself. No point, an empty point or any
                // exception gives null, so callers must handle null.
                Multipoint pointMp = GeometryEngine.Instance.GetPointsAtM(polyline, measure, 0);
                MapPoint pPoint = null;
                if (pointMp.PointCount > 0) {
                    pPoint = pointMp.Points[0]; //Since we are using distactance = 0, the only point returned should be the (x,y,z). therefore the first point.
                }
                if ((pPoint != null) && !pPoint.IsEmpty) {
                    return pPoint;
                }
                return null;
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine($"Error getting point at measure ({measure}).  Min: {dMin}  Max: {dMax}.  Error: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Projects the point onto the route to get a distance and converts it to M with
        /// GetMeasureAtDistance. The result is clamped to the route's M range rounded to two
        /// decimals, then returned rounded to two decimals. A NaN from the conversion fails both
        /// comparisons and falls through to the NaN branch. Any exception also returns NaN.
        /// </summary>
        public static double GetMeasureAtPoint(MapPoint pInPoint, Polyline pRouteLine) {
            try {
                double dDistance = -1;
                double dMin = double.NaN;
                double dMax = double.NaN;
                double dResult = double.NaN;
                GeometryEngine.Instance.GetMinMaxM(pRouteLine, out dMin, out dMax);
                GeometryEngine.Instance.QueryPointAndDistance(pRouteLine, SegmentExtensionType.NoExtension, pInPoint, AsRatioOrLength.AsLength, out dDistance, out _, out _);

                dResult = GetMeasureAtDistance(dDistance, pRouteLine);

                // A result equal to the unrounded bound is clamped without logging. With min
                // 99.996, distance 0 makes GetMeasureAtDistance return 99.996, which is <= 100.00,
                // so 100.00 is returned silently.
                if (dResult <= Math.Round(dMin, 2)) {
                    if (dResult != dMin) {
                        Globals.ProgressBox.WriteLine($"The Measure is out of bounds. M: ({dResult}). Distance: {dDistance}: The value is lower than the minimum boundary of the line.  Returning the lowest M value.");

                    }
                    dResult = Math.Round(dMin, 2); //lowest M in line
                } else if (dResult >= Math.Round(dMax, 2)) {
                    if (dResult != dMax) {
                        Globals.ProgressBox.WriteLine($"The Measure is out of bounds. M: ({dResult}). Distance: {dDistance}: The value is higher than the maximum boundary of the line.  Returning the highest M value.");
                    }
                    dResult = Math.Round(dMax, 2); //highest M in line
                }

                if (!double.IsNaN(dResult)) {
                    return Math.Round(dResult, 2);
                } else {
                    Globals.ProgressBox.WriteLine($"Could not get measure at point by distance ({Math.Round(dDistance, 2)}) ({dResult}).  Min: {dMin}  Max: {dMax}.  The measure value is not a number.");
                    return double.NaN;
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("Could not get measure at point by distance.  Error: " + ex.Message);
                return double.NaN;
            }
        }

        /// <summary>
        /// Gets a station for a distance-from-beginningofpolyline point along a polyline with M values.
        /// </summary>
        public static double GetMeasureAtDistance(double dDistance, Polyline pRouteLine) {
            // Distances at or past the line length return the maximum M, and distances at or
            // before 0 return the minimum M, both unrounded. Only interior results are rounded to
            // two decimals. GetMsAtDistance yields two M values and only the first is kept.
            // Exceptions are logged and give NaN.
            double dResult = 0, min = 0, max = 0;
            try {
                GeometryEngine.Instance.GetMinMaxM(pRouteLine, out min, out max);

                if (dDistance >= pRouteLine.Length) {  //return the max value on the line if we are past the end.
                    return max;
                } else if (dDistance <= 0) {  //return the min value on the line if we are past the start.
                    return min;
                }

                double dStation = double.NaN;
                GeometryEngine.Instance.GetMsAtDistance(pRouteLine, dDistance, AsRatioOrLength.AsLength, out dStation, out _);
                dResult = Math.Round(dStation, 2);
                return dResult;
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("Error getting distance at measure: " + ex.Message);
            }
            return double.NaN;
        }

        /// <summary>
        /// Reads the station at one distance on three routes and writes each into its ref output.
        /// It shows a message box and returns, leaving every output untouched, unless both the
        /// horizontal and slope routes carry M values. The equation route is not checked for M
        /// here. dStationCalculated is set to -1 and nothing else in this method assigns it.
        /// </summary>
        public static void GetMeasureAtDistance(double dDistanceOnLine, Polyline pRouteHorizontal, Polyline pRouteSlope, Polyline pRouteEquation,
                                                ref double dStationH, ref double dStationS, ref double dStationE, ref double dStationCalculated,
                                                long AID, Globals.AlignmentType AType = Globals.AlignmentType.Horizontal, bool bCalculateSlope = false) {
            try {
                if (!pRouteHorizontal.HasM || !pRouteSlope.HasM) {
                    MessageBox.Show($"The alignment you selected is not M-Aware (AID {AID}.)", "Lightning NexGen", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                double dHMin = 0, dHMax = 0, dSMin = 0, dSMax = 0, dEMin = 0, dEMax = 0;
                GeometryEngine.Instance.GetMinMaxM(pRouteHorizontal, out dHMin, out dHMax);
                GeometryEngine.Instance.GetMinMaxM(pRouteSlope, out dSMin, out dSMax);
                GeometryEngine.Instance.GetMinMaxM(pRouteEquation, out dEMin, out dEMax);

                dStationCalculated = -1;
                // Each lookup has its own try. A failure on one route leaves that output at the
                // value the caller passed in, and the other lookups still run.
                try {
                    GeometryEngine.Instance.GetMsAtDistance(pRouteHorizontal, dDistanceOnLine, AsRatioOrLength.AsLength, out dStationH, out _);
                } catch (Exception) { }

                try {
                    GeometryEngine.Instance.GetMsAtDistance(pRouteSlope, dDistanceOnLine, AsRatioOrLength.AsLength, out dStationS, out _);
                } catch (Exception) { }

                try {
                    GeometryEngine.Instance.GetMsAtDistance(pRouteEquation, dDistanceOnLine, AsRatioOrLength.AsLength, out dStationE, out _);
                } catch (Exception) { }

                // These end clamps run after the lookups and override them, and each route is
                // compared with its own length. Only a distance of exactly 0 is replaced by the
                // minimum. A negative distance keeps whatever the lookup produced.
                if (dDistanceOnLine >= pRouteHorizontal.Length) {  //return the max value on the line if we are past the end.
                    dStationH = dHMax;
                } else if (dDistanceOnLine == 0) {  //return the min value on the line if we are past the start.
                    dStationH = dHMin;
                }

                if (dDistanceOnLine >= pRouteSlope.Length) {  //return the max value on the line if we are past the end.
                    dStationS = dSMax;
                } else if (dDistanceOnLine == 0) {  //return the min value on the line if we are past the start.
                    dStationS = dSMin;
                }

                if (dDistanceOnLine >= pRouteEquation.Length) {  //return the max value on the line if we are past the end.
                    dStationE = dEMax;
                } else if (dDistanceOnLine == 0) {  //return the min value on the line if we are past the start.
                    dStationE = dEMin;
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("Error getting measure at distance  " + ex.Message);
            }
        }

        /// <summary>
        /// Adds the point to the graphics layer with the given symbol. A null point is ignored, and
        /// the element returned by AddElement is discarded.
        /// </summary>
        public static void DrawPointX(MapPoint pt, GraphicsLayer gl, CIMPointSymbol ptSym) {
            if (pt != null) {
                _ = gl.AddElement(pt, ptSym, "", false);
            }
        }

        /// <summary>
        /// Looks up a category in the shared MaterialFunctions.MaterialCategoryList by exact,
        /// case-sensitive name. Null on either side counts as an empty string, so a null name
        /// matches a category whose name is null or empty. With duplicate names the first in list
        /// order wins. Returns null when nothing matches.
        /// </summary>
        public static MaterialCategory GetMaterialCategoryByName(string sMaterialCategory) {
            try {
                //Check out linq way.  Requires variables to match exactly (case-sensative) by name.
                MaterialCategory pMatCat = MaterialFunctions.MaterialCategoryList.FirstOrDefault(x => (x.MatCategory ?? "") == (sMaterialCategory ?? ""));
                if (pMatCat != null) {
                    return pMatCat;
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine(ex.Message);
            }

            //Human-friendly way... and another way of finding the same results
            try {
                // The loop applies the same test as the query above, so it can return something
                // only when that query threw. Errors from either are logged.
                foreach (MaterialCategory category in MaterialFunctions.MaterialCategoryList) {
                    if ((category.MatCategory ?? "") == (sMaterialCategory ?? "")) {
                        return category; //don't loop anymore... we found it.
                    }
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine(ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns the entry whose station is nearest the target. If ClosestBy yields null, the
        /// fallback sorts by absolute station difference. OrderBy is stable, so on a tie the entry
        /// earlier in the list wins, and an empty list gives null. Exceptions are logged and give
        /// null.
        /// </summary>
        private static SurfDef GetClosestSD(List<SurfDef> surfDefs, double targetStation) {
            try {
                SurfDef closestPoint = surfDefs.ClosestBy(targetStation, p => p.Station);

                if (closestPoint == null) {
                    //Linq Way
                    return surfDefs.OrderBy(point => Math.Abs(point.Station - targetStation)).FirstOrDefault();
                } else {
                    return closestPoint;
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine($"An error occurred while creating the surf definition.  {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Returns the entry just before currentSD by list position, so it is the next lower
        /// station only when the list is ordered by station. The first entry returns itself, which
        /// lets callers at the start interpolate over a zero-length span. Null comes back for a
        /// null or unfound entry and for lists with fewer than two entries.
        /// </summary>
        private static SurfDef GetPrevSD(List<SurfDef> surfDefs, SurfDef currentSD) {
            try {
                if (surfDefs.Count > 1) {
                    int nIndex = -1;
                    SurfDef prevSD = null;

                    if (currentSD != null) {
                        // IndexOf uses the list's equality comparison. Callers pass the very
                        // object GetClosestSD returned from the same list.
                        nIndex = surfDefs.IndexOf(currentSD);
                    } else {
                        return null;
                    }

                    if (nIndex < 0) {
                        return null;
                    } else if (nIndex == 0) {
                        prevSD = surfDefs[nIndex];
                    } else if ((nIndex > 0) && (nIndex <= (surfDefs.Count - 1))) {
                        prevSD = surfDefs[nIndex - 1];
                    } else {
                        return null;
                    }
                    return prevSD;
                } else {
                    return null;
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("An error occurred while collecting the previous surface definition:  " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Mirror of GetPrevSD: returns the entry just after currentSD by list position. The last
        /// entry returns itself. Null, unfound and short-list cases behave the same way.
        /// </summary>
        private static SurfDef GetNextSD(List<SurfDef> surfDefs, SurfDef currentSD) {
            try {
                if (surfDefs.Count > 1) {
                    int nIndex = -1;
                    SurfDef nextSD = null;

                    if (currentSD != null) {
                        nIndex = surfDefs.IndexOf(currentSD);
                    } else {
                        return null; //nothing to compare too.
                    }

                    if (nIndex < 0) {
                        return null;
                    } else if (nIndex == (surfDefs.Count - 1)) {
                        nextSD = surfDefs[surfDefs.Count - 1];
                    } else if ((nIndex >= 0) && (nIndex <= (surfDefs.Count - 1))) {
                        nextSD = surfDefs[nIndex + 1];
                    } else {
                        return null;
                    }
                    return nextSD;
                } else {
                    return null;
                }
            } catch (Exception ex) {
                Globals.ProgressBox.WriteLine("An error occurred while collecting the next surface definition:  " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sorts the surface's entries by station. Stations at or beyond either end get the end
        /// entry's elevation. Otherwise a binary search finds the bracketing pair and interpolates
        /// between them. An empty definition throws ArgumentException. NaN elevations are not
        /// filtered out.
        /// </summary>
        public static double ElevationAt(Surface surface, double station) {
            var pts = surface.SurfaceDef.OrderBy(x => x.Station).ToList();
            if (pts == null || pts.Count == 0) {
                throw new ArgumentException("no points");
            }

            if (station <= pts[0].Station) {
                return pts[0].Elevation;
            }

            if (station >= pts[pts.Count - 1].Station) {
                return pts[pts.Count - 1].Elevation;
            }

            int i = 0;
            int j = pts.Count - 1;

            // Invariant: pts[i].Station <= station < pts[j].Station, and the loop ends when i and
            // j are adjacent. For stations 0, 10, 20, 30 and target 14: m=1 sets i=1, m=2 sets
            // j=2, and the loop stops to interpolate between 10 and 20. With repeated stations, i
            // moves to the last one not above the target.
            while (i + 1 < j) {
                int m = (i + j) / 2;
                if (pts[m].Station <= station) {
                    i = m;
                } else {
                    j = m;
                }
            }

            return ElevationAt(pts[i], pts[j], station);
        }

        /// <summary>
        /// Linear interpolation between two entries. t is not clamped, so a station outside a..b
        /// extrapolates along the same grade. Example: a at station 10 with 5031 and b at 20 with
        /// 5030 give t = 0.25 at station 12.5, and 5031 − 0.25 = 5030.75.
        /// </summary>
        public static double ElevationAt(SurfDef a, SurfDef b, double station) {
            try {
                // Entries with nearly the same station would divide by zero. This happens when a
                // neighbour lookup returns the entry itself at a list end, and a's elevation is
                // returned.
                if (Math.Abs(b.Station - a.Station) < 1e-12) {
                    return a.Elevation;
                }

                double t = (station - a.Station) / (b.Station - a.Station);
                return a.Elevation + t * (b.Elevation - a.Elevation);
            } catch (Exception ex) {
                // The fallback prefers b's elevation, then a's, and gives NaN when both are NaN.
                Globals.ProgressBox.WriteLine($"An error occurred while getting elevation between surface definitions.  {ex.Message}");
                if (!double.IsNaN(b.Elevation)) {
                    return b.Elevation;
                } else if (!double.IsNaN(a.Elevation)) {
                    return a.Elevation;
                } else {
                    return double.NaN;
                }
            }
        }

        /// <summary>
        /// Returns the closest existing entry when its station and targetStation round to the same
        /// whole number; otherwise it builds a new entry at the target. With calcElevation true,
        /// the new entry interpolates between the closest entry and its neighbour on the target's
        /// side. With false, it copies the elevation of the entry before the closest one, even
        /// though the interpolation is still computed. Errors are logged and give null.
        /// </summary>
        public static SurfDef getOrCreateSurfDefBetween(List<SurfDef> surfDefs, double targetStation, bool calcElevation = false) {
            SurfDef listSD;
            SurfDef SD;
            SurfDef prevSD;
            SurfDef nextSD;
            try {
                listSD = GetClosestSD(surfDefs, targetStation);//listSD is the closest point the the target.  It might be slightly above or below the target aw well
                if (listSD != null) {
                    prevSD = GetPrevSD(surfDefs, listSD); //the point below the closest one.
                    nextSD = GetNextSD(surfDefs, listSD); //the point above the closest one.
                    SD = null;
                    // Math.Round without a mode rounds to the nearest whole number with halves to
                    // even, so a match can be nearly a unit off. Target 12.4 and closest 12.0 both
                    // give 12, so the entry at 12.0 is returned. Target 12.6 gives 13, so a new
                    // entry is built.
                    if (Math.Round(listSD.Station) == Math.Round(targetStation)) { //they are the same point anyway.
                        SD = listSD;
                    } else {
                        //the sdef value is not in the profile, create between points... again, we need to know the grade
                        double elevation = targetStation > listSD.Station ? ElevationAt(listSD, nextSD, targetStation) : ElevationAt(prevSD, listSD, targetStation);
                        if (calcElevation) {
                            SD = new SurfDef(targetStation, elevation, -1, -1, -1, targetStation);
                        } else {
                            // In a single-entry list prevSD is null, so unless the stations round
                            // equal this path ends in the catch and returns null.
                            SD = new SurfDef(targetStation, prevSD.Elevation, -1, -1, -1, targetStation);
                        }
                    }
                    return SD;
                }

                Globals.ProgressBox.WriteLine($"There was no close surfdef to the {targetStation} the surface definition.  Surface Definition Records: {surfDefs.Count}");
                return null;
            } catch (Exception ex) { Globals.ProgressBox.WriteLine($"An error occurred while creating the surface definition.  {ex.Message}"); }
            return null;
        }

        /// <summary>
        /// Retrieves a list of SurfDef objects between dBegin and dEnd
        /// </summary>
        /// <param name="calculateForBeginAndEnd">If true, surface definitions at dBegin and dEnd are added to the list, created where none exist.</param>
        public static List<SurfDef> GetSurfDefBetween(Surface surface, double dBegin, double dEnd, bool calculateForBeginAndEnd = false) {
            List<SurfDef> listSurfDef = null;

            try {
                // The filter is inclusive at both ends and sorted by station. Exceptions, such as
                // from a null surface, are logged and return null.
                listSurfDef = surface.SurfaceDef.Where(s => s.Station >= dBegin && s.Station <= dEnd).ToList().OrderBy(x => x.Station).ToList();
                if (!calculateForBeginAndEnd) {
                    return listSurfDef;
                }

                SurfDef SDBegin = null;
                SurfDef SDEnd = null;
                if (calculateForBeginAndEnd) {
                    // Begin and end entries are searched over the whole unfiltered definition with
                    // calcElevation false, then placed first and last. When an existing in-range
                    // entry's station rounds to dBegin or dEnd, that same object is returned. It
                    // can then appear twice: once from the filter and once at the end it was added
                    // to.
                    SDBegin = getOrCreateSurfDefBetween(surface.SurfaceDef.ToList(), dBegin, false);
                    SDEnd = getOrCreateSurfDefBetween(surface.SurfaceDef.ToList(), dEnd, false);
                }
                if (calculateForBeginAndEnd) {
                    if (SDBegin != null) {
                        listSurfDef.Insert(0, SDBegin);
                    }

                    if (SDEnd != null) {
                        listSurfDef.Add(SDEnd);
                    }
                }

                listSurfDef.OrderBy(x => x.Station).ToList();
                return listSurfDef;
            } catch (Exception ex) { Globals.ProgressBox.WriteLine($"Error collecting Surface Definition between {dBegin} and {dEnd}: {ex.Message}"); }
            return null;
        }

        /// <summary>
        /// dDistance is used as the target station. With the default calcElevation of false, a
        /// station off an existing entry returns the elevation of the entry before the closest one,
        /// not an interpolated value. A null result makes .Elevation throw, and NaN is returned.
        /// </summary>
        public static double GetElevationAtStation(Surface surface, double dDistance) {
            try {
                return getOrCreateSurfDefBetween(surface.SurfaceDef.ToList(), dDistance).Elevation;
            } catch (Exception ex) { Globals.ProgressBox.WriteLine($"Could not get elevation due to an error: {ex.Message}"); }
            return double.NaN;
        }

        /// <summary>
        /// Same lookup over a caller-supplied list, but failure returns 0 instead of NaN, so a
        /// failed lookup is indistinguishable from elevation 0.
        /// </summary>
        public static double GetElevationAtStationBetweenSurfDefs(List<SurfDef> surfdefs, double dDistance) {
            try {
                return getOrCreateSurfDefBetween(surfdefs, dDistance).Elevation;
            } catch (Exception ex) { Globals.ProgressBox.WriteLine($"Could not get elevation due to an error: {ex.Message}"); }
            return 0;
        }

        /// <summary>
        /// Linearly interpolates an elevation at dStation from a table with a Station column and
        /// the named elevation column, both read by casting to double. The bracketing rows are the
        /// highest station at or below dStation and the lowest at or above it. A missing side is
        /// filled by the first or last row by station, so stations outside the table get the end
        /// row's elevation. An empty table, a DBNull in the chosen rows or a NaN elevation gives
        /// NaN.
        /// </summary>
        public static double GetElevationAtStationFromDataTable(DataTable ProfileDT, double dStation, string sElevationField = "Elevation") {
            if (ProfileDT.Rows.Count > 0) {
                DataRow[] ascRows = ProfileDT.Select("", "Station ASC");
                DataRow[] descRows = ProfileDT.Select("", "Station DESC");

                // The invariant culture keeps a period as the decimal separator in the filter
                // expression whatever the machine's locale, which DataTable expressions need to
                // parse the number.
                string sStation = dStation.ToString(CultureInfo.InvariantCulture);
                // When a row sits exactly on dStation, both selections return it, so before and
                // after are the same row.
                DataRow[] DTRowsBefore = ProfileDT.Select($"Station <= {sStation}", "Station DESC");  //0
                DataRow[] DTRowsAfter = ProfileDT.Select($"Station >= {sStation}", "Station ASC");  //20

                DataRow DRBefore = null;
                DataRow DRAfter = null;
                if (DTRowsBefore.Length > 0) {
                    DRBefore = DTRowsBefore[0];
                }
                if (DTRowsAfter.Length > 0) {
                    DRAfter = DTRowsAfter[0];
                }

                //before
                double elevationBeforeFt;  //5031  = ft
                double sBefore;  // = 10
                if (DRBefore != null) {
                    // A failed elevation cast becomes NaN. The Station casts are outside any try,
                    // so a Station value that is not a double throws to the caller.
                    if (!(DRBefore[sElevationField] is DBNull)) {
                        try {
                            elevationBeforeFt = (double)DRBefore[sElevationField];  //5031  = ft

                            // Station 0 returns the before elevation at once and skips
                            // interpolation.
                            if (dStation == 0) {
                                return elevationBeforeFt;
                            }
                        } catch (Exception) { elevationBeforeFt = double.NaN; }
                        sBefore = (double)DRBefore["Station"];  // = 10

                        if (dStation == 0) {
                            return elevationBeforeFt;
                        }
                    } else {
                        return double.NaN;
                    }
                } else if (!(ascRows[0]["Station"] is DBNull)) {
                    try {
                        elevationBeforeFt = (double)ascRows[0][sElevationField];  //5031  = ft
                        if (dStation == 0) {
                            return elevationBeforeFt;
                        }
                    } catch (Exception) { elevationBeforeFt = double.NaN; }

                    sBefore = (double)ascRows[0]["Station"];  // = 10

                    if (dStation == 0) {
                        return elevationBeforeFt;
                    }
                } else {
                    return double.NaN;
                }

                //after
                double elevationAfterFt;
                double sAfter;  //20
                if (DRAfter != null) {
                    if (!(DRAfter[sElevationField] is DBNull)) {
                        try {
                            elevationAfterFt = (double)DRAfter[sElevationField];  //5030  = ft
                        } catch (Exception) { elevationAfterFt = double.NaN; }

                        sAfter = (double)DRAfter["Station"];  //20
                    } else {
                        return double.NaN;
                    }
                } else if (!(descRows[0][sElevationField] is DBNull)) {
                    try {
                        elevationAfterFt = (double)descRows[0][sElevationField];  //5030  = ft
                    } catch (Exception) {
                        elevationAfterFt = double.NaN;
                    }
                    sAfter = (double)descRows[0]["Station"];  //20
                } else {
                    return double.NaN;
                }

                //now calculate delta for STATION and Delta for Elevation at linear interperlolation
                if (double.IsNaN(elevationBeforeFt) | double.IsNaN(elevationAfterFt)) {
                    return double.NaN;
                }

                double result = 0;
                // before − (before − after) × t is the same as before + t × (after − before).
                if (sBefore != dStation) {
                    try {
                        double DFeature = dStation - sBefore;  // = 2.5
                        double DSample = sAfter - sBefore;  //20-10 = 10
                        double tS = DFeature / DSample;  // 2.5/10 = 0.25                  
                        // A zero station span arises when both sides are the same row, for example
                        // when dStation is beyond the last row. dStation − sBefore is nonzero
                        // here, so t is infinite. Setting t to 2 keeps the product finite: a row's
                        // elevation minus itself is 0, so that row's elevation is returned.
                        if (double.IsInfinity(tS)) { tS = 2; }

                        double elevfBefore = elevationBeforeFt;  // = 5031 feet
                        double elevfAfter = elevationAfterFt;  // = 5030 feet
                        double Edelta = (elevfBefore - elevfAfter) * tS;

                        result = (elevationBeforeFt - Edelta);

                    } catch (Exception ex) {
                        Globals.ProgressBox.WriteLine($"Error getting first value for profile:  " + ex.Message);
                        return double.NaN;
                    }
                } else {
                    // dStation falls exactly on the before row, so its elevation is used directly.
                    result = elevationBeforeFt;
                }
                return result;
            } else { return double.NaN; }
        }
    }
}
