/*
 * Static extension helpers for planar polyline work: sampling rays inward from an outline,
 * chamfering corners, merging closed outlines by repeated pairwise union, cutting strips between
 * two lines, extending, shortening and splitting open polylines at a length, rotating an outline,
 * and Douglas-Peucker simplification. Most routines build on the geometry library's segment,
 * parameter and offset calls, and the split code uses Points.Count - 1 as the end parameter of a
 * polyline. GetSimplified and its private DouglasPeuckerReduction feed the union routine, and
 * SplitPolylineAtLength feeds the extend and shorten routines, which replace their ref arguments
 * instead of returning values. No state is shared, but several methods edit the Points lists of
 * polylines passed to them.
 */
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using CallaNex.Buildings.Kernel.Enums;
using NextDesignerGeometry.Geometry.Intersection;

namespace CallaNex.Buildings.Kernel.Extensions
{
    public static class Geometry
    {

        /// <summary>
        /// For each segment, picks the side that faces the 0.5 offset outline, then turns points
        /// every 2 units along the segment into rays cast toward that outline. Each ray starts one
        /// unit inside the gap and sampleLevel above it.
        /// </summary>
        public static List<NextDesignerGeometry.Geometry.Ray> GenerateSamplePoints(this NextDesignerGeometry.Geometry.Polyline polyline, double distance = 1, double sampleLevel = 1.5)
        {
            var raysList = new List<NextDesignerGeometry.Geometry.Ray>();
            // Every ray cast below targets this offset outline. The normal's direction is chosen
            // by testing it against this outline.
            Polyline innerCurveOffset = polyline.CreateExternalOffsetForClosed(0.5);
            foreach (var segment in polyline.GetSegments())
            {
                Point divStart = segment.GetPointAtParameter(0.5);
                // Turns the segment vector 90 degrees counterclockwise in XY: (x, y) becomes (-y,
                // x), so (1, 0, 0) gives (0, 1, 0).
                Vector v = new Vector(-1 * segment.Vector.Y, segment.Vector.X, 0);
                Point p3 = default;
                // If the unit normal hits the offset, v keeps its direction and is not unitized.
                // Otherwise the reversed direction is tried and, on a hit, adopted at unit length.
                // If neither hits, v stays as built.
                if (TryIntersect.RayLinesClosest(new Ray(divStart, v.GetUnitized()), innerCurveOffset.GetSegments(), ref p3))
                {
                }
                else
                {
                    if (TryIntersect.RayLinesClosest(new Ray(divStart, v.GetReversed().GetUnitized()), innerCurveOffset.GetSegments(), ref p3))
                    {
                        v = v.GetReversed().GetUnitized();
                    }
                }

                // Division points along the segment are turned into parameters on the whole
                // polyline, so they can be evaluated with polyline.GetPointAtParameter below.
                List<double> parameters = segment.DivideByStepLength(2).Select(pt =>
                {
                    return polyline.GetParameterAtClosestPoint(pt);
                }).ToList();

                polyline.Shatter(parameters);

                // The first division point is skipped.
                foreach (var parameter in parameters.Skip(1))
                {
                    Point P1 = polyline.GetPointAtParameter(parameter);
                    Point P2 = new Point(double.NaN, double.NaN, double.NaN);
                    // The cast runs along v reversed, opposite to the direction chosen above. P2
                    // starts as NaN so a result that was never set is filtered out by HasNan.
                    if (TryIntersect.RayLinesClosest(new Ray(P1, v.GetReversed()), innerCurveOffset.GetSegments(), ref P2))
                    {
                        if (!P2.HasNan())
                        {
                            Vector P1P2 = new Vector(P1, P2);

                            // The origin is P1 moved one unit toward P2 and lifted by sampleLevel
                            // on Z. The direction is the full P1-to-P2 vector, not unitized, so
                            // its length equals the gap to the offset.
                            raysList.Add(new Ray(P1 + P1P2.GetUnitized() + new Vector(0, 0, sampleLevel), P1P2));
                        }
                    }

                }
            }

            return raysList;
        }

