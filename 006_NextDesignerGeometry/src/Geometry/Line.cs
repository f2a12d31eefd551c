/*
 * Models a finite straight segment held as a start point, an end point and the direction vector
 * between them, and builds every other answer from those three values. Constructors and Move
 * recompute the vector through a guarded setter, so no Line can exist with coincident ends.
 * Parameter-based queries use t in [0, 1] from start to end, while length-based queries measure
 * distance from the start point. The XY-only methods (coefficients, intersections, offsets) first
 * check that both ends lie on world XY. Offsets go through ClipperLib, and TryClassifyOffsetResult
 * sorts the segments of such an offset relative to this line.
 */
using NextDesignerGeometry.Converters;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Geometry
{
    public class Line : IGeometryElement, IMeshRenderable, IPointsConvertable, IAxisBoundable, IComparableWithinTolerance, IJsonConvertable, IClone<Line>
    {
        public Point StartPoint { get; private set; }
        public Point EndPoint { get; private set; }
        /// <summary>
        /// Backing field for Vector; it is only written through the Vector setter, so it is never a
        /// zero-length vector once construction succeeds.
        /// </summary>
        private Vector _vector;

        /// <summary>
        /// Left out of JSON because the JSON constructor rebuilds it from the two points, so only
        /// StartPoint and EndPoint are serialized.
        /// </summary>
        [JsonIgnore]
        public Vector Vector
        {
            get { return _vector; }
            private set
            {
                // This check is what forbids degenerate lines: every constructor, Move and every
                // method that builds a new Line routes through here, so coincident ends throw.
                if (value.IsZeroLength())
                {
                    throw new ArgumentException("Line cannot be zero-length, so its Vector cannot be zero-length");
                }

                _vector = value;
            }

        }

        /// <summary>
        /// Newtonsoft matches the startPoint and endPoint parameters to the serialized StartPoint
        /// and EndPoint properties by name, which is how FromJson gets around the private setters.
        /// </summary>
        [JsonConstructor]
        public Line(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
            Vector = new Vector(startPoint, endPoint);
        }

        /// <summary>
        /// The end point is derived as start plus vector, so the stored Vector is exactly the
        /// argument; a zero vector makes the setter throw.
        /// </summary>
        public Line(Point startPoint, Vector vector)
        {
            StartPoint = startPoint;
            EndPoint = startPoint + vector;
            Vector = vector;
        }

        /// <summary>
        /// Builds the segment of y = a*x + b over the x range on the Z = 0 plane; for a = 2, b = 1
        /// and x from 0 to 3 the ends are (0, 1, 0) and (3, 7, 0). A range whose start equals its
        /// end gives coincident points and throws.
        /// </summary>
        public Line(double a, double b, Interval1D xRange)
        {
            double xStart = xRange.Start;
            double yStart = a * xStart + b;
            Point startPoint = new Point(xStart, yStart, 0);

            double xEnd = xRange.End;
            double yEnd = a * xEnd + b;
            Point endPoint = new Point(xEnd, yEnd, 0);

            StartPoint = startPoint;
            EndPoint = endPoint;
            Vector = new Vector(startPoint, endPoint);
        }

        #region Standard Methods

        public override string ToString()
        {
            return StartPoint.ToString() + " <-> " + EndPoint.ToString();
        }

        #endregion

        #region Converters

        public List<Point> ToPoints()
        {
            return new List<Point>() { StartPoint, EndPoint };
        }

        public Polyline ToPolyline()
        {
            return new Polyline(ToPoints());
        }

        public Interval3D ToInterval3D()
        {
            return Point.CalculateInterval3D(ToPoints());
        }

        /// <summary>
        /// Length is always positive because Vector is never zero-length, so the interval runs from
        /// 0 up to the full length.
        /// </summary>
        public Interval1D ToLengthInterval1D()
        {
            // Keep in mind Interval cannot have negative length, unlike Line - it should always start with lowest value
            return new Interval1D(0, GetLength());
        }

        public Mesh ToRenderMesh()
        {
            // The line is rendered as a pipe around it, with radius and segment count taken from
            // the library-wide Settings rather than from arguments.
            return Mesh.CreatePipe(this, NextDesignerGeometry.Settings.LineRenderRadius, NextDesignerGeometry.Settings.LineRenderDiscretization);
        }

        public Ray ToRay()
        {
            // The ray keeps the full Vector, not a unit vector, so its direction carries the
            // line's length.
            return new Ray(StartPoint, Vector);
        }

        /// <summary>
        /// Drops the Z coordinate
        /// </summary>
        public Line To2D()
        {
            // A line that runs purely along Z collapses to a single point here, and the
            // constructor throws.
            return new Line(StartPoint.To2D(), EndPoint.To2D());
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Line FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Line>(jsonString);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Unlike the + and - operators, this mutates the line in place; the vector is recomputed
        /// from the moved points, and since both move by the same amount it keeps its value.
        /// </summary>
        public void Move(Vector vector)
        {
            StartPoint += vector;
            EndPoint += vector;
            Vector = new Vector(StartPoint, EndPoint);
        }

        #endregion

        #region Semi-Analytic Methods

        public double GetLength()
        {
            return Vector.GetLength();
        }

        /// <summary>
        /// 0.0 - Start of the Line, 1.0 - End of the Line
        /// </summary>
        public double GetLengthAtParameter(double parameter)
        {
            // Same closed range as GetPointAtParameter; with length 10, parameter 0.3 gives 3.
            if (parameter < 0 || parameter > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0");
            }

            return GetLength() * parameter;
        }

        /// <summary>
        /// 0.0 - Start of the Line, 1.0 - End of the Line
        /// </summary>
        public double GetParameterAtLength(double length)
        {
            // The length goes through ClampOrThrowForNumericalTolerance on the [0, Length]
            // interval and is then divided by Length; on a 10-long line a length of 5 gives 0.5.
            return ToLengthInterval1D().ClampOrThrowForNumericalTolerance(length, "Length should be between 0.0 and Length of Line") / GetLength();
        }

        public Point GetMiddlePoint()
        {
            // Component-wise average of the two ends.
            return new Point((EndPoint.X + StartPoint.X) / 2, (EndPoint.Y + StartPoint.Y) / 2, (EndPoint.Z + StartPoint.Z) / 2);
        }

        /// <summary>
        /// Returns A, B, C of the implicit form A*x + B*y + C = 0 through both ends: A = y1 - y2, B
        /// = x2 - x1, C = x1*y2 - x2*y1. For (0,0)-(10,0) this gives A = 0, B = 10, C = 0, that is
        /// 10y = 0. GetIntersectionForInfiniteLengthOnXY relies on this sign convention.
        /// </summary>
        public (double OYCoefficient, double OXCoefficient, double FreeCoefficient) GetCoefficientsForXY()
        {
            if (!IsOnPlane(Plane.CreateWorldXY()))
            {
                throw new ArgumentException("It can get coefficients only for Line that is on XY Plane");
            }

            double OYCoefficient = StartPoint.Y - EndPoint.Y;
            double OXCoefficient = EndPoint.X - StartPoint.X;
            double FreeCoefficient = StartPoint.X * EndPoint.Y - EndPoint.X * StartPoint.Y;

            return (OYCoefficient, OXCoefficient, FreeCoefficient);
        }

        // "t" for "temporal" (parameter)
        /// <summary>
        /// 0.0 - Start of the Line, 1.0 - End of the Line
        /// </summary>
        public Point GetPointAtParameter(double t)
        {
            if (t < 0 || t > 1)
            {
                throw new ArgumentException("Parameter should be between 0.0 and 1.0");
            }

            // Unit vector times t times length equals Vector times t, so t = 0.5 on
            // (0,0,0)-(10,0,0) gives (5,0,0).
            return StartPoint + Vector.GetUnitized() * t * GetLength();
        }

        /// <summary>
        /// 0.0 - Start of the Line, 1.0 - End of the Line
        /// </summary>
        public Point[] GetPointsAtParameters(IEnumerable<double> parameters)
        {
            // Each value is checked by GetPointAtParameter, so the first value outside [0, 1]
            // throws and no points are returned.
            List<double> lengthsList = parameters.ToList();
            Point[] pointsAtParameters = new Point[lengthsList.Count];

            for (int i = 0; i < pointsAtParameters.Length; i++)
            {
                pointsAtParameters[i] = GetPointAtParameter(lengthsList[i]);
            }

            return pointsAtParameters;
        }

        public Point GetPointAtLength(double length)
        {
            // There is no range check here: on a 10-long line, 2.5 gives ratio 0.25, while
            // negative lengths or lengths above 10 give points on the extension beyond the ends.
            double ratio = length / Vector.GetLength();
            Vector vectorToLength = Vector * ratio;
            return StartPoint + vectorToLength;
        }

        public Point[] GetPointsAtLengths(IEnumerable<double> lengths)
        {
            List<double> lengthsList = lengths.ToList();
            Point[] pointsAtLengths = new Point[lengthsList.Count];

            for (int i = 0; i < pointsAtLengths.Length; i++)
            {
                pointsAtLengths[i] = GetPointAtLength(lengthsList[i]);
            }

            return pointsAtLengths;
        }

        /// <summary>
        /// Any exception from projecting or building the line is rethrown as ArgumentException with
        /// its message; this includes the zero-length case where both ends project to the same
        /// point.
        /// </summary>
        public Line CreateProjection(Plane plane)
        {
            try
            {
                return new Line(StartPoint.CreateProjection(plane), EndPoint.CreateProjection(plane));
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Couldn't create a projected Line: " + ex.Message);
            }
        }

        /// <summary>
        /// The interval holds lengths measured from the start point, and each end is resolved with
        /// GetPointAtLength, so values outside the line extend it rather than throw.
        /// </summary>
        public Line GetSubLine(Interval1D startAndEndLength)
        {
            if (startAndEndLength.IsEmpty())
            {
                throw new ArgumentException("Cannot create a sub Line for empty Interval");
            }

            Point p1 = GetPointAtLength(startAndEndLength.Start);
            Point p2 = GetPointAtLength(startAndEndLength.End);

            return new Line(p1, p2);
        }

        public List<Line> GetPatternFromMiddle(List<double> lengths)
        {
            // The pattern is computed on the [0, Length] interval, and each resulting interval is
            // then turned into a sub-line with GetSubLine.
            return ToLengthInterval1D().GetPatternFromMiddle(lengths).Select(GetSubLine).ToList();
        }

        //https://math.stackexchange.com/a/1905794
        public Point GetClosestPoint(Point point)
        {
            Vector lineVector = new Vector(StartPoint, EndPoint);
            Vector vectorToThePoint = new Vector(StartPoint, point);

            Vector projection = Vector.Project(vectorToThePoint, lineVector);
            return StartPoint + projection;
        }

        public Point GetClosestPointOnSegment(Point point)
        {
            // Clamping the parameter to [0, 1] first means points beyond either end snap to that
            // end point.
            double parameter = GetClosestPointParameterOnSegment(point);
            return GetPointAtParameter(parameter);
        }

        public double GetClosestPointParameterOnSegment(Point point)
        {
            // For (0,0,0)-(10,0,0) and point (15,3,0) the line parameter is 1.5, which is clamped
            // to 1, giving the end point.
            double parameter = GetClosestPointParameterOnLine(point);

            if (parameter < 0)
            {
                return 0;
            }
            else if (parameter > 1)
            {
                return 1;
            }
            else
            {
                return parameter;
            }
        }

        //https://math.stackexchange.com/a/1905794
        public double GetClosestPointParameterOnLine(Point point)
        {
            Vector vectorToThePoint = new Vector(StartPoint, point);

            // This is dot(v, p - start) / |v|^2; dividing by the length twice normalises the
            // projection to a fraction of the line, so values below 0 or above 1 lie beyond the
            // ends.
            return Vector.CalculateDotProduct(Vector, vectorToThePoint) / GetLength() / GetLength();
        }

        public double GetDistanceTo(Point point)
        {
            // The distance is measured to the infinite line, not the segment, because
            // GetClosestPoint does not clamp.
            var closestPoint = GetClosestPoint(point);
            return new Vector(closestPoint, point).GetLength();
        }

        public bool IsOnPlane(Plane plane)
        {
            // Both end points must satisfy the plane test; with two points on the plane the whole
            // segment lies in it.
            return Point.AreOnPlane(new List<Point>() { StartPoint, EndPoint }, plane);
        }

        #endregion
        #region Bool Methods

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Any argument that is not a Line compares unequal.
            return another is Line other && ToleranceEquals(other);
        }

        private bool ToleranceEquals(Line line)
        {
            // The comparison is order-sensitive: a line and its reversed copy are not
            // tolerance-equal.
            return StartPoint.ToleranceEquals(line.StartPoint) && EndPoint.ToleranceEquals(line.EndPoint);
        }

        /// <summary>
        /// Check for parallel lines regardless of their directions
        /// </summary>
        /// <example>(0, 0, 0) - (10, 0, 0) -> (20, 0, 0) - (30, 0, 0) -> True</example>
        /// <example>(0, 0, 0) - (10, 0, 0) -> (20, 0, 0) - (20, 10, 0) -> False</example>
        public bool DirectionEquals(Line another, double angleTolerance)
        {
            return Vector.DirectionEquals(another.Vector, angleTolerance);
        }

        public bool DirectionEquals(Vector another, double angleTolerance)
        {
            return Vector.DirectionEquals(another, angleTolerance);
        }

        #endregion
        #region Creators

        public Line Clone()
        {
            // Points are cloned before building the new line, so the copy does not share Point
            // instances with this line.
            return new Line(StartPoint.Clone(), EndPoint.Clone());
        }

        public IGeometryElement CloneToIGeometryElement()
        {
            return this.Clone();
        }

        /// <summary>
        /// Creates a new Line that from End point of this Line to Start point of this Line
        /// </summary>
        public Line CreateReversed()
        {
            return new Line(EndPoint, StartPoint);
        }

        public Line CreateWithNewStart(Point newStart)
        {
            return new Line(newStart, EndPoint);
        }

        public Line CreateWithNewEnd(Point newEnd)
        {
            return new Line(StartPoint, newEnd);
        }

        public List<Point> DivideByStepCount(int stepCount)
        {
            // stepCount + 1 points come back, both ends included: length 10 with stepCount 4 gives
            // points at 0, 2.5, 5, 7.5 and 10.
            if (stepCount < 1)
            {
                throw new ArgumentException("Step count should be >= 1 to divide by step");
            }

            double length = GetLength();
            double stepLength = length / stepCount;
            Vector stepVector = Vector.GetUnitized() * stepLength;

            List<Point> dividePointsForLine = new List<Point>();

            for (int i = 0; i < stepCount + 1; i++)
            {
                dividePointsForLine.Add(StartPoint + stepVector * i);
            }

            return dividePointsForLine;
        }

        public List<Point> DivideByStepLength(double stepLength)
        {
            double length = GetLength();

            // We allow the stepLength to be bigger than Line's length, but it can't be negative
            if (stepLength < 0.0001)
            {
                throw new ArgumentException("Step length should be >= Tolerance");
            }

            Vector stepVector = Vector.GetUnitized() * stepLength;
            double passedLength = 0;
            int index = 0;

            List<Point> dividePointsForLine = new List<Point>();

            // Points are added while the covered length is at most the line length, so the end
            // point appears only when the length is a multiple of the step: length 10 with step 3
            // gives points at 0, 3, 6 and 9.
            while (passedLength <= length)
            {
                dividePointsForLine.Add(StartPoint + stepVector * index);
                passedLength = passedLength + stepLength;
                index++;
            }

            return dividePointsForLine;
        }

        public Polyline CreateSquareOffset(double distance)
        {
            CheckOffsetForInput(distance);
            // ClipperLib's open-square end type also extends the outline past each end by the
            // offset distance.
            return ClipperConverter.GetOffsetFromPolyTreeForOpenPolyline(
                ClipperConverter.CreateClipperPolyTree(ToPoints(), distance, ClipperLib.EndType.etOpenSquare));
        }

        public Polyline CreateSquareOffset(double distance, Plane plane)
        {
            // The line is mapped with GetTransformedFrom(plane), which must place it on world XY
            // for the check in CheckOffsetForInput to pass; the offset is then mapped back with
            // GetTransformedTo.
            return GetTransformedFrom(plane).CreateSquareOffset(distance).GetTransformedTo(plane);
        }

        public Polyline CreateButtOffset(double distance)
        {
            CheckOffsetForInput(distance);
            // The open-butt end type squares the outline off at the ends without extending it.
            return ClipperConverter.GetOffsetFromPolyTreeForOpenPolyline(
                ClipperConverter.CreateClipperPolyTree(ToPoints(), distance, ClipperLib.EndType.etOpenButt));
        }

        public Polyline CreateButtOffset(double distance, Plane plane)
        {
            return GetTransformedFrom(plane).CreateButtOffset(distance).GetTransformedTo(plane);
        }

        #endregion

        #region Static Methods

        public static double CalculateAngle(Line firstLine, Line secondLine)
        {
            return Vector.CalculateAngle(firstLine.Vector, secondLine.Vector);
        }

        /// <summary>
        /// Returns the smaller of the angle to the second line and the angle to its reverse, so the
        /// second line's direction does not affect the result.
        /// </summary>
        public static double CalculateAcuteAngle(Line firstVector, Line secondVector)
        {
            double angle1 = CalculateAngle(firstVector, secondVector);
            double angle2 = CalculateAngle(firstVector, secondVector.CreateReversed());

            if (angle1 <= angle2)
            {
                return angle1;
            }
            else
            {
                return angle2;
            }
        }

        public static bool AreParallel(Line firstLine, Line secondLine)
        {
            return Vector.AreParallel(firstLine.Vector, secondLine.Vector);
        }

        public static bool ArePerpendicular(Line firstLine, Line secondLine)
        {
            return Vector.ArePerpendicular(firstLine.Vector, secondLine.Vector);
        }

        /// <summary>
        /// If two Lines are touching - they are considered intersecting. So if one Line's End Point is equals to other Line's Start Point, they intersect
        /// </summary>
        public static bool DoIntersectOnXY(Line firstLine, Line secondLine)
        {
            if (!(firstLine.IsOnPlane(Plane.CreateWorldXY()) && secondLine.IsOnPlane(Plane.CreateWorldXY())))
            {
                throw new ArgumentException("Can check intersection only if both lines on XY Plane");
            }

            // Each call classifies one end of one segment against the other segment through
            // Point.GetOrientationForXY.
            Orientation firstLineToFirstPointOrientation = Point.GetOrientationForXY(firstLine.StartPoint, firstLine.EndPoint, secondLine.StartPoint);
            Orientation firstLineToSecondPointOrientation = Point.GetOrientationForXY(firstLine.StartPoint, firstLine.EndPoint, secondLine.EndPoint);
            Orientation secondLineToFirstPointOrientation = Point.GetOrientationForXY(secondLine.StartPoint, secondLine.EndPoint, firstLine.StartPoint);
            Orientation secondLineToSecondPointOrientation = Point.GetOrientationForXY(secondLine.StartPoint, secondLine.EndPoint, firstLine.EndPoint);

            // General case
            if (firstLineToFirstPointOrientation != firstLineToSecondPointOrientation
                && secondLineToFirstPointOrientation != secondLineToSecondPointOrientation)
            {
                return true;
            }

            // Special Cases for Collinear points that are on each Segments by X coordinate

            if (firstLineToFirstPointOrientation == Orientation.Collinear
                && secondLineToFirstPointOrientation == Orientation.Collinear)
            {
                if (firstLine.StartPoint.IsOnSegment(secondLine) ||
                    secondLine.StartPoint.IsOnSegment(firstLine) ||
                    firstLine.EndPoint.IsOnSegment(secondLine) ||
                    secondLine.EndPoint.IsOnSegment(firstLine))
                {
                    return true;
                }
            }

            return false;
        }

        public static Point GetIntersectionOnXY(Line firstLine, Line secondLine)
        {
            if (!DoIntersectOnXY(firstLine, secondLine))
            {
                throw new ArgumentException("Cannot find the intersection for segments if they not intersect");
            }

            // Overlapping collinear segments pass DoIntersectOnXY but are then rejected as
            // parallel by the infinite-line method, so for them this call throws.
            return GetIntersectionForInfiniteLengthOnXY(firstLine, secondLine);
        }

        //https://en.wikipedia.org/wiki/Line-line_intersection#Given_two_points_on_each_plane
        public static Point GetIntersectionForInfiniteLengthOnXY(Line firstLine, Line secondLine)
        {
            if (!(firstLine.IsOnPlane(Plane.CreateWorldXY()) && secondLine.IsOnPlane(Plane.CreateWorldXY())))
            {
                throw new ArgumentException("Both Lines should be on XY Plane to get the intersection this way");
            }

            if (Line.AreParallel(firstLine, secondLine))
            {
                throw new ArgumentException("Cannot calculate intersection for parallel Lines");
            }

            (double OYCoefficient, double OXCoefficient, double FreeCoefficient) firstCoefficients = firstLine.GetCoefficientsForXY();
            (double OYCoefficient, double OXCoefficient, double FreeCoefficient) secondCoefficients = secondLine.GetCoefficientsForXY();

            // Cramer's rule on A1*x + B1*y = -C1 and A2*x + B2*y = -C2. For (0,0)-(10,0) and
            // (5,-5)-(5,5) the coefficients are (0, 10, 0) and (-10, 0, 50), the determinant is
            // 100, the x numerator is 500 and the y numerator is 0, giving (5, 0, 0).
            double xPointNumerator = -firstCoefficients.FreeCoefficient * secondCoefficients.OXCoefficient - -secondCoefficients.FreeCoefficient * firstCoefficients.OXCoefficient;
            double yPointNumerator = firstCoefficients.OYCoefficient * -secondCoefficients.FreeCoefficient - secondCoefficients.OYCoefficient * -firstCoefficients.FreeCoefficient;
            double denominator = firstCoefficients.OYCoefficient * secondCoefficients.OXCoefficient - secondCoefficients.OYCoefficient * firstCoefficients.OXCoefficient;

            return new Point(xPointNumerator / denominator, yPointNumerator / denominator, 0);
        }
        #endregion

        #region Overloaded Operators

        public static Line operator +(Line line, Vector vector)
        {
            // Both operators return a new line and leave the operand untouched, unlike Move.
            return new Line(line.StartPoint + vector, line.EndPoint + vector);
        }

        public static Line operator -(Line line, Vector vector)
        {
            return new Line(line.StartPoint - vector, line.EndPoint - vector);
        }

        #endregion
        #region Interface Methods

        /// <summary>
        /// Rotation and the plane transforms act on each end point separately and rebuild the line,
        /// so any of them that brings the ends together throws.
        /// </summary>
        public Line GetRotated(Ray rotationAxis, double angle)
        {
            return new Line(StartPoint.GetRotated(rotationAxis, angle), EndPoint.GetRotated(rotationAxis, angle));
        }

        public Line GetTransformedTo(Plane targetCoordinateSystem)
        {
            return new Line(StartPoint.GetTransformedTo(targetCoordinateSystem), EndPoint.GetTransformedTo(targetCoordinateSystem));
        }

        public Line GetTransformedFrom(Plane sourceCoordinateSystem)
        {
            return new Line(StartPoint.GetTransformedFrom(sourceCoordinateSystem), EndPoint.GetTransformedFrom(sourceCoordinateSystem));
        }

        #endregion

        public (Line left, Line right, Line corner1, Line corner2) TryClassifyOffsetResult(Polyline offsetResult)
        {
            // Segments that are neither parallel nor perpendicular to this line are skipped, and a
            // later match overwrites an earlier one in the same slot.
            List<Line> offsetLines = offsetResult.GetSegments();

            Line leftOffsetLine = null;
            Line rightOffsetLine = null;
            Line cornerOffsetLine1 = null;
            Line cornerOffsetLine2 = null;

            foreach (var offsetLine in offsetLines)
            {
                Point middlePointOfOffsetLine = offsetLine.GetMiddlePoint();

                if (AreParallel(this, offsetLine))
                {
                    // Parallel segments are split into left and right by which side of this line's
                    // direction their midpoint lies; a midpoint exactly on the line throws.
                    switch (middlePointOfOffsetLine.WhereIsOn(this.Vector))
                    {
                        case WherePointOnVector.Left:
                            leftOffsetLine = offsetLine;
                            break;
                        case WherePointOnVector.Right:
                            rightOffsetLine = offsetLine;
                            break;
                        default:
                            throw new ArgumentException("Unexpected WherePointOnVector during classification of offset segments");
                    }
                }
                else if (Line.ArePerpendicular(this, offsetLine))
                {
                    // A ray from this line's midpoint toward its end point reaches only the cap
                    // beyond the end, so that cap becomes corner2 and the cap at the start becomes
                    // corner1.
                    Ray thisHalved = this.CreateWithNewStart(this.GetMiddlePoint()).ToRay();

                    if (thisHalved.DoesIntersectOnXYWith(offsetLine, 10000))
                    {
                        cornerOffsetLine2 = offsetLine;
                    }
                    else
                    {
                        cornerOffsetLine1 = offsetLine;
                    }
                }
            }

            // Despite the Try prefix, the method throws unless all four slots were filled.
            if ((leftOffsetLine != null) && (rightOffsetLine != null) && (cornerOffsetLine1 != null) && (cornerOffsetLine2 != null))
            {
                return (leftOffsetLine, rightOffsetLine, cornerOffsetLine1, cornerOffsetLine2);
            }

            throw new ArgumentException("Couldn't classify properly offset results for Line");
        }

        #region Static Methods

        /// <summary>
        /// Lists compare pairwise by index, so the same lines in a different order, or in a
        /// reversed direction, compare unequal.
        /// </summary>
        public static bool ToleranceEquals(List<Line> a, List<Line> b)
        {
            if (a.Count != b.Count)
            {
                return false;
            }

            for (int i = 0; i < a.Count; i++)
            {
                bool toleranceEqualsCurrently = a[i].ToleranceEquals(b[i]);

                if (!toleranceEqualsCurrently)
                {
                    return false;
                }
            }

            return true;
        }

        public static List<Line> CleanFromTooShort(List<Line> linesToCheck, double minLength)
        {
            // Returns a new list that keeps the input order; lines exactly at minLength are kept.
            List<Line> cleanedLines = new List<Line>();

            foreach (var lineToCheck in linesToCheck)
            {
                var lineLength = lineToCheck.GetLength();

                if (lineLength >= minLength)
                {
                    cleanedLines.Add(lineToCheck);
                }
            }

            return cleanedLines;
        }

        public static (List<Line> lines1, List<Line> lines2) CreateRectangularGrid(Plane plane, double width, double height, int divisionsInWidth, int divisionsInHeight)
        {
            if (width < 0.0001 || height < 0.0001)
            {
                throw new ArgumentException("Grid sizes cannot be < Tolerance");
            }

            // Division counts include both edges, so at least two lines are needed in each
            // direction.
            if (divisionsInWidth < 2 || divisionsInHeight < 2)
            {
                throw new ArgumentException("Grid divisions cannot be < 2");
            }

            List<Line> horizontalLines = new List<Line>();
            List<Line> verticalLines = new List<Line>();
            // With width 10 and three divisions the spacing is 5, so vertical lines sit at local x
            // = -5, 0 and 5.
            double divisionWidth = width / (divisionsInWidth - 1);
            double divisionHeight = height / (divisionsInHeight - 1);

            // The grid is laid out centred on the plane's local origin and mapped with
            // GetTransformedTo. Horizontal lines run from the top edge at +height/2 downward;
            // vertical lines run from left to right.
            for (int i = 0; i < divisionsInHeight; i++)
            {
                Line horizontalLine = new Line(
                    new Point(0 - (width / 2), (height / 2) - divisionHeight * i, 0).GetTransformedTo(plane),
                    new Point((width / 2), (height / 2) - divisionHeight * i, 0).GetTransformedTo(plane));

                horizontalLines.Add(horizontalLine);
            }

            for (int i = 0; i < divisionsInWidth; i++)
            {
                Line verticalLine = new Line(
                    new Point(0 - (width / 2) + divisionWidth * i, height / 2, 0).GetTransformedTo(plane),
                    new Point(0 - (width / 2) + divisionWidth * i, 0 - (height / 2), 0).GetTransformedTo(plane));

                verticalLines.Add(verticalLine);
            }

            // lines1 holds the horizontal lines and lines2 the vertical ones.
            return (horizontalLines, verticalLines);
        }

        #endregion

        #region Private Methods

        private void CheckOffsetForInput(double distance)
        {
            // Although ClipperLib doesn't work Offset close to zero, it allows to create "inside" offset (for Polyline, Polygon etc) close to zero, but we don't want it
            if (distance < 0.0001)
            {
                throw new ArgumentException("Creating outside offsets close to zero is not allowed");
            }

            // The plane-based overloads meet this requirement by transforming the line before
            // calling here.
            if (!IsOnPlane(Plane.CreateWorldXY()))
            {
                throw new ArgumentException("Offset works only with Lines that are on XY Plane");
            }
        }

        #endregion
    }
}
