/*
 * Holds one leader line's data: a point on the line, the bubble's position, its label text, and
 * whether the bubble marks a point or line event.
 */
using ArcGIS.Core.Geometry;

namespace LightningNexGen
{
    internal class BubbleLocationLeaderLine
    {
        public Coordinate2D OnlineCoords { get; set; }
        public Coordinate2D BubbleCoords { get; set; }
        public string Label { get; set; }
        public Globals.PointOrLineMatEVENT BubbleType { get; set; }
        public BubbleLocationLeaderLine() { }
    }
}
