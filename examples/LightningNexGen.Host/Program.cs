using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using Module = ArcGIS.Desktop.Framework.Contracts.Module;

namespace LightningNexGen.Host
{
    /// <summary>
    ///     Does ArcGIS Pro's part for the add-in: reads Config.daml, loads the add-in, creates the module and each button,
    ///     tool and combo box it lists by its className, starts the module and, when a DAML id is given, calls that entry point.
    /// </summary>
    internal static class Program
    {
        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static async Task Main(string[] args)
        {
            // Config.daml names the assembly, the namespace and the classes, as ArcGIS Pro reads them at start.
            string folder = AppContext.BaseDirectory;
            XDocument daml = XDocument.Load(Path.Combine(folder, "Config.daml"));
            XNamespace ns = daml.Root.Name.Namespace;
            string defaultNamespace = daml.Root.Attribute("defaultNamespace").Value;
            Assembly addIn = Assembly.LoadFrom(Path.Combine(folder, daml.Root.Attribute("defaultAssembly").Value));
            Console.WriteLine("Loaded " + addIn.GetName().Name + " " + addIn.GetName().Version + " from Config.daml");

            // The module: created with its DAML id, then started (Initialize) when the host first finds it.
            XElement moduleEntry = daml.Descendants(ns + "insertModule").First();
            string moduleId = moduleEntry.Attribute("id").Value;
            Module module = (Module)Create(addIn, defaultNamespace, moduleEntry);
            module.ID = moduleId;
            FrameworkApplication.FindModule(moduleId);
            Console.WriteLine("Module " + moduleId + " (" + module.GetType().Name + ") started");
            if (module is IExtensionConfig extension)
            {
                Console.WriteLine("  State: " + extension.State + (extension.State == ExtensionState.Disabled ? " (the licence check refused)" : ""));
                Console.WriteLine("  Message: " + extension.Message.Trim());
            }

            // Each button, tool and combo box by its className; the caption is the DAML one.
            var plugIns = new Dictionary<string, PlugIn>();
            var kinds = new[] { ns + "button", ns + "tool", ns + "comboBox" };
            foreach (XElement entry in daml.Descendants().Where(e => kinds.Contains(e.Name) && e.Attribute("className") != null))
            {
                string id = entry.Attribute("id").Value;
                string what = entry.Name.LocalName + " " + id + " (" + entry.Attribute("className").Value + ")";
                try
                {
                    PlugIn plugIn = (PlugIn)Create(addIn, defaultNamespace, entry);
                    plugIn.Caption = entry.Attribute("caption")?.Value;
                    plugIns[id] = plugIn;
                    Console.WriteLine("Created " + what + " \"" + plugIn.Caption + "\"");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Not created: " + what + ": " + Describe(ex));
                }
            }
            Console.WriteLine(plugIns.Count + " of " + daml.Descendants().Count(e => kinds.Contains(e.Name) && e.Attribute("className") != null) + " entry points created");

            if (args.Length == 0)
            {
                Console.WriteLine("Give a DAML id (e.g. LightningNexGen_AboutButton) to call its entry point.");
                return;
            }
            if (!plugIns.TryGetValue(args[0], out PlugIn target))
            {
                Console.WriteLine(args[0] + " is not an entry point that was created.");
                return;
            }

            // The one entry point, called as the host calls it.
            try
            {
                await Call(target);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed: " + Describe(ex));
            }
            Console.WriteLine("Current tool: " + (FrameworkApplication.CurrentTool ?? "none"));
        }

        /// <summary>
        ///     Makes the class named by a DAML element's className in the default namespace, as ArcGIS Pro does.
        /// </summary>
        private static object Create(Assembly addIn, string defaultNamespace, XElement entry)
        {
            Type type = addIn.GetType(defaultNamespace + "." + entry.Attribute("className").Value, true);
            return Activator.CreateInstance(type, true);
        }

        private static async Task Call(PlugIn target)
        {
            switch (target)
            {
                case Button button:
                    Console.WriteLine("OnClick of " + button.GetType().Name);
                    typeof(Button).GetMethod("OnClick", Members).Invoke(button, null);
                    Console.WriteLine("OnClick returned");
                    break;
                case ComboBox comboBox:
                    var item = comboBox.ItemCollection.FirstOrDefault() as ComboBoxItem;
                    Console.WriteLine("OnSelectionChange of " + comboBox.GetType().Name + " with \"" + item?.Text + "\" (items: " + string.Join(", ", comboBox.ItemCollection.OfType<ComboBoxItem>().Select(i => i.Text)) + ")");
                    typeof(ComboBox).GetMethod("OnSelectionChange", Members).Invoke(comboBox, new object[] { item });
                    Console.WriteLine("OnSelectionChange returned");
                    break;
                case Tool tool:
                    // A click at the origin of the active map (no map is open here, so no spatial reference).
                    MapPoint point = MapPointBuilderEx.CreateMapPoint(0, 0, MapView.Active?.Map.SpatialReference);
                    Console.WriteLine("OnSketchCompleteAsync of " + tool.GetType().Name + " with the point (0, 0); active map view: " + (MapView.Active == null ? "none" : MapView.Active.Map.Name));
                    var sketch = (Task<bool>)tool.GetType().GetMethod("OnSketchCompleteAsync", Members).Invoke(tool, new object[] { point });
                    Console.WriteLine("OnSketchCompleteAsync returned " + await sketch);
                    break;
            }
        }

        /// <summary>
        ///     The failure in a line; an assembly of WPF or Windows Forms that cannot load means the step needs Windows.
        /// </summary>
        private static string Describe(Exception ex)
        {
            while (ex is TargetInvocationException || ex is AggregateException || ex is TypeInitializationException)
            {
                if (ex.InnerException == null)
                {
                    break;
                }
                ex = ex.InnerException;
            }
            string[] windowsOnly = { "PresentationCore", "PresentationFramework", "WindowsBase", "System.Xaml", "System.Windows.Forms" };
            if (windowsOnly.Any(ex.Message.Contains))
            {
                return "needs WPF (Windows) (" + ex.GetType().Name + ": " + ex.Message.Split('\n')[0].Trim() + ")";
            }
            return ex.GetType().Name + ": " + ex.Message;
        }
    }
}
