using System;
using NextDesignerGeometry.Extensions;


namespace NextDesignerGeometry.Geometry.Intersection
{
	public static class Intersect
	{
		/// <summary>
		/// https://stackoverflow.com/questions/26959049/how-can-i-check-whether-two-line-segments-intersect-or-not
		/// https://www.mathsisfun.com/algebra/line-interactive.html - use to visualize in 3 dimensions
		/// </summary>
		public static LineSegmentIntersectionRecord LineSegmentsOnXY(Line lineA, Line lineB)
		{
			// Maps a signed distance to -1, 0 or +1, treating anything within 0.0001 as on the
			// line.
			int GetSide(double signedDistance)
			{
				if (Math.Abs(signedDistance) > Settings.Tolerance)
				{
					if (signedDistance > 0)
						return 1;
					else
						return -1;
				}
				else
				{
					// it is inside the tolerance - consider it as zero.
					return 0;
				}
			}


			double aStartX = lineA.StartPoint.X;
			double aStartY = lineA.StartPoint.Y;

			double aEndX = lineA.EndPoint.X;
			double aEndY = lineA.EndPoint.Y;

			double bStartX = lineB.StartPoint.X;
			double bStartY = lineB.StartPoint.Y;

			double bEndX = lineB.EndPoint.X;
			double bEndY = lineB.EndPoint.Y;

			// Check if either line is vertical (parallel to Z axis)
			if (lineA.StartPoint.X.ToleranceEquals(lineA.EndPoint.X) &&
				lineA.StartPoint.Y.ToleranceEquals(lineA.EndPoint.Y))
			{
				throw new InvalidOperationException("Cannot calculate XY plane intersection: one or both lines are vertical (parallel to Z-axis).");
			}
			if (lineB.StartPoint.X.ToleranceEquals(lineB.EndPoint.X) &&
				lineB.StartPoint.Y.ToleranceEquals(lineB.EndPoint.Y))
			{
				throw new InvalidOperationException("Cannot calculate XY plane intersection: one or both lines are vertical (parallel to Z-axis).");
			}

			// This is the 2D cross product of the two directions; divided by both lengths it gives
			// the sine of the angle between them.
			var denominator = ((aEndX - aStartX) * (bEndY - bStartY)) - ((aEndY - aStartY) * (bEndX - bStartX));
			var lengthA = Math.Sqrt(((aEndX - aStartX) * (aEndX - aStartX)) + ((aEndY - aStartY) * (aEndY - aStartY)));
			var lengthB = Math.Sqrt(((bEndX - bStartX) * (bEndX - bStartX)) + ((bEndY - bStartY) * (bEndY - bStartY)));
			double x;
			double y;

			//The denominator will be zero if the lines are parallel so check for tiny denominator values.
			// As angles of lines approach parallel, becoming undefined at exactly parallel, any algorithm becomes
			// inaccurate, so have max angle of 0.1 degrees, which uses sin of angle.
			// Can do overlap calculations without checking angles, since basic perpendicular distance check will work.
			// Can return parallel as type and for overlap needs to return overlap points.
			if (Math.Abs(Math.Abs(denominator / (lengthA * lengthB))) <= Settings.AngleTolerance)
			{
				var aDeltaX = aEndX - aStartX;
				var aDeltaY = aEndY - aStartY;

				// Perpendicular distances of B's start and end from A's line, signed by side.
				var xCheck = ((bStartX - aStartX) * aDeltaY - (bStartY - aStartY) * aDeltaX) / lengthA;
				var yCheck = ((bEndX - aStartX) * aDeltaY - (bEndY - aStartY) * aDeltaX) / lengthA;

				var sideXCheck = GetSide(xCheck);
				var sideYCheck = GetSide(yCheck);

				// The product is 1 only when both ends lie strictly on the same side, which rules
				// out contact.
				bool overlap = ((sideXCheck * sideYCheck) == 0);

				if (overlap)
				{
					var startPointA = new Point(lineA.StartPoint.X, lineA.StartPoint.Y, 0);
					var endPointA = new Point(lineA.EndPoint.X, lineA.EndPoint.Y, 0);
					var startPointB = new Point(lineB.StartPoint.X, lineB.StartPoint.Y, 0);
					var endPointB = new Point(lineB.EndPoint.X, lineB.EndPoint.Y, 0);
					
					var vectorLineA = new Vector(startPointA, endPointA).GetUnitized();

					var startPointAVal = 0.0;
					// Both segments are projected onto A's unit direction, A running from 0 to its
					// length.
					var endPointAVal = Vector.CalculateDotProduct(vectorLineA, new Vector(startPointA, endPointA));

					var startPointBVal = Vector.CalculateDotProduct(vectorLineA, new Vector(startPointA, startPointB));
					var endPointBVal = Vector.CalculateDotProduct(vectorLineA, new Vector(startPointA, endPointB));

					// The common part of the two projected ranges; it is empty when min exceeds
					// max.
					var minOfA = Math.Max(Math.Min(startPointAVal, endPointAVal), Math.Min(startPointBVal, endPointBVal));
					var maxOfA = Math.Min(Math.Max(startPointAVal, endPointAVal), Math.Max(startPointBVal, endPointBVal));
					
					if (minOfA <= maxOfA)
                    {
						// Dividing by A's length turns positions into 0 to 1 parameters; for B the
						// division uses its projected span, which can be negative when B runs the
						// other way.
						var lengthA2 = minOfA / endPointAVal;
						var lengthAOverlap2 = maxOfA / endPointAVal;

						var vectorLineB = (endPointBVal - startPointBVal);
						var lengthB2 = (minOfA - startPointBVal) / vectorLineB;
						var lengthBOverlap2 = (maxOfA - startPointBVal) / vectorLineB;

						// An overlap shorter than the tolerance on either segment is reported as a
						// single point.
						if (lengthA2.ToleranceEquals(lengthAOverlap2) ||
							lengthB2.ToleranceEquals(lengthBOverlap2))
                        {
							return new LineSegmentIntersectionRecord(lengthA2, lengthB2);
						}
						else
						{
							return new LineSegmentIntersectionRecord(lengthA2, lengthAOverlap2,
								lengthB2, lengthBOverlap2);
						}
					}

					return LineSegmentIntersectionRecord.NoIntersection;
				}
				else if ((sideXCheck * sideYCheck) == 1)
				{
					return LineSegmentIntersectionRecord.NoIntersection;
				}
			}

			// Line intersection algorithm.
			x = ((bStartX - aStartX) * (bEndY - bStartY) - (bStartY - aStartY) * (bEndX - bStartX)) / denominator;
			y = ((bStartX - aStartX) * (aEndY - aStartY) - (bStartY - aStartY) * (aEndX - aStartX)) / denominator;

			// Values within tolerance of the ends are snapped so that touching at an endpoint
			// still counts as a crossing.
			if (x.ToleranceEquals(0))
				x = 0;

			if (x.ToleranceEquals(1))
				x = 1;

			if (y.ToleranceEquals(0))
				y = 0;

			if (y.ToleranceEquals(1))
				y = 1;

			if (x < 0 || x > 1 || y < 0 || y > 1)
				return LineSegmentIntersectionRecord.NoIntersection;


			// Line segments intersect.
			return new LineSegmentIntersectionRecord(x, y);
		}
	}
}
