/*
 * Imports DXF text written by the tests through the same steps the application uses. It checks
 * zone defaults, the containment hierarchy, joining of loose pieces and refusal of far-off
 * drawings. It writes a saved solution as JSON and reads it back, and refuses JSON from another
 * schema. It also covers coverage and floor-area ratios, parameter setting with unit conversion
 * and range checks, ESRI grid terrain, a sun path, hierarchy graphs and parcel shrinking. Files go
 * to a per-instance temporary directory that Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using NextDesignerElements;
using NextDesignerElements.Enums;
using NextDesignerElements.Factories;
using NextDesignerElements.Interfaces;
using NextDesignerElements.Parameters;
using NextDesignerGeometry.Geometry;
using Xunit;

namespace NextDesigner.Tests.Elements
{
    public class ElementsTests : IDisposable
    {
        /// <summary>
        /// The directory is created in the field initializer, so it exists before any test body
        /// runs; Dispose deletes it with its contents.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ElementsTests_" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private string Write(string name, string content)
        {
            string path = Path.Combine(_dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static Polyline Rect(double x0, double y0, double x1, double y1) =>
            new Polyline(new List<Point> { new(x0, y0, 0), new(x1, y0, 0), new(x1, y1, 0), new(x0, y1, 0), new(x0, y0, 0) });

        // A closed LWPOLYLINE rectangle on a layer, as drawn in a CAD file.
        private static string LwRect(string layer, double x0, double y0, double x1, double y1) =>
            $"0\nLWPOLYLINE\n8\n{layer}\n90\n4\n70\n1\n10\n{x0}\n20\n{y0}\n10\n{x1}\n20\n{y0}\n10\n{x1}\n20\n{y1}\n10\n{x0}\n20\n{y1}\n";

        /// <summary>
        /// Wraps the entities in an ENTITIES section ending with EOF, under a new GUID file name
        /// each call.
        /// </summary>
        private string Dxf(params string[] entities) =>
            Write(Guid.NewGuid().ToString("N") + ".dxf", "0\nSECTION\n2\nENTITIES\n" + string.Concat(entities) + "0\nENDSEC\n0\nEOF\n");

        private static InputModel ImportAsTheProgramDoes(string path)
        {
            // ApplicationConnector.ImportInputModel: read, size check, parents from geometry.
            var model = InputModel.GetFromDxf(path, out var errors);
            // Import errors must be empty, and the model must not count as too large at 5000.
            Assert.Empty(errors);
            Assert.False(model.IsTooLarge(5000d));
            // Parents are assigned from containment, as the application does after import.
            model.TryGeometricallyReplaceParentGuids();
            return model;
        }

        [Fact]
        public void DxfWithCheckZoneBuildingZoneLineAndSurroundingImportsAsAHierarchy()
        {
            // CheckZone is 100 × 50, BuildingZone is 50 × 30 inside it, and a BuildingLine runs
            // from (20, 20) to (50, 20). The surrounding is far to the east on layer
            // building_12.5m, and a rectangle sits on an unrecognised layer.
            string path = Dxf(LwRect("CheckZone", 0, 0, 100, 50), LwRect("BuildingZone", 10, 10, 60, 40),
                "0\nLINE\n8\nBuildingLine\n10\n20\n20\n20\n30\n0\n11\n50\n21\n20\n31\n0\n",
                LwRect("building_12.5m", 200, 0, 210, 10), LwRect("Ignored", 0, 0, 1, 1));

            var model = ImportAsTheProgramDoes(path);

            var checkZone = Assert.Single(model.CheckZones);
            var buildingZone = Assert.Single(model.BuildingZones);
            var buildingLine = Assert.Single(model.BuildingLines);
            var surrounding = Assert.Single(model.Surroundings);
            Assert.Empty(model.ExcludedZones);
            // Zones take the defaults with the drawn outline.
            Assert.Equal(5000, checkZone.GetAreaOnXY(), 6);
            Assert.Equal(0.30, checkZone.MaxBuildingCoverageRatio);
            Assert.Equal(1500, buildingZone.GetAreaOnXY(), 6);
            Assert.Equal(20, buildingZone.BuildingLength.Start);
            Assert.Equal(120, buildingZone.BuildingLength.End);
            // The surrounding's height, 12.5, is taken from its layer name.
            Assert.Equal(12.5, surrounding.ToInterval3D().IntervalZ.End, 6);
            // Parents follow containment: check zone > building zone > building line.
            Assert.Equal(Guid.Empty, checkZone.ParentGuid);
            Assert.Equal(checkZone.Guid, buildingZone.ParentGuid);
            Assert.Equal(buildingZone.Guid, buildingLine.ParentGuid);
            // Children are listed from the building zone down; parents are listed nearest first.
            Assert.Equal(new List<IHierarchyElement> { buildingZone, buildingLine }, checkZone.GetAllChildren(model));
            Assert.Equal(new List<IHierarchyElement> { buildingZone, checkZone }, buildingLine.GetAllParents(model));
        }

        [Fact]
        public void DxfWithoutCheckZoneGivesAnEmptyCheckZoneList()
        {
            // An upper-case layer name is still read as a building zone, 30 × 20 = 600 m2, with no
            // check zone to parent it.
            var model = ImportAsTheProgramDoes(Dxf(LwRect("BUILDINGZONE", 0, 0, 30, 20)));

            // The importer then refuses it because CheckZones is empty, not null.
            Assert.NotNull(model.CheckZones);
            Assert.Empty(model.CheckZones);
            Assert.Equal(600, Assert.Single(model.BuildingZones).GetAreaOnXY(), 6);
            Assert.Equal(Guid.Empty, model.BuildingZones[0].ParentGuid);
        }

        [Fact]
        public void DxfOfLoosePiecesIsJoinedOnlyWhenAskedToFixIt()
        {
            // A DXF LINE on the CheckZone layer, with the start point under 10/20/30 and the end
            // point under 11/21/31.
            string Line(double x0, double y0, double x1, double y1) => $"0\nLINE\n8\nCheckZone\n10\n{x0}\n20\n{y0}\n30\n0\n11\n{x1}\n21\n{y1}\n31\n0\n";
            // Four separate lines trace a 40 × 30 rectangle, 1200 m2 once joined.
            string path = Dxf(Line(0, 0, 40, 0), Line(40, 0, 40, 30), Line(40, 30, 0, 30), Line(0, 30, 0, 0));

            // The first attempt fails on the open pieces; the second ("Would you like to fix
            // them?") joins them into one closed zone.
            Assert.Throws<ArgumentException>(() => InputModel.GetFromDxf(path, out _));
            var fixedModel = InputModel.GetFromDxf(path, out _, tryClose: true);
            Assert.Equal(1200, Assert.Single(fixedModel.CheckZones).GetAreaOnXY(), 6);
        }

        [Fact]
        public void DxfFarFromOriginIsRefused()
        {
            string path = Dxf(LwRect("CheckZone", 9000, 9000, 9100, 9100));
            Assert.Throws<ArgumentException>(() => InputModel.GetFromDxf(path, out _));
        }

        private static Solution SavedProject()
        {
            var projectData = ProjectData.GetDefault();
            projectData.DaylightTimeRequirements = TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.PolandSpringDowntown);
            var checkZone = CheckZone.GetDefault(Rect(0, 0, 100, 50));
            var buildingZone = BuildingZone.GetDefault(Rect(10, 10, 60, 40));
            // The parent is set by hand, since no geometric parent assignment runs here.
            buildingZone.ParentGuid = checkZone.Guid;
            var inputModel = new InputModel
            {
                CheckZones = new List<CheckZone> { checkZone },
                BuildingZones = new List<BuildingZone> { buildingZone },
                ExcludedZones = new List<ExcludedZone> { ExcludedZone.GetDefault(Rect(70, 10, 80, 20)) },
                BuildingLines = new List<BuildingLine>(),
                Surroundings = new List<Surrounding> { new Surrounding(Rect(200, 0, 210, 10), 9) },
            };
            // As DocumentManager.SaveActiveProject builds InitialSolution.json.
            return new Solution { Guid = Guid.NewGuid(), Input = new Input(projectData, inputModel) };
        }

        [Fact]
        public void SavedInitialSolutionAndInputModelReadBackEqual()
        {
            var solution = SavedProject();
            // Serialized with Newtonsoft.Json, as a saved file would be.
            string path = Write("InitialSolution.json", JsonConvert.SerializeObject(solution));

            var read = Solution.FromJson(File.ReadAllText(path));

            Assert.Equal(solution.Guid, read.Guid);
            Assert.True(read.Input.ProjectData.NumericalToleranceEquals(solution.Input.ProjectData));
            Assert.True(read.Input.ProjectData.AnalyzeObstruction);
            AssertSameInputModel(solution.Input.InputModel, read.Input.InputModel);
            // The undo step of DocumentManager keeps the input model as JSON.
            AssertSameInputModel(solution.Input.InputModel, InputModel.FromJson(solution.Input.InputModel.ToJson()));
        }

        private static void AssertSameInputModel(InputModel a, InputModel b)
        {
            Assert.True(BuildingZone.ToleranceEquals(a.BuildingZones, b.BuildingZones));
            Assert.True(ExcludedZone.ToleranceEquals(a.ExcludedZones, b.ExcludedZones));
            Assert.True(Surrounding.ToleranceEquals(a.Surroundings, b.Surroundings));
            // The building zone's parent GUID survives the round trip.
            Assert.Equal(a.CheckZones[0].Guid, b.BuildingZones[0].ParentGuid);
            // The check zone's grey reads back as the named DarkGray, so only its ARGB is the same.
            Assert.Equal(a.CheckZones[0].Color.ToArgb(), b.CheckZones[0].Color.ToArgb());
            Assert.True(a.CheckZones[0].Boundary.ToleranceEquals(b.CheckZones[0].Boundary));
            Assert.Equal(a.CheckZones[0].MaxFloorAreaRatioUnderground, b.CheckZones[0].MaxFloorAreaRatioUnderground);
        }

        [Theory]
        [InlineData("{\"Guid\":\"00000000-0000-0000-0000-000000000001\"}", "doesn't have SchemaVersion")]
        [InlineData("{\"SchemaVersion\":\"1.2\"}", "previous version")]
        public void SolutionFromOtherSchemaIsRefused(string json, string message)
        {
            // The first JSON lacks SchemaVersion entirely; the second carries an older one.
            var e = Assert.Throws<ArgumentException>(() => Solution.FromJson(json));
            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void BuildingCoverageAndFloorAreaRatiosCountTheMassesUnderTheCheckZone()
        {
            var solution = SavedProject();
            var checkZone = solution.Input.InputModel.CheckZones[0];
            var buildingZone = solution.Input.InputModel.BuildingZones[0];
            // The parcel covers the whole building zone and is its child.
            var parcel = new Parcel(Rect(10, 10, 60, 40), buildingZone);
            // A 20 × 10 footprint, 200 m2, on three 3 m levels under the parcel. The second mass
            // has no parent and lies outside the check zone, so neither ratio counts it.
            var mass = new BuildingMass(Rect(20, 20, 40, 30), new List<double> { 3, 3, 3 }, Guid.NewGuid(), parcel.Guid);
            var elsewhere = new BuildingMass(Rect(300, 0, 310, 10), new List<double> { 3 }, Guid.NewGuid(), Guid.Empty);
            solution.PhysicalModel = new PhysicalModel
            {
                Parcels = new List<Parcel> { parcel },
                BuildingRails = new List<BuildingRail>(),
                BuildingAxes = new List<BuildingAxis>(),
                BuildingMasses = new List<BuildingMass> { mass, elsewhere },
                SpaceMasses = new List<SpaceMass>(),
            };

            // 200 m2 footprint on 3 levels inside a 5000 m2 check zone.
            Assert.Equal(0.04, solution.GetBuildingCoverageRatio(checkZone, out double coverageUse), 9);
            // Use is the ratio over the limit: 0.04 / 0.30 ≈ 0.133.
            Assert.Equal(0.04 / 0.30, coverageUse, 9);
            // 200 m2 × 3 levels = 600 m2 over 5000 m2 gives 0.12, and 0.12 against a limit of 2.0
            // gives a use of 0.06.
            Assert.Equal(0.12, solution.GetFloorAreaRatioAboveGround(checkZone, out double floorUse), 9);
            Assert.Equal(0.12 / 2.0, floorUse, 9);
        }

        [Fact]
        public void ProjectDataParameterIsSetInDisplayUnitsAndAnOutOfRangeValueIsRefused()
        {
            var projectData = ProjectData.GetDefault();
            var parameters = projectData.GetParameters();
            // The parameter is found by the property it writes to; its default is 0.9.
            var ratio = parameters.OfType<ParameterDouble>().Single(p => p.PropertyName == nameof(ProjectData.FlatsAreaRatio));
            Assert.Equal(0.9, ratio.Value);

            ratio.Value = 0.75;
            Assert.True(projectData.TrySetParameter(ratio));
            Assert.Equal(0.75, projectData.FlatsAreaRatio);

            // The setter refuses a ratio above 1 and the value stays as it was.
            ratio.Value = 1.5;
            // The setter's ArgumentException arrives wrapped in TargetInvocationException, because
            // the property is set through reflection.
            var e = Assert.Throws<TargetInvocationException>(() => projectData.TrySetParameter(ratio));
            Assert.IsType<ArgumentException>(e.InnerException);
            Assert.Equal(0.75, projectData.FlatsAreaRatio);

            // A parameter of another group's property is not set.
            Assert.False(projectData.TrySetParameter(new ParameterDouble(1, "BuildingZone_MaxRelativeBuildingHeight", UserMode.Basic, UnitType.None)));
        }

        [Fact]
        public void AngleParameterIsShownInDegreesAndStoredInRadians()
        {
            var zone = BuildingZone.GetDefault();
            var angle = zone.GetParameters().OfType<ParameterDouble>().Single(p => p.PropertyName == nameof(BuildingZone.BuildingOrientationAngleDeviation));
            // The default deviation is stored as π radians and shown as 180.
            Assert.Equal(180, angle.Value, 9);

            angle.Value = 90;
            Assert.True(zone.TrySetParameter(angle));
            // Setting 90 in display units stores π / 2.
            Assert.Equal(Math.PI / 2, zone.BuildingOrientationAngleDeviation, 9);
        }

        [Fact]
        public void TerrainFromEsriGridHoldsTheGridHeights()
        {
            // The header gives a grid of 3 columns and 2 rows with cell size 10 and a no-data
            // marker; the rows hold the heights 1 to 6.
            string path = Write("terrain.asc", "ncols 3\nnrows 2\nxllcorner 0\nyllcorner 0\ncellsize 10\nNODATA_value -9999\n1 2 3\n4 5 6\n");

            var terrain = Terrain.FromEsri(path);

            Assert.Equal("Terrain", terrain.Name);
            Assert.Equal(Guid.Empty, terrain.ParentGuid);
            var box = terrain.ToInterval3D();
            // Heights run from a minimum of 1 to a maximum of 6, with one point per cell, 3 × 2 =
            // 6.
            Assert.Equal(1, box.IntervalZ.Start, 9);
            Assert.Equal(6, box.IntervalZ.End, 9);
            Assert.Equal(6, terrain.ToPoints().Count);
            Assert.True(terrain.ToRenderMesh().Indices.Count > 0);
        }

        [Fact]
        public void SunPathOfTheNewProjectsLocationAndPresetHasFiveHoursOfSun()
        {
            // A new project: default location (Gdansk) and the NorwegianSquare daylight preset.
            var projectData = ProjectData.GetDefault();
            var requirement = Assert.Single(TimeRequirementFactory.GetByPresetType(TimeRequirementPresetType.NorwegianSquare));
            // Five hours in milliseconds: 5 × 3600 × 1000 = 18,000,000.
            Assert.Equal(5 * 3600 * 1000, requirement.TimeSpanToPass.Milliseconds);

            // The sun position is sampled every hour over the preset's available time interval.
            var path = new SunPath(projectData.LocationOnEarth, requirement.TimeIntervalAvailable, new NextDesignerElements.TimeSpan(1, 0, 0), projectData.TrueNorth);

            Assert.Equal(13, path.PositionsInSky.Count);
            var highest = path.PositionsInSky.OrderByDescending(p => p.TrueAltitude).First();
            Assert.InRange(highest.TrueAltitude * 180 / Math.PI, 33, 36);   // 90 - 54.4 at the equinox
            Assert.InRange(highest.TrueAzimuth, Math.PI - 0.3, Math.PI + 0.3); // south
            int sunnyHours = path.PositionsInSky.Count(p => p.TrueAltitude > 0);
            Assert.InRange(sunnyHours, 11, 13);
            // For example, 11 sunny hours give 39,600,000 ms, above the 18,000,000 required.
            Assert.True(sunnyHours * 3600 * 1000 >= requirement.TimeSpanToPass.Milliseconds);
        }

        [Fact]
        public void HierarchyGraphLinksParentsAndRefusesAnUnknownParent()
        {
            var checkZone = CheckZone.GetDefault(Rect(0, 0, 100, 50));
            var buildingZone = BuildingZone.GetDefault(Rect(10, 10, 60, 40));
            buildingZone.ParentGuid = checkZone.Guid;
            var parcel = new Parcel(Rect(10, 10, 60, 40), buildingZone);
            var elements = new List<IHierarchyElement> { parcel, checkZone, buildingZone };

            // Node indices follow list order: parcel 0, check zone 1, building zone 2. Edges run
            // from parent to child.
            var graph = elements.ToGraph();

            Assert.Equal(3, graph.Nodes.Count);
            Assert.Equal(2, graph.Edges.Count);
            Assert.Contains(graph.Edges, e => e.StartIndex == 1 && e.EndIndex == 2);
            Assert.Contains(graph.Edges, e => e.StartIndex == 2 && e.EndIndex == 0);

            // The orphan's parent is a fresh GUID that matches no element, and the error message
            // names it.
            var orphan = new Parcel(Rect(0, 0, 1, 1), Guid.NewGuid(), Guid.NewGuid());
            var error = Assert.Throws<ArgumentException>(() => new List<IHierarchyElement> { checkZone, orphan }.ToGraph());
            Assert.Contains(orphan.ParentGuid.ToString(), error.Message);
        }

        // The left half of a lot: only its edge inside the lot, x = 50, moves in, to x = 48.
        [Fact]
        public void ParcelShrinksAlongItsEdgeInsideTheLotOnly()
        {
            var lot = new Parcel(Rect(0, 0, 100, 80), Guid.NewGuid(), Guid.Empty);

            // Shrinking by 2 moves only the x = 50 edge, leaving 48 × 80 = 3840 m2.
            var shrunk = new Parcel(Rect(0, 0, 50, 80), lot).GetShrunkBoundary(lot, 2);

            Assert.Equal(48 * 80, shrunk.Boundary.CalculateArea(), 3);
            Assert.Equal(lot.Guid, shrunk.ParentGuid);
        }
    }
}
