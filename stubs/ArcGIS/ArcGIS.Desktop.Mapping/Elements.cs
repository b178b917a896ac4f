// Stand-in for the ArcGIS Pro SDK (ArcGIS.Desktop.Layouts types that ArcGIS Pro keeps in ArcGIS.Desktop.Mapping.dll):
// the graphic elements and their containers, shared by graphics layers and layouts. Elements keep what they were made
// with; an element's position (X/Y) is that of its anchor on its bounds; moving it moves its geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;

namespace ArcGIS.Desktop.Layouts
{
    /// <summary>Something that holds elements: a layout, a group element or a graphics layer.</summary>
    public interface IElementContainer
    {
        void SelectElements(Geometry geometry);
        IReadOnlyList<Element> GetSelectedElements();
    }

    /// <summary>The element lists of the containers, kept in one place.</summary>
    internal static class Containers
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IElementContainer, List<Element>> _lists = new();
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IElementContainer, List<Element>> _selected = new();

        internal static List<Element> ListOf(IElementContainer container) => _lists.GetValue(container, _ => new List<Element>());
        internal static List<Element> SelectedOf(IElementContainer container) => _selected.GetValue(container, _ => new List<Element>());

        internal static void Add(IElementContainer container, Element element, bool select)
        {
            Remove(element);
            element.Container = container;
            if (container == null)
                return;
            ListOf(container).Add(element);
            if (select)
                SelectedOf(container).Add(element);
        }

        internal static void Remove(Element element)
        {
            if (element?.Container == null)
                return;
            ListOf(element.Container).Remove(element);
            SelectedOf(element.Container).Remove(element);
            element.Container = null;
        }

        /// <summary>A graphic element made from a geometry or a CIM graphic (whose shape it takes), added to the container.</summary>
        internal static GraphicElement AddGraphic(IElementContainer container, Geometry geometry, CIMGraphic graphic, string name, bool select, ElementInfo info)
        {
            var element = new GraphicElement(name, geometry ?? GeometryOf(graphic), graphic, info);
            Add(container, element, select);
            return element;
        }

        private static Geometry GeometryOf(CIMGraphic graphic)
        {
            switch (graphic)
            {
                case CIMPolygonGraphic polygon:
                    return polygon.Polygon;
                case CIMLineGraphic line:
                    return line.Line;
                case CIMTextGraphic text:
                    return text.Shape;
                default:
                    return null;
            }
        }

        internal static IEnumerable<Element> Flatten(IEnumerable<Element> elements)
        {
            foreach (var element in elements)
            {
                yield return element;
                if (element is GroupElement group)
                    foreach (var child in Flatten(group.Elements))
                        yield return child;
            }
        }

