using ClipperLib;
using Newtonsoft.Json;
using NextDesignerGeometry.Converters;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NextDesignerGeometry.Geometry
{
    /// <summary>
    /// Represents a single point in 3D space. Supports absolute and tolerance-based comparisons.
    /// </summary>
    public struct Point : IGeometryElement, IMeshRenderable, IPointsConvertable, IAxisBoundable, IComparableWithinTolerance, IJsonConvertable, IClone<Point>
    {
        /// <summary>
        /// Gets the X coordinate of the point.
        /// </summary>
        public double X { get; private set; }

        /// <summary>
        /// Gets the Y coordinate of the point.
        /// </summary>
        public double Y { get; private set; }

        /// <summary>
        /// Gets the Z coordinate of the point.
        /// </summary>
        public double Z { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Point"/> struct directly from values for x, y and z coordinates respectively.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="z">The z.</param>
        [JsonConstructor]
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Point"/> struct. If z is omitted, it is defaulted to 0.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        public Point(double x, double y)
        {
            X = x;
            Y = y;
            Z = 0;
        }

        /// <summary>
        /// Initializes a deep copy of the current instance.
        /// </summary>
        public Point Clone()
        {
            return new Point(X, Y, Z);
        }
        /// <summary>
        /// Returns a string that represents x, y and z of the current vector. Rounded to 4 decimal places.
        /// </summary>
        public override string ToString()
        {
            // Rounding is applied only for display. The invariant culture keeps '.' as the decimal
            // separator, so the ", " separator stays unambiguous.
            return Math.Round(X, 4).ToString(CultureInfo.InvariantCulture) + ", " +
                   Math.Round(Y, 4).ToString(CultureInfo.InvariantCulture) + ", " +
                   Math.Round(Z, 4).ToString(CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Gets a list with the current point as a single item inside.
        /// </summary>
        public List<Point> ToPoints()
        {
            return new List<Point>() { this };
        }
        /// <summary>
        /// Gets a minimal axis-aligned bounding box with min = max = the current point.
        /// </summary>
        public Interval3D ToInterval3D()
        {
            return CalculateInterval3D(new List<Point>() { this });
        }
        /// <summary>
        /// Gets a sphere mesh with <see cref="Settings.PointRenderRadius"/>, <see cref="Settings.PointRenderStackDiscretization"/> and <see cref="Settings.PointRenderSliceDiscretization"/> values from global <see cref="Settings"/>.
        /// </summary>
        public Mesh ToRenderMesh()
        {
            // The mesh size comes from global Settings, so changing those settings changes how
            // every point is rendered.
            return Mesh.CreateSphere(this, Settings.PointRenderRadius, Settings.PointRenderStackDiscretization, Settings.PointRenderSliceDiscretization);
        }
        /// <summary>
        /// Moves the current point by the given vector.
        /// </summary>
        /// <param name="vector">Translation vector.</param>
        public void Move(Vector vector)
        {
            X += vector.X;
            Y += vector.Y;
            Z += vector.Z;
        }
        /// <summary>
        /// Compares with another <see cref="IComparableWithinTolerance"/> instance using a tolerance equality. Returns false if the instance is another type or has different tolerance on x, y, or z;
        /// </summary>
        /// <param name="another"> Other point with which to compare.</param>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Only another Point can be tolerance-equal. Any other implementation of the interface
            // returns false.
            if (another is Point point)
            {
                return this.ToleranceEquals(point);
            }
            else { return false; }
        }
        /// <summary>
        /// Checks if the current point has any NaN coordinate and returns the value. Useful for debug.
        /// </summary>
        public bool HasNan()
        {
            if (double.IsNaN(X) || double.IsNaN(Y) || double.IsNaN(Z))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Returns true if the point is inside the given <see cref="Interval3D"/>. Endpoints are inclusive.
        /// </summary>
        public bool IsInside(Interval3D interval3D)
        {
            var inX = interval3D.IntervalX.DoesContain(this.X);
            var inY = interval3D.IntervalY.DoesContain(this.Y);
            var inZ = interval3D.IntervalZ.DoesContain(this.Z);

            return inX && inY && inZ;
        }
        /// <summary>
        /// Converts the point to an absolute direction Vector.
        /// </summary>
        public Vector ToVector()
        {
            return new Vector(X, Y, Z);
        }
        /// <summary>
        /// Returns a JSON string based on current X, Y, and Z property values.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Creates a new instance of <see cref="Point"/> from given JSON string
        /// </summary>
        /// <param name="jsonString">JSON string containing X, Y, and Z properties.</param>
        public static Point FromJson(string jsonString)
        {
            // Deserialization runs through the constructor marked with JsonConstructor, so missing
            // properties become 0.
            return JsonConvert.DeserializeObject<Point>(jsonString);
        }
        /// <summary>
        /// Creates a new instance of <see cref="Point"/> with the current X and Y values and the Z value omitted (0).
        /// </summary>
        public Point To2D()
        {
            return new Point(X, Y);
        }
        /// <summary>
        /// Typecasts the instance to <see cref="IGeometryElement"/>.
        /// </summary>
        public IGeometryElement CloneToIGeometryElement()
        {
            return new Point(X, Y, Z);
        }
        /// <summary>
        /// Checks if the point is on the XY>Z=0 Plane (absolute value less than 0.0001)
        /// </summary>
        /// <returns></returns>
        public bool IsOnWorldXY()
        {
            // An absolute 0.0001 threshold on Z means "on XY" is a fixed distance, independent of
            // how far the point is from the origin.
            if (Math.Abs(Z) < 0.0001)
            { return true; }
            else { return false; }
        }
        /// <summary>
        /// Checks if the point is on the left or right side of the vector. Only works for Points and Vectors on XY Plane. On before.
        /// </summary>
        public WherePointOnVector WhereIsOn(Vector vector)
        {
            if (!vector.IsOnWorldXY())
            { throw new ArgumentException("Can only check WhereIsOn for Vectors on XY Plane"); }

            if (!this.IsOnWorldXY())
            { throw new ArgumentException("Can only check WhereIsOn for Points on XY Plane"); }

            var thisVector = this.ToVector();
            var crossProduct = Vector.CalculateCrossProduct(thisVector, vector);

            // The point is treated as a vector from the world origin, and cross(point, vector).Z
            // gives the side relative to a line through the origin. A negative Z is reported as
            // Left and a positive Z as Right.
            if (crossProduct.Z < 0)
            {
                return WherePointOnVector.Left;
            }
            else if (crossProduct.Z > 0)
            {
                return WherePointOnVector.Right;
            }
            else if (crossProduct.Z == 0)
            {
                if (Vector.AreReversed(thisVector, vector))
                {
                    return WherePointOnVector.OnReversed;
                }
                else
                {
                    return WherePointOnVector.On;
                }
            }
            else { throw new ArgumentException("Unexpected result during WhereIsOn method"); }
        }
        /// <summary>
        /// Checks if the point is inside, on edge, or outside of <see cref="Polyline"/> 2D Polygon.
        /// </summary>
        public WherePointOnPolyline WhereIsOn(Polyline polyline)
        {
            // Clipper treats a path as an implicitly closed polygon, so an open polyline is
            // rejected here rather than silently closed.
            if (!polyline.IsClosed())
            { throw new ArgumentException("Cannot check if it's inside for open Polyline"); }

            // Clipper returns 1 for inside, -1 for on the boundary and 0 for outside, so the -1 to
            // On mapping is intentional. ToClipper converts the coordinates into Clipper's integer
            // space, so the on-edge result is decided in that space.
            var result = Clipper.PointInPolygon(this.ToClipper(), polyline.Points.ToClipper());
            switch (result)
            {
                case 1: return WherePointOnPolyline.Inside;
                case -1: return WherePointOnPolyline.On;
                case 0: return WherePointOnPolyline.Outside;
                default: throw new ArgumentException("Unexpected Clipper behaviour during WhereIsOn");
            }
        }
        /// <summary>
        /// Checks if the point is Above, Below, or On a plane. Absolute equality check.
        /// </summary>
        /// <param name="plane"></param>
        public WherePointOnPlane WhereIsOn(Plane plane)
        {
            var pointPlaneVector = new Vector(plane.Origin, this);
            // The offset from the plane origin is projected onto the normal, so only the signed
            // height above the plane remains.
            var projection = Vector.Project(pointPlaneVector, plane.ZAxis);

            // On is decided by IsZeroLength of the projection, not by a distance tolerance here.
            if (projection.IsZeroLength())
            {
                return WherePointOnPlane.On;
            }

            // The projection is parallel to the normal by construction, so the angle is either 0
            // (same side as ZAxis) or π. The 0.0001 tolerance absorbs rounding in the angle
            // calculation.
            var angle = Vector.CalculateAngle(projection, plane.ZAxis);
            if (Math.Abs(angle) < 0.0001)
            {
                return WherePointOnPlane.Above;
            }
            else if (Math.Abs(angle - Math.PI) < 0.0001)
            {
                return WherePointOnPlane.Below;
            }
            throw new ArgumentException("Unexpected result during Plane and Point position obtaining");
        }

        public Point CreateProjection(Plane plane)
        {
            // Subtracting the normal component moves the point along the plane normal onto the
            // plane, whatever the in-plane offset is.
            var vectorPointOrigin = new Vector(plane.Origin, this);
            var projectionVector = Vector.Project(vectorPointOrigin, plane.ZAxis);
            return this - projectionVector;
        }

        public Value2D ToValue2D()
        {
            // X and Y become the key pair and Z becomes the stored value.
            return new Value2D(new ValueTuple<double, double>(X, Y), Z);
        }


        /// <summary>
        /// Creates a point based on current point by shifting it along a vector perpendicular to the provided <see cref="Plane"/>. Can be used to create Plane projections from 3D to 2D. Projects Points to flat Plane along the Plane's Normal.
        /// </summary>
        /// <param name="plane">Target plane.</param>
        /// <returns></returns>
        public static List<Point> CreateProjection(List<Point> points, Plane plane)
        {
            return points.Select(x => x.CreateProjection(plane)).ToList();
        }
        /// <summary>
        /// Gets the kind of orientation in relation to XY Plane (looking top-down) of triplet of Points. Z coordinates are ignored in calculations.
        /// source: https://www.geeksforgeeks.org/orientation-3-ordered-points/
        /// There are multiple rotation options and perspectives, they are just reoccurring orientations from different directions.
        /// </summary>
        /// <param name="firstPoint">First Point.</param>
        /// <param name="secondPoint">Second Point.</param>
        /// <param name="thirdPoint">Third Point</param>
        public static Orientation GetOrientationForXY(Point firstPoint, Point secondPoint, Point thirdPoint)
        {
            var ux = secondPoint.X - firstPoint.X;
            var uy = secondPoint.Y - firstPoint.Y;
            // The first two points must differ on XY, otherwise u cannot be normalised.
            if (ux == 0 && uy == 0)
            { throw new InvalidOperationException("Unable to determine orientation of the Points on XY Plane because the first two Points are colinear along Z axis."); }

            var vx = thirdPoint.X - firstPoint.X;
            var vy = thirdPoint.Y - firstPoint.Y;

            var sx = thirdPoint.X - secondPoint.X;
            var sy = thirdPoint.Y - secondPoint.Y;

            // Of the two vectors from the first and second points to the third, the longer one is
            // kept. This makes the normalised cross product less sensitive when the third point
            // lies very close to one of the first two.
            if (sx * sx + sy * sy > vx * vx + vy * vy)
            {
                vx = sx;
                vy = sy;
            }

            // Both vectors are unitised so that the 0.0001 threshold applies to the sine of the
            // angle between them, not to a length-scaled area. For example, u=(1,0) and
            // v=(0.6,0.8) give cross=0.8, which is counter-clockwise.
            var d = Math.Sqrt(ux * ux + uy * uy);
            ux /= d;
            uy /= d;
            // d is zero only when the third point coincides with both earlier points on XY, which
            // the check above already rules out. Otherwise the longer of the two vectors is
            // nonzero.
            d = Math.Sqrt(vx * vx + vy * vy);
            vx /= d;
            vy /= d;

            var cross = ux * vy - uy * vx;

            if (cross < -0.0001)
                return Orientation.Clockwise;
            else if (cross > 0.0001)
                return Orientation.CounterClockwise;
            else
                return Orientation.Collinear;
        }
        /// <summary>
        /// Gets the circumcircle of a triangle defined by 3 points. The third coordinate is ignored. Useful for Delaunay triangulation.
        /// </summary>
        /// <param name="firstPoint">First Point.</param>
        /// <param name="secondPoint">Second Point.</param>
        /// <param name="thirdPoint">Third Point</param>
        public static (Point Center, double Radius) GetCircumcircleForXY(Point firstPoint, Point secondPoint, Point thirdPoint)
        {
            var ax = firstPoint.X;
            var ay = firstPoint.Y;
            var bx = secondPoint.X;
            var by = secondPoint.Y;
            var cx = thirdPoint.X;
            var cy = thirdPoint.Y;

            var aSquareSum = ax * ax + ay * ay;
            var bSquareSum = bx * bx + by * by;
            var cSquareSum = cx * cx + cy * cy;

            // These are the numerators of the closed-form circumcentre, each divided by the same
            // denominator below. For example, A=(0,0), B=(2,0), C=(0,2) gives dx=8, dy=8 and
            // denominator=8, so the centre is (1,1) and the radius is √2.
            var dx = aSquareSum * (cy - by) + bSquareSum * (ay - cy) + cSquareSum * (by - ay);
            var dy = -(aSquareSum * (cx - bx) + bSquareSum * (ax - cx) + cSquareSum * (bx - ax));

            // The denominator is twice the signed area of the triangle on XY. It is exactly zero
            // for collinear points; nearly collinear points pass this check and give a very large
            // radius.
            var denominator = 2 * (ax * (cy - by) + bx * (ay - cy) + cx * (by - ay));
            if (denominator == 0)
            {
                throw new DivideByZeroException("Couldn't find proper denominator for given triangle to get circumcircle");
            }

            var center = new Point(dx / denominator, dy / denominator);
            var radius = Math.Sqrt((center.X - ax) * (center.X - ax) + (center.Y - ay) * (center.Y - ay));

            return (center, radius);
        }

        #region Operators
        /// <summary>
        /// Adds two points together.
        /// </summary>
        /// <param name="firstPoint"> A <see cref="Point"/>.</param>
        /// <param name="secondPoint">A <see cref="Point"/>.</param>
        /// <returns>A new position in space that represents the sum of the two points.</returns>
        public static Point operator +(Point firstPoint, Point secondPoint)
        {
            return new Point(firstPoint.X + secondPoint.X, firstPoint.Y + secondPoint.Y, firstPoint.Z + secondPoint.Z);
        }
        /// <summary>
        /// Adds a vector to a point.
        /// </summary>
        public static Point operator +(Point point, Vector vector)
        {
            return new Point(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);
        }
        /// <summary>
        /// Subtracts a point from another point.
        /// </summary>
        /// <param name="firstPoint">A <see cref="Point"/>.</param>
        /// <param name="secondPoint">A <see cref="Point"/>.</param>
        /// <returns>A new point that represents second point subtracted from the first.</returns>
        public static Point operator -(Point firstPoint, Point secondPoint)
        {
            return new Point(firstPoint.X - secondPoint.X, firstPoint.Y - secondPoint.Y, firstPoint.Z - secondPoint.Z);
        }
        /// <summary>
        /// Moves a point by a reversed vector.
        /// </summary>
        public static Point operator -(Point point, Vector vector)
        {
            return new Point(point.X - vector.X, point.Y - vector.Y, point.Z - vector.Z);
        }
        /// <summary>
        /// Multiplies a point by a number.
        /// </summary>
        /// <param name="point">A <see cref="Point"/>.</param>
        /// <param name="number">A number.</param>
        /// <returns>A new point that represents point multiplied by number.</returns>
        public static Point operator *(Point point, double number)
        {
            return new Point(point.X * number, point.Y * number, point.Z * number);
        }
        /// <summary>
        /// Multiplies a point by a number.
        /// </summary>
        /// <param name="point">A <see cref="Point"/>.</param>
        /// <param name="number">A number.</param>
        /// <returns>A new point that represents point multiplied by number.</returns>
        public static Point operator *(double number, Point point)
        {
            return new Point(point.X * number, point.Y * number, point.Z * number);
        }
        /// <summary>
        /// Divides a point by a number.
        /// </summary>
        /// <param name="point">A <see cref="Point"/>.</param>
        /// <param name="number">A number.</param>
        /// <returns>A new point that represents point divided by number. If number is 0 then a DivideByZero exception is thrown.</returns>
        public static Point operator /(Point point, double number)
        {
            if (number == 0)
            {
                throw new DivideByZeroException("Cannot divide Point by zero");
            }
            return new Point(point.X / number, point.Y / number, point.Z / number);
        }
        /// <summary>
        /// Divides a point by a number.
        /// </summary>
        /// <param name="point">A <see cref="Point"/>.</param>
        /// <param name="number">A number.</param>
        /// <returns>A new point that represents point divided by number. If number is 0 then a DivideByZero exception is thrown.</returns>
        public static Point operator /(double number, Point point)
        {
            if (number == 0)
            {
                throw new DivideByZeroException("Cannot divide Point by zero");
            }
            return new Point(point.X / number, point.Y / number, point.Z / number);
        }
        /// <summary>
        /// Creates a vector with the coordinates of a point. Explicit type casting - does not copy the exact coordinates but their direction (the coordinates shifted to origin to become a Vector).
        /// </summary>
        public static explicit operator Vector(Point p)
        {
            return new Vector(p.X, p.Y, p.Z);
        }
        #endregion
        /// <summary>
        /// Gets a point transformed around a rotation axis.
        /// </summary>
        /// <param name="rotationAxis">A rotation <see cref="Ray"/>.</param>
        /// <param name="angle">Angle in radians.</param>
        public Point GetRotated(Ray rotationAxis, double angle)
        {
            var a = rotationAxis.Origin.X;
            var b = rotationAxis.Origin.Y;
            var c = rotationAxis.Origin.Z;
            var axisUnitDirection = rotationAxis.Direction.GetUnitized();
            var u = axisUnitDirection.X;
            var v = axisUnitDirection.Y;
            var w = axisUnitDirection.Z;


            // This is the standard rotation of a point about an arbitrary axis through (a,b,c)
            // with unit direction (u,v,w). The direction is unitised above because the formula
            // assumes |(u,v,w)|=1. A positive angle turns counter-clockwise when viewed looking
            // against the direction.
            var x1 = (a * (v * v + w * w) - u * (b * v + c * w - u * X - v * Y - w * Z)) * (1 - Math.Cos(angle)) + X * Math.Cos(angle) + (-c * v + b * w - w * Y + v * Z) * Math.Sin(angle);
            var y1 = (b * (u * u + w * w) - v * (a * u + c * w - u * X - v * Y - w * Z)) * (1 - Math.Cos(angle)) + Y * Math.Cos(angle) + (c * u - a * w + w * X - u * Z) * Math.Sin(angle);
            var z1 = (c * (u * u + v * v) - w * (a * u + b * v - u * X - v * Y - w * Z)) * (1 - Math.Cos(angle)) + Z * Math.Cos(angle) + (-b * u + a * v - v * X + u * Y) * Math.Sin(angle);

            return new Point(x1, y1, z1);

        }
        /// <summary>
        /// Creates a new point whose coordinates are transformed to a target coordinate system.
        /// </summary>
        /// <param name="targetCoordinateSystem">Target base <see cref="Plane"/> to be transformed onto.</param>
        public Point GetTransformedTo(Plane targetCoordinateSystem)
        {
            // The local X, Y and Z values scale the plane's axes, so the result is exact only when
            // those axes are unit length and mutually perpendicular. For example, (2,3,0) on a
            // plane at origin O maps to O+2·XAxis+3·YAxis.
            var x1 = targetCoordinateSystem.XAxis * X;
            var y1 = targetCoordinateSystem.YAxis * Y;
            var z1 = targetCoordinateSystem.ZAxis * Z;
            return targetCoordinateSystem.Origin + x1 + y1 + z1;
        }
        /// <summary>
        /// Creates a new point whose coordinates are transformed from the given source coordinate system.
        /// </summary>
        /// <param name="sourceCoordinateSystem">Source plane defining X, Y, Z axes.</param>
        /// <returns>Point with coordinates in source coordinate system.</returns>
        public Point GetTransformedFrom(Plane sourceCoordinateSystem)
        {
            // Each local coordinate is the closest-point parameter along an axis line starting at
            // the origin. This inverts GetTransformedTo only when the axes are orthonormal,
            // because the parameter is measured in axis-length units.
            var xAxis = new Line(sourceCoordinateSystem.Origin, sourceCoordinateSystem.XAxis);
            var yAxis = new Line(sourceCoordinateSystem.Origin, sourceCoordinateSystem.YAxis);
            var zAxis = new Line(sourceCoordinateSystem.Origin, sourceCoordinateSystem.ZAxis);

            var xCoordinate = xAxis.GetClosestPointParameterOnLine(this);
            var yCoordinate = yAxis.GetClosestPointParameterOnLine(this);
            var zCoordinate = zAxis.GetClosestPointParameterOnLine(this);

            return new Point(xCoordinate, yCoordinate, zCoordinate);
        }

        /// <summary>
        /// Calculates the average of a list of points (centroid).
        /// Throws ArgumentException if the list is empty.
        /// </summary>
        /// <param name="points">Input list of points.</param>
        /// <returns>The average point.</returns>
        public static Point Average(List<Point> points)
        {
            int count = points.Count;
            if (count == 0)
            {
                throw new ArgumentException("Cannot get the average point for empty list of points");
            }

            double x = 0, y = 0, z = 0;
            for (int i = 0; i < count; i++)
            {
                x += points[i].X;
                y += points[i].Y;
                z += points[i].Z;
            }

            // Division by count is safe because the empty case is rejected above.
            return new Point(x / count, y / count, z / count);
        }

        /// <summary>
        /// Checks if all points in the given list lie on the same plane defined by the first three unique points.
        /// Duplicates are removed.
        /// </summary>
        /// <param name="points">List of points.</param>
        /// <returns>True if all points are coplanar, otherwise false.</returns>
        public static bool AreCoplanar(List<Point> points)
        {
            // Duplicates are removed first so the reference vectors are not zero-length because of
            // repeated points.
            var pointsList = RemoveAbsoluteDuplicates(points);
            if (pointsList.Count == 0)
            {
                throw new ArgumentException("Cannot check if Points are coplanar for empty list of Points");
            }

            // Three or fewer distinct points always fit a single plane.
            if (pointsList.Count < 4)
            {
                return true; // two or three points are always coplanar
            }

            // Build vectors from the first point to create a reference normal
            Vector firstVector = new Vector(pointsList[0], pointsList[1]);
            Vector secondVector = new Vector(pointsList[0], pointsList[2]);
            Vector normalVector = Vector.CalculateCrossProduct(firstVector, secondVector);
            for (int k = 3; k < pointsList.Count && normalVector.IsZeroLength(); k++)
            {
                secondVector = new Vector(pointsList[0], pointsList[k]);
                normalVector = Vector.CalculateCrossProduct(firstVector, secondVector);
            }

            // Check the rest of the points
            for (int i = 3; i < pointsList.Count; i++)
            {
                Vector testVector = new Vector(pointsList[0], pointsList[i]);
                // cross(first, test) is a normal of the plane through point 0, point 1 and point
                // i. It is parallel to the reference normal, making the outer cross product zero,
                // exactly when point i lies on the reference plane or the inner cross is zero.
                Vector tempCrossProduct = Vector.CalculateCrossProduct(firstVector, testVector);
                Vector checkCrossProduct = Vector.CalculateCrossProduct(normalVector, tempCrossProduct);

                // The coplanarity decision rests on IsZeroLength of the cross product, so its
                // magnitude, and therefore the tolerance, scales with the point spacing.
                if (!checkCrossProduct.IsZeroLength())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if all points in the given list lie on the same XY plane (constant Z coordinate).
        /// </summary>
        /// <param name="points">List of points.</param>
        /// <returns>True if all points are on the same XY plane, otherwise false.</returns>
        public static bool AreOnTheSameXYPlane(List<Point> points)
        {
            if (points.Count == 0)
            {
                throw new ArgumentException("Cannot check if Points are on any XY Plane for empty list of Points");
            }

            double zValue = points[0].Z;

            for (int i = 1; i < points.Count; i++)
            {
                // Every Z is compared with the first point's Z rather than with its neighbour, so
                // drift cannot accumulate beyond 0.0001 from the first value.
                if (Math.Abs(points[i].Z - zValue) > 0.0001)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Calculates the distance from the current point to another point.
        /// </summary>
        /// <param name="point">Other <see cref="Point"/>.</param>
        /// <returns>Distance value.</returns>
        public double GetDistanceTo(Point point)
        {
            var directionX = point.X - X;
            var directionY = point.Y - Y;
            var directionZ = point.Z - Z;

            return Math.Sqrt(directionX * directionX + directionY * directionY + directionZ * directionZ);
        }
        /// <summary>
        /// Calculates the distance from current point to <see cref="Plane"/> (distance between point and its projection).
        /// </summary>
        public double GetDistanceTo(Plane plane)
        {
            var vectorPointOrigin = new Vector(plane.Origin, this);

            var projection = Vector.Project(vectorPointOrigin, plane.ZAxis);

            return projection.GetLength();

        }
        /// <summary>
        /// Calculates the distance from current point to <see cref="Line"/> (distance between point and its projection).
        /// </summary>
        public double GetDistanceTo(Line line)
        {
            return line.GetDistanceTo(this);
        }
        /// <summary>
        /// Finds the closest point to the current point in a list.
        /// </summary>
        public Point GetClosestPoint(List<Point> points)
        {
            if (points.Count == 0)
            {
                throw new ArgumentException("Cannot find closest Point for empty list of Points");
            }

            var bestPoint = points[0];
            var bestDistance = GetDistanceTo(points[0]);

            for (int i = 1; i < points.Count; i++)
            {
                var distance = GetDistanceTo(points[i]);

                // Strict less-than keeps the earliest point when distances tie.
                if (distance < bestDistance)
                {
                    bestPoint = points[i];
                    bestDistance = distance;
                }
            }

            return bestPoint;
        }

        /// <summary>
        /// Checks if the point lies on the segment defined by a <see cref="Line"/>. Which is a part of (infinite) Line.
        /// </summary>
        public bool IsOnSegment(Line line)
        {
            var isOnLine = IsOnLine(line);

            if (isOnLine)
            {
                // The parameter is 0 at the line start and 1 at its end, so values outside [0, 1]
                // lie on the infinite line but beyond the segment.
                if (line.GetClosestPointParameterOnLine(this) > 1 || line.GetClosestPointParameterOnLine(this) < 0)
                {
                    return false;
                }
                return true;

            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks if the point lies on an (infinite) <see cref="Line"/>.
        /// </summary>
        public bool IsOnLine(Line line)
        {
            var closestPointOnLine = line.GetClosestPoint(this);
            // This uses the same 0.0001 threshold as the other tolerance checks, applied here as a
            // Euclidean distance.
            return GetDistanceTo(closestPointOnLine) < 0.0001;
        }

        /// <summary>
        /// Checks if all points are on the <see cref="Plane"/>.
        /// </summary>
        /// <returns></returns>
        public static bool AreOnPlane(List<Point> points, Plane plane)
        {
            if (points.Count == 0)
            {
                throw new ArgumentException("Cannot check if Points are on XY Plane for empty list");
            }
            foreach (var point in points)
            {
                // The negated less-than also rejects a NaN distance.
                if (!(point.GetDistanceTo(plane) < 0.0001))
                { return false; }
            }
            return true;
        }

        /// <summary>
        /// Checks if all points in self are collinear (on the same line).
        /// Each consecutive segment is compared with the direction of the first two points.
        /// </summary>
        public static bool AreCollinear(List<Point> points)
        {
            if (points.Count < 2)
            { throw new ArgumentException("Cannot check if Points are Collinear for list containing 0 or 1 Point"); }

            // Every consecutive step is tested against the first step, so a duplicate anywhere
            // makes a zero step whose parallelism depends on Vector.AreParallel.
            var referenceVector = new Vector(points[0], points[1]);
            // The loop starts at 1 because the step from 0 to 1 is the reference itself. A list of
            // exactly two points returns true.
            for (int i = 1; i < points.Count - 1; i++)
            {
                if (!Vector.AreParallel(new Vector(points[i], points[i + 1]), referenceVector))
                { return false; }
            }
            return true;
        }
        /// <summary>
        /// Checks if two lists of points are in tolerance equality.
        /// </summary>
        /// <returns></returns>
        public static bool ToleranceEquals(List<Point> pointsA, List<Point> pointsB)
        {
            if (pointsA.Count != pointsB.Count)
            {
                return false;
            }

            for (int i = 0; i < pointsA.Count; i++)
            {
                if (!pointsA[i].ToleranceEquals(pointsB[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Gets a list of points transformed around a rotation axis.
        /// </summary>
        /// <param name="points">A list of points to be rotated.</param>
        /// <param name="rotationAxis">A rotation <see cref="Ray"/>.</param>
        /// <param name="angle">Angle in radians.</param>
        public static List<Point> GetRotated(List<Point> points, Ray rotationAxis, double angle)
        {
            var a = rotationAxis.Origin.X;
            var b = rotationAxis.Origin.Y;
            var c = rotationAxis.Origin.Z;
            // The trigonometric terms are evaluated again for every point inside the loop. The
            // axis values are read once here and shared by all points.
            var axisUnitDirection = rotationAxis.Direction.GetUnitized();
            var u = axisUnitDirection.X;
            var v = axisUnitDirection.Y;
            var w = axisUnitDirection.Z;

            var rotatedPoints = new List<Point>();

            foreach (var point in points)
            {
                // This is the same formula as the single-point GetRotated, so the two must be kept
                // identical when either one changes.
                var x1 = (a * (v * v + w * w) - u * (b * v + c * w - u * point.X - v * point.Y - w * point.Z)) * (1 - Math.Cos(angle)) + point.X * Math.Cos(angle) + (-c * v + b * w - w * point.Y + v * point.Z) * Math.Sin(angle);
                var y1 = (b * (u * u + w * w) - v * (a * u + c * w - u * point.X - v * point.Y - w * point.Z)) * (1 - Math.Cos(angle)) + point.Y * Math.Cos(angle) + (c * u - a * w + w * point.X - u * point.Z) * Math.Sin(angle);
                var z1 = (c * (u * u + v * v) - w * (a * u + b * v - u * point.X - v * point.Y - w * point.Z)) * (1 - Math.Cos(angle)) + point.Z * Math.Cos(angle) + (-b * u + a * v - v * point.X + u * point.Y) * Math.Sin(angle);

                rotatedPoints.Add(new Point(x1, y1, z1));
            }

            return rotatedPoints;
        }
        /// <summary>
        /// Creates a point in space based on its Spherical Coordinates. Phi is the rotation from the XY Plane (and from Z axis) and varies between 0 and PI (0 and 180 degrees).
        /// </summary>
        public static Point CreateFromSphericalCoordinates(double radius, double theta, double phi)
        {
            // Phi is measured from the +Z axis, so phi=0 gives (0,0,r) and phi=π/2 lies in the XY
            // plane.
            var rSinPhi = radius * Math.Sin(phi);
            var x = rSinPhi * Math.Cos(theta);
            var y = rSinPhi * Math.Sin(theta);
            var z = radius * Math.Cos(phi);
            return new Point(x, y, z);
        }
        /// <summary>
        /// Creates a point in space based on its Cartesian Horizontal Coordinates. Remember that the center and base of Horizontal Cartesian Coordinates is the point of altitude = 0 (when the object is touching the Horizon Plane).
        /// </summary>
        public static Point CreateFromHorizontalCoordinates(double radius, double azimuth, double altitude)
        {
            // Azimuth is measured from +Y towards +X, and altitude is measured up from the XY
            // plane. For example, azimuth π/2 at altitude 0 gives (r,0,0).
            var x = radius * Math.Sin(azimuth) * Math.Cos(altitude);
            var y = radius * Math.Cos(azimuth) * Math.Cos(altitude);
            var z = radius * Math.Sin(altitude);
            return new Point(x, y, z);
        }
        /// <summary>
        /// Gets a <see cref="Point"/> on a Quadratic Bezier Curve based on a parameter. 
        /// </summary>
        /// <param name="t">A number between 0 and 1. 0 for P1, 1 for P3, and values in between for points on the curve.</param>
        public static Point GetBezierPoint(Point p1, Point p2, Point p3, double t)
        {
            // These are the quadratic Bernstein weights, which sum to 1 for any t. For example,
            // t=0.5 gives 0.25·p1+0.5·p2+0.25·p3.
            return (1 - t) * (1 - t) * p1 + 2 * t * (1 - t) * p2 + t * t * p3;
        }
        /// <summary>
        /// Gets a <see cref="Point"/> on a Cubic Bezier Curve based on a parameter.
        /// </summary>
        /// <param name="t">A number between 0 and 1. 0 for P1, 1 for P4, and values in between for points on the curve.</param>
        public static Point GetBezierPoint(Point p1, Point p2, Point p3, Point p4, double t)
        {
            // These are the cubic Bernstein weights, which also sum to 1. For example, t=0.5 gives
            // 0.125, 0.375, 0.375 and 0.125.
            return Math.Pow(1 - t, 3) * p1 + 3 * Math.Pow(1 - t, 2) * t * p2 + 3 * (1 - t) * Math.Pow(t, 2) * p3 + Math.Pow(t, 3) * p4;
        }
        /// <summary>
        /// Gets a <see cref="Point"/> on a Quadratic Rational Conic Bezier Curve based on a parameter
        /// where P2 is the control point and W is the Weight associated with that control point (default is 1).
        /// </summary>
        /// <param name="t">A number between 0 and 1. 0 for P1, 1 for P3, and values in between for points on the curve.</param>
        public static Point GetRationalConicPoint(Point p1, Point p2, Point p3, double t, double w)
        {
            var oMt = (1 - t);
            // The denominator is the sum of the weighted Bernstein basis values. With w=1 it
            // equals 1 and the curve reduces to the plain quadratic Bezier. For w>0 and t in [0,1]
            // it stays positive.
            var denominator = (oMt * oMt) + 2 * w * oMt * t + t * t;
            return (oMt * oMt * p1 + 2 * w * oMt * t * p2 + t * t * p3) / denominator;
        }
        /// <summary>
        /// Gets a <see cref="Point"/> on a Super Ellipse 2D curve based on a parameter
        /// where P2 is the center point and (exponent) is a dictator of curve character around 2 creating a nicely rounded cross or quadrilateral, higher numbers for cusps.
        /// </summary>
        /// <param name="t">A number between 0 and 1. 0 for P1, 1 for P3, and values in between for points on the curve.</param>
        public static Point GetSuperEllipsePoint(Point p1, Point p2, Point p3, double t, double exponent)
        {
            var axisScalingPositiveX = (Vector)(p1 - p2);
            var axisScalingPositiveY = (Vector)(p3 - p2);
            var positiveAxisXInLength = axisScalingPositiveX.GetLength();
            var positiveAxisYInLength = axisScalingPositiveY.GetLength();
            // Dividing by the length requires p1 and p3 to differ from the centre p2. A zero
            // length here gives NaN coordinates, not an exception.
            var u = axisScalingPositiveX / positiveAxisXInLength;
            var v = axisScalingPositiveY / positiveAxisYInLength;
            // The sweep angle is the angle between the two half-axes. t walks linearly from 0 to
            // alpha, so t=0 points at p1 and t=1 points at p3.
            var angleAlpha = Math.Acos(Vector.CalculateDotProduct(u, v));
            var angleAlphaT = t * angleAlpha;
            var cosAlphaT = Math.Cos(angleAlphaT);
            var sinAlphaT = Math.Sin(angleAlphaT);

            // This is the super-ellipse radius factor (|cos|^n + |sin|^n)^(-1/n). For n=2 it is 1,
            // giving an ellipse-like arc. Larger n pushes the arc outward towards the corner
            // between the axes.
            var radiusFactor = Math.Pow(Math.Pow(Math.Abs(cosAlphaT), exponent) + Math.Pow(Math.Abs(sinAlphaT), exponent), -1 / exponent);
            // The direction is u·cos + v·sin, which is re-unitised because u and v are not
            // necessarily perpendicular.
            var unitVectorToNextPoint = (u * cosAlphaT) + (v * sinAlphaT);
            unitVectorToNextPoint = unitVectorToNextPoint.GetUnitized();

            // The radius blends linearly from the first half-axis length at t=0 to the second at
            // t=1. Together with the unit direction, this lands the curve exactly on p1 and p3 at
            // the ends.
            var axisScaling = (1 - t) * positiveAxisXInLength + t * positiveAxisYInLength;
            return p2 + unitVectorToNextPoint * (radiusFactor * axisScaling);
        }
        /// <summary>
        /// Creates a list of discretized points on a Quadratic Bezier Curve based on a given number of segments.
        /// </summary>
        /// <param name="segmentsCount">Number of segments to divide the curve into. Minimum value is 2.</param>
        public static List<Point> CreateBezierInterpolation(Point p1, Point p2, Point p3, int segmentsCount)
        {
            if (segmentsCount < 2)
            {
                throw new ArgumentException("Segments count should be at least 2");
            }
            var points = new List<Point>();
            // The inclusive bound yields segmentsCount+1 points, including both endpoints. For
            // example, segmentsCount=4 gives parameters 0, 0.25, 0.5, 0.75 and 1.
            for (int i = 0; i <= segmentsCount; i++)
            {
                // The cast forces floating-point division; integer division would give 0 for every
                // step except the last.
                var parameter = (double)i / segmentsCount;
                points.Add(GetBezierPoint(p1, p2, p3, parameter));
            }
            return points;
        }
        /// <summary>
        /// Creates a list of discretized points on a Quadratic Rational Bezier Curve based on a given number of segments.
        /// </summary>
        /// <param name="segmentsCount">Number of segments to divide the curve into. Minimum value is 2.</param>
        public static List<Point> CreateRationalConicInterpolation(Point p1, Point p2, Point p3, int segmentsCount, double w)
        {
            if (segmentsCount < 2)
            {
                throw new ArgumentException("Segments count should be at least 2");
            }
            var points = new List<Point>();
            for (int i = 0; i <= segmentsCount; i++)
            {
                var parameter = (double)i / segmentsCount;
                points.Add(GetRationalConicPoint(p1, p2, p3, parameter, w));
            }
            return points;
        }
        /// <summary>
        /// Creates a list of discretized points on a Super Ellipse 2D Curve based on a given number of segments.
        /// </summary>
        /// <param name="segmentsCount">Number of segments to divide the curve into. Minimum value is 2.</param>
        public static List<Point> CreateSuperEllipseInterpolation(Point p1, Point p2, Point p3, int segmentsCount, double exponent)
        {
            if (segmentsCount < 2)
            {
                throw new ArgumentException("Segments count should be at least 2");
            }
            var points = new List<Point>();
            for (int i = 0; i <= segmentsCount; i++)
            {
                var parameter = (double)i / segmentsCount;
                points.Add(GetSuperEllipsePoint(p1, p2, p3, parameter, exponent));
            }
            return points;
        }
        /// <summary>
        /// Creates a list of discretized points on a Cubic Bezier Curve based on a given number of segments.
        /// </summary>
        /// <param name="segmentsCount">Number of segments to divide the curve into. Minimum value is 2.</param>
        public static List<Point> CreateBezierInterpolation(Point p1, Point p2, Point p3, Point p4, int segmentsCount)
        {
            if (segmentsCount < 2)
            {
                throw new ArgumentException("Segments count should be at least 2");
            }
            var points = new List<Point>();
            for (int i = 0; i <= segmentsCount; i++)
            {
                var parameter = (double)i / segmentsCount;
                points.Add(GetBezierPoint(p1, p2, p3, p4, parameter));
            }

            return points;
        }

        /// <summary>
        /// Returns true if the specified list of points, after it is transformed to the view plane by <see cref="CreateProjection(List{Point}, Plane)"/>, does not contain the same number of points after removing all duplicates.
        /// Basically returns true if two points in the list project on the same point on the plane.
        /// </summary>
        /// <param name="points">List of points.</param>
        /// <param name="plane">Target plane.</param>
        public static bool AreDuplicatesAfterProjection(List<Point> points, Plane plane)
        {
            // Projection can only merge points, never split them, so a smaller count after exact
            // duplicate removal means at least two inputs land on the same projected position.
            // Duplicates already in the input also count.
            if (RemoveAbsoluteDuplicates(CreateProjection(points, plane)).Count != points.Count)
                return true;
            else return false;
        }

        /// <summary>
        /// Sorts points by their X, then by Y, then by Z coordinates.
        /// </summary>
        /// <returns>A new list containing sorted points.</returns>
        public static List<Point> SortByXyz(List<Point> points)
        {
            return points.OrderBy(point => point.X).ThenBy(point => point.Y).ThenBy(point => point.Z).ToList();
        }

        /// <summary>
        /// Removes tolerance-based duplicates from a list of points. Keeps the first occurrences.
        /// </summary>
        /// <param name="points">A list of points.</param>
        /// <returns>A new list with tolerance-based duplicates removed.</returns>
        public static List<Point> RemoveDuplicatesInTolerance(List<Point> points)
        {
            if (points.Count == 0)
            {
                return new List<Point>();
            }

            List<Point> uniquePoints = new List<Point> { points[0] };

            for (int i = 1; i < points.Count; i++)
            {
                bool isDuplicate = false;

                foreach (var uniquePoint in uniquePoints)
                {
                    // Each point is compared against every kept point, which costs O(n²). A point
                    // joins only if it is outside tolerance of all kept points, so the result
                    // depends on input order.
                    if (points[i].ToleranceEquals(uniquePoint))
                    {
                        isDuplicate = true;
                        break;
                    }
                }

                if (!isDuplicate)
                {
                    uniquePoints.Add(points[i]);
                }
            }

            return uniquePoints;
        }

        /// <summary>
        /// Removes all absolute duplicates from a list of points, keeping original order for remaining ones.
        /// </summary>
        /// <param name="points">A list of points.</param>
        /// <returns>A new list without absolute duplicates.</returns>
        public static List<Point> RemoveAbsoluteDuplicates(List<Point> points)
        {
            // A HashSet compares with the struct's default exact equality on X, Y and Z, so points
            // that differ by any amount, however small, are both kept.
            return new HashSet<Point>(points).ToList();
        }

        /// <summary>
        /// Removes duplicates that are next to each other. Slightly faster than <see cref="RemoveDuplicatesInTolerance(List{Point})"/> but does not allow points in self to be unordered.
        /// </summary>
        /// <returns>A new list without neighbor tolerance duplicates.</returns>
        public static List<Point> RemoveOrderNeighbourDuplicates(List<Point> points)
        {
            if (points.Count == 0)
            {
                return new List<Point>();
            }

            List<Point> uniquePoints = new List<Point> { points[0] };

            for (int i = 1; i < points.Count; i++)
            {
                // Comparing with the last kept point, not the previous input, stops a chain of
                // small steps from being merged into one point.
                if (!uniquePoints[uniquePoints.Count - 1].ToleranceEquals(points[i]))
                {
                    uniquePoints.Add(points[i]);
                }
            }

            return uniquePoints;
        }
        /// <summary>
        /// Removes absolute duplicates that are next to each other. Does not allow points in self to be unordered.
        /// </summary>
        /// <returns>A new list without neighbor absolutes duplicates.</returns>
        public static List<Point> RemoveOrderNeighbourAbsoluteDuplicates(List<Point> points)
        {
            if (points.Count == 0)
            {
                return new List<Point>();
            }

            List<Point> uniquePoints = new List<Point> { points[0] };

            for (int i = 1; i < points.Count; i++)
            {
                // This compares with the previous input point rather than the last kept one. For
                // exact equality the two give the same result.
                if (!points[i].Equals(points[i - 1]))
                {
                    uniquePoints.Add(points[i]);
                }
            }

            return uniquePoints;
        }

        /// <summary>
        /// Gets the Convex Hull <see cref="Polyline"/> as a List of <see cref="Point"/> with the smallest edges which fits all other points (Gift Wrapping Algorithm). In some cases it work without issues with non-coplanar Points (in same cases not). If there are colinear points (points on the same line as already selected Convex Hull Point) then the farthest out of two or more colinear points will be selected.
        /// </summary>
        public static Polyline GetConvexHullOnXY(List<Point> points)
        {
            // Z is flattened to 0 before removing duplicates, so points that differ only in Z
            // count as one on XY.
            var allDistinctPoints = RemoveAbsoluteDuplicates(points.Select(x => x.To2D()).ToList());
            // After sorting, index 0 has the smallest X, with ties broken by Y. That point is
            // always on the hull, so it is a valid start.
            allDistinctPoints = SortByXyz(allDistinctPoints);

            if (allDistinctPoints.Count < 3)
                throw new ArgumentException("Can't make Convex Hull from less than 3 distinct Points on XY");
            // AreCollinear needs at least two points, which is guaranteed by the count check
            // above. Collinear input would leave no counter-clockwise turn to wrap around.
            if (AreCollinear(allDistinctPoints))
                throw new ArgumentException("Can't make Convex Hull for collinear Points on XY");

            var p = allDistinctPoints[0];
            var pointsOfConvexHull = new List<Point>();
            do
            {
                pointsOfConvexHull.Add(p);
                // On the first pass the first point is the current point p, so index 1 is the
                // first candidate. After that the start point sits at index 0 and remains a valid
                // target, which lets the wrap close back onto it.
                var q = pointsOfConvexHull.Count == 1 ? 1 : 0;

                var r = allDistinctPoints[q];
                for (int i = 1; i < allDistinctPoints.Count; i++)
                {
                    var point = allDistinctPoints[i];
                    // A counter-clockwise turn from p→r to p→point means point lies further out,
                    // so it replaces r. A collinear point replaces r only when it is further from
                    // p, so the outermost of the collinear points wins.
                    var orientation = GetOrientationForXY(p, r, point);
                    // we want only points from the outside - that's when orientation is counter clockwise. 
                    // if orientation is collinear then we want only the furthest point along the line
                    if (orientation == Orientation.CounterClockwise || (orientation == Orientation.Collinear && point.GetDistanceTo(p) > r.GetDistanceTo(p)))
                    {
                        r = point;
                        q = i;
                    }
                }
                p = r;
                // The chosen hull point is removed so later passes cannot pick it again as a
                // candidate. The hull start is sorted first and taken as p before any removal, so
                // the loop can still close when r returns to it by value.
                allDistinctPoints.RemoveAt(q);
            }
            while (!p.ToleranceEquals(pointsOfConvexHull[0]));

            var polyline = new Polyline(pointsOfConvexHull);
            polyline.Close();
            return polyline;
        }

        #region Timber Algorithms

        #region Grid Point Generation
        /// <summary>
        /// Creates a rectangular grid of discretized points on the given plane, in width and height 
        /// number of points in each direction is defined using the given arguments.
        /// Points are generated in XY plane of the world and then transformed to a target plane
        /// </summary>
        /// <param name="targetPlane">Plane on which points are generated.</param>
        /// <param name="width">Total width of the rectangular grid</param>
        /// <param name="height">Total height of the rectangular grid</param>
        /// <param name="pointsCountInWidth">Amount of points in width direction</param>
        /// <param name="pointsCountInHeight">Amount of points in height direction</param>
        /// <returns></returns>
        public static Point[,] CreateRectangularGrid(Plane targetPlane, double width, double height, int pointsCountInWidth, int pointsCountInHeight)
        {
            if (width < 0.0001 || height < 0.0001)
            {
                throw new ArgumentException("Grid sizes cannot be < Tolerance");
            }
            if (pointsCountInWidth < 2 || pointsCountInHeight < 2)
            {
                throw new ArgumentException("Grid Points count in any direction cannot be < 2");
            }
            // With n points there are n-1 gaps, so the end points fall on the grid edges. For
            // example, width 10 with 3 points gives spacing 5 and X values -5, 0 and 5.
            var distanceWidth = width / (pointsCountInWidth - 1);
            var distanceHeight = height / (pointsCountInHeight - 1);

            // The array is indexed [row, column], with rows running along height from the top
            // down.
            var pts = new Point[pointsCountInHeight, pointsCountInWidth];
            // The grid is centred on the world origin, starting at the top-left corner (+Y is the
            // top), before it is mapped onto the target plane.
            var startPosition = new Point(-width / 2, height / 2, 0);

            for (int j = 0; j < pointsCountInHeight; j++)
            {
                var curPosition = startPosition + new Vector(0, -distanceHeight * j, 0);
                for (int i = 0; i < pointsCountInWidth; i++)
                {
                    var transPosition = curPosition + new Vector(distanceWidth * i, 0, 0);
                    pts[j, i] = transPosition.GetTransformedTo(targetPlane);
                }
            }
            return pts;
        }

        /// <summary>
        /// Creates a rectangular grid of discretized points placed in the centres of grid cells. In width and height number of points in each direction is defined using the given arguments. Points are generated in XY plane of the world and then transformed to a target plane.
        /// </summary>
        /// <param name="targetPlane">Plane on which points are generated.</param>
        /// <param name="width">Total width of the rectangular grid</param>
        /// <param name="height">Total height of the rectangular grid</param>
        /// <param name="pointsCountInWidth">Amount of points in width direction</param>
        /// <param name="pointsCountInHeight">Amount of points in height direction</param>
        /// <returns></returns>
        public static Point[,] CreateOddRectangularGrid(Plane targetPlane, double width, double height, int pointsCountInWidth, int pointsCountInHeight)
        {
            if (width < 0.0001 || height < 0.0001)
            {
                throw new ArgumentException("Grid sizes cannot be < Tolerance");
            }
            if (pointsCountInWidth < 2 || pointsCountInHeight < 2)
            {
                throw new ArgumentException("Grid Points count in any direction cannot be < 2");
            }
            // Here each point is a cell centre, so the spacing is width/n and the first point is
            // inset by half a cell. For example, width 10 with 2 points gives X values -2.5 and
            // 2.5.
            var distanceWidth = width / (pointsCountInWidth);
            var distanceHeight = height / (pointsCountInHeight);
            var halfDistanceWidth = distanceWidth / 2;
            var halfDistanceHeight = distanceHeight / 2;

            var pts = new Point[pointsCountInHeight, pointsCountInWidth];
            var startPosition = new Point(-width / 2 + halfDistanceWidth, height / 2 - halfDistanceHeight, 0);

            for (int j = 0; j < pointsCountInHeight; j++)
            {
                var curPosition = startPosition + new Vector(0, -distanceHeight * j, 0);
                for (int i = 0; i < pointsCountInWidth; i++)
                {
                    var transPosition = curPosition + new Vector(distanceWidth * i, 0, 0);
                    pts[j, i] = transPosition.GetTransformedTo(targetPlane);
                }
            }
            return pts;
        }
        #endregion

        /// <summary>
        /// Gets an axis aligned bounding box <see cref="Interval3D"/> of the points.
        /// Throws ArgumentException if the list is empty.
        /// </summary>
        public static Interval3D CalculateInterval3D(List<Point> points)
        {
            if (points.Count == 0)
            {
                throw new ArgumentException("Cannot calculate an Interval3D for empty list of Points");
            }
            var minX = points[0].X;
            var minY = points[0].Y;
            var minZ = points[0].Z;
            var maxX = points[0].X;
            var maxY = points[0].Y;
            var maxZ = points[0].Z;
            for (int i = 1; i < points.Count; i++)
            {
                var point = points[i];
                // The else-if is enough because min and max both start at the first point, so a
                // value cannot be below the minimum and above the maximum at once.
                if (point.X < minX)
                {
                    minX = point.X;
                }
                else if (point.X > maxX)
                {
                    maxX = point.X;
                }
                if (point.Y < minY)
                {
                    minY = point.Y;
                }
                else if (point.Y > maxY)
                {
                    maxY = point.Y;
                }
                if (point.Z < minZ)
                {
                    minZ = point.Z;
                }
                else if (point.Z > maxZ)
                {
                    maxZ = point.Z;
                }
            }
            return new Interval3D(new Interval1D(minX, maxX), new Interval1D(minY, maxY), new Interval1D(minZ, maxZ));
        }
        /// <summary>
        /// Creates a list of points that are inside the <see cref="Polyline"/> from initial list.
        /// </summary>
        /// <param name="pointsToCheck">Points to be checked for inclusion.</param>
        /// <param name="polyline">Target <see cref="Polyline"/> that should be a closed 2D boundary.</param>
        public static List<Point> GetPointsInsideOnXY(List<Point> pointsToCheck, Polyline polyline)
        {
            if (!polyline.IsValid2DPolygon())
            { throw new ArgumentException("Cannot check if Points are inside if Polyline is not a valid 2D polygon"); }

            var worldPlane = Plane.CreateWorldXY();
            // Projection along world Z flattens both inputs, so the inclusion test ignores Z. The
            // original, unprojected points are the ones returned.
            var projectedPoints = CreateProjection(pointsToCheck, worldPlane);
            var projectedPolyline = polyline.CreateProjection(worldPlane);

            var pointsInside = new List<Point>();

            var clipperPolyline = projectedPolyline.Points.ToClipper();
            // projectedPoints has one entry per input point, in the same order, so index i refers
            // to the same point in both lists.
            for (int i = 0; i < pointsToCheck.Count; i++)
            {
                var isInside = Clipper.PointInPolygon(projectedPoints[i].ToClipper(), clipperPolyline);
                // Only strictly inside points are kept; points on the boundary (Clipper returns
                // -1) are excluded.
                if (isInside == 1)
                {
                    pointsInside.Add(pointsToCheck[i]);
                }
            }

            return pointsInside;
        }

        /// <summary>
        /// Applies a Linear Regression statistical algorithm to return a <see cref="Line"/> that fits through the set of points.
        /// </summary>
        public static Line FitLineByLinearRegression2D(List<Point> points)
        {
            // At least two points distinct within tolerance are needed. Near-duplicates still
            // count individually in the sums below.
            if (RemoveDuplicatesInTolerance(points).Count < 2)
            {
                throw new ArgumentException("Cannot fit a Line for < 2 different Points");
            }

            if (!AreOnTheSameXYPlane(points))
            {
                throw new ArgumentException("Can only fit in 2D if all Points are on the same XY Plane");
            }

            var n = points.Count;
            var sumX = 0.0;
            var sumY = 0.0;
            var sumXSquare = 0.0;
            var sumProductXY = 0.0;

            for (int i = 0; i < n; i++)
            {
                var x = points[i].X;
                var y = points[i].Y;
                sumProductXY += x * y;
                sumX += x;
                sumY += y;
                sumXSquare += x * x;
            }

            // This is the standard least-squares fit of y on x. ssxx is the X spread, and it is
            // zero when all X values are equal.
            if (points.All(p => p.X == points[0].X))
            {
                throw new ArgumentException("Cannot fit a Line by Linear Regression for Points sharing the same X coordinate");
            }
            var ssxx = sumXSquare - sumX * sumX / n;
            var ssxy = sumProductXY - (sumX * sumY) / n;
            var xMean = sumX / n;
            var yMean = sumY / n;

            var slope = ssxy / ssxx;
            // The intercept makes the fitted line pass through the mean point (xMean, yMean).
            var yIntercept = yMean - (ssxy / ssxx) * xMean;

            var xInterval = CalculateInterval3D(points);

            // The line spans the X range of the input and is raised to the common Z, which the
            // same-plane check above guarantees within 0.0001.
            var line = new Line(slope, yIntercept, xInterval.IntervalX) + new Vector(0,0, points[0].Z);
            return line;
        }

        #endregion

        private bool ToleranceEquals(Point point)
        {
            // All three axes must each differ by less than 0.0001. This is a per-axis box test,
            // not a Euclidean distance, so a diagonal offset of up to about 0.00017 still counts
            // as equal.
            if (Math.Abs(X - point.X) < 0.0001 && Math.Abs(Y - point.Y) < 0.0001 && Math.Abs(Z - point.Z) < 0.0001)
            {
                return true;
            }
            return false;
        }
    }
}
