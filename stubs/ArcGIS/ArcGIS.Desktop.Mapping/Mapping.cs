// Stand-in for the ArcGIS Pro SDK (ArcGIS.Desktop.Mapping): maps, layers, the map view, the map tool base, styles,
// symbols and export formats, only the members the add-in uses. Maps hold the layers and tables given to them and those
// the LayerFactory adds; symbols are built from what they are given. Drawing (flash, overlays, display cache) needs the
// real engine: nothing is drawn. MapView.Active is handed in by the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Layouts;

namespace ArcGIS.Desktop.Mapping
{
    /// <summary>A layer or a standalone table of a map.</summary>
    public abstract class MapMember
    {
        internal MapMember(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class Layer : MapMember
    {
        internal Layer(string name) : base(name)
        {
        }

        /// <summary>Needs the real engine (drawing cache): nothing to clear here.</summary>
        public void ClearDisplayCache()
        {
        }
    }

    public class DefinitionQuery
    {
        internal DefinitionQuery(string whereClause)
        {
            WhereClause = whereClause;
        }

        public string WhereClause { get; }
    }

    public class BasicFeatureLayer : Layer
    {
        private readonly Table _table;

        internal BasicFeatureLayer(string name, Table table) : base(name)
        {
            _table = table;
        }

        public DefinitionQuery ActiveDefinitionQuery { get; set; }

        public Table GetTable() => _table;
    }

    /// <summary>A layer over a feature class; it has no renderer, data connection or selection here.</summary>
    public class FeatureLayer : BasicFeatureLayer
    {
        private readonly FeatureClass _featureClass;

        internal FeatureLayer(string name, FeatureClass featureClass, esriGeometryType shapeType) : base(name, featureClass)
        {
            _featureClass = featureClass;
            ShapeType = shapeType;
        }

        public esriGeometryType ShapeType { get; }
        public bool IsEditable { get; set; } = true;
        internal Selection Selection { get; set; }

        public FeatureClass GetFeatureClass() => _featureClass;
        public CIMRenderer GetRenderer() => null;
        public CIMDataConnection GetDataConnection() => null;
        public Selection GetSelection() => Selection ?? new Selection(_featureClass, Enumerable.Empty<long>());

        /// <summary>The features that meet the filter and the layer's definition query.</summary>
        public RowCursor Search(QueryFilter queryFilter = null)
        {
            var filter = queryFilter ?? new QueryFilter();
            var where = ActiveDefinitionQuery?.WhereClause;
            if (!string.IsNullOrEmpty(where))
                filter.WhereClause = string.IsNullOrEmpty(filter.WhereClause) ? where : "(" + filter.WhereClause + ") AND (" + where + ")";
            return _featureClass.Search(filter, false);
        }
    }

    public class RasterLayer : Layer
    {
        private readonly ArcGIS.Core.Data.Raster.Raster _raster;

        internal RasterLayer(string name, ArcGIS.Core.Data.Raster.Raster raster) : base(name)
        {
            _raster = raster;
        }

        public ArcGIS.Core.Data.Raster.Raster GetRaster() => _raster;
    }

    /// <summary>A layer of graphic elements.</summary>
    public class GraphicsLayer : Layer, IElementContainer
    {
        internal GraphicsLayer(string name) : base(name)
        {
        }

        public void SelectElements(Geometry geometry) => Containers.SelectUnder(this, geometry);
        public IReadOnlyList<Element> GetSelectedElements() => Containers.SelectedOf(this).ToList();

        public IReadOnlyList<GraphicElement> GetElementsAsFlattenedList() => Containers.Flatten(Containers.ListOf(this)).OfType<GraphicElement>().ToList();
    }

    public static class GraphicsLayerExtensions
    {
        public static GraphicElement AddElement(this GraphicsLayer graphicsLayer, Geometry geometry, CIMSymbol symbol = null, string elementName = "", bool select = true, ElementInfo elementInfo = null)
        {
            return Containers.AddGraphic(graphicsLayer, geometry, null, elementName, select, elementInfo);
        }

        public static GraphicElement AddElement(this GraphicsLayer graphicsLayer, CIMGraphic cimGraphic, string elementName = "", bool select = true, ElementInfo elementInfo = null)
        {
            return Containers.AddGraphic(graphicsLayer, null, cimGraphic, elementName, select, elementInfo);
        }

        public static void ClearSelection(this GraphicsLayer graphicsLayer)
        {
            Containers.SelectedOf(graphicsLayer).Clear();
        }
    }

    public class StandaloneTable : MapMember
    {
        private readonly Table _table;

        internal StandaloneTable(string name, Table table) : base(name)
        {
            _table = table;
        }

        public DefinitionQuery ActiveDefinitionQuery { get; set; }

        public Table GetTable() => _table;
    }

    /// <summary>A map: its layers and standalone tables (top level), its spatial reference and type.</summary>
    public class Map : IElementContainer
    {
        private readonly List<Layer> _layers;
        private readonly List<StandaloneTable> _tables;

        public Map(string name, SpatialReference spatialReference, MapType mapType, IEnumerable<Layer> layers, IEnumerable<StandaloneTable> standaloneTables)
        {
            Name = name;
            SpatialReference = spatialReference;
            MapType = mapType;
            _layers = new List<Layer>(layers ?? Enumerable.Empty<Layer>());
            _tables = new List<StandaloneTable>(standaloneTables ?? Enumerable.Empty<StandaloneTable>());
        }

        public string Name { get; }
        public SpatialReference SpatialReference { get; }
        public MapType MapType { get; }

        public IReadOnlyList<Layer> Layers
        {
            get { lock (_layers) return _layers.ToList(); }
        }

        public IReadOnlyList<StandaloneTable> StandaloneTables
        {
            get { lock (_tables) return _tables.ToList(); }
        }

        public IReadOnlyList<Layer> GetLayersAsFlattenedList() => Layers;
        public IReadOnlyList<StandaloneTable> GetStandaloneTablesAsFlattenedList() => StandaloneTables;

        public IReadOnlyList<Layer> FindLayers(string name, bool recursive = false) => Layers.Where(l => l.Name == name).ToList();
        public IReadOnlyList<StandaloneTable> FindStandaloneTables(string name) => StandaloneTables.Where(t => t.Name == name).ToList();

        public void RemoveLayers(IEnumerable<Layer> layers)
        {
            lock (_layers)
                foreach (var layer in layers.ToList())
                    _layers.Remove(layer);
        }

        /// <summary>Clears the selection of every feature layer and graphics layer.</summary>
        public void ClearSelection()
        {
            foreach (var layer in Layers)
            {
                if (layer is FeatureLayer featureLayer)
                    featureLayer.Selection = null;
                else if (layer is GraphicsLayer graphicsLayer)
                    graphicsLayer.ClearSelection();
            }
        }

        // Graphics put on the map itself (the add-in passes the map as an element container).
        void IElementContainer.SelectElements(Geometry geometry) => Containers.SelectUnder(this, geometry);
        IReadOnlyList<Element> IElementContainer.GetSelectedElements() => Containers.SelectedOf(this).ToList();

        internal void AddLayer(Layer layer)
        {
            lock (_layers)
                _layers.Insert(0, layer);
        }
    }

    public class MapProjectItem : Item
    {
        private readonly Map _map;

        internal MapProjectItem(Map map, string path) : base(map.Name, path)
        {
            _map = map;
        }

        public Map GetMap() => _map;
    }

    public class LayerCreationParams
    {
        public string Name { get; set; }
    }

    public class GraphicsLayerCreationParams : LayerCreationParams
    {
    }

    /// <summary>Creates layers and adds them to the map given (on top).</summary>
    public class LayerFactory
    {
        public static LayerFactory Instance { get; } = new LayerFactory();

        public T CreateLayer<T>(LayerCreationParams layerParams, Map container) where T : Layer
        {
            if (typeof(T) != typeof(GraphicsLayer))
                throw new NotSupportedException("Only graphics layers are created: " + typeof(T).Name);
            var layer = new GraphicsLayer(layerParams.Name);
            container.AddLayer(layer);
            return (T)(Layer)layer;
        }
    }

    public class Camera
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Scale { get; set; }
        public double Heading { get; set; }
        public SpatialReference SpatialReference { get; set; }
    }

