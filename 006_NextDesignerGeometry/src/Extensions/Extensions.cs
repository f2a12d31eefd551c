/*
 * Extension helpers that bridge the numeric data types (Interval3D, GridMap2D, ValueMap2D,
 * Value2D) and the geometry types. They turn an axis-aligned interval into a renderable point,
 * line, rectangle mesh or box depending on how many axes it spans. Other helpers find its centre,
 * corners and offset planes on its faces or top corners, and expand a 2D grid into cell outlines,
 * horizontal grid lines or sample points. Corner naming follows one convention throughout:
 * Left/Right are X start/end, Front/Back are Y start/end, and Bottom/Top are Z start/end.
 */
using System;
using System.Collections.Generic;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Enums;
using System.Linq;
using NextDesignerGeometry.Enums;
using NextDesignerGeometry.Geometry;

namespace NextDesignerGeometry.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// The comparison is strict, so a difference exactly equal to Settings.Tolerance counts as
        /// unequal.
        /// </summary>
        public static bool ToleranceEquals(this double value, double otherValue)
        {
            if(Math.Abs(value - otherValue) < Settings.Tolerance) return true;
            return false;
        }

        public static IMeshRenderable ToMeshRenderable(this Interval3D interval)
        {
            var intervalType = interval.GetIntervalType();

            switch (intervalType)
            {
                // The Empty case returns only the start corner as a point, not a box; full boxes
                // go through the default branch.
                case IntervalType.Empty:
                    return new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.Start);
                // Degenerate intervals that span a single axis become a line from the start corner
                // to the end corner. On the two collapsed axes, start and end coincide.
                case IntervalType.LineX:
                case IntervalType.LineY:
                case IntervalType.LineZ:
                    var startPoint = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.Start);
                    var endPoint = new Geometry.Point(interval.IntervalX.End, interval.IntervalY.End, interval.IntervalZ.End);

                    return new Line(startPoint, endPoint);
                case IntervalType.RectangleXY:
                case IntervalType.RectangleYZ:
                case IntervalType.RectangleXZ:
                    var originPoint = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.Start);
                    Geometry.Point otherPoint1;
                    Geometry.Point otherPoint2;
                    Geometry.Point otherPoint3;

                    // The corner layout below makes RectangleXY span X and Y,
                    // RectangleYZ span Y and Z, and the default span X and Z.
                    switch (intervalType)
                    {
                        case IntervalType.RectangleXY:
                            otherPoint1 = new Geometry.Point(interval.IntervalX.End, interval.IntervalY.Start, interval.IntervalZ.Start);
                            otherPoint2 = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.End, interval.IntervalZ.Start);
                            otherPoint3 = new Geometry.Point(interval.IntervalX.End, interval.IntervalY.End, interval.IntervalZ.Start);
                            break;
                        case IntervalType.RectangleYZ:
                            otherPoint1 = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.End, interval.IntervalZ.Start);
                            otherPoint2 = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.End);
                            otherPoint3 = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.End, interval.IntervalZ.End);
                            break;
                        default:
                            otherPoint1 = new Geometry.Point(interval.IntervalX.End, interval.IntervalY.Start, interval.IntervalZ.Start);
                            otherPoint2 = new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.End);
                            otherPoint3 = new Geometry.Point(interval.IntervalX.End, interval.IntervalY.Start, interval.IntervalZ.End);
                            break;
                    }

                    // The indices form triangles (0,1,3) and (0,3,2), splitting the quad along the
                    // diagonal from the origin corner to the opposite corner otherPoint3.
                    return new Mesh(new List<Geometry.Point>() { originPoint, otherPoint1, otherPoint2, otherPoint3 },
                        new List<int>() { 0, 1, 3, 0, 3, 2 });
                // Any interval type not matched above becomes a box centred on the interval's
                // midpoint. Its lengths are passed in Z, Y, X order.
                default:
                    return Mesh.CreateBox(
                        new Geometry.Point(interval.IntervalX.GetAverage(), interval.IntervalY.GetAverage(),
                            interval.IntervalZ.GetAverage()), interval.IntervalZ.GetLength(),
                        interval.IntervalY.GetLength(), interval.IntervalX.GetLength());
            }
        }

        /// <summary>
        /// Midpoint on each axis. For X 0..4, Y 2..6 and Z 0..10, the result is (2, 4, 5).
        /// </summary>
        public static Geometry.Point GetCenter(this Interval3D interval)
        {
            var x = interval.IntervalX.GetAverage();
            var y = interval.IntervalY.GetAverage();
            var z = interval.IntervalZ.GetAverage();

            return new Geometry.Point(x, y, z);
        }

        /// <summary>
        /// Face cases push the plane outward from the face by offset. For example, with Z from 0 to
        /// 10 and offset 1, TopFace sits at z = 5 + 5 + 1 = 11. FrontFace lies on the Y-start side
        /// and LeftFace on the X-start side. Corner cases start at the top corner and move offset
        /// units directly away from the centre along the centre-to-corner direction. The axis
        /// vectors there are passed unnormalised. Any other PartOfCube value throws.
        /// </summary>
        public static Plane GetPlaneOn(this Interval3D interval, PartOfCube partOfCube, double offset)
        {
            var center = GetCenter(interval);

            switch (partOfCube)
            {
                case PartOfCube.TopFace:
                    var height = interval.IntervalZ.GetLength();
                    return new Plane(center + new Vector(0, 0, height / 2 + offset),
                        Vector.CreateXUnit(), Vector.CreateYUnit());
                case PartOfCube.FrontFace:
                    var length = interval.IntervalY.GetLength();
                    return new Plane(center + new Vector(0, -length / 2 - offset, 0),
                        Vector.CreateXUnit(), Vector.CreateZUnit());
                case PartOfCube.LeftFace:
                    var width = interval.IntervalX.GetLength();
                    // The first axis is reversed Y, so this plane's orientation differs from the
                    // other face planes built from positive unit vectors.
                    return new Plane(center + new Vector(-width / 2 - offset, 0, 0),
                        Vector.CreateYUnit().GetReversed(), Vector.CreateZUnit());
                case PartOfCube.TopLeftFrontCorner:
                    var topLeftFrontCorner = GetTopLeftFrontCorner(interval);
                    var topLeftFrontCornerToCenter = new Vector(topLeftFrontCorner, center);
                    return new Plane(topLeftFrontCorner - topLeftFrontCornerToCenter.GetUnitized() * offset,
                        new Vector(1, -1, 0), new Vector(1, 1, 1));
                case PartOfCube.TopRightFrontCorner:
                    var topRightFrontCorner = GetTopRightFrontCorner(interval);
                    var topRightFrontCornerToCenter = new Vector(topRightFrontCorner, center);
                    return new Plane(topRightFrontCorner - topRightFrontCornerToCenter.GetUnitized() * offset,
                        new Vector(1, 1, 0), new Vector(-1, 1, 1));
                case PartOfCube.TopRightBackCorner:
                    var topRightBackCorner = GetTopRightBackCorner(interval);
                    var topRightBackCornerToCenter = new Vector(topRightBackCorner, center);
                    return new Plane(topRightBackCorner - topRightBackCornerToCenter.GetUnitized() * offset,
                        new Vector(-1, 1, 0), new Vector(-1, -1, 1));
                case PartOfCube.TopLeftBackCorner:
                    var topLeftBackCorner = GetTopLeftBackCorner(interval);
                    var topLeftBackCornerToCenter = new Vector(topLeftBackCorner, center);
                    return new Plane(topLeftBackCorner - topLeftBackCornerToCenter.GetUnitized() * offset,
                        new Vector(-1, -1, 0), new Vector(1, -1, 1));
                default:
                    throw new ArgumentException(
                        "Not recognizable Facing type during getting Plane on face of an Interval3D");
            }
        }

        /// <summary>
        /// Rows run downward from the top-left corner and columns run rightward, producing rows ×
        /// columns closed five-point rings at Z = 0. For example, with the top-left corner at (0,
        /// 10) and cell size (2, 5), row 0 column 1 spans X 2..4 and Y 5..10.
        /// </summary>
        public static List<Polyline> ToPolylinesFromCells(this GridMap2D gridMap2D)
        {
            var topLeftCorner = gridMap2D.GetTopLeftCorner();

            var polylines = new List<Polyline>();
            for (var row = 0; row < gridMap2D.Grid2D.GetNumberOfRows(); row++)
            {
                var highY = topLeftCorner.y - row * gridMap2D.CellSize.y;
                var lowY = highY - gridMap2D.CellSize.y;
                for (var column = 0; column < gridMap2D.Grid2D.GetNumberOfColumns(); column++)
                {
                    var lowX = topLeftCorner.x + column * gridMap2D.CellSize.x;
                    var highX = lowX + gridMap2D.CellSize.x;

                    // The first point is repeated at the end, so the ring is explicitly closed and
                    // traversed low-left, low-right, high-right, high-left.
                    var points = new List<Geometry.Point>()
                    {
                        new Geometry.Point(lowX, lowY, 0),
                        new Geometry.Point(highX, lowY, 0),
                        new Geometry.Point(highX, highY, 0),
                        new Geometry.Point(lowX, highY, 0),
                        new Geometry.Point(lowX, lowY, 0)
                    };

                    polylines.Add(new Polyline(points));
                }
            }

            return polylines;
        }

        /// <summary>
        /// Produces rows + 1 lines, one for each row boundary, starting at the top edge and
        /// stepping down by the cell height. With top y 10, cell height 2 and 3 rows, the lines lie
        /// at y 10, 8, 6 and 4.
        /// </summary>
        public static List<Line> ToHorizontalLines(this GridMap2D gridMap2D)
        {
            var topLeftCorner = gridMap2D.GetTopLeftCorner();
            var startPoint = new Geometry.Point(topLeftCorner.x, topLeftCorner.y, 0);
            var endPoint = startPoint + new Vector(gridMap2D.GetWidth(), 0, 0);

            var lines = new List<Line>();
            var line = new Line(startPoint, endPoint);

            for (var i = 0; i < gridMap2D.Grid2D.GetNumberOfRows() + 1; i++)
            {
                lines.Add(line);
                // The line is shifted after it is added, so the first entry is the unshifted top
                // edge.
                line -= new Vector(0, gridMap2D.CellSize.y, 0);
            }

            return lines;
        }

        /// <summary>
        /// Each element's own bounding interval is computed first, then all are merged through
        /// Interval3D.Connect.
        /// </summary>
        public static Interval3D ToInterval3D(this List<IGeometryElement> geometryElements)
        {
            return Interval3D.Connect(geometryElements.Select(geometryElement => geometryElement.ToInterval3D()).ToList());
        }

        /// <summary>
        /// The sample value becomes Z, so a value map can be viewed as a height field.
        /// </summary>
        public static Geometry.Point ToPoint(this Value2D value2D)
        {
            return new Geometry.Point(value2D.Position.X, value2D.Position.Y, value2D.Value);
        }

        public static List<Geometry.Point> ToPoints(this ValueMap2D valueMap2D)
        {
            return valueMap2D.Values2D.Select(x => x.ToPoint()).ToList();
        }

        public static Plane GetCenterPlane(this GridMap2D gridMap2D)
        {
            var center = gridMap2D.GetCenter();
            return new Plane(new Geometry.Point(center.Item1, center.Item2, 0), Vector.CreateXUnit(),
                Vector.CreateYUnit());
        }

        /// <summary>
        /// The translation's X and Y move the position, and its Z is added to the value, which
        /// matches how ToPoint maps value to Z.
        /// </summary>
        public static Value2D GetMoved(this Value2D value2D, Vector translationVector)
        {
            return new Value2D((value2D.Position.X + translationVector.X, value2D.Position.Y + translationVector.Y),
                value2D.Value + translationVector.Z);
        }

        /// <summary>
        /// Builds a new map from moved copies and leaves the input map's values untouched.
        /// </summary>
        public static ValueMap2D GetMoved(this ValueMap2D valueMap2D, Vector translationVector)
        {
            var values = new List<Value2D>();
            foreach (var value2D in valueMap2D.Values2D)
            {
                values.Add(value2D.GetMoved(translationVector));
            }

            return new ValueMap2D(values);
        }

        /// <summary>
        /// The bounding box is projected to XY before the grid is built, so the Z extent plays no
        /// part in the grid.
        /// </summary>
        public static GridMap2D ToDumbGridMap2D(this IAxisBoundable axisBoundable, double cellLengthX, double cellLengthY)
        {
            var interval = axisBoundable.ToInterval3D().ToXY();
            return interval.ToDumbGridMap2D(cellLengthX, cellLengthY);
        }

        /// <summary>
        /// Returns one point per value in the grid's value map, with each value as the point's Z.
        /// </summary>
        public static List<Geometry.Point> CreateSamplePointsOnXYForBoundingBox(
            this IAxisBoundable axisBoundable, double cellLengthX, double cellLengthY)
        {
            var dumbGridMap2D = axisBoundable.ToDumbGridMap2D(cellLengthX, cellLengthY);

            return dumbGridMap2D.ToValueMap2D().ToPoints();
        }

        //Interval extensions
        public static Geometry.Point GetTopRightBackCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.End, interval.IntervalY.End, interval.IntervalZ.End);
        }

        public static Geometry.Point GetTopRightFrontCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.End, interval.IntervalY.Start, interval.IntervalZ.End);
        }

        public static Geometry.Point GetTopLeftBackCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.End, interval.IntervalZ.End);
        }

        public static Geometry.Point GetTopLeftFrontCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.End);
        }


        /// <summary>
        /// Bottom corners mirror the top ones, using Z start instead of Z end.
        /// </summary>
        public static Geometry.Point GetBottomRightBackCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.End, interval.IntervalY.End, interval.IntervalZ.Start);
        }

        public static Geometry.Point GetBottomRightFrontCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.End, interval.IntervalY.Start, interval.IntervalZ.Start);
        }

        public static Geometry.Point GetBottomLeftBackCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.End, interval.IntervalZ.Start);
        }

        public static Geometry.Point GetBottomLeftFrontCorner(this Interval3D interval)
        {
            return new Geometry.Point(interval.IntervalX.Start, interval.IntervalY.Start, interval.IntervalZ.Start);
        }
    }
}
