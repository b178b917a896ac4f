/*
 * Supplies a XAML list source that turns one of three enum types, recognised by full type name,
 * into ValueDescription items, each pairing a display caption with the member's integer value. The
 * constructor stores the type, and ProvideValue builds a new list on every call by walking the
 * enum's values and keeping only those with a caption below. Any other type yields no items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;

namespace LightningNexGen
{
    public class EnumToItemsSource : MarkupExtension
    {
        /// <summary>
        /// Set once from the markup argument; only the three full names checked in ProvideValue
        /// produce items.
        /// </summary>
        private readonly Type _type;

        public EnumToItemsSource(Type type)
        {
            _type = type;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var returnList = new List<ValueDescription>();

            // Each member is cast to its integer and looked up; a value with no branch, such as 0
            // for this type, is left out.
            if (_type.FullName == "LightningNexGen.CrossingLayerType")
            {
                foreach (int value in Enum.GetValues(_type).Cast<int>())
                {
                    if (value == 1) { returnList.Add(new ValueDescription() { Description = "Polygon", Value = 1 }); }
                    else if (value == 2) { returnList.Add(new ValueDescription() { Description = "Polyline Crossing", Value = 2 }); }
                    else if (value == 3) { returnList.Add(new ValueDescription() { Description = "Point (Near Centerline)", Value = 3 }); }
                    else if (value == 4) { returnList.Add(new ValueDescription() { Description = "Line Event", Value = 4 }); }
                    else if (value == 5) { returnList.Add(new ValueDescription() { Description = "Point Event", Value = 5 }); }
                }
            }
            else if (_type.FullName == "LightningNexGen.DogLegType")
            {
                foreach (int value in Enum.GetValues(_type).Cast<int>())
                {
                    if (value == 0) { returnList.Add(new ValueDescription() { Description = "Standard", Value = 0 }); }
                    else if (value == 1) { returnList.Add(new ValueDescription() { Description = "Compressed", Value = 1 }); }
                    else if (value == 2) { returnList.Add(new ValueDescription() { Description = "Decompressed", Value = 2 }); }
                }
            }
            else if (_type.FullName == "LightningNexGen.SymbolType")
            {
                foreach (int value in Enum.GetValues(_type).Cast<int>())
                {
                    if (value == 0) { returnList.Add(new ValueDescription() { Description = "No Symbol", Value = 0 }); }
                    else if (value == 1) { returnList.Add(new ValueDescription() { Description = "Unique Values from Layer", Value = 1 }); }
                    else if (value == 2) { returnList.Add(new ValueDescription() { Description = "Use Selected Symbol", Value = 2 }); }
                }
            }

            // An array is returned even when nothing matched, so callers get an empty array rather
            // than null.
            return returnList.ToArray();
        }
    }
}
