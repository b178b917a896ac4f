// Stand-in for the ArcGIS Pro SDK (ArcGIS.Desktop.Layouts): layouts and their elements, only the members the add-in uses.
// Elements keep what they were made with; the factories add what they create to its container, so later reads see it.
// An element's position (X/Y) is that of its anchor on its bounds; moving it moves its geometry. Export and saving to a
// file need the real engine: they are recorded, not carried out.
using System;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;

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
        internal double Rotation { get; private set; }

        public string Name { get; private set; }
        public bool IsVisible { get; set; } = true;

        public void SetName(string name) => Name = name;
        public void SetVisible(bool visible) => IsVisible = visible;
        public void SetRotation(double rotation) => Rotation = rotation;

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

        internal CIMSymbol Symbol { get; set; }

        public CIMGraphic GetGraphic() => _graphic;
        public void SetGraphic(CIMGraphic graphic) => _graphic = graphic;
        public void SetGeometry(Geometry geometry) => SetGeometryCore(geometry);
    }

    public class TextElement : GraphicElement
    {
        internal TextElement(string name, Geometry geometry, TextType textType, CIMTextSymbol symbol, string text, ElementInfo info)
            : base(name, geometry, null, info)
        {
            TextType = textType;
            Symbol = symbol;
            TextProperties = new TextProperties(text);
        }

        internal TextType TextType { get; }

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

    /// <summary>A frame on the layout showing a map through a camera; its bounds are its geometry.</summary>
    public class MapFrame : Element
    {
        public MapFrame(string name, Geometry geometry, Map map) : base(name, geometry, null)
        {
            Map = map;
        }

        internal Map Map { get; private set; }
        public Camera Camera { get; private set; }
        internal bool IsLocked { get; private set; }

        public void SetMap(Map map) => Map = map;
        public void SetCamera(Camera camera) => Camera = camera;
        public void SetLocked(bool locked) => IsLocked = locked;

        /// <summary>Shows the envelope: the camera is centred on it.</summary>
        public void SetCamera(Envelope envelope)
        {
            Camera = new Camera { X = envelope.Center.X, Y = envelope.Center.Y, SpatialReference = envelope.SpatialReference, Heading = Camera?.Heading ?? 0, Scale = Camera?.Scale ?? 0 };
        }
    }

    public class MapSurround : Element
    {
        private CIMElement _definition;

        internal MapSurround(string name, Geometry geometry, CIMElement definition) : base(name, geometry, null)
        {
            _definition = definition;
        }

        public CIMElement GetDefinition() => _definition;
        public void SetDefinition(CIMElement definition) => _definition = definition;
    }

    public class NorthArrow : MapSurround
    {
        internal NorthArrow(string name, Geometry geometry, CIMElement definition) : base(name, geometry, definition)
        {
        }

        internal double Height { get; private set; }

        /// <summary>Needs the real engine; the arrow stays what it is.</summary>
        public bool CanConvertToGraphics => false;

        public void ConvertToGraphics()
        {
        }

        public void SetHeight(double height) => Height = height;
    }

    public class MapSurroundInfo
    {
    }

    public class NorthArrowInfo : MapSurroundInfo
    {
        public string MapFrameName { get; set; }
        public NorthArrowStyleItem NorthArrowStyleItem { get; set; }
    }

    /// <summary>A page layout: its elements, its page, and what was asked of the engine (exports, saves).</summary>
    public class Layout : IElementContainer, IDisposable
    {
        private readonly CIMPage _page;

        public Layout(string name, CIMPage page, IEnumerable<Element> elements)
        {
            Name = name;
            _page = page;
            foreach (var element in elements ?? Enumerable.Empty<Element>())
                Containers.Add(this, element, false);
        }

        public string Name { get; private set; }

        /// <summary>What was exported (the formats asked for) and the files it was asked to save to.</summary>
        internal List<object> Exports { get; } = new List<object>();

        public IReadOnlyList<Element> Elements => Containers.ListOf(this).ToList();

        public void SetName(string name) => Name = name;

        public CIMPage GetPage() => _page;

        public Element FindElement(string name) => Containers.Flatten(Containers.ListOf(this)).FirstOrDefault(e => e.Name == name);

        public void DeleteElement(Element element) => Containers.Remove(element);

        public void DeleteElements(IEnumerable<Element> elements)
        {
            foreach (var element in elements.ToList())
                Containers.Remove(element);
        }

        public GroupElement GroupElements(IEnumerable<Element> elements) => ElementFactory.Instance.CreateGroupElement(this, elements);

        public void SelectElements(Geometry geometry) => Containers.SelectUnder(this, geometry);

        public void SelectElements(IEnumerable<Element> elements)
        {
            var selected = Containers.SelectedOf(this);
            selected.Clear();
            selected.AddRange(elements);
        }

        public IReadOnlyList<Element> GetSelectedElements() => Containers.SelectedOf(this).ToList();

        /// <summary>A copy with the same name and page and a copy of each element.</summary>
        public Layout Clone()
        {
            return new Layout(Name, _page, Containers.ListOf(this).Select(e => e.Copy()).ToList());
        }

        public bool Export(ExportFormat exportFormat)
        {
            Exports.Add(exportFormat);
            return true;
        }

        public void SaveAsFile(string path, bool overwrite)
        {
            Exports.Add(path);
        }

        public void Dispose()
        {
        }
    }

    public class LayoutProjectItem : Item
    {
        private readonly Layout _layout;

        public LayoutProjectItem(Layout layout, string path) : base(layout.Name, path)
        {
            _layout = layout;
        }

        public Layout GetLayout() => _layout;
    }

    /// <summary>The view of a layout; Active is the one the user works in (the caller hands it in).</summary>
    public class LayoutView
    {
        public LayoutView(Layout layout)
        {
            Layout = layout;
        }

        public static LayoutView Active { get; set; }

        public Layout Layout { get; }
    }

    public class LayoutFactory
    {
        public static LayoutFactory Instance { get; } = new LayoutFactory();

        /// <summary>A copy of the layout, added to the current project as a layout item.</summary>
        public Layout CopyLayout(Layout layout)
        {
            var copy = layout.Clone();
            Project.Current?.AddItemCore(new LayoutProjectItem(copy, null));
            return copy;
        }
    }

    /// <summary>Creates elements and adds them to the container given.</summary>
    public class ElementFactory
    {
        public static ElementFactory Instance { get; } = new ElementFactory();

        public GraphicElement CreateGraphicElement(IElementContainer container, Geometry geometry, CIMSymbol symbol = null, string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            var element = new GraphicElement(name, geometry, null, elementInfo) { Symbol = symbol };
            Containers.Add(container, element, select);
            return element;
        }

        public GraphicElement CreateGraphicElement(IElementContainer container, CIMGraphic graphic, string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            var element = new GraphicElement(name, GeometryOf(graphic), graphic, elementInfo);
            Containers.Add(container, element, select);
            return element;
        }

        public TextElement CreateTextGraphicElement(IElementContainer container, TextType textType, Geometry geometry, CIMTextSymbol textSymbol = null, string text = "", string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            var element = new TextElement(name, geometry, textType, textSymbol, text, elementInfo);
            Containers.Add(container, element, select);
            return element;
        }

        /// <summary>Moves the elements out of their containers into a new group added to the container.</summary>
        public GroupElement CreateGroupElement(IElementContainer container, IEnumerable<Element> elements = null, string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            var group = new GroupElement(name, elementInfo);
            Containers.Add(container, group, select);
            foreach (var element in (elements ?? Enumerable.Empty<Element>()).ToList())
                Containers.Add(group, element, false);
            return group;
        }

        public MapSurround CreateMapSurroundElement(IElementContainer container, Geometry geometry, MapSurroundInfo info, string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            MapSurround element;
            if (info is NorthArrowInfo)
                element = new NorthArrow(name, geometry, new CIMMarkerNorthArrow { PointSymbol = new CIMSymbolReference { Symbol = new CIMPointSymbol() } });
            else
                element = new MapSurround(name, geometry, null);
            Containers.Add(container, element, select);
            return element;
        }

        private static Geometry GeometryOf(CIMGraphic graphic)
        {
            switch (graphic)
            {
                case CIMPolygonGraphic polygon:
                    return polygon.Polygon;
                default:
                    return null;
            }
        }
    }
}