    /// <summary>The view of a map; Active is the one the user works in (the caller hands it in). Nothing is drawn.</summary>
    public class MapView
    {
        public MapView(Map map, Camera camera, MapViewingMode viewingMode)
        {
            Map = map;
            Camera = camera;
            ViewingMode = viewingMode;
        }

        public static MapView Active { get; set; }

        public Map Map { get; }
        public Camera Camera { get; private set; }
        public MapViewingMode ViewingMode { get; }

        /// <summary>The layers selected in the Contents pane: none here.</summary>
        public IReadOnlyList<Layer> GetSelectedLayers() => new List<Layer>();

        /// <summary>Needs the real engine (drawing): nothing is flashed.</summary>
        public void FlashFeature(BasicFeatureLayer layer, long oid)
        {
        }

        public bool ZoomTo(Camera camera, TimeSpan? duration = null)
        {
            Camera = camera;
            return true;
        }
    }

    public static class MappingExtensions
    {
        /// <summary>Needs the real engine (drawing): nothing is drawn; disposing the result removes nothing.</summary>
        public static IDisposable AddOverlay(this MapView mapView, Geometry geometry, CIMSymbolReference symbol, double referenceScale = -1, double opacity = 100)
        {
            return new Overlay();
        }

        private sealed class Overlay : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }

