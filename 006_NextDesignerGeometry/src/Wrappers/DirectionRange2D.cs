using Newtonsoft.Json;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerGeometry.Wrappers
{
    /// <summary>
    /// Determines direction range on XY - based on midlle Vector (pointing direction) and angle (defined in Radians).
    /// 
    /// Vector should be placed on XY plane, angle can be defined between 0 and Pi + AngleTolerance.
    /// </summary>
    public class DirectionRange2D : IJsonConvertable, IComparableWithinTolerance, IMeshRenderable, IClone<DirectionRange2D>
    {
        /// <summary>
        /// Set only through Middle, so it always has zero Z once construction succeeds.
        /// </summary>
        private Vector _middle;

        private double _angle;

        /// <summary>
        /// Vector that determines the direction and middle of DirectionRange2D.
        /// 
        /// Middle is placed on XY plane.
        /// </summary>
        public Vector Middle
        {
            get
            {
                return _middle;
            }
            set
            {
                // Exact comparison, not tolerance: a vector with even a tiny Z component is
                // rejected.
                if(value.Z != 0)
                {
                    throw new ArgumentException("Middle Vector should be on XY Plane");
                }
                this._middle = value;
            }
        }

        /// <summary>
        /// The angle that determines the width of DirectionRange2D - it is defined in Radiansm and Middle Vector defines the direction.
        /// 
        /// The width should be longer than 0 and shorter than 180 degress.
        /// </summary>
        public double Angle
        {
            get
            {
                return _angle;
            }
            set
            {
                // Whether the ends 0 and Pi are accepted depends on IsInside for Interval1D; the
                // angle is the full width, so each side spans Angle / 2.
                if (!value.IsInside(new Interval1D(0, Math.PI)))
                {
                    throw new ArgumentException("Angle of direction range can be only between 0 and Pi");
                }
                _angle = value;
            }
        }

        /// <summary>
        /// Creates the DirectionRange2D based on middle Vector and Angle
        /// </summary>
        /// <param name="middle">Vector that determines the middle point of range - it should be placed on XY</param>
        /// <param name="angle">The angle - in Radians - it should have value from range (0;Pi] - in no AngleTolerance determined.
        /// AngleTolerance for operations is 0.0017453292519943296</param>
        [JsonConstructor]
        public DirectionRange2D(Vector middle, double angle)
        {
            // Middle is assigned before Angle, so a bad vector is reported before a bad angle.
            Middle = middle;
            Angle = angle;
        }

        /// <summary>
        /// Establishes middle vector and angle so that a DirectionRange2D can be created between two vectors.
        /// </summary>
        public DirectionRange2D(Vector a, Vector b)
        {
            // The bisector is unitized, so a range built from two vectors always has a unit Middle
            // regardless of their lengths.
            Middle = Vector.GetUnitizedBisector(a, b, AnyPerpendicularVectorMethod.Any2D);
            // The width is the angle between a and b, so it must fall in the range accepted by
            // Angle or construction throws.
            Angle = Vector.CalculateAngle(a, b);
        }

        /// <summary>
        /// Generates new DirectionRange2D by cloning it from base one.
        /// </summary>
        /// <returns></returns>
        public DirectionRange2D Clone()
        {
            return new DirectionRange2D(this.Middle.Clone(), this.Angle);
        }

        /// <summary>
        /// Shows information about DirectionRange2D middle and angle
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return "DirectionRange2D with middle: " + Middle.ToString() + " and angle: " + Angle.ToStringReport();
        }

        /// <summary>
        /// Returns the mesh that can be taken to render Direction Range 2D.
        /// 
        /// Mesh can than be converted into string that contains obj file content to render it in any free .obj file viewer.
        /// 
        /// Viewer solutions are WebGL based or simple and clean viewers like MeshLab.
        /// </summary>
        public Mesh ToRenderMesh()
        {
            var boundingVectors = GetBoundingVectors();
            var vertices = new List<Point>();
            // Vertices 0-2 form the forward wedge and 3-5 the reversed wedge, because containment
            // treats a range as two-sided.
            vertices.Add(Middle.ToPoint());
            vertices.Add(boundingVectors.Item1.ToPoint());
            vertices.Add(boundingVectors.Item2.ToPoint());

            vertices.Add(Middle.GetReversed().ToPoint());
            vertices.Add(boundingVectors.Item3.ToPoint());
            vertices.Add(boundingVectors.Item4.ToPoint());
            // Vertex 6 is the origin shared by both fans; the index list draws triangles (6,0,1),
            // (6,2,0), (6,3,4) and (6,5,3).
            vertices.Add(new Point(0, 0, 0));
            var indexList = new List<int>() { 6, 0, 1, 6, 2, 0, 6, 3, 4, 6, 5, 3};

            return new Mesh(vertices, indexList);
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DirectionRange2D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<DirectionRange2D>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (another is DirectionRange2D anotherDirectioRange2D)
            {
                return ToleranceEquals(anotherDirectioRange2D);
            }
            return false;
        }

        public DirectionRange2D GetReversed()
        {
            return new DirectionRange2D(Middle.GetReversed(), Angle);
        }

        public bool IsAlignedTo(DirectionRange2D another)
        {
            // Angles up to and including Pi / 2 count as aligned, so perpendicular ranges keep
            // their own sense.
            return Vector.CalculateAngle(Middle, another.Middle) <= Math.PI / 2.0;
        }

        public DirectionRange2D GetAlignedTo(DirectionRange2D another)
        {
            if (this.IsAlignedTo(another))
            {
                return this.Clone();
            }
            else
            {
                return this.GetReversed();
            }
        }

        public bool DoesContain(Vector vector)
        {
            if (!vector.IsOnWorldXY())
            {
                throw new ArgumentException("Cannot check Does Contain for Vector that is not on XY Plane");
            }
            // Direction-only comparison, so the reversed vector is also contained;
            // DoesContainOneSided is the sensed variant.
            return Middle.DirectionEquals(vector, Angle / 2);
        }

        public bool DoesContainOneSided(Vector vector)
        {
            if (!vector.IsOnWorldXY())
            {
                throw new ArgumentException("Cannot check Does Contain for Vector that is not on XY Plane");
            }
            return Middle.DirectionAndSenseEquals(vector, Angle / 2);
        }

        public (Vector, Vector) GetBoundingDirections()
        {
            // The first bound is rotated clockwise about Z by half the width, the second
            // counter-clockwise; for Angle = Pi / 2 they sit at -45 and +45 degrees from Middle.
            return (Middle.GetRotated(new Vector(0,0,1), -Angle / 2), Middle.GetRotated(new Vector(0, 0, 1), Angle / 2));
        }

        public (Vector, Vector, Vector, Vector) GetBoundingVectors()
        {
            var directions = GetBoundingDirections();
            return (directions.Item1, directions.Item2, directions.Item1.GetReversed(), directions.Item2.GetReversed());
        }

        public bool IsInside(DirectionRange2D another)
        {
            var boundings = GetBoundingDirections();
            // This range is inside another when both its bounds fall within the other's half-width
            // around its middle.
            return (another.Middle.DirectionEquals(boundings.Item1, another.Angle / 2) &&
                another.Middle.DirectionEquals(boundings.Item2, another.Angle / 2));
        }

        public bool IsToTheLeftOf(DirectionRange2D another)
        {
            return Middle.ToPoint().WhereIsOn(another.Middle) == WherePointOnVector.Left;
        }

        /// <summary>
        /// Checks both ways because a narrow range can lie between the bounds of a wide one without
        /// any of its own bounds being covered.
        /// </summary>
        public static bool DoIntersect(DirectionRange2D a, DirectionRange2D b)
        {
            var boundsA = a.GetBoundingDirections();
            var intersectsBWithA = b.Middle.DirectionEquals(boundsA.Item1, b.Angle / 2) ||
                b.Middle.DirectionEquals(boundsA.Item2, b.Angle / 2);

            var boundsB = b.GetBoundingDirections();
            var intersectsAWithB = a.Middle.DirectionEquals(boundsB.Item1, a.Angle / 2) ||
                a.Middle.DirectionEquals(boundsB.Item2, a.Angle / 2);

            return intersectsBWithA || intersectsAWithB;
        }

        public static DirectionRange2D GetIntersectionForPartiallyOverlapping(DirectionRange2D a, DirectionRange2D b)
        {
            var boundsA = a.GetBoundingDirections();
            // b is reversed to face a first so that the left or right test and the chosen bounds
            // refer to the same sense.
            var aligned = b.GetAlignedTo(a);
            var boundsB = aligned.GetBoundingDirections();
            if (a.IsToTheLeftOf(aligned))
            {
                // The combination keeps a's clockwise bound and b's counter-clockwise bound,
                // giving the overlap between them.
                return new DirectionRange2D(boundsA.Item1, boundsB.Item2);
            }
            if (aligned.IsToTheLeftOf(a))
            {
                return new DirectionRange2D(boundsB.Item1, boundsA.Item2);
            }
            // Reached when neither middle is to the left of the other, for example when the
            // middles are collinear.
            throw new ArgumentException("Unexpected result while intersecting DirectionRange2Ds");
        }

        public static DirectionRange2D GetIntersection(DirectionRange2D a, DirectionRange2D b)
        {
            if (DoIntersect(a,b))
            {
                // Containment is tested before partial overlap, so a nested range is returned as
                // the same instance, not a copy.
                if (a.IsInside(b))
                {
                    return a;
                }
                if (b.IsInside(a))
                {
                    return b;
                }
                return GetIntersectionForPartiallyOverlapping(a, b);
            }
            throw new ArgumentException("Cannot get an intersection between given DirectionRange2Ds");
        }

        public static DirectionRange2D GetIntersection(List<DirectionRange2D> directionRange2Ds)
        {
            if (directionRange2Ds.Count < 1)
            {
                throw new ArgumentException("At least one DirectionRange2D need to be provided to get an intersection");
            }
            
            var intersection = directionRange2Ds[0];
            // The ranges are folded left to right, so any pair without overlap throws; a
            // single-element list returns that element itself.
            for(int i = 1; i < directionRange2Ds.Count; i ++)
            {
                intersection = GetIntersection(intersection, directionRange2Ds[i]);
            }
            return intersection;
        }

        private bool ToleranceEquals(DirectionRange2D another)
        {
            // Angle is compared first as a cheap scalar check before the vector comparison.
            if (!NextDesignerGeometry.Extensions.Extensions.ToleranceEquals(this.Angle, another.Angle))
            {
                return false;
            }
            if (!Middle.ToleranceEquals(another.Middle))
            {
                return false;
            }
            return true;
        }
    }
}
