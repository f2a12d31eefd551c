/*
 * Turns a building axis polyline into a graph of building divisions and then into building masses.
 * GenerateGraph builds and divides the graph, and one of the Interprete methods fills it.
 * ByMassGenerator stops after segment regions, while SolveGraph goes on to regions, flats, flat
 * relations and levels. SolveGraph also adds the structure of every produced flat into the
 * caller's Structure through a ref parameter, so repeated calls build up a running total.
 */
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel;
using CallaNex.Buildings.Kernel.Graph;
using CallaNex.Config.Settings;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.GraphTheory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Solvers
{
    public static class BuildingSolver
    {
        /// <summary>
        /// Builds masses without flats: the graph is generated with structure fitting off, so the
        /// null apartment settings and null target ratio passed below are never read by
        /// GenerateGraph.
        /// </summary>
        public static List<BuildingMass> ByMassGenerator(
            BuildingAxis buildingAxis,
            BuildingSettings buildingSettings
            , out List<AnalyticElement> analyticElements)
        {
            analyticElements = new List<AnalyticElement>();

            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> masterGraph =
                GenerateGraph(buildingAxis, buildingSettings, null, null, new Structure(), false);

            // Only segment regions are built here; no region solving, flats or levels are produced
            // on this path.
            masterGraph = InterpreteGraphToBuildingMass(masterGraph);

            // BuildMass assigns analyticElements through its own out parameter, replacing the
            // empty list created above.
            return BuildingMassBuilder.BuildMass(masterGraph, buildingAxis.Guid, buildingSettings, out analyticElements, 2d, true);
        }

        /// <summary>
        /// Full flat pipeline; existingStructure comes back increased by the flats of this axis, so
        /// a caller can pass the same variable for the next axis or level.
        /// </summary>
        public static List<BuildingMass> ByFlatGenerator(
          BuildingAxis buildingAxis,
          BuildingSettings buildingSettings,
          ApartmentSettings apartmentSettings,
             DaylightCustom daylightRequirements,
          ref Structure existingStructure,
          out List<SpaceMass> flatMasses,
          out List<AnalyticElement> analyticElements)
        {
            flatMasses = new List<SpaceMass>();
            analyticElements = new List<AnalyticElement>();

            // SolveGraph both returns the solved graph and updates existingStructure before the
            // masses are built.
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> masterGraph = SolveGraph(buildingAxis, buildingSettings, apartmentSettings, ref existingStructure);
            return BuildingMassBuilder.BuildMass(masterGraph, buildingAxis.Guid, buildingSettings, daylightRequirements, out flatMasses, out analyticElements);
        }
        /// <summary>
        /// Uses default settings and starts from a zero structure; the updated total is local and
        /// is dropped on return.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> SolveGraph(BuildingAxis axis)
        {
            Structure existingStructure = Structure.CreateZeroStructure();
            return SolveGraph(axis, BuildingSettings.GetDefault(), ApartmentSettings.GetDefault(), ref existingStructure);
        }
        /// <summary>
        /// Divides edges to fit apartmentSettings.StructureRatio given what existingStructure
        /// already holds, then interprets the graph into flats and levels.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> SolveGraph(BuildingAxis axis, BuildingSettings buildingSettings, ApartmentSettings apartmentSettings, ref Structure existingStructure)
        {
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> masterGraph =
              InterpreteGraph(GenerateGraph(axis, buildingSettings, apartmentSettings, apartmentSettings.StructureRatio, existingStructure), apartmentSettings, existingStructure);

            Structure sumedStructure;
            //check if al already have flats created in this level
            bool hasPreviouslyGeneratedFlats = masterGraph.Edges.Any(x => x.Data.Flats.Any(a => a.SpaceType == SpaceType.Core));

            // Collects the Structure of every flat on every edge; the query runs only when ToList
            // is called below.
            var structures = masterGraph.Edges.SelectMany(x => x.Data.Flats.Select(a => a.Structure));

            // Starting from a new Structure keeps the sum to this graph's flats alone, e.g. flats
            // with structures A and B give A + B.
            sumedStructure = new Structure();
            structures.ToList().ForEach(x => sumedStructure += x);


            // With an incoming total X the caller ends up with X + A + B.
            existingStructure = existingStructure + sumedStructure;
            return masterGraph;
        }
        /// <summary>
        /// Step order matters: corners are solved before edges are divided, and edge data must
        /// exist before offsets, end nodes and circulation are worked out.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> GenerateGraph(BuildingAxis axis, BuildingSettings buildingSettings, ApartmentSettings apartmentSettings, StructureRatio targetStructue, Structure currentStructure, bool fitStructure = true)
        {
            BuildingGraph<BuildingDivisionNode, BuildingEdgeData> blocAbstractGraph = BuildingGraph<BuildingDivisionNode, BuildingEdgeData>
                .FromPolyline(axis.Shape, buildingSettings);
            blocAbstractGraph.Guid = axis.Guid;



            GraphBuilder.SolveBasicCorners(blocAbstractGraph, buildingSettings);


            //this will try to fit the structue and obtain the best combination
            if (fitStructure)
            {
                // Structure fitting picks edge divisions against targetStructue, taking
                // currentStructure into account.
                blocAbstractGraph = GraphBuilder.DivideEdgesStructureFit(blocAbstractGraph, buildingSettings, AxisDivisionsGenerator.Generate, targetStructue, currentStructure, true, null, false);
            }
            else
            {
                // Plain division with AxisDivisionsGenerator, ignoring any target ratio.
                blocAbstractGraph = GraphBuilder.DivideEdges(blocAbstractGraph, buildingSettings, AxisDivisionsGenerator.Generate);
            }



            blocAbstractGraph = GraphBuilder.AddInitialDataToEdges(blocAbstractGraph, buildingSettings);


            // Offsets are updated from the edge data added in the step before.
            blocAbstractGraph = GraphBuilder.UpdadeOffsetValues(blocAbstractGraph, buildingSettings);


            blocAbstractGraph = GraphBuilder.SolveEndNodes(blocAbstractGraph);


            blocAbstractGraph = GraphBuilder.SolveBasicCirculationOneCore(blocAbstractGraph);

            foreach (var SegRegion in blocAbstractGraph.GetSubGraphEnumerator())
            {
                SegRegion.Edges.All(x => x.Data.SegmentType == Buildings.Kernel.Enums.SegmentType.Segment ||
                                             x.Data.SegmentType == Buildings.Kernel.Enums.SegmentType.Gallery ||
                                             x.Data.SegmentType == Buildings.Kernel.Enums.SegmentType.Segment ||
                                             x.Data.SegmentType == Buildings.Kernel.Enums.SegmentType.Corner ||
                                             x.Data.SegmentType == Buildings.Kernel.Enums.SegmentType.Tower);
            }




            return blocAbstractGraph;
        }

        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> InterpreteGraphToBuildingMass(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {


            // Groups the divided edges into segment regions.
            graph = SegmentRegionBuilderGraphBased.Build(graph);

            return graph;
        }
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> InterpreteGraph(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, ApartmentSettings apartmentSettings, Structure existingStructure)
        {
            graph = SegmentRegionBuilderGraphBased.Build(graph);

            StructureRatio targetStructure = apartmentSettings.StructureRatio;

            // Regions are solved against the target ratio, counting flats already present in
            // existingStructure.
            graph = RegionSolver.Solve(graph, targetStructure, existingStructure);

            // Flats are built from the solved regions; relations and levels need these flats, so
            // their order must stay.
            graph = FlatBuilder.Build(graph);


            graph = FlatRelationBuilder.Build(graph);


            graph = LevelBuilder.Build(graph);

            return graph;
        }
        /// <summary>
        /// Sets LevelsNumber to 10 on the data of every edge in every segment, then passes the
        /// graph to AddCustomEdgeData with an empty list.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> ReplaceDataInGraph(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph, List<BuildingSettings> buildingSettings)
        {
            foreach (var segment in graph.GetSegmentEnumerator())
            {
                foreach (var data in segment.Edges.Select(x => x.Data))
                {
                    data.LevelsNumber = 10;
                }
            }



            var markedBuildingRegions = graph.GetEdgesBreadthFirstSearchOrder().Select(edge => edge.Data);

            var ff = new List<BuildingEdgeData>();
            graph = GraphBuilder.AddCustomEdgeData(graph, ff);



            return graph;
        }
    }
}
