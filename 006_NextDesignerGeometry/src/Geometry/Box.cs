/*
 * Describes a box that lies along a plane and can be cloned and compared within tolerance. Bounds
 * hold coordinates measured along the plane's X, Y and Z axes, not world coordinates. The
 * point-based constructors transform each point relative to the plane before taking the extents.
 * The vertex and point methods map those local values back to world space as Origin plus each axis
 * scaled by its coordinate.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using NextDesignerGeometry.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Geometry
{
    /// <summary>
    /// The Box object
    /// </summary>
    public class Box : IComparableWithinTolerance, IClone<Box>
    {
        public Plane Plane { get; }

        public Interval3D Bounds { get; }

        /// <summary>
        /// The plane is cloned, so later changes to the caller's plane object do not move this box.
        /// </summary>
        public Box(Plane plane, Interval1D xSpan, Interval1D ySpan, Interval1D zSpan)
        {
            Plane = plane.Clone();
            Bounds = new Interval3D(xSpan, ySpan, zSpan);
        }

        /// <summary>
        /// Only the plane is cloned here. The given bounds object is stored as passed, while Clone
        /// passes a cloned bounds.
        /// </summary>
        public Box(Plane plane, Interval3D bounds)
        {
            Plane = plane.Clone();
            Bounds = bounds;
        }

        /// <summary>
        /// The points are materialised once, so the count check and the transform use the same
        /// sequence. An empty sequence throws before any other work is done.
        /// </summary>
        public Box(Plane plane, IEnumerable<Point> points)
        {
            var pointList = points.ToList();

            if (pointList.Count < 1)
                throw new ArgumentException("Cannot create a box from zero points.");

            Plane = plane.Clone();

            var transformedPoints = pointList.Select(x => x.GetTransformedFrom(plane)).ToList();

            Bounds = Point.CalculateInterval3D(transformedPoints);
        }

        /// <summary>
        /// This constructor does the same as the point-list constructor but takes its points from
        /// the element. It has no empty check of its own.
        /// </summary>
        public Box(Plane plane, IGeometryElement geometryElement)
        {
            Plane = plane.Clone();
            var transformedPoints = geometryElement.ToPoints().Select(x => x.GetTransformedFrom(plane)).ToList();

            Bounds = Point.CalculateInterval3D(transformedPoints);
        }

        public override string ToString()
        {
            return $"Box with type: \"{Bounds.GetIntervalType()}\" on {Plane}";
        }

        /// <summary>
        /// Returns false for null or for any object that is not a Box. Otherwise it calls the
        /// private Box overload, which is the more specific match.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance other)
        {
            return other is Box otherBox
                   && ToleranceEquals(otherBox);
        }

        public Box Clone()
        {
            return new Box(Plane.Clone(), Bounds.Clone());
        }

        public Point GetMinVertex()
        {
            return Plane.Origin + Plane.XAxis * Bounds.IntervalX.Start
                   + Plane.YAxis * Bounds.IntervalY.Start
                   + Plane.ZAxis * Bounds.IntervalZ.Start;
        }

        public Point GetMaxVertex()
        {
            return Plane.Origin + Plane.XAxis * Bounds.IntervalX.End
                   + Plane.YAxis * Bounds.IntervalY.End
                   + Plane.ZAxis * Bounds.IntervalZ.End;
        }

        /// <summary>
        /// Each parameter is interpolated on its own axis interval. The three local values are then
        /// combined in the plane frame.
        /// </summary>
        public Point GetPointAt(double u, double v, double w)
        {
            return Plane.Origin + Plane.XAxis * Bounds.IntervalX.InterpolateLinearlyForParameter(u)
                + Plane.YAxis * Bounds.IntervalY.InterpolateLinearlyForParameter(v)
                + Plane.ZAxis * Bounds.IntervalZ.InterpolateLinearlyForParameter(w);
        }

        /// <summary>
        /// Each interval grows by the offset at both ends, so xOffset 1 on [0, 4] gives [-1, 5]. A
        /// negative offset shrinks the interval instead.
        /// </summary>
        public Box GetWithOffset(double xOffset, double yOffset, double zOffset)
        {
            var localBounds = new Interval3D(
                new Interval1D(Bounds.IntervalX.Start - xOffset, Bounds.IntervalX.End + xOffset),
                new Interval1D(Bounds.IntervalY.Start - yOffset, Bounds.IntervalY.End + yOffset),
                new Interval1D(Bounds.IntervalZ.Start - zOffset, Bounds.IntervalZ.End + zOffset));

            return new Box(Plane, localBounds);
        }

        /// <summary>
        /// Throws when the min and max vertices coincide within tolerance, for example when all
        /// three intervals have zero length.
        /// </summary>
        public Line GetDiagonal()
        {
            var min = GetMinVertex();
            var max = GetMaxVertex();

            if (min.ToleranceEquals(max))
                throw new ArgumentException("Cannot draw a diagonal for Box that have too close max and min vertices");

            return new Line(min, max);
        }

        /// <summary>
        /// The planes are compared, then the world-space min and max vertices. So two boxes whose
        /// planes match within tolerance are compared by their corner positions rather than by
        /// their raw local intervals.
        /// </summary>
        private bool ToleranceEquals(Box other)
        {
            if (!other.Plane.ToleranceEquals(Plane)) return false;
            if (!other.GetMinVertex().ToleranceEquals(GetMinVertex())) return false;
            if (!other.GetMaxVertex().ToleranceEquals(GetMaxVertex())) return false;
            return true;
        }
    }
}
