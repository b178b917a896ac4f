/*
 * Reads the add-in's icon and three cursor files from resources embedded in the assembly, finding
 * each by the prefix LightningNexGen.Properties.Resources followed by its file name. Each property
 * read builds a fresh result: the icon comes from a new stream, and each cursor is copied into a
 * new byte array.
 */
using System.Drawing;
using System.IO;

namespace LightningNexGen.Properties
{
    /// <summary>
    ///     The add-in's icon and tool cursors, embedded from Properties/Resources.
    /// </summary>
    internal static class Resources
    {
        internal static Icon Lightning_Icon
        {
            get { return new Icon(GetStream("Lightning_Icon.ico")); }
        }

        internal static byte[] NewAlignmentTool
        {
            get { return GetBytes("NewAlignmentTool.cur"); }
        }

        internal static byte[] SelectCursor
        {
            get { return GetBytes("SelectCursor.cur"); }
        }

        internal static byte[] StationLocationTool
        {
            get { return GetBytes("StationLocationTool.cur"); }
        }

        private static Stream GetStream(string name)
        {
            return typeof(Resources).Assembly.GetManifestResourceStream("LightningNexGen.Properties.Resources." + name);
        }

        private static byte[] GetBytes(string name)
        {
            using (var ms = new MemoryStream())
            {
                // The resource stream is copied whole into memory so the property returns the
                // complete cursor file as one array.
                GetStream(name).CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
