using System;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The start: ArcGIS Pro reads Config.daml and creates each class it names, by its className, from the add-in.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void EveryDamlClassNameIsAnAddInTypeOfItsElementsBase()
        {
            // The path is relative, so Config.daml must be in the working directory of the test
            // run.
            XDocument daml = XDocument.Load("Config.daml");
            XNamespace ns = daml.Root.Name.Namespace;
            string defaultNamespace = daml.Root.Attribute("defaultNamespace").Value;
            var bases = new (string Element, Type Base)[]
            {
                ("insertModule", typeof(ArcGIS.Desktop.Framework.Contracts.Module)),
                ("button", typeof(ArcGIS.Desktop.Framework.Contracts.Button)),
                ("comboBox", typeof(ArcGIS.Desktop.Framework.Contracts.ComboBox)),
                ("tool", typeof(ArcGIS.Desktop.Framework.Contracts.Tool)),
            };

            int count = 0;
            foreach (var (element, baseType) in bases)
            {
                // Entries that have no className are skipped and not counted.
                foreach (XElement entry in daml.Descendants(ns + element).Where(e => e.Attribute("className") != null))
                {
                    string className = entry.Attribute("className").Value;
                    // GetType gives null for a name the assembly does not hold, so the null check
                    // must come before IsSubclassOf.
                    Type type = typeof(LightningNexGenModule).Assembly.GetType(defaultNamespace + "." + className);
                    Assert.True(type != null, className + " is not a type of the add-in");
                    Assert.True(type.IsSubclassOf(baseType), className + " does not derive from " + baseType.Name);
                    count++;
                }
            }
            // Adding or removing a class entry in Config.daml means this count must change too.
            Assert.Equal(19, count);
        }
    }
}
