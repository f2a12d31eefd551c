/*
 * Checks the geometry library by hand-computable cases: polyline offsets and Boolean region
 * operations, point classification, polyline and ray intersections, ray casts against a mesh
 * scene, bitmap rendering, 2D direction ranges, render meshes and JSON round trips. Most cases use
 * axis-aligned squares from Square, so each expected area, count, parameter or point follows
 * directly from the coordinates. The classes share no state; IntersectionTests and
 * GeometryJsonTests reuse ClipperPathTests.Square.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Extensions;
using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Geometry.Intersection;
using NextDesignerGeometry.Graphics;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;
using Xunit;
using Point = NextDesignerGeometry.Geometry.Point;

namespace NextDesigner.Tests.Geometry
{
    public class ClipperPathTests
    {
        /// <summary>
        /// Counter-clockwise square in the z = 0 plane from corner (x, y), with the first point
        /// repeated at the end so that five points close four sides.
        /// </summary>
        internal static Polyline Square(double x, double y, double size) => new Polyline(new List<Point>
            { new(x, y, 0), new(x + size, y, 0), new(x + size, y + size, 0), new(x, y + size, 0), new(x, y, 0) });

        [Fact]
        public void OffsetsOfClosedAndOpenPolylines()
        {
            var square = Square(0, 0, 10);
            // Worked: the 10 x 10 square grown by 1 on every side is 12 x 12 = 144, so the corners
            // stay square rather than rounded.
            var outer = square.CreateExternalOffsetForClosed(1);
            Assert.True(outer.IsClosed());
            Assert.Equal(144, Math.Abs(outer.CalculateArea()), 6);
            // Shrunk by 1 on every side the square is 8 x 8 = 64; Math.Abs keeps the checks
            // independent of the sign the area takes from orientation.
            Assert.Equal(64, Math.Abs(square.CreateInternalOffsetForClosed(1).CalculateArea()), 6);
            // The pair's order is not asserted, so both areas are sorted and rounded before
            // comparison.
            var (a, b) = square.CreateOffsetsForClosed(1);
            Assert.Equal(new[] { 64.0, 144.0 }, new[] { Math.Abs(a.CalculateArea()), Math.Abs(b.CalculateArea()) }.OrderBy(x => x).Select(x => Math.Round(x, 6)));
            // A thin square is eaten up by an inner offset larger than half its width.
            Assert.Empty(Square(0, 0, 1).CreateInternalOffsetsForClosed(0.6));
            Assert.Equal(1, square.GetHolesCount());

            var open = new Polyline(new List<Point> { new(0, 0, 0), new(10, 0, 0) });
            // A butt offset of the 10-long segment is a 10 x 2 band, area 20; the square offset
            // also extends each end by 1, giving 12 x 2 = 24.
            var butt = open.CreateButtOffset(1);
            Assert.Equal(20, Math.Abs(butt.CalculateArea()), 6);
            Assert.Equal(24, Math.Abs(open.CreateSquareOffset(1).CalculateArea()), 6);
        }

        [Fact]
        public void BooleanUnionIntersectionAndDifference()
        {
            // a spans x 0..10 and b spans x 5..15, both y 0..10, so they overlap in a 5 x 10
            // strip.
            var a = Square(0, 0, 10);
            var b = Square(5, 0, 10);
            // Union 15 x 10 = 150, intersection 5 x 10 = 50, and a minus b leaves x 0..5, also 50.
            var union = Polyline.CalculateRegionsUnion(a, b);
            Assert.Single(union);
            Assert.Equal(150, Math.Abs(union[0].CalculateArea()), 6);
            Assert.Equal(50, Math.Abs(Polyline.CalculateRegionsIntersection(a, b).Single().CalculateArea()), 6);
            var difference = Polyline.CalculateRegionsDifference(a, b).Single();
            Assert.Equal(50, Math.Abs(difference.CalculateArea()), 6);
            Assert.True(difference.Points.All(p => p.X <= 5 + 1e-9));
            // The list form unions every region; apart regions stay apart, a hole stays a hole.
            Assert.Equal(2, Polyline.CalculateRegionsUnion(new List<Polyline> { a, Square(20, 0, 1), Square(21, 0, 1) }).Count);
            // Removing an inner 2 x 2 square leaves the outer outline and the hole as two
            // polylines.
            var ring = Polyline.CalculateRegionsDifference(Square(0, 0, 10), Square(2, 2, 2));
            Assert.Equal(2, ring.Count);
            // An open polyline is cut to the part inside the region and stays open.
            var cut = Polyline.CalculateOpenPolylineWithRegionIntersection(new Polyline(new List<Point> { new(-5, 5, 0), new(15, 5, 0) }), a).Single();
            // The line at y = 5 runs x -5..15 and is cut at the square's sides x = 0 and x = 10,
            // leaving length 10.
            Assert.False(cut.IsClosed());
            Assert.Equal(10, cut.GetLength(), 6);
        }

        [Theory]
        [InlineData(5, 5, WherePointOnPolyline.Inside)]
        [InlineData(10, 5, WherePointOnPolyline.On)]
        [InlineData(0, 0, WherePointOnPolyline.On)]
        [InlineData(11, 5, WherePointOnPolyline.Outside)]
        public void PointInPolyline(double x, double y, WherePointOnPolyline expected)
        {
            // Points on a side or at a corner are reported On, not Inside.
            Assert.Equal(expected, new Point(x, y, 0).WhereIsOn(Square(0, 0, 10)));
        }

        [Theory]
        [InlineData(InterpolationType.Linear, 9, 98, 98)]
        [InlineData(InterpolationType.Bezier2, 21, 98.5, 99.5)]
        public void SmoothCornersCutEachCornerBetweenSetBackPoints(InterpolationType type, int count, double minArea, double maxArea)
        {
            // The expected values fit cut points 1 back along both sides of each corner: Linear
            // replaces a corner with a chord cutting off a 0.5 triangle, 100 - 4 x 0.5 = 98, with
            // 4 x 2 + 1 = 9 points including the closing repeat; Bezier2 keeps 5 points per
            // corner, 4 x 5 + 1 = 21, and bulges toward the corner, so its area lies between 98
            // and 100.
            var smooth = Square(0, 0, 10).GetWithSmoothCorners(1, 4, FilletFilter.Both, 2, type);
            Assert.True(smooth.IsClosed());
            Assert.Equal(count, smooth.Points.Count);
            // The 1e-9 margin lets the exact Linear area of 98 pass InRange.
            Assert.InRange(Math.Abs(smooth.CalculateArea()), minArea - 1e-9, maxArea + 1e-9);
        }

        [Fact]
        public void PolylineInsidePolygonNeedsAllPointsInsideAndNoCrossing()
        {
            var polygon = Square(0, 0, 10);
            Assert.True(Square(2, 2, 2).IsInsideOnXY(polygon));
            // Square(8, 2, 4) spans x 8..12 and crosses the polygon side x = 10, so it is not
            // inside.
            Assert.False(Square(8, 2, 4).IsInsideOnXY(polygon));
        }
    }

    public class IntersectionTests
    {
        [Fact]
        public void PolylineLineGivesPointsAndOverlaps()
        {
            var square = ClipperPathTests.Square(0, 0, 10);
            // The vertical line x = 5 from y -5 to 15 crosses the bottom side at (5, 0) and the
            // top side at (5, 10).
            Assert.True(TryIntersect.PolylineLine(square, new Line(new Point(5, -5, 0), new Point(5, 15, 0)), out var crossings));
            Assert.Equal(2, crossings.Count);
            Assert.All(crossings, r => Assert.True(r.IsPoint));
            var first = crossings.OrderBy(r => r.ParameterA).First();
            Assert.True(first.IntersectionPoint.ToleranceEquals((IComparableWithinTolerance)new Point(5, 0, 0)));
            // (5, 0) lies halfway along the square's first side, hence ParameterA 0.5.
            Assert.Equal(0.5, first.ParameterA, 6);
            // ParameterB is the fraction along the line: (5, 0) is 5 of its 20 units from the
            // start, 0.25.
            Assert.Equal(0.25, first.ParameterB, 6);

            // A segment lying on the bottom side comes back as one overlap record with start and
            // end points.
            Assert.True(TryIntersect.PolylineLine(square, new Line(new Point(2, 0, 0), new Point(6, 0, 0)), out var overlap));
            var record = overlap.Single(r => r.IsOverlap);
            Assert.True(record.IntersectionPoint.ToleranceEquals((IComparableWithinTolerance)new Point(2, 0, 0)));
            Assert.True(record.IntersectionPoint2.ToleranceEquals((IComparableWithinTolerance)new Point(6, 0, 0)));
            // The overlap ends at (6, 0), 0.6 along the first side and at the line's own end,
            // parameter 1.
            Assert.Equal(0.6, record.ParameterA2, 6);
            Assert.Equal(1, record.ParameterB2, 6);

            // The segment x 20..30 on y = 0 lies on the extension of the bottom side but beyond
            // the square, so nothing is found.
            Assert.False(TryIntersect.PolylineLine(square, new Line(new Point(20, 0, 0), new Point(30, 0, 0)), out _));
        }

        [Fact]
        public void PolylinesCrossAndSelfIntersect()
        {
            // The squares' outlines cross at (10, 5) and (5, 10).
            Assert.True(TryIntersect.PolylinePolyline(ClipperPathTests.Square(0, 0, 10), ClipperPathTests.Square(5, 5, 10), out var records));
            Assert.Equal(2, records.Count);
            // Without a closing point, the bow tie's first and third segments cross at (5, 5).
            var bowTie = new Polyline(new List<Point> { new(0, 0, 0), new(10, 10, 0), new(10, 0, 0), new(0, 10, 0) });
            Assert.True(TryIntersect.PolylineSelf(bowTie, out var self));
            Assert.True(self.First().IntersectionPoint.ToleranceEquals((IComparableWithinTolerance)new Point(5, 5, 0)));
            // The closing point that repeats the start is not reported as a self-intersection.
            Assert.False(TryIntersect.PolylineSelf(ClipperPathTests.Square(0, 0, 1), out _));
        }

        [Fact]
        public void RayFindsClosestLineAhead()
        {
            // Vertical segments at x = 8, 3 and -2; a ray from the origin along +x has -2 behind
            // it and reaches 3 first.
            var lines = new List<Line> { new(new Point(8, -1, 0), new Point(8, 1, 0)), new(new Point(3, -1, 0), new Point(3, 1, 0)), new(new Point(-2, -1, 0), new Point(-2, 1, 0)) };
            var hit = default(Point);
            Assert.True(TryIntersect.RayLinesClosest(new Ray(new Point(0, 0, 0), new Vector(1, 0, 0)), lines, ref hit));
            Assert.True(hit.ToleranceEquals((IComparableWithinTolerance)new Point(3, 0, 0)));
            // A ray along +y runs parallel to every segment; on failure hit is overwritten with
            // NaN coordinates.
            Assert.False(TryIntersect.RayLinesClosest(new Ray(new Point(0, 0, 0), new Vector(0, 1, 0)), lines, ref hit));
            Assert.True(double.IsNaN(hit.X));
        }

        [Fact]
        public void PointAgainstPlaneAndVector()
        {
            // Plane at z = 1 spanned by X and Y, so its normal is +Z and z above 1 counts as
            // Above.
            var plane = new Plane(new Point(0, 0, 1), Vector.CreateXUnit(), Vector.CreateYUnit());
            Assert.True(plane.ZAxis.ToleranceEquals(Vector.CreateZUnit()));
            Assert.Equal(WherePointOnPlane.Above, new Point(3, 4, 5).WhereIsOn(plane));
            Assert.Equal(WherePointOnPlane.Below, new Point(3, 4, -5).WhereIsOn(plane));
            Assert.Equal(WherePointOnPlane.On, new Point(3, 4, 1).WhereIsOn(plane));
            // Relative to direction (1, 0, 0), +Y is Left and -Y Right; a point on the line behind
            // the origin is OnReversed.
            Assert.Equal(WherePointOnVector.Left, new Point(0, 1, 0).WhereIsOn(new Vector(1, 0, 0)));
            Assert.Equal(WherePointOnVector.Right, new Point(0, -1, 0).WhereIsOn(new Vector(1, 0, 0)));
            Assert.Equal(WherePointOnVector.OnReversed, new Point(-2, 0, 0).WhereIsOn(new Vector(1, 0, 0)));
            // A repeated point does not break collinearity.
            Assert.True(Point.AreCollinear(new List<Point> { new(0, 0, 0), new(1, 1, 0), new(1, 1, 0), new(3, 3, 0) }));
            // (3, 2) is off the line y = x through the first two points.
            Assert.False(Point.AreCollinear(new List<Point> { new(0, 0, 0), new(1, 1, 0), new(3, 2, 0) }));
        }
    }

    public class SceneTests
    {
        /// <summary>
        /// The first box spans x 4..6 around (5, 0, 0) and the second y 6..8 around (0, 7, 0), each
        /// 2 units thick; the distances below rest on this.
        /// </summary>
        private static Scene TwoBoxes() => new Scene(new List<Mesh> { Mesh.CreateBox(new Point(5, 0, 0), 2, 2, 2), Mesh.CreateBox(new Point(0, 7, 0), 2, 2, 2) });

        [Fact]
        public void RayCastsHitMissAndDistance()
        {
            var scene = TwoBoxes();
            var toFirst = new Ray(new Point(0, 0, 0), new Vector(2, 0, 0));
            Assert.True(scene.DoesRayHit(toFirst));
            // Distance is in world units although the direction is two units long.
            Assert.Equal(4, scene.GetDistanceToRayMeshIntersection(toFirst), 4);
            // Nothing lies above the origin, so a ray along +Z misses and its distance is NaN.
            var miss = new Ray(new Point(0, 0, 0), new Vector(0, 0, 1));
            Assert.False(scene.DoesRayHit(miss));
            Assert.True(double.IsNaN(scene.GetDistanceToRayMeshIntersection(miss)));
            // Boxes behind the ray's start do not count.
            Assert.False(scene.DoesRayHit(new Ray(new Point(0, 0, 0), new Vector(-1, 0, 0))));
            // Mesh ids are the meshes' indexes in the scene list, -1 when nothing is hit.
            Assert.Equal(0, scene.FindMeshIdHitByRay(toFirst));
            Assert.Equal(1, scene.FindMeshIdHitByRay(new Ray(new Point(0, 0, 0), new Vector(0, 1, 0))));
            Assert.Equal(-1, scene.FindMeshIdHitByRay(miss));
            // A segment from the origin meets the first box only when it reaches its near face x =
            // 4.
            Assert.True(scene.DoesIntersectsWith(new Line(new Point(0, 0, 0), new Point(4.5, 0, 0))));
            Assert.False(scene.DoesIntersectsWith(new Line(new Point(0, 0, 0), new Point(3.5, 0, 0))));
        }

        [Fact]
        public void RayStatesAndRuns()
        {
            var scene = TwoBoxes();
            var origin = new Point(0, 0, 0);
            // +X hits at 4, +Y hits at 6, +Z and -X miss.
            var rays = new List<Ray> { new(origin, Vector.CreateXUnit()), new(origin, Vector.CreateYUnit()), new(origin, Vector.CreateZUnit()), new(origin, Vector.CreateXUnit().GetReversed()) };
            Assert.Equal(2, scene.HowManyRaysMiss(rays));
            // The two hits are adjacent, so the longest run of hits is 2.
            Assert.Equal(2, scene.CountMaximumHitsInTheRow(rays));
            // Within 4.5 only the +X hit at 4 counts, so the run shrinks to 1.
            Assert.Equal(1, scene.CountMaximumHitsInTheRowWithinDistance(rays, 4.5));
            var results = rays.Select(r => new RayResult(r, RayResultState.Ready, "r")).ToList();
            // Without the +X ray, the +Y hit at 6 is beyond 4.5 and marked HitButTooFar, counting
            // as free, so all three rays form a run of 3.
            Assert.Equal(3, scene.CountMaximumMissesInTheRowWithinDistance(results.Skip(1).ToList(), 4.5, out var states));
            Assert.Equal(new[] { RayResultState.HitButTooFar, RayResultState.Miss, RayResultState.Miss }, states.Select(s => s.State));
        }

        [Fact]
        public void ElementSceneRendersToBitmap()
        {
            var elements = new List<Element> { new(Mesh.CreateBox(new Point(0, 0, 0), 2, 2, 2), Color.Red), new(Mesh.CreateBox(new Point(8, 0, 0), 2, 2, 2), Color.Blue) };
            // The boxes span x -1..9 and y -1..1: 50 pixels for 10 units is 5 per unit, giving
            // height 2 x 5 = 10.
            using var bitmap = new ElementScene(elements).ToBitmap(PartOfCube.TopFace, 50);
            Assert.Equal(50, bitmap.Width);
            Assert.Equal(10, bitmap.Height);
            // The middle row starts on the red box, ends on the blue one and crosses the empty gap
            // x 1..7.
            var row = Enumerable.Range(0, bitmap.Width).Select(x => bitmap.GetPixel(x, bitmap.Height / 2).ToArgb()).ToList();
            Assert.Equal(Color.Red.ToArgb(), row.First());
            Assert.Equal(Color.Blue.ToArgb(), row.Last());
            Assert.Contains(Color.Transparent.ToArgb(), row);
        }
    }

    public class VectorRuleTests
    {
        [Fact]
        public void DirectionRangeContainsBothSensesAndTurnsCounterClockwise()
        {
            // Range from +X to +Y: a quarter turn whose middle is the unit diagonal.
            var range = new DirectionRange2D(new Vector(1, 0, 0), new Vector(0, 1, 0));
            Assert.Equal(Math.PI / 2, range.Angle, 9);
            Assert.True(range.Middle.ToleranceEquals(new Vector(1, 1, 0).GetUnitized()));
            // (-1, -1.1) points into the opposite quadrant: DoesContain accepts it through the
            // reversed sense, DoesContainOneSided does not.
            Assert.True(range.DoesContain(new Vector(-1, -1.1, 0)));
            Assert.False(range.DoesContainOneSided(new Vector(-1, -1.1, 0)));
            // (1, -0.2) lies just clockwise of +X, and its reverse (-1, 0.2) is outside the
            // quarter too.
            Assert.False(range.DoesContain(new Vector(1, -0.2, 0)));
            // The range's start is its clockwise bound and its end the counter-clockwise one.
            var (clockwise, counterClockwise) = range.GetBoundingDirections();
            Assert.True(clockwise.ToleranceEquals(new Vector(1, 0, 0)));
            Assert.True(counterClockwise.ToleranceEquals(new Vector(0, 1, 0)));
            // Opposite vectors span a half turn whose middle is the first turned a quarter counter-clockwise.
            Assert.True(new DirectionRange2D(new Vector(1, 0, 0), new Vector(-1, 0, 0)).Middle.ToleranceEquals(new Vector(0, 1, 0)));
        }

        [Fact]
        public void RayRenderMeshPointsAlongItsDirection()
        {
            // Vertex 2 is the tip at start plus the unit direction: (1, 2, 3) + (1, 0, 0) = (2, 2,
            // 3).
            var tip = new Ray(new Point(1, 2, 3), new Vector(1, 0, 0)).ToRenderMesh().Vertices[2];
            Assert.True(tip.ToleranceEquals((IComparableWithinTolerance)new Point(2, 2, 3)), tip.ToString());
            // The direction (0, 0, 2) gives a tip at height 1, so the render mesh uses one unit of
            // length whatever the direction's length.
            var up = new Ray(new Point(0, 0, 0), new Vector(0, 0, 2)).ToRenderMesh().Vertices[2];
            Assert.True(up.ToleranceEquals((IComparableWithinTolerance)new Point(0, 0, 1)), up.ToString());
        }

        [Fact]
        public void PipeRingLiesAtRadiusAroundTheLine()
        {
            // The line starts at the origin and has length 13, since 3² + 4² + 12² = 169.
            var line = new Line(new Point(0, 0, 0), new Point(3, 4, 12));
            var pipe = Mesh.CreatePipe(line, 0.5, 6);
            // The test takes vertices 1, 3, 5, 7, 9 and 11 as the six ring points around the
            // start.
            var ring = pipe.Vertices.Skip(1).Where((_, i) => i % 2 == 0).Take(6).ToList();
            // With the line starting at the origin, a point's position vector is its offset from
            // the axis start: length 0.5 and zero dot product with (3, 4, 12) place it on the 0.5
            // circle perpendicular to the line.
            Assert.All(ring, p => Assert.Equal(0.5, p.ToVector().GetLength(), 9));
            Assert.All(ring, p => Assert.Equal(0, Vector.CalculateDotProduct(p.ToVector(), line.Vector), 9));
            Assert.Equal(6, ring.Select(p => p.ToString()).Distinct().Count());
        }
    }

    public class GeometryJsonTests
    {
        [Fact]
        public void PolylineMeshAndRayRoundTrip()
        {
            var polyline = ClipperPathTests.Square(1.5, -2, 3);
            Assert.True(Polyline.FromJson(polyline.ToJson()).ToleranceEquals(polyline));
            var mesh = Mesh.CreateBox(new Point(1, 2, 3), 1, 2, 3);
            var meshBack = Mesh.FromJson(mesh.ToJson());
            Assert.True(meshBack.ToleranceEquals(mesh));
            // Indices are compared exactly, in addition to the tolerance check of the mesh.
            Assert.Equal(mesh.Indices, meshBack.Indices);
            var ray = new Ray(new Point(1, 2, 3), new Vector(0.5, -1, 2));
            // The direction is written as given, not unitized, and whole numbers keep a decimal
            // point, as in -1.0.
            Assert.Contains("\"Direction\":{\"X\":0.5,\"Y\":-1.0,\"Z\":2.0}", ray.ToJson());
            Assert.True(Ray.FromJson(ray.ToJson()).ToleranceEquals(ray));
        }
    }
}
