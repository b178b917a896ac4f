/*
 * Stores a station value in three forms (horizontal, slope, EQ) along with a flip flag and a
 * color.
 */
using ArcGIS.Core.Geometry;

namespace LightningNexGen
{
    internal class StaEqSlopeClr
    {
        public double Station { get; set; } // Horiz
        public double SlopeStation { get; set; } //Slope
        public double EQStation { get; set; } // EQ
        public bool flip { get; set; }
        public int color { get; set; }
        /// <summary>
        /// Leaves color at 0, unlike the other constructor, which defaults it to -16777216.
        /// </summary>
        public StaEqSlopeClr() { }
        /// <summary>
        /// Callers that omit color get the default value; flip is not set here, so it stays false.
        /// </summary>
        public StaEqSlopeClr(double horiz, double slope, double eq, int color = -16777216)
        {
            Station = horiz;
            SlopeStation = slope;
            EQStation = eq;
            this.color = color;
        }

    }
}
