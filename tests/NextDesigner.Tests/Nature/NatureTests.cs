using System;
using System.Linq;
using NextDesignerGeometry.Geometry;
using NextDesignerNature;
using Xunit;
using TimeSpan = NextDesignerNature.TimeSpan;

namespace NextDesigner.Tests.Nature
{
    public class NatureTests
    {
        private static readonly LocationOnEarth Greenwich = new LocationOnEarth(51.48, 0);

        [Fact]
        public void SunPathIsHighAtSummerNoonAndBelowHorizonAtMidnight()
        {
            var day = new TimeInterval(new DateTime(2021, 6, 21, 0, 0, 0, DateTimeKind.Utc), new DateTime(2021, 6, 22, 0, 0, 0, DateTimeKind.Utc));
            var path = new SunPath(Greenwich, day, new TimeSpan(0, 1, 0, 0), new TrueNorth(0));

            Assert.Equal(25, path.PositionsInSky.Count);
            Assert.Equal(new DateTime(2021, 6, 21, 12, 0, 0), path.DateTimeSteps[12]);
            var midnight = path.PositionsInSky[0];
            var noon = path.PositionsInSky[12];
            Assert.InRange(noon.TrueAltitude * 180 / Math.PI, 60, 63);    // 90 - 51.48 + 23.44
            Assert.InRange(midnight.TrueAltitude * 180 / Math.PI, -17, -13);
            Assert.Equal(Math.PI, noon.TrueAzimuth, 1);                     // due south
            // With true north on world Y, the sun rises in the east (+X), stands south (-Y) at
            // noon and sets in the west; the drawn path dips below XY at night.
            var polyline = path.ToPolyline(100);
            Assert.True(polyline.Points[6].X > 0 && polyline.Points[18].X < 0);
            Assert.True(polyline.Points[12].Y < 0 && polyline.Points[12].Z > 80);
            Assert.True(polyline.Points[0].Z < 0);
            Assert.Single(path.ToElementScene().Elements);

            // Turning true north turns the model azimuth only.
            var turned = new SunPath(Greenwich, day, new TimeSpan(0, 1, 0, 0), new TrueNorth(Math.PI / 2)).PositionsInSky[12];
            Assert.Equal(noon.TrueAzimuth + Math.PI / 2, turned.ModelAzimuth, 9);
            Assert.Equal(noon.ModelAltitude, turned.ModelAltitude, 9);
        }

        [Theory]
        [InlineData(2000, 1, 3600000)]   // before 2001
        [InlineData(2021, 1, 7200000)]   // step longer than the interval
        [InlineData(2021, 1, 0)]         // zero step
        public void SunPathRefusesBadIntervalOrStep(int year, int hours, long stepMilliseconds)
        {
            var start = new DateTime(year, 6, 21, 10, 0, 0);
            Assert.Throws<ArgumentException>(() =>
                new SunPath(Greenwich, new TimeInterval(start, start.AddHours(hours)), new TimeSpan(stepMilliseconds), new TrueNorth(0)));
        }
    }
}
