/*
 * Holds one result of intersecting two curves, A and B: either a single point or an overlapping
 * stretch, with the parameter on each curve where it occurs. ToleranceEquals compares two records
 * of the same kind within tolerance, checking both the points and the parameters. Parameters are
 * compared through PolylineParametersAreEqual, so the closing end of a closed polyline matches its
 * start.
 */
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;


namespace NextDesignerGeometry.Geometry.Intersection
{
	public readonly struct CurveIntersectionRecord
	{
		public bool IsPoint { get; }
		public bool IsOverlap { get; }
		public Point IntersectionPoint { get; }
		public Point IntersectionPoint2 { get; }

		public double ParameterA { get; }
		public double ParameterA2 { get; }
		public double ParameterB { get; }
		public double ParameterB2 { get; }

		/// <summary>
		/// A single-point hit copies the point and the parameters into the second fields too, so
		/// both sets of fields are always filled.
		/// </summary>
		public CurveIntersectionRecord(Point intersectionLocation, double parameterA, double parameterB)
		{
			IsPoint = true;
			IsOverlap = false;
			IntersectionPoint = intersectionLocation;
			IntersectionPoint2 = intersectionLocation;
			ParameterA = parameterA;
			ParameterA2 = parameterA;
			ParameterB = parameterB;
			ParameterB2 = parameterB;
		}

		public CurveIntersectionRecord(Point intersectionStart, Point intersectionEnd, double parameterA1, double parameterA2, double parameterB1, double parameterB2)
		{
			IsPoint = false;
			IsOverlap = true;
			IntersectionPoint = intersectionStart;
			IntersectionPoint2 = intersectionEnd;
			ParameterA = parameterA1;
			ParameterA2 = parameterA2;
			ParameterB = parameterB1;
			ParameterB2 = parameterB2;
		}

		public bool ToleranceEquals(CurveIntersectionRecord another, Polyline polylineA, Polyline polylineB)
		{
			// A point record never equals an overlap record, because mixed kinds fall through to
			// the final false. Overlaps compare start with start and end with end, so the same
			// stretch stored in reverse order does not match.
			if (IsPoint && another.IsPoint)
			{
				return IntersectionPoint.ToleranceEquals((IComparableWithinTolerance)another.IntersectionPoint) &&
					PolylineParametersAreEqual(polylineA, ParameterA, polylineA, another.ParameterA) &&
					PolylineParametersAreEqual(polylineB, ParameterB, polylineB, another.ParameterB);
			}
			else if (IsOverlap && another.IsOverlap)
			{
				if (IntersectionPoint.ToleranceEquals((IComparableWithinTolerance)another.IntersectionPoint))
				{
					if (IntersectionPoint2.ToleranceEquals((IComparableWithinTolerance)another.IntersectionPoint2) &&
						PolylineParametersAreEqual(polylineA, ParameterA, polylineA, another.ParameterA) &&
						PolylineParametersAreEqual(polylineA, ParameterA2, polylineA, another.ParameterA2) &&
						PolylineParametersAreEqual(polylineB, ParameterB, polylineB, another.ParameterB) &&
						PolylineParametersAreEqual(polylineB, ParameterB2, polylineB, another.ParameterB2))
						return true;
				}

				return false;
			}
			else
				return false;
		}

		/// <summary>
		/// If another parameter was included it would have to be an extra polyline.
		/// </summary>
		private static bool PolylineParametersAreEqual(Polyline polylineA, double parameterA, Polyline polylineB, double parameterB)
		{
			// Example: on a closed polyline of 5 points, a parameter within tolerance of 4 becomes
			// 0 before comparison, so 4 and 0 count as equal.
			if (polylineA.IsClosed() &&
					parameterA.NumericalToleranceEquals(polylineA.Points.Count - 1))
				parameterA = 0;
			if (polylineB.IsClosed() &&
				parameterB.NumericalToleranceEquals(polylineB.Points.Count - 1))
				parameterB = 0;

			return parameterA.NumericalToleranceEquals(parameterB);
		}
	}
}
