/*
 * Holds a band's name, its height and width, and the layout element drawn for it.
 */
using ArcGIS.Desktop.Layouts;

namespace LightningNexGen
{
	public class Band
	{
		public string BandName { get; set; } = "";
		public double BandHeight { get; set; }
		public double BandWidth { get; set; }
		public Element BandElement { get; set; }
	}
}