    public class ColorFactory
    {
        public static ColorFactory Instance { get; } = new ColorFactory();

        public CIMColor BlackRGB => CreateRGBColor(0, 0, 0);
        public CIMColor WhiteRGB => CreateRGBColor(255, 255, 255);
        public CIMColor RedRGB => CreateRGBColor(255, 0, 0);
        public CIMColor GreenRGB => CreateRGBColor(0, 255, 0);
        public CIMColor BlueRGB => CreateRGBColor(0, 0, 255);
        public CIMColor GreyRGB => CreateRGBColor(130, 130, 130);

        public CIMColor CreateRGBColor(double red, double green, double blue, double alpha = 100)
        {
            return CIMColor.CreateRGBColor(red, green, blue, alpha);
        }
    }

    public enum SimpleLineStyle
    {
        Solid
    }

    public enum SimpleFillStyle
    {
        Solid,
        Null,
        DiagonalCross
    }

    public enum SimpleMarkerStyle
    {
        Circle,
        X,
        BowTieVertical
    }

    /// <summary>Builds symbols from the colours, sizes and styles given.</summary>
    public class SymbolFactory
    {
        public static SymbolFactory Instance { get; } = new SymbolFactory();

        public CIMStroke ConstructStroke(CIMColor color, double width = 1, SimpleLineStyle lineStyle = SimpleLineStyle.Solid)
        {
            return new CIMSolidStroke { Color = color, Width = width, Enable = true };
        }

        public CIMLineSymbol ConstructLineSymbol(CIMColor color, double width = 1, SimpleLineStyle lineStyle = SimpleLineStyle.Solid)
        {
            return ConstructLineSymbol(ConstructStroke(color, width, lineStyle));
        }

        public CIMLineSymbol ConstructLineSymbol(CIMStroke stroke)
        {
            return new CIMLineSymbol { SymbolLayers = new CIMSymbolLayer[] { stroke } };
        }

        public CIMSolidFill ConstructSolidFill(CIMColor color)
        {
            return new CIMSolidFill { Enable = true };
        }

        /// <summary>The outline (if any) over the fill; a Null fill style has no fill.</summary>
        public CIMPolygonSymbol ConstructPolygonSymbol(CIMColor color, SimpleFillStyle fillStyle = SimpleFillStyle.Solid, CIMStroke outline = null)
        {
            var layers = new List<CIMSymbolLayer>();
            if (outline != null)
                layers.Add(outline);
            if (fillStyle != SimpleFillStyle.Null)
                layers.Add(ConstructSolidFill(color));
            return new CIMPolygonSymbol { SymbolLayers = layers.ToArray() };
        }

        public CIMPolygonSymbol ConstructPolygonSymbol(CIMFill fill, CIMStroke outline)
        {
            return new CIMPolygonSymbol { SymbolLayers = new CIMSymbolLayer[] { outline, fill } };
        }

        public CIMMarker ConstructMarker(CIMColor color, double size, SimpleMarkerStyle markerStyle)
        {
            // the marker's graphic is filled with the colour; its shape (the marker style) needs the real engine
            return new CIMVectorMarker
            {
                Size = size,
                MarkerGraphics = new[] { new CIMMarkerGraphic { Symbol = ConstructPolygonSymbol(color) } }
            };
        }

        public CIMPointSymbol ConstructPointSymbol(CIMColor color, double size = 10, SimpleMarkerStyle markerStyle = SimpleMarkerStyle.Circle)
        {
            return new CIMPointSymbol { SymbolLayers = new CIMSymbolLayer[] { ConstructMarker(color, size, markerStyle) } };
        }

