using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using SunCalcNet;
using SunCalcNet.Model;
using System;

namespace NextDesignerElements
{
    /// <summary>
    /// Determines where the Sun is located.
    /// </summary>
    public readonly struct PositionInSky : IClone<PositionInSky>, IComparableWithinTolerance
    {
        /// <summary>
        /// Real sun altitude in horisontal coordinate system 
        /// </summary>
        public double TrueAltitude { get; }

        /// <summary>
        /// Real sun azimuth in horisontal coordinate system, indicates angle where the Sun is located starting from True North. 
        /// </summary>
        public double TrueAzimuth { get; }

        /// <summary>
        /// Sun altitude in Rhino Model horisontal coordinate system
        /// </summary>
        public double ModelAltitude { get; }

        /// <summary>
        /// Angle, which indicates where the Sun is located starting from Y-axis of Rhino Model 
        /// </summary>
        public double ModelAzimuth { get; }

        /// <summary>
        /// Creates Position in Sky instance.
        /// </summary>
        /// <param name="trueAltitude"> Sun's Altitude </param>
        /// <param name="trueAzimuth"> Sun's Azimuth </param>
        /// <param name="trueNorth"> True North's direction </param>
        public PositionInSky(double trueAltitude, double trueAzimuth, TrueNorth trueNorth)
        {
            TrueAltitude = trueAltitude;
            TrueAzimuth = trueAzimuth;

            ModelAltitude = TrueAltitude;
            // The model azimuth is the true azimuth shifted by the north offset; example, a true
            // azimuth of 1.0 with an offset of 0.5 gives 1.5 in the model. Altitude is unchanged.
            ModelAzimuth = TrueAzimuth + trueNorth.AngleBetweenWorldYAndTrueNorth;
        }

        /// <summary>
        /// Creates Position in Sky instance.
        /// </summary>
        /// <param name="trueAltitude"> Sun's Altitude </param>
        /// <param name="trueAzimuth"> Sun's Azimuth </param>
        /// <param name="modelAltitude"> Sun's Altitude in Rhino Model Horisontal coordinate system </param>
        /// <param name="modelAzimuth"> Sun's Azimuth in Rhino Model Horisontal coordinate system </param>
        [JsonConstructor]
        public PositionInSky(double trueAltitude, double trueAzimuth, double modelAltitude, double modelAzimuth)
        {
            TrueAltitude = trueAltitude;
            TrueAzimuth = trueAzimuth;
            ModelAltitude = modelAltitude;
            ModelAzimuth = modelAzimuth;
        }

        /// <summary>
        /// Creates a deep copy of the Position In Sky
        /// </summary>
        /// <returns></returns>
        public PositionInSky Clone()
        {
            // A readonly struct is already copied by value; this exists to satisfy the IClone
            // interface.
            return new PositionInSky(TrueAltitude, TrueAzimuth, ModelAltitude, ModelAzimuth);
        }

        /// <summary>
        /// Compares the Sun Position structure with another
        /// </summary>
        /// <param name="another"> Another Sun Position structure </param>
        /// <returns></returns>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            // Any other type, including null, gives false.
            if (another is PositionInSky)
            {
                PositionInSky withAnother = (PositionInSky)another;
                return ToleranceEquals(withAnother);
            }
            else return false;
        }

        /// <summary>
        /// Generates Point, where the Sun is located based on Rhino World coordinate system.
        /// </summary>
        /// <param name="distanceTo"> Distance between origin, where observer is located, and Point, where the Sun is located. </param>        
        public Point GetLocationPointForModel(double distanceTo = 1.0)
        {
            // Distances at or below 0.0001 are rejected, so a zero or negative length never
            // produces a degenerate point.
            if (distanceTo <= 0.0001)
            {
                throw new ArgumentException("Distance should be > Tolerance to get location Point for the model");
            }

            return Point.CreateFromHorizontalCoordinates(distanceTo, ModelAzimuth, ModelAltitude);
        }

        /// <summary>
        /// Generates Sun's Direction Vector.
        /// </summary>
        public Vector GetDirectionVectorForModel()
        {
            // Uses the default distance of 1.0, so the vector has unit length from the origin
            // towards the sun.
            return GetLocationPointForModel().ToVector();
        }

        /// <summary>
        /// Generates Sun's Direction Vector on Rhino's XY-plane.
        /// </summary>
        public Vector GetDirectionVectorOnXYForModel()
        {
            // Projecting a direction that is nearly vertical leaves almost no length, so unitizing
            // at high sun altitudes is unstable.
            Vector vector = GetDirectionVectorForModel();
            vector = vector.CreateProjection(Plane.CreateWorldXY());
            return vector.GetUnitized();
        }

        /// <summary>
        /// Generates Position in Sky based on date and observer's location.
        /// </summary>
        /// <param name="observerLocationOnEarth"> Observer's location of Earth </param>
        /// <param name="date"> Time, when observer is watching. Use local date and time for better result. </param>
        /// <param name="trueNorth"> Indicates where True North is located. </param>
        public static PositionInSky GetForSun(LocationOnEarth observerLocationOnEarth, DateTime date, TrueNorth trueNorth)
        {
            // SunCalc measures azimuth from the south and works in radians, so all angles in this
            // struct are in radians.
            SunPosition sunPosition = SunCalc.GetSunPosition(date, observerLocationOnEarth.Latitude, observerLocationOnEarth.Longitude);

            // Adding pi turns the south-based azimuth into one measured from north; example, 0
            // from south becomes pi, pointing north.
            return new PositionInSky(sunPosition.Altitude, sunPosition.Azimuth + Math.PI, trueNorth);
        }

        /// <summary>
        /// Checks match of the direction, above which the Sun is located, and the direction of a line.
        /// </summary>
        /// <param name="lineToCheck"> Line to check </param>
        /// <param name="a"> Position in Sky of the Sun </param>
        /// <param name="b"> Other Position in Sky to control tolerance between compared statements </param>
        public static bool DirectionEqualsOnXY(Line lineToCheck, PositionInSky a, PositionInSky b)
        {
            Vector vectorA = a.GetDirectionVectorOnXYForModel();
            Vector vectorB = b.GetDirectionVectorOnXYForModel();

            // The two sun positions span a wedge on the XY plane; the line counts as matching when
            // its direction falls within half that angle of the wedge's bisector.
            double angleBetweenVectors = Vector.CalculateAngle(vectorA, vectorB);
            Vector bisector = Vector.GetUnitizedBisector(vectorA, vectorB);

            // Only the horizontal part of the line matters, so a vertical line gives no usable
            // direction.
            Vector vectorToCheck = lineToCheck.Vector.CreateProjection(Plane.CreateWorldXY()).GetUnitized();

            return bisector.DirectionEquals(vectorToCheck, angleBetweenVectors / 2.0);
        }

        private bool ToleranceEquals(PositionInSky another)
        {
            // The same fixed tolerance of 0.0001 applies to all four angles; azimuths that differ
            // by a full turn do not count as equal.
            if (Math.Abs(TrueAltitude - another.TrueAltitude) < 0.0001 &&
                Math.Abs(TrueAzimuth - another.TrueAzimuth) < 0.0001 &&
                Math.Abs(ModelAltitude - another.ModelAltitude) < 0.0001 &&
                Math.Abs(ModelAzimuth - another.ModelAzimuth) < 0.0001)
            {
                return true;
            }
            else return false;
        }
    }
}
