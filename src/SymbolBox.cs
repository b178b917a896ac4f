using ArcGIS.Desktop.Framework;
using System.Windows;
using System.Windows.Media;

namespace LightningNexGen
{
    /// <summary>
    /// One row of a symbol listview. Name and SymbolKey start as empty strings, while Image stays
    /// null until it is set.
    /// </summary>
    public class SymbolBox
    {
        /// <summary>
        /// The image object of the symbol to use in a LVI (listview) box.
        /// </summary>
        public ImageSource Image { get; set; }

        /// <summary>
        /// The name or description of the symbol.
        /// </summary>
        public string Name { get; set; } = "";

        /// <summary>
        /// The style key and symbol name of the symbol for use in a lvi (listview) box.
        /// </summary>
        public string SymbolKey { get; set; } = "";


    }
}
