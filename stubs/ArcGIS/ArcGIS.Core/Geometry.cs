// Stand-in for the ArcGIS Pro SDK (ArcGIS.Core.Geometry): geometry that holds its coordinates (points, envelopes,
// polylines and polygons as parts of segments), spatial references, units and the builders that make them.
// Lengths, extents and areas follow plainly from the coordinates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ArcGIS.Core.Geometry
{
    /// <summary>
    /// Lists five kinds in this stub; the ArcGIS GeometryType also has Unknown, Multipatch and
    /// GeometryBag.
    /// </summary>
    public enum GeometryType { Point, Envelope, Multipoint, Polyline, Polygon }
    public enum SegmentType { Line, Bezier, EllipticArc }
    public enum ArcOrientation { ArcClockwise, ArcCounterClockwise }
    public enum AsRatioOrLength { AsLength, AsRatio }
    public enum SegmentExtensionType { NoExtension }
    public enum LeftOrRightSide { LeftSide, RightSide }
    public enum OffsetType { Round }
    public enum GeometryDimensionType { EsriGeometry0Dimension, EsriGeometry1Dimension }
    public enum UnitType { Linear }

    public struct Coordinate2D
    {
        public Coordinate2D(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
        public MapPoint ToMapPoint() => new MapPoint(X, Y, double.NaN, double.NaN, false, false, null);
    }

    public class Unit
    {
        internal Unit(string name, UnitType unitType) { Name = name; UnitType = unitType; }
        public string Name { get; }
        public UnitType UnitType { get; }
    }

    public class LinearUnit : Unit
    {
        private LinearUnit(string name) : base(name, UnitType.Linear) { }
        public static readonly LinearUnit Meters = new LinearUnit("Meter");
        public static readonly LinearUnit Feet = new LinearUnit("Foot");
        public static readonly LinearUnit Inches = new LinearUnit("Inch");
        public static readonly LinearUnit Centimeters = new LinearUnit("Centimeter");

        internal static LinearUnit ByName(string name) =>
            new[] { Meters, Feet, Inches, Centimeters }.FirstOrDefault(u => u.Name == name);
    }

    public class Datum
    {
        internal Datum(string name) { Name = name; }
        public string Name { get; }
    }

    public class SpatialReference
    {
        internal SpatialReference(int wkid, string name, bool isProjected, Unit unit, string datumName, SpatialReference gcs)
        {
            Wkid = wkid; Name = name; IsProjected = isProjected; Unit = unit; Datum = new Datum(datumName); Gcs = gcs ?? (isProjected ? null : this);
        }
        public int Wkid { get; }
        public string Name { get; }
        public bool IsProjected { get; }
        public bool IsGeographic => !IsProjected;
        /// <summary>
        /// Always equals Wkid in this stub; in ArcGIS LatestWkid can differ from Wkid when a newer
        /// code replaces an older one for the same reference.
        /// </summary>
        public int LatestWkid => Wkid;
        public Unit Unit { get; }
        public Datum Datum { get; }
        public SpatialReference Gcs { get; }

        /// <summary>
        /// Writes this stub's own element layout (WKID, Name, IsProjected, Unit, Datum and a nested
        /// GCS), which FromXml here reads back; it is not the XML form that ArcGIS writes and
        /// reads.
        /// </summary>
        public string ToXml() => ToElement().ToString(SaveOptions.DisableFormatting);

        private XElement ToElement() => new XElement("SpatialReference",
            new XElement("WKID", Wkid), new XElement("Name", Name), new XElement("IsProjected", IsProjected),
            new XElement("Unit", Unit?.Name), new XElement("Datum", Datum?.Name),
            Gcs != null && Gcs != this ? new XElement("GCS", Gcs.ToElement()) : null);

        internal static SpatialReference FromElement(XElement e)
        {
            var gcs = e.Element("GCS")?.Element("SpatialReference");
            Unit unit = LinearUnit.ByName((string)e.Element("Unit"));
            return new SpatialReference((int)e.Element("WKID"), (string)e.Element("Name"), (bool)e.Element("IsProjected"),
                unit, (string)e.Element("Datum"), gcs == null ? null : FromElement(gcs));
        }
    }

    public static class SpatialReferenceBuilder
    {
        public static SpatialReference FromXml(string xml) => SpatialReference.FromElement(XElement.Parse(xml));
    }

    public static class SpatialReferences
    {
        /// <summary>
        /// Has a null unit in this stub, while in ArcGIS the WGS84 reference carries the angular
        /// unit Degree.
        /// </summary>
        public static readonly SpatialReference WGS84 = new SpatialReference(4326, "GCS_WGS_1984", false, null, "D_WGS_1984", null);
    }

    public abstract class Geometry
    {
        internal Geometry(SpatialReference sr, bool hasZ, bool hasM) { SpatialReference = sr; HasZ = hasZ; HasM = hasM; }
        public SpatialReference SpatialReference { get; internal set; }
        public bool HasZ { get; internal set; }
        public bool HasM { get; internal set; }
        public abstract GeometryType GeometryType { get; }
        public abstract bool IsEmpty { get; }
        public abstract Envelope Extent { get; }
        public abstract int PointCount { get; }
        public Geometry Clone() => (Geometry)MemberwiseClone();
    }

    public sealed class MapPoint : Geometry
    {
        internal MapPoint(double x, double y, double z, double m, bool hasZ, bool hasM, SpatialReference sr) : base(sr, hasZ, hasM)
        {
            X = x; Y = y; Z = z; M = m;
        }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double M { get; }
        public Coordinate2D Coordinate2D => new Coordinate2D(X, Y);
        public override GeometryType GeometryType => GeometryType.Point;
        public override bool IsEmpty => double.IsNaN(X) || double.IsNaN(Y);
        public override int PointCount => IsEmpty ? 0 : 1;
        public override Envelope Extent => new Envelope(X, Y, X, Y, SpatialReference);

        internal MapPoint With(double x, double y) => new MapPoint(x, y, Z, M, HasZ, HasM, SpatialReference);
        internal MapPoint WithZM(double z, double m) => new MapPoint(X, Y, z, m, HasZ, HasM, SpatialReference);
    }

    public sealed class Envelope : Geometry
    {
        /// <summary>
        /// Never has Z or M in this stub, whereas ArcGIS envelopes can carry Z and M ranges.
        /// </summary>
        internal Envelope(double xmin, double ymin, double xmax, double ymax, SpatialReference sr) : base(sr, false, false)
        {
            XMin = Math.Min(xmin, xmax); XMax = Math.Max(xmin, xmax); YMin = Math.Min(ymin, ymax); YMax = Math.Max(ymin, ymax);
        }
        public double XMin { get; }
        public double YMin { get; }
        public double XMax { get; }
        public double YMax { get; }
        public double Width => XMax - XMin;
        public double Height => YMax - YMin;
        public Coordinate2D CenterCoordinate => new Coordinate2D((XMin + XMax) / 2, (YMin + YMax) / 2);
        public MapPoint Center => CenterCoordinate.ToMapPoint().WithSR(SpatialReference);
        public override GeometryType GeometryType => GeometryType.Envelope;
        public override bool IsEmpty => double.IsNaN(XMin) || double.IsNaN(YMin) || double.IsNaN(XMax) || double.IsNaN(YMax);
        public override int PointCount => IsEmpty ? 0 : 4;
        public override Envelope Extent => this;

        // Expand: as a ratio the width and height are multiplied by dx and dy about the centre; else dx, dy are added on each side.
        public Envelope Expand(double dx, double dy, bool asRatio)
        {
            if (asRatio)
            {
                var c = CenterCoordinate;
                return new Envelope(c.X - Width * dx / 2, c.Y - Height * dy / 2, c.X + Width * dx / 2, c.Y + Height * dy / 2, SpatialReference);
            }
            return new Envelope(XMin - dx, YMin - dy, XMax + dx, YMax + dy, SpatialReference);
        }

        public Envelope Union(Envelope other)
        {
            if (other == null || other.IsEmpty) return this;
            if (IsEmpty) return other;
            return new Envelope(Math.Min(XMin, other.XMin), Math.Min(YMin, other.YMin), Math.Max(XMax, other.XMax), Math.Max(YMax, other.YMax), SpatialReference);
        }

        internal bool Overlaps(Envelope o) => !IsEmpty && o != null && !o.IsEmpty && XMin <= o.XMax && o.XMin <= XMax && YMin <= o.YMax && o.YMin <= YMax;
        internal bool ContainsXY(double x, double y) => x >= XMin && x <= XMax && y >= YMin && y <= YMax;

        internal static Envelope Of(IEnumerable<Coordinate2D> coords, SpatialReference sr)
        {
            double xmin = double.NaN, ymin = double.NaN, xmax = double.NaN, ymax = double.NaN;
            foreach (var c in coords)
            {
                if (double.IsNaN(xmin) || c.X < xmin) xmin = c.X;
                if (double.IsNaN(ymin) || c.Y < ymin) ymin = c.Y;
                if (double.IsNaN(xmax) || c.X > xmax) xmax = c.X;
                if (double.IsNaN(ymax) || c.Y > ymax) ymax = c.Y;
            }
            return new Envelope(xmin, ymin, xmax, ymax, sr);
        }
    }

    internal static class GeometryHelpers
    {
        internal static MapPoint WithSR(this MapPoint p, SpatialReference sr) => new MapPoint(p.X, p.Y, p.Z, p.M, p.HasZ, p.HasM, sr);
        internal static MapPoint ToPoint(this Coordinate2D c, SpatialReference sr) => new MapPoint(c.X, c.Y, double.NaN, double.NaN, false, false, sr);
        internal static double Dist(Coordinate2D a, Coordinate2D b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        internal static double Lerp(double a, double b, double t) => a + (b - a) * t;
    }

    public abstract class Segment
    {
        internal Segment(MapPoint start, MapPoint end, SpatialReference sr) { StartPoint = start; EndPoint = end; SpatialReference = sr; }
        public MapPoint StartPoint { get; }
        public MapPoint EndPoint { get; }
        public Coordinate2D StartCoordinate => StartPoint.Coordinate2D;
        public Coordinate2D EndCoordinate => EndPoint.Coordinate2D;
        internal SpatialReference SpatialReference { get; }
        public abstract SegmentType SegmentType { get; }
        public bool IsCurve => SegmentType != SegmentType.Line;
        public abstract double Length { get; }

        // the point at fraction t (0..1) of the segment's length, with Z and M interpolated between the ends
        internal abstract Coordinate2D CoordinateAt(double t);
        internal MapPoint PointAt(double t)
        {
            var c = CoordinateAt(t);
            return new MapPoint(c.X, c.Y, GeometryHelpers.Lerp(StartPoint.Z, EndPoint.Z, t), GeometryHelpers.Lerp(StartPoint.M, EndPoint.M, t),
                StartPoint.HasZ, StartPoint.HasM, SpatialReference);
        }
        internal double Length3D
        {
            get
            {
                double dz = EndPoint.Z - StartPoint.Z;
                return double.IsNaN(dz) ? Length : Math.Sqrt(Length * Length + dz * dz);
            }
        }
        // the same kind of segment with other end points (an arc or curve keeps its shape relative to its ends)
        internal abstract Segment WithEnds(MapPoint start, MapPoint end);
        internal abstract Segment Reversed();
        // the part of the segment from fraction t0 to fraction t1
        internal abstract Segment Sub(double t0, double t1);
        // the segment as a list of coordinates (lines: the two ends; curves: sampled)
        internal virtual IEnumerable<Coordinate2D> Densified(int steps = 32)
        {
            for (int i = 0; i <= steps; i++) yield return CoordinateAt((double)i / steps);
        }
        internal Segment Transformed(Func<MapPoint, MapPoint> f) => WithEnds(f(StartPoint), f(EndPoint)).TransformInner(f);
        internal virtual Segment TransformInner(Func<MapPoint, MapPoint> f) => this;
    }

    public sealed class LineSegment : Segment
    {
        internal LineSegment(MapPoint start, MapPoint end, SpatialReference sr) : base(start, end, sr) { }
        public override SegmentType SegmentType => SegmentType.Line;
        public override double Length => GeometryHelpers.Dist(StartCoordinate, EndCoordinate);
        public double Angle => Math.Atan2(EndPoint.Y - StartPoint.Y, EndPoint.X - StartPoint.X);
        internal override Coordinate2D CoordinateAt(double t) =>
            new Coordinate2D(GeometryHelpers.Lerp(StartPoint.X, EndPoint.X, t), GeometryHelpers.Lerp(StartPoint.Y, EndPoint.Y, t));
        internal override Segment WithEnds(MapPoint start, MapPoint end) => new LineSegment(start, end, SpatialReference);
        internal override Segment Reversed() => new LineSegment(EndPoint, StartPoint, SpatialReference);
        internal override Segment Sub(double t0, double t1) => new LineSegment(PointAt(t0), PointAt(t1), SpatialReference);
        internal override IEnumerable<Coordinate2D> Densified(int steps = 32) => new[] { StartCoordinate, EndCoordinate };
    }

    // A circular arc: centre, radius, start angle and (signed) central angle; counter-clockwise is positive.
    public sealed class EllipticArcSegment : Segment
    {
        internal EllipticArcSegment(MapPoint start, MapPoint end, Coordinate2D center, double radius, double startAngle, double centralAngle, SpatialReference sr)
            : base(start, end, sr)
        {
            Center = center; Radius = radius; StartAngle = startAngle; CentralAngle = centralAngle;
        }
        internal Coordinate2D Center { get; }
        internal double Radius { get; }
        internal double StartAngle { get; }
        public double CentralAngle { get; }
        /// <summary>
        /// Always true because arcs here are circular only; in ArcGIS an elliptic arc whose two
        /// axes differ reports false.
        /// </summary>
        public bool IsCircular => true;
        public override SegmentType SegmentType => SegmentType.EllipticArc;
        public override double Length => Math.Abs(Radius * CentralAngle);
        internal override Coordinate2D CoordinateAt(double t)
        {
            double a = StartAngle + CentralAngle * t;
            return new Coordinate2D(Center.X + Radius * Math.Cos(a), Center.Y + Radius * Math.Sin(a));
        }
        internal override Segment WithEnds(MapPoint start, MapPoint end)
        {
            // keep the arc through the same relative shape: rebuild from the new ends and the same central angle
            double chord = GeometryHelpers.Dist(start.Coordinate2D, end.Coordinate2D);
            if (Math.Abs(CentralAngle) < 1e-12 || chord == 0 || Math.Abs(Math.Abs(CentralAngle) - 2 * Math.PI) < 1e-12)
            {
                double dx = start.X - StartPoint.X, dy = start.Y - StartPoint.Y;
                return new EllipticArcSegment(start, end, new Coordinate2D(Center.X + dx, Center.Y + dy), Radius, StartAngle, CentralAngle, SpatialReference);
            }
            double r = chord / (2 * Math.Sin(Math.Abs(CentralAngle) / 2));
            double mx = (start.X + end.X) / 2, my = (start.Y + end.Y) / 2;
            double h = Math.Sqrt(Math.Max(r * r - chord * chord / 4, 0));
            double ux = (end.X - start.X) / chord, uy = (end.Y - start.Y) / chord;
            // centre to the left of start->end for counter-clockwise minor arcs
            double side = Math.Sign(CentralAngle) * (Math.Abs(CentralAngle) <= Math.PI ? 1 : -1);
            var c = new Coordinate2D(mx - uy * h * side, my + ux * h * side);
            double a0 = Math.Atan2(start.Y - c.Y, start.X - c.X);
            return new EllipticArcSegment(start, end, c, r, a0, CentralAngle, SpatialReference);
        }
        internal override Segment Reversed() =>
            new EllipticArcSegment(EndPoint, StartPoint, Center, Radius, StartAngle + CentralAngle, -CentralAngle, SpatialReference);
        internal override Segment Sub(double t0, double t1) =>
            new EllipticArcSegment(PointAt(t0), PointAt(t1), Center, Radius, StartAngle + CentralAngle * t0, CentralAngle * (t1 - t0), SpatialReference);
    }

    public sealed class CubicBezierSegment : Segment
    {
        internal CubicBezierSegment(MapPoint start, Coordinate2D c1, Coordinate2D c2, MapPoint end, SpatialReference sr) : base(start, end, sr)
        {
            ControlPoint1 = c1; ControlPoint2 = c2;
        }
        internal Coordinate2D ControlPoint1 { get; }
        internal Coordinate2D ControlPoint2 { get; }
        public override SegmentType SegmentType => SegmentType.Bezier;
        private Coordinate2D Bez(double u)
        {
            double a = (1 - u) * (1 - u) * (1 - u), b = 3 * (1 - u) * (1 - u) * u, c = 3 * (1 - u) * u * u, d = u * u * u;
            return new Coordinate2D(a * StartPoint.X + b * ControlPoint1.X + c * ControlPoint2.X + d * EndPoint.X,
                                    a * StartPoint.Y + b * ControlPoint1.Y + c * ControlPoint2.Y + d * EndPoint.Y);
        }
        private const int Steps = 64;
        /// <summary>
        /// Summed over 64 chords, so the value never exceeds the true curve length that ArcGIS
        /// reports and falls a little short on strongly bent curves.
        /// </summary>
        public override double Length
        {
            get
            {
                double len = 0; var prev = Bez(0);
                for (int i = 1; i <= Steps; i++) { var p = Bez((double)i / Steps); len += GeometryHelpers.Dist(prev, p); prev = p; }
                return len;
            }
        }
        // t is a fraction of the length: walk the sampled curve
        internal override Coordinate2D CoordinateAt(double t)
        {
            double target = t * Length, acc = 0; var prev = Bez(0);
            for (int i = 1; i <= Steps; i++)
            {
                var p = Bez((double)i / Steps); double d = GeometryHelpers.Dist(prev, p);
                if (acc + d >= target && d > 0) { double f = (target - acc) / d; return new Coordinate2D(GeometryHelpers.Lerp(prev.X, p.X, f), GeometryHelpers.Lerp(prev.Y, p.Y, f)); }
                acc += d; prev = p;
            }
            return Bez(t <= 0 ? 0 : 1);
        }
        internal override Segment WithEnds(MapPoint start, MapPoint end)
        {
            double dx0 = start.X - StartPoint.X, dy0 = start.Y - StartPoint.Y, dx1 = end.X - EndPoint.X, dy1 = end.Y - EndPoint.Y;
            return new CubicBezierSegment(start, new Coordinate2D(ControlPoint1.X + dx0, ControlPoint1.Y + dy0),
                new Coordinate2D(ControlPoint2.X + dx1, ControlPoint2.Y + dy1), end, SpatialReference);
        }
        internal override Segment TransformInner(Func<MapPoint, MapPoint> f) =>
            new CubicBezierSegment(StartPoint, f(ControlPoint1.ToPoint(SpatialReference)).Coordinate2D, f(ControlPoint2.ToPoint(SpatialReference)).Coordinate2D, EndPoint, SpatialReference);
        internal override Segment Reversed() => new CubicBezierSegment(EndPoint, ControlPoint2, ControlPoint1, StartPoint, SpatialReference);
        internal override Segment Sub(double t0, double t1) => new LineSegment(PointAt(t0), PointAt(t1), SpatialReference);
    }

    public class ReadOnlySegmentCollection : IReadOnlyList<Segment>
    {
        private readonly List<Segment> _segments;
        internal ReadOnlySegmentCollection(IEnumerable<Segment> segments) { _segments = segments.ToList(); }
        public Segment this[int index] => _segments[index];
        public int Count => _segments.Count;
        public IEnumerator<Segment> GetEnumerator() => _segments.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ReadOnlyPartCollection : IReadOnlyList<ReadOnlySegmentCollection>
    {
        private readonly List<ReadOnlySegmentCollection> _parts;
        internal ReadOnlyPartCollection(IEnumerable<ReadOnlySegmentCollection> parts) { _parts = parts.ToList(); }
        public ReadOnlySegmentCollection this[int index] => _parts[index];
        public int Count => _parts.Count;
        public IEnumerator<ReadOnlySegmentCollection> GetEnumerator() => _parts.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ReadOnlyPointCollection : IReadOnlyList<MapPoint>
    {
        private readonly List<MapPoint> _points;
        internal ReadOnlyPointCollection(IEnumerable<MapPoint> points) { _points = points.ToList(); }
        public MapPoint this[int index] => _points[index];
        public int Count => _points.Count;
        public IEnumerator<MapPoint> GetEnumerator() => _points.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Multipart : Geometry
    {
        internal readonly List<List<Segment>> SegmentParts;
        // parts made of one point only (a degenerate part without segments)
        internal Multipart(IEnumerable<IEnumerable<Segment>> parts, SpatialReference sr, bool hasZ, bool hasM) : base(sr, hasZ, hasM)
        {
            SegmentParts = parts.Select(p => p.ToList()).Where(p => p.Count > 0).ToList();
        }
        public ReadOnlyPartCollection Parts => new ReadOnlyPartCollection(SegmentParts.Select(p => new ReadOnlySegmentCollection(p)));
        public int PartCount => SegmentParts.Count;
        internal IEnumerable<MapPoint> PartPoints(List<Segment> part) => new[] { part[0].StartPoint }.Concat(part.Select(s => s.EndPoint));
        public ReadOnlyPointCollection Points => new ReadOnlyPointCollection(SegmentParts.SelectMany(PartPoints));
        public override int PointCount => SegmentParts.Sum(p => p.Count + 1);
        public override bool IsEmpty => SegmentParts.Count == 0;
        public double Length => SegmentParts.Sum(p => p.Sum(s => s.Length));
        public double Length3D => SegmentParts.Sum(p => p.Sum(s => s.Length3D));
        public bool HasCurves => SegmentParts.Any(p => p.Any(s => s.IsCurve));
        /// <summary>
        /// Curves enter the extent only through their sampled points, so part of an arc's or
        /// Bézier's bulge between samples can lie outside it; ArcGIS computes the extent from the
        /// true curves.
        /// </summary>
        public override Envelope Extent => Envelope.Of(SegmentParts.SelectMany(p => p.SelectMany(s => s.Densified())), SpatialReference);

        public IReadOnlyList<Coordinate2D> Copy2DCoordinatesToList() => Points.Select(p => p.Coordinate2D).ToList();

        public void GetAllSegments(ref ICollection<Segment> segments)
        {
            if (segments == null) segments = new List<Segment>();
            foreach (var s in SegmentParts.SelectMany(p => p)) segments.Add(s);
        }

        internal IEnumerable<Segment> AllSegments => SegmentParts.SelectMany(p => p);
        internal abstract Multipart Make(IEnumerable<IEnumerable<Segment>> parts, SpatialReference sr, bool hasZ, bool hasM);
        internal Multipart Make(IEnumerable<IEnumerable<Segment>> parts) => Make(parts, SpatialReference, HasZ, HasM);
    }

    public sealed class Polyline : Multipart
    {
        internal Polyline(IEnumerable<IEnumerable<Segment>> parts, SpatialReference sr, bool hasZ, bool hasM) : base(parts, sr, hasZ, hasM) { }
        public override GeometryType GeometryType => GeometryType.Polyline;
        internal override Multipart Make(IEnumerable<IEnumerable<Segment>> parts, SpatialReference sr, bool hasZ, bool hasM) => new Polyline(parts, sr, hasZ, hasM);
    }

    public sealed class Polygon : Multipart
    {
        internal Polygon(IEnumerable<IEnumerable<Segment>> parts, SpatialReference sr, bool hasZ, bool hasM) : base(parts.Select(Close), sr, hasZ, hasM) { }
        public override GeometryType GeometryType => GeometryType.Polygon;
        internal override Multipart Make(IEnumerable<IEnumerable<Segment>> parts, SpatialReference sr, bool hasZ, bool hasM) => new Polygon(parts, sr, hasZ, hasM);

        // a ring ends where it starts
        private static IEnumerable<Segment> Close(IEnumerable<Segment> part)
        {
            var list = part.ToList();
            if (list.Count > 0)
            {
                var s = list[0].StartPoint; var e = list[list.Count - 1].EndPoint;
                if (s.X != e.X || s.Y != e.Y) list.Add(new LineSegment(e, s, list[0].SpatialReference));
            }
            return list;
        }

        /// <summary>
        /// Each curved segment is sampled at 33 points and each line gives its two ends, so Area
        /// and ContainsXY treat arcs and Béziers as chains of chords; ArcGIS measures the true
        /// curves.
        /// </summary>
        internal IEnumerable<List<Coordinate2D>> Rings => SegmentParts.Select(p => p.SelectMany(s => s.Densified()).ToList());

        // area of the rings (clockwise rings count positive, as exterior rings do in ArcGIS; holes run the other way)
        public double Area => Math.Abs(Rings.Sum(r => -Shoelace(r)));

        internal static double Shoelace(List<Coordinate2D> r)
        {
            double a = 0;
            for (int i = 0; i + 1 < r.Count; i++) a += r[i].X * r[i + 1].Y - r[i + 1].X * r[i].Y;
            return a / 2;
        }

        internal bool ContainsXY(double x, double y)
        {
            bool inside = false;
            foreach (var r in Rings)
                for (int i = 0, j = r.Count - 1; i < r.Count; j = i++)
                    if ((r[i].Y > y) != (r[j].Y > y) && x < (r[j].X - r[i].X) * (y - r[i].Y) / (r[j].Y - r[i].Y) + r[i].X)
                        inside = !inside;
            return inside;
        }
    }

    public sealed class Multipoint : Geometry
    {
        internal Multipoint(IEnumerable<MapPoint> points, SpatialReference sr, bool hasZ, bool hasM) : base(sr, hasZ, hasM)
        {
            PointList = points.ToList();
        }
        internal readonly List<MapPoint> PointList;
        public ReadOnlyPointCollection Points => new ReadOnlyPointCollection(PointList);
        public override int PointCount => PointList.Count;
        public override GeometryType GeometryType => GeometryType.Multipoint;
        public override bool IsEmpty => PointList.Count == 0;
        public override Envelope Extent => Envelope.Of(PointList.Select(p => p.Coordinate2D), SpatialReference);
    }

    public class ProximityResult
    {
        internal ProximityResult(double distance, int segmentIndex, bool isRightSide)
        {
            Distance = distance; SegmentIndex = segmentIndex; IsRightSide = isRightSide;
        }
        public double Distance { get; }
        public int? SegmentIndex { get; }
        public bool IsRightSide { get; }
    }

    // ---------------------------------------------------------------- builders

    internal static class Build
    {
        internal static MapPoint P(Coordinate2D c, SpatialReference sr) => c.ToPoint(sr);
        internal static IEnumerable<Segment> Lines(IEnumerable<MapPoint> pts, SpatialReference sr)
        {
            MapPoint prev = null;
            foreach (var p in pts)
            {
                if (prev != null) yield return new LineSegment(prev, p, sr);
                prev = p;
            }
        }
        internal static bool AnyZ(IEnumerable<MapPoint> pts) => pts.Any(p => p.HasZ);
        internal static bool AnyM(IEnumerable<MapPoint> pts) => pts.Any(p => p.HasM);
    }

    public class MapPointBuilderEx
    {
        private readonly double _x, _y;
        private readonly SpatialReference _sr;
        /// <summary>
        /// hasID and id are ignored in this stub; the ArcGIS builder keeps them and makes the point
        /// ID-aware with that ID.
        /// </summary>
        public MapPointBuilderEx(double x, double y, bool hasZ, double z, bool hasM, double m, bool hasID, int id, SpatialReference sr)
        {
            _x = x; _y = y; HasZ = hasZ; Z = z; HasM = hasM; M = m; _sr = sr;
        }
        public bool HasZ { get; set; }
        public bool HasM { get; set; }
        public double Z { get; set; }
        public double M { get; set; }
        public MapPoint ToGeometry() => new MapPoint(_x, _y, Z, M, HasZ, HasM, _sr);

        public static MapPoint CreateMapPoint(double x, double y, SpatialReference spatialReference = null) =>
            new MapPoint(x, y, double.NaN, double.NaN, false, false, spatialReference);
        public static MapPoint CreateMapPoint(double x, double y, double z, double m, SpatialReference spatialReference = null) =>
            new MapPoint(x, y, z, m, true, true, spatialReference);
    }

    public static class EnvelopeBuilderEx
    {
        public static Envelope CreateEnvelope(Coordinate2D corner1, Coordinate2D corner2, SpatialReference spatialReference = null) =>
            new Envelope(corner1.X, corner1.Y, corner2.X, corner2.Y, spatialReference);
        internal static Envelope CreateEnvelope(double xMin, double yMin, double xMax, double yMax, SpatialReference spatialReference = null) =>
            new Envelope(xMin, yMin, xMax, yMax, spatialReference);
        internal static Envelope CreateEnvelope(Envelope envelope, SpatialReference spatialReference = null) =>
            new Envelope(envelope.XMin, envelope.YMin, envelope.XMax, envelope.YMax, spatialReference ?? envelope.SpatialReference);
    }

    public class PolylineBuilderEx
    {
        private readonly List<List<Segment>> _parts;
        private readonly SpatialReference _sr;
        public PolylineBuilderEx(Polyline polyline)
        {
            _parts = polyline.SegmentParts.Select(p => p.ToList()).ToList(); _sr = polyline.SpatialReference; HasZ = polyline.HasZ; HasM = polyline.HasM;
        }
        public bool HasZ { get; set; }
        public bool HasM { get; set; }
        public void ReplaceSegment(int partIndex, int segmentIndex, Segment segment) => _parts[partIndex][segmentIndex] = segment;
        public Polyline ToGeometry() => new Polyline(_parts, _sr, HasZ, HasM);

        public static Polyline CreatePolyline(IEnumerable<Coordinate2D> coordinates, SpatialReference spatialReference = null) =>
            new Polyline(new[] { Build.Lines(coordinates.Select(c => Build.P(c, spatialReference)), spatialReference) }, spatialReference, false, false);
        public static Polyline CreatePolyline(IEnumerable<MapPoint> points, SpatialReference spatialReference = null)
        {
            var pts = points.ToList(); var sr = spatialReference ?? pts.FirstOrDefault()?.SpatialReference;
            return new Polyline(new[] { Build.Lines(pts, sr) }, sr, Build.AnyZ(pts), Build.AnyM(pts));
        }
        public static Polyline CreatePolyline(IEnumerable<Segment> segments, SpatialReference spatialReference = null)
        {
            var segs = segments.ToList(); var sr = spatialReference ?? segs.FirstOrDefault()?.SpatialReference;
            var pts = segs.SelectMany(s => new[] { s.StartPoint, s.EndPoint }).ToList();
            return new Polyline(new[] { segs }, sr, Build.AnyZ(pts), Build.AnyM(pts));
        }
        public static Polyline CreatePolyline(Segment segment, SpatialReference spatialReference = null) => CreatePolyline(new[] { segment }, spatialReference);
        public static Polyline CreatePolyline(Multipart multipart, SpatialReference spatialReference = null) =>
            new Polyline(multipart.SegmentParts, spatialReference ?? multipart.SpatialReference, multipart.HasZ, multipart.HasM);
    }

    public static class PolygonBuilderEx
    {
        public static Polygon CreatePolygon(IEnumerable<Coordinate2D> coordinates, SpatialReference spatialReference = null) =>
            new Polygon(new[] { Build.Lines(coordinates.Select(c => Build.P(c, spatialReference)), spatialReference) }, spatialReference, false, false);
        public static Polygon CreatePolygon(IEnumerable<MapPoint> points, SpatialReference spatialReference = null)
        {
            var pts = points.ToList(); var sr = spatialReference ?? pts.FirstOrDefault()?.SpatialReference;
            return new Polygon(new[] { Build.Lines(pts, sr) }, sr, Build.AnyZ(pts), Build.AnyM(pts));
        }
        public static Polygon CreatePolygon(Envelope envelope, SpatialReference spatialReference = null)
        {
            var sr = spatialReference ?? envelope.SpatialReference;
            return CreatePolygon(new[] { new Coordinate2D(envelope.XMin, envelope.YMin), new Coordinate2D(envelope.XMin, envelope.YMax),
                new Coordinate2D(envelope.XMax, envelope.YMax), new Coordinate2D(envelope.XMax, envelope.YMin), new Coordinate2D(envelope.XMin, envelope.YMin) }, sr);
        }
        public static Polygon CreatePolygon(Multipart multipart, SpatialReference spatialReference = null) =>
            new Polygon(multipart.SegmentParts, spatialReference ?? multipart.SpatialReference, multipart.HasZ, multipart.HasM);
    }

    public static class MultipointBuilderEx
    {
        public static Multipoint CreateMultipoint(Multipart multipart, SpatialReference spatialReference = null) =>
            new Multipoint(multipart.Points, spatialReference ?? multipart.SpatialReference, multipart.HasZ, multipart.HasM);
    }

    public abstract class SegmentBuilderEx
    {
        internal SegmentBuilderEx(Segment segment)
        {
            StartPoint = segment.StartPoint; EndPoint = segment.EndPoint; _segment = segment;
        }
        private readonly Segment _segment;
        public MapPoint StartPoint { get; set; }
        public MapPoint EndPoint { get; set; }
        public Segment ToSegment() => _segment.WithEnds(StartPoint, EndPoint);
    }

    public class LineBuilderEx : SegmentBuilderEx
    {
        public LineBuilderEx(LineSegment segment) : base(segment) { }
        public static LineSegment CreateLineSegment(MapPoint startPoint, MapPoint endPoint, SpatialReference spatialReference = null) =>
            new LineSegment(startPoint, endPoint, spatialReference ?? startPoint.SpatialReference);
        public static LineSegment CreateLineSegment(Coordinate2D startPoint, Coordinate2D endPoint, SpatialReference spatialReference = null) =>
            new LineSegment(Build.P(startPoint, spatialReference), Build.P(endPoint, spatialReference), spatialReference);
    }

    public class EllipticArcBuilderEx : SegmentBuilderEx
    {
        public EllipticArcBuilderEx(EllipticArcSegment segment) : base(segment) { }

        // the arc about the centre from the start to the end point, turning the way given; equal ends make a full circle
        public static EllipticArcSegment CreateCircularArc(MapPoint startPt, MapPoint endPt, Coordinate2D centerPt, ArcOrientation orientation, SpatialReference spatialReference = null)
        {
            double a0 = Math.Atan2(startPt.Y - centerPt.Y, startPt.X - centerPt.X);
            double central = Math.Atan2(endPt.Y - centerPt.Y, endPt.X - centerPt.X) - a0;
            if (orientation == ArcOrientation.ArcCounterClockwise)
                while (central <= 0) central += 2 * Math.PI;
            else
                while (central >= 0) central -= 2 * Math.PI;
            return new EllipticArcSegment(startPt, endPt, centerPt, GeometryHelpers.Dist(startPt.Coordinate2D, centerPt), a0, central, spatialReference ?? startPt.SpatialReference);
        }
    }

    public class CubicBezierBuilderEx : SegmentBuilderEx
    {
        public CubicBezierBuilderEx(CubicBezierSegment segment) : base(segment) { }
        public CubicBezierBuilderEx(Coordinate2D startPoint, Coordinate2D controlPoint1, Coordinate2D controlPoint2, Coordinate2D endPoint, SpatialReference spatialReference = null)
            : base(new CubicBezierSegment(Build.P(startPoint, spatialReference), controlPoint1, controlPoint2, Build.P(endPoint, spatialReference), spatialReference)) { }
    }
}
