/*
 * Describes a sky direction by altitude and azimuth in radians. It keeps the astronomical values
 * and a model copy whose azimuth is shifted by the TrueNorth angle. GetForSun fills it from
 * SunCalc for one observer and instant. The model values feed the geometry helpers that place a
 * point at a distance or give direction vectors, which SunPath uses to draw its polyline.
 */
using NextDesignerGeometry.Geometry;
using SunCalcNet;
using SunCalcNet.Model;
using System;
namespace NextDesignerNature
{
	public readonly struct PositionInSky
	{
		public double TrueAltitude { get; }

		public double TrueAzimuth { get; }

		public double ModelAltitude { get; }

		public double ModelAzimuth { get; }

		public PositionInSky(double trueAltitude, double trueAzimuth, TrueNorth trueNorth)
		{
			this.TrueAltitude = trueAltitude;
			this.TrueAzimuth = trueAzimuth;
			this.ModelAltitude = this.TrueAltitude;
			// The sum is not wrapped: a true azimuth of 3π/4 plus a north angle of π/2 gives 5π/4,
			// which is outside ±π.
			this.ModelAzimuth = this.TrueAzimuth + trueNorth.AngleBetweenWorldYAndTrueNorth;
		}

		public bool ToleranceEquals(PositionInSky positionInSky)
		{
			return Math.Abs(this.TrueAltitude - positionInSky.TrueAltitude) < 0.0001 && Math.Abs(this.TrueAzimuth - positionInSky.TrueAzimuth) < 0.0001 && Math.Abs(this.ModelAltitude - positionInSky.ModelAltitude) < 0.0001 && Math.Abs(this.ModelAzimuth - positionInSky.ModelAzimuth) < 0.0001;
		}

		public Point GetLocationPointForModel(double distanceTo)
		{
			// Rejects distances at or below 0.0001, the same tolerance that ToleranceEquals uses.
			if (distanceTo <= 0.0001)
			{
				throw new ArgumentException("Distance should be > Tolerance to get location Point for the model");
			}
			return Point.CreateFromHorizontalCoordinates(distanceTo, this.ModelAzimuth, this.ModelAltitude);
		}

		public Vector GetDirectionVectorForModel()
		{
			return this.GetLocationPointForModel(1.0).ToVector();
		}

		public Vector GetDirectionVectorOnXYForModel()
		{
			Vector vector = this.GetDirectionVectorForModel();
			vector = vector.CreateProjection(Plane.CreateWorldXY());
			return vector.GetUnitized();
		}

		public static PositionInSky GetForSun(LocationOnEarth observerLocationOnEarth, DateTime date, TrueNorth trueNorth)
		{
			SunPosition sunPosition = SunCalc.GetSunPosition(date, observerLocationOnEarth.Latitude, observerLocationOnEarth.Longitude);
			// SunCalc measures azimuth from south, so adding π makes it count from north; a sun
			// due south (0) is stored as π.
			return new PositionInSky(sunPosition.Altitude, sunPosition.Azimuth + 3.141592653589793, trueNorth);
		}

		public static bool DirectionEqualsOnXY(Line lineToCheck, PositionInSky a, PositionInSky b)
		{
			Vector unitized = a.GetDirectionVectorOnXYForModel();
			Vector unitized2 = b.GetDirectionVectorOnXYForModel();
			double angle = Vector.CalculateAngle(unitized, unitized2);
			Vector unitizedBisector = Vector.GetUnitizedBisector(unitized, unitized2);
			Vector vector = lineToCheck.Vector;
			vector = vector.CreateProjection(Plane.CreateWorldXY());
			Vector unitized3 = vector.GetUnitized();
			// True when the line's horizontal direction is within half the angle between the two
			// sun directions of their bisector. For sun directions of 0° and 90°, the bisector is
			// 45° and the tolerance is 45°.
			return unitizedBisector.DirectionEquals(unitized3, angle / 2.0);
		}
	}
}
