using Newtonsoft.Json;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NextDesignerGeometry.Geometry
{
    /// <summary>
    /// Represents a direction with a length in 3D space. A value type like <see cref="Point"/>; comparisons use <see cref="Settings.Tolerance"/> and <see cref="Settings.AngleTolerance"/>.
    /// </summary>
    public struct Vector : IComparableWithinTolerance
    {
        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        [JsonConstructor]
        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Vector on XY Plane, z is 0.
        /// </summary>
        public Vector(double x, double y) : this(x, y, 0) { }

        /// <summary>
        /// Vector pointing from start to end.
        /// </summary>
        public Vector(Point start, Point end) : this(end.X - start.X, end.Y - start.Y, end.Z - start.Z) { }

        public static Vector CreateXUnit() => new Vector(1, 0, 0);
        public static Vector CreateYUnit() => new Vector(0, 1, 0);
        public static Vector CreateZUnit() => new Vector(0, 0, 1);

        public Vector Clone() => new Vector(X, Y, Z);

        public Point ToPoint() => new Point(X, Y, Z);

        public override string ToString()
        {
            return Math.Round(X, 4).ToString(CultureInfo.InvariantCulture) + ", " +
                   Math.Round(Y, 4).ToString(CultureInfo.InvariantCulture) + ", " +
                   Math.Round(Z, 4).ToString(CultureInfo.InvariantCulture);
        }

        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>
        /// True when the length is below <see cref="Settings.Tolerance"/>.
        /// </summary>
        public bool IsZeroLength() => GetLength() < Settings.Tolerance;

        /// <summary>
        /// True when |Z| is below 0.0001, the same rule as <see cref="Point.IsOnWorldXY"/>.
        /// </summary>
        public bool IsOnWorldXY() => Math.Abs(Z) < Settings.Tolerance;

        /// <summary>
        /// Vector of length 1 with the same direction; callers pass non-zero vectors.
        /// </summary>
        public Vector GetUnitized() => this / GetLength();

        public Vector GetReversed() => new Vector(-X, -Y, -Z);

        /// <summary>
        /// Rotates by angle (radians) about the axis through the origin, right-hand rule (Rodrigues' formula).
        /// </summary>
        public Vector GetRotated(Vector axis, double angle)
        {
            var k = axis.GetUnitized();
            var cos = Math.Cos(angle);
            return this * cos + CalculateCrossProduct(k, this) * Math.Sin(angle) + k * (CalculateDotProduct(k, this) * (1 - cos));
        }

        /// <summary>
        /// Projection onto the plane: the component along the plane's normal is removed.
        /// </summary>
        public Vector CreateProjection(Plane plane) => this - Project(this, plane.ZAxis);

        /// <summary>
        /// Count unit vectors perpendicular to this one, evenly spaced around it.
        /// </summary>
        public List<Vector> GetCircleOfPerpendicularVectors(int count)
        {
            var first = GetAnyPerpendicular(this, AnyPerpendicularVectorMethod.Any3D);
            var vectors = new List<Vector>();
            for (var i = 0; i < count; i++) vectors.Add(first.GetRotated(this, 2 * Math.PI * i / count));
            return vectors;
        }

        /// <summary>
        /// Unit quaternion of a rotation by angle (radians) about this vector as the axis.
        /// </summary>
        public Quaternion ToQuaternion(double angle)
        {
            var axis = GetUnitized() * Math.Sin(angle / 2);
            return new Quaternion(axis.X, axis.Y, axis.Z, Math.Cos(angle / 2));
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return another is Vector vector && ToleranceEquals(vector);
        }

        /// <summary>
        /// Per-axis comparison within <see cref="Settings.Tolerance"/>, as <see cref="Point"/> does.
        /// </summary>
        public bool ToleranceEquals(Vector another)
        {
            return Math.Abs(X - another.X) < Settings.Tolerance && Math.Abs(Y - another.Y) < Settings.Tolerance && Math.Abs(Z - another.Z) < Settings.Tolerance;
        }

        /// <summary>
        /// Same direction regardless of sense: the angle is within the tolerance of 0 or of PI.
        /// </summary>
        public bool DirectionEquals(Vector another, double angleTolerance)
        {
            var angle = CalculateAngle(this, another);
            return angle <= angleTolerance || angle >= Math.PI - angleTolerance;
        }

        /// <summary>
        /// Same direction and sense: the angle is within the tolerance of 0.
        /// </summary>
        public bool DirectionAndSenseEquals(Vector another, double angleTolerance)
        {
            return CalculateAngle(this, another) <= angleTolerance;
        }

        #region Static Methods

        /// <summary>
        /// Unsigned angle in [0, PI]; NaN for a zero-length vector.
        /// </summary>
        public static double CalculateAngle(Vector a, Vector b)
        {
            var cos = CalculateDotProduct(a, b) / (a.GetLength() * b.GetLength());
            return Math.Acos(Math.Max(-1, Math.Min(1, cos)));
        }

        public static double CalculateDotProduct(Vector a, Vector b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

        public static Vector CalculateCrossProduct(Vector a, Vector b)
        {
            return new Vector(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        /// <summary>
        /// Vector projection of vector onto the direction of onto.
        /// </summary>
        public static Vector Project(Vector vector, Vector onto)
        {
            return onto * (CalculateDotProduct(vector, onto) / CalculateDotProduct(onto, onto));
        }

        /// <summary>
        /// Parallel regardless of sense within <see cref="Settings.AngleTolerance"/>. A zero-length vector has no direction and counts as parallel to any.
        /// </summary>
        public static bool AreParallel(Vector a, Vector b)
        {
            if (a.IsZeroLength() || b.IsZeroLength()) return true;
            return a.DirectionEquals(b, Settings.AngleTolerance);
        }

        public static bool ArePerpendicular(Vector a, Vector b)
        {
            return Math.Abs(CalculateAngle(a, b) - Math.PI / 2) <= Settings.AngleTolerance;
        }

        /// <summary>
        /// Parallel with opposite sense.
        /// </summary>
        public static bool AreReversed(Vector a, Vector b)
        {
            return CalculateAngle(a, b) >= Math.PI - Settings.AngleTolerance;
        }

        /// <summary>
        /// Unit vector halfway between a and b. For opposite vectors a perpendicular to a is chosen by method (Any2D: a turned 90 degrees counter-clockwise on XY).
        /// </summary>
        public static Vector GetUnitizedBisector(Vector a, Vector b, AnyPerpendicularVectorMethod method = AnyPerpendicularVectorMethod.Any3D)
        {
            var sum = a.GetUnitized() + b.GetUnitized();
            return sum.IsZeroLength() ? GetAnyPerpendicular(a, method) : sum.GetUnitized();
        }

        /// <summary>
        /// Angle and unit axis of the rotation that turns from onto to; for parallel vectors any perpendicular axis.
        /// </summary>
        public static (double, Vector) CalculateRotation(Vector from, Vector to)
        {
            var axis = CalculateCrossProduct(from, to);
            return (CalculateAngle(from, to), axis.IsZeroLength() ? GetAnyPerpendicular(from, AnyPerpendicularVectorMethod.Any3D) : axis.GetUnitized());
        }

        private static Vector GetAnyPerpendicular(Vector vector, AnyPerpendicularVectorMethod method)
        {
            if (method == AnyPerpendicularVectorMethod.Any2D) return new Vector(-vector.Y, vector.X, 0).GetUnitized();
            var helper = Math.Abs(vector.GetUnitized().Z) < 0.9 ? CreateZUnit() : CreateXUnit();
            return CalculateCrossProduct(helper, vector).GetUnitized();
        }

        #endregion

        #region Operators

        public static Vector operator +(Vector a, Vector b) => new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector operator -(Vector a, Vector b) => new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector operator *(Vector vector, double number) => new Vector(vector.X * number, vector.Y * number, vector.Z * number);
        public static Vector operator *(double number, Vector vector) => vector * number;

        /// <summary>
        /// Dot product.
        /// </summary>
        public static double operator *(Vector a, Vector b) => CalculateDotProduct(a, b);

        /// <summary>
        /// Dividing by 0 gives NaN or infinite coordinates, not an exception.
        /// </summary>
        public static Vector operator /(Vector vector, double number) => new Vector(vector.X / number, vector.Y / number, vector.Z / number);

        #endregion
    }
}
