using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.CodeView;

namespace LightningNexGen
{
    /// <summary>
    /// Builds a dense profile (sample array) that:
    /// - Starts at (0, baseline) and moves to the first keyStation at baseline
    /// - At each keyStation: creates (xi-radius, -boreDepth), a corner at (xi, baseline), then (xi+radius, -boreDepth)
    /// - Finishes at (totalLength, baseline)
    /// Corners between the levels are then rounded with fillet arcs.
    /// </summary>
    public static class BoreProfileBottomEasing
    {
        /// <summary>
        /// Build the dense profile.
        /// </summary>
        /// <param name="keyStations">List of station numbers where a bore occurs (must be within 0..totalLength). Duplicates allowed; order does not matter (method will sort).</param>
        /// <param name="totalLength">Total alignment length (station units).</param>
        /// <param name="boreDepth">Positive value: negative elevation at bore bottom = -boreDepth.</param>
        /// <param name="radius">Station offset radius used to define the two transition points and tangency entry/exit.</param>
        /// <param name="baseline">Normal elevation (default 0).</param>
        /// <param name="samplesPerTransition">Number of extra samples used for interpolation (currently unused).</param>
        /// <returns>List of SurfDef2 samples representing the built profile.</returns>
        public static List<SurfDef2> Build(IList<double> keyStations, double totalLength, double boreDepth, double radius, double baseline = 0.0, int samplesPerTransition = 20)
        {
            // Every failure in building, including the two argument checks, ends here. The user
            // gets a message box, the error is logged, and the method returns null instead of
            // throwing, so callers must handle null.
            try
            {
                // totalLength must be positive. boreDepth may be zero, which puts the bore bottom
                // at elevation 0.
                if (totalLength <= 0) throw new ArgumentException(nameof(totalLength));
                if (boreDepth < 0) throw new ArgumentException(nameof(boreDepth));

                // sanitize and sort keyStations, keep only within range
                var ordered = (keyStations ?? Enumerable.Empty<double>())
                              .Where(s => s >= 0 && s <= totalLength + 0.01)
                              .OrderBy(s => s)
                              .ToArray();

                // ordered holds stations in 0..totalLength+0.01, sorted, with duplicates kept.
                // Negative stations and NaN are dropped, because every comparison with NaN is
                // false.
                var profile = new List<SurfDef2>();

                // Start at 0,0 (datum) then move to the first keystation building baseline:
                double currentStation = 0;
                // The profile always starts at station 0 on the baseline, whatever the first key
                // station is.
                profile.Add(new SurfDef2(currentStation, baseline));

                // With no usable key stations the result is two baseline points, (0, baseline) and
                // (totalLength, baseline), and no filleting is done.
                if (ordered.Length == 0)
                {
                    profile.Add(new SurfDef2(totalLength, baseline));
                    return profile;
                }

                // This is the baseline run up to the first key station. If that station is 0, this
                // repeats the start point and CollapseDuplicates removes it later.
                profile.Add(new SurfDef2(ordered[0], baseline));

                // For each keyStation xi, generate:
                //  - first transition point at (xi - radius, -boreDepth)  (i.e. the segment BEFORE first arc fillet)
                //  - fillet at (xi, 0)
                //  - second transition point at (xi + radius, -boreDepth)
                foreach (var xi in ordered)
                {
                    // Example: xi = 100 and radius = 5 give bottom points at 95 and 105 and the
                    // corner at 100.
                    double firstTransX = xi - radius;          // start of downward step before arc
                    double secondTransX  = xi + radius;          // end of upward step after arc
                    double filletX = xi;                         // arc fillet at the station of the bore marker

                    // Add the first point of the step-down (skipped for the first key station)
                    if (xi > ordered[0])
                    {
                        // The test is by value, so the first station and any duplicates of it get
                        // no bottom point before them. The profile reaches them along the
                        // baseline.
                        profile.Add(new SurfDef2(firstTransX, -boreDepth));
                    }



                    // Add the fillet center node (the corner) exactly at xi: elevation baseline. The arc is computed later by FilletAtByDistance.
                    profile.Add(new SurfDef2(filletX, baseline));

                    // Add the last point of the step-down (skipped for the last key station)
                    if (xi < ordered[^1])
                    {
                        // Likewise, the last station and its duplicates get no bottom point after
                        // them.
                        profile.Add(new SurfDef2(secondTransX, -boreDepth));
                    }
                    // After the loop this is ordered[^1] + radius. Example: last station 100 and
                    // radius 5 give 105.
                    currentStation = secondTransX;
                }

                // This is clamped so a last station within radius of the end adds no point past
                // totalLength. Example: totalLength 102, last station 100 and radius 5 give a
                // point at 102.
                profile.Add(new SurfDef2(Math.Min(currentStation, totalLength), baseline));
                // Finish at totalLength (ensure we include an endpoint at 0 (baseline))
                if (totalLength > currentStation)
                {
                    // This runs only when the last transition ends before totalLength. If
                    // currentStation + radius reaches totalLength, this point and the endpoint
                    // coincide and collapse to one.
                    profile.Add(new SurfDef2(Math.Min(currentStation+radius, totalLength), baseline));
                    profile.Add(new SurfDef2(totalLength, baseline));                    
                }

                // Now ensure the collection has ALL the points in sorted order (they should already be sorted)
                var sorted = profile.OrderBy(p => p.Station).ToList();

                // Collapse duplicate stations (exact duplicates) - slight float tolerance:
                sorted = CollapseDuplicates(sorted, eps: 1e-6);


                // Now re-evaluate each interior point for fillet possibility
                try
                {

                    int n = sorted.Count;
                    // fr is the number of arc segments per fillet. Each fillet replaces B with fr
                    // + 3 points: t1, fr + 1 arc samples, then t2. With 15 that is 18 points.
                    int fr = 15;
                    sorted = sorted.OrderBy(p => p.Station).ToList();
                    for (int i = 1; i < n - 1; i++)
                    {
                        // Elevations are compared with exact ==. This matches the baseline and
                        // -boreDepth values stored above. Points made by a fillet match only where
                        // the arithmetic returns the same value, such as a tangent point on a
                        // level segment.
                        var A = sorted[i - 1];
                        var B = sorted[i];
                        var C = sorted[i + 1];

                        // identify corner type by elevations & station vs radius
                        if (A.Elevation == -boreDepth && B.Elevation == -boreDepth && C.Elevation == baseline)
                        {
                            // Bottom, bottom, baseline: B is the last bottom point before the
                            // rise. The bool result is not checked, so i advances whether or not
                            // points were inserted.
                            FilletAtByDistance(ref sorted, A, B, C, i, radius, fr);
                            i = i + fr - 1 + 1; // because we inserted fillet points; iterate past them
                            }
                        else if (A.Elevation == baseline && B.Elevation == -boreDepth && C.Elevation == -boreDepth)
                        {
                            // Baseline, bottom, bottom: B is the first bottom point after the
                            // drop.
                            FilletAtByDistance(ref sorted, A, B, C, i, radius, fr);
                            i = i + fr - 1 + 1; // because we inserted fillet points; iterate past them
                        }
                        else if (A.Elevation == baseline && B.Elevation == baseline && C.Elevation == -boreDepth)
                        {
                            // Baseline, baseline, bottom: B is the baseline corner where the drop
                            // begins.
                            FilletAtByDistance(ref sorted, A, B, C, i, radius, fr);
                            i = i + fr - 1 + 1; // because we inserted fillet points; iterate past them
                        }
                        else if (A.Elevation != baseline && B.Elevation == baseline && C.Elevation == baseline)
                        {
                            // Anything off the baseline, then baseline, baseline: B is the
                            // baseline corner where the rise ends.
                            FilletAtByDistance(ref sorted, A, B, C, i, radius, fr);
                            i = i + fr - 1 + 1; // because we inserted fillet points; iterate past them
                        }


                        // This re-sorts by station and can shorten the list, so later indices
                        // refer to the collapsed list.
                        sorted = CollapseDuplicates(sorted, eps: 1e-6);

                        // update n because inserted items increased count
                        n = sorted.Count - 1;

                    }

                    sorted = sorted.OrderBy(p => p.Station).ToList();
                    // final dedupe
                    sorted = CollapseDuplicates(sorted, eps: 1e-6);
                }
                catch (Exception ex)
                {
                    // A failure while filleting is only logged. The list is returned in whatever
                    // state it had reached, without the final sort and dedupe.
                    Globals.ProgressBox.WriteLine("Error creating constant line:  " + ex.Message, false);
                }

                return sorted;
            }
            catch(Exception ex)
            {
                MessageBox.Show("Error building automated surface.  " + ex.Message, "Lightning NexGen", MessageBoxButton.OK,MessageBoxImage.Error);
                Globals.ProgressBox.WriteLine("Error building automated surface.  " + ex.Message, false);
                return null;
            }
        }



