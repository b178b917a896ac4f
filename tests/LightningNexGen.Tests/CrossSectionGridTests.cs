using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The horizontal grid lines of a cross section (SheetGeneration.GetHorizontalLineValues, from its offsets).
    /// </summary>
    public class CrossSectionGridTests
    {
        [Fact]
        public void WideCrossSectionGetsACoarseGridNotTheFinestStep()
        {
            // Offsets -600 to 600 with 10 labels: no step fits, so the largest (100) is taken, not the smallest (0.05).
            var sheet = (SheetGeneration)RuntimeHelpers.GetUninitializedObject(typeof(SheetGeneration));
            // The private method is found by name, so renaming it or changing its parameters
            // leaves method null and the test fails at run time.
            MethodInfo method = typeof(SheetGeneration).GetMethod("GetHorizontalLineValues", BindingFlags.NonPublic | BindingFlags.Instance);

            var lines = (List<double>)method.Invoke(sheet, new object[] { -600.0, 600.0, 10 });

            // A step of 100 from -600 to 600 gives 13 lines, both ends included.
            Assert.Equal(13, lines.Count);
            Assert.Equal((-600, 600), (lines[0], lines[12]));
        }
    }
}
