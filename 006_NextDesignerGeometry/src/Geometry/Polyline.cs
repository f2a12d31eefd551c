/*
 * Models an ordered chain of points joined by segments, with at least two points and no
 * zero-length segment; it is closed when its last point repeats its first within tolerance.
 * Positions are given as a length or as a parameter whose integer part picks a segment and whose
 * fraction lies inside it, and splitting methods turn lengths into parameters before cutting.
 * Offsets, hole counts and region booleans go through Clipper via ClipperConverter on world XY,
 * while angle typing and ear clipping need a polygon passing IsValid2DPolygon. Close, Reverse and
 * Move change the stored list in place; most other methods build new instances.
 */
using ClipperLib;
using Newtonsoft.Json;
using NextDesignerGeometry.Converters;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry.Graph;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.GraphTheory;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Geometry
{
    /// <summary>
    /// Both constructors, and JSON reading through the marked one, end in the Points setter, so
    /// every newly built instance has at least two points and no tolerance-equal neighbours.
    /// </summary>
    public class Polyline : IGeometryElement, IMeshRenderable, IPointsConvertable, IAxisBoundable, IComparableWithinTolerance, IJsonConvertable, IClone<Polyline>
    {
        #region PROPERTIES
        /// <summary>
        /// The backing list behind every member. The getter hands out this same list, so callers
        /// and Close can add to it without the setter's checks, and Reverse and Move write to it
        /// directly.
        /// </summary>
        private List<Point> _points;
        public List<Point> Points
        {
            get { return _points; }
            private set
            {
                // Validation runs only when a whole list is assigned. Example: (0,0), (0,0), (1,0)
                // throws at the first pair, and a single point throws on count. Neighbours are
                // compared by tolerance, so nearly coincident points are rejected too, while
                // non-neighbouring repeats such as a closing point are allowed.
                if (value.Count < 2) throw new ArgumentException("Cannot create a Polyline with a list of Points with length < 2");
                for (int i = 0; i < value.Count - 1; i++)
                {
                    if (value[i].ToleranceEquals(value[i + 1])) throw new ArgumentException("Cannot create a Polyline that will contain zero-length segments");
                }
                _points = value;
            }
        }
        #endregion

        #region CONSTRUCTORS
        /// <summary>
        /// Json.NET builds deserialized instances through this constructor, so JSON input passes
        /// the same checks as code. ToList copies the list, so later changes to the caller's list
        /// do not reach this instance.
        /// </summary>
        [JsonConstructor]
        public Polyline(List<Point> points)
        {
            this.Points = points.ToList();
        }
        /// <summary>
        /// Keeps each segment's start and only the last segment's end, so an intermediate end point
        /// is replaced by the next start once they match within tolerance. Example: (0,0)-(1,0) and
        /// (1,0)-(1,1) give points (0,0), (1,0), (1,1); a gap between consecutive segments throws.
        /// </summary>
        public Polyline(List<Line> segments)
        {
            if (segments.Count == 0) throw new ArgumentException("Cannot create a Polyline with 0 segments");
            List<Point> points = new List<Point>();
            for (int i = 0; i < segments.Count; i++)
            {
                Line segment = segments[i];
                points.Add(segment.StartPoint);
                if (i < segments.Count - 1)
                {
                    Line nextSegment = segments[i + 1];
                    if (!segment.EndPoint.ToleranceEquals(nextSegment.StartPoint)) throw new ArgumentException("Segments are not correctly ordered for Polyline");
                }
            }
            points.Add(segments.Last().EndPoint);
            Points = points;
        }
        #endregion

        #region METHODS
        public override string ToString()
        {
            return "Polyline with number of Points: " + Points.Count;
        }

        #region CONVERSION METHODS
        public List<Point> ToPoints()
        {
            // Returns a copy of the list, so adding or removing entries in the result does not
            // touch this polyline.
            return Points.ToList();
        }

        public Interval3D ToInterval3D()
        {
            return Point.CalculateInterval3D(Points);
        }

        public Interval1D ToLengthInterval1D()
        {
            // Spans from zero to the summed segment length, the same range GetPointAtLength and
            // GetParameterAtLength accept.
            return new Interval1D(0, this.GetLength());
        }

        public Line ToLine()
        {
            // Only a two-point polyline qualifies; a collinear polyline with more points is still
            // rejected here, and IsStraight is the test for that shape.
            if (!IsLine()) throw new ArgumentException("Cannot convert Polyline to Line, because it's not Line-like");
            return new Line(Points[0], Points[1]);
        }

        /// <summary>
        /// The converted points go through the constructor again, so if two neighbours convert to
        /// tolerance-equal points the call throws.
        /// </summary>
        public Polyline To2D()
        {
            List<Point> points = new List<Point>();
            foreach (Point point in Points)
            {
                points.Add(point.To2D());
            }
            return new Polyline(points);
        }

        public string ToJson()
        {
            // Serializes the public Points list; FromJson reads it back through the
            // JsonConstructor-marked constructor and its checks.
            return JsonConvert.SerializeObject(this);
        }
        public static Polyline FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Polyline>(jsonString);
        }

        /// <summary>
        /// Vertices are the points in order with a closed loop's repeated end left out, and each
        /// edge carries the distance between its ends. Example: a closed square of five points
        /// gives four vertices and edges 0-1, 1-2, 2-3 and 3-0.
        /// </summary>
        public PointGraph<object> ToDirectedGraph()
        {
            List<Edge<object>> edges = new List<Edge<object>>();

            List<Point> pointsWithoutLast = IsClosed() ? Points.Take(Points.Count - 1).ToList() : Points.ToList();

            // Create edges one by one
            for (int i = 1; i < pointsWithoutLast.Count; i++)
            {
                double distance = pointsWithoutLast[i - 1].GetDistanceTo(pointsWithoutLast[i]);

                edges.Add(new Edge<object>(i - 1, i, distance));
            }

            // Create closing edge, only if polyline is closed
            if (IsClosed())
            {
                double distance = pointsWithoutLast[pointsWithoutLast.Count - 1].GetDistanceTo(pointsWithoutLast[0]);

                // The closing edge goes from the last kept vertex back to vertex 0 instead of to
                // the dropped duplicate, so every edge index stays inside the vertex list.
                edges.Add(new Edge<object>(pointsWithoutLast.Count - 1, 0, distance));
            }


            PointGraph<object> pointGraph = new PointGraph<object>(pointsWithoutLast, edges.ToList());

            return pointGraph;
        }

        #endregion

        public bool IsClosed()
        {
            // Closure is a tolerance test on the two end points, so ends that differ by less than
            // the tolerance count as closed even though no point is literally repeated.
            if (Points.First().ToleranceEquals(Points.Last())) return true;
            return false;
        }

        public void Close()
        {
            // Appends the first point to the stored list through the getter, so the setter's
            // checks are not rerun; an already closed polyline is left unchanged once the count
            // check passes.
            if (Points.Count < 3) throw new ArgumentException("Closing Polyline doesn't work if Points count < 3");
            if (!IsClosed()) Points.Add(Points.First());
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Anything that is not a Polyline, including null, gives false. Polylines go to the
            // private overload, which compares point by point in order, so a reversed or rotated
            // copy of the same loop is not equal.
            Polyline polyline = another as Polyline;
            if (polyline != null && this.ToleranceEquals(polyline))
            {
                return true;
            }
            return false;
        }

        public Mesh ToRenderMesh()
        {
            // Builds one mesh per segment through Line.ToRenderMesh and merges them with
            // Mesh.JoinMeshes.
            List<Line> segments = GetSegments();
            List<Mesh> meshes = new List<Mesh>();
            foreach (Line segment in segments) meshes.Add(segment.ToRenderMesh());

            return Mesh.JoinMeshes(meshes);
        }

        public bool IsLine()
        {
            if (Points.Count == 2) return true;
            return false;
        }

        public bool IsPlanar()
        {
            return Point.AreCoplanar(Points);
        }

        public bool IsOnOneXYPlane()
        {
            return Point.AreOnTheSameXYPlane(Points);
        }

        /// <summary>
        /// Three checks in order: closure, all points at one Z, and exactly one hole in the Clipper
        /// result after mapping from the plane at that Z. The hole count is the only test of the
        /// loop's shape here, and IsCounterClockwiseFromTop, CalculateArea and ear clipping all
        /// depend on this method.
        /// </summary>
        public bool IsValid2DPolygon()
        {
            if (!IsClosed()) return false;
            if (!IsOnOneXYPlane()) return false;
            Plane plane = GetXYPlane();
            if (GetHolesCount(plane) != 1) return false;
            return true;
        }

        /// <summary>
        /// Sums the distances of consecutive points, including a closed loop's closing segment.
        /// Example: (0,0), (3,0), (3,4) gives 3 + 4 = 7.
        /// </summary>
        public double GetLength()
        {
            double length = 0;
            for (int i = 0, count = GetSegmentsCount(); i < count; i++)
            {
                length += Points[i].GetDistanceTo(Points[i + 1]);
            }
            return length;
        }

        /// <summary>
        /// Projection can merge neighbours, for example the two ends of a vertical segment
        /// projected onto an XY plane, and the constructor rejects that; the failure is rethrown as
        /// an ArgumentException carrying the original message.
        /// </summary>
        public Polyline CreateProjection(Plane plane)
        {
            List<Point> projectedPoints = new List<Point>();
            foreach (Point point in Points)
            {
                projectedPoints.Add(point.CreateProjection(plane));
            }
            try
            {
                Polyline newPolyline = new Polyline(projectedPoints);
                return newPolyline;
            }
            catch (Exception e)
            {
                throw new ArgumentException("Couldn't create a projection for Polyline: " + e.Message);
            }
        }

        public List<Line> GetSegments()
        {
            List<Line> lineSegments = new List<Line>();
            for (int i = 0, count = GetSegmentsCount(); i < count; i++)
            {
                lineSegments.Add(GetSegment(i));
            }
            return lineSegments;
        }
        /// <summary>
        /// A closed loop's closing segment is counted because its repeated end point is a real
        /// entry; segment i always runs from point i to point i + 1.
        /// </summary>
        public int GetSegmentsCount()
        {
            return Points.Count - 1;
        }
        public Line GetSegment(int segmentIndex)
        {
            // Valid indices are 0 to GetSegmentsCount() - 1; larger ones read past the point list.
            return new Line(Points[segmentIndex], Points[segmentIndex + 1]);
        }
        public Line GetSegment(double parameter)
        {
            int segmentIndex = GetSegmentIndex(parameter);
            return GetSegment(segmentIndex);
        }
        /// <summary>
        /// Casting truncates toward zero, so 2.7 maps to segment 2, and a parameter equal to the
        /// segment count maps to an index one past the last segment.
        /// </summary>
        public static int GetSegmentIndex(double parameter)
        {
            return (int)parameter;
        }

        public Polyline Clone()
        {
            // Builds a new list from Point.Clone of every point and passes it through the
            // constructor checks.
            return new Polyline(Points.Select(x =>
            {
                return x.Clone();
            }).ToList());
        }


        public IGeometryElement CloneToIGeometryElement()
        {
            return this.Clone();
        }


        public void Reverse()
        {
            // Reverses the stored list in place; a closed loop stays closed because its equal
            // first and last points swap places.
            _points.Reverse();
        }

        public void Move(Vector vector)
        {
            // Builds a translated list and assigns it to the field without passing through the
            // setter.
            _points = _points.Select(x => x + vector).ToList();
        }

        public bool IsStraight()
        {
            // Compares each segment with the next through Line.AreParallel; a two-point polyline
            // has no pair and counts as straight.
            List<Line> segments = GetSegments();
            for (int i = 1; i < segments.Count; i++)
            {
                if (!Line.AreParallel(segments[i - 1], segments[i])) return false;
            }
            return true;
        }
        /// <summary>
        /// Entry i compares segments i and i + 1, so the list has one entry fewer than the segments
        /// and none for a closed loop's closing corner.
        /// </summary>
        public List<bool> AreNeighbourSegmentsParallel()
        {
            List<bool> areParallel = new List<bool>();
            List<Line> segments = GetSegments();
            for (int i = 1; i < segments.Count; i++)
            {
                areParallel.Add(Line.AreParallel(segments[i - 1], segments[i]));
            }
            return areParallel;
        }

        /// <summary>
        /// Angles are determined between a segment and a previous segment (close loop if applicable)
        /// Will give unexpected results for Polyline unless it's a simple convex/concave polygon
        /// </summary>
        /// <returns></returns>
        public List<PolygonAngleType> GetPolygonAngleTypes()
        {
            List<PolygonAngleType> polygonAngleTypes = new List<PolygonAngleType>();
            List<Line> segments = GetSegments();

            // Throws unless the polyline passes IsValid2DPolygon, so callers need a closed flat
            // polygon. In a counterclockwise loop the interior is on the left of travel, so a
            // positive cross product, a left turn, is convex there and concave for a clockwise
            // loop.
            bool isCounterClockwiseFromTop = IsCounterClockwiseFromTop();
            PolygonAngleType typeForPositiveCross = isCounterClockwiseFromTop ? PolygonAngleType.Convex : PolygonAngleType.Concave;
            PolygonAngleType typeForNegativeCross = isCounterClockwiseFromTop ? PolygonAngleType.Concave : PolygonAngleType.Convex;

            //Test for initial Line
            double crossZ;
            // Entry 0 uses the last segment as the incoming edge, which for a closed loop is the
            // edge arriving at the start vertex. Example: counterclockwise square, last direction
            // (0,-1), first (1,0): Z = 0*0 - (-1)*1 = 1, so Convex.
            crossZ = Vector.CalculateCrossProduct(segments[segments.Count - 1].Vector.GetUnitized(), segments[0].Vector.GetUnitized()).Z;
            polygonAngleTypes.Add(GetAngleTypeForCrossProductResult(crossZ, typeForNegativeCross, typeForPositiveCross));

            for (int i = 1; i < segments.Count; i++)
            {
                // Entry i is the corner at point i, between incoming segment i - 1 and outgoing
                // segment i. With unit vectors on one XY plane, the Z value is the sine of the
                // signed turn.
                crossZ = Vector.CalculateCrossProduct(segments[i - 1].Vector.GetUnitized(), segments[i].Vector.GetUnitized()).Z;
                polygonAngleTypes.Add(GetAngleTypeForCrossProductResult(crossZ, typeForNegativeCross, typeForPositiveCross));
            }

            return polygonAngleTypes;
        }
        /// <summary>
        /// Returns one unit vector per point, including a closed loop's repeated end, so the array
        /// lines up with Points by index. The sign rule in the turning branch puts a left turn and
        /// a right turn on the same side of the path, for example the -Y side when travelling along
        /// +X.
        /// </summary>
        public Vector[] GetVertexBisectors()
        {
            bool isClosed = IsClosed();
            int pointCount = Points.Count;

            Vector[] bisectors = new Vector[pointCount];
            List<Line> segments = GetSegments();

            for (int i = 0; i < Points.Count; i++)
            {
                Vector currentVector, previousVector;
                // At the ends of an open polyline the missing neighbour copies the present one,
                // which sends those points to the straight-ahead branch below; a closed loop uses
                // the closing segment instead, giving its first and last points the same bisector.
                if (i == 0)
                {
                    currentVector = segments[i].Vector.GetUnitized();
                    previousVector = isClosed ? segments.Last().Vector.GetUnitized() : currentVector;
                }
                else if (i == pointCount - 1)
                {
                    previousVector = segments[i - 1].Vector.GetUnitized();
                    currentVector = isClosed ? segments[0].Vector.GetUnitized() : previousVector;
                }
                else
                {
                    currentVector = segments[i].Vector.GetUnitized();
                    previousVector = segments[i - 1].Vector.GetUnitized();
                }

                // The product of the two unit vectors is compared with values near -1 and +1 to
                // catch a reversal or a straight continuation before the subtraction below, which
                // would give a near-zero vector for a straight continuation.
                double sumX = previousVector * currentVector;
                Vector bisector;

                // A near-reversal returns the incoming direction itself. The straight case crosses
                // the incoming direction with the Z unit to get a horizontal perpendicular, e.g.
                // (1,0,0) × (0,0,1) = (0,-1,0).
                if (sumX <= -0.99999999)
                    bisector = previousVector;
                else if (sumX >= (0.99999999))
                {
                    bisector = Vector.CalculateCrossProduct(previousVector, Vector.CreateZUnit());
                }
                else
                {
                    // prev - curr points away from the inside of a left turn: prev (1,0), curr
                    // (0,1) gives (0.707,-0.707). A negative 2D cross product marks a right turn
                    // and flips the result: curr (0,-1) gives (-0.707,-0.707), still on the -Y
                    // side.
                    bisector = previousVector - currentVector;
                    bisector = bisector.GetUnitized();

                    if (previousVector.X * currentVector.Y - previousVector.Y * currentVector.X < 0)
                        bisector = bisector.GetReversed();
                }
                bisectors[i] = bisector;
            }
            return bisectors;
        }

        /// <summary>
        /// Pairs each bisector with the point at the same index, so the rays keep the bisectors'
        /// count and order.
        /// </summary>
        public Ray[] GetRayVertexBisectors()
        {
            Vector[] vertexBisectors = GetVertexBisectors();

            Ray[] rayVertexBisectors = new Ray[vertexBisectors.Length];
            for (int i = 0; i < vertexBisectors.Length; i++)
            {
                rayVertexBisectors[i] = new Ray(Points[i], vertexBisectors[i]);
            }

            return rayVertexBisectors;
        }

        /// <summary>
        /// Flips every bisector for a counterclockwise loop and keeps them for a clockwise one, so
        /// the turning-branch bisectors end on the interior side in both orientations. Throws for
        /// anything that is not a valid 2D polygon, because the orientation test requires one.
        /// </summary>
        public Vector[] GetVertexBisectorsPointingInsideRegion()
        {
            Vector[] vertexBisectors = GetVertexBisectors();

            if (IsCounterClockwiseFromTop())
            {
                for (int i = 0; i < vertexBisectors.Length; i++)
                {
                    vertexBisectors[i] = vertexBisectors[i].GetReversed();
                }
            }

            return vertexBisectors;
        }

        /// <summary>
        /// Same pairing as GetRayVertexBisectors, using the orientation-adjusted directions.
        /// </summary>
        public Ray[] GetRayVertexBisectorsPointingInsideRegion()
        {
            Vector[] vertexBisectors = GetVertexBisectorsPointingInsideRegion();

            Ray[] rayVertexBisectors = new Ray[vertexBisectors.Length];
            for (int i = 0; i < vertexBisectors.Length; i++)
            {
                rayVertexBisectors[i] = new Ray(Points[i], vertexBisectors[i]);
            }

            return rayVertexBisectors;
        }

        /// <summary>
        /// Only the exception whose message matches the one IsCounterClockwiseFromTop raises is
        /// caught, compared case-insensitively; it can come from the flattened copy or from a
        /// reduced loop inside the ear search, since GetPolygonAngleTypes checks orientation there.
        /// The retry starts the loop at the middle of the first segment, which adds one vertex, and
        /// a failure on the retry is not caught.
        /// </summary>
        public Mesh TriangulateUsingEarClipping(bool flipFacesUp = false)
        {
            try
            {
                return UseEarClippingAlgorithm(flipFacesUp);
            }
            catch (ArgumentException e) when (e.Message.Equals("Polyline should be a valid 2D polygon to determine orientation", StringComparison.InvariantCultureIgnoreCase))
            {
                // Retry with the loop starting in the middle of the first segment
                return GetWithNewLoopStart(0.5).UseEarClippingAlgorithm(flipFacesUp);
            }
        }

        public bool IsOnPlane(Plane plane)
        {
            // Delegates to Point.AreOnPlane for the whole list.
            return Point.AreOnPlane(Points, plane);
        }

        /// <summary>
        /// Shoelace sum over X and Y only: each point is paired with the next, wrapping by modulo,
        /// and a closed loop's repeated end adds a zero term against point 0. Example: square
        /// (0,0), (2,0), (2,2), (0,2), (0,0) sums 0 + 4 + 4 + 0 + 0 = 8, so the area is 4.
        /// </summary>
        public double CalculateArea()
        {
            if (!IsValid2DPolygon()) throw new ArgumentException("It should be a valid 2d polygon to calculate area for it");

            //using cross-multiplication
            double area = 0.0;
            for (int i = 0; i <= Points.Count - 1; i++)
            {
                int j = (i + 1) % Points.Count;

                area += Points[i].X * Points[j].Y;
                area -= Points[i].Y * Points[j].X;
            }
            return Math.Abs(area / 2);
        }

        /// <summary>
        /// The same signed shoelace sum as CalculateArea without halving; a positive sum means
        /// counterclockwise seen from +Z, and a zero sum returns false. The square above sums +8,
        /// so it is counterclockwise.
        /// </summary>
        public bool IsCounterClockwiseFromTop()
        {
            if (!IsValid2DPolygon()) throw new ArgumentException("Polyline should be a valid 2D polygon to determine orientation");
            double area = 0.0;

            for (int i = 0; i <= Points.Count - 1; i++)
            {
                int j = (i + 1) % Points.Count;

                area += Points[i].X * Points[j].Y;
                area -= Points[i].Y * Points[j].X;
            }

            return area > 0;
        }

        /// <summary>
        /// Both tests are needed: every vertex can lie inside a concave polygon while a segment
        /// leaves and re-enters it, which only the boundary intersection test catches. A vertex on
        /// the boundary also fails, since only Inside passes.
        /// </summary>
        public bool IsInsideOnXY(Polyline polygon)
        {
            if (!IsOnPlane(Plane.CreateWorldXY())) throw new ArgumentException("Polyline checked should be 2D to check if it's inside another polygon");
            if (!polygon.IsValid2DPolygon()) throw new ArgumentException("Polygon should be valid to check if Polyline is inside it");

            foreach (Point point in Points)
            {
                if (point.WhereIsOn(polygon) != WherePointOnPolyline.Inside) return false;
            }

            List<CurveIntersectionRecord> records;
            if (TryIntersect.PolylinePolyline(this, polygon, out records))
            {
                return false;
            }

            return true;
        }

        public bool IsInsideOnXY(Polyline polygon, double offsetDistance)
        {
            // Tests against the first outline CreateOffsetsForClosed returns for the polygon, so
            // which side of the polygon that outline lies on follows ClipperConverter.
            Polyline polylineToCompare = polygon.CreateOffsetsForClosed(offsetDistance).Item1;
            return IsInsideOnXY(polylineToCompare);
        }

        public int GetHolesCount()
        {
            // Works only on world XY; GetHolesCount(Plane) maps points there first.
            if (!IsOnPlane(Plane.CreateWorldXY())) throw new ArgumentException("Cannot calculate holes count for Polyline that is not on XY Plane");

            // Closed input is offset as a closed line and open input with butt ends, and across
            // the flattened tree only hole nodes with a non-empty contour are counted.
            EndType endType = IsClosed() ? EndType.etClosedLine : EndType.etOpenButt;
            PolyTree polyTree = ClipperConverter.CreateClipperPolyTree(Points, 0.0001, endType);

            List<PolyNode> flattenedSet = ClipperConverter.ConvertToFlattenedSet(polyTree).ToList();
            int holesCount = 0;
            foreach (PolyNode node in flattenedSet)
            {
                if (node.Contour.Count != 0 && node.IsHole) holesCount++;
            }
            return holesCount;
        }

        public int GetHolesCount(Plane plane)
        {
            // Maps the points with GetTransformedFrom(plane) before counting, which
            // IsValid2DPolygon relies on to bring a loop at any Z onto world XY.
            return this.GetTransformedFrom(plane).GetHolesCount();
        }



        /// <summary>
        /// Walks the segments carrying the length still to go; after a segment of length L is
        /// passed, the carried value drops by L. Example: segments 3 and 4, length 5: 5 &gt; 3, so
        /// the carry becomes 5 - 3 = 2, and 2 ≤ 4 returns the point 2 along the second segment.
        /// Lengths past the total fall through to the exception.
        /// </summary>
        public Point GetPointAtLength(double length)
        {
            if (length < 0) throw new ArgumentException("Length to get Point at length for Polyline should be >= 0");
            double overallLength = length;

            Line[] segments = Explode();
            double[] segmentLengths = ExplodeToLengths();

            double oldRemainingLength = length;
            for (int i = 0; i < segments.Length; i++)
            {
                double remainingLength = oldRemainingLength;
                if (remainingLength <= segmentLengths[i]) return segments[i].GetPointAtLength(remainingLength);

                remainingLength -= overallLength;
                oldRemainingLength = overallLength - (segmentLengths[i] - remainingLength);
            }

            throw new ArgumentException("Length to get Point at length for Polyline should be <= overall length");
        }

        public Point GetPointAtNormalizedLength(double normalizedLength)
        {
            if (normalizedLength < 0 || normalizedLength > 1.0) throw new ArgumentException("Normalized length should be between 0.0 and 1.0");
            // Scales to an absolute length. Example: 0.5 on a polyline of length 7 asks for the
            // point at 3.5.
            double length = normalizedLength * GetLength();
            return GetPointAtLength(length);
        }

        public Point GetPointAtParameter(double t)
        {
            // The range is 0 to the last point index; the floor picks the segment and the fraction
            // goes to Line.GetPointAtParameter. Example: t = 1.25 uses segment 1 at 0.25.
            if (t < 0 || t > Points.Count - 1) throw new ArgumentException("Parameter should be between 0.0 and Points' Count - 1");
            int pointIndex = (int)Math.Floor(t);
            // The last index has no following segment, so its point is returned directly.
            if (pointIndex == Points.Count - 1) return Points.Last();
            double outsideParameter = t - pointIndex;
            Line parameterSegment = new Line(Points[pointIndex], Points[pointIndex + 1]);
            return parameterSegment.GetPointAtParameter(outsideParameter);
        }

        public Vector GetTangentAtParameter(double t)
        {
            if (t < 0 || t > Points.Count - 1) throw new ArgumentException("Parameter should be between 0.0 and Points' Count - 1");
            // At an interior vertex the following segment's direction is used; only t at the last
            // index falls back to the last segment.
            int pointIndex = (int)Math.Floor(t);
            if (pointIndex == Points.Count - 1) return new Vector(Points[pointIndex - 1], Points[pointIndex]).GetUnitized();
            return new Vector(Points[pointIndex], Points[pointIndex + 1]).GetUnitized();
        }

        [Obsolete("Use GetDistanceTo(Point point) instead for better performance.")]
        public double GetDistanceTo_Old(Point point)
        {
            return GetClosestPoint(point).GetDistanceTo(point);
        }

        /// <summary>
        /// Gets the shortest distance between this polyline and a point.
        /// </summary>
        /// <returns>The distance between this polyline and the point.</returns>
        /// <remarks>
        /// This method has O(n) complexity for n segments:
        /// for each segment, the squared distance to the point is compared with the shortest one found so far.
        /// </remarks>
        public double GetDistanceTo(Point point)
        {
            double shortest = Double.PositiveInfinity;

            foreach (var segment in this.GetSegments())
            {
                Vector v = new Vector(segment.StartPoint, segment.EndPoint);
                Vector w = new Vector(segment.StartPoint, point);

                double c1 = Vector.CalculateDotProduct(v, w);
                double c2 = Vector.CalculateDotProduct(v, v);

                // c1 ≤ 0 means the point projects before the segment start and c1 ≥ c2 past its
                // end, so the fraction is clamped to 0..1. Example: segment (0,0,0)-(2,0,0), point
                // (3,1,0): c1 = 6, c2 = 4, fraction 1, foot (2,0,0), squared distance 2, result
                // √2.
                double fraction = (c1 <= 0) ? 0 : (c1 >= c2) ? 1 : c1 / c2;

                double px = segment.StartPoint.X + v.X * fraction;
                double py = segment.StartPoint.Y + v.Y * fraction;
                double pz = segment.StartPoint.Z + v.Z * fraction;

                double dx = point.X - px;
                double dy = point.Y - py;
                double dz = point.Z - pz;

                double dist = dx * dx + dy * dy + dz * dz;

                if (dist < shortest)
                {
                    shortest = dist;
                    // Double.Epsilon is the smallest positive double, so only an exact hit stops
                    // the scan early.
                    if (shortest <= Double.Epsilon)
                        return 0; //No need to keep going, point is on polyline
                }
            }

            return Math.Sqrt(shortest);
        }

        /// <summary>
        /// Gets the shortest distance between two polylines, regardless
        /// of whether one polyline is entirely inside another or which
        /// polyline encloses which: 
        /// </summary>
        /// <returns></returns>
        public double GetDistanceTo(Polyline other)
        {
            if (other == null)
                throw new ArgumentNullException("other", "Cannot calculate distance to a null Polyline");
            double shortest;
            
            List<CurveIntersectionRecord> records;
            // Any intersection record from TryIntersect short-circuits to zero before the vertex
            // scans run.
            if (TryIntersect.PolylinePolyline(this, other, out records))
                return 0;


            shortest = Double.PositiveInfinity;

            // Measures each vertex of this polyline against the whole other polyline and then the
            // reverse, because the nearest pair can be a vertex of either one against a segment of
            // the other.
            foreach (Point allocationPoint in Points)
            {
                double distance = other.GetDistanceTo(allocationPoint);
                if (distance < shortest)
                {
                    shortest = distance;
                }
            }

            foreach (Point otherParentPoint in other.Points)
            {
                double distance = this.GetDistanceTo(otherParentPoint);
                if (distance < shortest)
                {
                    shortest = distance;
                }
            }
            return shortest;
        }

        public Point GetClosestPoint(Point point)
        {
            // Projects onto each segment in order and keeps the nearest; OrderBy is stable, so on
            // a tie the earlier segment's point wins. There is always at least one segment, so
            // FirstOrDefault returns a point.
            return GetAllClosestPointsOnPolyline(point)
                .Select(x => x).OrderBy(y => y.GetDistanceTo(point))
                .FirstOrDefault();
        }

        public static bool ToleranceEquals(List<Polyline> a, List<Polyline> b)
        {
            // The lists must match in count and order; each pair is then compared point by point.
            if (a.Count != b.Count) return false;

            for (int i = 0; i < a.Count; i++)
            {
                if (!a[i].ToleranceEquals(b[i])) return false;
            }
            return true;
        }

        public static bool AreMutuallyInsideEachOtherOnXY(Polyline a, Polyline b, double offsetDistance)
        {
            // Both must be closed, and each must lie inside the offset outline of the other, so
            // both directions of IsInsideOnXY have to pass.
            if (!a.IsClosed() || !b.IsClosed()) return false;
            if (a.IsInsideOnXY(b, offsetDistance) && b.IsInsideOnXY(a, offsetDistance)) return true;
            return false;
        }

        public static List<Polyline> JoinPolylines(List<Polyline> polylines)
        {
            List<List<Line>> lineChains = new List<List<Line>>();
            // Each polyline becomes one chain of its segments, so chains are only merged end to
            // end and never split.
            foreach (Polyline polyline in polylines)
            {
                lineChains.Add(polyline.GetSegments().ToList());
            }
            return JoinLineChains(lineChains);
        }

        public static List<Polyline> JoinLineSegments(List<Line> segments)
        {
            List<List<Line>> lineChains = new List<List<Line>>();
            // Each segment starts as its own chain, so segments sharing an end within tolerance
            // can end up in one polyline whatever their input order or direction.
            foreach (Line line in segments)
            {
                lineChains.Add(new List<Line>() { line });
            }
            return JoinLineChains(lineChains);
        }

        public double GetLengthAtClosestPoint(Point point)
        {
            // Adds whole segment lengths until the segment that holds the closest point, then the
            // distance from that segment's start. Example: segments 3 and 4 with the closest point
            // 1 along the second give 4.
            Point closestPoint = GetClosestPoint(point);
            double length = 0;
            foreach (Line segment in GetSegments())
            {
                if (closestPoint.IsOnLine(segment))
                {
                    length += closestPoint.GetDistanceTo(segment.StartPoint);
                    break;
                }
                else
                {
                    length += segment.GetLength();
                }
            }
            return length;
        }

        public double GetParameterAtClosestPoint(Point point)
        {
            Point closestPoint = GetClosestPoint(point);
            // Adds 1 for each segment passed before the one holding the closest point, then that
            // segment's own parameter from GetClosestPointParameterOnSegment.
            double parameter = 0;
            foreach (Line segment in GetSegments())
            {
                if (closestPoint.IsOnSegment(segment))
                {
                    parameter += segment.GetClosestPointParameterOnSegment(point);
                    break;
                }
                else
                {
                    parameter += 1;
                }
            }
            return parameter;
        }

        public double GetNormalizedLengthAtClosestPoint(Point point)
        {
            // The constructor keeps the total length above zero, so the division has a nonzero
            // divisor.
            return GetLengthAtClosestPoint(point) / GetLength();
        }

        public double GetParameterAtLength(double length)
        {
            // A length matching the total within tolerance returns the segment count, because the
            // loop below uses a strict test and would find no segment for it. Otherwise the result
            // is the segment index plus that segment's own parameter for the leftover length.
            // Example: segments 3 and 4, length 5: cumulative 3 is not above 5 but 7 is, so the
            // result is 1 plus the second segment's parameter for 2.
            if (length < 0 || length > GetLength())
                throw new ArgumentException("Length needs to be in range between 0 and length of Polyline");

            if (length.ToleranceEquals(GetLength()))
                return GetSegmentsCount();

            double cumulativeLength = 0;

            foreach ((Line value, int i) in GetSegments().Select((value, i) => (value, i)))
            {
                Line segment = value;
                int segmentNumber = i;
                cumulativeLength += segment.GetLength();
                if (length < cumulativeLength)
                {
                    double cumulativeLengthBeforeSegment = cumulativeLength - segment.GetLength();
                    return segment.GetParameterAtLength(length - cumulativeLengthBeforeSegment) + segmentNumber;
                }
            }

            throw new ArgumentException("Unexpected result during getting parameter at length");
        }

        public double GetLengthAtParameter(double parameter)
        {
            // Sums the whole segments below the integer part, then adds the partial length inside
            // the next one. At a parameter equal to the segment count the range covers every
            // segment and the fraction is zero, so no segment past the end is read. Example: 1.5
            // on segments 3 and 4 gives 3 plus segment 1's length at 0.5.
            if (parameter < 0 || parameter > GetSegmentsCount())
                throw new ArgumentException("Parameter needs to be in range between 0 and number of segments");

            int segmentIndex = GetSegmentIndex(parameter);
            double length = 0;

            if (parameter != 0)
                length = GetSegments().GetRange(0, segmentIndex).Sum(x => x.GetLength());

            double wholeParametersToSegment = parameter - segmentIndex;
            if ((parameter - segmentIndex) != 0)
                length += GetSegments()[segmentIndex].GetLengthAtParameter(wholeParametersToSegment);

            return length;
        }

        /// <summary>
        /// Offsets the Polyline from the left side by given distance (in XY-Plane)
        /// </summary>
        public Polyline GetOffset(double distance, bool tryRemoveSelfIntersections = false)
        {
            // Works on a copy of the point list, which is replaced below by the longest qualifying
            // self-intersection-free part when requested. When the source is closed and passes
            // IsValid2DPolygon, each candidate part must also be a valid polygon with the source's
            // orientation.
            Polyline polylineForIntersection = new Polyline(Points);
            bool isClosed = IsClosed();
            bool isClosedValidPolygon = true;

            if (isClosed) isClosedValidPolygon = IsValid2DPolygon();

            if (tryRemoveSelfIntersections)
            {
                // Only parts with the source's open or closed state compete; when none qualifies,
                // the copy stays as it was.
                List<Polyline> nonIntersectingParts = polylineForIntersection.GetNonIntersectingParts()
                    .Where(part => part.IsClosed() == isClosed).ToList();

                double longestLength = double.NegativeInfinity;

                for (int i = 0; i < nonIntersectingParts.Count; i++)
                {
                    double currentLength = nonIntersectingParts[i].GetLength();

                    if (isClosed && isClosedValidPolygon)
                    {
                        if (!nonIntersectingParts[i].IsValid2DPolygon()) continue;

                        bool areOrientationsValid = IsCounterClockwiseFromTop() == nonIntersectingParts[i].IsCounterClockwiseFromTop();
                        if (!areOrientationsValid) continue;
                    }

                    if (longestLength < currentLength)
                    {
                        polylineForIntersection = nonIntersectingParts[i];
                        longestLength = currentLength;
                    }
                }
            }

            List<Line> segments = polylineForIntersection.GetSegments();
            List<Point> offsetPoints = new List<Point>();
            Vector[] bisectors = polylineForIntersection.GetVertexBisectors();

            // Places one offset point per segment start; a closed loop's last point duplicates the
            // first and is added separately below.
            for (int i = 0; i < segments.Count; i++)
            {
                Vector currentEdge = segments[i].Vector.GetUnitized();

                Vector currentBisector = bisectors[i].GetUnitized();

                // The 2D cross product of the unit bisector and unit outgoing edge is the sine of
                // the angle between them, and dividing by it keeps the new point at the given
                // distance from the edge line. Example: bisector (0.707,-0.707) with edge (0,1)
                // gives 0.707, so the shift is 1.414 times the distance.
                double sineAngle = currentBisector.X * currentEdge.Y - currentBisector.Y * currentEdge.X;

                // With the bisectors from GetVertexBisectors the sine is positive for any turn and
                // 1 on a straight run; a full reversal makes the bisector equal the incoming
                // direction, opposite the outgoing edge, which gives 0 and throws here.
                bool parallelIntersect = sineAngle < 0.0001;
                if (parallelIntersect)
                {
                    throw new ArgumentException("Offset cannot be calculated for a Polyline that has consecutive counter-parallel overlapping segments. " +
                                                "\r\n" +
                                                "Consider invoking the GetOffset method with tryRemoveSelfIntersections argument set to true.");
                }

                Vector normalizedBisector = currentBisector * (distance / Math.Abs(sineAngle));

                offsetPoints.Add(polylineForIntersection.Points[i] + normalizedBisector);
            }

            // Offset points of neighbouring vertices can coincide, and the constructor would
            // reject such neighbours, so consecutive duplicates go through
            // Point.RemoveOrderNeighbourDuplicates first.
            offsetPoints = Point.RemoveOrderNeighbourDuplicates(offsetPoints);

            // A closed source gets its first offset point repeated to stay closed. An open end
            // uses its bisector times the plain distance, since that bisector is perpendicular to
            // the last segment and the sine would be 1.
            if (polylineForIntersection.IsClosed()) // Close the closed polyline if not already closed after allocation
            {
                offsetPoints.Add(offsetPoints[0]);
            }
            else
            {
                offsetPoints.Add(polylineForIntersection.Points.Last() + bisectors.Last() * distance);
            }

            Polyline offsetPolyline = new Polyline(offsetPoints);

            // The offset can cross itself, so the same longest-part selection, checked against the
            // source's orientation, is applied to the result.
            if (tryRemoveSelfIntersections)
            {
                List<Polyline> nonIntersectingParts = offsetPolyline.GetNonIntersectingParts()
                    .Where(part => part.IsClosed() == isClosed).ToList();

                double longestLength = double.NegativeInfinity;

                for (int i = 0; i < nonIntersectingParts.Count; i++)
                {
                    double currentLength = nonIntersectingParts[i].GetLength();

                    if (isClosed && isClosedValidPolygon)
                    {
                        if (!nonIntersectingParts[i].IsValid2DPolygon()) continue;

                        bool areOrientationsValid = IsCounterClockwiseFromTop() == nonIntersectingParts[i].IsCounterClockwiseFromTop();
                        if (!areOrientationsValid) continue;
                    }

                    if (longestLength < currentLength)
                    {
                        offsetPolyline = nonIntersectingParts[i];
                        longestLength = currentLength;
                    }
                }
            }

            return offsetPolyline;
        }


        /// <summary>
        /// Splits each piece at its first self-intersection and queues both halves; the loop reads
        /// Count on every pass, so pieces added during iteration are processed too, and pieces with
        /// no intersection are collected in processing order.
        /// </summary>
        public List<Polyline> GetNonIntersectingParts()
        {
            List<Polyline> nonIntersectingParts = new List<Polyline>();

            List<Polyline> polylinesToSolveForIntersections = new List<Polyline>() { new Polyline(Points) };

            for (int i = 0; i < polylinesToSolveForIntersections.Count; i++)
            {
                Polyline currentPolylineToIntersect = polylinesToSolveForIntersections[i];

                List<CurveIntersectionRecord> intersectionRecords;
                if (TryIntersect.PolylineSelf(currentPolylineToIntersect, out intersectionRecords))
                {
                    // Take into account only the first one
                    CurveIntersectionRecord record = intersectionRecords[0];
                    double parameterA = record.ParameterA;
                    double paramterB = record.ParameterB;

                    // For a closed piece the two halves run from A to B and from B back round to
                    // A.
                    Polyline firstPart = currentPolylineToIntersect.GetSubsegmentBetweenParameters(parameterA, paramterB);
                    Polyline secondPart;
                    if (currentPolylineToIntersect.IsClosed())
                    {
                        secondPart = currentPolylineToIntersect.GetSubsegmentBetweenParameters(paramterB, parameterA);
                    }
                    else
                    {
                        // For an open piece the A-to-B part is the loop formed at the crossing;
                        // the rest is the start up to A joined with B to the end. An end parameter
                        // of 0 makes GetSubsegmentBetweenParameters stop at the last point, which
                        // is what produces the B-to-end part.
                        Polyline openPart1 = currentPolylineToIntersect.GetSubsegmentBetweenParameters(0, parameterA);
                        Polyline openPart2 = currentPolylineToIntersect.GetSubsegmentBetweenParameters(paramterB, 0);

                        // The two open parts meet at the crossing point, and the first joined
                        // result is taken as the remainder.
                        secondPart = JoinPolylines(new List<Polyline>() { openPart1, openPart2 })[0];
                    }

                    polylinesToSolveForIntersections.Add(firstPart);
                    polylinesToSolveForIntersections.Add(secondPart);
                }
                else
                {
                    nonIntersectingParts.Add(currentPolylineToIntersect);
                }
            }

            return nonIntersectingParts;
        }

        public Plane GetXYPlane()
        {
            if (!IsOnOneXYPlane()) throw new ArgumentException("It should be on one XY Plane to get single Plane from it");
            // World XY shifted to the first point's Z, which the IsOnOneXYPlane check makes equal
            // for all points.
            return Plane.CreateWorldXY() + new Vector(0, 0, Points[0].Z);
        }

        public Polyline GetPolylineFromStartToPointAtParameter(double parameter)
        {
            // Keeps points 0 through the integer part and appends the interpolated point when the
            // fraction exceeds 0.0001. Example: three points with parameter 1.5 give points 0, 1
            // and the middle of segment 1; parameter 2 gives all three.
            if (parameter <= 0 || GetSegments().Count < parameter)
                throw new ArgumentException("Parameter needs to be larger than 0 and smaller than Points count of Polyline");

            int segmentIndex = GetSegmentIndex(parameter);
            List<Point> points = Points.GetRange(0, segmentIndex + 1);

            // Add additional point at the end, if there is still something from parameter
            if (Math.Abs(parameter - segmentIndex) > 0.0001)
            {
                points.Add(GetPointAtParameter(parameter));
            }

            return new Polyline(points);
        }

        public Polyline GetPolylineFromPointAtParameterToEnd(double parameter)
        {
            // Starts at the vertex at the ceiling of the parameter and prepends the interpolated
            // point when the parameter is fractional. Example: four points, 1.5 gives the point at
            // 1.5 and then points 2 and 3; 1.0 gives points 1, 2 and 3.
            if (parameter <= 0 || Points.Count < parameter)
                throw new ArgumentException("Parameter needs to be in range 0 to Points count of Polyline");

            int segmentIndex = (int)Math.Ceiling(parameter);
            List<Point> points = Points.GetRange(segmentIndex, GetSegmentsCount() - segmentIndex + 1);

            // Add additional point at the start, if there is still something from parameter
            if (Math.Abs(parameter - segmentIndex) > 0.0001)
            {
                points.Insert(0, GetPointAtParameter(parameter));
            }
            return new Polyline(points);
        }

        public (Polyline, Polyline) SplitAtLength(double length)
        {
            if (length < 0 || GetLength() < length)
                throw new ArgumentException("Length needs to be larger than 0 and smaller than length of Polyline");
            // Both halves come from the same parameter, so they share the split point. A length of
            // 0 yields parameter 0, which the first half rejects.
            double parameter = GetParameterAtLength(length);
            return (GetPolylineFromStartToPointAtParameter(parameter), GetPolylineFromPointAtParameterToEnd(parameter));
        }

        public Polyline GetSubsegmentBetweenParameters(double parameterFrom, double parameterTo)
        {
            if (parameterFrom.NumericalToleranceEquals(parameterTo)) throw new ArgumentException("Start and end parameters of the subsegment have to differ.");

            int inputDomainEnd = GetSegmentsCount();

            if (parameterFrom < 0 || parameterFrom > inputDomainEnd) throw new ArgumentOutOfRangeException("parameterFrom", "Parameter from is out of the polyline's domain");
            if (parameterTo < 0 || parameterTo > inputDomainEnd) throw new ArgumentOutOfRangeException("parameterTo", "Parameter to is out of the polyline's domain");
            // Each parameter snaps to the nearest whole value when their points coincide within
            // tolerance, so a value such as 1.9999 starts exactly at vertex 2 and no tiny segment
            // is produced.
            double roundedParameterFrom = Math.Round(parameterFrom);
            if (this.GetPointAtParameter(parameterFrom).ToleranceEquals(this.GetPointAtParameter(roundedParameterFrom)))
            {
                parameterFrom = roundedParameterFrom;
            }
            double roundedParameterTo = Math.Round(parameterTo);
            if (this.GetPointAtParameter(parameterTo).ToleranceEquals(this.GetPointAtParameter(roundedParameterTo)))
            {
                parameterTo = roundedParameterTo;
            }
            // Within one segment, parameters whose points coincide would give a zero-length
            // segment, so they are rejected before any points are gathered.
            if ((int)parameterFrom == (int)parameterTo)
            {
                if (this.GetPointAtParameter(parameterFrom).ToleranceEquals(this.GetPointAtParameter(parameterTo)))
                {
                    throw new ArgumentException("Start and end parameters are too close and would create a zero-length segment.");
                }
            }



            var newPoints = new List<Point>() { GetPointAtParameter(parameterFrom) };

            int parameterFromFloor = (int)Math.Floor(parameterFrom);
            int parameterToFloor = (int)Math.Floor(parameterTo);

            // Both ends inside one segment in forward order need only the two interpolated points.
            if (parameterFromFloor == parameterToFloor && parameterTo > parameterFrom)
            {
                newPoints.Add(GetPointAtParameter(parameterTo));
                return new Polyline(newPoints);
            }

            // Adds vertices from the one after the start parameter up to the floor of the end
            // parameter, wrapping from the end to index 1 so a closed loop's repeated start is not
            // added twice. Example on a closed square of five points: 3.5 to 1.5 gives the point
            // at 3.5, point 4, point 1 and the point at 1.5. An end of exactly 0 stops at the last
            // point instead of wrapping.
            for (int i = parameterFromFloor + 1; ; i++)
            {
                if (i == this.Points.Count)
                {
                    if (parameterToFloor == 0)
                    {
                        // last parameter is exactly 0
                        break;
                    }
                    i = 1;
                }
                newPoints.Add(this.Points[i]);
                if (i == parameterToFloor) break;
            }
            // A whole end parameter was already added as a vertex in the walk, so only a
            // fractional one adds an interpolated point.
            if (parameterTo % 1 != 0)
            {
                newPoints.Add(GetPointAtParameter(parameterTo));
            }

            return new Polyline(newPoints);
        }

        public List<Point> DivideByStepLength(double stepLength)
        {
            // Places points every stepLength from the start, carrying the leftover into each next
            // segment; the end point appears only if the steps land on it. Example: segments 3 and
            // 4 with step 2 give points at lengths 0, 2, 4 and 6.
            if (stepLength < Settings.Tolerance) throw new ArgumentException("Cannot divide Polyline by step < Tolerance");

            List<Point> points = new List<Point>();
            Line[] segments = this.Explode();
            double[] segmentLengths = this.ExplodeToLengths();

            double oldRemainingLength = 0;

            for (int i = 0; i < segments.Length; i++)
            {
                double remainingLength = oldRemainingLength;
                while (remainingLength <= segmentLengths[i])
                {
                    points.Add(segments[i].GetPointAtLength(remainingLength));
                    remainingLength += stepLength;
                }
                remainingLength -= stepLength;
                // The inner loop overshoots by one step; undoing that and subtracting from the
                // segment length leaves the offset of the first point on the next segment. In the
                // example: 4 - 2 = 2, then 2 - (3 - 2) = 1.
                oldRemainingLength = stepLength - (segmentLengths[i] - remainingLength);
            }
            return points;
        }

        public Line[] Explode()
        {
            // One Line per segment in order; GetPointAtLength and DivideByStepLength pair it with
            // ExplodeToLengths by index.
            int segmentsCount = GetSegmentsCount();
            Line[] segments = new Line[segmentsCount];
            for (int i = 0; i < segmentsCount; i++)
            {
                segments[i] = GetSegment(i);
            }
            return segments;
        }

        public double[] ExplodeToLengths()
        {
            int segmentsCount = GetSegmentsCount();
            double[] lengths = new double[segmentsCount];
            for (int i = 0; i < segmentsCount; i++)
            {
                lengths[i] = Points[i].GetDistanceTo(Points[i + 1]);
            }
            return lengths;
        }

        public double[] ExplodeToLengthSums()
        {
            // Running totals: entry i is the length from the start to point i + 1. Example:
            // segments 3 and 4 give 3 and 7.
            int segmentsCount = GetSegmentsCount();
            double[] lengthSums = new double[segmentsCount];
            double previousTotalLength = 0;
            for (int i = 0; i < segmentsCount; i++)
            {
                double currentLength = Points[i].GetDistanceTo(Points[i + 1]);
                previousTotalLength += currentLength;
                lengthSums[i] = previousTotalLength;
            }
            return lengthSums;
        }

        public List<Polyline> Shatter(List<double> parameters)
        {
            // A null list yields one clone of the whole polyline. Otherwise Sort reorders the
            // caller's list in place before filtering.
            if (parameters == null) return new List<Polyline> { this.Clone() };

            parameters.Sort();

            // The filtered list always starts at 0, and a parameter is dropped when it shares a
            // segment with the last kept one and lands on the same point. Example: four points
            // with [2, 1] become [0, 1, 2], then [0, 1, 2, 3] after the end is appended, giving
            // three pieces.
            var filteredParameters = new List<double> { 0 };
            for (int i = 0; i < parameters.Count; i++)
            {
                var lastFilteredParameter = filteredParameters.Last();
                var currentParameter = parameters[i];
                if ((int)lastFilteredParameter == (int)currentParameter)
                {
                    var lastFilteredParam = this.GetPointAtParameter(lastFilteredParameter);
                    var currentParam = this.GetPointAtParameter(currentParameter);
                    if (lastFilteredParam.ToleranceEquals(currentParam))
                        continue;
                }

                filteredParameters.Add(currentParameter);
            }

            parameters = filteredParameters;

            var lastParameter = parameters[parameters.Count - 1];

            // A cut that lands on the end point within tolerance is dropped because the end index
            // is appended next and a zero-length piece would be rejected.
            if ((int)lastParameter >= Points.Count - 2)
            {
                var lastPointParam = this.GetPointAtParameter(lastParameter);
                if (lastPointParam.ToleranceEquals(this.Points.Last()))
                    parameters.RemoveAt(parameters.Count - 1);
            }

            parameters.Add(Points.Count - 1);

            var subpolylines = new List<Polyline>();
            for (int i = 0; i < parameters.Count - 1; i++)
            {
                var param1 = parameters[i];
                var param2 = parameters[i + 1];
                var subpolylineBetweenParams = this.GetSubsegmentBetweenParameters(param1, param2);
                subpolylines.Add(subpolylineBetweenParams);
            }
            return subpolylines;
        }

        public double[] GetAnglesAtVertices()
        {
            var segments = GetSegments();
            // One angle per point. In a closed loop the first and the repeated last entry both
            // hold the corner between the closing and first segments; an open polyline gets 0 at
            // both ends.
            var angles = new double[Points.Count];

            if (this.IsClosed())
            {
                angles[0] = Line.CalculateAngle(segments[segments.Count - 1], segments[0]);
                angles[angles.Length - 1] = angles[0];
            }
            else
            {
                angles[0] = 0;
                angles[angles.Length - 1] = 0;
            }

            // Interior entry i + 1 is the angle between segments i and i + 1 from
            // Line.CalculateAngle.
            for (int i = 0; i < segments.Count - 1; i++) angles[i + 1] = Line.CalculateAngle(segments[i], segments[i + 1]);

            return angles;
        }

        /// <summary>
        /// This will split the polyline into subpolylines at each vertex where the angle between 
        /// the incoming and the outgoing segment is equal or larger than the specified angle.
        /// </summary>
        /// <param name="minSplitAngle">Minimum angle between two segments for which to split. Has to be between 0 and Pi.</param>
        /// <param name="allowNewLoopStart">If set to true will create a new loop start for closed polylines at the first vertex
        /// whose angle is equal or larger than the specified angle</param>
        /// <returns></returns>
        public List<Polyline> SplitByAngleBetweenSegments(double minSplitAngle, bool allowNewLoopStart = false)
        {
            // Starts from this polyline; only a closed one with allowNewLoopStart and at least one
            // qualifying corner is rotated, so the first qualifying vertex becomes the start
            // instead of a cut inside a piece.
            var polylineWithNewStart = this;

            var angles = GetAnglesAtVertices().ToList();
            var anglesLargerThanMin = angles.Where(angle => angle >= minSplitAngle).ToArray();

            if (anglesLargerThanMin.Length > 0 && IsClosed() && allowNewLoopStart)
            {
                // IndexOf finds the first entry equal to the first qualifying value, which is the
                // first qualifying vertex, since any earlier equal value would also qualify.
                var indexOfMaxAngle = angles.IndexOf(anglesLargerThanMin[0]);
                if (indexOfMaxAngle != 0)
                {
                    polylineWithNewStart = this.GetWithNewLoopStart(indexOfMaxAngle);
                    angles = polylineWithNewStart.GetAnglesAtVertices().ToList();
                }
            }

            // Vertex indices serve as parameters for Shatter because vertex i sits at parameter i.
            // For a closed loop the start corner qualifies at both index 0 and the last index, and
            // Shatter's filtering and end test absorb both.
            var splitAt = new List<double>();
            for (int i = 0; i < angles.Count; i++)
            {
                if (angles[i] >= minSplitAngle) splitAt.Add(i);
            }

            // With no qualifying corner the result is a single clone.
            if (splitAt.Count < 1) return new List<Polyline> { this.Clone() };
            return polylineWithNewStart.Shatter(splitAt);
        }

        public Polyline GetTransformedTo(Plane targetCoordinateSystem)
        {
            // Applies the point transform to every point and revalidates through the constructor.
            return new Polyline(Points.Select(x => x.GetTransformedTo(targetCoordinateSystem)).ToList());
        }

        public Polyline GetTransformedFrom(Plane sourceCoordinateSystem)
        {
            return new Polyline(Points.Select(x => x.GetTransformedFrom(sourceCoordinateSystem)).ToList());
        }

        /// <summary>
        /// This will return an extended copy of this polyline. 
        /// The curve is extended at the start and at the end with a line 
        /// of the specified lengths.
        /// The directions of the extensions are along the tangent line 
        /// through the curve end points.
        /// </summary>
        /// <param name="startExtensionDistance">
        /// How far you would like to extend this curve at the 
        /// start point along a line tangent to the curve at the start.
        /// </param>
        /// <param name="endExtensionDistance">
        /// How far you would like to extend this curve at the 
        /// end point along a line tangent to the curve at the end.
        /// </param>
        /// <returns>
        /// </returns>
        public Polyline GetExtended(double startExtensionDistance, double endExtensionDistance)
        {
            if (startExtensionDistance < 0)
                throw new ArgumentOutOfRangeException("startExtensionDistance", "Start extension cannot be negative.");
            if (endExtensionDistance < 0)
                throw new ArgumentOutOfRangeException("endExtensionDistance", "End extension cannot be negative.");

            // Moves only the two end points outward along their end segments, keeping the point
            // count. Example: (0,0), (2,0) extended by 1 and 1 becomes (-1,0), (3,0). On a closed
            // loop the two ends move in different directions, so the result is usually open.
            List<Point> newPoints = new List<Point>(Points);

            Vector startTangent = new Vector(Points[1], Points[0]);
            startTangent = startTangent.GetUnitized();

            Vector endTangent = new Vector(Points[Points.Count - 2], Points[Points.Count - 1]);
            endTangent = endTangent.GetUnitized();

            newPoints[0] += (startTangent * startExtensionDistance);
            newPoints[newPoints.Count - 1] += (endTangent * endExtensionDistance);

            Polyline shortened = new Polyline(newPoints);

            return shortened;
        }

        public Polyline GetShortened(double startShortenDistance, double endShortenDistance)
        {
            double length = this.GetLength();
            if (startShortenDistance < 0 || endShortenDistance < 0) throw new ArgumentException("Start and end shorten distance cannot be negative");
            // Converts both distances to parameters and takes the subsegment between them.
            // Example: segments 3 and 4, shortened by 1 at the start and 2 at the end, keep
            // lengths 1 to 5.
            if (startShortenDistance + endShortenDistance >= length) throw new ArgumentException("Creating shortened Polyline cannot have a 0 length result, check input values");

            double startParameter = GetParameterAtLength(startShortenDistance);
            double endParameter = GetParameterAtLength(length - endShortenDistance);

            return GetSubsegmentBetweenParameters(startParameter, endParameter);
        }

        public Polyline GetWithNewLoopStart(double parameterOfNewStart)
        {
            if (!IsClosed()) throw new ArgumentException("New loop can be created only for closed Polylines");

            // Builds the piece from the new start to the end and the piece from 0 to the new
            // start, then turns their segments into one closed chain that begins at the new point.
            // Example: 0.5 on a closed square starts at the middle of the first segment, which
            // becomes an extra vertex.
            Polyline polyline1 = GetSubsegmentBetweenParameters(parameterOfNewStart, Points.Count - 1);
            Polyline polyline2 = GetSubsegmentBetweenParameters(0, parameterOfNewStart);

            List<Line> segments = polyline1.GetSegments();
            segments.AddRange(polyline2.GetSegments());

            List<Polyline> newPolylines = JoinLineChains(new List<List<Line>>() { segments });
            if (newPolylines.Count > 1) throw new ArgumentException("Unexpected result of joining for new loop, because more than 1 result appeared");

            return newPolylines[0];
        }

        public Polyline GetWithNewLoopStart(int vertexIndex)
        {
            if (!IsClosed()) throw new ArgumentException("New loop from vertex can be created only for closed Polylines");
            if (vertexIndex >= Points.Count || vertexIndex < 0) throw new ArgumentException("Cannot get a new loop start for vertex out of index");

            List<Point> newPoints = new List<Point>();
            for (int i = 0; i < Points.Count - 1; i++)
            {
                int index;
                if (i + vertexIndex < Points.Count)
                {
                    index = i + vertexIndex;
                }
                else
                {
                    index = i + vertexIndex - Points.Count + 1;
                }
                newPoints.Add(Points[index]);
            }
            newPoints.Add(Points[vertexIndex]);

            return new Polyline(newPoints);
        }

        public Polyline GetWithLoopStartAlignedTo(Polyline reference)
        {
            Point referenceStartPoint = reference.Points[0];
            // Rotates to the vertex nearest the reference's start and reverses when the
            // orientations differ; reversing a closed loop keeps its start point, so the alignment
            // survives. Both polylines must pass IsValid2DPolygon.
            int indexClosestToReference = GetIndexOfVertexClosestTo(referenceStartPoint);

            Polyline newLoopStart = GetWithNewLoopStart(indexClosestToReference);

            // Check if needs to be reversed
            bool isCounterClockwiseToAlign = IsCounterClockwiseFromTop();
            bool isCounterClockwiseReference = reference.IsCounterClockwiseFromTop();

            if (isCounterClockwiseToAlign && isCounterClockwiseReference == false ||
                (!isCounterClockwiseToAlign) && isCounterClockwiseReference)
                newLoopStart.Reverse();

            return newLoopStart;
        }


        public Polyline GetWithSmoothCorners(double radius, int segmentCount, FilletFilter cornerType, double exponent, InterpolationType interpolationType)
        {
            // Each corner between consecutive segments is replaced by interpolated points when its
            // turn passes the filter; otherwise the corner point is kept.
            if (!IsOnOneXYPlane()) throw new ArgumentException("Polyline should be on one XY Plane to create fillet corners");
            if (radius < 0) throw new ArgumentException("Radius cannot be negative");

            List<Point> newPoints = new List<Point>();
            List<Line> segments = GetSegments();
            // The threshold is the sine of 0.1 degrees, compared with the Z of the unit cross
            // product, so Convex picks left turns and Concave picks right turns whatever the
            // loop's orientation.
            double concaveCriticalAngle = Math.Sin((0.1 / 180) * Math.PI);

            bool isClosed = IsClosed();

            if (IsValid2DPolygon())
            {
                IsCounterClockwiseFromTop();
            }

            // An open polyline keeps its first and last points unchanged; only interior corners
            // can be rounded.
            if (!isClosed) newPoints.Add(Points[0]);
            for (int i = 0; i < segments.Count - 1; i++)
            {
                double crossZ;
                crossZ = Vector.CalculateCrossProduct(segments[i].Vector.GetUnitized(), segments[i + 1].Vector.GetUnitized()).Z;

                if (cornerType == FilletFilter.Both && Math.Abs(crossZ) > concaveCriticalAngle ||
                    (cornerType == FilletFilter.Convex && crossZ > concaveCriticalAngle) ||
                    (cornerType == FilletFilter.Concave && crossZ < -concaveCriticalAngle))
                {
                    newPoints.AddRange(CreateInterpolationFrom2Segments(segments[i], segments[i + 1],
                                                                        radius, segmentCount, exponent, interpolationType));
                }
                else
                {
                    newPoints.Add(segments[i].EndPoint);
                }
            }

            if (!isClosed)
            {
                newPoints.Add(Points.Last());
            }
            else
            {
                // A closed loop also has the corner between its last and first segments, handled
                // here so its points end the list.
                double crossZ = Vector.CalculateCrossProduct(segments.Last().Vector.GetUnitized(), segments.First().Vector.GetUnitized()).Z;
                if (cornerType == FilletFilter.Both && Math.Abs(crossZ) > concaveCriticalAngle ||
                    (cornerType == FilletFilter.Convex && crossZ > concaveCriticalAngle) ||
                    (cornerType == FilletFilter.Concave && crossZ < -concaveCriticalAngle))
                {
                    newPoints.AddRange(CreateInterpolationFrom2Segments(segments.Last(), segments.First(), radius, segmentCount, exponent, interpolationType));
                }
                else
                {
                    newPoints.Add(segments.Last().EndPoint);
                }
            }

            // Close the polyline back if it was closed before
            if (isClosed)
            {
                // Copying the final point to the front closes the loop again, because the original
                // start corner may have been replaced by fillet points.
                newPoints.Insert(0, newPoints.Last());
            }

            // Points from neighbouring fillets or kept corners can coincide, and the constructor
            // would reject those neighbours.
            newPoints = Point.RemoveOrderNeighbourDuplicates(newPoints);
            return new Polyline(newPoints);
        }

        private List<Point> CreateInterpolationFrom2Segments(Line current, Line next, double radius, int segmentCount, double exponent, InterpolationType interpolationType)
        {
            // This is the interior angle at the corner, π minus the angle between the two
            // directions, so a right-angle turn gives π/2.
            double angle = Math.PI - Vector.CalculateAngle(current.Vector.GetUnitized(), next.Vector.GetUnitized());

            // A direction that hardly changes leaves nothing to round, so the corner is returned
            // with the segments' outer ends.
            if (angle >= Math.PI - 0.00000001)
                return new List<Point>() { current.StartPoint, current.EndPoint, next.EndPoint };

            // The tangent distance from the corner is capped at half of each adjoining segment, so
            // two fillets sharing a segment use at most half each. Example: radius 1 at a right
            // angle gives 1 / tan(π/4) = 1; with segments of 4 and 1 the cap makes it 0.5.
            double filletRadius = Math.Min(Math.Min(radius / Math.Tan(0.5 * angle), current.GetLength() / 2), next.GetLength() / 2);

            // The tangent points sit that distance back along the incoming segment and forward
            // along the outgoing one; the second and third control points are both the corner.
            Point firstControlPoint = current.EndPoint + ((-1) * current.Vector.GetUnitized() * filletRadius);

            Point secondControlPoint = current.EndPoint; // It should be a corner point

            Point thirdConPoint = next.StartPoint;
            Point fourthControlPoint = next.StartPoint + (next.Vector.GetUnitized() * filletRadius);

            // Bezier2 uses tangent, corner and tangent; Bezier3 repeats the corner; Linear cuts
            // the corner with one straight chamfer; RationalConic weights the corner by cos(angle
            // / 2) times exponent / 2; any other type falls through to a superellipse using the
            // exponent.
            if (interpolationType == InterpolationType.Bezier2)
            {
                return Point.CreateBezierInterpolation(firstControlPoint, secondControlPoint, fourthControlPoint, segmentCount);
            }
            else if (interpolationType == InterpolationType.Bezier3)
            {
                return Point.CreateBezierInterpolation(firstControlPoint, secondControlPoint, thirdConPoint, fourthControlPoint, segmentCount);
            }
            else if (interpolationType == InterpolationType.Linear)
            {
                return new List<Point>() { firstControlPoint, fourthControlPoint };
            }
            else if (interpolationType == InterpolationType.RationalConic)
            {
                return Point.CreateRationalConicInterpolation(firstControlPoint, secondControlPoint, fourthControlPoint, segmentCount,
                                                              Math.Cos(angle / 2) * exponent / 2);
            }
            else
            {
                return Point.CreateSuperEllipseInterpolation(firstControlPoint, secondControlPoint, fourthControlPoint, segmentCount, exponent);
            }
        }

        public int GetIndexOfVertexClosestTo(Point point)
        {
            // The strict comparison keeps the first of equally near vertices, so for a closed loop
            // index 0 wins over its repeated end.
            int closestVertexIndex = 0;
            double minDistance = Double.PositiveInfinity;
            for (int i = 0; i < Points.Count; i++)
            {
                Point currentPoint = Points[i];
                double currentDistance = currentPoint.GetDistanceTo(point);
                if (currentDistance < minDistance)
                {
                    closestVertexIndex = i;
                    minDistance = currentDistance;
                }
            }

            return closestVertexIndex;
        }


        #region NEXT LEVEL
        public Polyline CreateSquareOffset(double distance)
        {
            // Validates the open-offset rules, offsets the points as an open path with square
            // ends, and reads the outline back through ClipperConverter.
            CheckOffsetForOpenInput(distance);

            PolyTree polytreePolyline = ClipperConverter.CreateClipperPolyTree(Points, distance, EndType.etOpenSquare);
            Polyline solution = ClipperConverter.GetOffsetFromPolyTreeForOpenPolyline(polytreePolyline);

            return solution;
        }
        public Polyline CreateSquareOffset(double distance, Plane plane)
        {
            // Maps points with GetTransformedFrom, offsets, then maps back with GetTransformedTo;
            // the XY check inside the offset means the mapped polyline must lie on world XY.
            return GetTransformedFrom(plane).CreateSquareOffset(distance)
                                            .GetTransformedTo(plane);
        }
        public Polyline CreateButtOffset(double distance)
        {
            // Same flow as CreateSquareOffset with butt ends, which stop flat at the end points.
            CheckOffsetForOpenInput(distance);

            PolyTree polytreePolyline = ClipperConverter.CreateClipperPolyTree(Points, distance, EndType.etOpenButt);
            Polyline solution = ClipperConverter.GetOffsetFromPolyTreeForOpenPolyline(polytreePolyline);

            return solution;
        }
        public Polyline CreateButtOffset(double distance, Plane plane)
        {
            return GetTransformedFrom(plane).CreateButtOffset(distance)
                        .GetTransformedTo(plane);
        }
        public Polyline CreateExternalOffsetForClosed(double distance)
        {
            // The external and internal variants build the same closed-line polytree and differ
            // only in which outline ClipperConverter extracts.
            CheckOffsetForClosedInput(distance);

            PolyTree polytreePolyline = ClipperConverter.CreateClipperPolyTree(Points, distance, EndType.etClosedLine);
            Polyline solution = ClipperConverter.GetExternalOffsetFromPolyTreeForClosedPolyline(polytreePolyline);

            return solution;
        }

        public Polyline CreateInternalOffsetForClosed(double distance)
        {
            CheckOffsetForClosedInput(distance);

            PolyTree polytreePolyline = ClipperConverter.CreateClipperPolyTree(Points, distance, EndType.etClosedLine);
            Polyline solution = ClipperConverter.GetInternalOffsetFromPolyTreeForClosedPolyline(polytreePolyline);

            return solution;
        }

        public List<Polyline> CreateInternalOffsetsForClosed(double distance)
        {
            // An internal offset can split into several loops, so all of them are returned.
            CheckOffsetForClosedInput(distance);

            PolyTree polytreePolyline = ClipperConverter.CreateClipperPolyTree(Points, distance, EndType.etClosedLine);
            List<Polyline> solutions = ClipperConverter.GetInternalOffsetsFromPolyTreeForClosedPolyline(polytreePolyline);

            return solutions;
        }

        public List<Polyline> CreateBruteForceStraightSkeleton(double offsetDistance)
        {
            // Repeated inward offsetting in breadth-first order: the result starts with this
            // instance itself, then every ring in the order found. The loop ends only once every
            // queued polyline yields no internal offsets.
            List<Polyline> solutions = new List<Polyline>();
            solutions.Add(this);
            Queue<Polyline> polylinesToSolve = new Queue<Polyline>();
            polylinesToSolve.Enqueue(this);
            while (polylinesToSolve.Count > 0)
            {
                Polyline polylineToSolve = polylinesToSolve.Dequeue();

                // Each ring is rotated to start near its parent's start; GetWithLoopStartAlignedTo
                // needs both the ring and its parent to pass IsValid2DPolygon.
                List<Polyline> internalOffsets = polylineToSolve.CreateInternalOffsetsForClosed(offsetDistance)
                    .Select(x => x.GetWithLoopStartAlignedTo(polylineToSolve)).ToList();

                solutions.AddRange(internalOffsets);

                foreach (Polyline offsetPolyline in internalOffsets)
                {
                    polylinesToSolve.Enqueue(offsetPolyline);
                }
            }
            return solutions;
        }

        /// <summary>
        /// Returns computed offsets (offset from the left, offset from the right) for closed polyline 
        /// </summary>
        public (Polyline directionOffset, Polyline opositeOffset) CreateOffsetsForClosed(double distance)
        {
            CheckOffsetForClosedInput(distance);

            // Both sides come from one closed-line offset, split by ClipperConverter into the two
            // outlines.
            PolyTree polytreePolyline = ClipperConverter.CreateClipperPolyTree(Points, distance, EndType.etClosedLine);
            (Polyline directedPolyline, Polyline oppositePolyLine) = ClipperConverter.GetOffsetsFromPolyTreeForClosedPolyline(polytreePolyline);

            return (directedPolyline, oppositePolyLine);
        }
        public (Polyline directionOffset, Polyline opositeOffset) CreateOffsetsForClosed(double distance, Plane plane)
        {
            // Maps into the plane's frame with GetTransformedFrom, offsets, and maps both results
            // back with GetTransformedTo.
            var globalOffsets = GetTransformedFrom(plane).CreateOffsetsForClosed(distance);

            return (globalOffsets.directionOffset.GetTransformedTo(plane),
                    globalOffsets.opositeOffset.GetTransformedTo(plane));
        }




        /// <summary>
        /// Invokes intersection algorithm using Clipper library for an open polyline and closed region (XY Plane)
        /// </summary>
        /// <param name="openPolyline">Open polyline on XY Plane</param>
        /// <param name="region">Valid closed Polyline / Polygon as region on XY Plane</param>
        /// <returns>Polyline that obtains region</returns>
        public static List<Polyline> CalculateOpenPolylineWithRegionIntersection(Polyline openPolyline, Polyline region)
        {
            if (openPolyline.IsClosed() || !openPolyline.IsOnPlane(Plane.CreateWorldXY()))
                throw new ArgumentException("Open Polyline should be properly constructed for Polyline - region intersection");

            if (!region.IsValid2DPolygon()) throw new ArgumentException("Region should be a proper 2D polygon during open Polyline - region intersection");

            // The open path is added as a non-closed subject and the region as a closed clip, so
            // Clipper returns the pieces of the path that fall inside the region.
            return ClipperConverter.GetPolylinesFromPolyTree(CreateClipperOpenAndRegionPolyTree(openPolyline, region, ClipType.ctIntersection));
        }

        /// <summary>
        /// Invokes intersection algorithm using Clipper library for two regions (closed Polylines) on XY Plane
        /// </summary>
        /// <param name="regionA">Valid closed Polyline / Polygon</param>
        /// <param name="regionB">Valid closed Polyline / Polygon</param>
        /// <returns>List of Polyline regions that obtain intersection result</returns>
        public static List<Polyline> CalculateRegionsIntersection(Polyline regionA, Polyline regionB)
        {
            CheckRegionInput(regionA, regionB);

            // Region A is the subject and B the clip; for intersection and union the order does
            // not change the result.
            return ClipperConverter.GetPolylinesFromPolyTree(CreateClipperRegionPolyTree(regionA, regionB, ClipType.ctIntersection));
        }

        public static List<Polyline> GetTrimmed(List<Polyline> regionsToTrim, Polyline trimmingRegion)
        {
            List<Polyline> results = new List<Polyline>();
            foreach (Polyline currentPolyline in regionsToTrim)
            {
                // Each region is intersected with the trimming region separately and the results
                // are concatenated, so overlaps among the inputs are not merged.
                results.AddRange(CalculateRegionsIntersection(currentPolyline, trimmingRegion));
            }
            return results;
        }


        /// <summary>
        /// Invokes union algorithm using Clipper library for regions (closed Polylines) on XY Plane
        /// </summary>
        /// <param name="regions">List of valid closed Polyline / Polygon regions</param>
        /// <returns>List of Polyline regions after region union operation</returns>
        public static List<Polyline> CalculateRegionsUnion(List<Polyline> regions)
        {
            // Adds every region as a clip path with no subject and skips the closure, plane and
            // hole checks of the two-region overload.
            return ClipperConverter.GetPolylinesFromPolyTree(CreateClipperRegionPolyTree(regions, ClipType.ctUnion));
        }

        /// <summary>
        /// Invokes union algorithm using Clipper library for two regions (closed Polylines) on XY Plane
        /// </summary>
        /// <param name="regionA">Valid closed Polyline / Polygon</param>
        /// <param name="regionB">Valid closed Polyline / Polygon</param>
        /// <returns>List of Polyline regions after region union operation</returns>
        public static List<Polyline> CalculateRegionsUnion(Polyline regionA, Polyline regionB)
        {
            CheckRegionInput(regionA, regionB);

            return ClipperConverter.GetPolylinesFromPolyTree(CreateClipperRegionPolyTree(regionA, regionB, ClipType.ctUnion));
        }

        /// <summary>
        /// Invokes difference algorithm using Clipper library for two regions (closed Polylines) on XY Plane
        /// </summary>
        /// <param name="regionA">Valid closed Polyline / Polygon</param>
        /// <param name="regionB">Valid closed Polyline / Polygon</param>
        /// <returns>List of Polyline regions after region difference operation</returns>
        public static List<Polyline> CalculateRegionsDifference(Polyline regionA, Polyline regionB)
        {
            CheckRegionInput(regionA, regionB);

            // Clipper's difference keeps the subject with the clip removed, so the result is A
            // minus B.
            return ClipperConverter.GetPolylinesFromPolyTree(CreateClipperRegionPolyTree(regionA, regionB, ClipType.ctDifference));
        }
        #endregion

        #region OPERATORS
        public static Polyline operator +(Polyline polyline, Vector vector)
        {
            // Returns a translated copy; Move does the same to this instance in place.
            List<Point> movedPoints = new List<Point>();
            foreach (Point point in polyline.Points)
            {
                movedPoints.Add(point + vector);
            }
            return new Polyline(movedPoints);
        }
        public static Polyline operator -(Polyline polyline, Vector vector)
        {
            List<Point> movedPoints = new List<Point>();
            foreach (Point point in polyline.Points)
            {
                movedPoints.Add(point - vector);
            }
            return new Polyline(movedPoints);
        }
        #endregion

        #region PRIVATE METHODS
        private void CheckOffsetForOpenInput(double distance)
        {
            // Checks run in order and the first failure throws: distance at least the tolerance,
            // no straight polyline of more than two points, world XY, then open.
            if (distance < Settings.Tolerance) throw new ArgumentException("Creating offsets < tolerance is not allowed");
            if (this.IsStraight() && Points.Count > 2) throw new ArgumentException("Cannot create proper outside offset for a straight Polyline with more than 2 Points");
            if (!IsOnPlane(Plane.CreateWorldXY())) throw new ArgumentException("Offset works only with Polylines that are on XY Plane");
            if (IsClosed()) throw new ArgumentException("It is not allowed to create this offset with closed Polyline");
        }
        private void CheckOffsetForClosedInput(double distance)
        {
            if (distance < Settings.Tolerance) throw new ArgumentException("Creating offsets < tolerance is not allowed");
            if (!IsOnPlane(Plane.CreateWorldXY())) throw new ArgumentException("Offset works only with Polylines that are on XY Plane");
            if (!IsClosed()) throw new ArgumentException("It is not allowed to create this offset with open Polyline");
        }
        private static void CheckRegionInput(Polyline a, Polyline b)
        {
            // More than one hole is rejected; GetHolesCount needs world XY, which the check before
            // it ensures.
            if (!a.IsClosed() || !b.IsClosed()) throw new ArgumentException("Both input Polylines should be closed to obtain region operation");
            if (!a.IsOnPlane(Plane.CreateWorldXY()) || !b.IsOnPlane(Plane.CreateWorldXY()))
                throw new ArgumentException("Both Polylines should be on XY Plane for region operation");
            if (a.GetHolesCount() > 1 || b.GetHolesCount() > 1) throw new ArgumentException("Both Polylines should not self-intersect for region operation");
        }
        private static PolyTree CreateClipperRegionPolyTree(List<Polyline> polylines, ClipType regionOperationType)
        {
            Clipper closedPolylineClipper = new Clipper();

            foreach (Polyline polyline in polylines) closedPolylineClipper.AddPath(ClipperConverter.ToClipper(polyline.Points), PolyType.ptClip, closed: true);

            PolyTree closedPolylineTree = new PolyTree();
            // NonZero fill for subjects and clips treats any area with non-zero winding as filled,
            // so a clockwise loop counts as filled just like a counterclockwise one.
            closedPolylineClipper.Execute(regionOperationType, closedPolylineTree, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            return closedPolylineTree;
        }
        private static PolyTree CreateClipperRegionPolyTree(Polyline a, Polyline b, ClipType regionOperationType)
        {
            Clipper closedPolylineClipper = new Clipper();

            closedPolylineClipper.AddPath(ClipperConverter.ToClipper(a.Points), PolyType.ptSubject, closed: true);
            closedPolylineClipper.AddPath(ClipperConverter.ToClipper(b.Points), PolyType.ptClip, closed: true);

            PolyTree closedPolylineTree = new PolyTree();
            closedPolylineClipper.Execute(regionOperationType, closedPolylineTree, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            return closedPolylineTree;
        }
        private static PolyTree CreateClipperOpenAndRegionPolyTree(Polyline open, Polyline region, ClipType regionOperationType)
        {
            Clipper closedPolylineClipper = new Clipper();
            closedPolylineClipper.AddPath(ClipperConverter.ToClipper(open.Points), PolyType.ptSubject, closed: false);
            closedPolylineClipper.AddPath(ClipperConverter.ToClipper(region.Points), PolyType.ptClip, closed: true);

            PolyTree closedPolylineTree = new PolyTree();
            closedPolylineClipper.Execute(regionOperationType, closedPolylineTree, PolyFillType.pftNonZero, PolyFillType.pftNonZero);

            return closedPolylineTree;
        }
        private bool ToleranceEquals(Polyline polyline)
        {
            // Equality is order-sensitive: same count and each point tolerance-equal to the point
            // at the same index.
            if (Points.Count == polyline.Points.Count)
            {
                for (int i = 0; i < Points.Count; i++)
                {
                    if (!Points[i].ToleranceEquals(polyline.Points[i])) return false;
                }
                return true;
            }
            return false;
        }
        private List<Point> GetAllClosestPointsOnPolyline(Point point)
        {
            List<Point> allClosestPoints = new List<Point>();
            foreach (Line lineSegment in this.GetSegments())
            {
                // One candidate per segment, in segment order, which GetClosestPoint relies on for
                // its tie rule.
                allClosestPoints.Add(lineSegment.GetClosestPointOnSegment(point));
            }
            return allClosestPoints;
        }

        private static bool IsEarValid(Point a, Point b, Point c, PolygonAngleType bAngleType, List<Point> otherPoints)
        {
            // An ear needs a convex middle corner and no other remaining point strictly inside the
            // triangle a, b, c; points on the triangle's edges do not block it. The triangle is
            // built closed so WhereIsOn sees a closed loop.
            if (bAngleType == PolygonAngleType.Concave || bAngleType == PolygonAngleType.Straight) return false;

            Polyline triangle = new Polyline(new List<Point>() { a, b, c, a });
            foreach (Point point in otherPoints)
            {
                if (point.WhereIsOn(triangle) == WherePointOnPolyline.Inside) return false;
            }

            return true;
        }

        private static List<Polyline> JoinLineChains(List<List<Line>> lineChains)
        {
            // Runs passes until one merges nothing: each pass finds the first pair of chains
            // sharing an end point within tolerance, merges the later into the earlier and
            // restarts. Example: (0,0)-(1,0) and (2,0)-(1,0) meet end to end, so the second is
            // reversed and appended, giving (0,0), (1,0), (2,0).
            bool anyChainsAdded;
            do
            {
                anyChainsAdded = false;

                for (int i = 0; i < lineChains.Count - 1; i++)
                {
                    for (int j = i + 1; j < lineChains.Count; j++)
                    {
                        bool isFirstIjoinedBeforeSecondj = false;
                        bool isLastIjoinedAfterFirstj = false;
                        bool isReversedNeeded = false;

                        // Check all situation cross joins
                        if (lineChains[i].First().StartPoint.ToleranceEquals(lineChains[j].Last().EndPoint))
                        {
                            // The four tests cover i's start meeting j's end or j's start, and i's
                            // end meeting j's start or j's end; the start-to-start and end-to-end
                            // cases need j reversed first.
                            isFirstIjoinedBeforeSecondj = true;
                        }
                        else if (lineChains[i].First().StartPoint.ToleranceEquals(lineChains[j].First().StartPoint))
                        {
                            isFirstIjoinedBeforeSecondj = true;
                            isReversedNeeded = true;
                        }
                        else if (lineChains[i].Last().EndPoint.ToleranceEquals(lineChains[j].First().StartPoint))
                        {
                            isLastIjoinedAfterFirstj = true;
                        }
                        else if (lineChains[i].Last().EndPoint.ToleranceEquals(lineChains[j].Last().EndPoint))
                        {
                            isLastIjoinedAfterFirstj = true;
                            isReversedNeeded = true;
                        }

                        // Do something if join is needed
                        if (isFirstIjoinedBeforeSecondj || isLastIjoinedAfterFirstj)
                        {
                            anyChainsAdded = true;
                            if (isReversedNeeded)
                            {
                                List<Line> reversed = new List<Line>();
                                for (int k = lineChains[j].Count - 1; k >= 0; k--)
                                {
                                    // Reversal flips both the order of the segments and each
                                    // segment's direction, so the chain stays continuous.
                                    reversed.Add(new Line(lineChains[j][k].EndPoint, lineChains[j][k].StartPoint));
                                }

                                lineChains[j] = reversed;
                            }
                            // Only one of the two flags is set for a pair, because the tests form
                            // an else-if chain.
                            if (isFirstIjoinedBeforeSecondj) lineChains[i].InsertRange(0, lineChains[j]);
                            if (isLastIjoinedAfterFirstj) lineChains[i].AddRange(lineChains[j]);

                            // Removing j shifts the later chains, so the scan restarts from the
                            // beginning after every merge.
                            lineChains.RemoveAt(j);
                            break;
                        }
                    }
                    if (anyChainsAdded) break;
                }
            } while (anyChainsAdded);


            List<Polyline> joinedLines = new List<Polyline>();

            foreach (List<Line> lineChain in lineChains)
            {
                // A chain becomes its first start point followed by every segment's end point.
                List<Point> points = new List<Point>() { lineChain[0].StartPoint };
                foreach (Line segment in lineChain)
                {
                    points.Add(segment.EndPoint);
                }
                Polyline polyline = new Polyline(points);

                joinedLines.Add(polyline);
            }

            return joinedLines;
        }
        private static PolygonAngleType GetAngleTypeForCrossProductResult(double crossProductZValue, PolygonAngleType typeForNegativeCrossProduct, PolygonAngleType typeForPositiveCrossProduct)
        {
            // Only an exact zero counts as Straight; any rounding residue makes the corner convex
            // or concave.
            if (crossProductZValue == 0)
            {
                return PolygonAngleType.Straight;
            }
            else if (crossProductZValue < 0)
            {
                return typeForNegativeCrossProduct;
            }
            return typeForPositiveCrossProduct;
        }

        private Mesh UseEarClippingAlgorithm(bool flipFacesUp = false)
        {
            // Clips ears from a flattened copy: it finds the first removable ear, records its
            // three original indices, removes the middle point and rebuilds the loop until only a
            // triangle remains.
            if (!IsValid2DPolygon()) throw new ArgumentException("It should be a valid 2D polygon to triangulate it using ear clipping");

            double originHeight = GetXYPlane().Origin.Z;
            Polyline localPolyline = To2D();
            // With flipFacesUp a clockwise copy is reversed so the triangles come out
            // counterclockwise seen from +Z.
            if (flipFacesUp && !localPolyline.IsCounterClockwiseFromTop()) localPolyline.Reverse();

            // Mesh vertices exclude the repeated end, so every face index must stay below this
            // count.
            List<Point> pointsWithoutDuplicateClosing = localPolyline.Points.Take(localPolyline.Points.Count - 1).ToList();

            List<int> faceIndexes = new List<int>();

            // Points and their indexes
            List<Point> remainingPoints = localPolyline.Points.ToList();
            // Kept parallel to remainingPoints: each remaining point's index in the flattened
            // loop, including the repeated end's index.
            List<int> remainingPointsIndexes = new List<int>();
            for (int i = 0; i < remainingPoints.Count; i++) remainingPointsIndexes.Add(i);

            Polyline remainingPolyline = new Polyline(remainingPoints);

            // Find new faces as long as possible
            while (remainingPolyline.Points.Count != 4)        // Stop, when all remaining points will create a single triangle
            {
                // Determine point angle types for the remaining polyline
                List<PolygonAngleType> remainingAngleTypes = remainingPolyline.GetPolygonAngleTypes();

                // Find ear - not the first and last point!
                for (int i = 1; i < remainingAngleTypes.Count; i++)
                {
                    // If current index is a valid ear, save the triangle face indexes and perform a reseting for next search
                    if (IsEarValid(remainingPolyline.Points[i - 1], remainingPolyline.Points[i], remainingPolyline.Points[i + 1], remainingAngleTypes[i], remainingPolyline.Points.Where((p, k) => k < i - 1 || k > i + 1).ToList()))
                    {
                        // Overwrite end index with value 0 if index reached the end
                        int earCounterClockwiseEndIndex = remainingPointsIndexes[i + 1] == pointsWithoutDuplicateClosing.Count
                            ? 0
                            : remainingPointsIndexes[i + 1];

                        // The search starts at i = 1 and stops before the last point, so vertex 0
                        // and the repeated end are never removed. The repeated end shares vertex
                        // 0's position, so its index is written as 0. Example: a square with
                        // indices 0 to 3 plus end index 4 first clips ear 0, 1, 2, leaving indices
                        // 0, 2, 3, 4.
                        faceIndexes.AddRange(new int[] { remainingPointsIndexes[i - 1], remainingPointsIndexes[i], earCounterClockwiseEndIndex });
                        remainingPoints.RemoveAt(i);
                        remainingPointsIndexes.RemoveAt(i);
                        // Rebuilding revalidates the shrunk loop, and the break restarts the
                        // search with fresh angle types.
                        remainingPolyline = new Polyline(remainingPoints);
                        break;
                    }
                }
            }

            // Join final points left
            faceIndexes.AddRange(new int[] { remainingPointsIndexes[0], remainingPointsIndexes[1], remainingPointsIndexes[2] });

            // The last triangle takes the first three remaining indices, which are 0, 2, 3 in the
            // square example. Adding the vector lifts the mesh from the flattened copy back to the
            // polygon's Z.
            return new Mesh(pointsWithoutDuplicateClosing, faceIndexes) + new Vector(0, 0, originHeight);
        }
        #endregion
        #endregion
    }
}
