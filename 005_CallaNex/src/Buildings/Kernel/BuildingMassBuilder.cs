/*
 * Turns a building graph into one building mass per segment, plus flat masses and analytic
 * elements that carry facade sample rays. Every method walks the segments from
 * GetSegmentEnumerator and reads level height and level count from each segment's first edge. The
 * outline comes from OutlineBuilder and is reversed in place. The first overload also builds a
 * flat or sloped roof and stacks flats on cumulative per-level heights. The second places small
 * boxes at facade samples on every floor. The obsolete overloads space levels evenly.
 */
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Config;
using CallaNex.Config.Settings;
using CallaNex.Solvers;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings.Kernel
{
    public class BuildingMassBuilder
    {
        /// <summary>
        /// Fills flatMasses and analyticElements in segment order, so each flat's mass, and then
        /// its element, are appended together. Each SpaceMass keeps a reference to the BuildingMass
        /// of its own segment.
        /// </summary>
        public static List<BuildingMass> BuildMass(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, Guid parentGuid,
            BuildingSettings buildingSettings, DaylightCustom daylightRequirements, out List<SpaceMass> flatMasses, out List<AnalyticElement> analyticElements)
        {
            // Taking the absolute value makes a negative knee wall setting act as the same
            // positive height for both roof generators.
            double kneeWallHeight = Math.Abs(buildingSettings.BuildingKneeWallHeight);
            // A value below 1 means no override, and each segment uses its own LevelsNumber.
            int levelsOverride = buildingSettings.BuildingFloorCount;

            List<BuildingMass> buildingMasses = new List<BuildingMass>();
            flatMasses = new List<SpaceMass>();
            analyticElements = new List<AnalyticElement>();

            // Outlines of all segments are built up front. An outline's position in this list is
            // matched against currentSubGraphIndex later, so both enumerations must yield segments
            // in the same order.
            var outlinesOfDifferentrBuildings = graph.GetSegmentEnumerator().Select(segment =>
                OutlineBuilder.GetSubGraphOutline(segment).GetSimplified(0.005)).ToList();

            // Starts at -1 because it is incremented at the top of each iteration, which gives the
            // first segment index 0.
            int currentSubGraphIndex = -1;
            foreach (var subgraph in graph.GetSegmentEnumerator())
            {
                currentSubGraphIndex++;

                var subGraphOutline = OutlineBuilder.GetSubGraphOutline(subgraph).GetSimplified(
                    SlopedRoofGenerator.SimplificationTolerance);

                // Only the first edge supplies level height and count for the whole segment.
                // First() throws on a segment with no edges.
                var firstEdge = subgraph.Edges.First();

                // Reverse runs before boxOutline is derived, so the mass, the roof and the pitch
                // calculation all use the reversed winding.
                subGraphOutline.Reverse();

                var boxOutline = subGraphOutline.GetSimplified(SlopedRoofGenerator.SimplificationTolerance);

                BuildingMass buildingMass = null;

                var levelHeight = firstEdge.Data.LevelHeight;
                // For example, an override of 0 takes the edge's LevelsNumber, while an override
                // of 4 forces four levels on every segment.
                var levelsCount = levelsOverride < 1
                    ? firstEdge.Data.LevelsNumber.Value
                    : levelsOverride;


                // Heights run ground floor, then levelsCount - 2 typical floors, then the top
                // floor; e.g. 5 levels at 3.0 gives [ground, 3.0, 3.0, 3.0, top].
                // A single level gets only the ground floor height.
                var levelsHeightsList = new List<double>() { buildingSettings.BuildingGroundFloorHeight};
                if (levelsCount > 1)
                {
                    levelsHeightsList.AddRange(
                                Enumerable.Repeat(levelHeight, levelsCount - 2)
                            );
                    levelsHeightsList.Add(buildingSettings.BuildingTopFloorHeight);
                }


                buildingMass = new BuildingMass(boxOutline, levelsHeightsList, Guid.NewGuid(), parentGuid);


                // Every segment outline except this one is passed to the pitch calculation as
                // surrounding buildings.
                var allOtherOutlines = outlinesOfDifferentrBuildings.Where((Polyline outline, int ind) => ind != currentSubGraphIndex).ToList();

                // Built from the whole graph, so it is the same for every segment.
                var buildingPolyline = graph.ToPolyline();

                // Separate Clone calls give the pitch calculation and the roof distinct outline
                // objects, and only the roof one is moved.
                var boxOutlineForMass = boxOutline.Clone();

                var boxOutlineForRoof = boxOutline.Clone();
                // Lifts the roof base to the top of the stack. For heights [3.5, 3, 3, 3, 4] the
                // roof outline rises by 16.5.
                boxOutlineForRoof.Move(new Vector(0,0, levelsHeightsList.Sum()));

                // A roof type of 0 gives a flat roof; every other value is treated as pitched,
                // with Hip (2) passed as a flag to the pitch calculation.
                if ((int) buildingSettings.BuildingRoofType == 0)
                {
                    var flatRoofGenerator = new FlatRoofGenerator(boxOutlineForRoof, kneeWallHeight);
                    var roof = flatRoofGenerator.CreateGeometry(out _);
                    // A null roof leaves RoofRepresentation unset, and the mass is still added
                    // below.
                    if(roof != null)
                    {
                        buildingMass.RoofRepresentation = roof;
                    }
                }
                else
                {
                    // Any exception from the pitch calculation or the sloped roof generator is
                    // swallowed, leaving the mass without a roof.
                    try
                    {
                        var slopes = BuildingPropertiesCalculator.CalculatePitchesPerSlope(boxOutlineForMass, buildingPolyline,
                            allOtherOutlines,
                            daylightRequirements,
                            buildingSettings, (int)buildingSettings.BuildingRoofType == (int)RoofType.Hip);

                        var slopedRoofGenerator = new SlopedRoofGenerator(boxOutlineForRoof, slopes, kneeWallHeight);
                        var roof = slopedRoofGenerator.CreateGeometry(out _, true);
                        if(roof != null)
                        {
                            buildingMass.RoofRepresentation = roof;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }

                // The mass is added whether or not a roof was produced, so the returned list has
                // one entry per segment.
                buildingMasses.Add(buildingMass);

                // Flats -----------------


                subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null).Select(edge => edge.Data.SegmentRegion.Outline)
                    .Select(outline =>
                        outline.CreateOffsetsForClosed(0.1).Item1).ToList();

                // Only flats on edges that have a SegmentRegion are placed. Flats on other edges
                // are skipped.
                foreach (var flat in subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null)
                    .SelectMany(edge => edge.Data.Flats)
                    .ToList())
                {
                    // For levels inside the list, the flat's own level height is used; beyond it,
                    // the top floor setting is used. With five heights, level 4 gets the top
                    // height from the list, and level 6 gets BuildingTopFloorHeight.
                    var floorHeightOverride = flat.Level <= (levelsHeightsList.Count - 1) ? levelsHeightsList[(int)flat.Level] : buildingSettings.BuildingTopFloorHeight;

                    var flatHeight = 0d;

                    // Adds up the heights of every level below the flat. With [3.5, 3, 3, 3, 4],
                    // level 2 sits at 3.5 + 3 = 6.5, and level 0 stays at 0.
                    for (int i = 0; i < (int)flat.Level; i++)
                    {
                        flatHeight += i < levelsHeightsList.Count ? levelsHeightsList[i] : buildingSettings.BuildingTopFloorHeight;
                    }

                    var vec = Vector.CreateZUnit() * (flatHeight);
                    // Each flat becomes a single-storey mass raised by the cumulative height and
                    // tied to this segment's building mass.
                    var spaceMass = new SpaceMass(flat.Outline + vec, new List<double>() { floorHeightOverride },
                        flat.SpaceType, (int)flat.Level, buildingMass);



                    flatMasses.Add(spaceMass);

                    // The third argument is the negated gable wall setting, so enabling gable
                    // samples passes false.
                    var analyticElement =
                        new AnalyticElement(spaceMass, flat.GenerateFacadeSamples(vec, false,   !buildingSettings.BuildingGenerateSamplesOnTheGableWalls), true);

                    if (buildingSettings.BuildingTryRemoveInvalidSamples)
                    {
                        // Drops samples that fall inside the building mass in plan view, which
                        // only happens when the setting is on.
                        analyticElement = analyticElement.GetWithoutSamplesInside2D(buildingMass);
                    }

                    analyticElements.Add(analyticElement);
                }
            }

            return buildingMasses;
        }

        /// <summary>
        /// Builds masses without flats. The top storey is raised by the knee wall, for example 4
        /// levels at 3.0 with a knee wall of 1.2 give [3, 3, 3, 4.2]. Facade samples are taken
        /// every sampleDistance at a sample level of 1.5.
        /// </summary>
        public static List<BuildingMass> BuildMass(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, Guid parentGuid, 
          BuildingSettings buildingSettings, out List<AnalyticElement> analyticElements, double sampleDistance = 2, bool generateOnlyOnWindowsSides = true)
        {
            double kneeWallHeight = Math.Abs(buildingSettings.BuildingKneeWallHeight);

            List<BuildingMass> buildingMasses = new List<BuildingMass>();
            analyticElements = new List<AnalyticElement>();

            Polyline fullBuildingOutline = OutlineBuilder.GetBuildignGraphOutline(graph);

            foreach (var subgraph in graph.GetSegmentEnumerator())
            {
                var outline = OutlineBuilder.GetSubGraphOutline(subgraph).GetSimplified(0.005);
                var firstEdge = subgraph.Edges.First();

                outline.Reverse();

                BuildingMass buildingMass = null;

                var levelHeight = firstEdge.Data.LevelHeight;
                var levelsCount = firstEdge.Data.LevelsNumber.Value;

                // A level count below 1 makes Enumerable.Repeat throw on its negative count.
                List<double> heights = Enumerable.Repeat(levelHeight, levelsCount - 1).ToList();
                heights.Add(levelHeight + kneeWallHeight);

                buildingMass = new BuildingMass(outline, heights, Guid.NewGuid(), parentGuid);
                buildingMasses.Add(buildingMass);

                // Facade samples ----

                var generatedSamples = outline.GenerateSamplePoints(sampleDistance, sampleLevel: 1.5)

                    .Where(ray => new Point(ray.Origin.X, ray.Origin.Y).WhereIsOn(fullBuildingOutline) !=
                                  WherePointOnPolyline.Inside)
                    .Select(ray => ray).ToList();

                // Each surviving sample yields one element per level, built from the top level
                // down.
                foreach (var ray in generatedSamples)
                {
                    // Level i is offset by (i - 1) * levelHeight, so level 1 stays at the sample
                    // height. The knee wall is not included in this spacing.
                    for (int i = levelsCount; i > 0; i--) // create iterations for each floor
                    {
                        var heightVector = new Vector(0, 0, (i - 1) * levelHeight);

                        var pointOnHeight = new Ray(ray.Origin + heightVector, ray.Direction);

                        // The box is created at a point one unit behind the sample origin, against
                        // the ray direction, with all three size arguments set to 0.5.
                        var cubeMesh = Mesh.CreateBox(pointOnHeight.Origin - pointOnHeight.Direction.GetUnitized(), 0.5,
                            0.5, 0.5);

                        var sampleList = new List<Ray>() { pointOnHeight };

                        // Each element links to the mass through its Guid rather than through a
                        // SpaceMass, and it holds exactly one ray.
                        var element = new AnalyticElement(cubeMesh, sampleList, buildingMass.Guid, true);

                        analyticElements.Add(element);
                    }
                }
            }

            return buildingMasses;
        }


        /// <summary>
        /// Adds a fixed 1.0 to the top storey of each segment and offsets flats by evenly spaced
        /// levels.
        /// </summary>
        [Obsolete("This method is obsolete – it doesn't allow changing the extra top floor height (dummy roof)")]
        public static List<BuildingMass> BuildMass(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, Guid parentGuid, 
            out List<SpaceMass> flatMasses, out List<AnalyticElement> analyticElements, int floorCountOverride = -1)
        {
            double extraTopFloorHeight = 1;

            List<BuildingMass> buildingMasses = new List<BuildingMass>();
            flatMasses = new List<SpaceMass>();
            analyticElements = new List<AnalyticElement>();

            foreach (var subgraph in graph.GetSegmentEnumerator())
            {
                var subGraphOutline = OutlineBuilder.GetSubGraphOutline(subgraph).GetSimplified(0.005);
                var firstEdge = subgraph.Edges.First();

                subGraphOutline.Reverse();

                BuildingMass buildingMass = null;

                var levelHeight = firstEdge.Data.LevelHeight;
                // Uses the same override rule as the first overload: a value below 1 keeps the
                // edge's level count.
                var levelsCount = floorCountOverride < 1 ? firstEdge.Data.LevelsNumber.Value : floorCountOverride;

                List<double> heights = Enumerable.Repeat(levelHeight, levelsCount - 1).ToList();
                heights.Add(levelHeight + extraTopFloorHeight);

                buildingMass = new BuildingMass(subGraphOutline, heights, Guid.NewGuid(), parentGuid);
                buildingMasses.Add(buildingMass);

                // Flats -----------------


                subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null).Select(edge => edge.Data.SegmentRegion.Outline)
                    .Select(outline =>
                        outline.CreateOffsetsForClosed(0.1).Item1).ToList();

                foreach (var flat in subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null)
                    .SelectMany(edge => edge.Data.Flats)
                    .ToList())
                {
                    // Only a flat exactly on the last level gets the extra height. Flats above
                    // that level fall back to the plain level height.
                    var isTopFloor = flat.Level == levelsCount - 1;

                    var floorHeight = isTopFloor ? levelHeight + extraTopFloorHeight : levelHeight;
                    // Evenly spaced placement. Level 2 at 3.0 with a LeveLZero of 0.5 is raised by
                    // 6.5.
                    var vec = Vector.CreateZUnit() * (flat.Level * levelHeight + flat.LeveLZero);
                    var spaceMass = new SpaceMass(flat.Outline + vec, new List<double>() { floorHeight },
                        flat.SpaceType, (int)flat.Level, buildingMass);

                    flatMasses.Add(spaceMass);
                    analyticElements.Add(new AnalyticElement(spaceMass, flat.GenerateFacadeSamples(vec, false, true), true));
                }
            }

            return buildingMasses;
        }

        /// <summary>
        /// Produces flat masses that carry the parent Guid and a fresh Guid of their own instead of
        /// a reference to a BuildingMass. No building masses are created.
        /// </summary>
        [Obsolete("This method is obsolete – it doesn't maintain hierarchy")]
        public static List<SpaceMass> BuildFlatsMasses(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, Guid parentGuid, 
            out List<AnalyticElement> analyticElements)
        {
            var flatMasses = new List<SpaceMass>();
            analyticElements = new List<AnalyticElement>();

            foreach (var subgraph in graph.GetSegmentEnumerator())
            {
                var firstEdge = subgraph.Edges.First();

                var levelsCount = firstEdge.Data.LevelsNumber.Value;
                var levelHeight = firstEdge.Data.LevelHeight;

                var expanded = subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null)
                    .Select(edge => edge.Data.SegmentRegion.Outline)
                    .Select(outline =>
                        outline.CreateOffsetsForClosed(0.1).Item1).ToList();

                foreach (var flat in subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null)
                    .SelectMany(edge => edge.Data.Flats)
                    .ToList())
                {
                    // Uses the same even spacing as the overload above. Every flat gets one storey
                    // of levelHeight, with no top floor adjustment.
                    var vec = Vector.CreateZUnit() * (flat.Level * levelHeight + flat.LeveLZero);
                    var spaceMass = new SpaceMass(flat.Outline + vec, new List<double>() { levelHeight },
                        flat.SpaceType, (int)flat.Level, Guid.NewGuid(), parentGuid);

                    flatMasses.Add(spaceMass);
                    analyticElements.Add(new AnalyticElement(spaceMass, flat.GenerateFacadeSamples(vec, false, true), true));
                }
            }

            return flatMasses;
        }

        /// <summary>
        /// Returns only analytic elements. The space masses are created solely to wrap each flat's
        /// samples.
        /// </summary>
        [Obsolete("This method is obsolete – it doesn't maintain hierarchy")]
        public static List<AnalyticElement> BuildAnalyticalMasses(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, Guid parentGuid)
        {
            var analyticElements = new List<AnalyticElement>();

            foreach (var subgraph in graph.GetSegmentEnumerator())
            {
                var firstEdge = subgraph.Edges.First();

                var levelsCount = firstEdge.Data.LevelsNumber.Value;
                var levelHeight = firstEdge.Data.LevelHeight;

                var expanded = subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null)
                    .Select(edge => edge.Data.SegmentRegion.Outline)
                    .Select(outline =>
                        outline.CreateOffsetsForClosed(0.1).Item1).ToList();

                foreach (var flat in subgraph.Edges.Where(edge => edge.Data.SegmentRegion != null)
                    .SelectMany(edge => edge.Data.Flats)
                    .ToList())
                {
                    // The offset comes from the flat's own LevelVector rather than from a computed
                    // level height.
                    var vec = flat.LevelVector;

                    // The remapping assigns SpaceType on the flat object held by the edge, so the
                    // change stays after this call returns.
                    if (flat.SpaceType == SpaceType.Shafts)
                    {
                        flat.SpaceType = SpaceType.Service;
                    }

                    var spaceMass = new SpaceMass(flat.Outline + vec, new List<double>() { levelHeight },
                        flat.SpaceType, (int)flat.Level, Guid.NewGuid(), parentGuid);

                    analyticElements.Add(new AnalyticElement(spaceMass, flat.GenerateFacadeSamples(vec, false, true), true));
                }
            }

            return analyticElements;
        }
    }
}
