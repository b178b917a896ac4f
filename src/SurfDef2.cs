/*
 * Holds the point type and the vector helpers used to round corners in a station/elevation
 * profile. SurfDef2 is a mutable pair with Station as X and Elevation as Y. DoubleVec is a small
 * value type with the arithmetic the fillet geometry needs. SurfCollectionExtensions works in
 * place on an ObservableCollection: FilletAt replaces one interior vertex with tangent points and
 * sampled arc points, and ClosestBy finds the item whose key is nearest a target.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace LightningNexGen
{
    public class SurfDef2
    {
        public double Station = 0;
        public double Elevation = 0;
        public SurfDef2()
        {
        }

        public SurfDef2(double station, double elevation)
        {
            Station = station;
            Elevation = elevation;
        }
    }

    struct DoubleVec
    {
        public double X, Y;
        public DoubleVec(double x, double y) { X = x; Y = y; }
        public static DoubleVec operator -(DoubleVec a, DoubleVec b) => new DoubleVec(a.X - b.X, a.Y - b.Y);
        public static DoubleVec operator +(DoubleVec a, DoubleVec b) => new DoubleVec(a.X + b.X, a.Y + b.Y);
        public static DoubleVec operator *(DoubleVec a, double s) => new DoubleVec(a.X * s, a.Y * s);
        public static DoubleVec operator /(DoubleVec a, double s) => new DoubleVec(a.X / s, a.Y / s);
        public double Length() => Math.Sqrt(X * X + Y * Y);
        /// <summary>
        /// A near-zero vector comes back as (0,0) instead of being divided by a tiny length.
        /// </summary>
        public DoubleVec Normalize() { double l = Length(); return l < 1e-12 ? new DoubleVec(0, 0) : (this / l); }
        public static double Dot(DoubleVec a, DoubleVec b) => a.X * b.X + a.Y * b.Y;
    }


    public static class SurfCollectionExtensions
    {
        public static bool FilletAt(this ObservableCollection<SurfDef2> coll, int i, double radius, int arcSamples)
        {
            if (coll == null) return false;
            // The first and last items have no neighbour on one side, so they cannot be rounded.
            if (i <= 0 || i >= coll.Count - 1) return false;
            var p0 = coll[i - 1];
            var p1 = coll[i];
            var p2 = coll[i + 1];

            double ux = p0.Station - p1.Station, uy = p0.Elevation - p1.Elevation;
            double vx = p2.Station - p1.Station, vy = p2.Elevation - p1.Elevation;
            double lu = Math.Sqrt(ux * ux + uy * uy), lv = Math.Sqrt(vx * vx + vy * vy);
            if (lu < 0.001 || lv < 0.001) return false;
            ux /= lu; uy /= lu; vx /= lv; vy /= lv;

            double cos = ux * vx + uy * vy;
            cos = Math.Max(-1.0, Math.Min(1.0, cos));
            double half = Math.Acos(cos) / 2.0;
            double tan = Math.Tan(half);
            // A tangent near zero means the two legs point almost the same way, so there is no
            // usable arc.
            if (Math.Abs(tan) < 0.001) return false;
            double tangent = radius / tan;
            double maxT = Math.Min(lu, lv);
            // If the tangent length would overrun the shorter leg, it is clamped and the radius
            // shrinks so the arc stays tangent. Example: at a 90° corner tan(45°)=1, so radius 5
            // with legs 3 and 10 gives tangent 3 and radius 3.
            if (tangent > maxT) { tangent = maxT; radius = tangent * tan; }

            double t1x = p1.Station + ux * tangent, t1y = p1.Elevation + uy * tangent;
            double t2x = p1.Station + vx * tangent, t2y = p1.Elevation + vy * tangent;

            double sinH = Math.Sin(half);
            // The center lies along the bisector at r/sin(half). For the 90° example that is
            // 3/0.707 ≈ 4.24.
            double centerT = sinH < 0.001 ? 0 : (radius / sinH);
            double bx = ux + vx, by = uy + vy;
            double blen = Math.Sqrt(bx * bx + by * by);
            // The bisector vanishes when the legs point opposite ways, so the perpendicular of the
            // first leg is used instead.
            if (blen < 0.001) { bx = -uy; by = ux; blen = Math.Sqrt(bx * bx + by * by); }
            bx /= blen; by /= blen;
            double centerx = p1.Station + bx * centerT;
            double centery = p1.Elevation + by * centerT;

            double ang1 = Math.Atan2(t1y - centery, t1x - centerx);
            double ang2 = Math.Atan2(t2y - centery, t2x - centerx);
            double delta = ang2 - ang1;
            while (delta <= -Math.PI) delta += Math.PI * 2.0;
            while (delta > Math.PI) delta -= Math.PI * 2.0;
            bool reversed = false;
            if (delta < 0)
            {
                reversed = true;
                var tmp = ang1;
                ang1 = ang2;
                ang2 = tmp;
                delta = -delta;
            }

            var newPoints = new List<SurfDef2>();
            newPoints.Add(new SurfDef2() { Station = t1x, Elevation = t1y });
            for (int k = 0; k <= arcSamples; k++)
            {
                double t = (double)k / arcSamples;
                // After a swap, counting back from ang2 still starts at the original first
                // tangent, so the samples always run from t1 toward t2.
                double ang = reversed ? ang2 - t * delta : ang1 + t * delta;
                double ax = centerx + radius * Math.Cos(ang);
                double ay = centery + radius * Math.Sin(ang);
                newPoints.Add(new SurfDef2() { Station = ax, Elevation = ay });
            }
            newPoints.Add(new SurfDef2() { Station = t2x, Elevation = t2y });

            // This removes one point and inserts arcSamples+3 points, so later indices shift by
            // arcSamples+2. Each Insert raises its own collection-changed notification.
            coll.RemoveAt(i);
            for (int m = 0; m < newPoints.Count; m++)
                coll.Insert(i + m, newPoints[m]);

            return true;
        }

        public static T ClosestBy<T>(this IEnumerable<T> src, double target, Func<T, double> key)
        {
            // An empty source returns default(T). On ties the strict < keeps the first item found.
            T closest = default(T);
            double closestDistance = double.MaxValue;
            foreach (T item in src)
            {
                double distance = Math.Abs(key(item) - target);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = item;
                }
            }
            return closest;
        }


    }
}
