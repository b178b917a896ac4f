/*
 * Extends ListBoxEditItem so a description part can be a DevExpress list box item.
 */
using DevExpress.Xpf.Editors;

namespace LightningNexGen
{
	public class DescriptionField : ListBoxEditItem
  {
    public string Prefix { get; set; }
    public string FieldName { get; set; }
    public string Suffix { get; set; }
    public bool NewLine { get; set; }
  }
}
