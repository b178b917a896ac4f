// Stand-in for the ArcGIS Pro SDK (ArcGIS.Core.Internal.Geometry): the older builders that Pro 3.x keeps in this
// namespace; they make the same geometry as the builders of ArcGIS.Core.Geometry.
using System.Collections.Generic;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.Internal.Geometry
{
    public static class EnvelopeBuilder
    {
        public static Envelope CreateEnvelope(Envelope envelope, SpatialReference spatialReference) => EnvelopeBuilderEx.CreateEnvelope(envelope, spatialReference);
    }

    public static class PolylineBuilder
    {
        public static Polyline CreatePolyline(IEnumerable<Coordinate2D> coordinates, SpatialReference spatialReference = null) => PolylineBuilderEx.CreatePolyline(coordinates, spatialReference);
        public static Polyline CreatePolyline(IEnumerable<Segment> segments, SpatialReference spatialReference = null) => PolylineBuilderEx.CreatePolyline(segments, spatialReference);
        public static Polyline CreatePolyline(Multipoint multipoint, SpatialReference spatialReference = null) => PolylineBuilderEx.CreatePolyline(multipoint.PointList, spatialReference ?? multipoint.SpatialReference);
    }

    public static class PolygonBuilder
    {
        public static Polygon CreatePolygon(IEnumerable<Coordinate2D> coordinates, SpatialReference spatialReference = null) => PolygonBuilderEx.CreatePolygon(coordinates, spatialReference);
    }

    public static class MultipointBuilder
    {
        public static Multipoint CreateMultipoint(Multipart multipart, SpatialReference spatialReference = null) => MultipointBuilderEx.CreateMultipoint(multipart, spatialReference);
    }

    public static class LineBuilder
    {
        public static LineSegment CreateLineSegment(MapPoint startPoint, MapPoint endPoint, SpatialReference spatialReference = null) => LineBuilderEx.CreateLineSegment(startPoint, endPoint, spatialReference);
        public static LineSegment CreateLineSegment(Coordinate2D startPoint, Coordinate2D endPoint, SpatialReference spatialReference = null) => LineBuilderEx.CreateLineSegment(startPoint, endPoint, spatialReference);
    }

    public static class EllipticArcBuilder
    {
        public static EllipticArcSegment CreateEllipticArcSegment(EllipticArcSegment segment) =>
            new EllipticArcSegment(segment.StartPoint, segment.EndPoint, segment.Center, segment.Radius, segment.StartAngle, segment.CentralAngle, segment.SpatialReference);
    }
}