        /// <summary>
        /// Replaces corner B at index with tangent points and a sampled arc tangent to BA and BC.
        /// The tangent length is distance, clamped to the shorter neighbouring segment. p1 must be
        /// allPoints[index], because B is removed by position, not by value. The list is left
        /// unchanged (false) for endpoints, for segments or tangent gaps under 1e-3, and for
        /// sin(θ/2) under 1e-3.
        /// </summary>
        private static bool FilletAtByDistance(ref List<SurfDef2> allPoints, SurfDef2 p0, SurfDef2 p1, SurfDef2 p2, int index, double distance, int arcResolution)
        {

            if (allPoints == null) return false;
            if (index <= 0 || index >= allPoints.Count - 1) return false; // can't fillet endpoints

            var A = p0;
            var B = p1;
            var C = p2;
            // Get unit direction vectors
            double ux = A.Station - B.Station;
            double uy = A.Elevation - B.Elevation;
            double vx = C.Station - B.Station;
            double vy = C.Elevation - B.Elevation;

            double lenu = Math.Sqrt(ux * ux + uy * uy);
            double lenv = Math.Sqrt(vx * vx + vy * vy);
            if (lenu < 1e-3 || lenv < 1e-3) return false; // degenerate

            // Clamp requested tangent distance so fillet doesn't exceed available length
            double desired = Math.Min(distance, Math.Min(lenu, lenv));

            // normalized
            double nux = ux / lenu;
            double nuy = uy / lenu;
            double nvx = vx / lenv;
            double nvy = vy / lenv;

            // desired tangent points on each segment (on B + n * desired)
            double t1x = B.Station + nux * desired;
            double t1y = B.Elevation + nuy * desired;
            double t2x = B.Station + nvx * desired;
            double t2y = B.Elevation + nvy * desired;

            // Check that tangent points are distinct
            double tdx = t2x - t1x;
            double tdy = t2y - t1y;
            if (Math.Sqrt(tdx * tdx + tdy * tdy) < 1e-3) return false;

            // interior angle at B
            double cos = nux * nvx + nuy * nvy;
            cos = Math.Max(-1.0, Math.Min(1.0, cos));
            // θ is the angle between BA and BC, both pointing away from B. It is π for collinear
            // points and near 0 when the path doubles back on itself.
            double angle = Math.Acos(cos);

            double halfTheta = angle * 0.5;
            double denomSin = Math.Sin(halfTheta);
            // This also keeps the divisor of d below away from zero.
            if (Math.Abs(denomSin) < 1e-3) return false;

            // desired is the tangent distance from the vertex; radius = tangent * tan(halfTheta)
            double tanHalf = Math.Tan(halfTheta);
            // Worked example: at a right angle θ/2 = 45° and tan = 1, so desired 5 gives a radius
            // of 5. The centre is then 5 / sin 45° ≈ 7.07 from B along the bisector.
            double radius = desired * tanHalf;

            // bisector direction unit
            double bx = nux + nvx;
            double by = nuy + nvy;
            double blen = Math.Sqrt(bx * bx + by * by);
            // When BA and BC point in opposite directions their sum vanishes, so the perpendicular
            // to BA is used as the bisector instead.
            if (blen < 1e-3)
            {
                bx = -nuy;
                by = nux;
                blen = Math.Sqrt(bx * bx + by * by);
            }
            bx /= blen;
            by /= blen;

            double d = radius / denomSin; // now center = B + bisector * d  (provides correct center radius)
            double centerx = p1.Station + bx * d;
            double centery = p1.Elevation + by * d;

            // compute angles
            double a1 = Math.Atan2(t1y - centery, t1x - centerx);
            double a2 = Math.Atan2(t2y - centery, t2x - centerx);
            double startAngle = a1;
            double endAngle = a2;

            // normalize to smaller arc
            double delta = endAngle - startAngle;
            while (delta <= -Math.PI) delta += Math.PI * 2.0;
            while (delta > Math.PI) delta -= Math.PI * 2.0;

            // Swapping keeps the sweep positive. After a swap the arc samples run from the t2 end
            // while t1 is still added first, so newPoints may not be in station order; Build
            // re-sorts afterwards.
            if (delta < 0)
            {
                // swap so we go CCW from start to end
                var tmp = startAngle;
                startAngle = endAngle;
                endAngle = tmp;
                delta = -delta;
            }

            // Build the new point list replacing B with arc points
            var newPoints = new List<SurfDef2>();

            // add tangent start
            newPoints.Add(new SurfDef2(t1x, t1y));

            // sample the arc including both of its endpoints
            for (int k = 0; k <= arcResolution; k++)
            {
                // arcResolution must be positive, because 0 makes tpar 0/0 = NaN.
                double tpar = (double)k / arcResolution;
                double ang = startAngle + tpar * delta;
                double ax = centerx + radius * Math.Cos(ang);
                double ay = centery + radius * Math.Sin(ang);
                newPoints.Add(new SurfDef2(ax, ay));
            }

            // add tangent end
            newPoints.Add(new SurfDef2(t2x, t2y));


            // Replace the B point in the list with the arc points
            // (we remove the single B point and insert newPoints in place)
            allPoints.RemoveAt(index);  // remove B
            // The first and last arc samples equal t1 and t2 up to rounding, so each tangent point
            // appears twice. CollapseDuplicates in Build drops copies within 1e-6.
            allPoints.InsertRange(index, newPoints); // insert tangent+arc+tangent in place of B

            return true;
        }


