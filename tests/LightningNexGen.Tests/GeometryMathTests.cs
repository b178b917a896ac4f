using System;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     The angle, distance and rounding helpers of GlobalFunctions that the alignment and profile code use.
    /// </summary>
    public class GeometryMathTests
    {
        [Fact]
        public void DmsShowsTheSizeOfAnAngleOnEitherSide()
        {
            // WriteAlignment writes ToDMS of the signed deflection at each PI; the side (LT/RT) is written apart.
            Assert.Equal("12° 30' 36\"", GlobalFunctions.ToDMS(12.51));
            // 12.51° is 12° and 0.51 × 60 = 30.6', which is 30' and 0.6 × 60 = 36"; the sign is
            // dropped.
            Assert.Equal("12° 30' 36\"", GlobalFunctions.ToDMS(-12.51));
            // ConvertToDMS pads the degrees to two digits and also drops the sign.
            Assert.Equal("05° 30' 36\"", GlobalFunctions.ConvertToDMS(-5.51));
        }

        [Fact]
        public void DegreesAndRadiansAreTakenWithinOneTurn()
        {
            // 370° is taken as 10°, which is π/18.
            Assert.Equal(Math.PI / 18, GlobalFunctions.D2R(370), 12);
            // A negative angle within one turn stays negative.
            Assert.Equal(-Math.PI / 2, GlobalFunctions.D2R(-90), 12);
            // 3π is one and a half turns, so it gives 180.
            Assert.Equal(180, GlobalFunctions.R2D(3 * Math.PI), 9);
        }

        [Theory]
        [InlineData(30, 10, 20)]   // within half a turn
        [InlineData(10, 350, 20)]  // across north: the short way round
        public void DeltaBetweenBearingsIsTheShortWayRound(double ang1, double ang2, double expected)
        {
            Assert.Equal(expected, GlobalFunctions.CalcDelta(ang1, ang2, true), 9);
        }

        [Fact]
        public void DistancesArePlanAndSlope()
        {
            // A 3-4-5 triangle.
            Assert.Equal(5, GlobalFunctions.Dis2D(1, 1, 4, 5), 12);
            // The differences 2, 3 and 6 give √(4 + 9 + 36) = 7.
            Assert.Equal(7, GlobalFunctions.Dis3D(1, 1, 1, 3, 4, 7), 12);
        }

        [Fact]
        public void ProfileGridLimitsRoundOutToTheSpacing()
        {
            // The profile grid runs from the lowest elevation rounded down to the highest rounded up.
            Assert.Equal(-15, GlobalFunctions.RoundDownToNearestValue(-12.1, 5));
            Assert.Equal(15, GlobalFunctions.RoundUpToNearestValue(12.1, 5));
            // A value already on the spacing stays as it is.
            Assert.Equal(15, GlobalFunctions.RoundUpToNearestValue(15, 5));
        }

        [Fact]
        public void AngleFromXAxisIsTheDirectionFromBeginToEnd()
        {
            // AnglefromXAxis runs here with an active map view; the finally clears it so later
            // tests do not see it.
            MapView.Active = new MapView(new Map("Route", null, MapType.Map, null, null), null, MapViewingMode.Map);
            try
            {
                MapPoint end = MapPointBuilderEx.CreateMapPoint(2, 6);
                // From (2, 1) to (2, 6) points straight up, which is π/2.
                Assert.Equal(Math.PI / 2, GlobalFunctions.AnglefromXAxis(MapPointBuilderEx.CreateMapPoint(2, 1), end), 12);
                // A null begin point gives 0 instead of throwing.
                Assert.Equal(0, GlobalFunctions.AnglefromXAxis(null, end));
            }
            finally
            {
                MapView.Active = null;
            }
        }

        [Theory]
        [InlineData(0, 0, "P.I.")]
        [InlineData(0.5, 0, "P.C.")]
        [InlineData(0, 0.5, "P.T.")]
        [InlineData(0.5, 0.5, "P.C.C.")]
        public void SegmentCodeFollowsTheBulgesOfThisAndTheLastSegment(double current, double last, string expected)
        {
            Assert.Equal(expected, GlobalFunctions.GetSegmentCode(current, last));
        }
    }
}