        /// <summary>A text symbol; nothing here reads its colour, size or font, so none is kept.</summary>
        public CIMTextSymbol ConstructTextSymbol(CIMColor color, double size, string fontFamilyName, string fontStyleName)
        {
            return new CIMTextSymbol();
        }
    }

    /// <summary>An item of a style: its key, name and preview.</summary>
    public class StyleItem
    {
        internal StyleItem(string key, string name, System.Windows.Media.ImageSource previewImage)
        {
            Key = key;
            Name = name;
            PreviewImage = previewImage;
        }

        public string Key { get; }
        public string Name { get; }
        public System.Windows.Media.ImageSource PreviewImage { get; }
    }

    public class SymbolStyleItem : StyleItem
    {
        internal SymbolStyleItem(string key, string name, System.Windows.Media.ImageSource previewImage, CIMSymbol symbol) : base(key, name, previewImage)
        {
            Symbol = symbol;
        }

        public CIMSymbol Symbol { get; }
    }

    public class NorthArrowStyleItem : StyleItem
    {
        internal NorthArrowStyleItem(string key, string name, System.Windows.Media.ImageSource previewImage) : base(key, name, previewImage)
        {
        }
    }

    /// <summary>A style of the project and the items it holds.</summary>
    public class StyleProjectItem : Item
    {
        internal StyleProjectItem(string name, string path, IEnumerable<StyleItem> items) : base(name, path)
        {
            Items = new List<StyleItem>(items ?? Enumerable.Empty<StyleItem>());
        }

        internal List<StyleItem> Items { get; }
    }

    public static class StyleHelper
    {
        public static IList<NorthArrowStyleItem> GetNorthArrows(this StyleProjectItem style) => style.Items.OfType<NorthArrowStyleItem>().ToList();

        public static IList<SymbolStyleItem> GetPointSymbols(this StyleProjectItem style) => SymbolsOf<CIMPointSymbol>(style);
        public static IList<SymbolStyleItem> GetLineSymbols(this StyleProjectItem style) => SymbolsOf<CIMLineSymbol>(style);
        public static IList<SymbolStyleItem> GetPolygonSymbols(this StyleProjectItem style) => SymbolsOf<CIMPolygonSymbol>(style);

        private static IList<SymbolStyleItem> SymbolsOf<T>(StyleProjectItem style) where T : CIMSymbol =>
            style.Items.OfType<SymbolStyleItem>().Where(i => i.Symbol is T).ToList();

        /// <summary>The north arrows of the style whose name or key contains the search text.</summary>
        public static IList<NorthArrowStyleItem> SearchNorthArrows(this StyleProjectItem style, string searchString)
        {
            return style.Items.OfType<NorthArrowStyleItem>()
                .Where(i => string.IsNullOrEmpty(searchString) || (i.Name ?? "").Contains(searchString, StringComparison.OrdinalIgnoreCase) || (i.Key ?? "").Contains(searchString, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }
    }

    public abstract class ExportFormat
    {
        public string OutputFileName { get; set; }
    }

    /// <summary>The PDF export settings; the values of the enums are cast from the dialog's lists.</summary>
    public class PDFFormat : ExportFormat
    {
        public int Resolution { get; set; }
        public bool DoCompressVectorGraphics { get; set; }
        public bool DoEmbedFonts { get; set; }
        public bool HasGeoRefInfo { get; set; }
        public ImageCompression ImageCompression { get; set; }
        public ImageQuality ImageQuality { get; set; }
        public LayersAndAttributes LayersAndAttributes { get; set; }
        public bool DoFullRasterization { get; set; }
        public bool DoConvertCharacterMarkerSymbolsToPolygon { get; set; }
        public int ImageCompressionQuality { get; set; }
    }

    public enum ImageCompression
    {
    }

    public enum ImageQuality
    {
    }

    public enum LayersAndAttributes
    {
    }

    public enum SketchGeometryType
    {
        Point
    }

    public enum SketchOutputMode
    {
        Map
    }

    /// <summary>Base of a map tool: keeps its sketch settings; the host calls OnSketchCompleteAsync with the finished sketch.</summary>
    public abstract class MapTool : Tool
    {
        public bool IsSketchTool { get; set; }
        public SketchGeometryType SketchType { get; set; }
        public SketchOutputMode SketchOutputMode { get; set; }

        protected virtual Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            return Task.FromResult(false);
        }
    }
}
