/*
 * Converts between the double-based geometry types and Clipper's integer types by scaling every
 * coordinate by 1e8. It also reads Clipper offset results back into polylines.
 * CreateClipperPolyTree sends points to Clipper and runs a miter offset into a PolyTree.
 * ConvertToFlattenedSet walks that tree depth first, and the Get…FromPolyTree methods keep outer
 * contours, holes or both from it. They close the surviving polylines and, except for the two
 * list-returning methods, require exactly one match. Points must lie on the world XY plane,
 * because Clipper works in 2D and Z is dropped on the way in and set to 0 on the way back.
 */
using System;
using System.Collections.Generic;
using ClipperLib;
using IntPoint = ClipperLib.IntPoint;
using System.Linq;
using NextDesignerGeometry.Geometry;

namespace NextDesignerGeometry.Converters
{
    static class ClipperConverter
    {
        #region ClipperToNextDesigner

        /// <summary>
        /// Each IntPoint becomes a Point with Z fixed at 0, and the output order matches the input
        /// order.
        /// </summary>
        public static List<Geometry.Point> ToNextDesignerPoints(this List<IntPoint> intPoints)
        {
            var points = new List<Geometry.Point>();

            foreach (var intPoint in intPoints)
            {
                points.Add(new Geometry.Point(intPoint.X.ToNextDesignerNumber(), intPoint.Y.ToNextDesignerNumber(), 0));
            }

            return points;
        }

        /// <summary>
        /// Consecutive duplicates are removed after scaling, so a contour that collapses to a
        /// single point returns false with a null polyline instead of producing a degenerate
        /// Polyline.
        /// </summary>
        public static bool TryConvertToNextDesignerPolyline(this List<IntPoint> intPoints, out Polyline polyline)
        {
            var points = Geometry.Point.RemoveOrderNeighbourDuplicates(intPoints.ToNextDesignerPoints());

            if (points.Count > 1)
            {
                polyline = new Polyline(points);
                return true;
            }

            polyline = null;
            return false;
        }

        /// <summary>
        /// Inverse of ToClipperNumber. For example, 150000000 becomes 1.5.
        /// </summary>
        public static double ToNextDesignerNumber(this long number)
        {
            return number * 1e-08;
        }

        #endregion


        #region NextDesignerToClipper

        /// <summary>
        /// Z is discarded. The AreOnPlane check against world XY is the only guard against silently
        /// flattening a 3D point.
        /// </summary>
        public static IntPoint ToClipper(this Geometry.Point point)
        {
            if (!Geometry.Point.AreOnPlane(new List<Geometry.Point>() { point }, Plane.CreateWorldXY()))
            {
                throw new ArgumentException("Cannot convert Point to Clipper's IntPoint if it's not on XY Plane");
            }

            return new IntPoint(point.X.ToClipperNumber(), point.Y.ToClipperNumber());
        }

        /// <summary>
        /// The whole list is checked before any point is converted, so one off-plane point rejects
        /// the list and no partial result is returned.
        /// </summary>
        public static List<IntPoint> ToClipper(this List<Geometry.Point> points)
        {
            if (!Geometry.Point.AreOnPlane(points, Plane.CreateWorldXY()))
            {
                throw new ArgumentException("Cannot convert Points to Clipper's IntPoints if it's not on XY Plane");
            }

            var intPoints = new List<IntPoint>();

            foreach (var point in points)
            {
                intPoints.Add(new IntPoint(point.X.ToClipperNumber(), point.Y.ToClipperNumber()));
            }

            return intPoints;
        }

        /// <summary>
        /// Scales by 1e8 and rounds to the nearest whole number, using Math.Round's default
        /// round-half-to-even. For example, 1.5 becomes 150000000 and 0.123456789 becomes 12345679,
        /// so precision beyond eight decimals is lost. The result stays a double until it is passed
        /// to IntPoint.
        /// </summary>
        public static double ToClipperNumber(this double number)
        {
            return Math.Round(number / 1e-08);
        }
        #endregion

        #region PolyTreeFlattener

        /// <summary>
        /// Pre-order depth-first traversal that yields the node itself before its descendants. When
        /// called on a PolyTree, the root comes first and usually has an empty Contour, which is
        /// why callers skip zero-length contours. The iterator is lazy and recurses once per
        /// nesting level.
        /// </summary>
        public static IEnumerable<PolyNode> ConvertToFlattenedSet(this PolyNode node)
        {
            yield return node;
            foreach (var child in node.Childs)
                foreach (var grandChild in ConvertToFlattenedSet(child))
                    yield return grandChild;
        }
        #endregion

        #region GeomUtils

        /// <summary>
        /// Any non-empty node that is a hole, or that fails conversion, throws immediately. The
        /// tree must then yield exactly one outer contour, which is closed and returned.
        /// </summary>
        public static Polyline GetOffsetFromPolyTreeForOpenPolyline(PolyTree tree)
        {
            var polylines = new List<Polyline>();

            foreach (var child in tree.ConvertToFlattenedSet())
            {
                if (child.Contour.Count == 0) continue;
                Polyline polyline;
                if (!child.IsHole && child.Contour.TryConvertToNextDesignerPolyline(out polyline))
                    polylines.Add(polyline);
                else
                {
                    throw new ArgumentException("Offset returns hole which is unexpected result");
                }
            }

            if (polylines.Count != 1) throw new ArgumentException("Unexpected Clipper result - it couldn't find any proper offset for given Polyline");

            var offset = polylines[0];
            offset.Close();
            return offset;
        }