        /// <summary>The elements whose bounds overlap the extent of the geometry.</summary>
        internal static void SelectUnder(IElementContainer container, Geometry geometry)
        {
            var selected = SelectedOf(container);
            selected.Clear();
            var area = geometry.Extent;
            foreach (var element in ListOf(container))
            {
                var b = element.GetBounds();
                if (b != null && b.XMin <= area.XMax && area.XMin <= b.XMax && b.YMin <= area.YMax && area.YMin <= b.YMax)
                    selected.Add(element);
            }
        }
    }

    public class ElementInfo
    {
        public IEnumerable<CIMStringMap> CustomProperties { get; set; }
    }

    public class TextProperties
    {
        internal TextProperties(string text)
        {
            Text = text;
        }

        public string Text { get; set; }
    }

    /// <summary>A layout element. Its bounds are those of its geometry; X/Y is the position of its anchor on them.</summary>
    public class Element
    {
        private Geometry _geometry;
        private double _anchorX;
        private double _anchorY;
        private IEnumerable<CIMStringMap> _customProperties;

        internal Element(string name, Geometry geometry, ElementInfo info)
        {
            Name = name;
            _geometry = geometry;
            _customProperties = info?.CustomProperties;
        }

        internal IElementContainer Container { get; set; }

        public string Name { get; private set; }
        public bool IsVisible { get; set; } = true;

        public void SetName(string name) => Name = name;
        public void SetVisible(bool visible) => IsVisible = visible;

        /// <summary>Needs the real engine (drawing): the geometry is not turned.</summary>
        public void SetRotation(double rotation)
        {
        }

        public IEnumerable<CIMStringMap> CustomProperties => _customProperties ?? Enumerable.Empty<CIMStringMap>();

        public string GetCustomProperty(string key)
        {
            return CustomProperties.FirstOrDefault(p => p.Key == key)?.Value;
        }

        public virtual Geometry GetGeometry() => _geometry;

        /// <summary>The bounds; they are those of the element's geometry whether or not rotated bounds are asked for.</summary>
        public virtual Envelope GetBounds(bool rotatedBounds = false) => GetGeometry()?.Extent;

        public Envelope GetEnvelope() => GetBounds();

        public double GetX()
        {
            var b = GetBounds();
            return b.XMin + _anchorX * b.Width;
        }

        public double GetY()
        {
            var b = GetBounds();
            return b.YMin + _anchorY * b.Height;
        }

        public double GetWidth() => GetBounds().Width;
        public double GetHeight() => GetBounds().Height;

        /// <summary>
        /// These setters move the element on any thread in this stub, unlike ArcGIS Pro, which
        /// requires the main CIM thread (QueuedTask.Run) and throws otherwise.
        /// </summary>
        public void SetX(double x) => MoveBy(x - GetX(), 0);
        public void SetY(double y) => MoveBy(0, y - GetY());

        /// <summary>Chooses which point of the bounds X/Y refer to; the element stays where it is.</summary>
        public void SetAnchor(Anchor anchor)
        {
            var name = anchor.ToString();
            _anchorX = name.Contains("Left") ? 0 : name.Contains("Right") ? 1 : 0.5;
            _anchorY = name.Contains("Bottom") ? 0 : name.Contains("Top") ? 1 : 0.5;
        }

        /// <summary>Moves the element so that its anchor lies at the point.</summary>
        public void SetAnchorPoint(Coordinate2D point) => MoveBy(point.X - GetX(), point.Y - GetY());

        internal virtual void MoveBy(double dx, double dy)
        {
            if (_geometry == null || (dx == 0 && dy == 0))
                return;
            // A half turn about a point A and then about B = A + (dx/2, dy/2) moves the geometry by (dx, dy).
            var a = _geometry.Extent.Center;
            var b = MapPointBuilderEx.CreateMapPoint(a.X + dx / 2, a.Y + dy / 2, a.SpatialReference);
            _geometry = GeometryEngine.Instance.Rotate(GeometryEngine.Instance.Rotate(_geometry, a, Math.PI), b, Math.PI);
        }

        internal void SetGeometryCore(Geometry geometry) => _geometry = geometry;

        /// <summary>A copy of the element (and of its members), not yet in any container.</summary>
        internal virtual Element Copy()
        {
            var copy = (Element)MemberwiseClone();
            copy.Container = null;
            return copy;
        }
    }

    public class GraphicElement : Element
    {
        private CIMGraphic _graphic;

        internal GraphicElement(string name, Geometry geometry, CIMGraphic graphic, ElementInfo info) : base(name, geometry, info)
        {
            _graphic = graphic;
        }

        public CIMGraphic GetGraphic() => _graphic;
        public void SetGraphic(CIMGraphic graphic) => _graphic = graphic;
        public void SetGeometry(Geometry geometry) => SetGeometryCore(geometry);
    }

    public class TextElement : GraphicElement
    {
        internal TextElement(string name, Geometry geometry, string text, ElementInfo info)
            : base(name, geometry, null, info)
        {
            TextProperties = new TextProperties(text);
        }

        public TextProperties TextProperties { get; private set; }

        public void SetTextProperties(TextProperties textProperties) => TextProperties = textProperties;

        internal override Element Copy()
        {
            var copy = (TextElement)base.Copy();
            copy.TextProperties = new TextProperties(TextProperties?.Text);
            return copy;
        }
    }

    public enum TextType
    {
        PointText,
        SplinedText
    }

    /// <summary>A group of elements; its bounds enclose its members and moving it moves them.</summary>
    public class GroupElement : Element, IElementContainer
    {
        internal GroupElement(string name, ElementInfo info) : base(name, null, info)
        {
        }

        internal IReadOnlyList<Element> Elements => Containers.ListOf(this).ToList();

        public void SelectElements(Geometry geometry) => Containers.SelectUnder(this, geometry);
        public IReadOnlyList<Element> GetSelectedElements() => Containers.SelectedOf(this).ToList();

        public override Envelope GetBounds(bool rotatedBounds = false)
        {
            var bounds = Containers.ListOf(this).Select(e => e.GetBounds()).Where(b => b != null).ToList();
            if (bounds.Count == 0)
                return null;
            return EnvelopeBuilderEx.CreateEnvelope(bounds.Min(b => b.XMin), bounds.Min(b => b.YMin), bounds.Max(b => b.XMax), bounds.Max(b => b.YMax));
        }

        internal override void MoveBy(double dx, double dy)
        {
            foreach (var element in Containers.ListOf(this))
                element.MoveBy(dx, dy);
        }

        internal override Element Copy()
        {
            var copy = base.Copy();
            foreach (var element in Containers.ListOf(this))
                Containers.Add((IElementContainer)copy, element.Copy(), false);
            return copy;
        }
    }
}
