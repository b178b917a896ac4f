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
    }

    public static class PolygonBuilder
    {
        public static Polygon CreatePolygon(IEnumerable<Coordinate2D> coordinates, SpatialReference spatialReference = null) => PolygonBuilderEx.CreatePolygon(coordinates, spatialReference);
    }
}