        /// <summary>
        /// This performs the same computation as FilletAtByDistance, step for step.
        /// </summary>
        private static bool FilletAtByDistance2(ref List<SurfDef2> allPoints, SurfDef2 p0, SurfDef2 p1, SurfDef2 p2, int index, double distance, int arcResolution)
        {

            if (allPoints == null) return false;
            if (index <= 0 || index >= allPoints.Count - 1) return false; // can't fillet endpoints

            var A = p0;
            var B = p1;
            var C = p2;
            // Get unit direction vectors
            double ux = A.Station - B.Station;
            double uy = A.Elevation - B.Elevation;
            double vx = C.Station - B.Station;
            double vy = C.Elevation - B.Elevation;

            double lenu = Math.Sqrt(ux * ux + uy * uy);
            double lenv = Math.Sqrt(vx * vx + vy * vy);
            if (lenu < 1e-3 || lenv < 1e-3) return false; // degenerate

            // Clamp requested tangent distance so fillet doesn't exceed available length
            double desired = Math.Min(distance, Math.Min(lenu, lenv));

            // normalized
            double nux = ux / lenu;
            double nuy = uy / lenu;
            double nvx = vx / lenv;
            double nvy = vy / lenv;

            // desired tangent points on each segment (on B + n * desired)
            double t1x = B.Station + nux * desired;
            double t1y = B.Elevation + nuy * desired;
            double t2x = B.Station + nvx * desired;
            double t2y = B.Elevation + nvy * desired;

            // Check that tangent points are distinct
            double tdx = t2x - t1x;
            double tdy = t2y - t1y;
            if (Math.Sqrt(tdx * tdx + tdy * tdy) < 1e-3) return false;

            // interior angle at B
            double cos = nux * nvx + nuy * nvy;
            cos = Math.Max(-1.0, Math.Min(1.0, cos));
            double angle = Math.Acos(cos);

            double halfTheta = angle * 0.5;
            double denomSin = Math.Sin(halfTheta);
            if (Math.Abs(denomSin) < 1e-3) return false;

            // desired is the tangent distance from the vertex; radius = tangent * tan(halfTheta)
            double tanHalf = Math.Tan(halfTheta);
            double radius = desired * tanHalf;

            // bisector direction unit
            double bx = nux + nvx;
            double by = nuy + nvy;
            double blen = Math.Sqrt(bx * bx + by * by);
            if (blen < 1e-3)
            {
                bx = -nuy;
                by = nux;
                blen = Math.Sqrt(bx * bx + by * by);
            }
            bx /= blen;
            by /= blen;

            double d = radius / denomSin; // now center = B + bisector * d  (provides correct center radius)
            double centerx = p1.Station + bx * d;
            double centery = p1.Elevation + by * d;

            // compute angles
            double a1 = Math.Atan2(t1y - centery, t1x - centerx);
            double a2 = Math.Atan2(t2y - centery, t2x - centerx);
            double startAngle = a1;
            double endAngle = a2;

            // normalize to smaller arc
            double delta = endAngle - startAngle;
            while (delta <= -Math.PI) delta += Math.PI * 2.0;
            while (delta > Math.PI) delta -= Math.PI * 2.0;

            if (delta < 0)
            {
                // swap so we go CCW from start to end
                var tmp = startAngle;
                startAngle = endAngle;
                endAngle = tmp;
                delta = -delta;
            }

            // Build the new point list replacing B with arc points
            var newPoints = new List<SurfDef2>();

            // add tangent start
            newPoints.Add(new SurfDef2(t1x, t1y));

            // sample the arc including both of its endpoints
            for (int k = 0; k <= arcResolution; k++)
            {
                double tpar = (double)k / arcResolution;
                double ang = startAngle + tpar * delta;
                double ax = centerx + radius * Math.Cos(ang);
                double ay = centery + radius * Math.Sin(ang);
                newPoints.Add(new SurfDef2(ax, ay));
            }

            // add tangent end
            newPoints.Add(new SurfDef2(t2x, t2y));


            // Replace the B point in the list with the arc points
            // (we remove the single B point and insert newPoints in place)
            allPoints.RemoveAt(index);  // remove B
            allPoints.InsertRange(index, newPoints); // insert tangent+arc+tangent in place of B

            return true;
        }





