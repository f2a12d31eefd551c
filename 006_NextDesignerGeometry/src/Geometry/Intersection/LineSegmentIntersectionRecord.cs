/*
 * Describes how two line segments, A and B, meet: not at all, at a point, or along an overlap. It
 * stores each segment's parameter at the point, or at the two ends of the shared stretch.
 */
using System;
using NextDesignerMathematics.Converters;


namespace NextDesignerGeometry.Geometry.Intersection
{
	public struct LineSegmentIntersectionRecord
	{
		public IntersectionType Type { get; private set; }

		public double ParameterA { get; private set; }
		public double ParameterAOverlap { get; private set; }

		public double ParameterB { get; private set; }
		public double ParameterBOverlap { get; private set; }

		/// <summary>
		/// The point form copies each parameter into its overlap field, so ToleranceEquals can
		/// compare all four fields for either kind.
		/// </summary>
		public LineSegmentIntersectionRecord(double parameterA, double parameterB)
        {
			Type = IntersectionType.Point;
			ParameterA = parameterA;
			ParameterB = parameterB;
			ParameterAOverlap = parameterA;
			ParameterBOverlap = parameterB;
		}

		public LineSegmentIntersectionRecord(double parameterA, double parameterAOverlap,
			double parameterB, double parameterBOverlap)
        {
			Type = IntersectionType.Overlap;
			ParameterA = parameterA;
			ParameterB = parameterB;
			ParameterAOverlap = parameterAOverlap;
			ParameterBOverlap = parameterBOverlap;
		}

		public static LineSegmentIntersectionRecord NoIntersection
		{
			// The parameters stay at 0, so any two NoIntersection records compare equal.
			get => new LineSegmentIntersectionRecord() { Type = IntersectionType.None };
		}

		public bool ToleranceEquals(LineSegmentIntersectionRecord another)
        {
			// Records of different types never match, even if their parameters coincide.
			if (Type != another.Type)
				return false;

            if (ParameterA.NumericalToleranceEquals(another.ParameterA) &&
				ParameterB.NumericalToleranceEquals(another.ParameterB) &&
				ParameterAOverlap.NumericalToleranceEquals(another.ParameterAOverlap) &&
				ParameterBOverlap.NumericalToleranceEquals(another.ParameterBOverlap))
            {
				return true;
            }

			return false;
		}
	}
}
