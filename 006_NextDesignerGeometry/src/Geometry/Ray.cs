/*
 * Models a ray as an origin point plus a non-zero direction vector, with conversions to points,
 * bounds, a render mesh, JSON and finite lines. The XY intersection tests turn rays into lines of
 * a fixed maximum length and pass them to Line's routines. Static factories build axis rays and
 * fans of rays, with optional angle labels.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;


namespace NextDesignerGeometry.Geometry
{
	public class Ray : IGeometryElement, IMeshRenderable, IPointsConvertable, IAxisBoundable, IComparableWithinTolerance, IJsonConvertable, IClone<Ray>
	{
		private Vector _direction;

		public Point Origin { get; private set; }
		public Vector Direction
		{
			get => _direction;
			// The constructor, which JSON deserialization also uses through the marked
			// constructor, goes through this setter, so a zero-length direction always throws
			// ArgumentException.
			private set
			{
				if (value.IsZeroLength())
					throw new ArgumentException("Direction of Ray cannot be zero-length Vector");

				_direction = value;
			}
		}

		[JsonConstructor]
		public Ray(Point origin, Vector direction)
        {
			Origin = origin;
			Direction = direction;
        }

		public Ray Clone()
		{
			return new Ray(Origin.Clone(), Direction.Clone());
		}

		public override string ToString()
        {
			return "Ray with Origin: (" + Origin.ToString() + ")" + " and Direction: (" + Direction.ToString() + ")";
        }

		/// <summary>
		/// Returns a list of 1 point.
		/// </summary>
		/// <returns></returns>
		public List<Point> ToPoints()
        {
			// Only the origin is returned. The bounding interval below is also built from the
			// origin alone, so it ignores the direction.
			return new List<Point>() { Origin };
        }

		public Interval3D ToInterval3D()
        {
			return Origin.ToInterval3D();
        }

		public Line ToLine(double length)
        {
			// Zero, negative and sub-tolerance lengths throw. The direction is unitized, so the
			// vector passed on has exactly the given length whatever the stored direction's
			// magnitude.
			if (length < Settings.Tolerance)
				throw new ArgumentException("Length should be > Settings.Tolerance to convert Ray to Line");

			return new Line(Origin, Direction.GetUnitized() * length);
		}

		public string ToJson()
		{
			return JsonConvert.SerializeObject(this);
		}

		public static Ray FromJson(string jsonString)
		{
			return JsonConvert.DeserializeObject<Ray>(jsonString);
		}

		public void Move(Vector vector)
		{
			// Only the origin moves; the direction is unchanged.
			Origin += vector;
		}

		public IGeometryElement CloneToIGeometryElement()
        {
			return new Ray(Origin, Direction);
        }

		public bool ToleranceEquals(IComparableWithinTolerance another)
		{
			// Anything that is not a Ray, including null, compares as not equal.
			if (another is Ray)
				return ToleranceEquals((Ray)another);

			return false;
		}

		public Mesh ToRenderMesh()
        {
			// A triangle symbol of size 1 is rotated by the rotation computed between the Y unit
			// vector and Direction, then shifted to the origin.
			var mesh = Mesh.CreateTriangleSymbol2D(1.0);

			var rotation = Vector.CalculateRotation(Vector.CreateYUnit(), Direction);

			return mesh.GetRotatedAroundOrigin(rotation.Item2.ToQuaternion(rotation.Item1).ToEulerAngles()) + Origin.ToVector();
		}

		/// <summary>
		/// maxRayLength should correspond to max model dimension, namewise, the max possible distance between points placed within a model area.
		/// </summary>
		public bool DoesIntersectOnXYWith(Line line, double maxRayLength = 10000.0)
        {
			// Hits farther than maxRayLength from the origin are not found, because the ray is cut
			// to that length first.
			var raysLine = ToLine(maxRayLength);

			var result = Line.DoIntersectOnXY(raysLine, line);

			return result;
		}

		public static Ray CreateXAxis()
		{
			return new Ray(new Point(0, 0, 0), new Vector(1, 0, 0));
		}

		public static Ray CreateYAxis()
		{
			return new Ray(new Point(0, 0, 0), new Vector(0, 1, 0));
		}

		public static Ray CreateZAxis()
		{
			return new Ray(new Point(0, 0, 0), new Vector(0, 0, 1));
		}

		public static bool ToleranceEquals(List<Ray> raysA, List<Ray> raysB)
		{
			// Comparison is pairwise by index, so the same rays in another order do not match. Two
			// empty lists match.
			if (raysA.Count != raysB.Count)
				return false;

			for (int i = 0; i < raysA.Count; i++)
			{
				if (!raysA[i].ToleranceEquals(raysB[i]))
					return false;
			}

			return true;
		}

		/// <summary>
		/// maxRayLength should correspond to max model dimension, namewise, the max possible distance between points placed within a model area.
		/// </summary>
		public static Point GetIntersectionOnXY(Ray a, Ray b, double maxRayLength = 10000.0)
        {
			// Both rays are cut to maxRayLength before Line.GetIntersectionOnXY runs, so crossings
			// beyond that distance are not seen.
			var aLine = a.ToLine(maxRayLength);
			var bLine = b.ToLine(maxRayLength);

			var result = Line.GetIntersectionOnXY(aLine, bLine);
			
			return result;
		}

		/// <summary>
		/// Numbers of rays for a cone segment - should be 2 or more.
		/// </summary>
		/// <param angleBetweenConeAndXy="Value 0 creates unlimitedly big rays.">>= 0.0 and < (PI/2.0)</param>
		/// <param originAndDirection="Z coordinate of Direction should be 0.0 within Settings.Tolerance">Direction length will be normalized</param>
		/// <param circularSegmentAngle="Circular Segment angle in [rad], should be > Settings.Tolerance and <= 2*PI">Rotation is clock-wise around Z axis, starting from 0.0 and ending at circularSegmentAngle</param>
		public static List<Ray> CreateConeSegmentOfRays(Ray originAndDirection, double circularSegmentAngle, double angleBetweenConeAndXy, int numberOfRays, bool createIdentifiers, out List<string> identifiers)
		{
			identifiers = null;

			if (numberOfRays < 2)
				throw new ArgumentException("Number of Rays for cone segment should be >= 2");

			if (originAndDirection.Direction.Z >= Settings.Tolerance ||
				originAndDirection.Direction.Z <= -Settings.Tolerance)
				throw new ArgumentException("Direction's Z coordinate should be around 0.0 within Settings.Tolerance");

			if (circularSegmentAngle <= Settings.Tolerance ||
				circularSegmentAngle > 2.0 * Math.PI)
				throw new ArgumentException("Circular segment angle should be > Settings.Tolerance and <= 2*PI");

			if (angleBetweenConeAndXy < 0 ||
				angleBetweenConeAndXy > Math.PI / 2.0)
				throw new ArgumentException("Angle between cone and XY Plane should be => 0 and < PI/2.0");

			// The unit horizontal direction plus a Z of tan(angle) gives a vector rising at
			// exactly angleBetweenConeAndXy above XY; for example, PI/4 adds Z = 1. Rotating about
			// Z keeps that rise for every ray.
			var initialRayVector = originAndDirection.Direction.GetUnitized() + new Vector(0, 0, Math.Tan(angleBetweenConeAndXy));
			// Starting half the segment back and stepping by angle/(numberOfRays - 1) centres the
			// fan on the direction. For PI and 3 rays the offsets are -PI/2, 0 and PI/2, which
			// puts the first and last rays on the segment's edges.
			initialRayVector = initialRayVector.GetRotated(Vector.CreateZUnit(), -circularSegmentAngle / 2.0);

			var angleIncrement = circularSegmentAngle / (numberOfRays - 1);

			var renderRays = new List<Ray>();

			if (createIdentifiers)
				identifiers = new List<string>();

			for (int i = 0; i < numberOfRays; i++)
			{
				var rotationAngle = angleIncrement * i;

				var currentVector = initialRayVector.GetRotated(Vector.CreateZUnit(), rotationAngle);
				renderRays.Add(new Ray(originAndDirection.Origin, currentVector));

				if (createIdentifiers)
				{
					// Labels show the step angle from the first ray (0 to circularSegmentAngle),
					// not the offset from the given direction.
					var currentIdentifier = rotationAngle.ToStringReport() + " [rad]";
					identifiers.Add(currentIdentifier);
				}
			}

			return renderRays;
		}

		public static List<Ray> CreateCircleOfRays(Point origin, int numberOfRays, bool createIdentifiers, out List<string> identifiers)
		{
			// identifiers stays null unless createIdentifiers is true.
			identifiers = null;

			if (numberOfRays < 1)
				throw new ArgumentException("Number of Rays for circle should be > 0");

			// Rays are evenly spaced over a full turn with no repeat at 2*PI; with 4 rays the step
			// is PI/2.
			var angleIncrement = 2.0 * Math.PI / numberOfRays;

			var renderRays = new List<Ray>();

			if (createIdentifiers == true)
				identifiers = new List<string>();

			for (int i = 0; i < numberOfRays; i++)
			{
				var rotationAngle = angleIncrement * i;

				// Angle 0 points along +Y, and growing angles turn toward +X: 4 rays give roughly
				// (0,1), (1,0), (0,-1), (-1,0).
				renderRays.Add(new Ray(origin, new Vector(Math.Sin(rotationAngle), Math.Cos(rotationAngle), 0)));

				if (createIdentifiers)
				{
					var currentIdentifier = rotationAngle.ToStringReport() + " [rad]";
					identifiers.Add(currentIdentifier);
				}
			}

			return renderRays;
		}
		
		private bool ToleranceEquals(Ray ray)
		{
			if (!Origin.ToleranceEquals((IComparableWithinTolerance)ray.Origin))
				return false;

			if (!Direction.ToleranceEquals((IComparableWithinTolerance)ray.Direction))
				return false;

			return true;
		}
	}
}
