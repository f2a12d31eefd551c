/*
 * Finds XY intersections between a polyline and a line, between two polylines, or of a polyline
 * with itself, plus the closest ray hit on a set of lines. Each polyline routine picks a pruning
 * filter by segment count: no filter for few segments, per-segment boxes for medium counts, a
 * SpatialGrid from 100 segments on. It then runs Intersect.LineSegmentsOnXY on the pairs that pass
 * and turns segment-local parameters into polyline parameters by adding the segment index.
 * CleanAndMergeIntersectionRecords then removes duplicates, drops points covered by overlaps,
 * joins touching overlaps and sorts by ParameterA.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Converters;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Geometry.Intersection
{
    /// <summary>
    /// TryIntersect is a helper class that offers more efficient intersections by comparing bounding boxes first.
    /// </summary>
    public static class TryIntersect
    {
        public static bool PolylineLine(Polyline polyline, Line line, out List<CurveIntersectionRecord> intersections)
        {
            intersections = new List<CurveIntersectionRecord>();
            // The whole-shape box check is an early exit; intersections is left as an empty list,
            // not null, when it fails.
            if (!BoundingBoxesOverlapOnXY(polyline.ToInterval3D(), line.ToInterval3D()))
            {
                return false;
            }

            int polylineSegmentCount = polyline.GetSegmentsCount();
            List<Line> polylineSegments = polyline.GetSegments();

            Func<int, bool> lineBBoxOverlapsSegment;
            if (polylineSegmentCount <= 6)
            {
                // With six or fewer segments the filter passes every index, so each segment gets
                // the exact test.
                lineBBoxOverlapsSegment = i => true;
            }
            else if (polylineSegmentCount >= 100)
            {
                // The line is appended as the last grid entry, at index polylineSegmentCount, so
                // the filter can compare segment i with it; the loop below stops at
                // polylineSegmentCount, so the appended line is never tested as a segment.
                polylineSegments.Add(line);
                SpatialGrid sGrid = new SpatialGrid(polylineSegments);

                lineBBoxOverlapsSegment = i => sGrid.SegmentsMayIntersect(i, polylineSegmentCount);
            }
            else
            {
                // The line's box is computed once and captured; each segment box is built when the
                // filter asks for it.
                Interval3D lineBBox = line.ToInterval3D();
                lineBBoxOverlapsSegment = i =>
                {
                    Interval3D segBBox = polylineSegments[i].ToInterval3D();
                    return BoundingBoxesOverlapOnXY(lineBBox, segBBox);
                };
            }

            for (int i = 0; i < polylineSegmentCount; i++)
            {
                if (!lineBBoxOverlapsSegment(i))
                {
                    continue;
                }

                LineSegmentIntersectionRecord segmentLineIntersectionResult = Intersect.LineSegmentsOnXY(polylineSegments[i], line);
                if (segmentLineIntersectionResult.Type == IntersectionType.Point)
                {
                    // Polyline parameters are the segment index plus the local parameter: a hit
                    // 0.25 along segment 3 gets ParameterA 3.25. ParameterB is not shifted because
                    // the line is a single segment.
                    intersections.Add(new CurveIntersectionRecord(
                        intersectionLocation: polylineSegments[i].GetPointAtParameter(segmentLineIntersectionResult.ParameterA),
                        parameterA: segmentLineIntersectionResult.ParameterA + i,
                        parameterB: segmentLineIntersectionResult.ParameterB
                    ));
                }
                else if (segmentLineIntersectionResult.Type == IntersectionType.Overlap)
                {
                    // An overlap record spans from ParameterA to ParameterAOverlap on the same
                    // segment, both shifted by i like point hits.
                    intersections.Add(new CurveIntersectionRecord(
                        intersectionStart: polylineSegments[i].GetPointAtParameter(segmentLineIntersectionResult.ParameterA),
                        intersectionEnd: polylineSegments[i].GetPointAtParameter(segmentLineIntersectionResult.ParameterAOverlap),
                        parameterA1: segmentLineIntersectionResult.ParameterA + i,
                        parameterA2: segmentLineIntersectionResult.ParameterAOverlap + i,
                        parameterB1: segmentLineIntersectionResult.ParameterB,
                        parameterB2: segmentLineIntersectionResult.ParameterBOverlap
                    ));

                    // Overlaps are only ever defined by two intersections. Let's add another intersection so that an overlap can be recognized.
                    intersections.Add(new CurveIntersectionRecord(
                        intersectionLocation: polylineSegments[i].GetPointAtParameter(segmentLineIntersectionResult.ParameterAOverlap),
                        parameterA: segmentLineIntersectionResult.ParameterAOverlap + i,
                        parameterB: segmentLineIntersectionResult.ParameterBOverlap
                    ));
                }
            }

            // The line is wrapped as a two-point polyline so the cleanup can compare its
            // parameters under the same polyline rules as the other routines.
            intersections = CleanAndMergeIntersectionRecords(intersections, polyline, new Polyline(new List<Point> { line.StartPoint, line.EndPoint }));
            return intersections.Count > 0;
        }

        public static bool PolylinePolyline(Polyline polylineA, Polyline polylineB, out List<CurveIntersectionRecord> intersections)
        {
            intersections = new List<CurveIntersectionRecord>();
            if (!BoundingBoxesOverlapOnXY(polylineA.ToInterval3D(), polylineB.ToInterval3D()))
            {
                return false;
            }
            List<Line> polylineASegments = polylineA.GetSegments();
            List<Line> polylineBSegments = polylineB.GetSegments();

            Func<int, int, bool> segmentBBoxOverlapsSegment;
            // The thresholds use the combined segment count of both polylines; every i, j pair
            // that passes the filter is tested below.
            if (polylineASegments.Count + polylineBSegments.Count <= 12)
            {
                segmentBBoxOverlapsSegment = (i, j) => true;
            }
            else if (polylineASegments.Count + polylineBSegments.Count >= 100)
            {
                List<Line> segments = polylineASegments.Concat(polylineBSegments).ToList();
                SpatialGrid sGrid = new SpatialGrid(segments);

                // A and B segments share one grid with A first, so B's index j is shifted by A's
                // segment count to find its entry.
                segmentBBoxOverlapsSegment = (i, j) => sGrid.SegmentsMayIntersect(i, j + polylineASegments.Count);
            }
            else
            {
                List<Interval3D> boxesA = polylineASegments.Select(s => s.ToInterval3D()).ToList();
                List<Interval3D> boxesB = polylineBSegments.Select(s => s.ToInterval3D()).ToList();
                // Each segment box is computed once up front, since it is reused for every pair it
                // takes part in.
                segmentBBoxOverlapsSegment = (i, j) => BoundingBoxesOverlapOnXY(boxesA[i], boxesB[j]);
            }

            // Every A segment is tested against every B segment; B parameters are offset by j so
            // they become parameters along polylineB.
            for (int i = 0; i < polylineASegments.Count; i++)
            {
                for (int j = 0; j < polylineBSegments.Count; j++)
                {
                    if (!segmentBBoxOverlapsSegment(i, j))
                    {
                        continue;
                    }

                    LineSegmentIntersectionRecord segmentSegmentIntersectionResult = Intersect.LineSegmentsOnXY(polylineASegments[i], polylineBSegments[j]);
                    if (segmentSegmentIntersectionResult.Type == IntersectionType.Point)
                    {
                        intersections.Add(new CurveIntersectionRecord(
                            intersectionLocation: polylineASegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterA),
                            parameterA: segmentSegmentIntersectionResult.ParameterA + i,
                            parameterB: segmentSegmentIntersectionResult.ParameterB + j
                        ));
                    }
                    else if (segmentSegmentIntersectionResult.Type == IntersectionType.Overlap)
                    {
                        intersections.Add(new CurveIntersectionRecord(
                            intersectionStart: polylineASegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterA),
                            intersectionEnd: polylineASegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterAOverlap),
                            parameterA1: segmentSegmentIntersectionResult.ParameterA + i,
                            parameterA2: segmentSegmentIntersectionResult.ParameterAOverlap + i,
                            parameterB1: segmentSegmentIntersectionResult.ParameterB + j,
                            parameterB2: segmentSegmentIntersectionResult.ParameterBOverlap + j
                        ));

                        // Overlaps are only ever defined by two intersections. Let's add another intersection so that an overlap can be recognized.
                        intersections.Add(new CurveIntersectionRecord(
                            intersectionLocation: polylineASegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterAOverlap),
                            parameterA: segmentSegmentIntersectionResult.ParameterAOverlap + i,
                            parameterB: segmentSegmentIntersectionResult.ParameterBOverlap + j
                        ));
                    }
                }
            }

            intersections = CleanAndMergeIntersectionRecords(intersections, polylineA, polylineB);
            return intersections.Count > 0;
        }

        public static bool PolylineSelf(Polyline polyline, out List<CurveIntersectionRecord> intersections)
        {
            intersections = new List<CurveIntersectionRecord>();
            // There is no whole-shape box check here, since a polyline's box always overlaps
            // itself.
            List<Line> polylineSegments = polyline.GetSegments();

            Func<int, int, bool> segmentBBoxOverlapsSegment;
            if (polylineSegments.Count <= 8)
            {
                segmentBBoxOverlapsSegment = (i, j) => true;
            }
            else if (polylineSegments.Count >= 100)
            {
                SpatialGrid sGrid = new SpatialGrid(polylineSegments);

                // Both indices refer to the same segment list, so they go to the grid unchanged.
                segmentBBoxOverlapsSegment = (i, j) => sGrid.SegmentsMayIntersect(i, j);
            }
            else
            {
                List<Interval3D> boundingBoxes = polylineSegments.Select(s => s.ToInterval3D()).ToList();
                segmentBBoxOverlapsSegment = (i, j) => BoundingBoxesOverlapOnXY(boundingBoxes[i], boundingBoxes[j]);
            }

            bool polylineIsClosed = polyline.IsClosed();

            // j starts at i + 2 so adjacent segments, which share a vertex, are not reported as
            // intersecting there; i stops two short of the end because no non-adjacent later
            // segment would remain.
            for (int i = 0; i < polylineSegments.Count - 2; i++)
            {
                for (int j = i + 2; j < polylineSegments.Count; j++)
                {
                    // In a closed polyline the last segment ends where the first begins, so that
                    // pair is adjacent too: for a closed square with segments 0 to 3, only the
                    // pairs (0, 2) and (1, 3) are tested.
                    if (i == 0 && polylineIsClosed && j == polylineSegments.Count - 1)
                    {
                        continue;
                    }
                    if (!segmentBBoxOverlapsSegment(i, j))
                    {
                        continue;
                    }

                    LineSegmentIntersectionRecord segmentSegmentIntersectionResult = Intersect.LineSegmentsOnXY(polylineSegments[i], polylineSegments[j]);
                    if (segmentSegmentIntersectionResult.Type == IntersectionType.Point)
                    {
                        intersections.Add(new CurveIntersectionRecord(
                            intersectionLocation: polylineSegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterA),
                            parameterA: segmentSegmentIntersectionResult.ParameterA + i,
                            parameterB: segmentSegmentIntersectionResult.ParameterB + j
                        ));
                    }
                    else if (segmentSegmentIntersectionResult.Type == IntersectionType.Overlap)
                    {
                        intersections.Add(new CurveIntersectionRecord(
                            intersectionStart: polylineSegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterA),
                            intersectionEnd: polylineSegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterAOverlap),
                            parameterA1: segmentSegmentIntersectionResult.ParameterA + i,
                            parameterA2: segmentSegmentIntersectionResult.ParameterAOverlap + i,
                            parameterB1: segmentSegmentIntersectionResult.ParameterB + j,
                            parameterB2: segmentSegmentIntersectionResult.ParameterBOverlap + j
                        ));

                        // Overlaps are only ever defined by two intersections. Let's add another intersection so that an overlap can be recognized.
                        intersections.Add(new CurveIntersectionRecord(
                            intersectionLocation: polylineSegments[i].GetPointAtParameter(segmentSegmentIntersectionResult.ParameterAOverlap),
                            parameterA: segmentSegmentIntersectionResult.ParameterAOverlap + i,
                            parameterB: segmentSegmentIntersectionResult.ParameterBOverlap + j
                        ));
                    }
                }
            }

            // Both sides of every record belong to the same polyline, so it is passed as both A
            // and B.
            intersections = CleanAndMergeIntersectionRecords(intersections, polyline, polyline);
            return intersections.Count > 0;
        }

        private static List<CurveIntersectionRecord> CleanAndMergeIntersectionRecords(List<CurveIntersectionRecord> curveIntersectionRecords, Polyline polylineA, Polyline polylineB)
        {
            List<CurveIntersectionRecord> results = new List<CurveIntersectionRecord>();
            // alreadyAdded marks records found equal to an earlier kept record; in each group of
            // equal records, the first one in input order is the one kept.
            bool[] alreadyAdded = new bool[curveIntersectionRecords.Count];

            // Remove duplicates within tolerance
            for (int i = 0; i < curveIntersectionRecords.Count; i++)
            {
                if (!alreadyAdded[i])
                {
                    results.Add(curveIntersectionRecords[i]);
                    for (int j = i + 1; j < curveIntersectionRecords.Count; j++)
                    {
                        // Note that ToleranceEquals for polyline intersection results will compare this less strictly.
                        // For example, a closed polyline has a start and end point that are equal in space, but the CurveIntersectionRecords will not return true for this, when t = 0 and t = Point.Count - 1.
                        if (curveIntersectionRecords[i].ToleranceEquals(curveIntersectionRecords[j], polylineA, polylineB))
                        {
                            alreadyAdded[j] = true;
                        }
                    }
                }
            }

            // Remove point intersection results that equal overlap intersection results within tolerance
            List<int> pointIndicesToRemove = new List<int>();
            // A point record is dropped when some overlap record starts at the same location with
            // equal A and B parameters, using the closed-polyline parameter rule.
            for (int i = 0; i < results.Count; i++)
            {
                if (!results[i].IsPoint)
                {
                    continue;
                }

                foreach (var result in results)
                {
                    if (result.IsPoint)
                    {
                        continue;
                    }
                    if (results[i].IntersectionPoint.ToleranceEquals(result.IntersectionPoint))
                    {
                        if (!PolylineParametersAreEqual(polylineA, results[i].ParameterA, polylineA, result.ParameterA))
                        {
                            continue;
                        }
                        if (!PolylineParametersAreEqual(polylineB, results[i].ParameterB, polylineB, result.ParameterB))
                        {
                            continue;
                        }
                        pointIndicesToRemove.Add(i);
                        break;
                    }
                }
            }
            // The indices were collected in ascending order, so removing from the back keeps the
            // indices still to be removed valid.
            for (int i = pointIndicesToRemove.Count - 1; i >= 0; i--)
            {
                results.RemoveAt(pointIndicesToRemove[i]);
            }

            // Merging of Overlap Intersection Records
            // -> combine them if they are consecutive in the intersectionrecords (i.e. no other results are in between)
            // Note: this could also be optimized, but would be more complex. Currently, all intersections are compared with all other intersections. If the results were sorted, comparing could stop after the first point intersection result
            // Since two records are merged into one, restarting the loop is necessary
            bool changes;
            // The loop ends only after a full pass merges nothing, so a chain of three touching
            // overlaps becomes one record after two merges.
            do
            {
                changes = false;
                for (int i = 0; i < results.Count - 1; i++)
                {
                    for (int j = i + 1; j < results.Count; j++)
                    {
                        if (TryMergeConsecutiveOverlaps(results[i], results[j], polylineA, polylineB, out CurveIntersectionRecord mergedResults))
                        {
                            // The merged record takes i's place and j is removed, so the earlier
                            // record keeps its position in the list.
                            results[i] = mergedResults;
                            results.RemoveAt(j);
                            changes = true;
                            break;
                        }
                    }
                    if (changes)
                    {
                        break;
                    }
                }
            } while (changes);

            // Sort intersection records by ParameterA
            return results.OrderBy(record => record.ParameterA).ToList();
        }

        /// <summary>
        /// Joins two overlap records when one ends exactly where the other begins, both in location
        /// and in the parameters on both polylines. On failure mergedOverlaps is simply recordA and
        /// the caller ignores it.
        /// </summary>
        private static bool TryMergeConsecutiveOverlaps(CurveIntersectionRecord recordA, CurveIntersectionRecord recordB, Polyline polylineA, Polyline polylineB, out CurveIntersectionRecord mergedOverlaps)
        {
            mergedOverlaps = recordA;
            // quick catch:
            if (!recordA.IsOverlap || !recordB.IsOverlap)
            {
                return false;
            }

            // case 1: recordA is before recordB
            if (recordA.IntersectionPoint2.ToleranceEquals(recordB.IntersectionPoint) &&
                PolylineParametersAreEqual(polylineA, recordA.ParameterA2, polylineA, recordB.ParameterA) &&
                PolylineParametersAreEqual(polylineB, recordA.ParameterB2, polylineB, recordB.ParameterB))
            {
                // Example: A covering parameters 1.5 to 2.0 and B covering 2.0 to 2.7 become one
                // record from 1.5 to 2.7, taking the start from A and the end from B.
                mergedOverlaps = new CurveIntersectionRecord(
                    recordA.IntersectionPoint, recordB.IntersectionPoint2, // IntersectionPoints
                    recordA.ParameterA, recordB.ParameterA2, // ParameterA
                    recordA.ParameterB, recordB.ParameterB2 // ParameterB
                    );
                return true;
            }

            // case 2: recordB is before recordA
            if (recordA.IntersectionPoint.ToleranceEquals(recordB.IntersectionPoint2) &&
                PolylineParametersAreEqual(polylineA, recordA.ParameterA, polylineA, recordB.ParameterA2) &&
                PolylineParametersAreEqual(polylineB, recordA.ParameterB, polylineB, recordB.ParameterB2))
            {
                // The mirror of case 1: B's start and A's end bound the merged record.
                mergedOverlaps = new CurveIntersectionRecord(
                    recordB.IntersectionPoint, recordA.IntersectionPoint2, // IntersectionPoints
                    recordB.ParameterA, recordA.ParameterA2, // ParameterA
                    recordB.ParameterB, recordA.ParameterB2 // ParameterB
                    );
                return true;
            }

            return false;
        }

        private static bool PolylineParametersAreEqual(Polyline polylineA, double parameterA, Polyline polylineB, double parameterB)
        {
            // A closed polyline's last point repeats its first, so parameter Points.Count - 1 is
            // mapped to 0: in a closed square of five points, parameters 4 and 0 compare equal.
            if (polylineA.IsClosed() && parameterA.NumericalToleranceEquals(polylineA.Points.Count - 1))
            {
                parameterA = 0;
            }
            if (polylineB.IsClosed() && parameterB.NumericalToleranceEquals(polylineB.Points.Count - 1))
            {
                parameterB = 0;
            }
            return parameterA.NumericalToleranceEquals(parameterB);
        }

        /// <summary>
        /// Returns true and sets closestHit to the nearest hit along the ray; when nothing is hit
        /// it returns false and closestHit holds a point with NaN coordinates, because the ref
        /// value is always overwritten.
        /// </summary>
        public static bool RayLinesClosest(Ray ray, List<Line> lines, ref Point closestHit)
        {
            var boundingBox = new List<IGeometryElement>(lines) { ray.Origin }.ToInterval3D();

            // The ray becomes a finite segment as long as the diagonal of the box around all lines
            // and the origin, plus a small margin, so from the origin it reaches every point of
            // every line.
            double maxRayLength = boundingBox.GetDiagonalLength() + 0.0001;

            double closestHitParameter = double.PositiveInfinity;
            closestHit = new Point(double.NaN, double.NaN, double.NaN);

            bool result = false;
            Line rayLine = ray.ToLine(maxRayLength);
            foreach (Line line in lines)
            {
                if (Line.AreParallel(rayLine, line) || !Line.DoIntersectOnXY(rayLine, line))
                {
                    continue;
                }

                Point intersectionPoint = Line.GetIntersectionOnXY(rayLine, line);
                double rayParameter = rayLine.GetClosestPointParameterOnLine(intersectionPoint);
                double lineParameter = line.GetClosestPointParameterOnLine(intersectionPoint);

                // discard intersections behind ray and behind line:
                if (lineParameter < 0 || lineParameter > 1 || rayParameter <= 0.0001)
                {
                    continue;
                }

                // The strict comparison keeps the first line found when two hits are equally far
                // along the ray.
                if (rayParameter < closestHitParameter)
                {
                    result = true;
                    closestHit = intersectionPoint;
                    closestHitParameter = rayParameter;
                }
            }
            return result;
        }

        public static bool BoundingBoxesOverlapOnXY(Interval3D boxA, Interval3D boxB)
        {
            // Each test allows a gap of 0.001, so boxes that just miss still count as overlapping:
            // an A box ending at x = 1.0 and a B box starting at x = 1.0005 pass. Z extents are
            // not checked.
            if (boxA.IntervalX.End + 0.001 < boxB.IntervalX.Start)
            {
                return false;
            }
            if (boxB.IntervalX.End + 0.001 < boxA.IntervalX.Start)
            {
                return false;
            }
            if (boxA.IntervalY.End + 0.001 < boxB.IntervalY.Start)
            {
                return false;
            }
            if (boxB.IntervalY.End + 0.001 < boxA.IntervalY.Start)
            {
                return false;
            }
            return true;
        }
    }
}
