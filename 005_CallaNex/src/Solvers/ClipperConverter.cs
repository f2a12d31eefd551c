/*
 * Converts geometry between NextDesigner's double-precision points and Clipper's integer IntPoints
 * at a fixed scale of 1e8 units per model unit, and turns Clipper results back into polylines. The
 * Create methods convert XY-plane points and run either ClipperOffset or a Clipper boolean
 * operation, returning a PolyTree. The Get methods walk that tree depth-first, sort its contours
 * into outer boundaries and holes, and close them before returning them. Points off the world XY
 * plane are rejected with an ArgumentException before any Clipper call.
 */
using ClipperLib;
using NextDesignerGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CallaNex.Solvers
{
    static class ClipperConverter
    {
        /// <summary>
        /// Maps each IntPoint back to model units with ToNextDesignerNumber and places it at Z = 0,
        /// keeping order and duplicates.
        /// </summary>
        public static List<Point> ToNextDesignerPoints(this List<IntPoint> intPoints)
        {
            var result = new List<Point>();
            foreach (IntPoint point in intPoints)
                result.Add(new Point(point.X.ToNextDesignerNumber(), point.Y.ToNextDesignerNumber(), 0));
            return result;
        }

        public static bool TryConvertToNextDesignerPolyline(this List<IntPoint> intPoints,
            out Polyline polyline)
        {
            // Consecutive duplicates are removed first, so a contour that collapses to a single
            // distinct point fails; two distinct points are enough to succeed.
            var points = Point.RemoveOrderNeighbourDuplicates(intPoints.ToNextDesignerPoints());

            if (points.Count > 1)
            {
                polyline = new Polyline(points);
                return true;
            }
            polyline = null;
            return false;
        }
        /// <summary>
        /// Inverse of ToClipperNumber: 150000000 becomes 1.5.
        /// </summary>
        public static double ToNextDesignerNumber(this long number)
        {
            return number * 1E-8;
        }

        /// <summary>
        /// IntPoint carries no Z, so only points on the world XY plane are accepted; anything else
        /// throws.
        /// </summary>
        public static IntPoint ToClipper(this Point point)
        {
            if (!Point.AreOnPlane(new List<Point> { point }, Plane.CreateWorldXY()))
                throw new ArgumentException("Cannot convert Point to Clipper's IntPoint if it's not on XY Plane");

            return new IntPoint(ToClipperNumber(point.X), ToClipperNumber(point.Y));
        }

        /// <summary>
        /// The whole list is checked against the XY plane once, so a single off-plane point makes
        /// the entire call throw.
        /// </summary>
        public static List<IntPoint> ToClipper(this List<Point> points)
        {
            if (!Point.AreOnPlane(points, Plane.CreateWorldXY()))
                throw new ArgumentException("Cannot convert Points to Clipper's IntPoints if it's not on XY Plane");

            var result = new List<IntPoint>();
            foreach (var point in points)
                result.Add(new IntPoint(ToClipperNumber(point.X), ToClipperNumber(point.Y)));
            return result;
        }

        /// <summary>
        /// Scales to Clipper's integer grid and rounds with Math.Round's default, which sends
        /// midpoints to even: 1.5 becomes 150000000, and 2.3000000004 becomes 230000000. The result
        /// stays a double until it is passed to IntPoint.
        /// </summary>
        public static double ToClipperNumber(this double number)
        {
            return Math.Round(number / 1e-8);
        }

        /// <summary>
        /// Depth-first pre-order walk that yields the node itself before each child's subtree, so
        /// callers also see nodes with empty contours and filter them out.
        /// </summary>
        public static IEnumerable<PolyNode> ConvertToFlattenedSet(this PolyNode node)
        {
            yield return node;
            foreach (var child in node.Childs)
                foreach (var subChild in ConvertToFlattenedSet(child))
                    yield return subChild;
        }

        /// <summary>
        /// Expects an offset of an open path. Any non-empty contour that is a hole, or that fails
        /// to convert, throws at once. After the walk, exactly one outer contour must remain, and
        /// it is returned closed.
        /// </summary>
        public static Polyline GetOffsetFromPolyTreeForOpenPolyline(PolyTree tree)
        {
            List<Polyline> results = new List<Polyline>();
            foreach (var child in tree.ConvertToFlattenedSet())
                if (child.Contour.Count > 0)
                {
                    if (!child.IsHole && TryConvertToNextDesignerPolyline(child.Contour, out Polyline polyline))
                    {
                        results.Add(polyline);
                    }
                    else
                    {
                        throw new ArgumentException("Offset returns hole which is unexpected result");
                    }
                }
            
            if(results.Count != 1)
            {
                throw new ArgumentException("Unexpected Clipper result - it couldn't find any proper offset for given Polyline");
            }
            var result = results[0];
            result.Close();
            return result;
        }
        /// <summary>
        /// Requires exactly one outer contour and one hole and returns them closed as (outer,
        /// hole). Contours that fail conversion are skipped silently and do not count toward either
        /// total.
        /// </summary>
        public static (Polyline positiveBoundary, Polyline negativeBoundary) GetOffsetsFromPolyTreeForClosedPolyline(PolyTree tree)
        {
            List<Polyline> results = new List<Polyline>();
            List<Polyline> holes = new List<Polyline>();
            foreach (var child in tree.ConvertToFlattenedSet())
                if (child.Contour.Count > 0)
                {
                    if (TryConvertToNextDesignerPolyline(child.Contour, out Polyline polyline))
                    {
                        if (!child.IsHole)
                        {
                            results.Add(polyline);
                        }
                        else
                        {
                            holes.Add(polyline);
                        }
                    }
                }

            if (results.Count != 1 || holes.Count != 1)
            {
                throw new ArgumentException("Unexpected Clipper result - it couldn't find any proper offset for given Polyline");
            }
            var result = results[0];
            result.Close();
            var holeResult = holes[0];
            holeResult.Close();

            return (result, holeResult);
        }
        /// <summary>
        /// Accepts any number of outers and holes, including none. Contours that fail conversion or
        /// have fewer than three points are dropped, and every contour that remains is closed.
        /// </summary>
        public static (List<Polyline> positiveBoundaries, List<Polyline> negativeBoundaries) GetUnsafeResultsFromPolyTreeForClosedPolyline(this PolyTree tree)
        {
            List<Polyline> results = new List<Polyline>();
            List<Polyline> holes = new List<Polyline>();
            foreach (var child in tree.ConvertToFlattenedSet())
                if (child.Contour.Count > 0)
                {
                    if (TryConvertToNextDesignerPolyline(child.Contour, out Polyline polyline))
                    {
                        if (!child.IsHole)
                        {
                            if (polyline.Points.Count >= 3)
                                results.Add(polyline);
                        }
                        else
                        {
                            if (polyline.Points.Count >= 3)
                                holes.Add(polyline);
                        }

                    }
                }
           
            for (var index = 0; index < results.Count; index++)
                results[index].Close();

            for (var index = 0; index < holes.Count; index++)
                holes[index].Close();

            return (results, holes);
        }

        /// <summary>
        /// Keeps both outers and holes. Open Clipper paths are returned as they are, while closed
        /// ones need at least three points after duplicate removal and are then closed.
        /// </summary>
        public static List<Polyline> GetSafePolylinesFromPolyTree(PolyTree tree)
        {
            List<Polyline> results = new List<Polyline>();
            foreach (var child in tree.ConvertToFlattenedSet())
                if (child.Contour.Count > 1)
                {
                    if (TryConvertToNextDesignerPolyline(child.Contour, out Polyline polyline))
                    {
                        if (!child.IsOpen)
                        {
                            if (polyline.Points.Count <= 2)
                                continue;//closed polyline with less than 3 points is nonsense
                            
                            polyline.Close();
                        }
                        results.Add(polyline);
                    }

                }
            return results;
        }
        /// <summary>
        /// The distance is scaled like the coordinates, so 0.5 becomes 50000000. The MiterLimit
        /// assignment overrides the first constructor argument; the second argument, 0.25, is the
        /// arc tolerance in scaled units.
        /// </summary>
        public static PolyTree CreateClipperPolyTree(List<Point> points, double distance, EndType endType, JoinType joinType = JoinType.jtMiter)
        {
            var intDistance = distance.ToClipperNumber();
            ClipperOffset offsetCalculator = new ClipperOffset(2.0, 0.25);
            offsetCalculator.MiterLimit = 2.00375E7;
            var convertedPoints = points.ToClipper();
            offsetCalculator.AddPath(convertedPoints, joinType, endType);
            var result = new PolyTree();
            offsetCalculator.Execute(ref result, intDistance);
            return result;
        }

        /// <summary>
        /// Runs the boolean operation with a as the closed subject and b as the closed clip, both
        /// under the non-zero fill rule.
        /// </summary>
        public static PolyTree CreateClipperRegionPolyTree(Polyline a, Polyline b, ClipType regionOperationType)
        {
            var clipper = new Clipper();
            clipper.AddPath(a.Points.ToClipper(), PolyType.ptSubject, true);
            clipper.AddPath(b.Points.ToClipper(), PolyType.ptClip, true);
            var target = new PolyTree();
            clipper.Execute(regionOperationType, target, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            return target;
        }

        /// <summary>
        /// Every polyline in a joins the subject set and every polyline in b joins the clip set, so
        /// the fill rule applies to each set as a whole.
        /// </summary>
        public static PolyTree CreateClipperRegionPolyTree(List<Polyline> a, List<Polyline> b, ClipType regionOperationType)
        {
            var clipper = new Clipper();
            foreach (var polyline in a)
                clipper.AddPath(polyline.Points.ToClipper(), PolyType.ptSubject, true);
            foreach (var polyline in b)
                clipper.AddPath(polyline.Points.ToClipper(), PolyType.ptClip, true);

            var target = new PolyTree();
            clipper.Execute(regionOperationType, target, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            return target;
        }
    }
}