        // Collapse duplicates in station (and adjacent near-equal) - keeps first occurrence
        private static List<SurfDef2> CollapseDuplicates(List<SurfDef2> pts, double eps = 1e-6)
        {
            // The sort by station is stable, so points at the same station keep their order. A
            // point is dropped only when both its station and elevation are within eps of the last
            // kept point, so a vertical step at one station keeps both points. Example with eps
            // 1e-6: stations 0, 0.6e-6 and 1.2e-6 at one elevation keep 0 and 1.2e-6.
            var outp = new List<SurfDef2>();
            foreach (var p in pts.OrderBy(p => p.Station))
            {
                if (outp.Count == 0 || Math.Abs(outp[^1].Station - p.Station) > eps || Math.Abs(outp[^1].Elevation - p.Elevation) > eps)
                {
                    outp.Add(p);
                }
            }
            return outp;
        }


        /// <summary>
        /// Computes the arc tangent points on each adjacent segment, given vertex p1 and its two neighbors p0 (prev) and p2 (next).
        /// Returns false if the corner is nearly straight or the tangent length would exceed a segment length.
        /// </summary>
        private static bool ComputeFilletTangents(SurfDef p0, SurfDef p1, SurfDef p2, double radius,
                                                 out DoubleVec tangentOnPrev, out DoubleVec tangentOnNext)
        {
            // The outputs are assigned first so they hold (0,0) on every false return.
            tangentOnPrev = new DoubleVec(0, 0);
            tangentOnNext = new DoubleVec(0, 0);
            if (radius <= 0) return false;

            var a = new DoubleVec(p0.Station, p0.Elevation);
            var b = new DoubleVec(p1.Station, p1.Elevation);
            var c = new DoubleVec(p2.Station, p2.Elevation);

            DoubleVec v1 = a - b;
            DoubleVec v2 = c - b;

            double len1 = v1.Length();
            double len2 = v2.Length();
            if (len1 < 1e-12 || len2 < 1e-12) return false;

            DoubleVec u1 = v1 / len1;
            DoubleVec u2 = v2 / len2;

            double cosTheta = DoubleVec.Dot(u1, u2);
            cosTheta = Math.Max(-1.0, Math.Min(1.0, cosTheta));
            double theta = Math.Acos(cosTheta);

            // nearly straight corner -> no usable fillet
            if (theta < 1e-12) return false;

            double halfTheta = theta * 0.5;
            double sinHalf = Math.Sin(halfTheta);
            if (Math.Abs(sinHalf) < 1e-12) return false;

            double tanHalf = Math.Tan(halfTheta);
            if (Math.Abs(tanHalf) < 1e-12) return false;

            // tangent length along each segment
            double t = radius / tanHalf;

            // If tangent longer than segments, the fillet does not fit
            double maxTangent = Math.Min(len1, len2);
            // t must be strictly shorter than both neighbouring segments, or no tangents are
            // produced.
            if (t > maxTangent - 1e-12)
            {
                return false;
            }

            tangentOnPrev = b + u1 * t;
            tangentOnNext = b + u2 * t;
            return true;
        }

