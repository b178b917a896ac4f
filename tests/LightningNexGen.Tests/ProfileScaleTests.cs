using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using ArcGIS.Core.Geometry;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The smallest vertical scale of the profile (SetMinimumVerticalScale); the export reads it as a whole number.
    ///     The spacing of the major horizontal lines of the profile and the decimal places its labels take (GetHorizontalSpacingWithoutMap).
    /// </summary>
    public class ProfileScaleTests
    {
        [Fact]
        public void MinimumVerticalScaleIsRoundedUpToAWholeScale()
        {
            // Elevations 101 to 105 round out to 100 and 110 at a spacing of 10: a range of 10 in a band 25 high is 0.4 per unit.
            var surface = new Surface(true) { SurfaceDef = new ObservableCollection<SurfDef> { new SurfDef(0, 101), new SurfDef(100, 105) } };
            Envelope band = EnvelopeBuilderEx.CreateEnvelope(new Coordinate2D(0, 0), new Coordinate2D(10, 25));

            // 0.4 is rounded up to the whole scale 1.
            Assert.Equal(1, GlobalFunctions.GetMinimumVerticalScale(10, 0, band, false, false, 0, new List<Surface> { surface }));
        }

        [Fact]
        public void SpacingDecimalsAreCountedWhereTheDecimalSeparatorIsAComma()
        {
            // Elevations 100 to 110 in a band 0.65 high: 4 lines at a spacing of 2.5, one decimal place.
            var surface = new Surface(true) { SurfaceDef = new ObservableCollection<SurfDef> { new SurfDef(0, 100), new SurfDef(100, 110) } };
            Envelope band = EnvelopeBuilderEx.CreateEnvelope(new Coordinate2D(0, 0), new Coordinate2D(10, 0.65));
            // The culture is saved here and restored in the finally, so that later tests keep
            // their own culture.
            CultureInfo culture = CultureInfo.CurrentCulture;
            int nDecimals = 0;
            try
            {
                // Under de-DE, 2.5 is written as "2,5", so the count of decimals must not look
                // only for a '.'.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                Assert.Equal(2.5, GlobalFunctions.GetHorizontalSpacingWithoutMap(band, 0, false, false, 0, ref nDecimals, new List<Surface> { surface }));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            // nDecimals is set through the ref argument and is checked after the culture is
            // restored.
            Assert.Equal(1, nDecimals);
        }
    }
}
