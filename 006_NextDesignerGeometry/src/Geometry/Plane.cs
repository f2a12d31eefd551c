/*
 * Models an immutable 3D coordinate frame: an origin plus unit X, Y and Z axes, validated once in
 * the constructor. Every method that yields a plane (world presets, rotations, translation, clone,
 * JSON reading) goes through that constructor, so each result passes the zero-length and
 * right-angle checks again. Z is derived from X and Y and left out of JSON, so it is recomputed
 * whenever a plane is read back.
 */
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using System;

namespace NextDesignerGeometry.Geometry
{
    public class Plane : IComparableWithinTolerance, IJsonConvertable, IClone<Plane>
    {
        public Point Origin { get; }

        public Vector XAxis { get; }

        public Vector YAxis { get; }

        [JsonIgnore]
        public Vector ZAxis { get; }
       
        [JsonConstructor]
        public Plane(Point origin, Vector xAxis, Vector yAxis)
        {   
            Origin = origin;
            
            // Checked before the angle test so that test only ever receives nonzero vectors.
            if (xAxis.IsZeroLength() || yAxis.IsZeroLength())
            {
                throw new ArithmeticException("Cannot create a plane with zero-length vectors");
            }

            // Allows 0.0001 radians either side of π/2; for example axes (1,0,0) and (1,1,0) are
            // π/4 apart and are rejected.
            if (Math.Abs(Vector.CalculateAngle(xAxis, yAxis) - Math.PI / 2) > 0.0001)
            {
                throw new ArithmeticException("Cannot create a plane when X axis and Y axis don't have 90 degree angle between them");
            }
            
            XAxis = xAxis.GetUnitized();
            YAxis = yAxis.GetUnitized();
            // Only the direction of the cross product matters since it is unitized; X (1,0,0) and
            // Y (0,1,0) give Z (0,0,1), a right-handed frame.
            ZAxis = Vector.CalculateCrossProduct(xAxis,yAxis).GetUnitized();
        }

        public override string ToString()
        {
            return $"Plane with origin: ({Origin}), X axis: ({XAxis}) and Y axis: ({YAxis})";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        
        public static Plane FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<Plane>(jsonString);
        }

        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            return another is Plane plane && ToleranceEquals(plane);
        }

        private bool ToleranceEquals(Plane plane)
        {
           // All four parts must match within their own tolerances; the first mismatch returns
           // early.
           if (!XAxis.ToleranceEquals(plane.XAxis)) return false;
           if (!YAxis.ToleranceEquals(plane.YAxis)) return false;
           if (!ZAxis.ToleranceEquals(plane.ZAxis)) return false;
           if (!Origin.ToleranceEquals(plane.Origin)) return false;
           return true;
        }

        /// <summary>
        /// True when both axes lie flat in world XY, whatever the origin height, in-plane turn or
        /// flip; for example X (0.6,0.8,0) with Y (-0.8,0.6,0) passes.
        /// </summary>
        public bool IsXY()
        {
            if (Math.Abs(XAxis.Z) < 0.0001)
                if (Math.Abs(YAxis.Z) < 0.0001)
                    return true;
            return false;
        }

        public Plane Clone()
        {
            return new Plane(Origin.Clone(), XAxis.Clone(), YAxis.Clone());
        }

        public static Plane CreateWorldXY()
        {
            var origin = new Point(0, 0, 0);
            var xAxis = new Vector(1, 0, 0);
            var yAxis = new Vector(0, 1, 0);
            return new Plane(origin, xAxis, yAxis);
        }

        public static Plane CreateWorldXZ()
        {
            var origin = new Point(0, 0, 0);
            var xAxis = new Vector(1, 0, 0);
            var yAxis = new Vector(0, 0, 1);
            return new Plane(origin, xAxis, yAxis);
        }

        public static Plane CreateWorldYZ()
        {
            var origin = new Point(0, 0, 0);
            var xAxis = new Vector(0, 1, 0);
            var yAxis = new Vector(0, 0, 1);
            return new Plane(origin, xAxis, yAxis);
        }

        public Plane GetRotatedAroundX(double angle)
        {
            // Turning Y about X keeps the two perpendicular, so the constructor's angle check
            // still holds within rounding.
            return new Plane(Origin, XAxis, YAxis.GetRotated(XAxis, angle));
        }

        public Plane GetRotatedAroundY(double angle)
        {
            return new Plane(Origin, XAxis.GetRotated(YAxis, angle), YAxis);
        }

        public Plane GetRotatedAroundZ(double angle)
        {
            return new Plane(Origin, XAxis.GetRotated(ZAxis, angle), YAxis.GetRotated(ZAxis, angle));
        }

        public Plane GetRotated(EulerAngles eulerAngles)
        {
            // Yaw, then pitch, then roll; each step turns about the axes of the plane the previous
            // step returned.
            return GetRotatedAroundZ(eulerAngles.Yaw)
                .GetRotatedAroundY(eulerAngles.Pitch)
                .GetRotatedAroundX(eulerAngles.Roll);
        }

        public static Plane operator +(Plane plane, Vector vector)
        {
            // Only the origin moves; the axes carry over unchanged.
            return new Plane(plane.Origin + vector, plane.XAxis, plane.YAxis);
        }

        public static Plane operator -(Plane plane, Vector vector)
        {
            return new Plane(plane.Origin - vector, plane.XAxis, plane.YAxis);
        }
    }
}