        /// <summary>
        /// Walks consecutive segment pairs. Where the angle between their direction vectors is
        /// below angle, the shared vertex is replaced by two cut points; otherwise the vertex is
        /// kept. The first and last points are copied unchanged, so the corner where a closed
        /// polyline closes is not processed.
        /// </summary>
        public static Polyline ChamferCut(this Polyline poly, double angle, double offset, double propotion = 1)
        {
            List<Point> GetChamferPoints(Line line1, Line line2)
            {
                List<Point> outputList = new List<Point>();

                // The cut size scales offset by propotion: offset 2 and propotion 1.5 give L = 3.
                double L = offset * propotion;

                // pt1 lies at the shared vertex plus line1's unit direction times L / tan(theta),
                // where theta comes from Line.CalculateAngle. With theta of 45 degrees and L = 3,
                // that is 3 units.
                Point pt1 = line1.EndPoint +
                            line1.Vector.GetUnitized() * L / Math.Tan(Line.CalculateAngle(line1, line2));


                // Subtracting a vector divided by -sin adds it, so pt4 is line2's start plus
                // line2's unit vector times L / sin(theta). With theta of 90 degrees and L = 3,
                // that is 3 units along line2.
                Point pt4 = line2.StartPoint - line2.Vector.GetUnitized() * L / -Math.Sin(Line.CalculateAngle(line1, line2));

                outputList.Add(pt1);
                outputList.Add(pt4);

                return outputList;
            }

            List<Line> lines = poly.GetSegments();
            List<Point> points = new List<Point> { poly.Points.First() };
            // Pair (i, i + 1) covers interior vertex i + 1 once each. The list is seeded with the
            // first point so the output keeps the input order.
            for (int i = 0; i < lines.Count - 1; i++)
            {
                // Compares the angle between consecutive direction vectors with the angle
                // argument, so both must use the units CalculateAngle returns.
                if (Vector.CalculateAngle(lines[i].Vector, lines[i + 1].Vector) < angle)
                {
                    points.AddRange(GetChamferPoints(lines[i], lines[i + 1]));
                }
                else
                { points.Add(lines[i].EndPoint); }


            }

            points.Add(poly.Points.Last());
            return new Polyline(points);
        }

        /// <summary>
        /// Folds the list into one outline. The simplified first polyline is the running subject;
        /// each later polyline is simplified and unioned with it. The first region of each result,
        /// simplified again, becomes the new subject. The return always holds exactly one polyline,
        /// and an empty list throws from First.
        /// </summary>
        public static List<Polyline> CreateBoolUnionFromPolylines(this List<Polyline> polylines)
        {
            // Tolerance 0.01 is used for every simplification in this method.
            Polyline subject = GetSimplified(polylines.First(), 0.01);
            for (int i = 1; i < polylines.Count; i++)
            {
                GetSimplified(polylines[i].CreateExternalOffsetForClosed(0.1), 0.01);
                List<Polyline> polyList = new List<Polyline>();
                var simplifiedPoly = GetSimplified(polylines[i], 0.01);

                // If a union throws, the subject is inflated by 0.1 and simplified, and the union
                // is retried. If the retry also throws, the method throws, carrying the first
                // exception's message.
                try
                {
                    polyList.AddRange(Polyline.CalculateRegionsUnion(subject, simplifiedPoly));

                }
                catch (Exception e)
                {
                    var offsetPoly = subject.CreateExternalOffsetForClosed(0.1);
                    offsetPoly.CreateOffsetsForClosed(0.1);
                    subject = GetSimplified(offsetPoly, 0.01);

                    try
                    {
                        polyList.AddRange(Polyline.CalculateRegionsUnion(subject, simplifiedPoly));
                    }
                    catch (Exception retryException)
                    {
                        var message = e.Message;
                        // The retry's exception becomes the InnerException, so both failures stay
                        // reachable.
                        throw new Exception(e.Message, retryException);
                    }
                }

                // Only the first union region is carried forward. If the union returns no regions,
                // First throws here.
                subject = GetSimplified(polyList.First(), 0.01);
            }

            return new List<Polyline>() { subject };
        }

        /// <summary>
        /// Divides line1 by divisionLength and projects each division point onto line2 with
        /// GetClosestPoint. Consecutive pairs are joined into closed four-point strips between the
        /// two lines. With five division points (0..4), the loop makes strips 0-1, 1-2 and 2-3, and
        /// the final block builds the strip from point 3 to line1's end.
        /// </summary>
        public static List<Polyline> CreateFlatStrips(Line line1, Line line2, double divisionLength)
        {
            List<Polyline> outputList = new List<Polyline>();

            List<Point> points1 = line1.DivideByStepLength(divisionLength);
            List<Point> points2 = points1.Select(pt =>
            {
                return line2.GetClosestPoint(pt);
            }).ToList();


            for (int i = 0; i < points1.Count - 2; i++)
            {
                List<Point> stripPoints = new List<Point>();
                stripPoints.AddRange(new List<Point> { points1[i], points2[i], points2[i + 1], points1[i + 1] });

                Polyline resultPoly = new Polyline(Point.RemoveOrderNeighbourDuplicates(stripPoints));

                resultPoly.Close();
                outputList.Add(resultPoly);
            }
            // Guards the Count - 2 index: with zero or one division point, no final strip is made.
            if (points1.Count > 1)
            {
                Polyline resultPoly = new Polyline(Point.RemoveOrderNeighbourDuplicates(new List<Point> { points1[points1.Count - 2], points2[points2.Count - 2],
                     line2.GetClosestPoint(line1.EndPoint), line1.EndPoint }));

                resultPoly.Close();
                outputList.Add(resultPoly);
            }

            return outputList;
        }

