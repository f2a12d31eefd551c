/*
 * Runs the CallaNex generator on small synthetic sites, from the flat generator on a single axis
 * up to the asynchronous optimizer. The Site helper builds a solution from rectangular zones the
 * way an imported drawing would arrive. It can also carry that solution through the parcel stage
 * and then, with hand-placed rails, through the axes stage to buildings. Solver, evaluator and
 * generator checks read the resulting PhysicalModel, report strings and Data entries. Generator
 * runs happen on background workers, so a thread-safe progress sink is polled until enough reports
 * arrive or a timeout passes, and the run is then stopped. Every class joins the "CallaNex" xUnit
 * collection, so none of them runs in parallel with another.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Goals;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Config.Parameters;
using CallaNex.Config.Settings;
using CallaNex.Extensions;
using CallaNex.Optimization;
using CallaNex.Optimization.Elements;
using CallaNex.Optimization.Main;
using CallaNex.Optimization.Main.Experimental;
using CallaNex.Optimization.Test;
using CallaNex.Solvers;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using Xunit;
using static CallaNex.Solvers.BuildingZoneSolver;

namespace NextDesigner.Tests.CallaNex
{
    /// <summary>
    /// A site as the program builds it: default project data, zones taking their defaults with a drawn
    /// outline (InputModel import), parents from geometry, and the solution the generator service hands
    /// to the solvers. Check zone 0..100 x 0..80, building zone 10..90 x 10..70.
    /// </summary>
    internal static class Site
    {
        /// <summary>
        /// Closed rectangle at z = 0, running counterclockwise from (x0, y0) and repeating the
        /// first point as the fifth. For example, Rect(0, 0, 6, 10) has five points and an area of
        /// 60.
        /// </summary>
        internal static Polyline Rect(double x0, double y0, double x1, double y1) =>
            new Polyline(new List<Point> { new(x0, y0, 0), new(x1, y0, 0), new(x1, y1, 0), new(x0, y1, 0), new(x0, y0, 0) });

        /// <summary>
        /// Only Input is filled in; PhysicalModel is left for the solvers to generate. The optional
        /// callback edits the building zone after its defaults are applied, and analyses switches
        /// daylight and obstruction together.
        /// </summary>
        internal static Solution Create(Polyline buildingZone, Polyline excludedZone = null, Action<BuildingZone> zone = null, bool analyses = true)
        {
            var model = InputModel.GetWithEmptyLists();
            model.CheckZones.Add(CheckZone.GetDefault(Rect(0, 0, 100, 80)));
            model.BuildingZones.Add(BuildingZone.GetDefault(buildingZone));
            // The callback runs on the zone the model holds, so its changes, such as roof type and
            // pitch, reach the solver's derived settings.
            zone?.Invoke(model.BuildingZones[0]);
            if (excludedZone != null) model.ExcludedZones.Add(ExcludedZone.GetDefault(excludedZone));
            model.TryGeometricallyReplaceParentGuids();
            var projectData = ProjectData.GetDefault();
            // The chained assignment sets both analysis flags to the same value.
            projectData.AnalyzeDaylight = projectData.AnalyzeObstruction = analyses;
            return new Solution { Input = new Input(projectData, model) };
        }

        /// <summary>
        /// Sums the areas of a region list, for example the pieces CalculateRegionsIntersection
        /// returns; an empty list gives 0.
        /// </summary>
        internal static double Area(IEnumerable<Polyline> regions) => regions.Sum(r => r.CalculateArea());

        /// <summary>
        /// Parcels of the zone (the first stage), then buildings solved from the axes stage on rails along
        /// the given lines, each a child of the largest parcel, as a stored solution carries them. The
        /// rails stage itself always runs the rail length tuner (450 NSGA-II generations, tens of seconds).
        /// </summary>
        internal static Solution Buildings(Solution site, params (double x0, double x1, double y)[] rails)
        {
            // The first call solves only as far as parcels, and its report is ignored.
            Assert.True(new SiteSolver(site, false, false).TrySolvePhase(SolutionStartingPoint.Parcels, FineTuningStage.Never, out Solution parcels, out _));
            // The largest parcel by area owns all the rails; First throws if the parcel stage
            // produced none.
            var parcel = parcels.PhysicalModel.Parcels.OrderByDescending(p => p.Boundary.CalculateArea()).First();
            // Each (x0, x1, y) becomes a horizontal two-point rail from (x0, y) to (x1, y), with a
            // new GUID and the chosen parcel as parent.
            foreach (var (x0, x1, y) in rails)
                parcels.PhysicalModel.BuildingRails.Add(new BuildingRail(new Polyline(new List<Point> { new(x0, y, 0), new(x1, y, 0) }), Guid.NewGuid(), parcel.Guid));
            // Solving restarts at the axes stage on the parcel solution, so the parcels and the
            // rails added above are the input for the axes and buildings.
            Assert.True(new SiteSolver(parcels, false, false).TrySolveFrom(SolutionStartingPoint.Axes, FineTuningStage.Never, out Solution result, out string report));
            // A non-empty report fails the helper, so every caller receives a site the solver
            // finished without remarks.
            Assert.Equal("", report);
            return result;
        }
    }

    /// <summary>
    /// Calls single solver pieces directly, without running the whole site solver.
    /// </summary>
    [Collection("CallaNex")]
    public class KernelTests
    {
        // BuildingZoneSolver.SolveBuildings: the flat generator on one L-shaped axis, with the settings
        // the site solver derives from the zone (3 to 5 levels; a gable roof pitched 30 to 45 deg).
        [Theory]
        [InlineData(RoofType.Flat)]
        [InlineData(RoofType.Gable)]
        public void LShapedAxisGivesFlatsWithinGoalAreasCoresCirculationOnEveryLevelAndRoof(RoofType roof)
        {
            // A flat roof gets a pitch interval of 0 to 0, and a gable roof gets 30 to 45.
            var site = Site.Create(Site.Rect(10, 10, 90, 70), zone: z => { z.RoofType = roof; z.RoofPitch = roof == RoofType.Flat ? new Interval1D(0, 0) : new Interval1D(30, 45); });
            // One building zone yields exactly one partial solver, whose building and apartment
            // settings come from that zone.
            var zoneSolver = new SiteSolver(site, false, false).PartialSolvers.Single();
            var settings = zoneSolver.BuildingSettings;
            // The axis runs 46 m east from (36.5, 16.5) and then 17.5 m north, inside the 10..90 x
            // 10..70 zone. Its parent is Guid.Empty, so it is tied to no parcel.
            var axis = new BuildingAxis(new Polyline(new List<Point> { new(36.5, 16.5, 0), new(82.5, 16.5, 0), new(82.5, 34, 0) }), Guid.NewGuid(), Guid.Empty);
            // The structure starts at zero and is passed by ref, so the generator's running flat
            // mix comes back through it.
            var structure = Structure.CreateZeroStructure();

            var masses = BuildingSolver.ByFlatGenerator(axis, settings, zoneSolver.ApartmentSettings, site.GetDaylightAnalysis(), ref structure, out var spaces, out var analytic);

            Assert.NotEmpty(masses);
            // The floor count's current value is the number of levels every mass must have.
            int levels = settings.BuildingFloorCount.Value;
            Assert.All(masses, m => Assert.Equal(levels, m.LevelHeights.Count));
            var flats = spaces.Where(s => s.IsFlat()).ToList();
            // Every level from 0 to levels - 1 has at least one flat. For example, 4 levels must
            // give the set {0, 1, 2, 3}.
            Assert.Equal(Enumerable.Range(0, levels), flats.Select(f => f.Level).Distinct().OrderBy(l => l));
            Assert.Contains(spaces, s => s.SpaceType == SpaceType.Core);
            Assert.Contains(spaces, s => s.SpaceType == SpaceType.Circulation);
            // Each flat's footprint area must lie in the goal interval for its flat type; the
            // message names the type and area on failure.
            Assert.All(flats, f => Assert.True(FlatGoalArea.Instance.GetByType(f.SpaceType).DoesContain(f.BottomOutline.CalculateArea()), $"{f.SpaceType} of {f.BottomOutline.CalculateArea():F1} m2"));
            // The running mix handed back counts exactly the flats placed.
            var counted = flats.Aggregate(Structure.CreateZeroStructure(), (sum, f) => sum + Structure.CreateFromFlatType(f.SpaceType));
            // The two mixes are compared through ToString, so they must print alike.
            Assert.Equal(counted.ToString(), structure.ToString());
            // There is one analytic entry per generated space, and below at least one of them
            // carries samples.
            Assert.Equal(spaces.Count, analytic.Count);
            Assert.Contains(analytic, a => a.Samples.Count > 0);

            Assert.All(masses, m =>
            {
                // The roof's bounding box gives its vertical extent, from the eaves at z.Start to
                // the top at z.End.
                var z = m.RoofRepresentation.ToInterval3D().IntervalZ;
                // The roof starts at the top of the last level, that is, at the sum of the level
                // heights, to 6 decimals.
                Assert.Equal(m.LevelHeights.Sum(), z.Start, 6);
                // A flat roof rises only by the absolute knee-wall height, while a gable pitched
                // 30 to 45 degrees must rise more than 3 m.
                if (roof == RoofType.Flat) Assert.Equal(z.Start + Math.Abs(settings.BuildingKneeWallHeight.Value), z.End, 6);
                else Assert.True(z.End - z.Start > 3, $"roof rises {z.End - z.Start:F2} m");
            });
        }

        [Fact]
        public void ZoneOfOneFloorGivesBuildingsOfOneLevel()
        {
            var site = Site.Create(Site.Rect(10, 10, 90, 70), zone: z => { z.RoofType = RoofType.Flat; z.RoofPitch = new Interval1D(0, 0); });
            var zoneSolver = new SiteSolver(site, false, false).PartialSolvers.Single();
            // Both the bound and the value are set to 1, so the settings the generator reads allow
            // and select a single floor.
            zoneSolver.BuildingSettings.BuildingFloorCount.LowerBound = 1;
            zoneSolver.BuildingSettings.BuildingFloorCount.Value = 1;
            var axis = new BuildingAxis(new Polyline(new List<Point> { new(36.5, 16.5, 0), new(82.5, 16.5, 0), new(82.5, 34, 0) }), Guid.NewGuid(), Guid.Empty);
            var structure = Structure.CreateZeroStructure();

            var masses = BuildingSolver.ByFlatGenerator(axis, zoneSolver.BuildingSettings, zoneSolver.ApartmentSettings, site.GetDaylightAnalysis(), ref structure, out var spaces, out _);

            Assert.NotEmpty(masses);
            // Every mass has one level height, and every space sits on level 0.
            Assert.All(masses, m => Assert.Single(m.LevelHeights));
            Assert.All(spaces, s => Assert.Equal(0, s.Level));
        }

        [Fact]
        public void FlatOutlineGraphHasAnInnerWallOnEverySide()
        {
            // A 6 by 10 rectangle given as a five-point closed outline.
            var graph = FlatOutlineGraph<GeometryNode, FlatWallData>.BuildGraph(new Flat { Outline = Site.Rect(0, 0, 6, 10) });

            // Four nodes shows the repeated closing point is not a node of its own, and each side
            // becomes one edge.
            Assert.Equal(4, graph.Nodes.Count);
            Assert.Equal(4, graph.Edges.Count);
            Assert.All(graph.Edges, e => Assert.Equal(WallType.Inner, e.Data.WallType));
        }

        // The test chromosome of the optimization: an island given twice holds each point twice.
        [Fact]
        public void PointsOnIslandsCountAPointInTwoIslandsTwice()
        {
            var island = Site.Rect(0, 0, 10, 10);
            // The same 10 by 10 island is listed twice, with 3 points to place.
            var chromosome = new PointsOnIslandsChromosome(new List<Polyline> { island, island }, 3);
            // Objectives are made on first use, and with them the points: a distance per point and
            // the crowding.
            Assert.Equal(3, chromosome.Objectives.Length);

            chromosome.Evaluate();

            // Each island holds both points, adding 1 + 2; no point is left for the rest.
            Assert.Equal(6, chromosome.Objectives[2].Value);
        }
    }

    [Collection("CallaNex")]
    public class SiteSolverTests
    {
        [Fact]
        public void ParcelsAvoidTheExcludedZoneAndBuildingsStayInTheBuildingZone()
        {
            var zone = Site.Rect(10, 10, 90, 70);
            var excluded = Site.Rect(10, 40, 40, 70);
            var site = Site.Create(zone, excluded);

            Assert.True(new SiteSolver(site, false, false).TrySolvePhase(SolutionStartingPoint.Parcels, FineTuningStage.Never, out Solution parcels, out _));
            Assert.NotEmpty(parcels.PhysicalModel.Parcels);
            Assert.All(parcels.PhysicalModel.Parcels, p =>
            {
                // A parcel whose area equals its overlap with the zone, to 3 decimals, lies inside
                // the zone. An overlap with the excluded zone under 0.01 m2 allows only touching
                // edges.
                Assert.Equal(p.Boundary.CalculateArea(), Site.Area(Polyline.CalculateRegionsIntersection(p.Boundary, zone)), 3);
                Assert.True(Site.Area(Polyline.CalculateRegionsIntersection(p.Boundary, excluded)) < 0.01);
            });

            // The first rail runs along y = 17.5 from x 12 to 88. The second, at y = 62.5, starts
            // at x = 50, clear of the excluded zone, which ends at x = 40.
            var result = Site.Buildings(site, (12, 88, 17.5), (50, 88, 62.5));
            var model = result.PhysicalModel;
            // One axis per rail; a rail may yield more than one mass, hence the lower bound of
            // two.
            Assert.Equal(2, model.BuildingAxes.Count);
            Assert.True(model.BuildingMasses.Count >= 2);
            Assert.All(model.BuildingMasses, m =>
            {
                Assert.Equal(m.BottomOutline.CalculateArea(), Site.Area(Polyline.CalculateRegionsIntersection(m.BottomOutline, zone)), 3);
                Assert.True(Site.Area(Polyline.CalculateRegionsIntersection(m.BottomOutline, excluded)) < 0.01);
            });
            // All masses are counted as descendants of the check zone, through their parcel and
            // the building zone.
            Assert.Equal(model.BuildingMasses.Count, result.Input.InputModel.CheckZones[0].GetAllChildren<BuildingMass>(result).Count);
            Assert.Contains(model.SpaceMasses, s => s.IsFlat());
            // The generated buildings' analytic model is the only one in the solution.
            Assert.Equal(SolutionAnalyzer.GeneratedBuildingsKey, result.AnalyticModels.Single().Name);
        }

        [Fact]
        public void ZoneTooSmallForAnyBuildingGivesNoBuildingsAndSaysWhy()
        {
            // A 10 by 8 zone, 80 m2, is too small for any parcel.
            var site = Site.Create(Site.Rect(10, 10, 20, 18));

            // The solve still returns true; the empty outcome is explained only in the report.
            Assert.True(new SiteSolver(site, false, false).TrySolveFrom(SolutionStartingPoint.Parcels, FineTuningStage.Never, out Solution result, out string report));

            Assert.Empty(result.PhysicalModel.BuildingMasses);
            Assert.Contains("No Parcels left after cleaning and creating streets", report);
            Assert.Contains("has no Parcels. Creating Rails in not possible", report);
            // The same report is also stored in the solution's Data under SiteSolverReportKey.
            Assert.Equal(report, result.Data[SiteSolver.SolverReportKey]);
        }
    }

    [Collection("CallaNex")]
    public class EvaluatorTests
    {
        [Fact]
        public void AnalysedSolutionScoresFlatAreaWeightedByPassedSamples()
        {
            // A single 21 m rail, from x 12 to 33 at y = 17.5.
            var solution = Site.Buildings(Site.Create(Site.Rect(10, 10, 90, 70)), (12, 33, 17.5));
            // The flats area is taken before evaluation and feeds the expected objective below.
            var flatsArea = solution.GetFlatsAreaWithRatio();

            // The solution is passed by ref, and the result models checked next are read from it
            // after the call.
            var objectives = SolutionEvaluator.EvaluateSolution(ref solution, OptimizationSettings.GetDefault(), out bool isValid, out string report);

            Assert.True(isValid, report);
            // SolutionAnalyzer ran daylight and obstruction on the generated buildings; the neighbour
            // slots stayed empty and were dropped.
            Assert.Equal(new[] { "Daylight", "Obstructing" }, solution.ResultModels.Select(r => r.NameOfAnalysisUsed));
            // The pass counts come back as fractions between 0 and 1, each required to be at least
            // 0.01.
            double daylight = solution.ResultModels[0].HowManyPassed(), obstruction = solution.ResultModels[1].HowManyPassed();
            Assert.InRange(daylight, 0.01, 1);
            Assert.InRange(obstruction, 0.01, 1);
            // Fitness function 3: -((d + o) / 2)^3 * flats area, within the coverage limits.
            Assert.Equal(-Math.Pow((daylight + obstruction) / 2, 3) * flatsArea, Assert.Single(objectives).Value, 6);
        }

        [Fact]
        public void BuildingOutsideTheZoneIsPenalisedAndCloseBuildingsAreReported()
        {
            // With analyses off, the objective reduces to minus the flats area, as if both pass
            // fractions were 1.
            var solution = Site.Buildings(Site.Create(Site.Rect(10, 10, 90, 70), analyses: false), (12, 40, 17.5), (50, 88, 62.5));
            var settings = OptimizationSettings.GetDefault();
            // Each variant is cloned from the unmoved solution, so every comparison starts from
            // the same buildings.
            var inside = solution.GetCloned();
            double baseValue = SolutionEvaluator.EvaluateSolution(ref inside, settings, out bool isValid, out string report)[0].Value;
            Assert.True(isValid, report);
            Assert.Equal(-solution.GetFlatsAreaWithRatio(), baseValue, 6);

            // The last building moved 60 m south lies wholly outside the zone: its footprint counts twice
            // per level.
            var moved = solution.GetCloned();
            var last = moved.PhysicalModel.BuildingMasses.Last();
            // Moving 60 m south takes a building on the y = 62.5 rail to about y = 2.5, below the
            // zone's southern edge at y = 10.
            last.Move(new Vector(0, -60, 0));
            // Raising the minimum distance to 40 m makes the report name buildings that stand
            // closer than that.
            moved.Input.ProjectData.MinimumDistanceBetweenBuildings = 40;
            double movedValue = SolutionEvaluator.EvaluateSolution(ref moved, settings, out isValid, out report)[0].Value;
            // The penalty makes the objective less negative by footprint × levels × 2. For
            // example, 200 m2 on 4 levels adds 1600.
            Assert.Equal(last.BottomOutline.CalculateArea() * last.LevelHeights.Count * 2, movedValue - baseValue, 3);
            // Buildings of different axes closer than the minimum distance are named in the report.
            Assert.Contains("Minimum distance check failed for buildings [000] and [001]", report);
            // The first building moved instead counts once as well, not again for the building after it.
            moved = solution.GetCloned();
            var first = moved.PhysicalModel.BuildingMasses.First();
            // A building on the y = 17.5 rail ends up near y = -42.5, again wholly outside the
            // zone.
            first.Move(new Vector(0, -60, 0));
            movedValue = SolutionEvaluator.EvaluateSolution(ref moved, settings, out _, out _)[0].Value;
            Assert.Equal(first.BottomOutline.CalculateArea() * first.LevelHeights.Count * 2, movedValue - baseValue, 3);

            // With the penalty switched off, the same move leaves the objective at its base value.
            settings.PenalizeBuildingsOutsideBuildingZone.Value = false;
            moved = solution.GetCloned();
            moved.PhysicalModel.BuildingMasses.Last().Move(new Vector(0, -60, 0));
            Assert.Equal(baseValue, SolutionEvaluator.EvaluateSolution(ref moved, settings, out _, out _)[0].Value, 6);
        }

        [Fact]
        public void SolutionWithoutBuildingsIsNotAnalysedAndInvalid()
        {
            var solution = Site.Create(Site.Rect(10, 10, 90, 70));
            // The physical model holds empty lists rather than nulls, so the analyzer and
            // evaluator see a site with nothing built.
            solution.PhysicalModel = new PhysicalModel { Parcels = new(), BuildingRails = new(), BuildingAxes = new(), BuildingMasses = new(), SpaceMasses = new() };

            Assert.False(SolutionAnalyzer.TryAnalyze(ref solution, new(), out string log));
            Assert.Contains("Analysis is not possible", log);
            // The evaluator still returns, marking the solution invalid and naming both missing
            // parcels and missing flats.
            SolutionEvaluator.EvaluateSolution(ref solution, OptimizationSettings.GetDefault(), out bool isValid, out string report);
            Assert.False(isValid);
            Assert.Contains("no parcels", report);
            Assert.Contains("no flats", report);
        }
    }

    [Collection("CallaNex")]
    public class GeneratorTests
    {
        /// <summary>
        /// Collects progress reports in a concurrent queue, since workers report from other
        /// threads. With FirstFails set, it throws only on the first report, after that report has
        /// been queued.
        /// </summary>
        private sealed class Reports<T> : IProgress<T>
        {
            public readonly ConcurrentQueue<T> All = new();
            public bool FirstFails;
            public void Report(T value)
            {
                All.Enqueue(value);
                if (FirstFails && All.Count == 1) throw new InvalidOperationException("handler failed");
            }
        }

        /// <summary>
        /// A candidate whose Id is 0 throws in Evaluate, and every later candidate evaluates
        /// normally.
        /// </summary>
        private sealed class FirstFailsInEvaluation : SolutionChromosome_SiteSolver_Async
        {
            public FirstFailsInEvaluation(SiteSolver_Dynamic solver) : base(solver.BaseSolver, solver.VariableParameters, solver.OptimizationSettings) { }
            public override void Evaluate()
            {
                if (Id == 0) throw new InvalidOperationException("evaluation failed");
                base.Evaluate();
            }
        }

        // Driven as NextDesignerGeneratorSolutionOptimizerServiceAsync drives it. On a zone too small for
        // a building every candidate is evaluated in well under a second (one with buildings costs the
        // rail tuner's tens of seconds) and is rejected. With no valid candidate to select from, the
        // candidates after the first random one are random too.
        [Fact]
        public void GeneratorEvaluatesCandidatesReportsProgressAndStopsWithRejectedOnesLabelled()
        {
            // A 15 by 10 zone, too small for any parcel, so each candidate is cheap and invalid.
            var solution = Site.Create(Site.Rect(10, 10, 25, 20));
            var settings = OptimizationSettings.GetDefault();
            // Seed 7 later appears as "7" in each rejected solution's Data.
            settings.Seed = new OptimizationSeed { Value = 7 };
            settings.FirstSize.Value = 1;
            var solver = new SiteSolver_Dynamic(solution, settings);
            // As the service does, the settings are assigned and Reset is called before solving
            // starts.
            solver.OptimizationSettings = settings;
            solver.Reset();
            var reports = new Reports<OptimizationProgress>();

            // StartSolving returns while workers run, so the loop polls every 20 ms until three
            // reports arrive or 30 s pass.
            solver.StartSolving(reports, cancellationTokenSource: new CancellationTokenSource());
            var watch = Stopwatch.StartNew();
            while (reports.All.Count < 3 && watch.Elapsed < System.TimeSpan.FromSeconds(30)) Thread.Sleep(20);
            solver.StopSolving();

            // After StopSolving, no worker is left running.
            Assert.False(solver.IsRunning);
            var last = reports.All.Last();
            Assert.True(last.ProcessedCount >= 3);
            // Every processed candidate was counted invalid.
            Assert.Equal(last.ProcessedCount, last.InvalidCount);
            // With no valid candidate, both results and their data are empty.
            Assert.Empty(solver.GetResults(out var solutionData));
            Assert.Empty(solutionData);
            var rejected = solver.GetInvalidSolutions();
            Assert.True(rejected.Count >= 3);
            Assert.All(rejected, s =>
            {
                Assert.Equal("False", s.Data["Evaluation_isValid"]);
                // Rejected solutions carry rank -1, the seed, the validity flag and the
                // evaluator's report in Data.
                Assert.Equal("-1", s.Data["Optimization_rank"]);
                Assert.Equal("7", s.Data["Optimization_seed"]);
                Assert.Contains("Solution failed because there are no parcels.", s.Data["Evaluation_report"]);
                // Parameter short names are joined with newlines in VariableParameters order.
                Assert.Equal(solver.VariableParameters.Select(p => p.ShortName), s.Data["VariableParametersNames"].Split('\n'));
            });
        }

        // One worker, whose only candidate fails in evaluation: a new candidate takes its place, and a
        // progress handler that throws once does not end the collection.
        [Fact]
        public void CandidateFailingInEvaluationIsReplacedAndAFailedReportDoesNotEndTheRun()
        {
            var settings = OptimizationSettings.GetDefault();
            settings.Seed = new OptimizationSeed { Value = 7 };
            var solver = new SiteSolver_Dynamic(Site.Create(Site.Rect(10, 10, 25, 20)), settings);
            // The population builds its candidates from this failing prototype.
            var population = new DynamicPopulationAsync<SolutionChromosome_SiteSolver_Async>(new FirstFailsInEvaluation(solver), settings);
            var reports = new Reports<OptimizationProgress> { FirstFails = true };

            // Runs with one worker, so the failing candidate and its replacement run one after
            // another.
            population.Run(reports, 1);
            var watch = Stopwatch.StartNew();
            while (reports.All.Count < 2 && watch.Elapsed < System.TimeSpan.FromSeconds(30)) Thread.Sleep(20);
            population.Stop();

            // A second report shows the run continued past both the failed evaluation and the
            // handler that threw.
            Assert.True(reports.All.Count >= 2);
        }

        private sealed class FirstPointFails : PointSolverChromosome_Async
        {
            public FirstPointFails() : base(new Point(10, 10, 10), new List<Point> { new(5, 5, 5) }, 3) { }
            public override void Evaluate()
            {
                if (Id == 0) throw new InvalidOperationException("evaluation failed");
                base.Evaluate();
            }
        }

        // The experimental point population's collector skips a failed candidate in the same way.
        [Fact]
        public void PointCandidateFailingInEvaluationIsReplaced()
        {
            // The seed, 7, is passed to the point population as its own argument.
            var population = new PointDynamicPopulationAsync<PointSolverChromosome_Async>(new FirstPointFails(), OptimizationSettings.GetDefault(), 7);
            var reports = new Reports<PointSolverProgress>();

            population.Run(reports, 1);
            var watch = Stopwatch.StartNew();
            while (reports.All.IsEmpty && watch.Elapsed < System.TimeSpan.FromSeconds(30)) Thread.Sleep(20);
            population.Stop();

            // Any report shows a candidate after the failing one was evaluated and collected.
            Assert.False(reports.All.IsEmpty);
        }
    }
}
