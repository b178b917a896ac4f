using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xunit;

namespace LightningNexGen.Tests
{
    /// <summary>
    ///     Elevations on a profile surface (its SurfDef points by station) and the fillet of a profile corner.
    ///     Interpolation between two points (ElevationAt of two SurfDef, getOrCreateSurfDefBetween, GetSurfDefBetween)
    ///     writes to the progress window in its error path, so it needs WPF and is not run here.
    /// </summary>
    public class SurfaceTests
    {
        [Theory]
        [InlineData(-5, 12)]   // before the first station: the first elevation
        [InlineData(250, 30)]  // past the last station: the last elevation
        public void ElevationOutsideTheSurfaceIsThatOfItsNearestEnd(double station, double expected)
        {
            // The points are given out of station order, so the ends are found by station and not
            // by their position in the list.
            var surface = new Surface(false)
            {
                SurfaceDef = new ObservableCollection<SurfDef> { new SurfDef(200, 30), new SurfDef(0, 12), new SurfDef(100, 18) }
            };
            Assert.Equal(expected, GlobalFunctions.ElevationAt(surface, station));
        }

        [Fact]
        public void ElevationOfASurfaceWithoutPointsIsRefused()
        {
            var surface = new Surface(false) { SurfaceDef = new ObservableCollection<SurfDef>() };
            // A surface with no points throws an ArgumentException instead of giving an elevation.
            Assert.Throws<ArgumentException>(() => GlobalFunctions.ElevationAt(surface, 10));
        }

        [Fact]
        public void FilletRoundsACornerWithAnArcOfTheRadius()
        {
            // This is a right-angle corner at (10, 0): the first leg runs along the profile, and
            // the second runs up, each 10 long.
            var profile = new ObservableCollection<SurfDef2> { new SurfDef2(0, 0), new SurfDef2(10, 0), new SurfDef2(10, 10) };

            Assert.True(profile.FilletAt(1, 2, 4));

            // The corner (10, 0) becomes its two tangent points and 5 arc samples, all 2 from the centre (8, 2).
            Assert.Equal(9, profile.Count);
            // The first tangent point is the radius (2) back along the first leg from the corner.
            Assert.Equal((8, 0), (Math.Round(profile[1].Station, 9), Math.Round(profile[1].Elevation, 9)));
            // The last tangent point is 2 up the second leg.
            Assert.Equal((10, 2), (Math.Round(profile[7].Station, 9), Math.Round(profile[7].Elevation, 9)));
            Assert.All(profile.Skip(1).Take(7), p => Assert.Equal(2, GlobalFunctions.Dis2D(8, 2, p.Station, p.Elevation), 9));
            // The end points of the profile stay untouched.
            Assert.Equal((0, 0, 10, 10), (profile[0].Station, profile[0].Elevation, profile[8].Station, profile[8].Elevation));
        }

        [Fact]
        public void FilletOfACornerTooTightForTheRadiusKeepsItsArcOnTheTangentPoints()
        {
            var profile = new ObservableCollection<SurfDef2> { new SurfDef2(0, 0), new SurfDef2(10, 0), new SurfDef2(10, 4) };

            // A radius of 5 is asked for, but the second leg is only 4 long.
            Assert.True(profile.FilletAt(1, 5, 4));

            // The second leg is only 4 long, so the arc shrinks to radius 4 about (6, 4), from (6, 0) to (10, 4).
            Assert.All(profile.Skip(1).Take(7), p => Assert.Equal(4, GlobalFunctions.Dis2D(6, 4, p.Station, p.Elevation), 9));
        }

        [Fact]
        public void FilletOfACornerTurningDownRunsForwardFromTheFirstTangentPoint()
        {
            var profile = new ObservableCollection<SurfDef2> { new SurfDef2(0, 0), new SurfDef2(10, 0), new SurfDef2(10, -10) };

            Assert.True(profile.FilletAt(1, 2, 4));

            // No zig-zag: the stations never go back along the profile.
            Assert.All(profile.Zip(profile.Skip(1)), p => Assert.True(p.Second.Station >= p.First.Station - 1e-9));
        }

        [Theory]
        [InlineData(0, 10, 10)]  // an end point has no corner
        [InlineData(1, 10, 0)]   // a leg of no length
        [InlineData(1, 5, 0)]    // no turn to round: the profile doubles back along the first leg
        public void FilletRefusesWhereThereIsNoCorner(int index, double station2, double elevation2)
        {
            // With the case (1, 5, 0), the third point lies back on the first leg, so the profile
            // turns by half a turn.
            var profile = new ObservableCollection<SurfDef2> { new SurfDef2(0, 0), new SurfDef2(10, 0), new SurfDef2(station2, elevation2) };
            Assert.False(profile.FilletAt(index, 2, 4));
            // A refused fillet leaves the profile unchanged.
            Assert.Equal(3, profile.Count);
        }
    }
}