        /// <summary>
        /// Chains lines by taking the first line's start and every line's end. A line's own start
        /// point is not used, so gaps between lines are not bridged. An empty list throws from
        /// First.
        /// </summary>
        public static Polyline CreatePolylineFromLines(List<Line> lines)
        {
            List<Point> points = new List<Point>();
            points.Add(lines.First().StartPoint);
            foreach (var item in lines)
            {
                points.Add(item.EndPoint);
            }
            return new Polyline(points);
        }

        /// <summary>
        /// Moves the first extension units of guide onto the end of subject. SplitPolylineAtLength
        /// throws for an extension below 0 or beyond guide's length, and a split with both halves
        /// null throws here. With both halves present, the left half minus its first point is
        /// appended to subject, and guide is replaced by the right half when modifyBoth is set.
        /// </summary>
        public static void ExtendPolylineAlongGuide(ref Polyline subject, ref Polyline guide, double extension, bool modifyBoth = true)
        {
            var split = SplitPolylineAtLength(guide, extension);

            if (split.Item1 != null && split.Item2 != null)
            {

                // Dropping index 0 keeps the joint vertex from appearing twice. This edits the
                // split result, not guide.
                split.Item1.Points.RemoveAt(0);
                // subject's own Points list is extended, so the caller's object changes even
                // though subject is not reassigned here.
                subject.Points.AddRange(split.Item1.Points);

                if (modifyBoth)
                {
                    guide = new Polyline(split.Item2.Points);
                }



            }
            if (split.Item1 == null && split.Item2 != null)
            {
                return;
            }
            // With only a left half, subject becomes a new polyline made of its points plus
            // guide's points after the first. guide's Points lose their first entry in place.
            if (split.Item1 != null && split.Item2 == null)
            {
                List<Point> newSubject = new List<Point>();
                newSubject.AddRange(subject.Points);
                guide.Points.RemoveAt(0);
                newSubject.AddRange(guide.Points);

                if (newSubject.Count > 1)
                {
                    subject = new Polyline(newSubject);
                }

            }
            if (split.Item1 == null && split.Item2 == null)
            {
                throw new ArgumentException("Error - ExtentPoylineAlongPolyline");
            }



        }

        /// <summary>
        /// Projects the outline onto world XY, extrudes it by heigthVector into walls, and
        /// triangulates the projection for bottom and top caps. Everything is shifted by
        /// offsetVector, from the projected last point to the original first point. For a closed
        /// horizontal outline at z = 5, that shift is (0, 0, 5). If triangulation throws, only the
        /// walls are joined.
        /// </summary>
        public static Mesh ExtrudePolylineAndCap(this Polyline poly, Vector heigthVector)
        {
            Polyline projectedP1 = new Polyline(Point.CreateProjection(poly.Points, Plane.CreateWorldXY()));
            Vector offsetVector = new Vector(projectedP1.Points.Last(), poly.Points.First());

            var wall = Mesh.ExtrudePolyline(projectedP1, heigthVector) + offsetVector;

            // The projected copy's Points are reversed and reversed back around the bottom cap, so
            // its original order is restored only if the first triangulation succeeds.
            projectedP1.Points.Reverse();
            Mesh capBottom = null;
            Mesh capTop = null;

            try
            {
                // The bottom cap is triangulated from the reversed points and the top cap from the
                // restored order, so the two caps get opposite winding.
                capBottom = projectedP1.TriangulateUsingEarClipping(false) + offsetVector;
                projectedP1.Points.Reverse();
                // The top cap is moved by heigthVector on top of the shared offset.
                capTop = projectedP1.TriangulateUsingEarClipping(false) + (heigthVector + offsetVector);
            }
            catch
            {
                projectedP1.ToJson();
            }

            if (capBottom != null)
            {
                return Mesh.JoinMeshes(new List<Mesh>() { wall, capBottom, capTop });
            }
            else
            {
                return Mesh.JoinMeshes(new List<Mesh>() { wall });
            }



        }

