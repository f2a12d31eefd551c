using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Enums;
using NextDesignerAnalysis.Obstructing;
using NextDesignerAnalysis.View;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Graphics;
using Xunit;
using Point = NextDesignerGeometry.Geometry.Point;
using TimeSpan = NextDesignerElements.TimeSpan;

namespace NextDesigner.Tests.Analysis
{
    /// <summary>
    /// A sample 1.5 m above the ground at the origin, facing south (-Y; +Y is north, +X east), and 100 m tall
    /// walls 2 m thick whose near face lies <c>d</c> m away, built as the program builds its analytic models.
    /// </summary>
    internal static class Site
    {
        internal static readonly Point Origin = new(0, 0, 1.5);
        internal static Ray South(Point at) => new(at, new Vector(0, -1, 0));
        internal static Mesh Wall(double xFrom, double xTo, double d) => Mesh.CreateBox(new Point((xFrom + xTo) / 2, d < 0 ? 1 - d : -d - 1, 50), 100, 2, xTo - xFrom);
        // South wall of the east half only (x 0..100, y -7..-5): it stands between the sample and the morning sun.
        internal static Mesh EastWall => Wall(0, 100, 5);
        // The same wall north of the sample (y 5..7): never between the sample and the sun.
        internal static Mesh NorthWall => Wall(0, 100, -5);

        // As NeighborAnalyzer.CreateAnalyticModel: one sample element per neighbour sample, surroundings as obstructions.
        internal static AnalyticModel NeighbourModel(Mesh obstruction, params Point[] samples) =>
            new(samples.Select(p => new NeighbourSample(South(p)).ToAnalyticElement()).ToList(), new List<Mesh> { obstruction });

        // As BuildingMassBuilder: a facade sample with its 0.5 m cube one metre behind it, the cube an obstacle.
        internal static AnalyticElement FacadeSample(params Point[] samples) =>
            new(Mesh.CreateBox(samples[0] - new Vector(0, -1, 0), 0.5, 0.5, 0.5), samples.Select(South).ToList(), Guid.NewGuid(), true);
    }

    public class DaylightTests
    {
        // Warsaw on the 2023 spring equinox, 06:00-16:00 UTC in 2 h steps: six sun positions, all
        // above the horizon in the southern sky, the first three east of south (solar noon ~10:36 UTC).
        private static readonly LocationOnEarth Warsaw = new(52.23, 21.01);
        private static TimeInterval Day => new(new DateTime(2023, 3, 20, 6, 0, 0, DateTimeKind.Utc), new DateTime(2023, 3, 20, 16, 0, 0, DateTimeKind.Utc));
        private static TimeSpan Hours(long h) => new(0, h, 0, 0);
        private static DaylightCustom Custom(params long[] requiredHours) =>
            new(Warsaw, new TrueNorth(0), Hours(2), requiredHours.Select(h => new TimeRequirement(Day, Hours(h))).ToList());

        [Fact]
        public void OpenPointGetsFullSunHoursAndShadedPointIsRejected()
        {
            var daylight = Custom(8);
            var open = Site.NeighbourModel(Site.NorthWall, Site.Origin);
            var shaded = Site.NeighbourModel(Site.EastWall, Site.Origin);

            var openResult = daylight.Analyze(open, AnalysisType.Rapid).ResultElements.Single();
            Assert.Equal(ResultConclusion.Accepted, openResult.ResultConclusion);
            Assert.Equal(1, openResult.Result.Factors["Daylight Samples Passed"]);
            Assert.Null(openResult.RayResults);
            var shadedResult = daylight.Analyze(shaded, AnalysisType.WithRayResults).ResultElements.Single();
            Assert.Equal(ResultConclusion.Rejected, shadedResult.ResultConclusion);
            Assert.Equal(0, shadedResult.Result.Factors["Daylight Samples Passed"]);
            // Morning rays hit the wall, afternoon rays pass west of it.
            Assert.Equal(new[] { RayResultState.Hit, RayResultState.Hit, RayResultState.Hit, RayResultState.Miss, RayResultState.Miss, RayResultState.Miss },
                shadedResult.RayResults.Select(r => r.State));
            Assert.Equal("03/20/2023 06:00:00", shadedResult.RayResults[0].Identifier);

            daylight.HandAnalyze(open, out var openHours);
            daylight.HandAnalyze(shaded, out var shadedHours);
            Assert.Equal(Hours(12).Milliseconds, openHours.Single().TimeSpansOfDaylightForEachPoint.Single().Milliseconds);
            Assert.Equal(Hours(6).Milliseconds, shadedHours.Single().TimeSpansOfDaylightForEachPoint.Single().Milliseconds);
            Assert.False(shadedHours.Single().PointResults.Single());
        }

