/*
 * Helpers for building-layout geometry work on building zones, parcels, rails, axes and masses,
 * which are linked into a chain through their ParentGuid values. GenerateBuildingBitmask rebuilds
 * that chain as index paths with CreateHierarchy and tests grid samples through IsSampleInBuilding
 * and the winding-number IsInPolyline. GetShrunkBoundary_MultipleTrial retries
 * GetDummyStreetOffsets, GetShrunkBoundary_NewAlgorithm and Trim over a widening band of offsets.
 * CreateDummyBuildingOutline calls FindButtSegments before and after its variable offset. Parcel
 * cleanup, axis shortening and bounding-rectangle search are standalone steps. The class holds no
 * state; every method works only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NextDesignerGeometry.Geometry;
using NextDesignerElements;
using NextDesignerMathematics.Data;
using NextDesignerGeometry.Enums;
using NextDesignerAnalysis.Daylight;
using NextDesignerAnalysis.Enums;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Geometry.Intersection;
using CallaNex.Extensions;
using CallaNex.Buildings.Kernel.Extensions;
using NextDesignerGeometry.Wrappers;
using CallaNex.Config;
using CallaNex.Config.Settings;

namespace CallaNex.Solvers
{
    public static class Prototypes
    {
        /// <summary>
        /// Builds a rough building footprint around an axis. Each segment of the butt-offset clone
        /// is pushed out by its own distance, and the two end segments that meet the axis end
        /// points stay at zero. The segments of the result that touch the axis ends are returned as
        /// startButt and endButt. Throws InvalidOperationException when either end segment cannot
        /// be found on the clone or on the outline.
        /// </summary>
        public static Polyline CreateDummyBuildingOutline(Polyline axis, BuildingSettings buildingSettings, NextDesignerAnalysis.Daylight.DaylightCustom daylightRequirements,
            out Line startButt, out Line endButt)
        {
            Polyline outline = null;
            startButt = null;
            endButt = null;

            // The axis is simplified first so that its end points match the ones FindButtSegments
            // looks for on the simplified clone.
            axis = axis.GetSimplified();
            var buttOffset = 0.1;

            var clone = axis.CreateButtOffset(buttOffset);
            clone = clone.GetSimplified();

            // The indices found here refer to the segments of the simplified clone, so the clone
            // must not change between this call and the loop below.
            FindButtSegments(clone, axis, out Line clonesStartButt, out int startButtIndex, out Line clonesEndButt, out int endButtIndex);

            var variableOffsets = new List<double>();
            var lines = clone.GetSegments();

            for (var i = 0; i < lines.Count; i++)
            {
                if (i == startButtIndex || i == endButtIndex)
                {
                    // End segments get no offset, so the outline keeps the clone's end caps where
                    // the axis starts and ends.
                    variableOffsets.Add(0.0d);
                }
                else if (daylightRequirements.DoesContain(lines[i], out NextDesignerGeometry.Wrappers.DirectionRange2D range))
                {
                    // Segments whose direction falls inside the daylight requirement get half of
                    // the north-south depth, less the butt offset. For example, BuildingDepthNS 12
                    // gives 12 / 2 - 0.1 = 5.9.
                    variableOffsets.Add(buildingSettings.BuildingDepthNS / 2.0 - buttOffset);
                }
                else
                {
                    // All other segments use the east-west depth. For example, BuildingDepthEW 14
                    // gives 14 / 2 - 0.1 = 6.9.
                    variableOffsets.Add(buildingSettings.BuildingDepthEW / 2.0 - buttOffset);
                }
            }

            // The offset array holds one entry per clone segment, in segment order, so its length
            // and order must match GetSegments on the same polyline.
            outline = clone.VariableOffset(variableOffsets.ToArray(), false);
            var clonesJson = clone.ToJson();
            var outlineJson = outline.ToJson();

            // The butt segments are searched again on the final outline because the offset makes
            // new segments; only the lines are returned, not their indices.
            FindButtSegments(outline, axis, out startButt, out int startIndex, out endButt, out int endIndex);

            return outline;
        }

        /// <summary>
        /// Re-derives the ParentGuid of every zone, parcel, rail and axis in the solution. It wraps
        /// them all as Polyline2DHierarchyElement, passes the combined list to UpdateParentGuids,
        /// and then copies each element's ParentGuid back by matching Guid. Rails and axes are
        /// replaced with new objects that carry the new parent; zones, lines and parcels are
        /// changed in place. The same solution instance is returned.
        /// </summary>
        public static Solution TryGeometricallyReplaceParentGuids(this Solution solution)
        {
            var polyline2DHierarchyElements = new List<Polyline2DHierarchyElement>();


            if (solution.Input.InputModel.CheckZones != null)
                polyline2DHierarchyElements.AddRange(solution.Input.InputModel.CheckZones.Select(x => x.ToPolyline2DHierarchyElement()));
            if (solution.Input.InputModel.BuildingZones != null)
                polyline2DHierarchyElements.AddRange(solution.Input.InputModel.BuildingZones.Select(x => x.ToPolyline2DHierarchyElement()));
            if (solution.Input.InputModel.BuildingLines != null)
                polyline2DHierarchyElements.AddRange(solution.Input.InputModel.BuildingLines.Select(x => x.ToPolyline2DHierarchyElement()));
            if (solution.PhysicalModel.Parcels != null)
                polyline2DHierarchyElements.AddRange(solution.PhysicalModel.Parcels.Select(x => new Polyline2DHierarchyElement(x.Boundary, x.Guid, x.ParentGuid)));
            if (solution.PhysicalModel.BuildingRails != null)
                polyline2DHierarchyElements.AddRange(solution.PhysicalModel.BuildingRails.Select(x => new Polyline2DHierarchyElement(x.Shape, x.Guid, x.ParentGuid)));
            // Axes without a parent are first attached to a rail whose shape matches theirs within
            // tolerance.
            if (solution.PhysicalModel.BuildingAxes != null)
            {
                // Just to be sure
                List<BuildingAxis> temp = new List<BuildingAxis>();
                foreach (var axis in solution.PhysicalModel.BuildingAxes)
                {
                    // An unparented axis that matches no rail is not added to temp, so it is
                    // dropped from BuildingAxes. One that matches several rails is added once for
                    // each rail, with the same Guid each time.
                    if (axis.ParentGuid == Guid.Empty)
                    {
                        foreach (var rail in solution.PhysicalModel.BuildingRails)
                        {
                            if (axis.Shape.ToleranceEquals(rail.Shape))
                            {
                                temp.Add(new BuildingAxis(axis.Shape, axis.Guid, rail.Guid));
                            }
                        }
                    }
                    else
                    {
                        temp.Add(axis);
                    }
                }

                // The repaired axis list replaces the original before it is wrapped, so the
                // hierarchy list sees only the repaired axes.
                solution.PhysicalModel.BuildingAxes = temp;

                polyline2DHierarchyElements.AddRange(solution.PhysicalModel.BuildingAxes.Select(x => new Polyline2DHierarchyElement(x.Shape, x.Guid, x.ParentGuid)));
            }

            // Every collection above was added to the combined list, so the lookups below find
            // each Guid unless UpdateParentGuids drops an element; First throws
            // InvalidOperationException if one is missing.
            Polyline2DHierarchyElement.UpdateParentGuids(polyline2DHierarchyElements);

            if (solution.Input.InputModel.CheckZones != null)
                foreach (var checkZone in solution.Input.InputModel.CheckZones)
                {
                    // When several elements share a Guid, as duplicated axes do, First returns the
                    // earliest entry in the combined list.
                    var p2dhe = polyline2DHierarchyElements.First(x => x.Guid == checkZone.Guid);
                    checkZone.ParentGuid = p2dhe.ParentGuid;
                }
            if (solution.Input.InputModel.BuildingZones != null)
                foreach (var buildingZone in solution.Input.InputModel.BuildingZones)
                {
                    var p2dhe = polyline2DHierarchyElements.First(x => x.Guid == buildingZone.Guid);
                    buildingZone.ParentGuid = p2dhe.ParentGuid;
                }
            if (solution.Input.InputModel.BuildingLines != null)
                foreach (var buildingLine in solution.Input.InputModel.BuildingLines)
                {
                    var p2dhe = polyline2DHierarchyElements.First(x => x.Guid == buildingLine.Guid);
                    buildingLine.ParentGuid = p2dhe.ParentGuid;
                }
            if (solution.PhysicalModel.Parcels != null)
                foreach (var parcel in solution.PhysicalModel.Parcels)
                {
                    var p2dhe = polyline2DHierarchyElements.First(x => x.Guid == parcel.Guid);
                    parcel.ParentGuid = p2dhe.ParentGuid;
                }
            if (solution.PhysicalModel.BuildingRails != null)
            {
                var list = new List<BuildingRail>();
                foreach (var rail in solution.PhysicalModel.BuildingRails)
                {
                    var p2dhe = polyline2DHierarchyElements.First(x => x.Guid == rail.Guid);
                    list.Add(new BuildingRail(rail.Shape, rail.Guid, p2dhe.ParentGuid));
                }
                solution.PhysicalModel.BuildingRails = list;
            }
            if (solution.PhysicalModel.BuildingAxes != null)
            {
                var list = new List<BuildingAxis>();
                foreach (var axis in solution.PhysicalModel.BuildingAxes)
                {
                    var p2dhe = polyline2DHierarchyElements.First(x => x.Guid == axis.Guid);
                    list.Add(new BuildingAxis(axis.Shape, axis.Guid, p2dhe.ParentGuid));
                }
                solution.PhysicalModel.BuildingAxes = list;
            }

            return solution;
        }


        /// <summary>
        /// Samples a regular grid over the combined extent of all building zone boundaries and
        /// marks each sample that falls inside a building mass. The mass must be reached through
        /// its parcel and zone chain. The results array and the samples list share one index, so
        /// results[i] describes samples[i].
        /// </summary>
        public static bool[] GenerateBuildingBitmask(Solution solution, double sampleSpacing, out List<Point> samples)
        {
            // Spacing is clamped to at least 0.1 so that a zero or negative value cannot produce
            // an endless or huge grid.
            if (sampleSpacing < 0.1)
            {
                sampleSpacing = 0.1;
            }

            var boundaries = solution.Input.InputModel.BuildingZones.Select(zone => zone.Boundary).ToList();
            var masses = solution.PhysicalModel.BuildingMasses.Select(x => x.BottomOutline).ToList();

            var intervals = new List<Interval3D>();
            for (int i = 0; i < boundaries.Count; i++)
            {
                intervals.Add(boundaries[i].ToInterval3D());
            }

            // Connect merges the per-zone intervals into one extent; the grid covers that extent,
            // so samples outside every zone are tested too and come out false.
            var big = Interval3D.Connect(intervals);
            samples = NextDesignerGeometry.Extensions.Extensions.ToPoints(big.ToXY().ToDumbGridMap2D(sampleSpacing, sampleSpacing).ToValueMap2D());
            var results = new bool[samples.Count];

            // The zone, parcel and mass tree is built once and reused for every sample.
            var hierarchy = CreateHierarchy(solution);

            for (int i = 0; i < results.Length; i++)
            {
                results[i] = IsSampleInBuilding(samples[i], hierarchy);
            }

            return results;
        }

        /// <summary>
        /// Descends the tree: only the first zone that contains the sample is searched, and inside
        /// it only the first parcel that contains it. The result is true as soon as any mass of
        /// that parcel contains the point. When zones or parcels overlap, later ones are never
        /// tried. For example, with zones A and B both containing the point, only A's parcels are
        /// examined.
        /// </summary>
        private static bool IsSampleInBuilding(Point sample, List<(Polyline boundary, List<(Polyline parcel, List<Polyline> masses)>)> hierarchy)
        {
            bool hasIn1 = false;
            bool hasIn2 = false;
            foreach (var elem in hierarchy)
            {
                if (IsInPolyline(sample, elem.boundary))
                {
                    hasIn1 = true;

                    foreach (var e in elem.Item2)
                    {
                        if (IsInPolyline(sample, e.parcel))
                        {
                            hasIn2 = true;
                            foreach (var m in e.masses)
                            {
                                if (IsInPolyline(sample, m))
                                {
                                    return true;
                                }
                            }
                        }

                        // Once a parcel contained the point and none of its masses did, the other
                        // parcels of this zone are skipped.
                        if (hasIn2)
                        {
                            break;
                        }
                    }
                }

                // The same early exit applies at zone level: a zone that contained the point ends
                // the search, and the method falls through to false.
                if (hasIn1)
                {
                    break;
                }
            }


            return false;
        }

        /// <summary>
        /// Turns the ParentGuid links into index chains: zone [z], parcel [z,p], rail [z,p,r], axis
        /// [z,p,r,a] and mass [z,p,r,a,m]. Any element whose parent is missing at an earlier level
        /// is dropped. The chains are then folded into a tree of zones, their parcels and their
        /// masses, with rails and axes skipped. The tree is then converted to a list of boundary
        /// polylines. For example, mass chain [0,2,1,3,4] places mass 4 under parcel 2 of zone 0.
        /// </summary>
        private static List<(Polyline boundary, List<(Polyline parcel, List<Polyline> masses)>)> CreateHierarchy(Solution solution)
        {
            var rtab = new List<(Polyline boundary, List<(Polyline parcel, List<Polyline> masses)>)>();


            var buildingZones = new List<Hierarchy>();

            for (int i = 0; i < solution.Input.InputModel.BuildingZones.Count; i++)
            {
                // Zone chains are created in collection order, so the position of a zone in h
                // below equals its index.
                buildingZones.Add(new Hierarchy(i));
            }
            var parcels = new List<Hierarchy>();
            for (int i = 0; i < solution.PhysicalModel.Parcels.Count; i++)
            {
                for (int z = 0; z < solution.Input.InputModel.BuildingZones.Count; z++)
                {
                    // Each parcel is attached to the first zone whose Guid equals its ParentGuid;
                    // a parcel with no such zone gets no chain.
                    if (solution.Input.InputModel.BuildingZones[z].Guid == solution.PhysicalModel.Parcels[i].ParentGuid)
                    {
                        parcels.Add(new Hierarchy(buildingZones[z], i));
                        break;
                    }
                }
            }
            var rails = new List<Hierarchy>();
            for (int i = 0; i < solution.PhysicalModel.BuildingRails.Count; i++)
            {
                for (int z = 0; z < solution.PhysicalModel.Parcels.Count; z++)
                {
                    if (solution.PhysicalModel.Parcels[z].Guid == solution.PhysicalModel.BuildingRails[i].ParentGuid)
                    {
                        // The parcel chain is looked up by its parcel index, because parcels
                        // skipped above leave the list shorter than the parcel collection.
                        var parentChain = parcels.FirstOrDefault(p => p.Last == z);
                        if (parentChain != null)
                        {
                            rails.Add(new Hierarchy(parentChain, i));
                        }
                        break;
                    }
                }
            }

            var axis = new List<Hierarchy>();
            for (int i = 0; i < solution.PhysicalModel.BuildingAxes.Count; i++)
            {
                for (int z = 0; z < solution.PhysicalModel.BuildingRails.Count; z++)
                {
                    if (solution.PhysicalModel.BuildingRails[z].Guid == solution.PhysicalModel.BuildingAxes[i].ParentGuid)
                    {
                        // As with rails, the rail chain is found by rail index because unmatched
                        // rails are absent from the rails list.
                        var parentChain = rails.FirstOrDefault(r => r.Last == z);
                        if (parentChain != null)
                        {
                            axis.Add(new Hierarchy(parentChain, i));
                        }
                        break;
                    }
                }
            }

            var masses = new List<Hierarchy>();
            for (int i = 0; i < solution.PhysicalModel.BuildingMasses.Count; i++)
            {
                for (int z = 0; z < solution.PhysicalModel.BuildingAxes.Count; z++)
                {
                    if (solution.PhysicalModel.BuildingAxes[z].Guid == solution.PhysicalModel.BuildingMasses[i].ParentGuid)
                    {
                        // A mass is kept only when its whole ancestry, from axis back to zone,
                        // resolved.
                        var parentChain = axis.FirstOrDefault(a => a.Last == z);
                        if (parentChain != null)
                        {
                            masses.Add(new Hierarchy(parentChain, i));
                        }
                        break;
                    }
                }
            }

            // Hierarchy
            var h = new List<HierarchyElement>();
            foreach (var buildingZone in buildingZones)
            {
                // The zone index is the element's ID, and because zones are added in order the
                // tree's root list can be indexed by zone index.
                h.Add(new HierarchyElement(buildingZone[0]));
            }
            foreach (var parcel in parcels)
            {
                // parcel[0] is the zone index and parcel[1] the parcel index.
                h[parcel[0]].Children.Add(new HierarchyElement(parcel[1]));
            }
            foreach (var mass in masses)
            {
                var f = mass[0];
                var element = h[f];
                var parcelIndex = mass[1];
                // The indexer finds the parcel child by ID, not by position, and throws if that
                // parcel was never added under the zone.
                element[parcelIndex].Children.Add(new HierarchyElement(mass.Last));
            }


            foreach (var h1 in h)
            {
                // IDs are collection indices, so the boundaries are read back straight from the
                // solution's lists.
                var boundary = solution.Input.InputModel.BuildingZones[h1.ID].Boundary;
                var list2 = new List<(Polyline parcel, List<Polyline> masses)>();
                foreach (var h2 in h1.Children)
                {
                    var parcel = solution.PhysicalModel.Parcels[h2.ID].Boundary;
                    var massOutlines = new List<Polyline>();
                    foreach (var h3 in h2.Children)
                    {
                        var mass = solution.PhysicalModel.BuildingMasses[h3.ID].BottomOutline;
                        massOutlines.Add(mass);
                    }
                    list2.Add((parcel, massOutlines));
                }
                rtab.Add((boundary, list2));
            }

            return rtab;
        }

        /// <summary>
        /// Returns the pieces of the line that lie inside the closed polyline. The line is cut at
        /// every crossing, using the parameters on the line (ParameterB), and each piece is then
        /// tested by its midpoint. With no crossings the whole line is tested as one piece. The
        /// quick test uses the winding-number IsInPolyline; the default uses WhereIsOn and keeps
        /// only pieces whose midpoint is strictly Inside, so a piece running along the edge is
        /// dropped.
        /// </summary>
        public static List<Line> TrimToInside(Line line, Polyline polyline, bool useQuickInclusionTest = false)
        {
            var params_ = new List<double>();
            var segs = new List<Line>();

            if (TryIntersect.PolylineLine(polyline, line, out List<CurveIntersectionRecord> intersectionRecords))
            {
                params_.AddRange(intersectionRecords.Select(x => x.ParameterB));
            }

            if (params_.Count < 1)
            {
                segs.Add(line);
            }
            else
            {
                segs.AddRange(line.Shatter(params_));
            }

            var rtab = new List<Line>();

            if (useQuickInclusionTest)
            {
                foreach (var s in segs)
                {
                    if (IsInPolyline(s.GetMiddlePoint(), polyline))
                    {
                        rtab.Add(s);
                    }
                }
            }
            else
            {
                foreach (var s in segs)
                {
                    if (s.GetMiddlePoint().WhereIsOn(polyline) == WherePointOnPolyline.Inside)
                    {
                        rtab.Add(s);
                    }
                }
            }

            return rtab;
        }

        /// <summary>
        /// Complement of TrimToInside: the same cut at crossings, but it keeps pieces whose
        /// midpoint is not inside. With the default test, a piece lying on the boundary counts as
        /// outside and is kept.
        /// </summary>
        public static List<Line> TrimToOutside(this Line line, Polyline polyline, bool useQuickInclusionTest = false)
        {
            var params_ = new List<double>();
            var segs = new List<Line>();

            if (TryIntersect.PolylineLine(polyline, line, out List<CurveIntersectionRecord> intersectionRecords))
            {
                params_.AddRange(intersectionRecords.Select(x => x.ParameterB));
            }

            if (params_.Count < 1)
            {
                segs.Add(line);

            }
            else
            {
                segs.AddRange(line.Shatter(params_));
            }

            var rtab = new List<Line>();

            if (useQuickInclusionTest)
            {
                foreach (var s in segs)
                {
                    if (!IsInPolyline(s.GetMiddlePoint(), polyline))
                    {
                        rtab.Add(s);
                    }
                }
            }
            else
            {
                foreach (var s in segs)
                {
                    if (s.GetMiddlePoint().WhereIsOn(polyline) != WherePointOnPolyline.Inside)
                    {
                        rtab.Add(s);
                    }
                }
            }

            return rtab;
        }
        /// <summary>
        /// Winding-number test for many points against one polygon. The edge loop stops one short
        /// of the last point, so the polyline must repeat its first point at the end to close it. A
        /// nonzero winding number means inside, so the polygon's orientation does not change the
        /// answer.
        /// </summary>
        public static bool[] IsInPolyline(Point[] testPoints, Polyline closedPolyline)
        {
            bool[] rtab = new bool[testPoints.Length];

            for (int i = 0; i < testPoints.Length; i++)
            {
                int wn = 0;
                for (int z = 0; z < closedPolyline.Points.Count - 1; z++)
                {
                    // The half-open test (start Y <= point Y < end Y, or the reverse) counts a
                    // vertex at the point's height only once across the two edges that share it.
                    if (closedPolyline.Points[z].Y <= testPoints[i].Y)
                    {
                        if (closedPolyline.Points[z + 1].Y > testPoints[i].Y)
                        {
                            if (LineSide(closedPolyline.Points[z], closedPolyline.Points[z + 1], testPoints[i]) > 0.0)
                            {
                                wn++;
                            }
                        }
                    }
                    else
                    {
                        if (closedPolyline.Points[z + 1].Y <= testPoints[i].Y)
                        {
                            if (LineSide(closedPolyline.Points[z], closedPolyline.Points[z + 1], testPoints[i]) < 0.0)
                            {
                                wn--;
                            }
                        }
                    }
                }
                // The sign of wn depends on orientation; only zero versus nonzero is used.
                rtab[i] = wn != 0;
            }

            return rtab;
        }
        /// <summary>
        /// Single-point version of the same winding-number test. For the square
        /// (0,0),(1,0),(1,1),(0,1),(0,0) and the point (0.5,0.5), only the left edge counts: wn =
        /// -1, so the point is inside. For the point (1.5,0.5), the right edge adds +1 and the left
        /// edge adds -1, giving 0, so the point is outside.
        /// </summary>
        public static bool IsInPolyline(this Point testPt, Polyline closedPolyline)
        {
            int wn = 0;
            for (int z = 0; z < closedPolyline.Points.Count - 1; z++)
            {
                if (closedPolyline.Points[z].Y <= testPt.Y)
                {
                    if (closedPolyline.Points[z + 1].Y > testPt.Y)
                    {
                        if (LineSide(closedPolyline.Points[z], closedPolyline.Points[z + 1], testPt) > 0.0)
                        {
                            wn++;
                        }
                    }
                }
                else
                {
                    if (closedPolyline.Points[z + 1].Y <= testPt.Y)
                    {
                        if (LineSide(closedPolyline.Points[z], closedPolyline.Points[z + 1], testPt) < 0.0)
                        {
                            wn--;
                        }
                    }
                }
            }

            return wn != 0;
        }
        /// <summary>
        /// The cross product of (q - p) and (testPt - p). Its sign tells on which side of the edge
        /// through p and q the point lies, and zero means collinear.
        /// </summary>
        private static double LineSide(Point q, Point p, Point testPt)
        {
            return (q.X - p.X) * (testPt.Y - p.Y) - (q.Y - p.Y) * (testPt.X - p.X);
        }

        /// <summary>
        /// Maps any integer into [0, capacity). For example, -1 with capacity 5 gives -1 % 5 = -1,
        /// then 5 + -1 = 4; 7 gives 2. C# keeps the dividend's sign in %, hence the correction for
        /// negative values. A capacity of zero throws DivideByZeroException.
        /// </summary>
        public static int WrappedIndex(int index, int capacity)
        {
            var rtab = index % capacity;

            if (rtab < 0) return capacity + rtab;

            return rtab;
        }
        /// <summary>
        /// Builds a closed square-ended region around an axis, reaching half the building depth
        /// plus the street width on each side. For example, depth 12 and street 8 give 12 / 2 + 8 =
        /// 14. Throws when the offset fails or is not closed, and returns the region oriented
        /// counterclockwise.
        /// </summary>
        public static Polyline CreateExcludedZoneAroundAxis(Polyline buildingAxis, double approximateBuildingDepth,
            double streetWidth)
        {
            var excludedAreaAroundAxis = (Polyline)null;
            double offset = approximateBuildingDepth / 2 + streetWidth;

            excludedAreaAroundAxis = buildingAxis.CreateSquareOffset(offset);

            if (excludedAreaAroundAxis == null)
            {
                throw new InvalidOperationException("Failed to create an excluded zone around a predefined axis");
            }

            if (!excludedAreaAroundAxis.IsClosed())
            {
                throw new InvalidOperationException("Failed to create an excluded zone around a predefined axis");
            }

            if (!excludedAreaAroundAxis.IsCounterClockwiseFromTop())
            {
                excludedAreaAroundAxis.Reverse();
            }

            return excludedAreaAroundAxis;
        }
        /// <summary>
        /// Removes parts of the polygon that are too thin to survive an inward offset of
        /// maximumOffset. It shrinks by that amount, grows each remaining piece back by the same
        /// amount, unions the pieces, and intersects them with the original. Parts narrower than
        /// twice the offset vanish in the shrink and do not return. The final intersection keeps
        /// growth at corners from reaching beyond the original outline.
        /// </summary>
        private static List<Polyline> GetSimplifiedBeforeVariableOffset(Polyline polyline, double maximumOffset)
        {
            // Taking the absolute value makes the sign of the argument irrelevant: the first
            // offset is always inward.
            maximumOffset = Math.Abs(maximumOffset);

            var intermediate1 = CallaNex.Extensions.Geometry.OffsetWithClipper(polyline.GetSimplified(), -1 * maximumOffset);
            intermediate1 = intermediate1.SelectMany((x) =>
            {
                var intermediate2 = CallaNex.Extensions.Geometry.OffsetWithClipper(x, maximumOffset);

                return intermediate2;
            }).ToList();

            intermediate1 = Polyline.CalculateRegionsUnion(intermediate1);

            var final = intermediate1.SelectMany((x) =>
            {
                return Polyline.CalculateRegionsIntersection(x, polyline);
            });

            return final.ToList();
        }
        /// <summary>
        /// Applies the thinning to a parcel boundary. Each resulting piece becomes a new parcel
        /// with a fresh Guid and the original parent.
        /// </summary>
        public static List<Parcel> GetSimplifiedBeforeVariableOffset(this Parcel parcel, double maximumOffset)
        {
            var list = GetSimplifiedBeforeVariableOffset(parcel.Boundary, maximumOffset);

            var parentGuid = parcel.ParentGuid;

            return list.Select(x => new Parcel(x, Guid.NewGuid(), parentGuid)).ToList();
        }
        /// <summary>
        /// Absorbs parcels smaller than minArea into large neighbours. Null entries are skipped.
        /// Each pass gives every small parcel to the large parcel with which it shares the longest
        /// edge overlap, and merges them. Passes repeat while at least one merge succeeds, because
        /// a grown large parcel may now touch small parcels that had no large neighbour before.
        /// Small parcels that never merge are appended unchanged, and every result is simplified. A
        /// merged large parcel keeps its own Guid and parent.
        /// </summary>
        public static List<Parcel> CleanAndMergeParcels(List<Parcel> parcels, double minArea)
        {
            // Separate parcels by minArea
            var lowers = new List<Parcel>();
            var notLowers = new List<Parcel>();
            for (int i = 0; i < parcels.Count; i++)
            {
                if (parcels[i] != null)
                {
                    if (parcels[i].GetAreaOnXY() < minArea)
                    {
                        lowers.Add(parcels[i]);
                    }
                    else
                    {
                        notLowers.Add(parcels[i]);
                    }
                }
            }
            // Generously merge
            int d;
            do
            {
                var closeness = new List<int>[notLowers.Count];
                for (int i = 0; i < closeness.Length; i++)
                {
                    closeness[i] = new List<int>();
                }

                d = 0;
                bool[] deleted = new bool[lowers.Count];
                for (int j = 0; j < lowers.Count; j++)
                {
                    // maxOverlap starts at zero, so a small parcel is assigned only when a
                    // neighbour's overlap is strictly positive.
                    int mostIndex = -1;
                    double maxOverlap = 0;
                    for (int i = 0; i < notLowers.Count; i++)
                    {
                        if (lowers[j].IsAdjacentTo(notLowers[i], out double overlap) && overlap > maxOverlap)
                        {
                            mostIndex = i;
                            maxOverlap = overlap;
                        }
                    }

                    if (mostIndex != -1)
                    {
                        closeness[mostIndex].Add(j);
                    }
                }
                for (int j = 0; j < notLowers.Count; j++)
                {
                    if (closeness[j].Count != 0)
                    {
                        foreach (var s in closeness[j])
                        {
                            // Growing by 0.0002 and shrinking by 0.00018 leaves the small parcel
                            // 0.00002 larger. This makes it overlap its neighbour slightly, so the
                            // union fuses them into one region instead of two touching ones.
                            var scb = CallaNex.Extensions.Geometry.OffsetWithClipper(lowers[s].Boundary, 0.0002);

                            scb = CallaNex.Extensions.Geometry.OffsetWithClipper(scb[0], -0.00018);

                            var p = notLowers[j];
                            // Only the first region of the union is kept.
                            var pb = Polyline.CalculateRegionsUnion(p.Boundary, scb[0])[0];
                            pb = pb.GetSimplified();

                            // A merge that yields an invalid polygon is not applied; the small
                            // parcel then stays in lowers for the next pass.
                            if (pb.IsValid2DPolygon())
                            {
                                notLowers[j] = new Parcel(pb, p.Guid, p.ParentGuid);
                                deleted[s] = true;
                                d++;
                            }
                        }
                    }
                }

                var np = new List<Parcel>();
                for (int i = 0; i < deleted.Length; i++)
                {
                    if (!deleted[i])
                    {
                        np.Add(lowers[i]);
                    }
                }

                // lowers now holds only the parcels still unmerged. The pass count d controls the
                // loop, so a pass with no merges ends it.
                lowers = np;
            }
            while (d > 0);

            notLowers.AddRange(lowers);

            for (int i = 0; i < notLowers.Count; i++)
            {
                notLowers[i] = new Parcel(notLowers[i].Boundary.GetSimplified(), notLowers[i].Guid,
                    notLowers[i].ParentGuid);
            }

            return notLowers;
        }

        /// <summary>
        /// Merges parcels below minArea in two phases, using MergeBoundary. First, small parcels,
        /// taken largest first, pair with the adjacent small parcel that shares the longest
        /// overlap. Then the smallest remaining small parcel is merged, repeatedly, with its
        /// longest-overlap neighbour of any size. The input list is copied, so the caller's list is
        /// not changed.
        /// </summary>
        public static List<Parcel> CleanAndMergeParcelsV2(List<Parcel> parcels, double minArea)
        {
            var result = new List<Parcel>(parcels);

            bool hasChanged;

            // 1 Try to merge minor parcels
            var smallParcels = result.Where(p => p.GetAreaOnXY() < minArea).OrderByDescending(p => p.GetAreaOnXY()).ToList();

            for (int i = 0; i < smallParcels.Count; i++)
            {
                // Because parcels merge
                if (result.Contains(smallParcels[i]))
                {
                    var currentParcel = smallParcels[i];
                    var adjacentParcels = result.Where(p => p != currentParcel && p.GetAreaOnXY() < minArea && currentParcel.IsAdjacentTo(p, out var overlap)).ToList();

                    Parcel bestParcel = null;
                    // Starting at MinValue means any adjacent small parcel is accepted, even one
                    // whose measured overlap is zero.
                    double bestOverlap = double.MinValue;
                    foreach (var adjacent in adjacentParcels)
                    {
                        double overlap = 0;
                        currentParcel.IsAdjacentTo(adjacent, out overlap);


                        double score = overlap;
                        if (score > bestOverlap)
                        {
                            bestOverlap = score;
                            bestParcel = adjacent;
                        }
                    }

                    if (bestParcel != null)
                    {
                        var mergedParcel = Extensions.Elements.MergeBoundary(currentParcel, bestParcel);
                        result.Remove(currentParcel);
                        result.Remove(bestParcel);
                        // The merged parcel is not in smallParcels, so it is not revisited in this
                        // phase.
                        result.Add(mergedParcel);
                    }
                }


            }

            do
            {


                // Sorted ascending, so each round merges the smallest remaining small parcel
                // first.
                var lowWindowCountParcels = result.Where(p => p.GetAreaOnXY() < minArea)
                    .OrderBy(p => p.GetAreaOnXY()).ToList();

                hasChanged = false;

                // The loop ends once nothing is under minArea.
                if (lowWindowCountParcels.Count == 0) break;

                var parcelToMerge = lowWindowCountParcels[0];
                // Find adjacent parcels that need merging
                var adjacentParcelsV2 = result.Where(p => p != parcelToMerge && parcelToMerge.IsAdjacentTo(p, out var overlap)).ToList();

                // Inside a do-while, continue jumps to the while test; hasChanged is still false
                // there, so the loop ends and any other small parcels are left as they are.
                if (adjacentParcelsV2.Count == 0) continue;

                Parcel bestParcelV2 = null;

                double bestOverlapV2 = double.MinValue;

                foreach (var adjacent in adjacentParcelsV2)
                {
                    double overlap;
                    parcelToMerge.IsAdjacentTo(adjacent, out overlap);

                    double score = overlap;

                    if (score > bestOverlapV2)
                    {
                        bestOverlapV2 = score;

                        bestParcelV2 = adjacent;
                    }
                }

                if (bestParcelV2 != null)
                {
                    var mergedParcel = Extensions.Elements.MergeBoundary(parcelToMerge, bestParcelV2);

                    result.Remove(parcelToMerge);

                    result.Remove(bestParcelV2);

                    result.Add(mergedParcel);

                    hasChanged = true;
                }

            } while (hasChanged);

            return result;
        }


        /// <summary>
        /// Splits a simplified rail at its corners and discards the chunks shorter than
        /// minimumSegmentLength. The survivors are rejoined with JoinPolylines, and each joined
        /// polyline becomes a new rail. Each new rail gets a fresh Guid and keeps the original
        /// building position and parent. The result may hold several rails or none.
        /// </summary>
        public static List<BuildingRail> RemoveShortRailSegments(BuildingRail rail, double linearAngleTolerance,
            double minimumSegmentLength)
        {
            var rtab = new List<BuildingRail>();
            var polylines = rail.Shape.GetSimplified().SplitByAngleBetweenSegments(Math.PI - linearAngleTolerance, true)
                .Where(ch => ch.GetLength() >= minimumSegmentLength).ToList();

            foreach (var polyline in Polyline.JoinPolylines(polylines))
            {
                var newRail = new BuildingRail(polyline, rail.BuildingPosition, Guid.NewGuid(), rail.ParentGuid);
                rtab.Add(newRail);
            }

            return rtab;
        }
        /// <summary>
        /// Groups rails by their ParentGuid, then maps each group onto the parcel with that Guid;
        /// the first match wins. Parcels without rails do not appear in the result. A rail whose
        /// parent is not in parcels throws ArgumentException.
        /// </summary>
        public static Dictionary<Parcel, List<BuildingRail>> GroupRailsByParentParcel(List<Parcel> parcels,
            List<BuildingRail> rails)
        {
            var dictionary1 = new Dictionary<Guid, List<BuildingRail>>();
            foreach (var rail in rails)
            {
                if (dictionary1.ContainsKey(rail.ParentGuid))
                {
                    dictionary1[rail.ParentGuid].Add(rail);
                }
                else
                {
                    dictionary1.Add(rail.ParentGuid, new List<BuildingRail> { rail });
                }
            }

            var rtab = new Dictionary<Parcel, List<BuildingRail>>();

            foreach (var entry in dictionary1)
            {
                var key = entry.Key;

                Parcel p = null;

                for (int i = 0; i < parcels.Count; i++)
                {
                    if (parcels[i].Guid == key)
                    {
                        p = parcels[i];
                        break;
                    }
                }

                if (p == null)
                {
                    throw new ArgumentException("Parent Parcel couldn't be found by guid in GroupRailsByParentParcel(). Possible problems with hierarchy.", nameof(parcels));
                }

                rtab.Add(p, entry.Value);
            }


            return rtab;
        }

        /// <summary>
        /// Keeps the parts of a building axis that stay at least half the building depth inside the
        /// boundary. The boundary is turned counterclockwise and inset by depth / 2 with a Clipper
        /// miter offset; for example, depth 12 insets it by 6. The inset may split into several
        /// allowed zones, which are also returned for debugging. The axis is cut wherever it
        /// crosses a zone edge, and a piece survives if its midpoint lies inside some zone. The
        /// surviving pieces are then joined.
        /// </summary>
        public static List<Polyline> RemoveIntersectionsWithBoundary(Polyline buildingAxis, Polyline boundary,
            double approximateBuildingDepth, out List<Polyline> allowedZonesDebug)
        {
            if (!boundary.IsCounterClockwiseFromTop())
            {
                boundary.Reverse();
            }

            // With the boundary counterclockwise, a negative delta shrinks the region.
            var allowedZones = ClipperConverter.GetSafePolylinesFromPolyTree(ClipperConverter.CreateClipperPolyTree(boundary.Points, (-1 * approximateBuildingDepth / 2), ClipperLib.EndType.etClosedPolygon, ClipperLib.JoinType.jtMiter));
            allowedZonesDebug = allowedZones;

            var intersectParams = new List<double>();

            foreach (var z in allowedZones)
            {
                if (TryIntersect.PolylinePolyline(buildingAxis, z, out var records))
                {
                    // ParameterA is the parameter on the axis, the first argument, which is what
                    // Shatter needs.
                    intersectParams.AddRange(records.Select(x => x.ParameterA));

                }
            }

            if (intersectParams.Count < 1)
            {
                // Contained by at least one
                if (allowedZones.Any(z => buildingAxis.GetPointAtNormalizedLength(0.5).WhereIsOn(z) != WherePointOnPolyline.Outside))
                {
                    return new List<Polyline> { buildingAxis };
                }

                return new List<Polyline>();
            }
            else
            {
                var shatterd = buildingAxis.Shatter(intersectParams);
                var rtab1 = new List<Polyline>();

                foreach (var s in shatterd)
                {
                    bool contained = false;
                    foreach (var z in allowedZones)
                    {
                        if (s.GetPointAtNormalizedLength(0.5).WhereIsOn(z) == WherePointOnPolyline.Inside)
                        {
                            contained = true;
                            break;
                        }
                    }

                    if (contained)
                    {
                        rtab1.Add(s);
                    }
                }

                rtab1 = Polyline.JoinPolylines(rtab1);

                return rtab1;
            }
        }

        /// <summary>
        /// Trims an axis to roughly the maximum length plus a 0.01 margin, taking length off both
        /// ends in proportion to the lengths of its first and last segments. For example, length
        /// 100 and maximum 80 give 20.01 to remove; with first segment 30 and last 10, 15.0075
        /// comes off the start and 5.0025 off the end. The cut is capped at half the axis length.
        /// The Guid and parent are kept.
        /// </summary>
        public static BuildingAxis ShortenBuildingAxis(BuildingAxis axis, double maximumAxisLength)
        {
            var axisOffset = 0.01;
            var originalLength = axis.GetLength();
            var needsToBeReduced = axisOffset + originalLength - maximumAxisLength;

            var pl = axis.Shape;
            var lines = pl.GetSegments();

            var firstSegment = lines.First().GetLength();
            var lastSegment = lines.Last().GetLength();
            // For a single-segment axis the first and last segments are the same line, so the cut
            // splits evenly between both ends.
            var r = Math.Min(pl.GetLength() / 2, needsToBeReduced);

            var f = r * (firstSegment / (firstSegment + lastSegment));
            var i = r * (lastSegment / (firstSegment + lastSegment));

            var start = pl.GetParameterAtLength(f);
            var end = pl.GetParameterAtLength(originalLength - i);

            var midSectionOfAxisOutline = pl.GetSubsegmentBetweenParameters(start, end);

            return new BuildingAxis(midSectionOfAxisOutline, axis.Guid, axis.ParentGuid);
        }

        /// <summary>
        /// Simplifies an axis with the given tolerance, then drops the last segment and then the
        /// first one if each is shorter than minimumSegmentLength. Only one segment per end is
        /// removed. For example, segments of 0.5, 10 and 0.3 with a minimum of 1 leave only the 10.
        /// Throws when nothing is left; the result gets a fresh Guid.
        /// </summary>
        public static BuildingAxis SimplifyAxis(BuildingAxis axis, double minimumSegmentLength, double simplificationTolerance)
        {
            List<Line> remainings;

            remainings = axis.Shape.GetSimplified(simplificationTolerance).GetSegments();

            if (remainings.Last().GetLength() < minimumSegmentLength)
            {
                remainings.RemoveAt(remainings.Count - 1);
            }

            if (remainings.Count < 1)
            {
                throw new InvalidOperationException(
                    "The Building Axis was too short for segment removal");
            }

            if (remainings[0].GetLength() < minimumSegmentLength)
            {
                remainings.RemoveAt(0);
            }

            if (remainings.Count < 1)
            {
                throw new InvalidOperationException(
                    "The Building Axis was too short for segment removal");
            }

            // The remaining segments stay connected end to end, and only the first joined polyline
            // is used.
            var shortened = Polyline.JoinLineSegments(remainings)[0];
            var s = new BuildingAxis(shortened, axis.BuildingPosition, Guid.NewGuid(), axis.ParentGuid);
            return s;
        }
        /// <summary>
        /// Two parcels count as adjacent only when their boundaries share a collinear stretch; a
        /// crossing or a single touching point is not enough. The out value is the longest shared
        /// stretch, measured along the subject between the overlap's two parameters. If measuring
        /// one stretch throws, that stretch counts as zero length, but the parcels are still
        /// reported adjacent.
        /// </summary>
        public static bool IsAdjacentTo(this Parcel subject, Parcel other, out double longestOverlapLength)
        {
            longestOverlapLength = 0.0;

            if (TryIntersect.PolylinePolyline(subject.Boundary, other.Boundary, out var results))
            {
                bool r = false;

                foreach (var intersection in results)
                {
                    if (intersection.IsOverlap)
                    {
                        r = true;

                        var overlapLength = 0.0;


                        try
                        {
                            overlapLength = subject.Boundary
                            .GetSubsegmentBetweenParameters(intersection.ParameterA, intersection.ParameterA2)
                            .GetLength();
                        }
                        catch
                        {
                        }

                        longestOverlapLength = Math.Max(longestOverlapLength, overlapLength);
                    }
                }

                return r;
            }

            return false;
        }

        /// <summary>
        /// Polyline version of the same test. Here an exception while measuring an overlap is not
        /// caught and reaches the caller.
        /// </summary>
        public static bool IsAdjacentTo(this Polyline subject, Polyline other, out double longestOverlapLength)
        {
            longestOverlapLength = 0.0;

            if (TryIntersect.PolylinePolyline(subject, other, out var results))
            {
                bool r = false;

                foreach (var intersection in results)
                {
                    if (intersection.IsOverlap)
                    {
                        r = true;

                        var overlapLength = subject
                            .GetSubsegmentBetweenParameters(intersection.ParameterA, intersection.ParameterA2)
                            .GetLength();

                        longestOverlapLength = Math.Max(longestOverlapLength, overlapLength);
                    }
                }

                return r;
            }

            return false;
        }
        /// <summary>
        /// Tries to shrink a parcel at offsets that alternate around the starting value, stepping
        /// out by tt each trial. For example, maxOffsetChange 0.1 with 20 trials gives tt = 0.01,
        /// so it tries o, o+0.01, o-0.01, o+0.02, and so on, out to o-0.10 on the last trial. A
        /// trial fails if any step throws; the next one is then tried. Because offset is passed by
        /// ref, the caller gets back the last offset tried. After all numberOfTrials + 1 attempts
        /// fail it throws.
        /// </summary>
        public static List<Parcel> GetShrunkBoundary_MultipleTrial(this Parcel subject, BuildingZone containingBuildingZone, ref double offset, out List<Point> samplesDebug, double maxOffsetChange = 0.1, int numberOfTrials = 20)
        {
            var tt = maxOffsetChange * 2 / numberOfTrials;
            int mult = -1;
            for (int i = 0; i <= numberOfTrials; i++)
            {
                // Each step adds i * tt with an alternating sign to the running offset, so the net
                // offset swings to either side of the start by a growing amount.
                offset = offset + i * mult * tt;
                mult *= -1;
                try
                {

                    List<Polyline> offsetDummys;
                    offsetDummys = GetDummyStreetOffsets(subject, containingBuildingZone, offset + 0.05);
                    // The parcels this call returns are not used; it fills samplesDebug, and if it
                    // throws the trial is counted as failed.
                    GetShrunkBoundary_NewAlgorithm(subject, containingBuildingZone, offset, out samplesDebug);
                    // The returned parcels come from trimming the subject with the street regions
                    // built around its inner segments.
                    var rtabx = Trim(subject, offsetDummys);
                    return rtabx;
                }
                catch
                {
                    continue;
                }
            }

            throw new InvalidOperationException($"GetShrunkBoundary_MultipleTrial failed after {numberOfTrials} trials within {maxOffsetChange} range.");
        }

        /// <summary>
        /// Builds a square offset region of offsetDistance around each boundary segment whose probe
        /// points both lie inside the building zone, as classified by
        /// GetInternalPartsOfTheBoundary. The regions are returned in segment order.
        /// </summary>
        public static List<Polyline> GetDummyStreetOffsets(this Parcel subject, BuildingZone containingBuildingZone, double offsetDistance)
        {
            var externalSegments =
                subject.GetInternalPartsOfTheBoundary(containingBuildingZone, out List<Point> samples);

            var rtab = new List<Polyline>();

         
            var lines = subject.Boundary.GetSegments();

            {
                for (int i = 0; i < lines.Count; i++)
                {
                    if (externalSegments.Any(x => x == i))
                    {
                        rtab.Add(lines[i].CreateSquareOffset(offsetDistance));
                    }
                }
            }

            return rtab;
        }

        /// <summary>
        /// Shrinks a parcel inward by the offset on every segment except those lying on the
        /// building zone's outer edge, which keep zero offset. Each offset piece is then
        /// intersected with the simplified boundary, and the resulting pieces become new parcels
        /// under the subject's parent.
        /// </summary>
        public static List<Parcel> GetShrunkBoundary_NewAlgorithm(this Parcel subject, BuildingZone containingBuildingZone, double offset, out List<Point> samplesDebug)
        {
            var opl = subject.Boundary.GetSimplified();
            // Classification runs on a temporary parcel built from the simplified outline, so the
            // segment indices match the outline that is offset below.
            var externalSegments =
                new Parcel(opl, Guid.NewGuid(), Guid.NewGuid()).GetExternalPartsOfTheBoundary(containingBuildingZone, out samplesDebug);
            var variableOffsets = new List<double>();

            {
                for (int i = 0; i < opl.GetSegmentsCount(); i++)
                {
                    // Negative means inward here. The absolute value makes the caller's sign
                    // irrelevant.
                    var v = -1 * Math.Abs(offset);
                    if (externalSegments.Any(x => x == i))
                    {
                        v = 0.0;
                    }

                    variableOffsets.Add(v);
                }
            }

            var vo = opl.VariableOffsetMultiple(variableOffsets.ToArray(), true);

            var tempY = new List<Polyline>();

            for (int i = 0; i < vo.Count; i++)
            {
                // The intersection clips anything the offset pushed outside the original outline;
                // one offset piece may yield several pieces.
                var intersected = CallaNex.Extensions.Geometry.PolylineBoolean(new List<Polyline> { vo[i] }, new List<Polyline> { opl }, ClipperLib.ClipType.ctIntersection);

                tempY.AddRange(intersected.Item1);
            }
            vo = tempY;

            var rtab = new List<Parcel>(vo.Count);

            foreach (var p in vo)
            {
                rtab.Add(new Parcel(p, Guid.NewGuid(), subject.ParentGuid));
            }

            return rtab;
        }
        /// <summary>
        /// Returns the indices of the parcel segments that lie on the zone's edge, with the zone on
        /// their left. Two probes sit 0.1 either side of each segment midpoint, along the normal
        /// rotated +90° about Z. A segment is external when the left probe is inside the zone and
        /// the right probe is outside. For example, segment (0,0)-(10,0) probes (5,0.1) and
        /// (5,-0.1). The probes are returned in pairs per segment.
        /// </summary>
        public static List<int> GetExternalPartsOfTheBoundary(this Parcel subject, BuildingZone buildingZone, out List<Point> samplePoints)
        {
            var b = buildingZone.Boundary;
            samplePoints = new List<Point>();

            var r = new List<int>();
            var segments = subject.Boundary.GetSegments();
            for (int i = 0; i < segments.Count; i++)
            {
                var neighbourSegment = segments[i];
                var v = neighbourSegment.Vector;
                var x = v.GetUnitized();

                var xOrtho = x.GetRotated(Vector.CreateZUnit(), Math.PI / 2);
                xOrtho *= 0.1;

                var p1 = neighbourSegment.GetPointAtParameter(0.5) + xOrtho;
                var p2 = p1 - (xOrtho + xOrtho);

                samplePoints.Add(p1);
                samplePoints.Add(p2);

                if (p1.WhereIsOn(b) == WherePointOnPolyline.Inside && p2.WhereIsOn(b) == WherePointOnPolyline.Outside)
                {
                    r.Add(i);
                }
            }

            return r;
        }

        /// <summary>
        /// Same probing as GetExternalPartsOfTheBoundary, but it returns the segments whose two
        /// probes both lie inside the zone, that is, segments away from the zone's edge.
        /// </summary>
        public static List<int> GetInternalPartsOfTheBoundary(this Parcel subject, BuildingZone buildingZone, out List<Point> samplePoints)
        {
            var b = buildingZone.Boundary;
            samplePoints = new List<Point>();

            var r = new List<int>();
            var segments = subject.Boundary.GetSegments();
            for (int i = 0; i < segments.Count; i++)
            {
                var neighbourSegment = segments[i];
                var v = neighbourSegment.Vector;
                var x = v.GetUnitized();

                var xOrtho = x.GetRotated(Vector.CreateZUnit(), Math.PI / 2);
                xOrtho *= 0.1;

                var p1 = neighbourSegment.GetPointAtParameter(0.5) + xOrtho;
                var p2 = p1 - (xOrtho + xOrtho);

                samplePoints.Add(p1);
                samplePoints.Add(p2);

                if (p1.WhereIsOn(b) == WherePointOnPolyline.Inside && p2.WhereIsOn(b) == WherePointOnPolyline.Inside)
                {
                    r.Add(i);
                }
            }

            return r;
        }
        public static bool IsValid(this Polyline polyline, double minimumWidth = 0.1)
        {
            // We need this minimum width because intersections with tangent objects are not
            // considered overlaps, which may lead to zero-width parcels from a topological
            // point of view

            if (!polyline.IsClosed() || !polyline.IsOnOneXYPlane())
                return false;

            // Clipper offsets the outline as a closed line by half the minimum width on each side,
            // which gives a band minimumWidth wide. The polygon is reported valid only when the
            // second list of the result is non-empty.
            bool temp = ClipperConverter.GetUnsafeResultsFromPolyTreeForClosedPolyline(ClipperConverter.CreateClipperPolyTree(polyline.Points, (minimumWidth / 2), ClipperLib.EndType.etClosedLine, ClipperLib.JoinType.jtMiter)).Item2.Count == 0;
            return !temp;
        }
        /// <summary>
        /// Splits a parcel into the parts at least minimumWidth wide, returned as new parcels.
        /// discarded receives the rest of the subject. If no wide part exists, an empty list is
        /// returned and discarded holds only the subject.
        /// </summary>
        public static List<Parcel> GetValidated(this Parcel subject, double minimumWidth, out List<Parcel> discarded)
        {
            var mainPolyline = subject.Boundary;
            discarded = new List<Parcel>();

            discarded.Add(subject);

            var results = ClipperConverter.GetUnsafeResultsFromPolyTreeForClosedPolyline(ClipperConverter.CreateClipperPolyTree(mainPolyline.Points, (minimumWidth / 2), ClipperLib.EndType.etClosedLine, ClipperLib.JoinType.jtMiter));
            var outers = results.Item2;

            if (outers.Count == 0)
            {
                return new List<Parcel>();
            }

            var inflateMe = new List<Polyline>();

            for (int i = 0; i < outers.Count; i++)
            {
                // Each contour is offset again by a hair more than half the width. The first list
                // of that result is collected as the region to keep.
                results = ClipperConverter.GetUnsafeResultsFromPolyTreeForClosedPolyline(ClipperConverter.CreateClipperPolyTree(outers[i].Points, (minimumWidth / 2) + 0.0001, ClipperLib.EndType.etClosedLine, ClipperLib.JoinType.jtMiter));
                inflateMe.AddRange(results.Item1);
            }

            if (inflateMe.Count == 0)
            {
                return new List<Parcel>();
            }


            inflateMe = Polyline.CalculateRegionsUnion(inflateMe);


            var newParcels = new List<Parcel>();

            for (int i = 0; i < inflateMe.Count; i++)
            {
                // Each kept region is clipped back to the original outline, and only the first
                // piece of that intersection is used.
                inflateMe[i] = Polyline.CalculateRegionsIntersection(mainPolyline, inflateMe[i])[0].GetSimplified();
                newParcels.Add(new Parcel(inflateMe[i], Guid.NewGuid(), subject.ParentGuid));

                // Iterating backwards means pieces appended by AddRange during this pass sit above
                // z and are not trimmed again. After all regions, discarded is the subject minus
                // every kept region, limited to valid polygons.
                for (int z = discarded.Count - 1; z >= 0; z--)
                {
                    var polylineToBeTrimmed = discarded[z].Boundary;
                    discarded.RemoveAt(z);

                    var finalResults =
                        ClipperConverter.GetSafePolylinesFromPolyTree(
                                ClipperConverter.CreateClipperRegionPolyTree(polylineToBeTrimmed, inflateMe[i], ClipperLib.ClipType.ctDifference))
                            .Where(p => p.IsValid2DPolygon()).ToList();

                    var asParcels = finalResults.Select((polyline) =>
                    {
                        return new Parcel(polyline.GetSimplified(), Guid.NewGuid(), subject.ParentGuid);
                    }).ToList();

                    discarded.AddRange(asParcels);

                }
            }
            return newParcels;
        }
        /// <summary>
        /// Finds the minimum-area bounding rectangle on XY by trying a frame aligned to each convex
        /// hull edge, since the smallest rectangle has one side on a hull edge. For each frame the
        /// hull is transformed in, its extent is measured, and the smallest area wins; ties keep
        /// the earlier edge. The rectangle is returned in world coordinates, closed by repeating
        /// its first corner, and the interval is returned in the frame's local coordinates. Inputs
        /// with fewer than three points, or that form a line, give a zero interval and null
        /// outputs.
        /// </summary>
        public static Interval2D GetSmallestAlignedInterval2D(this Polyline subject, out Plane alignmentPlane, out Polyline smallestBoundingRectangle)
        {
            if (subject.Points.Count < 3 || subject.IsLine())
            {
                alignmentPlane = null;
                smallestBoundingRectangle = null;
                return new Interval2D(new Interval1D(0, 0), new Interval1D(0, 0));
            }

            var hull = Point.GetConvexHullOnXY(subject.Points);



            var hullSegments = hull.GetSegments();



            var alignedPlanes = new Plane[hullSegments.Count];
            for (int i = 0; i < hullSegments.Count; i++)
            {
                Vector temp1, temp3;

                temp1 = hullSegments[i].Vector;

                var x = temp1.GetUnitized();

                temp3 = x.GetRotated(Vector.CreateZUnit(), Math.PI / 2);

                // Each frame has its origin at the edge start, X along the edge and Y at +90°
                // about Z.
                alignedPlanes[i] = new Plane(hullSegments[i].StartPoint, x, temp3);
            }



            var alignedPlane = alignedPlanes[0];
            var alignedPlaneInterval = Point.CalculateInterval3D(hull.Points.Select((pt) => { return pt.GetTransformedFrom(alignedPlanes[0]); }).ToList());

            var smallestBoundingRegionArea = alignedPlaneInterval.IntervalX.GetLength() *
                                             alignedPlaneInterval.IntervalY.GetLength();

            for (int i = 1; i < alignedPlanes.Length; i++)
            {
                // ToList runs the projection immediately, so the lambda reads the current i.
                var newInterval3D = Point.CalculateInterval3D(hull.Points.Select((pt) =>
                {
                    return pt.GetTransformedFrom(alignedPlanes[i]);
                }).ToList());

                var newArea = newInterval3D.IntervalX.GetLength() * newInterval3D.IntervalY.GetLength();

                if (newArea < smallestBoundingRegionArea)
                {
                    smallestBoundingRegionArea = newArea;
                    alignedPlaneInterval = newInterval3D;

                    alignedPlane = alignedPlanes[i];
                }
            }

            alignmentPlane = alignedPlane;

            var pts = new List<Point>();
            pts.Add(new Point(alignedPlaneInterval.IntervalX.Start, alignedPlaneInterval.IntervalY.Start).GetTransformedTo(alignedPlane));
            pts.Add(new Point(alignedPlaneInterval.IntervalX.End, alignedPlaneInterval.IntervalY.Start).GetTransformedTo(alignedPlane));
            pts.Add(new Point(alignedPlaneInterval.IntervalX.End, alignedPlaneInterval.IntervalY.End).GetTransformedTo(alignedPlane));
            pts.Add(new Point(alignedPlaneInterval.IntervalX.Start, alignedPlaneInterval.IntervalY.End).GetTransformedTo(alignedPlane));
            pts.Add(pts[0]);
            smallestBoundingRectangle = new Polyline(pts);


            return alignedPlaneInterval.ToXY();
        }


        /// <summary>
        /// Subtracts the trimming regions from a parcel and returns the remaining pieces as new
        /// parcels under self's ParentGuid. With no regions, a clone with a fresh Guid is returned.
        /// Regions are turned counterclockwise in place; a region that touches the boundary is
        /// replaced by a 0.05 outward offset of itself. When the first Clipper trim yields pieces
        /// with holes, extra strips are added and the trim is repeated.
        /// </summary>
        public static List<Parcel> Trim(this Parcel self, List<Polyline> trimmingRegions)
        {

            if (trimmingRegions.Count < 1)
            {
                return new List<Parcel>
                {
                    new Parcel(self.Boundary.Clone(), Guid.NewGuid(), self.ParentGuid)
                };
            }

            for (int i = 0; i < trimmingRegions.Count; i++)
            {
                // The trimming regions in the caller's list are reversed in place.
                if (!trimmingRegions[i].IsCounterClockwiseFromTop())
                {
                    trimmingRegions[i].Reverse();
                }
            }

            var boundary = self.Boundary.Clone();
            var parcelGuid = self.ParentGuid;

            var trimmed = new List<Parcel>();

            if (trimmingRegions.Any(region => boundary.IsTouching(region)))
            {

                // Needs to offset trimming regions when touching by epsilon
                var offsetTests = 0.05;

                for (int i = 0; i < trimmingRegions.Count; i++)
                {
                    if (boundary.IsTouching(trimmingRegions[i]))
                    {
                        var ofr = CallaNex.Extensions.Geometry.OffsetWithClipper(trimmingRegions[i], offsetTests);


                        var ofr2 = ofr[0];

                        trimmingRegions[i] = ofr2;
                    }
                }
            }


            // The first list holds outer pieces and the second holds pieces with holes; with no
            // hole-bearing pieces the outer pieces are final.
            var clipperRegionBreaking = CallaNex.Extensions.Geometry.TrimWithClipper(boundary, trimmingRegions);

            if (clipperRegionBreaking.Item2.Count == 0)
            {
                foreach (var outer in clipperRegionBreaking.Item1)
                {
                    trimmed.Add(new Parcel(outer, Guid.NewGuid(), parcelGuid));
                }
                return trimmed;
            }

            foreach (var withHoles in clipperRegionBreaking.Item2)
            {
                // For each hole-bearing piece, find its vertex nearest the parcel boundary.
                int closestPointIndex = 0;
                double closestDistance = boundary.GetDistanceTo(withHoles.Points[0]);

                for (int i = 1; i < withHoles.Points.Count; i++)
                {
                    var newDistance = boundary.GetDistanceTo(withHoles.Points[i]);

                    if (newDistance < closestDistance)
                    {
                        closestPointIndex = i;
                        closestDistance = newDistance;
                    }
                }

                var thisOne = withHoles.Points[closestPointIndex];
                var parcelPoint = boundary.GetClosestPoint(thisOne);

                var toParcel = new Vector(thisOne, parcelPoint);

                // The piece is closed, so its last point repeats its first. Wrapping backward from
                // index 0 uses Count - 2, and wrapping forward from the last index uses index 1.
                var previousPoint = closestPointIndex != 0 ?
                    withHoles.Points[closestPointIndex - 1] : withHoles.Points[withHoles.Points.Count - 2];
                var toPrevious = new Vector(thisOne, previousPoint);

                var nextPoint = closestPointIndex != withHoles.Points.Count - 1 ?
                    withHoles.Points[closestPointIndex + 1] : withHoles.Points[1];
                var toNext = new Vector(thisOne, nextPoint);

                double dotWithPrevious = Vector.CalculateDotProduct(toParcel, toPrevious);
                double dotWithNext = Vector.CalculateDotProduct(toParcel, toNext);


                Point newParcelPoint = new Point();

                // The neighbour whose direction agrees more with the direction toward the boundary
                // is chosen. The step along it is at most 0.1 or half that edge; for example, a
                // neighbour 0.12 away gives a step of 0.06.
                if (dotWithPrevious > dotWithNext)
                {
                    double n1 = toPrevious.GetLength();
                    var normalized1 = toPrevious.GetUnitized();
                    newParcelPoint = thisOne + normalized1 * Math.Min(0.1, n1 / 2);
                }
                else
                {
                    double n1 = toNext.GetLength();
                    var normalized1 = toNext.GetUnitized();
                    newParcelPoint = thisOne + normalized1 * Math.Min(0.1, n1 / 2);
                }

                var newParcelPointProjection = boundary.GetClosestPoint(newParcelPoint);

                // The four points span from the vertex to the boundary. Neighbouring duplicates
                // are removed so that a vertex already on the boundary does not give a zero-length
                // edge.
                var toType =
                    new Polyline(Point.RemoveOrderNeighbourDuplicates(new List<Point>
                    {
                        thisOne, parcelPoint, newParcelPointProjection, newParcelPoint
                    }));

                toType.Close();

                if (!toType.IsCounterClockwiseFromTop())
                    toType.Reverse();

                // The strip is widened by 0.05 and added to the trimming regions, so the second
                // trim also cuts along it.
                toType = CallaNex.Extensions.Geometry.VariableOffset(toType, new[] { 0.05 }, true);

                trimmingRegions.Add(toType);
            }

            var newResults = CallaNex.Extensions.Geometry.TrimWithClipper(boundary, trimmingRegions);

            foreach (var outer in newResults.Item1)
            {
                trimmed.Add(new Parcel(outer, Guid.NewGuid(), parcelGuid));
            }

            return trimmed;
        }
        /// <summary>
        /// Finds the outline segments lying within 0.0001 of the axis's first and last points. The
        /// first segment near the start wins. Because of the else-if, a segment taken as the start
        /// cannot also be the end. Clones of both segments are returned with their indices, and an
        /// exception is thrown unless both are found.
        /// </summary>
        internal static void FindButtSegments(Polyline outline, Polyline axis, out Line startButt, out int startButtIndex, out Line endButt, out int endButtIndex)
        {
            startButtIndex = -1;
            endButtIndex = -1;

            startButt = null;
            endButt = null;

            var ax = axis.Points[0];
            var bx = axis.Points[axis.Points.Count - 1];

            var linesClone = outline.GetSegments();

            for (int i = 0; i < linesClone.Count; i++)
            {
                if (startButtIndex == -1 && ax.GetDistanceTo(linesClone[i]) <= 0.0001)
                {
                    startButtIndex = i;
                    startButt = linesClone[i].Clone();

                }
                else if (endButtIndex == -1 && bx.GetDistanceTo(linesClone[i]) <= 0.0001)
                {
                    endButtIndex = i;
                    endButt = linesClone[i].Clone();
                }
            }

            if (startButt == null || endButt == null)
            {
                throw new InvalidOperationException("Unable to find both butt segments in RailLengthOptimization");
            }
        }

        /// <summary>
        /// Tree node whose ID is an index into a solution collection. The indexer looks up a child
        /// by ID, not by position, and throws if no child has that ID.
        /// </summary>
        private class HierarchyElement
        {
            public int ID;
            public List<HierarchyElement> Children = new List<HierarchyElement>();

            public HierarchyElement(int id)
            {
                ID = id;
            }

            public HierarchyElement GetChild(int id)
            {
                return Children.First(x => x.ID == id);
            }

            public HierarchyElement this[int index]
            {
                get
                {
                    return GetChild(index);
                }
            }
        }
        /// <summary>
        /// Index path from a building zone down to an element; Origin[0] is the zone index and Last
        /// is the element's own index. The two-argument constructor copies the parent's path before
        /// appending, so a chain never changes its parent's path.
        /// </summary>
        private class Hierarchy
        {
            public List<int> Origin = new List<int>();

            public Hierarchy(int baseNumber)
            {
                Origin = new List<int> { baseNumber };
            }
            public Hierarchy(Hierarchy source, int next)
            {
                Origin = new List<int>(source.Origin) { next };
            }

            public int Last
            {
                get
                {
                    return Origin[Origin.Count - 1];
                }
            }

            public int this[int index]
            {
                get
                {
                    return Origin[index];
                }
            }
        }
    }
}
