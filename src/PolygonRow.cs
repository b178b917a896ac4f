/*
 * Holds one polygon row as plain settable properties (formatted and numeric from/to stations, x
 * positions, text and an ordering value), with no logic of its own.
 */
namespace LightningNexGen
{
    class PolygonRow
    {
        /// <summary>
        /// The formatted strings are stored apart from FromStation and ToStation, so nothing here
        /// keeps the text and numeric values in step when either one is set.
        /// </summary>
        public string FromStationFormatted { get; set; }
        public string ToStationFormatted { get; set; }
        public double FromX { get; set; }
        public double ToX { get; set; }
        public string AllText { get; set; }
        public double FromStation { get; set; }
        public double ToStation { get; set; }
        public double FromEQStation { get; set; }
        public double ToEQStation { get; set; }
        public int FromMPlocation { get; set; }
        public int ToMPLocation { get; set; }
        public string CatNum { get; set; }
        public int BeginPlusFootage { get; set; }
        public int EndPlusFootage { get; set; }
        public int DrawFromToStation { get; set; }
        public double ORDERBYME { get; set; }

    }

}