        [Fact]
        public void RequirementsMustAllHoldForOneSampleOfTheElement()
        {
            var model = Site.NeighbourModel(Site.EastWall, Site.Origin);
            // The shaded sample has 6 h: enough for 3 h, not for 3 h and 8 h together.
            Assert.Equal(ResultConclusion.Accepted, Custom(3).Analyze(model).ResultElements.Single().ResultConclusion);
            Assert.Equal(ResultConclusion.Rejected, Custom(3, 8).Analyze(model).ResultElements.Single().ResultConclusion);
            Assert.Equal(ResultConclusion.Unknown, Custom().Analyze(model).ResultElements.Single().ResultConclusion);

            // One open sample (far west of the wall) makes the whole element pass.
            var element = new AnalyticElement(Site.EastWall, new List<Ray> { Site.South(Site.Origin), Site.South(new Point(-200, 0, 1.5)) }, Guid.NewGuid(), false);
            var result = Custom(8).Analyze(new AnalyticModel(new List<AnalyticElement> { element }, new List<Mesh> { Site.EastWall })).ResultElements.Single();
            Assert.Equal(ResultConclusion.Accepted, result.ResultConclusion);
            Assert.Equal(1, result.Result.Factors["Daylight Samples Passed"]);
        }

        [Fact]
        public void DaylightCountsRaysPerStepAndRefusesSpansOutsideTheInterval()
        {
            var path = new SunPath(Warsaw, Day, Hours(2), new TrueNorth(0));
            var daylight = new Daylight(path, Hours(3));
            Assert.Equal(2, daylight.RequiredNumberOfRaysToPass);
            Assert.All(daylight.VectorsToSun, v => Assert.True(v.Y < 0 && v.Z > 0));
            Assert.Equal(new[] { true, true, true, false, false, false }, daylight.VectorsToSun.Select(v => v.X > 0));
            var points = new List<Point> { Site.Origin, new Point(-200, 0, 1.5) };
            var scene = new Scene(new List<Mesh> { Site.Wall(-100, 100, 5) });
            Assert.Equal(new[] { false, true }, daylight.RapidAnalyze(points, scene));
            Assert.Throws<ArgumentException>(() => daylight.RapidAnalyze(new List<Point>(), scene));
            Assert.Throws<ArgumentException>(() => new Daylight(path, Hours(11)));
            Assert.Throws<ArgumentException>(() => new Daylight(path, Hours(1)));
        }
    }

    public class ObstructingTests
    {
        // The settings project creation writes (ApplicationConnector.CreateNewProject).
        private const string ProjectDefault = "{\"IsDowntown\":false,\"WindowWidth\":0.4,\"WallThickness\":0.2,\"RayResolution\":15}";

        [Fact]
        public void FreePointPassesAndWalledPointFails()
        {
            var free = Site.FacadeSample(new Point(-300, 0, 1.5));
            var walled = Site.FacadeSample(Site.Origin);
            var empty = new AnalyticElement(Mesh.CreateBox(new Point(-300, 50, 0), 1, 1, 1), new List<Ray>(), Guid.NewGuid(), false);
            var model = new AnalyticModel(new List<AnalyticElement> { free, walled, empty }, new List<Mesh> { Site.Wall(-100, 100, 5) });
            var analysis = ObstructingPL23.FromJson(ProjectDefault);

            var results = analysis.Analyze(model, AnalysisType.WithRayResults).ResultElements;
            Assert.Equal(new[] { ResultConclusion.Accepted, ResultConclusion.Rejected, ResultConclusion.Unknown }, results.Select(r => r.ResultConclusion));
            Assert.All(results[0].RayResults, r => Assert.Equal(RayResultState.Miss, r.State));
            Assert.Equal(15, results[1].RayResults.Count(r => r.State == RayResultState.Hit));
            Assert.Equal(results.Select(r => r.ResultConclusion), analysis.Analyze(model).ResultElements.Select(r => r.ResultConclusion));

            // One element with both samples: all must pass by default, half is enough at a factor of 0.5.
            var both = new AnalyticModel(new List<AnalyticElement> { Site.FacadeSample(Site.Origin, new Point(-300, 0, 1.5)) }, new List<Mesh> { Site.Wall(-100, 100, 5) });
            Assert.Equal(ResultConclusion.Rejected, analysis.Analyze(both).ResultElements.Single().ResultConclusion);
            Assert.Equal(ResultConclusion.Accepted, new ObstructingPL23(false, 0.4, 0.2, 15, 0.5).Analyze(both).ResultElements.Single().ResultConclusion);
        }