        /// <summary>
        /// Computes a point offset from (x0,y0) at angle (degrees) and distance (raw).
        /// Coordinates: X = Station, Y = Elevation. Angle measured CCW from positive X-axis (station).
        /// </summary>
        public static SurfDef2 PointAtAngleDegrees(double x0, double y0, double angleDeg, double distance)
        {
            // Example: (0,0) at 90° and distance 10 gives about (0, 10); cos 90° in doubles is
            // tiny but not exactly zero.
            var rad = angleDeg * Math.PI / 180.0;
            var stationNew = x0 + distance * Math.Cos(rad);
            var elevNew = y0 + distance * Math.Sin(rad);
            return new SurfDef2(stationNew, elevNew);
        }



        /// <summary>
        /// Calculates the angle of a corner based on the Station and Elevation of 3 points.
        /// </summary>
        /// <param name="A">The first point.</param>
        /// <param name="B">The second point (the corner).</param>
        /// <param name="C">The third point.</param>
        /// <returns>The angle of the corner in degrees.</returns>
        private static double CalculateAngle(SurfDef A, SurfDef B, SurfDef C)
        {
            // Calculate the vectors AB and BC
            double vectorABStation = B.Station - A.Station;
            // This uses AB and BC in travel order, so the result is the turn angle: 0° for
            // collinear points and 180° for a reversal. A repeated point gives 0/0 and the result
            // is NaN.
            double vectorABElevation = B.Elevation - A.Elevation;
            double vectorBCStation = C.Station - B.Station;
            double vectorBCElevation = C.Elevation - B.Elevation;

            // Calculate the dot product of AB and BC
            double dotProduct = vectorABStation * vectorBCStation + vectorABElevation * vectorBCElevation;

            // Calculate the magnitudes of AB and BC
            double vectorABMagnitude = Math.Sqrt(vectorABStation * vectorABStation + vectorABElevation * vectorABElevation);
            double vectorBCMagnitude = Math.Sqrt(vectorBCStation * vectorBCStation + vectorBCElevation * vectorBCElevation);

            // Calculate the angle in radians using the dot product and magnitudes
            double angleInRadians = Math.Acos(dotProduct / (vectorABMagnitude * vectorBCMagnitude));

            // Convert the angle from radians to degrees
            double angleInDegrees = angleInRadians * (180.0 / Math.PI);

            return angleInDegrees;

        }



