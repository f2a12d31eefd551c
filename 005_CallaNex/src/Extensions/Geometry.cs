using System;
using System.Collections.Generic;
using System.Linq;
using ClipperLib;
using CallaNex.Buildings.Kernel.Extensions;
using CallaNex.Solvers;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;

namespace CallaNex.Extensions
{
    /// <summary>
    /// Extension helpers for 2D geometry on the XY plane; offsets use the cross product of a
    /// segment direction with +Z, so a positive value moves to the right of the direction of
    /// travel.
    /// </summary>
    public static class Geometry
    {
        /// <summary>
        /// Creates a new Line with the same lenght as this line offset from it on the XY plane (assuming both are on XY plane). 
        /// </summary>
        public static Line Offset(this Line self, double offset)
        {
            if (offset == 0)
                return self.Clone();
            // Direction x Z is the right-hand normal: for a line along +X, offset 2 moves it to y
            // = -2.
            Vector vector = Vector.CalculateCrossProduct(self.Vector.GetUnitized(), Vector.CreateZUnit()) * offset;
            return new Line(self.StartPoint + vector, self.EndPoint + vector);
        }

        /// <summary>
        /// Builds a closed strip from the line and its offset copy, in order start, end, offset
        /// end, offset start, back to start.
        /// </summary>
        public static Polyline OffsetClosed(this Line self, double offset)
        {
            Vector vector = Vector.CalculateCrossProduct(self.Vector.GetUnitized(), Vector.CreateZUnit()) * offset;
            Point a = self.StartPoint;
            Point b = self.EndPoint;
            Point c = self.EndPoint + vector;
            Point d = self.StartPoint + vector;
            return new Polyline(new List<Point> { a, b, c, d, a });
        }

        /// <summary>
        /// Shatters a line into a number of lines at the specified parameters.
        /// </summary>
        /// <param name="self">Line to shatter</param>
        /// <param name="shatterParameters">List of parameters to separate lines. Can also contain 0 and 1, they will be ignored</param>
        /// <returns>List of shattered lines</returns>
        public static List<Line> Shatter(this Line self, List<double> shatterParameters)
        {
            var shatteredLines = new List<Line>();
            var lastCorrectParamter = 0d;
            var sortedShatterParameters = new List<double>(shatterParameters);
            sortedShatterParameters.Sort();

            foreach (var normalizedParameter in sortedShatterParameters)
            {
                // Parameters at or below 0, and ones within 1e-08 of the previous cut, are skipped
                // so no zero-length segment is produced.
                if (normalizedParameter <= 0 || Math.Abs(normalizedParameter - lastCorrectParamter) < 1e-08) continue;
                // Values near 1 would leave a zero-length final piece, so the loop stops and the
                // closing segment below reaches the end point.
                if (normalizedParameter >= 0.99999999) break; //since they are sorted, this is last. Don't add a segment like so: [...lastPoint, endPoint]
                var lastAddedPoint = self.GetPointAtParameter(lastCorrectParamter);
                var currentPoint = self.GetPointAtParameter(normalizedParameter);
                shatteredLines.Add(new Line(lastAddedPoint, currentPoint));
                lastCorrectParamter = normalizedParameter;
            }

            // The final piece always runs from the last cut to the end point, so an empty
            // parameter list returns the whole line as one segment.
            var startPoint = self.GetPointAtParameter(lastCorrectParamter);
            var endPoint = self.EndPoint;
            shatteredLines.Add(new Line(startPoint, endPoint));
            return shatteredLines;
        }

        /// <summary>
        /// Touching means a vertex of either polyline lies within 0.001 of the other, so both
        /// directions are checked; crossing edges with no shared vertex do not count.
        /// </summary>
        public static bool IsTouching(this Polyline self, Polyline other)
        {
            if (self.HasVertexTouching(other)) return true;
            if (other.HasVertexTouching(self)) return true;
            return false;
        }

