/*
 * Merges neighbouring flats in a building graph whose edges are segments holding lists of flats.
 * Build runs four passes in a fixed order over the same graph. Each pass edits the segments' Flats
 * lists in place and returns the graph. First, Lingenberg flats are joined within each floor of a
 * Segment or Corridor edge, and leftover ones are joined into flats of the previous or next
 * segment. Then connected pairs inside each segment are processed, and finally Gang_Halle flats
 * are joined into Gang_Halle flats of neighbouring segments. Every join goes through JoinFlats,
 * which grows the first flat by the second and keeps that first object, so callers remove the
 * second one themselves.
 */
using NextDesignerElements.Enums;
using CallaNex.Buildings.Kernel;
using CallaNex.Buildings.Kernel.Elements;
using CallaNex.Buildings.Kernel.Enums;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Buildings.Kernel.Graph;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Buildings
{
    /// <summary>
    /// Has only static members and keeps no state; all results live in the graph handed to Build.
    /// </summary>
    public class FlatMergeBuilder
    {
        /// <summary>
        /// We need to merge some flats inside segments, such that flats that are too small can be merged together.
        /// </summary>
        public static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> Build(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            // The in-segment merge runs first, so the neighbour pass on the next line only sees
            // the Lingenberg flats left after merging within each floor.
            graph = MeregeNotFlatsInSegments(graph);
            graph = MeregeNotFlatsInConncetedSegments(graph);

            graph = MergeCirculationInSegments(graph);
            graph = MeregeNotCorridorsInConncetedSegments(graph);
            return graph;
        }
        /// <summary>
        /// For each segment that still holds Lingenberg flats, joins each of them into a connected
        /// non-circulation flat of the previous segment, then the remaining ones into the next
        /// segment. The neighbour's flat keeps its place in its list and absorbs the geometry,
        /// while the Lingenberg flat leaves the current segment.
        /// </summary>
        static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> MeregeNotFlatsInConncetedSegments(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var (CurrentSegmentData, NextSegmentData, PreviousSegmentData) in graph.GetEdgeEnumeratorWithNeighbours2())
            {
                var lingebergFlats = CurrentSegmentData.edge.Data.Flats.Where(flat => flat.SpaceType == SpaceType.Lingenberg).ToList();
                if (lingebergFlats.Count == 0 || CurrentSegmentData.edge.Data.Flats.Count <= 0)
                    continue;

                // A previous segment without flats is not merged with, and neither is one when the
                // current segment ends at an End division and the previous one starts at one; the
                // next segment is still merged with.
                if (PreviousSegmentData != null && PreviousSegmentData.edge.Data.Flats.Count() != 0
                    && (CurrentSegmentData.endNode.Division != DivisionType.End || PreviousSegmentData.startNode.Division != DivisionType.End))
                {
                    // Gang_Halle and Treppenhaus flats are filtered from both sides. ToList fixes
                    // every pair before any join, so connections are tested on the outlines as
                    // they were at the start. Several Lingenberg flats can be joined into the same
                    // neighbour flat.
                    foreach (var (thisFlat, otherFlat) in GetConnectedFlatsPairs(lingebergFlats, PreviousSegmentData.edge.Data.Flats, false).ToList())
                    {
                        // thisFlat is gone if an earlier pair joined it into another flat; such a
                        // pair is skipped, so a flat is joined into one neighbour only.
                        if (!CurrentSegmentData.edge.Data.Flats.Contains(thisFlat))
                            continue;

                        // The joined flat's outline graph is built against every other flat of
                        // both segments, leaving out the pair itself.
                        var allNonCircFlats = new List<Flat>(CurrentSegmentData.edge.Data.Flats);
                        allNonCircFlats.AddRange(PreviousSegmentData.edge.Data.Flats);
                        allNonCircFlats.Remove(thisFlat);
                        allNonCircFlats.Remove(otherFlat);

                        var otherFlatIndex = PreviousSegmentData.edge.Data.Flats.IndexOf(otherFlat);
                        // JoinFlats mutates and returns the neighbour's flat, so the write back at
                        // the same index stores the same object, and only thisFlat has to be
                        // removed.
                        var joinedFlat = JoinFlats(PreviousSegmentData.edge.Data.Flats[otherFlatIndex], thisFlat);
                        joinedFlat.OutlineGraph = FlatRelationBuilder.FromFlats(joinedFlat, allNonCircFlats);
                        PreviousSegmentData.edge.Data.Flats[otherFlatIndex] = joinedFlat;

                        // thisFlat was just checked to be present, so it is found here; removing
                        // it is what the Contains check relies on for later pairs.
                        var thisFlatIndex = CurrentSegmentData.edge.Data.Flats.IndexOf(thisFlat);
                        if (thisFlatIndex != -1)
                            CurrentSegmentData.edge.Data.Flats.RemoveAt(thisFlatIndex);
                    }
                }

                if (NextSegmentData != null)
                {
                    // The next segment is skipped only when the current segment starts at an End
                    // division and the next one ends at one, which is the previous-segment rule
                    // with start and end swapped.
                    if (CurrentSegmentData.startNode.Division != DivisionType.End || NextSegmentData.endNode.Division != DivisionType.End)
                    {
                        // Recomputed because the previous-segment step may have removed some
                        // Lingenberg flats; a flat that can go either way goes to the previous
                        // segment.
                        lingebergFlats = CurrentSegmentData.edge.Data.Flats.Where(flat => flat.SpaceType == SpaceType.Lingenberg).ToList();
                        foreach (var (thisFlat, otherFlat) in GetConnectedFlatsPairs(lingebergFlats, NextSegmentData.edge.Data.Flats, false).ToList())
                        {
                            if (!CurrentSegmentData.edge.Data.Flats.Contains(thisFlat))
                                continue;
                            var otherFlatIndex = NextSegmentData.edge.Data.Flats.IndexOf(otherFlat);
                            var allNonCircFlats = new List<Flat>(CurrentSegmentData.edge.Data.Flats);
                            allNonCircFlats.AddRange(NextSegmentData.edge.Data.Flats);
                            allNonCircFlats.Remove(thisFlat);
                            allNonCircFlats.Remove(NextSegmentData.edge.Data.Flats[otherFlatIndex]);

                            var joinedFlat = JoinFlats(NextSegmentData.edge.Data.Flats[otherFlatIndex], thisFlat);
                            joinedFlat.OutlineGraph = FlatRelationBuilder.FromFlats(joinedFlat, allNonCircFlats);
                            NextSegmentData.edge.Data.Flats[otherFlatIndex] = joinedFlat;

                            var thisFlatIndex = CurrentSegmentData.edge.Data.Flats.IndexOf(thisFlat);
                            if (thisFlatIndex != -1)
                                CurrentSegmentData.edge.Data.Flats.RemoveAt(thisFlatIndex);
                        }
                    }
                }


            }
            return graph;
        }
        /// <summary>
        /// Works per segment of type Segment or Corridor and, inside it, per floor. On each floor
        /// it first joins connected Lingenberg flats with each other, then joins the remaining ones
        /// into connected non-Lingenberg, non-circulation flats, and finally rewrites the segment's
        /// list.
        /// </summary>
        static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> MeregeNotFlatsInSegments(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var data in graph.GetEdgeEnumeratorWithNeighbours())
            {
                if (data.current.edge.Data.SegmentType == SegmentType.Segment || data.current.edge.Data.SegmentType == SegmentType.Corridor)
                {
                    // Flats are grouped by the Z of their outline's first point, so each group is
                    // one level; an outline with no points makes First throw.
                    var flats = data.current.edge.Data.Flats.GroupBy(x => x.Outline.Points.First().Z).Select(x => x.ToList()).ToList();
                    List<Flat> newFlats = new List<Flat>();
                    List<Flat> removedFlats = new List<Flat>();
                    foreach (var floorBay in flats)
                    {
                        var flatsSpace = floorBay.Where(x => x.SpaceType == SpaceType.Lingenberg).ToList();
                        // The pairs come from a copy of flatsSpace, so joined flats added back to
                        // it below are not paired again in this loop. The parallel query is not
                        // ordered, so which flat of a pair comes first can vary.
                        var fPairs = GetConnectedFlatsPairs(flatsSpace.ToList());
                        foreach (var (thisFlat, otherFlat) in fPairs)
                        {
                            // Each pair comes in both orders, and a flat is joined once only.
                            if (removedFlats.Contains(thisFlat) || removedFlats.Contains(otherFlat))
                                continue;

                            //join flats
                            var joinedFlat = JoinFlats(thisFlat, otherFlat);

                            //add them to the removed cause we already added the joined one
                            removedFlats.Add(thisFlat);
                            // JoinFlats returns thisFlat itself, so the joined flat is in
                            // removedFlats as well; it reaches the segment again only through
                            // newFlats or flatsNonSpace below.
                            removedFlats.Add(otherFlat);

                            // Both flats leave the candidate list. A joined flat that is still
                            // Lingenberg goes back into it, where the later neighbour merge can
                            // pick it up.
                            flatsSpace.Remove(thisFlat);
                            flatsSpace.Remove(otherFlat);
                            if (joinedFlat.SpaceType == SpaceType.Lingenberg)
                            {
                                flatsSpace.Add(joinedFlat);
                            }
                            else
                            {
                                newFlats.Add(joinedFlat);
                            }
                        }

                        // Pairs each non-Lingenberg flat of this floor with a connected Lingenberg
                        // candidate, with circulation flats dropped on both sides. The result is
                        // lazy, so each Any call and the loop below rerun the connection search.
                        var fPaisSpaces = GetConnectedFlatsPairs(floorBay.Where(x => x.SpaceType != SpaceType.Lingenberg), flatsSpace, false);
                        var flatsNonSpace = new List<Flat>();
                        // flatsNonSpace keeps the Lingenberg candidates that no non-Lingenberg
                        // flat touches; they are added back to the segment at the end.
                        foreach (var flat in flatsSpace)
                        {
                            if (!fPaisSpaces.Any(x => x.Item2.Equals(flat)))
                            {
                                flatsNonSpace.Add(flat);
                            }
                        }

                        foreach (var (thisFlat, otherFlat) in fPaisSpaces)
                        {
                            // Example: a non-Lingenberg flat A touching Lingenberg flats B and C
                            // is joined with B and then with C, since each pair is handled on its
                            // own.
                            if (otherFlat.SpaceType == SpaceType.Lingenberg)
                            {
                                //join flats
                                var joinedFlat = JoinFlats(thisFlat, otherFlat);

                                //add them to the removed cause we already added the joined one
                                removedFlats.Add(thisFlat);
                                removedFlats.Add(otherFlat);

                                // Unlike the neighbour pass, this outline graph is built against
                                // the rest of this floor only.
                                var nonCirFlats = new List<Flat>(floorBay);
                                nonCirFlats.Remove(thisFlat);
                                nonCirFlats.Remove(otherFlat);
                                joinedFlat.OutlineGraph = FlatRelationBuilder.FromFlats(joinedFlat, nonCirFlats);
                                newFlats.Add(joinedFlat);
                            }
                        }

                        // segmentFlats is the segment's own list, edited in place. newFlats and
                        // removedFlats are not reset between floors, so each floor's rewrite
                        // removes and then re-adds earlier floors' results too; removing before
                        // adding keeps them from being lost.
                        var segmentFlats = data.current.edge.Data.Flats;
                        //remove old flats
                        segmentFlats.RemoveAll(flat => removedFlats.Contains(flat));

                        //add the newly merged flats
                        segmentFlats.AddRange(newFlats);
                        //add back the remaining flats that were taken out
                        segmentFlats.AddRange(flatsNonSpace.Except(segmentFlats));
                        // UpdateFlatType(true) is applied to every flat of the segment, merged or
                        // not.
                        segmentFlats.ForEach(flat => flat.UpdateFlatType(true));
                        data.current.edge.Data.Flats = segmentFlats;
                    }

                }


            }
            return graph;
        }

        /// <summary>
        /// Visits every edge whatever its segment type, and ends by calling UpdateFlatType(true) on
        /// each flat of the segment.
        /// </summary>
        static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> MergeCirculationInSegments(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var data in graph.GetEdgeEnumeratorWithNeighbours())
            {
                // With its default argument, GetConnectedFlatPairs only yields pairs in which
                // neither flat is Gang_Halle or Treppenhaus.
                var connectedPairs = GetConnectedFlatPairs(data.current.edge.Data.Flats);
                List<Flat> newFlats = new List<Flat>();
                List<Flat> removedFlats = new List<Flat>();
                foreach (var (thisFlat ,otherFlat) in connectedPairs)
                {
                    if (thisFlat.SpaceType == SpaceType.Treppenhaus || thisFlat.SpaceType == SpaceType.Gang_Halle)
                    {
                        if (thisFlat.SpaceType == SpaceType.Treppenhaus || otherFlat.SpaceType == SpaceType.Gang_Halle)
                        {
                            var joinedFlat = JoinFlats(thisFlat, otherFlat);

                            //add them to the removed cause we already added the joined one
                            removedFlats.Add(thisFlat);
                            removedFlats.Add(otherFlat);

                            newFlats.Add(joinedFlat);
                        }
                    }
                }

                var segmentFlats = data.current.edge.Data.Flats;

                //remove old flats
                segmentFlats.RemoveAll(flat => removedFlats.Contains(flat));

                segmentFlats.AddRange(removedFlats);

                segmentFlats.ForEach(flat => flat.UpdateFlatType(true));

                data.current.edge.Data.Flats = segmentFlats;
            }
            return graph;
        }

        /// <summary>
        /// Joins each Gang_Halle flat of a segment into a connected Gang_Halle flat of the previous
        /// segment, then of the next, and removes it from the current segment. Unlike the
        /// Lingenberg pass, no outline graph is rebuilt, and a previous segment of type Corner is
        /// tried even when it has no flats.
        /// </summary>
        static BuildingGraph<BuildingDivisionNode, BuildingEdgeData> MeregeNotCorridorsInConncetedSegments(BuildingGraph<BuildingDivisionNode, BuildingEdgeData> graph)
        {
            foreach (var (CurrentSegmentData, NextSegmentData, PreviousSegmentData) in graph.GetEdgeEnumeratorWithNeighbours2())
            {
                // circFlats is not recomputed after the previous-segment step; pieces already
                // removed are caught by the Contains checks.
                var circFlats = CurrentSegmentData.edge.Data.Flats.Where(flat => flat.SpaceType == SpaceType.Gang_Halle).ToList();
                if (circFlats.Count == 0 || CurrentSegmentData.edge.Data.Flats.Count <= 0)
                    continue;

                // A previous segment without flats is not merged with, unless it is a Corner; the
                // next segment is still merged with.
                if (PreviousSegmentData != null && (PreviousSegmentData.edge.Data.SegmentType == SegmentType.Corner || PreviousSegmentData.edge.Data.Flats.Count() != 0))
                {
                    // With circulation true no type filter is applied, so only the Where on the
                    // neighbour's flats limits partners to Gang_Halle. ToList fixes the pairs
                    // before any join.
                    foreach (var (thisFlat, otherFlat) in GetConnectedFlatsPairs(circFlats, PreviousSegmentData.edge.Data.Flats.Where(x => x.SpaceType == SpaceType.Gang_Halle), true).ToList())
                    {
                        // A piece already joined into another corridor is skipped.
                        if (!CurrentSegmentData.edge.Data.Flats.Contains(thisFlat))
                            continue;
                        //always merge to the flat in the corner since its larger
                        var otherFlatIndex = PreviousSegmentData.edge.Data.Flats.IndexOf(otherFlat);
                        // JoinFlats keeps the neighbour's flat object and grows its outline, so
                        // this assignment stores the same object.
                        PreviousSegmentData.edge.Data.Flats[otherFlatIndex] = JoinFlats(PreviousSegmentData.edge.Data.Flats[otherFlatIndex], thisFlat);

                        var thisFlatIndex = CurrentSegmentData.edge.Data.Flats.IndexOf(thisFlat);
                        if (thisFlatIndex != -1)
                            CurrentSegmentData.edge.Data.Flats.RemoveAt(thisFlatIndex);
                    }
                }

                if (NextSegmentData != null)
                {
                    if (CurrentSegmentData.startNode.Division != DivisionType.End || NextSegmentData.endNode.Division != DivisionType.End)
                    {
                        foreach (var (thisFlat, otherFlat) in GetConnectedFlatsPairs(circFlats, NextSegmentData.edge.Data.Flats.Where(x => x.SpaceType == SpaceType.Gang_Halle), true).ToList())
                        {
                            if (!CurrentSegmentData.edge.Data.Flats.Contains(thisFlat))
                                continue;
                            //always merge to the flat in the corner since its larger
                            var otherFlatIndex = NextSegmentData.edge.Data.Flats.IndexOf(otherFlat);
                            NextSegmentData.edge.Data.Flats[otherFlatIndex] = JoinFlats(NextSegmentData.edge.Data.Flats[otherFlatIndex], thisFlat);

                            var thisFlatIndex = CurrentSegmentData.edge.Data.Flats.IndexOf(thisFlat);
                            if (thisFlatIndex != -1)
                                CurrentSegmentData.edge.Data.Flats.RemoveAt(thisFlatIndex);
                        }
                    }
                }
            }
            return graph;
        }


        /// <summary>
        /// Merges flatToAdd into flat and returns flat itself; flatToAdd is left unchanged, and the
        /// caller must drop it from its list.
        /// </summary>
        static Flat JoinFlats(Flat flat, Flat flatToAdd)
        {
            double outlineOffsetDistance = .02;
            // Both outlines are grown outward by 0.02 before the union, so flats meeting only
            // along a shared edge overlap and unite into one region. The region is then offset by
            // the same distance, and Item2 of that result becomes the outline.
            var externalFlatOffset = flat.Outline.CreateExternalOffsetForClosed(outlineOffsetDistance);
            var externalFlatToAddOffset = flatToAdd.Outline.CreateExternalOffsetForClosed(outlineOffsetDistance);
            var joinedFlatPolylines = Polyline.CalculateRegionsUnion(externalFlatOffset, externalFlatToAddOffset);
            // Only the first union region is kept, so if the grown outlines do not overlap, the
            // second flat's area is missing from the result.
            Polyline joinedFlatPolyline = joinedFlatPolylines.FirstOrDefault().CreateOffsetsForClosed(outlineOffsetDistance).Item2;
            flat.Outline = joinedFlatPolyline.GetSimplified(.0001);

            // Called with false here; the merge passes call UpdateFlatType(true) on whole segments
            // afterwards.
            flat.UpdateFlatType(false);

            // When flat has no sample list, nothing is added; otherwise flatToAdd's samples and
            // normals are appended after flat's own.
            flat.Samples?.AddRange(flatToAdd.Samples);
            flat.SamplesNormals?.AddRange(flatToAdd.SamplesNormals);

            return flat;
        }

        /// <summary>
        /// Yields every ordered pair of distinct connected flats from one list, so a symmetric
        /// connection between A and B shows up as (A, B) and (B, A). With n flats AreConnected runs
        /// n*(n-1) times; for example, 4 flats give 12 tests. The whole search reruns each time the
        /// result is enumerated.
        /// </summary>
        static IEnumerable<(Flat, Flat)> GetConnectedFlatsPairs(List<Flat> flats)
        {
            var connectedFlatsParallel = flats
                .SelectMany(
                    flat => flats
                    .Where(otherFlat => flat != otherFlat && Flat.AreConnected(flat, otherFlat))
                    .Select(otherFlat => (flat, otherFlat))
                )
                .AsParallel();

            foreach (var (thisFlat, otherFlat) in connectedFlatsParallel)
                yield return (thisFlat, otherFlat);
        }
        /// <summary>
        /// Sequential, index-ordered search over one list: for 3 flats it tests (0,1), (0,2),
        /// (1,0), (1,2), (2,0), (2,1). flatsToVisit is the same list as flats. With
        /// includeCirculation false, a pair is yielded only when neither flat is Gang_Halle or
        /// Treppenhaus.
        /// </summary>
        static IEnumerable<(Flat, Flat)> GetConnectedFlatPairs(List<Flat> flats, bool includeCirculation = false)
        {
            var flatsToVisit = flats;

            for (var i = 0; i < flats.Count; i++)
            {
                for (var j = 0; j < flatsToVisit.Count; j++)
                {
                    if (j != i)
                    {
                        Flat flatSource = flats[i];
                        Flat flatToVisit = flats[j];

                        if (Flat.AreConnected(flatSource, flatToVisit))
                        {
                            if (includeCirculation)
                            {
                                if (flatSource.SpaceType == SpaceType.Gang_Halle && flatSource.SpaceType == SpaceType.Treppenhaus
                                    && flatToVisit.SpaceType == SpaceType.Gang_Halle && flatToVisit.SpaceType == SpaceType.Treppenhaus)
                                {
                                    yield return (flatSource, flatToVisit);
                                }
                            }
                            else
                            {
                                if (flatSource.SpaceType != SpaceType.Gang_Halle && flatSource.SpaceType != SpaceType.Treppenhaus &&
                                  flatToVisit.SpaceType != SpaceType.Gang_Halle && flatToVisit.SpaceType != SpaceType.Treppenhaus)
                                {
                                    yield return (flatSource, flatToVisit);
                                }
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Pairs each flat of the first sequence with each connected flat of the second, without
        /// checking that the two differ. With circulation false, Gang_Halle and Treppenhaus flats
        /// are filtered from both sides; with true, nothing is filtered, and callers narrow the
        /// sequences themselves.
        /// </summary>
        static IEnumerable<(Flat, Flat)> GetConnectedFlatsPairs(IEnumerable<Flat> flats, IEnumerable<Flat> otherFlats, bool circulation = false)
        {
            var flatsSourceToVisit = flats;
            var flatsOtherToVisit = otherFlats;

            if (!circulation)
            {
                var excludedTypes = new HashSet<SpaceType>()
                {
                        SpaceType.Gang_Halle,
                        SpaceType.Treppenhaus
                };
                // The filters are lazy, so type checks and connection tests see the lists as they
                // are when the result is enumerated; callers that edit the lists during the loop
                // call ToList first.
                flatsSourceToVisit = flats.Where(flat => !excludedTypes.Contains(flat.SpaceType));
                flatsOtherToVisit = otherFlats.Where(otherFlat => !excludedTypes.Contains(otherFlat.SpaceType));
            }



            // The parallel query is not ordered, so pairs come out in no fixed sequence.
            var connectedFlatsParallel = flatsSourceToVisit
                .SelectMany(
                    flat => flatsOtherToVisit
                    .Where(otherFlat => Flat.AreConnected(flat, otherFlat))
                    .Select(otherFlat => (flat, otherFlat))
                )
                .AsParallel();


            foreach (var (thisFlat, otherFlat) in connectedFlatsParallel)
                yield return (thisFlat, otherFlat);
        }
    }
}
