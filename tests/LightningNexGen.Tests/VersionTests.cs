using System.Xml.Linq;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The version that About and the sheet window's title show (Settings.VersionString) is the add-in's own, from
    ///     the AddInInfo of Config.daml.
    /// </summary>
    public class VersionTests
    {
        [Fact]
        public void TheVersionShownIsTheAddInVersion()
        {
            XDocument daml = XDocument.Load("Config.daml");
            string version = daml.Root.Element(daml.Root.Name.Namespace + "AddInInfo").Attribute("version").Value;

            Assert.Equal(version, LightningNexGen.Properties.Settings.Default.VersionString);
        }
    }
}