        ///Checks if this polyline has atleast one vertex in the method's parameter polyline's path
        private static bool HasVertexTouching(this Polyline self, Polyline other)
        {
            var closestIndex = 0;
            // Reads Points[0] without a check, so the other polyline must have at least one point.
            var minDistance = self.GetDistanceTo(other.Points[0]);
            for (var i = 1; i < other.Points.Count; i++)
            {
                var d = self.GetDistanceTo(other.Points[i]);
                if (d < minDistance)
                {
                    closestIndex = i;
                    minDistance = d;
                }
            }

            var closestPoint = other.Points[closestIndex];
            // The returned closest point is not used; only minDistance decides the result.
            self.GetClosestPoint(closestPoint);
            if (minDistance < 0.001)
                return true;
            return false;
        }

        /// <summary>
        /// Offsets every segment of the polyline by its own offset value and joins the offset segments into a new polyline.
        /// When removing self intersections, the longest part is kept. For a closed polyline that is a valid region,
        /// only parts that are valid 2D polygons with counter clockwise orientation are considered.
        /// </summary>
        /// <param name="tryRemoveSelfIntersections">should only remain true for open polylines because its results are unpredictable in closed regions</param>
        public static Polyline VariableOffset(this Polyline polyline, double[] offsets, bool tryRemoveSelfIntersections = true)
        {
            var orientedPolyline = polyline.Clone();
            var polylineIsClosed = orientedPolyline.IsClosed();
            var closedPolylinesHaveValidRegion = true;// false : open polylines, true when closed and valid regions
            if (polylineIsClosed)
            {
                closedPolylinesHaveValidRegion = orientedPolyline.IsValid2DPolygon();
                // Closed input is turned counter clockwise so the right-hand normal of each
                // segment points the same way for every outline; the offsets are reversed with it
                // so each value stays with its own edge.
                if (!polyline.IsCounterClockwiseFromTop())
                {
                    offsets = offsets.Reverse().ToArray();
                    orientedPolyline.Reverse();
                }
            }
            var segments = orientedPolyline.GetSegments();

            var offsetedSegments = new Line[segments.Count];

            var polylineVertices = new List<Point>();
            for (var i = 0; i < segments.Count; i++)
            {
                var segmentUnitVersorPerpandecularOnSegment = Vector.CalculateCrossProduct(segments[i].Vector.GetUnitized(), Vector.CreateZUnit());
                // When there are fewer offsets than segments the last offset is reused for the
                // remaining ones; an empty array throws.
                var segmentOffset = offsets[i >= offsets.Length ? offsets.Length - 1 : i];
                var offsetVector = segmentUnitVersorPerpandecularOnSegment * segmentOffset;
                var offsetSegment = new Line(segments[i].StartPoint + offsetVector, segments[i].EndPoint + offsetVector);
                offsetedSegments[i] = offsetSegment;
            }

            if (!polylineIsClosed) polylineVertices.Add(offsetedSegments[0].StartPoint);
            else
                polylineVertices.Add(Line.GetIntersectionForInfiniteLengthOnXY(offsetedSegments.Last(), offsetedSegments[0]));

            for (var i = 1; i < offsetedSegments.Length; i++)
                polylineVertices.Add(Line.GetIntersectionForInfiniteLengthOnXY(offsetedSegments[i - 1], offsetedSegments[i]));

            if (!polylineIsClosed) polylineVertices.Add(offsetedSegments.Last().EndPoint);
            else polylineVertices.Add(polylineVertices[0]);
            // Duplicate neighbours are removed because they would give zero-length segments to the
            // intersection search.
            var result = new Polyline(Point.RemoveOrderNeighbourDuplicates(polylineVertices));

            //ugly , but for now we just take the longest valid part
            if (tryRemoveSelfIntersections)
            {
                // Only parts with the same open or closed state as the input are candidates.
                var partsWithoutSelfIntersections = result.GetNonIntersectingParts().Where(part => part.IsClosed() == polylineIsClosed).ToList();
                var maxLength = Double.NegativeInfinity;
                for (var i = 0; i < partsWithoutSelfIntersections.Count; i++)
                {
                    var currentLenght = partsWithoutSelfIntersections[i].GetLength();
                    // For a valid closed region, parts that are not valid polygons or whose
                    // orientation differs from the oriented input are dropped; for open or invalid
                    // closed input every part can win.
                    if (polylineIsClosed && closedPolylinesHaveValidRegion && !partsWithoutSelfIntersections[i].IsValid2DPolygon()) continue;
                    if (polylineIsClosed && closedPolylinesHaveValidRegion && orientedPolyline.IsCounterClockwiseFromTop() != partsWithoutSelfIntersections[i].IsCounterClockwiseFromTop()) continue;
                    // The longest remaining part wins; if none qualifies the unsplit offset result
                    // is returned.
                    if (maxLength < currentLenght)
                    {
                        result = partsWithoutSelfIntersections[i];
                        maxLength = currentLenght;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Attention: open polylines are always returned
        /// For a closed polyline that is a valid region, parts that are not valid 2D polygons
        /// or have a different orientation than the counter clockwise oriented input are dropped.
        /// 
        /// self Intersectiond Splits => several new Polylines
        /// paramter offsets take the last offset value if a segment fails to found an offset value
        /// </summary>
        public static List<Polyline> VariableOffsetMultiple(this Polyline polyline, double[] offsets, bool tryRemoveSelfIntersections = true)
        {
            var orientedPolyline = polyline.Clone();
            var polylineIsClosed = orientedPolyline.IsClosed();
            var closedPolylinesHaveValidRegion = true;// false : open polylines, true when closed and valid regions
            if (polylineIsClosed)
            {
                closedPolylinesHaveValidRegion = orientedPolyline.IsValid2DPolygon();
                if (!polyline.IsCounterClockwiseFromTop())
                {
                    offsets = offsets.Reverse().ToArray();
                    orientedPolyline.Reverse();
                }
            }

            // Near-collinear vertices within 0.001 are merged before offsetting, as two almost
            // parallel edges have an unstable intersection point.
            var originalSegments = orientedPolyline.GetSegments();
            orientedPolyline = orientedPolyline.GetSimplified(0.001);
            var segments = orientedPolyline.GetSegments();

            var offsetedSegments = new Line[segments.Count];

            var polylineVertices = new List<Point>();
            for (var i = 0; i < segments.Count; i++)
            {
                var segmentUnitVersorPerpandecularOnSegment = Vector.CalculateCrossProduct(segments[i].Vector.GetUnitized(), Vector.CreateZUnit());
                var originalIndex = FindOriginalSegmentIndex(originalSegments, segments[i].StartPoint, i);
                var segmentOffset = offsets[originalIndex >= offsets.Length ? offsets.Length - 1 : originalIndex];
                var offsetVector = segmentUnitVersorPerpandecularOnSegment * segmentOffset;
                var offsetSegment = new Line(segments[i].StartPoint + offsetVector, segments[i].EndPoint + offsetVector);
                offsetedSegments[i] = offsetSegment;
            }

            if (!polylineIsClosed)
                polylineVertices.Add(offsetedSegments[0].StartPoint);
            else
                polylineVertices.Add(Line.GetIntersectionForInfiniteLengthOnXY(offsetedSegments.Last(), offsetedSegments[0]));

            for (var i = 1; i < offsetedSegments.Length; i++)
                polylineVertices.Add(Line.GetIntersectionForInfiniteLengthOnXY(offsetedSegments[i - 1], offsetedSegments[i]));

            if (!polylineIsClosed)
                polylineVertices.Add(offsetedSegments.Last().EndPoint);
            else
                polylineVertices.Add(polylineVertices[0]);
            var result = new Polyline(Point.RemoveOrderNeighbourDuplicates(polylineVertices));

            var offsetPolylines = new List<Polyline>();
            if (tryRemoveSelfIntersections)
            {
                var partsWithoutSelfIntersections = result.GetNonIntersectingParts().Where(part => part.IsClosed() == polylineIsClosed).ToList();
                for (var i = 0; i < partsWithoutSelfIntersections.Count; i++)
                {
                    if (polylineIsClosed && closedPolylinesHaveValidRegion && !partsWithoutSelfIntersections[i].IsValid2DPolygon()) continue;
                    if (polylineIsClosed && closedPolylinesHaveValidRegion && orientedPolyline.IsCounterClockwiseFromTop() != partsWithoutSelfIntersections[i].IsCounterClockwiseFromTop()) continue;
                    offsetPolylines.Add(partsWithoutSelfIntersections[i]);
                }
            }
            else offsetPolylines.Add(result);

            // The kept parts are merged so overlapping pieces come back as single regions.
            offsetPolylines = Polyline.CalculateRegionsUnion(offsetPolylines);

            return offsetPolylines;
        }

        private static int FindOriginalSegmentIndex(IList<Line> originalSegments, Point start, int fallback)
        {
            for (var k = 0; k < originalSegments.Count; k++)
                if (Math.Abs(originalSegments[k].StartPoint.X - start.X) < 0.001 && Math.Abs(originalSegments[k].StartPoint.Y - start.Y) < 0.001)
                    return k;
            return fallback;
        }

        /// <summary>
        /// Polyline should be planar on XY plane, cannot be a collection/sequence of different Polylines.
        /// </summary>
        public static List<Polyline> OffsetWithClipper(this Polyline self, double offset, bool roundCorners = false)
        {
            if (offset == 0)
                return new List<Polyline> { self.Clone() };
            PolyTree offsettedPolyTree;
            if (!roundCorners)
                offsettedPolyTree = ClipperConverter.CreateClipperPolyTree(self.Points, Math.Abs(offset), EndType.etClosedLine, JoinType.jtMiter);
            else
                offsettedPolyTree = ClipperConverter.CreateClipperPolyTree(self.GetWithSmoothCorners(0.1, 7, FilletFilter.Both, 2d, InterpolationType.Linear).Points, Math.Abs(offset), EndType.etClosedLine, JoinType.jtMiter);
            var (positiveSafeOffsets, negativeSafeOffsets) = ClipperConverter.GetUnsafeResultsFromPolyTreeForClosedPolyline(offsettedPolyTree);
            // Negative offsets return the inner results, positive the outer ones.
            return offset < 0 ? negativeSafeOffsets : positiveSafeOffsets;
        }

        /// <summary>
        /// Polylines should be planar on XY plane, cannot be a collection/sequence of different Polylines. 
        /// </summary>
        public static (List<Polyline> inside, List<Polyline> outside) TrimWithClipper(this Polyline self, List<Polyline> trimmingPolylines)
        {
            if (self == null)
                throw new ArgumentNullException(nameof(self), "Trimmed Polyline cannot be null");
            if (trimmingPolylines == null)
                throw new ArgumentNullException(nameof(trimmingPolylines), "Trimming Polylines cannot be null");
            if (trimmingPolylines.Count < 1)
                throw new ArgumentException("At least one trimming Polyline is needed", nameof(trimmingPolylines));
            // Difference of self minus all trimming outlines.
            var polyTree = ClipperConverter.CreateClipperRegionPolyTree(new List<Polyline> { self }, trimmingPolylines, ClipType.ctDifference);
            return polyTree.GetUnsafeResultsFromPolyTreeForClosedPolyline();
        }

        /// <summary>
        /// Self must be closed and planar on XY plane, cannot be a collection/sequence of different open Polylines. Output is not assigned to any of the two parent polylines
        /// </summary>
        public static (List<Polyline> intersected, List<Polyline> nonIntersected) IntersectRegionsWithClipper(this Polyline self, List<Polyline> regoinPolylines)
        {
            if (self == null)
                throw new ArgumentNullException(nameof(self), "Subject Polyline cannot be null");
            if (regoinPolylines == null)
                throw new ArgumentNullException(nameof(regoinPolylines), "Region Polylines cannot be null");
            if (regoinPolylines.Count < 1)
                throw new ArgumentException("At least one region Polyline is needed", nameof(regoinPolylines));
            var polyTree = ClipperConverter.CreateClipperRegionPolyTree(new List<Polyline> { self }, regoinPolylines, ClipType.ctIntersection);
            return polyTree.GetUnsafeResultsFromPolyTreeForClosedPolyline();
        }

        public static (List<Polyline> intersected, List<Polyline> nonIntersected) PolylineBoolean(this List<Polyline> subjectA, List<Polyline> subjectB, ClipType type)
        {
            if (subjectA == null)
                throw new ArgumentNullException(nameof(subjectA), "Subject A Polylines cannot be null");
            if (subjectB == null)
                throw new ArgumentNullException(nameof(subjectB), "Subject B Polylines cannot be null");
            var polyTree = ClipperConverter.CreateClipperRegionPolyTree(subjectA, subjectB, type);
            return polyTree.GetUnsafeResultsFromPolyTreeForClosedPolyline();
        }

        public static Interval3D ToOrientedInterval3D(this Polyline polyline)
        {
            var orderedSegments = polyline.GetSegments().OrderByDescending(segment => segment.GetLength()).ToList();
            var biggestSegmentOriginal = orderedSegments.First().Vector;
            // Normal is the longest segment's direction turned 90 degrees on XY, so the box aligns
            // with the longest edge.
            var normal = new Vector(-1 * biggestSegmentOriginal.Y, biggestSegmentOriginal.X, 0);
            var plane = new Plane(new Point(0, 0, 0), normal, biggestSegmentOriginal);
            var box = new Box(plane, polyline.Points);
            return box.Bounds;
        }

        /// <summary>
        /// Subject must be on XY plane
        /// </summary>
        /// <param name="offset">applied to the polyline center before sampling. Use 0 (zero) to sample the polyline</param>
        public static List<Point> GenerateProximitySamplePoints(this Polyline subject, double offset, double sampleSpacing)
        {
            if (subject == null)
                throw new ArgumentNullException(nameof(subject), "Subject Polyline cannot be null");
            if (sampleSpacing <= 0)
                throw new ArgumentException("Sample spacing must be greater than zero", nameof(sampleSpacing));
            if (offset < 0)
                throw new ArgumentException("Offset must be greater than or equal to zero", nameof(offset));
            if (!subject.IsOnOneXYPlane())
                throw new ArgumentException("Subject Polyline must be planar on XY plane", nameof(subject));

            var subjectPoints = new List<Point>();
            var polyines = new List<Polyline> { subject };
            // An offset band is built around the smoothed outline and only its first result list
            // is sampled.
            if (offset > 0)
                polyines = ClipperConverter.GetUnsafeResultsFromPolyTreeForClosedPolyline(ClipperConverter.CreateClipperPolyTree(subject.GetWithSmoothCorners(0.1, 9, FilletFilter.Both, 2d, InterpolationType.Linear).Points, Math.Abs(offset), EndType.etClosedLine, JoinType.jtMiter)).Item1;
            foreach (var poly in polyines)
            {
                var polyLenght = poly.GetLength();
                // Spacing is shrunk so the length divides evenly: length 10 with spacing 3 gives 4
                // steps of 2.5.
                var numberOfSubdivisions = (int)Math.Ceiling(polyLenght / sampleSpacing);
                // Outlines shorter than one spacing give fewer than 2 subdivisions and add no
                // points.
                if (numberOfSubdivisions < 2)
                    continue;
                subjectPoints.AddRange(poly.DivideByStepLength(polyLenght / numberOfSubdivisions));
            }
            return subjectPoints;
        }
    }
}
