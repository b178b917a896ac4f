// Stand-in for the ArcGIS Pro SDK (ArcGIS.Desktop.Layouts): layouts, their map frames and surrounds, the layout tool
// base and the element factory, only the members the add-in uses (the graphic elements themselves are in
// ArcGIS.Desktop.Mapping, as in ArcGIS Pro). The factories add what they create to its container, so later reads see it.
// Export and saving to a file need the real engine: they are not carried out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;

namespace ArcGIS.Desktop.Layouts
{
    /// <summary>A frame on the layout showing a map through a camera; its bounds are its geometry.</summary>
    public class MapFrame : Element
    {
        internal MapFrame(string name, Geometry geometry, Map map) : base(name, geometry, null)
        {
        }

        public Camera Camera { get; private set; }

        /// <summary>Needs the real engine (drawing): the frame shows nothing.</summary>
        public void SetMap(Map map)
        {
        }

        public void SetCamera(Camera camera) => Camera = camera;

        /// <summary>Needs the real engine (editing the layout): the frame stays as it is.</summary>
        public void SetLocked(bool locked)
        {
        }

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

        /// <summary>Needs the real engine; the arrow stays what it is.</summary>
        public bool CanConvertToGraphics => false;

        public void ConvertToGraphics()
        {
        }

        /// <summary>Needs the real engine (drawing): the arrow keeps its size.</summary>
        public void SetHeight(double height)
        {
        }
    }

    public class MapSurroundInfo
    {
    }

    public class NorthArrowInfo : MapSurroundInfo
    {
        public string MapFrameName { get; set; }
        public NorthArrowStyleItem NorthArrowStyleItem { get; set; }
    }

    /// <summary>A page layout: its elements and its page.</summary>
    public class Layout : IElementContainer, IDisposable
    {
        private readonly CIMPage _page;

        internal Layout(string name, CIMPage page, IEnumerable<Element> elements)
        {
            Name = name;
            _page = page;
            foreach (var element in elements ?? Enumerable.Empty<Element>())
                Containers.Add(this, element, false);
        }

        public string Name { get; private set; }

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

        /// <summary>Needs the real engine: nothing is written.</summary>
        public bool Export(ExportFormat exportFormat)
        {
            return true;
        }

        /// <summary>Needs the real engine: nothing is written.</summary>
        public void SaveAsFile(string path, bool overwrite)
        {
        }

        public void Dispose()
        {
        }
    }

    public class LayoutProjectItem : Item
    {
        private readonly Layout _layout;

        internal LayoutProjectItem(Layout layout, string path) : base(layout.Name, path)
        {
            _layout = layout;
        }

        public Layout GetLayout() => _layout;
    }

    /// <summary>The view of a layout; Active is the one the user works in (the caller hands it in).</summary>
    public class LayoutView
    {
        internal LayoutView(Layout layout)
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
            return Containers.AddGraphic(container, geometry, null, name, select, elementInfo);
        }

        public GraphicElement CreateGraphicElement(IElementContainer container, CIMGraphic graphic, string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            return Containers.AddGraphic(container, null, graphic, name, select, elementInfo);
        }

        public TextElement CreateTextGraphicElement(IElementContainer container, TextType textType, Geometry geometry, CIMTextSymbol textSymbol = null, string text = "", string name = "", bool select = true, ElementInfo elementInfo = null)
        {
            var element = new TextElement(name, geometry, text, elementInfo);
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
    }

    /// <summary>Base of a layout tool: its element container is the layout of the active layout view.</summary>
    public abstract class LayoutTool : Tool
    {
        public SketchGeometryType SketchType { get; set; }

        public IElementContainer ActiveElementContainer => LayoutView.Active?.Layout;

        protected virtual Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            return Task.FromResult(false);
        }
    }
}
