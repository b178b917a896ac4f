using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;

namespace LightningNexGen
{
    /// <summary>
    /// Pairs a sheet text field with its substitution tag. Both strings start null, unlike those in
    /// TextElementTag.
    /// </summary>
    public class TaggedElement
    {
        public TaggedElement()
        {
            
        }


        /// <summary>
        /// The name of the layout sheet text field to which the sheet number has been added.
        /// </summary>
        public string SheetField { get; set; }

        /// <summary>
        /// The substitution tag name in the format of &lt;dyn prop=model.&lt;fieldname&gt; type=EvaluatedValue ...&gt;
        /// </summary>
        public string TagName { get; set; } 
    }

    /// <summary>
    /// Both strings start empty rather than null.
    /// </summary>
    public class TextElementTag
    {
        public string ElementName { get; set; } = "";
        public string ElementText { get; set; } = "";

        public TextElementTag()
        {
            
        }
    }
}
