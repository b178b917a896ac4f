// Stand-in for the ArcGIS Pro SDK (ArcGIS.Core.Geometry.GeometryEngine): the operations that follow plainly from the
// coordinates (lengths, points and sub-curves along a line, measures, nearest points, offsets, rotations, envelope and
// point-in-polygon tests, crossings of segments). What needs the real engine is not rebuilt: Project returns its input
// unchanged (no projection engine here), Buffer of a line or area is its envelope expanded by the distance.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Core.Geometry
{
    public class GeometryEngine
    {
        private GeometryEngine() { }
        public static GeometryEngine Instance { get; } = new GeometryEngine();

        // ------------------------------------------------------------ helpers along a multipart

        private static List<Segment> Segs(Multipart m) => m.AllSegments.ToList();

        private static double ToLength(Multipart m, double d, AsRatioOrLength how) => how == AsRatioOrLength.AsRatio ? d * m.Length : d;

        // the segment index and the fraction within it at a distance along the multipart (clamped to its ends)
        private static (int index, double t) Locate(List<Segment> segs, double distance, Func<Segment, double> len)
        {
            if (segs.Count == 0) return (-1, 0);
            if (distance <= 0) return (0, 0);
            double acc = 0;
            for (int i = 0; i < segs.Count; i++)
            {
                double l = len(segs[i]);
                if (acc + l >= distance) return (i, l > 0 ? (distance - acc) / l : 0);
                acc += l;
            }
            return (segs.Count - 1, 1);
        }

        private static MapPoint PointAlong(Multipart m, double distance)
        {
            var segs = Segs(m);
            var (i, t) = Locate(segs, distance, s => s.Length);
            return i < 0 ? null : segs[i].PointAt(t);
        }

        private static Polyline SubCurve(Multipart m, double from, double to, Func<Segment, double> len)
        {
            if (from > to) (from, to) = (to, from);
            var parts = new List<List<Segment>>();
            double acc = 0;
            foreach (var part in m.SegmentParts)
            {
                var outPart = new List<Segment>();
                foreach (var s in part)
                {
                    double l = len(s), a = acc, b = acc + l;
                    acc = b;
                    if (b < from || a > to || l <= 0) continue;
                    double t0 = Math.Max(0, (from - a) / l), t1 = Math.Min(1, (to - a) / l);
                    outPart.Add(t0 <= 0 && t1 >= 1 ? s : s.Sub(t0, t1));
                }
                if (outPart.Count > 0) parts.Add(outPart);
            }
            return new Polyline(parts, m.SpatialReference, m.HasZ, m.HasM);
        }

        // distances along the multipart at which the measure equals m
        private static List<double> DistancesAtM(Multipart mp, double m)
        {
            var result = new List<double>();
            double acc = 0;
            foreach (var s in Segs(mp))
            {
                double m0 = s.StartPoint.M, m1 = s.EndPoint.M, l = s.Length;
                if (!double.IsNaN(m0) && !double.IsNaN(m1) && Math.Min(m0, m1) <= m && m <= Math.Max(m0, m1))
                {
                    double d = m1 == m0 ? acc : acc + l * (m - m0) / (m1 - m0);
                    if (result.Count == 0 || Math.Abs(result[result.Count - 1] - d) > 1e-12) result.Add(d);
                }
                acc += l;
            }
            return result;
        }

        private static Coordinate2D Tangent(Segment s, double t)
        {
            const double e = 1e-6;
            var a = s.CoordinateAt(Math.Max(0, t - e)); var b = s.CoordinateAt(Math.Min(1, t + e));
            return new Coordinate2D(b.X - a.X, b.Y - a.Y);
        }

        // nearest point of a segment to p: fraction t and the coordinate
        private static (double t, Coordinate2D q) NearestOnSegment(Segment s, Coordinate2D p)
        {
            if (s is LineSegment)
            {
                double dx = s.EndPoint.X - s.StartPoint.X, dy = s.EndPoint.Y - s.StartPoint.Y, l2 = dx * dx + dy * dy;
                double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - s.StartPoint.X) * dx + (p.Y - s.StartPoint.Y) * dy) / l2));
                return (t, s.CoordinateAt(t));
            }
            // curves: sample, then refine about the best sample
            const int n = 128;
            double bestT = 0, best = double.MaxValue;
            for (int i = 0; i <= n; i++)
            {
                double t = (double)i / n, d = GeometryHelpers.Dist(s.CoordinateAt(t), p);
                if (d < best) { best = d; bestT = t; }
            }
            double lo = Math.Max(0, bestT - 1.0 / n), hi = Math.Min(1, bestT + 1.0 / n);
            for (int k = 0; k < 40; k++)
            {
                double a = lo + (hi - lo) / 3, b = hi - (hi - lo) / 3;
                if (GeometryHelpers.Dist(s.CoordinateAt(a), p) < GeometryHelpers.Dist(s.CoordinateAt(b), p)) hi = b; else lo = a;
            }
            double tt = (lo + hi) / 2;
            return (tt, s.CoordinateAt(tt));
        }

        private class Nearest
        {
            public int Part, Segment, Index; public double T, Distance, Along; public bool Right;
        }

        private static Nearest NearestOn(Multipart m, Coordinate2D p)
        {
            Nearest best = null; double acc = 0; int index = 0;
            for (int pi = 0; pi < m.SegmentParts.Count; pi++)
            {
                var part = m.SegmentParts[pi];
                for (int si = 0; si < part.Count; si++, index++)
                {
                    var s = part[si];
                    var (t, q) = NearestOnSegment(s, p);
                    double d = GeometryHelpers.Dist(q, p);
                    if (best == null || d < best.Distance)
                    {
                        var tan = Tangent(s, t);
                        double cross = tan.X * (p.Y - q.Y) - tan.Y * (p.X - q.X);
                        best = new Nearest { Part = pi, Segment = si, Index = index, T = t, Distance = d, Along = acc + s.Length * t, Right = cross < 0 };
                    }
                    acc += s.Length;
                }
            }
            return best;
        }

        private static IEnumerable<Coordinate2D> Coords(Geometry g) => g switch
        {
            MapPoint p => new[] { p.Coordinate2D },
            Multipoint mp => mp.PointList.Select(p => p.Coordinate2D),
            Multipart m => m.SegmentParts.SelectMany(part => part.SelectMany(s => s.Densified())),
            Envelope e => new[] { new Coordinate2D(e.XMin, e.YMin), new Coordinate2D(e.XMin, e.YMax), new Coordinate2D(e.XMax, e.YMax), new Coordinate2D(e.XMax, e.YMin) },
            _ => Enumerable.Empty<Coordinate2D>()
        };

        // the boundary or line work of a geometry as straight pieces
        private static IEnumerable<(Coordinate2D a, Coordinate2D b)> Edges(Geometry g)
        {
            if (g is Envelope e) g = PolygonBuilderEx.CreatePolygon(e);
            if (g is Multipart m)
                foreach (var s in m.AllSegments)
                {
                    var pts = s.Densified().ToList();
                    for (int i = 0; i + 1 < pts.Count; i++) yield return (pts[i], pts[i + 1]);
                }
        }

        private static bool AreaContains(Geometry area, Coordinate2D c) => area switch
        {
            Envelope e => e.ContainsXY(c.X, c.Y),
            Polygon pg => pg.ContainsXY(c.X, c.Y) || OnBoundary(pg, c),
            _ => false
        };

        private static bool OnBoundary(Geometry g, Coordinate2D c) => Edges(g).Any(ed => DistToEdge(c, ed.a, ed.b) < 1e-9);

        private static double DistToEdge(Coordinate2D p, Coordinate2D a, Coordinate2D b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, l2 = dx * dx + dy * dy;
            double t = l2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / l2));
            return GeometryHelpers.Dist(p, new Coordinate2D(a.X + dx * t, a.Y + dy * t));
        }

        private static bool Cross(Coordinate2D p1, Coordinate2D p2, Coordinate2D p3, Coordinate2D p4, out Coordinate2D x, out double t)
        {
            x = default; t = 0;
            double d = (p2.X - p1.X) * (p4.Y - p3.Y) - (p2.Y - p1.Y) * (p4.X - p3.X);
            if (d == 0) return false;
            t = ((p3.X - p1.X) * (p4.Y - p3.Y) - (p3.Y - p1.Y) * (p4.X - p3.X)) / d;
            double u = ((p3.X - p1.X) * (p2.Y - p1.Y) - (p3.Y - p1.Y) * (p2.X - p1.X)) / d;
            if (t < 0 || t > 1 || u < 0 || u > 1) return false;
            x = new Coordinate2D(p1.X + t * (p2.X - p1.X), p1.Y + t * (p2.Y - p1.Y));
            return true;
        }

        private static Geometry MapPoints(Geometry g, Func<MapPoint, MapPoint> f) => g switch
        {
            MapPoint p => f(p),
            Multipoint mp => new Multipoint(mp.PointList.Select(f), mp.SpatialReference, mp.HasZ, mp.HasM),
            Multipart m => m.Make(m.SegmentParts.Select(part => part.Select(s => s.Transformed(f)))),
            Envelope e => Envelope.Of(Coords(e).Select(c => f(c.ToPoint(e.SpatialReference)).Coordinate2D), e.SpatialReference),
            _ => g
        };

        // ------------------------------------------------------------ measures and distances along a line

        public Polyline GetSubCurve(Multipart multipart, double fromDistance, double toDistance, AsRatioOrLength asRatioOrLength) =>
            SubCurve(multipart, ToLength(multipart, fromDistance, asRatioOrLength), ToLength(multipart, toDistance, asRatioOrLength), s => s.Length);

        public Polyline GetSubCurve3D(Multipart multipart, double fromDistance, double toDistance, AsRatioOrLength asRatioOrLength)
        {
            double f = asRatioOrLength == AsRatioOrLength.AsRatio ? multipart.Length3D : 1;
            return SubCurve(multipart, fromDistance * f, toDistance * f, s => s.Length3D);
        }

        public Polyline GetSubCurveBetweenMs(Multipart multipart, double fromM, double toM)
        {
            var from = DistancesAtM(multipart, fromM); var to = DistancesAtM(multipart, toM);
            if (from.Count == 0 || to.Count == 0) return new Polyline(Enumerable.Empty<IEnumerable<Segment>>(), multipart.SpatialReference, multipart.HasZ, multipart.HasM);
            return SubCurve(multipart, from[0], to[0], s => s.Length);
        }

        /// <summary>
        /// The extension argument is not used here. A distance before the start or past the end
        /// gives the start or end point, because Locate clamps it. The ArcGIS engine can instead
        /// extend the line along its tangents when the extension type asks for it.
        /// </summary>
        public MapPoint QueryPoint(Multipart multipart, SegmentExtensionType extension, double distanceAlongCurve, AsRatioOrLength asRatioOrLength) =>
            PointAlong(multipart, ToLength(multipart, distanceAlongCurve, asRatioOrLength));

        /// <summary>
        /// The extension argument is ignored here too, so the nearest point always lies on the line
        /// itself, between its ends. The ArcGIS engine can measure against the extended line when
        /// an extension type asks for it.
        /// </summary>
        public MapPoint QueryPointAndDistance(Multipart multipart, SegmentExtensionType extension, MapPoint inPoint, AsRatioOrLength asRatioOrLength,
            out double distanceAlongCurve, out double distanceFromCurve, out LeftOrRightSide whichSide)
        {
            var n = NearestOn(multipart, inPoint.Coordinate2D);
            if (n == null) { distanceAlongCurve = double.NaN; distanceFromCurve = double.NaN; whichSide = LeftOrRightSide.LeftSide; return null; }
            double total = multipart.Length;
            distanceAlongCurve = asRatioOrLength == AsRatioOrLength.AsRatio ? (total > 0 ? n.Along / total : 0) : n.Along;
            distanceFromCurve = n.Distance;
            whichSide = n.Right ? LeftOrRightSide.RightSide : LeftOrRightSide.LeftSide;
            return multipart.SegmentParts[n.Part][n.Segment].PointAt(n.T);
        }

        // a segment is measured as the one-segment line it makes
        private static Polyline Line(Segment segment) => PolylineBuilderEx.CreatePolyline(segment);

        public MapPoint QueryPoint(Segment segment, SegmentExtensionType extension, double distanceAlongCurve, AsRatioOrLength asRatioOrLength) =>
            QueryPoint(Line(segment), extension, distanceAlongCurve, asRatioOrLength);

        public MapPoint QueryPointAndDistance(Segment segment, SegmentExtensionType extension, MapPoint inPoint, AsRatioOrLength asRatioOrLength,
            out double distanceAlongCurve, out double distanceFromCurve, out LeftOrRightSide whichSide) =>
            QueryPointAndDistance(Line(segment), extension, inPoint, asRatioOrLength, out distanceAlongCurve, out distanceFromCurve, out whichSide);

        public ProximityResult NearestPoint(Geometry geometry, MapPoint inPoint)
        {
            var p = inPoint.Coordinate2D;
            if (geometry is Envelope e) geometry = PolygonBuilderEx.CreatePolygon(e);
            switch (geometry)
            {
                case MapPoint mp:
                    return new ProximityResult(GeometryHelpers.Dist(mp.Coordinate2D, p), 0, false);
                case Multipoint mpt:
                    {
                        var best = mpt.PointList.OrderBy(q => GeometryHelpers.Dist(q.Coordinate2D, p)).First();
                        return new ProximityResult(GeometryHelpers.Dist(best.Coordinate2D, p), 0, false);
                    }
                case Polygon pg when pg.ContainsXY(p.X, p.Y):
                    {
                        var n = NearestOn(pg, p);
                        return new ProximityResult(0, n.Index, n.Right);
                    }
                case Multipart m:
                    {
                        var n = NearestOn(m, p);
                        if (n == null) return null;
                        return new ProximityResult(n.Distance, n.Index, n.Right);
                    }
            }
            return null;
        }

        public void GetMinMaxM(Multipart multipart, out double minM, out double maxM)
        {
            var ms = multipart.Points.Select(p => p.M).Where(m => !double.IsNaN(m)).ToList();
            minM = ms.Count > 0 ? ms.Min() : double.NaN;
            maxM = ms.Count > 0 ? ms.Max() : double.NaN;
        }

        public void QueryFirstLastM(Multipart multipart, out double firstM, out double lastM)
        {
            var pts = multipart.Points;
            firstM = pts.Count > 0 ? pts[0].M : double.NaN;
            lastM = pts.Count > 0 ? pts[pts.Count - 1].M : double.NaN;
        }

        public void GetMsAtDistance(Multipart multipart, double distance, AsRatioOrLength asRatioOrLength, out double m1, out double m2)
        {
            var p = PointAlong(multipart, ToLength(multipart, distance, asRatioOrLength));
            m1 = p?.M ?? double.NaN;
            m2 = m1;
        }

        public IReadOnlyList<double> GetDistancesAtM(Multipart multipart, AsRatioOrLength asRatioOrLength, double m)
        {
            var d = DistancesAtM(multipart, m);
            double total = multipart.Length;
            return asRatioOrLength == AsRatioOrLength.AsRatio ? d.Select(x => total > 0 ? x / total : 0).ToList() : d;
        }

        // the points whose measure is m, moved by offset to the left of the line (right when negative)
        public Multipoint GetPointsAtM(Multipart multipart, double m, double offset)
        {
            var pts = new List<MapPoint>();
            foreach (var d in DistancesAtM(multipart, m))
            {
                var segs = Segs(multipart);
                var (i, t) = Locate(segs, d, s => s.Length);
                var p = segs[i].PointAt(t);
                if (offset != 0)
                {
                    var tan = Tangent(segs[i], t); double l = Math.Sqrt(tan.X * tan.X + tan.Y * tan.Y);
                    if (l > 0) p = p.With(p.X - tan.Y / l * offset, p.Y + tan.X / l * offset);
                }
                pts.Add(p);
            }
            return new Multipoint(pts, multipart.SpatialReference, multipart.HasZ, multipart.HasM);
        }

        public Multipart SetAndInterpolateMsBetween(Multipart multipart, double startM, double endM)
        {
            double total = multipart.Length, acc = 0;
            var parts = new List<List<Segment>>();
            foreach (var part in multipart.SegmentParts)
            {
                var outPart = new List<Segment>();
                foreach (var s in part)
                {
                    double m0 = total > 0 ? startM + (endM - startM) * acc / total : startM;
                    acc += s.Length;
                    double m1 = total > 0 ? startM + (endM - startM) * acc / total : startM;
                    var a = s.StartPoint.WithZM(s.StartPoint.Z, m0); var b = s.EndPoint.WithZM(s.EndPoint.Z, m1);
                    outPart.Add(s.WithEnds(new MapPoint(a.X, a.Y, a.Z, a.M, a.HasZ, true, a.SpatialReference), new MapPoint(b.X, b.Y, b.Z, b.M, b.HasZ, true, b.SpatialReference)));
                }
                parts.Add(outPart);
            }
            return multipart.Make(parts, multipart.SpatialReference, multipart.HasZ, true);
        }

        public Geometry SetConstantZ(Geometry geometry, double z)
        {
            var g = MapPoints(geometry, p => new MapPoint(p.X, p.Y, z, p.M, true, p.HasM, p.SpatialReference));
            g.HasZ = true;
            return g;
        }

        public Geometry ReplaceNaNZs(Geometry geometry, double z) =>
            MapPoints(geometry, p => double.IsNaN(p.Z) ? new MapPoint(p.X, p.Y, z, p.M, p.HasZ, p.HasM, p.SpatialReference) : p);

        public Multipart ReverseOrientation(Multipart multipart) =>
            multipart.Make(multipart.SegmentParts.Select(part => part.AsEnumerable().Reverse().Select(s => s.Reversed())));

        // ------------------------------------------------------------ constructions

        // angle in radians, counter-clockwise from the x axis
        public MapPoint ConstructPointFromAngleDistance(MapPoint inPoint, double angle, double distance, SpatialReference spatialReference = null) =>
            new MapPoint(inPoint.X + distance * Math.Cos(angle), inPoint.Y + distance * Math.Sin(angle), inPoint.Z, inPoint.M, inPoint.HasZ, inPoint.HasM,
                spatialReference ?? inPoint.SpatialReference);

        // rotation about origin by angle (radians, counter-clockwise)
        public Geometry Rotate(Geometry geometry, MapPoint origin, double rotationAngle)
        {
            double c = Math.Cos(rotationAngle), s = Math.Sin(rotationAngle);
            return MapPoints(geometry, p =>
            {
                double dx = p.X - origin.X, dy = p.Y - origin.Y;
                return p.With(origin.X + dx * c - dy * s, origin.Y + dx * s + dy * c);
            });
        }

        // offset to the left of the line for a positive distance (right for negative), vertices joined by mitre
        public Geometry Offset(Geometry geometry, double distance, OffsetType offsetType, double bevelRatio)
        {
            // Both offsetType and bevelRatio are ignored: every inner vertex is mitred, however
            // sharp the turn. The ArcGIS engine joins vertices as the OffsetType says (squared,
            // mitered, bevelled or rounded).
            if (!(geometry is Multipart m)) return geometry;
            var parts = new List<List<Segment>>();
            foreach (var part in m.SegmentParts)
            {
                var pts = new List<Coordinate2D>();
                foreach (var s in part)
                    foreach (var c in s.Densified())
                        if (pts.Count == 0 || pts[pts.Count - 1].X != c.X || pts[pts.Count - 1].Y != c.Y) pts.Add(c);
                if (pts.Count < 2) continue;
                var normals = new List<Coordinate2D>();
                for (int i = 0; i + 1 < pts.Count; i++)
                {
                    double dx = pts[i + 1].X - pts[i].X, dy = pts[i + 1].Y - pts[i].Y, l = Math.Sqrt(dx * dx + dy * dy);
                    normals.Add(new Coordinate2D(-dy / l, dx / l));
                }
                var outPts = new List<MapPoint>();
                for (int i = 0; i < pts.Count; i++)
                {
                    Coordinate2D n;
                    if (i == 0) n = normals[0];
                    else if (i == pts.Count - 1) n = normals[normals.Count - 1];
                    else
                    {
                        var a = normals[i - 1]; var b = normals[i];
                        double bx = a.X + b.X, by = a.Y + b.Y, dot = 1 + a.X * b.X + a.Y * b.Y;
                        n = dot < 1e-9 ? a : new Coordinate2D(bx / dot, by / dot);
                    }
                    outPts.Add(new MapPoint(pts[i].X + n.X * distance, pts[i].Y + n.Y * distance, double.NaN, double.NaN, false, false, m.SpatialReference));
                }
                parts.Add(Build.Lines(outPts, m.SpatialReference).ToList());
            }
            return m.Make(parts, m.SpatialReference, false, false);
        }

        // a point buffers to a circle; other geometry to its envelope expanded by the distance
        public Geometry Buffer(Geometry geometry, double distance)
        {
            if (geometry is MapPoint p)
            {
                var east = MapPointBuilderEx.CreateMapPoint(p.X + Math.Abs(distance), p.Y, p.SpatialReference);
                var circle = EllipticArcBuilderEx.CreateCircularArc(east, east, p.Coordinate2D, ArcOrientation.ArcClockwise, p.SpatialReference);
                return new Polygon(new[] { new Segment[] { circle } }, p.SpatialReference, false, false);
            }
            return PolygonBuilderEx.CreatePolygon(geometry.Extent.Expand(distance, distance, false));
        }

        public MapPoint Centroid(Geometry geometry)
        {
            if (geometry is MapPoint p) return p;
            if (geometry is Polygon pg)
            {
                double a = 0, cx = 0, cy = 0;
                foreach (var r in pg.Rings)
                    for (int i = 0; i + 1 < r.Count; i++)
                    {
                        double f = r[i].X * r[i + 1].Y - r[i + 1].X * r[i].Y;
                        a += f; cx += (r[i].X + r[i + 1].X) * f; cy += (r[i].Y + r[i + 1].Y) * f;
                    }
                if (a != 0) return new MapPoint(cx / (3 * a), cy / (3 * a), double.NaN, double.NaN, false, false, pg.SpatialReference);
            }
            return geometry.Extent.Center;
        }

        // projection needs the real engine: the geometry is returned as it is
        public Geometry Project(Geometry geometry, SpatialReference outputSpatialReference) => geometry;

        // ------------------------------------------------------------ relations

        public bool Contains(Geometry containingGeometry, Geometry containedGeometry)
        {
            if (containingGeometry == null || containedGeometry == null) return false;
            var inner = Coords(containedGeometry);
            if (containingGeometry is Envelope || containingGeometry is Polygon)
                return inner.All(c => AreaContains(containingGeometry, c));
            return inner.All(c => Coords(containingGeometry).Any(x => GeometryHelpers.Dist(x, c) < 1e-9) || OnBoundary(containingGeometry, c));
        }

        public bool Intersects(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 == null || geometry2 == null || geometry1.IsEmpty || geometry2.IsEmpty) return false;
            if (!geometry1.Extent.Overlaps(geometry2.Extent)) return false;
            if (geometry1 is Envelope && geometry2 is Envelope) return true;
            foreach (var a in Edges(geometry1))
                foreach (var b in Edges(geometry2))
                    if (Cross(a.a, a.b, b.a, b.b, out _, out _)) return true;
            bool isArea1 = geometry1 is Envelope || geometry1 is Polygon, isArea2 = geometry2 is Envelope || geometry2 is Polygon;
            if (isArea1 && Coords(geometry2).Any(c => AreaContains(geometry1, c))) return true;
            if (isArea2 && Coords(geometry1).Any(c => AreaContains(geometry2, c))) return true;
            var c1 = Coords(geometry1).ToList();
            return Coords(geometry2).Any(c => c1.Any(x => GeometryHelpers.Dist(x, c) < 1e-9) || OnBoundary(geometry1, c));
        }

        // 0-dimension: the points where the line work of the two crosses; 1-dimension: the parts of a line inside an area
        public Geometry Intersection(Geometry geometry1, Geometry geometry2, GeometryDimensionType resultDimension)
        {
            // Only two results are built here: the crossing points of the line work (0-dimension)
            // and a line clipped by an area. Two areas, or any other pairing at 1 dimension, give
            // an empty polyline, whereas the ArcGIS engine returns the shared geometry of the
            // requested dimension.
            var sr = geometry1.SpatialReference ?? geometry2.SpatialReference;
            if (resultDimension == GeometryDimensionType.EsriGeometry0Dimension)
            {
                var pts = new List<MapPoint>();
                foreach (var a in Edges(geometry1))
                    foreach (var b in Edges(geometry2))
                        if (Cross(a.a, a.b, b.a, b.b, out var x, out _) && !pts.Any(q => GeometryHelpers.Dist(q.Coordinate2D, x) < 1e-9))
                            pts.Add(x.ToPoint(sr));
                return new Multipoint(pts, sr, false, false);
            }
            Geometry area = geometry1 is Polygon || geometry1 is Envelope ? geometry1 : geometry2;
            Geometry line = ReferenceEquals(area, geometry1) ? geometry2 : geometry1;
            if (line is Multipart ml && (area is Polygon || area is Envelope) && !(line is Polygon))
                return ClipLine(ml, area);
            return new Polyline(Enumerable.Empty<IEnumerable<Segment>>(), sr, false, false);
        }

        // the pieces of each segment between its crossings with the area's boundary whose middle lies inside the area
        private static Polyline ClipLine(Multipart line, Geometry area)
        {
            var edges = Edges(area).ToList();
            var parts = new List<List<Segment>>();
            foreach (var part in line.SegmentParts)
            {
                List<Segment> current = null;
                foreach (var s in part)
                {
                    var ts = new List<double> { 0, 1 };
                    // Only straight segments are split where they cross the boundary. A curved
                    // segment is kept or dropped whole, according to whether its middle lies
                    // inside the area. The ArcGIS engine cuts curves exactly at the boundary.
                    if (s is LineSegment)
                        foreach (var ed in edges)
                            if (Cross(s.StartCoordinate, s.EndCoordinate, ed.a, ed.b, out _, out double t)) ts.Add(t);
                    ts = ts.Distinct().OrderBy(t => t).ToList();
                    for (int i = 0; i + 1 < ts.Count; i++)
                    {
                        if (ts[i + 1] - ts[i] < 1e-12) continue;
                        bool inside = AreaContains(area, s.CoordinateAt((ts[i] + ts[i + 1]) / 2));
                        if (inside)
                        {
                            if (current == null) { current = new List<Segment>(); parts.Add(current); }
                            current.Add(ts[i] == 0 && ts[i + 1] == 1 ? s : s.Sub(ts[i], ts[i + 1]));
                        }
                        else current = null;
                    }
                }
            }
            return new Polyline(parts, line.SpatialReference, line.HasZ, line.HasM);
        }

        // envelopes join to the envelope round both; lines and areas keep the parts of both; points make a multipoint
        public Geometry Union(Geometry geometry1, Geometry geometry2)
        {
            if (geometry1 == null || geometry1.IsEmpty) return geometry2;
            if (geometry2 == null || geometry2.IsEmpty) return geometry1;
            if (geometry1 is Envelope e1 && geometry2 is Envelope e2) return e1.Union(e2);
            if (geometry1 is Multipart m1 && geometry2 is Multipart m2 && m1.GetType() == m2.GetType())
                return m1.Make(m1.SegmentParts.Concat(m2.SegmentParts), m1.SpatialReference, m1.HasZ || m2.HasZ, m1.HasM || m2.HasM);
            if ((geometry1 is MapPoint || geometry1 is Multipoint) && (geometry2 is MapPoint || geometry2 is Multipoint))
                return new Multipoint(Coords(geometry1).Concat(Coords(geometry2)).Select(c => c.ToPoint(geometry1.SpatialReference)), geometry1.SpatialReference, false, false);
            // a true union of other kinds needs the real engine: the area of both extents stands in for it
            return PolygonBuilderEx.CreatePolygon(geometry1.Extent.Union(geometry2.Extent));
        }
    }
}
