/*
 * Builds a roof mesh over a closed outline. The outline is flattened to level 0 and shrunk step by
 * step, each step one level up, by a per-segment distance derived from that segment's pitch, until
 * it vanishes. Steps that keep the same vertex count form one loft. A split into several outlines,
 * or a change in vertex count, queues the results as new lofts, whose start rings are joined to
 * the level below. Levels are then scaled to real heights above the knee wall, lofted into faces,
 * capped where a top ring is not covered, and joined with a knee-wall band.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using NextDesignerGeometry.Geometry;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Extensions;

namespace CallaNex.Solvers
{
    /// <summary>
    /// All state is fixed in the constructor, and CreateGeometry only reads it, so CreateGeometry
    /// can be called more than once.
    /// </summary>
    public class SlopedRoofGenerator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SlopedRoofGenerator"/> class.
        /// </summary>
        /// <param name="bottomRooftopOutline">The rooftops outline.</param>
        /// <param name="pitchAngleDegrees">The pitch angle in degrees.</param>
        public SlopedRoofGenerator(Polyline bottomRooftopOutline, double pitchAngleDegrees, double kneeWallHeight) : this(bottomRooftopOutline, new List<double> { pitchAngleDegrees }, kneeWallHeight)
        {}

        /// <summary>
        /// Input outline, simplified unless per-segment pitches were given and simplification
        /// changed the segment count; it keeps its own heights and forms the lower edge of the knee
        /// wall.
        /// </summary>
        private Polyline BottomOutline { get; set; }

        private double KneeWallHeight { get; set; }

        /// <summary>
        /// BottomOutline flattened to z = 0; shrinking starts here, and from then on Z holds a step
        /// level, not a height.
        /// </summary>
        private Polyline ProjectedOutline { get; set; }

        /// <summary>
        /// One pitch per segment of BottomOutline, in segment order.
        /// </summary>
        private List<double> RoofPitchDegrees { get; set; } = new List<double>();

        /// <summary>
        /// Height of the first outline point plus the knee wall; level 0 is mapped to this height.
        /// </summary>
        private double RoofSlopeBottomEdgeZ { get; set; }

        /// <summary>
        /// Base step sizes tried in order by CreateGeometry; each one is the horizontal step of the
        /// least steep segment.
        /// </summary>
        private List<double> MultipleTrialOffsetValues { get; set; } = new List<double> { 0.2, 0.19, 0.25, 0.3, 0.27, 0.25, 0.23, 0.21 };

        /// <summary>
        /// Used for every simplification and, doubled, as the shrink-and-regrow distance in
        /// GetCleanedOutlines.
        /// </summary>
        public static double SimplificationTolerance => 0.025;

        public SlopedRoofGenerator(Polyline bottomRooftopOutline, List<double> pitchAngleDegrees, double kneeWallHeight)
        {
            if (pitchAngleDegrees == null) throw new ArgumentNullException(nameof(pitchAngleDegrees), "Pitch angle list cannot be null.");
            // The count is checked against the outline before simplification, so a per-segment
            // list must match the original segments.
            if (pitchAngleDegrees.Count != 1 && pitchAngleDegrees.Count != bottomRooftopOutline.GetSegmentsCount()) throw new ArgumentException("You need to provide either one pitch angle or as many as the Polyline has segments", nameof(pitchAngleDegrees));
            // At 90 degrees the cotangent is about zero, so such a segment hardly moves inward in
            // CalculateRealOffsetsPerSegment.
            if (pitchAngleDegrees.Any(x => x < 1 || x > 90)) throw new ArgumentException("Pitch angle has to be larger than 1 degree and not larger than 90 degrees.", nameof(pitchAngleDegrees));

            BottomOutline = bottomRooftopOutline.GetSimplified(SimplificationTolerance);
            // Per-segment pitches are paired with segments by index, so if simplification merged
            // segments the unsimplified outline is kept to preserve that pairing.
            if (pitchAngleDegrees.Count != 1 && BottomOutline.GetSegmentsCount() != pitchAngleDegrees.Count) BottomOutline = bottomRooftopOutline;

            // A single pitch is repeated once per segment of the possibly simplified outline.
            if (pitchAngleDegrees.Count==1) RoofPitchDegrees = Enumerable.Repeat(pitchAngleDegrees[0], BottomOutline.GetSegmentsCount()).ToList();
            else RoofPitchDegrees = pitchAngleDegrees;

            // The sign of the knee height is dropped, so the slope never starts below the first
            // outline point.
            KneeWallHeight = Math.Abs(kneeWallHeight);
            ProjectedOutline = BottomOutline.CreateProjection(Plane.CreateWorldXY());
            // Only the first point's Z is used, so a non-level outline is measured from its first
            // vertex.
            RoofSlopeBottomEdgeZ = BottomOutline.Points[0].Z + KneeWallHeight;
        }

        /// <summary>
        /// Returns the joined mesh and a report that starts with SUCCESS or FAIL and the attempt
        /// count, followed by the last attempt's messages; lightweight keeps only the start and
        /// last ring of each loft.
        /// </summary>
        public Mesh CreateGeometry(out string report, bool lightweight = true)
        {
            var trialOffsets = MultipleTrialOffsetValues;
            if (trialOffsets == null || trialOffsets.Count < 1) throw new ArgumentException("Multiple trial offset values in RooftopGenerator were changed to a null or empty list", nameof(MultipleTrialOffsetValues));

            var lofts = new List<List<Polyline>>();

            var rep = "";
            var n = 0;
            var baseOffset = trialOffsets[0];
            var offsetZSpacing = 1.0;

            // Stops at the first trial whose loft building writes no message, so if 0.2 fails and
            // 0.19 succeeds, n is 2. If every trial writes one, the lofts and spacing of the last
            // trial are still used.
            for (int i = 0; i < trialOffsets.Count; i++)
            {
                baseOffset = trialOffsets[i];
                var offsetValuesPerSegment = CalculateRealOffsetsPerSegment(baseOffset, RoofPitchDegrees, out offsetZSpacing);
                lofts = CreateSeparateLofts(offsetValuesPerSegment, out rep, lightweight);
                n++;
                if (string.IsNullOrEmpty(rep)) break;
            }

            if (!string.IsNullOrEmpty(rep))
            {
                report = $"FAIL: Failed to create geometry without errors or warnings in #{n}# attempts\n";
            }
            else
            {
                report = $"SUCCESS: Created geometry without errors or warnings in #{n}# attempts\n";
            }

            report += rep;

            var meshes = new List<Mesh>();
            // Surfaces and caps both rescale the level-based lofts with the spacing of the chosen
            // trial.
            meshes.AddRange(CreateSurfaces(lofts, offsetZSpacing));
            var caps = CreateCaps(lofts, offsetZSpacing);
            meshes.AddRange(caps);
            var knee = CreateKneeWall();
            meshes.Add(knee);

            return Mesh.JoinMeshes(meshes.Where(g => g != null).ToList());
        }

        /// <summary>
        /// Works breadth-first over a queue of rings with per-segment offsets. Each dequeued ring
        /// starts a loft that is shrunk one level at a time until it vanishes, splits or changes
        /// vertex count. Messages go to report, and returned rings carry their level as Z.
        /// </summary>
        private List<List<Polyline>> CreateSeparateLofts(List<double> offsetSpacing, out string report, bool lightweight=true)
        {
            StringBuilder rep = new StringBuilder();
            var outlineToOffsetQueue = new Queue<OffsetPolyline>();
            outlineToOffsetQueue.Enqueue(new OffsetPolyline(ProjectedOutline, offsetSpacing));

            var lofts = new List<List<OffsetPolyline>>();

            while (outlineToOffsetQueue.Count > 0)
            {
                const int maxAttemptsPerLoft = 50;
                // Once more than 50 lofts exist, outlines left in the queue are not processed.
                if (lofts.Count > maxAttemptsPerLoft) break;

                //start a new loft
                var singleLoft = new List<OffsetPolyline>();

                var inputOLine = outlineToOffsetQueue.Dequeue();

                //make a 1 unit setback and add as new loft level
                if(lofts.Count>0)
                {
                    // Every loft after the first is a queued branch. It gets a ring one level
                    // below, built by offsetting the opposite way, which joins it to the parent's
                    // top ring.
                    var z = inputOLine.Geometry.Points[0].Z;
                    var targetPlane = new Plane(new Point(0, 0, z - 1), Vector.CreateXUnit(), Vector.CreateYUnit());

                    try
                    {
                        // The offset returns rings at z = 0; only the first one is used, and it is
                        // then placed at level z - 1.
                        var connectionOutline = inputOLine.CreateOffsetProjectedOnXYPlane(1d)[0];

                        connectionOutline = connectionOutline.CreateProjection(targetPlane).GetSimplified(SimplificationTolerance);
                        // Clipping to rings already at that level keeps the joint inside the
                        // parent; with nothing there, the ring is used as it is.
                        connectionOutline = IntersectWithAnyOutlineOnTheSameLevel(connectionOutline, lofts.Select((x) => x.Select((l) => l.Geometry).ToList()).ToList());

                        // The joint replaces the start ring only when its vertex count matches,
                        // because all rings of a loft must share one count. Otherwise the error
                        // makes CreateGeometry try the next base step.
                        if (connectionOutline.Points.Count == inputOLine.Geometry.Points.Count)
                        {
                            // Offsets for the joint are taken from the branch ring by matching
                            // parallel segments.
                            inputOLine = new OffsetPolyline(connectionOutline, inputOLine);
                        }
                        else
                        {
                            rep.AppendLine("ERROR: Something went wrong when making the bottom connection. The number of vertices doesn't match.");
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception is logged, and the branch keeps its unjoined start ring.
                        rep.AppendLine("ERROR: Something went wrong when making the bottom connection. The variable offset failed.");
                    } 
                }

                // In full mode, a loft that stops on its first pass has this single ring and is
                // later dropped by MoveLoftsToTargetHeight.
                singleLoft.Add(inputOLine);

                //iterate until you hit a dead end or an instruction to stop and save the loft
                const int patience = 1000;
                // At most 1000 steps per loft.
                for (int k = 0; k < patience; k++)
                {
                    var areaThreshold = inputOLine.Geometry.CalculateArea();
                    var lengthThreshold = inputOLine.Geometry.GetLength();

                    // Z is read before offsetting because the offset result lies at z = 0.
                    var z = inputOLine.Geometry.Points[0].Z;

                    //handle offsetting errors
                    var offsetOLines = new List<Polyline>();
                    try
                    {
                        // Multiplier -1 is the shrinking step; on failure the list stays empty, so
                        // the loft ends just below.
                        offsetOLines = inputOLine.CreateOffsetProjectedOnXYPlane(-1d);
                    }
                    catch (Exception)
                    {
                        rep.AppendLine("ERROR: Failed to create the next loft level. Variable offset failed.");
                    }

                    //clean up outlines
                    offsetOLines = GetCleanedOutlines(offsetOLines);

                    //if the outline disappears, then we've finished with this loft
                    if (offsetOLines.Count == 0) break;

                    // Cleaned outlines are lifted one level and simplified; cleaning may already
                    // have removed slivers or split a narrow neck into pieces.
                    var targetPlane = new Plane(new Point(0, 0, z + 1), Vector.CreateXUnit(), Vector.CreateYUnit());

                    for (int i = 0; i < offsetOLines.Count; i++)
                    {
                        offsetOLines[i] = offsetOLines[i].CreateProjection(targetPlane).GetSimplified(SimplificationTolerance);
                    }

                    //if we branch out, stop lofting and add remaining
                    if (offsetOLines.Count>1)
                    {
                        // Each piece becomes a queued branch that inherits offsets from the
                        // current ring, and the current loft ends.
                        foreach(var line in offsetOLines)
                        {
                            outlineToOffsetQueue.Enqueue(new OffsetPolyline(line, inputOLine));
                        }
                        break;
                    }

                    //create your active outline
                    var polyline = offsetOLines[0];

                    //if the number of verts changes, stop lofting and add 
                    if (polyline.Points.Count != inputOLine.Geometry.Points.Count)
                    {
                        // A ring with a different vertex count cannot be lofted with the current
                        // one, so it is queued as the start of a new loft.
                        outlineToOffsetQueue.Enqueue(new OffsetPolyline(polyline, inputOLine));
                        break;
                    }

                    //track outlines that retain the same number of vertices
                    inputOLine = new OffsetPolyline(polyline.GetSimplified(SimplificationTolerance),inputOLine);
                    
                    //light weight only saves the last member


                    if (!lightweight) singleLoft.Add(inputOLine);
                }
                // In lightweight mode a loft holds only its start ring and the last ring reached;
                // if the loop stopped on its first pass, both are the same ring.
                if (lightweight) singleLoft.Add(inputOLine);

                lofts.Add(singleLoft);
            }

            report = rep.ToString();

            // Offsets are dropped; only the rings are returned.
            return lofts.Select(x => x.Select(l => l.Geometry).ToList()).ToList();
        }

        /// <summary>
        /// Maps level Z to the height RoofSlopeBottomEdgeZ + level * offsetZSpacing, using each
        /// ring's first point: base 3, level 2 and spacing 0.2 give 3.4. Lofts with fewer than two
        /// rings are left out.
        /// </summary>
        private List<List<Polyline>> MoveLoftsToTargetHeight(List<List<Polyline>> lofts, double offsetZSpacing)
        {
            var loftsOut = new List<List<Polyline>>();
            for (int j = 0; j < lofts.Count; j++)
            {
                if (lofts[j].Count < 2) continue;
                var lOut = new List<Polyline>();
                for (int i = 0; i < lofts[j].Count; i++)
                {
                   var p = lofts[j][i];
                   var z = p.Points[0].Z;
                   var h = RoofSlopeBottomEdgeZ + z * offsetZSpacing;
                       
                   var targetPlane = new Plane(new Point(0, 0, h), Vector.CreateXUnit(), Vector.CreateYUnit());
                   lOut.Add(p.CreateProjection(targetPlane).GetSimplified(SimplificationTolerance));
                }
                loftsOut.Add(lOut); 
            }
            return loftsOut;
        }

        private List<Mesh> CreateSurfaces(List<List<Polyline>> lofts, double offsetZSpacing)
        {
            var targetLofts = MoveLoftsToTargetHeight(lofts, offsetZSpacing);

            var meshLofts = new List<Mesh>();

            for (int i = 0; i < targetLofts.Count; i++)
            {
                if (targetLofts[i].Count < 2) continue;

                // Aligning start points and direction makes the loft connect matching vertices.
                targetLofts[i] = EnsureAlignment(targetLofts[i]);

                meshLofts.Add(Mesh.CreateLoft(targetLofts[i]).GetUnwelded());
            }

            return meshLofts;
        }

        /// <summary>
        /// Closes the top of each loft with the part of its last ring that is not covered by rings
        /// of other lofts at the same height, such as a branch's joint ring.
        /// </summary>
        private List<Mesh> CreateCaps(List<List<Polyline>> lofts, double offsetZSpacing)
        {
            var caps = new List<Mesh>();
            var targetLofts = MoveLoftsToTargetHeight(lofts, offsetZSpacing);

            for (int i = 0; i < targetLofts.Count; i++)
            {
                // targetLofts holds only lofts with at least two rings, so Last always has an
                // element.
                var subjectLoft = targetLofts[i].Last();
                var otherLofts = new List<List<Polyline>>();
                for (int j = 0; j < targetLofts.Count; j++)
                {
                    if (i == j) continue;

                    otherLofts.Add(targetLofts[j]);
                }

                var z = subjectLoft.Points[0].Z;
                var targetPlane = new Plane(new Point(0, 0, z), Vector.CreateXUnit(), Vector.CreateYUnit());

                // If no ring lies at that height, or the trim leaves nothing, the whole ring is
                // returned and capped.
                var connectionOutlines = TrimWithAnyOutlineOnTheSameLevel(subjectLoft, otherLofts);
                // Cleaning drops slivers left by the trim.
                connectionOutlines = GetCleanedOutlines(connectionOutlines);

                for (int k = 0; k < connectionOutlines.Count; k++)
                {
                    var projO = connectionOutlines[k].CreateProjection(Plane.CreateWorldXY());

                    var outlinesWithoutHoles = new List<Polyline>();
                    try
                    {
                        // Self-intersecting pieces are split into simple polygons; if that throws,
                        // the piece is kept whole.
                        outlinesWithoutHoles = projO.GetNonIntersectingParts();
                    }
                    catch
                    {
                        outlinesWithoutHoles.Add(projO);
                    }

                    foreach (var outLine in outlinesWithoutHoles)
                    {
                        // A piece is skipped if it is not a valid polygon after any of the
                        // following steps.
                        if (!outLine.IsValid2DPolygon()) continue;

                        var simplified = outLine.GetSimplified(SimplificationTolerance);

                        if (!simplified.IsValid2DPolygon()) continue;

                        var projectedToFloor = simplified.CreateProjection(targetPlane);

                        if (!projectedToFloor.IsValid2DPolygon()) continue;

                        try
                        {
                            caps
                              .Add(projectedToFloor.TriangulateUsingEarClipping(true));
                        }
                        catch
                        {
                            // If ear clipping throws, a closed 4-point ring (a triangle with its
                            // start repeated) becomes one face, and a closed 5-point ring becomes
                            // triangles 0-1-2 and 2-3-0; any other shape gets no cap.
                            if (projectedToFloor.IsClosed() && projectedToFloor.Points.Count == 4)
                            {
                                var mesh = new Mesh(projectedToFloor.Points.Take(3).ToList(), Enumerable.Range(0, 3).ToList());
                                caps.Add(mesh);
                            }
                            else if (projectedToFloor.IsClosed() && projectedToFloor.Points.Count ==5)
                            {
                                var mesh =
                                    new Mesh(
                                        new List<Point>()
                                        {
                                        projectedToFloor.Points[0],
                                        projectedToFloor.Points[1],
                                        projectedToFloor.Points[2],
                                        projectedToFloor.Points[2],
                                        projectedToFloor.Points[3],
                                        projectedToFloor.Points[0]
                                        },
                                        Enumerable.Range(0, 6).ToList());
                                caps.Add(mesh);
                            }
                        }
                    }
                }
            }

            return caps;
        }

        /// <summary>
        /// Pairs a ring with one offset distance per segment, in segment order.
        /// </summary>
        private class OffsetPolyline
        {
            public Polyline Geometry { get; set; }
            public List<double> Offsets { get; set; }

            public OffsetPolyline(Polyline original, List<double> offsets)
            {
                if (offsets == null || offsets.Count != original.GetSegmentsCount())
                {
                    original.GetSegments();
                    throw new ArgumentException("Cannot create OffsetPolyline if the number of provided offset values is different than the number of Polyline segments.", nameof(offsets));
                }

                Geometry = original;
                Offsets = offsets;
            }

            /// <summary>
            /// Inherits offsets from the ring this one was derived from.
            /// </summary>
            public OffsetPolyline(Polyline geometry, OffsetPolyline sourcePolyline)
            {
                Geometry = geometry;
                Offsets = SourceOffsetsFromOther(sourcePolyline);
            }

            public List<Polyline> CreateOffsetProjectedOnXYPlane(double offsetMultiplier)
            {
                // Works in XY at z = 0 and scales every offset by the multiplier, so -1 takes one
                // shrinking step and 1 applies it the other way; several rings come back if the
                // result splits.
                return Geometry.CreateProjection(Plane.CreateWorldXY()).VariableOffsetMultiple(Offsets.Select(x=>x*offsetMultiplier).ToArray(),true);
            }

            /// <summary>
            /// For each new segment, it picks among the source segments parallel to it in XY the
            /// one whose offset best equals that segment's distance from the new segment's
            /// midpoint. With source offsets 0.2 and 0.1 at distances 0.2 and 3.0, the errors are 0
            /// and 2.9, so 0.2 is taken. With no parallel source segment the offset is 0.
            /// </summary>
            private List<double> SourceOffsetsFromOther(OffsetPolyline other)
            {
                var lineSegments = Geometry.GetSegments().Select(x => x.CreateProjection(Plane.CreateWorldXY())).ToList();
                var clipLineSegments = other.Geometry.GetSegments().Select(x => x.CreateProjection(Plane.CreateWorldXY())).ToList();
                var clipOffsets = other.Offsets.ToArray();

                var outputOffsets = new double[lineSegments.Count];

                for (int i = 0; i < lineSegments.Count; i++)
                {
                    var lSegment = lineSegments[i];

                    var distance = double.PositiveInfinity;
                    double offset = 0;

                    for (int j = 0; j < clipLineSegments.Count; j++)
                    {
                        var clipLine = clipLineSegments[j];

                        if (Line.AreParallel(lSegment, clipLine))
                        {
                            var d = lSegment.GetMiddlePoint().GetDistanceTo(clipLine);

                            var uOffset = clipOffsets[j];
                            var crossDist = Math.Abs(uOffset - d);
                            if (crossDist < distance)
                            {
                                distance = crossDist;
                                offset = uOffset;
                            }
                        }
                    }

                    outputOffsets[i] = offset;
                }

                return outputOffsets.ToList();
            }
        }

        /// <summary>
        /// Gives each segment a horizontal step of cot(pitch)/cot(minPitch) * baseOffset, so the
        /// flattest segment steps baseOffset, and returns the rise per step as tan(minPitch) *
        /// baseOffset. Pitches 45 and 60 with base 0.2 give steps 0.2 and about 0.115 and a rise of
        /// 0.2; 0.2/0.115 is about 1.73, which is tan 60.
        /// </summary>
        private List<double> CalculateRealOffsetsPerSegment(double baseOffset, List<double> pitchAnglePerSegmentDegrees, out double offsetZSpacing)
        {
            var offsets = new double[pitchAnglePerSegmentDegrees.Count];

            var minPitchDegrees = pitchAnglePerSegmentDegrees[0];

            for (int i = 1; i < pitchAnglePerSegmentDegrees.Count; i++)
            {
                if (pitchAnglePerSegmentDegrees[i] < minPitchDegrees) minPitchDegrees = pitchAnglePerSegmentDegrees[i];
            }

            var minPitchRadians = minPitchDegrees / 180 * Math.PI;

            for (int i = 0; i < pitchAnglePerSegmentDegrees.Count; i++)
            {
                var radians = pitchAnglePerSegmentDegrees[i] / 180 * Math.PI;
                var offsetForSegment = 1.0 / Math.Tan(radians) / (1.0 / Math.Tan(minPitchRadians)) * baseOffset;
                offsets[i] = offsetForSegment;
            }

            offsetZSpacing = Math.Tan(minPitchRadians) * baseOffset;

            return offsets.ToList();
        }

        /// <summary>
        /// Checks that all polylines have aligned starting point and consistent direction. The first polyline dictates the rest
        /// </summary>
        private List<Polyline> EnsureAlignment(List<Polyline> outlines)
        {
            // Works on clones, so the caller's rings are not changed.
            var clones = outlines.Select(x => x.Clone()).ToList();

            // Only the first ring's orientation is set; each later ring is aligned to the ring
            // before it.
            if (!clones[0].IsCounterClockwiseFromTop()) clones[0].Reverse();

            var mostRemotePointIndex = FindTheMostRemoteVertexOnPolyline(clones[0]);
            clones[0] = clones[0].GetWithNewLoopStart(mostRemotePointIndex);

            for (int i = 0; i < clones.Count - 1; i++)
            {
                clones[i+1] = clones[i + 1].GetWithLoopStartAlignedTo(clones[i]);
            }

            return clones;
        }

        /// <summary>
        /// Returns the index of the vertex whose nearest other vertex is farthest away; ties keep
        /// the lower index. In a 10 by 10 square with an extra vertex 0.1 from a corner, those two
        /// score 0.1 and the rest 10, so the first vertex scoring 10 wins.
        /// </summary>
        private int FindTheMostRemoteVertexOnPolyline(Polyline polyline)
        {
            var testPoints = new List<Point>();
            // The closing duplicate is left out; otherwise the first point would score zero.
            if (polyline.IsClosed()) testPoints.AddRange(polyline.Points.Take(polyline.Points.Count - 1));
            else testPoints.AddRange(polyline.Points);

            int outputI = 0;
            // A lone test point scores infinity, and index 0 is returned.
            double maxMinDistance = SmallestDistance(testPoints, 0);

            for (int i = 1; i < testPoints.Count; i++)
            {
                var smallestDistance = SmallestDistance(testPoints, i);
                if (smallestDistance > maxMinDistance)
                {
                    maxMinDistance = smallestDistance;
                    outputI = i;
                }
            }

            return outputI;
        }

        /// <summary>
        /// Distance from the point at subjectIndex to its nearest other point, or infinity if it is
        /// the only point.
        /// </summary>
        private double SmallestDistance(List<Point> testPoints, int subjectIndex)
        {
            double distance = double.PositiveInfinity;
            var p1 = testPoints[subjectIndex];

            for (int i = 0; i < testPoints.Count; i++)
            {
                if (i == subjectIndex) continue;
                var p2 = testPoints[i];
                var d = p1.GetDistanceTo(p2);
                if (d < distance) distance = d;
            }

            return distance;
        }

        /// <summary>
        /// Shrinks each outline in XY by 0.05 (twice SimplificationTolerance), grows each result
        /// back by 0.05, and restores the outline's Z. Parts narrower than about 0.1 vanish and
        /// narrow necks split apart; an empty result means the outline is gone.
        /// </summary>
        private List<Polyline> GetCleanedOutlines(List<Polyline> outlines)
        {
            var coefficient = 2.0;

            var clipperOffest_fallback = new List<Polyline>();

            for (int i = 0; i < outlines.Count; i++)
            {
                var z = outlines[i].Points[0].Z;
                var targetPlane = new Plane(new Point(0, 0, z), Vector.CreateXUnit(), Vector.CreateYUnit());

                var offsetInward = outlines[i].CreateProjection(Plane.CreateWorldXY()).OffsetWithClipper(-SimplificationTolerance * coefficient, false);

                // Only the first polygon of each regrowth is kept.
                clipperOffest_fallback.AddRange(
                    offsetInward.Select(o => o.OffsetWithClipper(SimplificationTolerance * coefficient, false)[0].CreateProjection(targetPlane))
                );
            }
            return clipperOffest_fallback;
        }

        /// <summary>
        /// Gets all the outlines that are located on the same level as the subject (within a tolerance). The outlinessr are returned as 2D projections.
        /// </summary>
        private List<Polyline> GetOutlinesFromTheSameLevel(Polyline subject, List<List<Polyline>> lofts)
        {
            var z = subject.Points[0].Z;

            var outlines = new List<Polyline>();

            for (int i = 0; i < lofts.Count; i++)
            {
                for (int j = 0; j < lofts[i].Count; j++)
                {
                    // Only first-point Z values are compared, within 1e-8; levels computed the
                    // same way match exactly.
                    if (Math.Abs(lofts[i][j].Points[0].Z - z) <= 1e-08)
                    {
                        outlines.Add(lofts[i][j].CreateProjection(Plane.CreateWorldXY()));
                    }
                }
            }

            return outlines;
        }

        /// <summary>
        /// Returns the first region of the intersection with rings at the same level, put back at
        /// the ring's Z and simplified; with no such rings or no result, the ring is returned
        /// unchanged.
        /// </summary>
        private Polyline IntersectWithAnyOutlineOnTheSameLevel(Polyline outlineToTrim, List<List<Polyline>> lofts)
        {
            var z = outlineToTrim.Points[0].Z;

            var outlines = GetOutlinesFromTheSameLevel(outlineToTrim, lofts);

            if (outlines.Count == 0) return outlineToTrim;

            var output = outlineToTrim.CreateProjection(Plane.CreateWorldXY()).IntersectRegionsWithClipper(outlines);

            var targetPlane = new Plane(new Point(0, 0, z), Vector.CreateXUnit(), Vector.CreateYUnit());

            if (output.intersected.Count < 1) return outlineToTrim;

            return output.intersected[0].CreateProjection(targetPlane).GetSimplified(SimplificationTolerance);
        }

        /// <summary>
        /// Trims the ring by rings at the same level and keeps every remaining piece; with no such
        /// rings or an empty result, the untrimmed ring is returned.
        /// </summary>
        private List<Polyline> TrimWithAnyOutlineOnTheSameLevel(Polyline outlineToTrim, List<List<Polyline>> lofts)
        {
            var z = outlineToTrim.Points[0].Z;

            var outlines = GetOutlinesFromTheSameLevel(outlineToTrim, lofts);

            if (outlines.Count == 0) return new List<Polyline>() { outlineToTrim };

            var output = outlineToTrim.CreateProjection(Plane.CreateWorldXY()).TrimWithClipper(outlines);

            var targetPlane = new Plane(new Point(0, 0, z), Vector.CreateXUnit(), Vector.CreateYUnit());

            if (output.Item1.Count < 1) return new List<Polyline>() { outlineToTrim };

            return
                    output.Item1.Select(
                        x =>
                            x.CreateProjection(targetPlane)
                             .GetSimplified(SimplificationTolerance)
                        ).ToList()
                        ;
        }

        /// <summary>
        /// Lofts the input outline at its own heights up to a flat copy at RoofSlopeBottomEdgeZ,
        /// forming the band below the slopes; with a zero knee height and a level outline, the two
        /// rings coincide.
        /// </summary>
        private Mesh CreateKneeWall()
        {
            Plane targetPlane = new Plane(new Point(0, 0, RoofSlopeBottomEdgeZ), Vector.CreateXUnit(), Vector.CreateYUnit());
            Polyline bottomSouceOutline = BottomOutline.CreateProjection(targetPlane);

           return Mesh.CreateLoft(BottomOutline, bottomSouceOutline);
        }
    }
}
