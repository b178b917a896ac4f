// Stand-in for the ArcGIS Pro SDK (ArcGIS.Desktop.Core): the project and its items, and the application options,
// only the members the add-in uses. Project.Current is the open project; the caller (standing in for the host) hands it in.
using System.Collections.Generic;
using System.Linq;

namespace ArcGIS.Desktop.Core
{
    /// <summary>An item of the project (a map, a layout, a style...).</summary>
    public class Item
    {
        internal Item(string name, string path)
        {
            Name = name;
            Path = path;
            ID = path ?? name;
        }

        public string ID { get; }
        public string Name { get; }
        public string Path { get; }
    }

    /// <summary>The open project: its items and its default geodatabase.</summary>
    public class Project
    {
        private readonly List<Item> _items;

        internal Project(string defaultGeodatabasePath, IEnumerable<Item> items)
        {
            DefaultGeodatabasePath = defaultGeodatabasePath;
            _items = new List<Item>(items ?? Enumerable.Empty<Item>());
        }

        public static Project Current { get; set; }

        public string DefaultGeodatabasePath { get; }

        public IEnumerable<T> GetItems<T>() where T : Item
        {
            lock (_items)
                return _items.OfType<T>().ToList();
        }

        public bool RemoveItem(Item item)
        {
            lock (_items)
                return _items.Remove(item);
        }

        internal void AddItemCore(Item item)
        {
            lock (_items)
                _items.Add(item);
        }
    }

    public static class ApplicationOptions
    {
        public static LayoutOptions LayoutOptions { get; } = new LayoutOptions();
    }

    public class LayoutOptions
    {
        public bool KeepLastToolActive { get; set; }
    }
}
