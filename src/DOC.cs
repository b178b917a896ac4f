/*
 * Holds a name with an SID that starts at -1 until set.
 */
namespace LightningNexGen
{
	public class DOC
	{
		public int SID { get; set; } = -1;
		public string Name { get; set; } = "";
	}
}
