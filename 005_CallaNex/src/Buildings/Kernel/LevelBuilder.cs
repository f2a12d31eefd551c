/*
 * For each segment subgraph of the building graph, replaces every segment's flats with one copy
 * per level. The level count, level height and base level come from the subgraph's first edge.
 * Each copy gets its level index and base level, keeps the source flat's outline graph, and
 * regenerates its facade samples. The same graph instance is returned after being changed in
 * place.
 */
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerGeometry.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings.Kernel
{
    public class LevelBuilder
    {
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Build(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var subGraph in graph.GetSegmentEnumerator())
            {
                // All segments of a subgraph share the first edge's level settings, and First
                // throws on a subgraph with no edges. The int casts truncate, so a height of 3.4
                // is used as 3.
                var n = subGraph.Edges.First().Data.LevelsNumber.Value;
                var h = (int)subGraph.Edges.First().Data.LevelHeight;
                var l = (int)subGraph.Edges.First().Data.Level;

                foreach (var segment in subGraph.Edges)
                {
                    var boundingBox = segment.Data.SegmentRegion;
                    var f = segment.Data.Flats;

                    var fLists = new List<Flat>();
                    foreach (var flat in f)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            var startPoint = new Vector(0.0, 0.0, 1.0) * h * i + new Vector(0.0, 0.0, 1.0) * l;

                            // Inner loop is per level, so copies are grouped flat by flat: 2 flats
                            // with n = 3 give levels 0,1,2 of the first flat, then 0,1,2 of the
                            // second.
                            Flat newFlat = flat.Copy();
                            newFlat.Level = i;
                            newFlat.LeveLZero = l;
                            newFlat.OutlineGraph = flat.OutlineGraph;
                            newFlat.GenerateFacadeSamples(newFlat.LevelVector, false, true);

                            fLists.Add(newFlat);
                        }
                    };
                    // The source flats are replaced by the per-level copies, so running Build
                    // twice multiplies the flat count again.
                    segment.Data.Flats = fLists;

                }


            }


            return graph;
        }
    }
}