        /// <summary>
        /// Applies ReorderClipperPolyline twice: first keyed to the axis's first point, then to its
        /// last. For an empty axis, FirstOrDefault and LastOrDefault pass a default point.
        /// </summary>
        public static Polyline FixPoylineOrder(this Polyline poly, Polyline segmentAxis)
        {
            Polyline newPoly = ReorderClipperPolyline(ReorderClipperPolyline(poly, segmentAxis.Points.FirstOrDefault()), segmentAxis.Points.LastOrDefault());
            return newPoly;
        }

        /// <summary>
        /// Pairs each segment with the next, giving Count - 1 corners for Count segments. For a
        /// closed polyline, the corner where the last segment meets the first is not included.
        /// </summary>
        public static List<(Line, Line)> GetCorners(Polyline poly)
        {
            List<(Line, Line)> output = new List<(Line, Line)>();

            var lines = poly.GetSegments();
            for (int i = 1; i <= lines.Count - 1; i++)
            {
                output.Add((lines[i - 1], lines[i]));
            }


            return output;
        }

        /// <summary>
        /// Tests each segment against line in XY and records each hit with its parameter on poly.
        /// Results stay in segment order, unlike the polyline overload, which sorts them.
        /// </summary>
        public static List<(double, Point)> GetIntersectionPoints(this Polyline poly, Line line)
        {
            var result = new List<(double, Point)>();
            var lines = poly.GetSegments();


            foreach (var seg in lines)
            {
                if (Line.DoIntersectOnXY(seg, line))
                {
                    Point ptInt = Line.GetIntersectionOnXY(seg, line);
                    result.Add((poly.GetParameterAtClosestPoint(ptInt), Line.GetIntersectionOnXY(seg, line)));
                }
            }

            return result;
        }

        /// <summary>
        /// Compares every segment of poly with every segment of polyline, so the work grows with
        /// the product of their segment counts. Hits are sorted by their parameter along poly.
        /// </summary>
        public static List<(double, Point)> GetIntersectionPoints(this Polyline poly, Polyline polyline)
        {
            List<(double, Point)> intersectionPoints = new List<(double, Point)>();
            var lines = poly.GetSegments();
            foreach (var segment1 in lines)
            {
                foreach (var segment2 in polyline.GetSegments())
                {
                    if (Line.DoIntersectOnXY(segment1, segment2))
                    {
                        Point ptInt = Line.GetIntersectionOnXY(segment1, segment2);
                        intersectionPoints.Add((poly.GetParameterAtClosestPoint(ptInt), Line.GetIntersectionOnXY(segment1, segment2)));
                    }
                }
            }

            return intersectionPoints.OrderBy(x => x.Item1).ToList();
        }

        /// <summary>
        /// Returns the XY hit nearest line.StartPoint. With no hit, First throws
        /// InvalidOperationException.
        /// </summary>
        public static (double, Point) GetIntersectionPointClosestToSource(this Polyline poly, Line line)
        {
            TryIntersect.PolylineLine(poly, line, out List<CurveIntersectionRecord> records);
            var count = records.Count;

            var result = poly.GetIntersectionPoints(line).OrderBy(x => x.Item2.GetDistanceTo(line.StartPoint)).First();
            return result;

        }

        /// <summary>
        /// Cuts the outline at p1, the smallest-X vertex (highest Y on ties), and p3, the largest-X
        /// vertex (lowest Y on ties), and takes the subsegments p1-to-p3 and p3-to-p1. The winding
        /// check decides which of the two is returned as lower.
        /// </summary>
        public static (Polyline lower, Polyline upper) GetLowerAndUpperHull(this Polyline polyline)
        {
            List<Point> points = polyline.Points.OrderBy(point => point.X).ThenByDescending(point => point.Y).ToList();

            Point p1 = points.First();
            Point p3 = points.Last();


            double parameterAtPoint1 = polyline.GetParameterAtClosestPoint(p1);
            double parameterAtPoint3 = polyline.GetParameterAtClosestPoint(p3);


            Polyline lowerEdge = polyline.GetSubsegmentBetweenParameters(parameterAtPoint1, parameterAtPoint3);

            Polyline upperEdge = polyline.GetSubsegmentBetweenParameters(parameterAtPoint3, parameterAtPoint1);

            if (polyline.IsCounterClockwiseFromTop())
            {
                return (lowerEdge, upperEdge);
            }
            else
            {

                return (upperEdge, lowerEdge);
            }

        }

        /// <summary>
        /// Uses world XY as the reference plane.
        /// </summary>
        public static PlaneQuadrant GetPlaneQuadrant(Vector Vector)
        {
            return GetPlaneQuadrant(Vector, Plane.CreateWorldXY());
        }

