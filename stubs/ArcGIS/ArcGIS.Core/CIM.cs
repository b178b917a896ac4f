// Stand-in for the ArcGIS Pro SDK (ArcGIS.Core.CIM): the Cartographic Information Model classes as plain property bags
// (properties keep what is set), the enums with the values used, and the symbol helpers (colour, size, symbol reference)
// that read and write the symbol layers.
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Core.CIM
{
    public enum Anchor
    {
        BottomLeftCorner, BottomMidPoint, BottomRightCorner, CenterPoint, LeftMidPoint, RightMidPoint, TopLeftCorner, TopMidPoint, TopRightCorner
    }
    public enum AngleAlignment { Map }
    public enum BalloonCalloutStyle { Rectangle, RoundedRectangle }
    public enum ExtremityPlacement { JustBegin, JustEnd }
    public enum HorizontalAlignment { Left, Right, Center }
    public enum VerticalAlignment { Top, Center, Baseline, Bottom }
    public enum LineCapStyle { Butt, Round, Square }
    public enum LineJoinStyle { Bevel, Round, Miter }
    public enum esriGeometryType { esriGeometryPoint, esriGeometryPolyline, esriGeometryPolygon }
    public enum MapType { Map }
    public enum MapViewingMode { Map }

    // ------------------------------------------------------------ colours

    public abstract class CIMColor
    {
        /// <summary>
        /// Ignores r, g, b and alpha and returns a colour that holds no components, unlike ArcGIS,
        /// where CreateRGBColor returns a CIMRGBColor carrying the given red, green, blue and alpha
        /// values.
        /// </summary>
        public static CIMColor CreateRGBColor(double r, double g, double b, double alpha = 100) => new CIMRGBColor();
    }

    /// <summary>
    /// Is internal and has no R, G, B or Alpha properties in this stub, whereas the ArcGIS
    /// CIMRGBColor is public and exposes those values.
    /// </summary>
    internal class CIMRGBColor : CIMColor
    {
    }

    // ------------------------------------------------------------ symbol layers

    public abstract class CIMSymbolLayer
    {
        public bool Enable { get; set; }
        public bool ColorLocked { get; set; }
    }

    public abstract class CIMStroke : CIMSymbolLayer
    {
        public double Width { get; set; }
        public LineCapStyle CapStyle { get; set; }
        public LineJoinStyle JoinStyle { get; set; }
        public double MiterLimit { get; set; }
        public bool CloseCaps3D { get; set; }
    }

    public class CIMSolidStroke : CIMStroke
    {
        public CIMColor Color { get; set; }
    }

    public abstract class CIMFill : CIMSymbolLayer { }

    /// <summary>
    /// Has no Color property in this stub, unlike the ArcGIS CIMSolidFill, which holds the fill
    /// colour.
    /// </summary>
    public class CIMSolidFill : CIMFill
    {
    }

    public abstract class CIMMarker : CIMSymbolLayer
    {
        public double Size { get; set; }
        public double Rotation { get; set; }
        public CIMMarkerPlacement MarkerPlacement { get; set; }
    }

    public class CIMMarkerGraphic
    {
        internal CIMSymbol Symbol { get; set; }
    }

    public class CIMVectorMarker : CIMMarker
    {
        public Envelope Frame { get; set; }
        public CIMMarkerGraphic[] MarkerGraphics { get; set; }
        public bool ScaleSymbolsProportionally { get; set; }
    }

    public abstract class CIMMarkerPlacement { }

    public class CIMMarkerPlacementAtExtremities : CIMMarkerPlacement
    {
        public bool AngleToLine { get; set; }
        public ExtremityPlacement ExtremityPlacement { get; set; }
        public double Offset { get; set; }
        public double OffsetAlongLine { get; set; }
    }

    // ------------------------------------------------------------ symbols

    public abstract class CIMSymbol
    {
        public CIMSymbolReference MakeSymbolReference() => new CIMSymbolReference { Symbol = this };
    }

    public class CIMSymbolReference
    {
        public CIMSymbol Symbol { get; set; }
    }

    public abstract class CIMMultiLayerSymbol : CIMSymbol
    {
        public CIMSymbolLayer[] SymbolLayers { get; set; }

        internal IEnumerable<CIMSymbolLayer> Layers => SymbolLayers ?? Enumerable.Empty<CIMSymbolLayer>();

        // the colour goes to every stroke whose colour is not locked (markers: to the symbols of their graphics); a fill keeps none
        internal static void Paint(IEnumerable<CIMSymbolLayer> layers, CIMColor color)
        {
            foreach (var layer in layers)
            {
                if (layer.ColorLocked) continue;
                switch (layer)
                {
                    case CIMSolidStroke s: s.Color = color; break;
                    case CIMVectorMarker v when v.MarkerGraphics != null:
                        foreach (var g in v.MarkerGraphics)
                            if (g.Symbol is CIMMultiLayerSymbol m) Paint(m.Layers, color);
                        break;
                }
            }
        }
    }

    public class CIMLineSymbol : CIMMultiLayerSymbol
    {
        // the width of the widest stroke
        public double GetSize() => Layers.OfType<CIMStroke>().Select(s => s.Width).DefaultIfEmpty(0).Max();
    }

    public class CIMPointSymbol : CIMMultiLayerSymbol
    {
        public double HaloSize { get; set; }
        public CIMPolygonSymbol HaloSymbol { get; set; }
        public double ScaleX { get; set; }
        // the size of the largest marker
        public double GetSize() => Layers.OfType<CIMMarker>().Select(m => m.Size).DefaultIfEmpty(0).Max();
        public void SetSize(double size)
        {
            foreach (var m in Layers.OfType<CIMMarker>()) m.Size = size;
        }
        public void SetColor(CIMColor color) => Paint(Layers, color);
    }

    public class CIMPolygonSymbol : CIMMultiLayerSymbol
    {
        public AngleAlignment AngleAlignment { get; set; }
        // the fill keeps no colour here
        public void SetColor(CIMColor color) { }
        public void SetOutlineColor(CIMColor color) => Paint(Layers, color);
        public CIMColor GetOutlineColor() => Layers.OfType<CIMSolidStroke>().Select(s => s.Color).FirstOrDefault();
    }

    public class CIMTextMargin
    {
        public double Left { get; set; }
        public double Right { get; set; }
        public double Top { get; set; }
        public double Bottom { get; set; }
    }

    public abstract class CIMCallout { }

    public class CIMBalloonCallout : CIMCallout
    {
        public CIMPolygonSymbol BackgroundSymbol { get; set; }
        public BalloonCalloutStyle BalloonStyle { get; set; }
        public CIMPolygonSymbol DartSymbol { get; set; }
        public double LeaderOffset { get; set; }
        public double LeaderTolerance { get; set; }
        public CIMTextMargin Margin { get; set; }
        public bool UseDartSymbol { get; set; }
        public bool UseFixedDartWidth { get; set; }
    }

    public class CIMTextSymbol : CIMSymbol
    {
        public double Angle { get; set; }
        public CIMCallout Callout { get; set; }
        public double HaloSize { get; set; }
        public CIMPolygonSymbol HaloSymbol { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public bool Underline { get; set; }
    }

    // ------------------------------------------------------------ graphics and elements

    public abstract class CIMGraphic
    {
        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMLineGraphic : CIMGraphic
    {
        public Polyline Line { get; set; }
    }

    public class CIMPolygonGraphic : CIMGraphic
    {
        public Polygon Polygon { get; set; }
    }

    public class CIMLeader { }

    public class CIMLeaderPoint : CIMLeader
    {
        public MapPoint Point { get; set; }
    }

    public class CIMTextGraphic : CIMGraphic
    {
        public CIMLeader[] Leaders { get; set; }
        public Anchor Placement { get; set; }
        public Geometry.Geometry Shape { get; set; }
        public string Text { get; set; }
    }

    public class CIMStringMap
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class CIMPage
    {
        public double Height { get; set; }
        public double Width { get; set; }
    }

    public abstract class CIMElement { }

    public class CIMMarkerNorthArrow : CIMElement
    {
        public CIMSymbolReference PointSymbol { get; internal set; }
    }

    // ------------------------------------------------------------ renderers and data connections

    public abstract class CIMRenderer { }

    public class CIMSimpleRenderer : CIMRenderer
    {
        public CIMSymbolReference Symbol { get; set; }
    }

    public class CIMUniqueValue
    {
        public string[] FieldValues { get; set; }
    }

    public class CIMUniqueValueClass
    {
        public CIMSymbolReference Symbol { get; set; }
        public CIMUniqueValue[] Values { get; set; }
    }

    public class CIMUniqueValueGroup
    {
        public CIMUniqueValueClass[] Classes { get; set; }
    }

    public class CIMUniqueValueRenderer : CIMRenderer
    {
        public string[] Fields { get; set; }
        public CIMUniqueValueGroup[] Groups { get; set; }
    }

    public abstract class CIMDataConnection { }

    public class CIMRouteEventDataConnection : CIMDataConnection { }

    public class CIMXYEventDataConnection : CIMDataConnection { }
}