        /// <summary>
        /// Fillets with a fixed arc radius R instead of a tangent length. The tangent length R /
        /// tan(θ/2) must fit inside both segments, or the collection is left unchanged.
        /// </summary>
        private static bool FilletRoundedCorner(
    ref ObservableCollection<SurfDef2> allPoints,
    SurfDef2 p0, SurfDef2 p1, SurfDef2 p2,
    int index, double radius, int arcResolution)
        {
            if (allPoints == null) return false;
            if (index <= 0 || index >= allPoints.Count - 1) return false; // can't fillet endpoints
            if (radius <= 0) return false;

            // Build vectors
            var A = new DoubleVec(p0.Station, p0.Elevation);
            var B = new DoubleVec(p1.Station, p1.Elevation);
            var C = new DoubleVec(p2.Station, p2.Elevation);

            var v1 = A - B;
            var v2 = C - B;

            double len1 = v1.Length();
            double len2 = v2.Length();
            if (len1 < 1e-12 || len2 < 1e-12) return false;

            var u1 = v1 / len1;
            var u2 = v2 / len2;

            double dot = DoubleVec.Dot(u1, u2);
            dot = Math.Max(-1.0, Math.Min(1.0, dot));
            double theta = Math.Acos(dot); // interior angle at B
            if (theta < 1e-12) return false; // nearly straight -> nothing to fillet

            double halfTheta = theta * 0.5;
            double sinHalf = Math.Sin(halfTheta);
            if (Math.Abs(sinHalf) < 1e-12) return false;
            double tanHalf = Math.Tan(halfTheta);
            if (Math.Abs(tanHalf) < 1e-12) return false;

            // tangent distance along each segment
            double t = radius / tanHalf;

            double maxTangent = Math.Min(len1, len2);
            if (t > maxTangent - 1e-12) return false; // fillet too large for this corner

            // tangent points
            var t1 = B + u1 * t;
            var t2 = B + u2 * t;

            // center: along bisector at distance d = R / sin(halfTheta)
            var bis = u1 + u2;
            double bisLen = bis.Length();
            if (bisLen < 1e-12)
            {
                // extremely improbable; fallback to perpendicular
                bis = new DoubleVec(-u1.Y, u1.X);
                bisLen = bis.Length();
                if (bisLen < 1e-12) return false;
            }
            var bisUnit = bis / bisLen;

            // Example: at a right angle with R = 5, the centre is 5 / sin 45° ≈ 7.07 from B.
            double d = radius / sinHalf;
            var center = B + bisUnit * d;

            // angles
            double angStart = Math.Atan2(t1.Y - center.Y, t1.X - center.X);
            double angEnd = Math.Atan2(t2.Y - center.Y, t2.X - center.X);

            // normalize delta to shortest arc [-pi, pi]
            double delta = angEnd - angStart;
            while (delta <= -Math.PI) delta += Math.PI * 2.0;
            while (delta > Math.PI) delta -= Math.PI * 2.0;

            if (delta < 0)
            {
                // swap so we go CCW from start to end
                var tmp = angStart;
                angStart = angEnd;
                angEnd = tmp;
                delta = -delta;
            }


            // Build new point list
            var newPoints = new List<SurfDef2>();

            // Add the first tangent point explicitly
            newPoints.Add(new SurfDef2(t1.X, t1.Y));

            // Sample the arc including both of its endpoints; the exact t2 is added at the end
            for (int k = 0; k <= arcResolution; k++)
            {
                double tpar = (double)k / (double)arcResolution;
                double ang = angStart + tpar * delta;
                double ax = center.X + radius * Math.Cos(ang);
                double ay = center.Y + radius * Math.Sin(ang);
                newPoints.Add(new SurfDef2(ax, ay));
            }

            // final tangent echo
            newPoints.Add(new SurfDef2(t2.X, t2.Y));

            // Replace the B point in the observable collection with the arc points
            // (we remove the single B point and insert newPoints in place)
            allPoints.RemoveAt(index);  // remove B
            allPoints.InsertRange(index, newPoints); // insert tangent+arc+tangent in place of B


            return true;
        }
    }
}