        public static PlaneQuadrant GetPlaneQuadrant(Vector Vector, Plane plane)
        {
            var yAngle = Vector.CalculateAngle(Vector, plane.YAxis);
            var xAngle = Vector.CalculateAngle(Vector, plane.XAxis);


            if (xAngle <= Math.PI / 2 && yAngle < Math.PI / 2)
            {
                return PlaneQuadrant.I;
            }
            if (xAngle <= Math.PI / 2 && yAngle > Math.PI / 2)
            {
                return PlaneQuadrant.II;
            }
            if (xAngle >= Math.PI / 2 && yAngle > Math.PI / 2)
            {
                return PlaneQuadrant.III;
            }
            if (xAngle >= Math.PI / 2 && yAngle < Math.PI / 2)
            {
                return PlaneQuadrant.IV;
            }
            else { return PlaneQuadrant.error; }
        }

        /// <summary>
        /// Rotates every vertex about a vertical axis through the start of the longest segment by
        /// the angle between orientation and (0, 1, 0). The sign comes from the quadrant. A
        /// zero-length orientation, or one equal to (0, 1, 0) within tolerance, returns the input
        /// itself.
        /// </summary>
        public static Polyline GetOutlineOrientedToXY(this Polyline poly, Vector orientation)
        {
            List<Point> listToReturn = new List<Point>();
            // OrderBy then Last picks the longest segment, or the last of equal-length ties. Its
            // start is the pivot.
            Line edgeLine = poly.GetSegments().OrderBy(x => x.GetLength()).Last();


            Vector xVector = new Vector(0, 1, 0);


            if (orientation.IsZeroLength())
            {
                return poly;
            }
            else
            {
                if (!orientation.GetUnitized().ToleranceEquals(xVector))
                {
                    double angle = Vector.CalculateAngle(orientation, xVector);
                    // CalculateAngle is unsigned, so the turn direction comes from the quadrant.
                    // In quadrants III and IV the sign is flipped.
                    if (GetPlaneQuadrant(orientation, Plane.CreateWorldXY()) == PlaneQuadrant.III ||
                        GetPlaneQuadrant(orientation, Plane.CreateWorldXY()) == PlaneQuadrant.IV)
                    {
                        angle *= -1;
                    }


                    Ray ray = new Ray(edgeLine.StartPoint, new Vector(0, 0, 1));
                    foreach (var pt in poly.Points)
                    {
                        listToReturn.Add(pt.GetRotated(ray, angle));
                    }

                    var p = new Polyline(listToReturn);
                    try
                    {
                        // Rotation keeps area, so the area difference is compared with 0.5. The
                        // throw is caught within this method, and p is returned either way.
                        if (Math.Abs(p.CalculateArea() - poly.CalculateArea()) > 0.5)
                        {
                            throw new Exception("wrong bbox rotation");
                        }
                    }
                    catch (Exception e)
                    {
                        var str = e.ToString();
                        poly.ToJson();
                    }

                    return p;
                }
                else
                {
                    return poly;
                }
            }
        }