        // The fan has 15 rays 45 deg up over +-45 deg; 11 consecutive free rays (60 deg) are needed,
        // and hits count only within 35 m (17.5 m downtown) of horizontal reach.
        [Theory]
        [InlineData(false, -1, 1, 5, false)]   // a pillar hides 3 middle rays: 12 free, but only 6 in a row
        [InlineData(false, 3.5, 100, 5, true)]   // a block on one side hides 3 edge rays: 12 in a row
        [InlineData(false, -100, 100, 20, false)]
        [InlineData(true, -100, 100, 20, true)] // the same wall is beyond the downtown reach
        public void RunOfFreeRaysAndReachDecide(bool isDowntown, double xFrom, double xTo, double distance, bool accepted)
        {
            var analysis = new ObstructingPL23(isDowntown, 0.4, 0.2, 15);
            Assert.Equal(11, analysis.RequiredNumberOfRaysToPass);
            var source = Site.South(Site.Origin);
            var hand = analysis.HandAnalyze(new List<Ray> { source }, new Scene(new List<Mesh> { Site.Wall(xFrom, xTo, distance) }));
            Assert.Equal(accepted, hand.SourceBooleans.Single());
            var model = new AnalyticModel(new List<AnalyticElement> { Site.FacadeSample(Site.Origin) }, new List<Mesh> { Site.Wall(xFrom, xTo, distance) });
            Assert.Equal(accepted ? ResultConclusion.Accepted : ResultConclusion.Rejected, analysis.Analyze(model).ResultElements.Single().ResultConclusion);
        }

        [Fact]
        public void ProjectDefaultRoundTripsThroughJson()
        {
            var analysis = ObstructingPL23.FromJson(ProjectDefault);
            Assert.Equal(Math.PI / 2, analysis.CircularSegmentAngle, 9);
            Assert.Equal(35 * Math.Sqrt(2), analysis.RequiredMaxDistanceToAcceptHit, 9);
            Assert.Equal(1, analysis.MinimalAcceptedFactorOfSamplesForElementToPass);
            var json = analysis.ToJson();
            Assert.DoesNotContain("AngleStep", json);
            var back = ObstructingPL23.FromJson(json);
            Assert.True(back.NumericalToleranceEquals(analysis));
            Assert.Equal(analysis.RequiredNumberOfRaysToPass, back.RequiredNumberOfRaysToPass);
            Assert.False(back.NumericalToleranceEquals(ObstructingPL23.FromJson(ProjectDefault.Replace("false", "true"))));
            Assert.ThrowsAny<Exception>(() => ObstructingPL23.FromJson(ProjectDefault.Replace("15", "9")));
        }
    }

    public class ViewQualityTests
    {
        [Fact]
        public void FrameOverTheWallIsRatedAndCounted()
        {
            // Looking down from 1 km above a 20 x 4 m screen over the wall top (z 100): the 4 x 4 rays
            // land on the wall (x 0..100, y -7..-5) in the right two columns of the middle two rows.
            var model = Site.NeighbourModel(Site.EastWall, Site.Origin);
            var camera = new Camera(new Plane(new Point(0, -6, 101), Vector.CreateXUnit(), Vector.CreateYUnit()), 1000, 20, 4, 4, 4);
            var frame = camera.Raytrace(model.ToScene());

            var rating = frame.Rate(new List<double> { 3 }, 1);
            Assert.Equal(4 * 3 + 12 * 1, rating.Sum);
            Assert.Equal(3, rating.Ratings[1, 2]);
            Assert.Equal(1, rating.Ratings[0, 2]);
            Assert.Equal(1, rating.Ratings[2, 1]);
            var stats = frame.GetStatistics(new List<string> { "Wall" }, "Sky");
            Assert.Equal(new Dictionary<string, int> { { "Sky", 12 }, { "Wall", 4 } }, stats.Stats);
            Assert.Equal(25, stats.PercentageStats["Wall"], 9);
            Assert.Throws<ArgumentException>(() => frame.Rate(new List<double>(), 1));
        }
    }
}