        /// <summary>
        /// Holes and contours that fail conversion are silently ignored rather than rejected.
        /// Exactly one surviving outer contour is required, otherwise it throws.
        /// </summary>
        public static Polyline GetExternalOffsetFromPolyTreeForClosedPolyline(PolyTree tree)
        {
            var polylines = new List<Polyline>();

            foreach (var child in tree.ConvertToFlattenedSet())
            {

                Polyline polyline;
                if (child.Contour.Count != 0 && child.Contour.TryConvertToNextDesignerPolyline(out polyline) && !child.IsHole)
                    polylines.Add(polyline);
            }

            if (polylines.Count != 1) throw new ArgumentException("Unexpected Clipper result - it couldn't find any proper offset for given Polyline");

            var offset = polylines[0];
            offset.Close();

            return offset;
        }

        /// <summary>
        /// Keeps only hole contours, the inner side of the offset of a closed input, and requires
        /// exactly one.
        /// </summary>
        public static Polyline GetInternalOffsetFromPolyTreeForClosedPolyline(PolyTree tree)
        {
            var polylines = new List<Polyline>();

            foreach (var child in tree.ConvertToFlattenedSet())
            {

                if (child.Contour.Count == 0) continue;
                if (child.Contour.TryConvertToNextDesignerPolyline(out var polyline) && child.IsHole)
                    polylines.Add(polyline);
            }

            if (polylines.Count != 1) throw new ArgumentException("Unexpected Clipper result - it couldn't find any proper offset for given Polyline");

            var offset = polylines[0];
            offset.Close();

            return offset;
        }

        /// <summary>
        /// Unlike the singular variant, there is no count check: each convertible hole is closed
        /// and returned, and an empty list is a valid result.
        /// </summary>
        public static List<Polyline> GetInternalOffsetsFromPolyTreeForClosedPolyline(PolyTree tree)
        {
            var polylines = new List<Polyline>();

            foreach (var child in tree.ConvertToFlattenedSet())
            {

                if (child.Contour.Count == 0) continue;
                if (child.Contour.TryConvertToNextDesignerPolyline(out var polyline) && child.IsHole)
                {
                    polyline.Close();
                    polylines.Add(polyline);
                }
            }

            return polylines;
        }

        /// <summary>
        /// Splits convertible contours by IsHole into outer and inner results. Both lists must hold
        /// exactly one polyline, or the method throws before anything is closed.
        /// </summary>
        public static (Polyline externaloffset, Polyline internalOffset) GetOffsetsFromPolyTreeForClosedPolyline(PolyTree tree)
        {
            var externalPolylines = new List<Polyline>();
            var internalPolylines = new List<Polyline>();

            foreach (var child in tree.ConvertToFlattenedSet())
            {

                if (child.Contour.Count != 0 && child.Contour.TryConvertToNextDesignerPolyline(out var polyline))
                    if(!child.IsHole)
                        externalPolylines.Add(polyline);
                    else
                        internalPolylines.Add(polyline);
            }

            if (externalPolylines.Count != 1 || internalPolylines.Count != 1) throw new ArgumentException("Unexpected Clipper result - it couldn't find any proper offset for given Polyline");

            var externalOffset = externalPolylines[0];
            externalOffset.Close();

            var internalOffset = internalPolylines[0];
            internalOffset.Close();

            return (externalOffset, internalOffset);
        }

        /// <summary>
        /// Returns every convertible contour regardless of hole status. Only closed paths from
        /// Clipper, where IsOpen is false, get Close, so open offset results stay open.
        /// </summary>
        public static List<Polyline> GetPolylinesFromPolyTree(PolyTree tree)
        {
            var polylines = new List<Polyline>();

            foreach (var child in tree.ConvertToFlattenedSet())
            {
                if (child.Contour.Count <= 1) continue;
                if (!child.Contour.TryConvertToNextDesignerPolyline(out var polyline)) continue;

                if (!child.IsOpen)
                {
                    polyline.Close();
                }

                polylines.Add(polyline);
            }

            return polylines;
        }

        #endregion

        #region SpecialCases

        /// <summary>
        /// The distance is scaled the same way as coordinates, so 0.5 becomes 50000000. The
        /// property initializer MiterLimit replaces the miter limit of 2 given to the constructor.
        /// Points off the world XY plane throw in ToClipper before any offset runs.
        /// </summary>
        public static PolyTree CreateClipperPolyTree(List<Geometry.Point> points, double distance, EndType endType)
        {
            var distanceClipper = distance.ToClipperNumber();
            var clipperOffset = new ClipperOffset(2, 0.25) {MiterLimit = 2.00375E+07};
            clipperOffset.AddPath(points.ToClipper(),JoinType.jtMiter, endType);
            var polyTree = new PolyTree();

            clipperOffset.Execute(ref polyTree, distanceClipper);

            return polyTree;
        }
        #endregion
    }
}