        /// <summary>
        /// Counts an end-to-start joint in either order, compared with ToleranceEquals. With
        /// sameDirection false, start-to-start and end-to-end joints also count. A closed input
        /// throws ArgumentException.
        /// </summary>
        public static bool IsConnectedTo(this Polyline poly, Polyline other, bool sameDirection = true)
        {
            if (poly.IsClosed() || other.IsClosed())
            {
                throw new ArgumentException("Cannot check if Polylines are connected if any of them is closed.");
            }

            if (poly.Points.First().ToleranceEquals(other.Points.Last()))
            {
                return true;
            }
            if (poly.Points.Last().ToleranceEquals(other.Points.First()))
            {
                return true;
            }
            if (!sameDirection)
            {
                if (poly.Points.First().ToleranceEquals(other.Points.First()))
                {
                    return true;
                }
                if (poly.Points.Last().ToleranceEquals(other.Points.Last()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The normal is the line's direction turned 90 degrees about a vertical axis through its
        /// start. A positive distance shifts the line to that side, and a negative distance to the
        /// other.
        /// </summary>
        public static Line OffsetLine(this Line line, double distance)
        {
            var angle = 90.0;
            Vector normal = line.GetRotated(new Ray(line.StartPoint, Vector.CreateZUnit()), Numeric.ToRadians(angle)).Vector.GetUnitized();

            return new Line(line.StartPoint + normal * distance, line.EndPoint + normal * distance);
        }

        /// <summary>
        /// Builds a closed rectangle 2 × distance wide, centred on the line. The outline runs out
        /// along the +distance side and back along the -distance side.
        /// </summary>
        public static Polyline OffsetLineToRectangle(this Line line, double distance)
        {
            var angle = 90.0;
            Vector normal = line.GetRotated(new Ray(line.StartPoint, Vector.CreateZUnit()), Numeric.ToRadians(angle)).Vector.GetUnitized();
            Line l = new Line(line.StartPoint + normal * distance, line.EndPoint + normal * distance);
            Line l2 = new Line(line.StartPoint + normal.GetReversed() * distance, line.EndPoint + normal.GetReversed() * distance);

            Polyline extrusion = new Polyline(new List<Point>() { l.StartPoint, l.EndPoint, l2.EndPoint, l2.StartPoint });
            extrusion.Close();
            return extrusion;
        }

        /// <summary>
        /// Builds a polyline through the XY intersections of each line with the next, treated as
        /// infinite lines. It is framed by the first line's start and the last line's end, each
        /// moved 0.01 in Y. Distinct removes repeated points before the polyline is built.
        /// </summary>
        public static Polyline PolylineFormLinesIntersect(this List<Line> lines)
        {
            List<Point> pts = new List<Point>();

            pts.Add(lines.First().StartPoint + new Vector(0, 0.01, 0));

            for (int i = 0; i < lines.Count - 1; i++)
            {
                var p = Line.GetIntersectionForInfiniteLengthOnXY(lines[i], lines[i + 1]);

                pts.Add(p);
            }
            pts.Add(lines.Last().EndPoint + new Vector(0, 0.01, 0));

            return new Polyline(pts.Distinct().ToList());
        }

        /// <summary>
        /// Works on clones, appends poly2's points after poly1's and closes the result. With
        /// sameDircetion true, poly2 is reversed first, so A→B joined with C→D gives A, B, D, C.
        /// </summary>
        public static Polyline PolylinesJoinEnds(Polyline poly1, Polyline poly2, bool sameDircetion = true)
        {
            Polyline newPoly = poly1.Clone();
            Polyline poly = poly2.Clone();

            if (sameDircetion)
            {
                poly.Points.Reverse();
            }

            newPoly.Points.AddRange(poly.Points);
            newPoly.Close();
            return newPoly;


        }

        /// <summary>
        /// Recursive Douglas-Peucker. It finds the interior point farthest from the first-to-last
        /// chord; above eps, it splits there and recurses on both halves, otherwise it keeps only
        /// the two ends. Lists of three or fewer points come back unchanged.
        /// </summary>
        private static List<Point> PolylineReduction(List<Point> points, double eps)
        {
            double dmax = -1;
            int index = -1;

            Line line = null;

            if (points.Count > 3)
            {
                line = new Line(points[0], points[points.Count() - 1]);
                for (int i = 1; i < points.Count - 1; i++)
                {
                    double currentDist = line.GetDistanceTo(points[i]);

                    if (currentDist > dmax)
                    {
                        dmax = currentDist;
                        index = i;
                    }
                }

                List<Point> resultList = new List<Point>();

                if (dmax > eps)
                {
                    List<Point> r1 = points.GetRange(0, index + 1);
                    // Both ranges include the split index: six points split at 2 give indices 0..2
                    // and 2..5. The repeated point is removed from the second result before
                    // joining.
                    List<Point> r2 = points.GetRange(index, points.Count - index);

                    var rec1 = PolylineReduction(r1, eps);
                    var rec2 = PolylineReduction(r2, eps);

                    rec2.RemoveAt(0);

                    resultList.AddRange(rec1);
                    resultList.AddRange(rec2);
                }
                else
                {
                    resultList = new List<Point>() { points[0], points[points.Count - 1] };
                }

                return resultList;
            }

            return points;

        }

        /// <summary>
        /// Returns a new list in which each polyline is simplified with the default 0.01 tolerance
        /// and then offset by offsetAmount.
        /// </summary>
        public static List<Polyline> PolylinesPrepareToUnion(this List<Polyline> polylines, double offsetAmount = 0.1)
        {
            List<Polyline> newList = new List<Polyline>();
            foreach (var item in polylines)
            {
                newList.Add(item.GetSimplified().CreateExternalOffsetForClosed(offsetAmount));
            }

            return newList;
        }

        /// <summary>
        /// Keeps the first of each group of points that match within ToleranceEquals, checking each
        /// point against all kept points, so the order is preserved. A, B, A', C with A' near A
        /// gives A, B, C.
        /// </summary>
        public static List<Point> RemoveDuplicatesInTolerance(List<Point> points)
        {
            if (points.Count == 0)
            {
                return new List<Point>();
            }
            List<Point> newPoints = new List<Point>() { points[0] };

            for (int i = 1; i < points.Count; i++)
            {
                var dup = false;
                for (int j = 0; j < newPoints.Count; j++)
                {
                    if (points[i].ToleranceEquals(newPoints[j]))
                    {
                        dup = true;
                    }
                }
                if (!dup)
                {
                    {
                        newPoints.Add(points[i]);
                    }
                }
            }

            return newPoints;
        }

        /// <summary>
        /// If the last segment lies within 0.01 of the point, the vertex order is rotated so that
        /// segment comes first, and the result is closed again; otherwise poly is returned
        /// unchanged. For P0..P4 with P4 at P0, the new list is P3, P0, P1, P2 before Close.
        /// </summary>
        public static Polyline ReorderClipperPolyline(Polyline poly, Point initialStartCLosesPoint)
        {
            var closestPoint = poly.GetSegments().Last().GetDistanceTo(initialStartCLosesPoint);
            if (closestPoint < 0.01)
            {
                List<Point> pts = poly.Points;
                List<Point> newPoints = new List<Point>() { pts[pts.Count - 2] };
                newPoints.AddRange(pts.GetRange(0, pts.Count - 2));
                var poly2 = new Polyline(newPoints);
                poly2.Close();
                return poly2;
            }
            else
            {
                return poly;
            }

        }

        /// <summary>
        /// Drops the closing point of a closed input, reduces the rest with PolylineReduction, and
        /// closes the result again if the input was closed.
        /// </summary>
        public static Polyline SimplifyPolyline_old(this Polyline poly, double eps = 0.01)
        {
            Polyline p = new Polyline(poly.Points);

            if (poly.IsClosed())
            {
                p = new Polyline(poly.Points.GetRange(0, poly.Points.Count - 1));
            }

            List<Point> resultList = new List<Point>();
            try
            {
                resultList = PolylineReduction(p.Points, eps);
            }
            catch (Exception e)
            {
                var data = e.Data;
                var message = e.Message;
            }




            Polyline newPoly = new Polyline(resultList);

            if (poly.IsClosed() && !newPoly.IsClosed())
            {
                newPoly.Close();
            }

            return newPoly;
        }

        /// <summary>
        /// Douglas-Peucker simplification that keeps closure. A closed outline is reduced once
        /// without its closing point, then rotated and reduced again, so its original start vertex
        /// is tested as an interior point. If fewer than three points remain, the unchanged input
        /// is returned.
        /// </summary>
        public static Polyline GetSimplified(this Polyline polyline, double tolerance = 0.01)
        {
            List<Point> points = new List<Point>(polyline.Points);
            bool isClosed = polyline.IsClosed();
            if (isClosed)
            {
                points.RemoveAt(points.Count - 1);
            }
            points = DouglasPeuckerReduction(points, tolerance);

            Polyline simplifiedPolyline = new Polyline(points);
            if (isClosed)
            {
                List<Point> newList = new List<Point>();

                // Points A, B, C, D, E give a second-pass input of C, D, E, A, B. Both passes keep
                // their ends, so A is the only vertex the first pass could not drop.
                for (int i = 2; i < points.Count; i++)
                {
                    newList.Add(points[i]);
                }
                newList.Add(points[0]);
                newList.Add(points[1]);



                newList = DouglasPeuckerReduction(newList, tolerance);
                List<Point> workList = new List<Point>();
                // The last two points of the second pass are moved to the front, giving a rotation
                // of the same cycle.
                workList.Add(newList[newList.Count - 2]);
                workList.Add(newList[newList.Count - 1]);
                for (int i = 0; i < newList.Count - 2; i++)
                {
                    workList.Add(newList[i]);
                }
                simplifiedPolyline = new Polyline(workList);

                if (workList.Count < 3)
                {
                    return polyline;
                }

                simplifiedPolyline.Close();
            }
            return simplifiedPolyline;
        }

        /// <summary>
        /// Iterative Douglas-Peucker with a stack of index ranges. In each range, the interior
        /// point farthest from the chord is accepted if its distance exceeds the tolerance, and
        /// both sub-ranges are pushed. The ends are always kept, and filtering by the flags keeps
        /// the input order. An empty list throws on isAccepted[0].
        /// </summary>
        private static List<Point> DouglasPeuckerReduction(List<Point> vertices, double tolerance)
        {
            tolerance = Math.Abs(tolerance);
            bool[] isAccepted = new bool[vertices.Count];
            isAccepted[0] = true;
            isAccepted[vertices.Count - 1] = true;

            Stack<(int, int)> stack = new Stack<(int, int)>();
            stack.Push((0, vertices.Count - 1));

            while (stack.Count > 0)
            {
                var index = stack.Pop();
                if (index.Item2 != index.Item1 + 1)
                {
                    int m = -1;
                    double maxDev = 0;

                    Line line = new Line(vertices[index.Item1], vertices[index.Item2]);

                    for (int i = index.Item1 + 1; i < index.Item2; i++)
                    {
                        double d = line.GetDistanceTo(vertices[i]);
                        // The strict comparison leaves m at -1 when every interior point lies on
                        // the chord. maxDev then stays 0, and since tolerance is non-negative
                        // after Abs, the accept branch is skipped.
                        if (d > maxDev)
                        {
                            m = i;
                            maxDev = d;
                        }
                    }

                    if (maxDev > tolerance)
                    {
                        isAccepted[m] = true;
                        stack.Push((index.Item1, m));
                        stack.Push((m, index.Item2));
                    }
                }
            }

            return vertices.Where((pt, i) => isAccepted[i]).ToList();
        }



        /// <summary>
        /// Requires subject and guide to be connected end to start, or it throws. It splits a
        /// reversed copy of subject at ExtentionAmount, measured from subject's end. With
        /// ModifyBoth, a subject of length 10 shortened by 3 keeps its first 7 units, and the last
        /// 3 are prepended to guide, whose first point is removed.
        /// </summary>
        public static void ShortenPoylineAlongPolyline(ref Polyline subject, ref Polyline guide, double ExtentionAmount, bool ModifyBoth = true)
        {
            if (!subject.IsConnectedTo(guide, true))
            {
                throw new ArgumentException("Polylines are not connected");
            }
            Polyline subject2 = new Polyline(subject.Points);
            subject2.Points.Reverse();

            var split = SplitPolylineAtLength(subject2, ExtentionAmount);

            if (split.Item1 != null && split.Item2 != null)
            {
                var newPoints = new List<Point>();
                split.Item2.Points.Reverse();
                newPoints.AddRange(split.Item2.Points);
                subject = new Polyline(newPoints);

                if (ModifyBoth)
                {
                    var newPoints2 = new List<Point>();
                    split.Item1.Points.Reverse();
                    newPoints2.AddRange(split.Item1.Points);

                    guide.Points.RemoveAt(0);
                    newPoints2.AddRange(guide.Points);

                    guide = new Polyline(newPoints2);
                }


            }
            if (split.Item1 == null && split.Item2 != null)
            {
                return;
            }
            // With only a left half, all of subject is prepended to guide, whose first point is
            // removed in place, and subject itself is not reassigned.
            if (split.Item1 != null && split.Item2 == null)
            {
                List<Point> newPoints = new List<Point>();
                newPoints.AddRange(subject.Points);
                guide.Points.RemoveAt(0);
                newPoints.AddRange(guide.Points);
                guide = new Polyline(newPoints);
            }
            if (split.Item1 == null && split.Item2 == null)
            {
                throw new ArgumentException("Error - ExtentPoylineAlongPolyline");
            }



        }

        /// <summary>
        /// Lengths outside 0 to the total length throw ArgumentException. Otherwise the parameter
        /// at that length splits the polyline into a part from parameter 0 and a part up to
        /// Points.Count - 1.
        /// </summary>
        public static (Polyline, Polyline) SplitPolylineAtLength(this Polyline poly, double length)
        {
            double polyLength = poly.GetLength();

            if (length < 0.0 || polyLength < length)
            {
                throw new ArgumentException("Split length cannot be smaller than 0 nor larger than the length of the subject polyline.", nameof(length));
            }

            double parameterAtLength = poly.GetParameterAtLength(length);
            Polyline left = poly.GetSubsegmentBetweenParameters(0.0, parameterAtLength);
            Polyline right = poly.GetSubsegmentBetweenParameters(parameterAtLength, poly.Points.Count - 1);

            return (left, right);
        }

        /// <summary>
        /// Inflates both outlines by fixOffset and unions them. It succeeds only when the union is
        /// one region, which is offset by fixOffset and has its Item2 taken as the result. Any
        /// other region count sets union to null and returns false.
        /// </summary>
        public static bool TryGetSingleUnion(this Polyline poly, Polyline otherPoly, out Polyline union, double fixOffset = 0.01)
        {
            List<Polyline> newList = NextDesignerGeometry.Geometry.Polyline.CalculateRegionsUnion(poly.CreateExternalOffsetForClosed(fixOffset), otherPoly.CreateExternalOffsetForClosed(fixOffset));
            if (newList.Count == 1)
            {
                union = newList.Single().CreateOffsetsForClosed(fixOffset).Item2;
                return true;
            }
            else
            {
                union = null;
                return false;
            }
        }
    }
}
