using NextDesignerGeometry.Geometry;
using NextDesignerGeometry.Interfaces;
using NextDesignerMathematics.Converters;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace NextDesignerGeometry.Wrappers
{
    /// <summary>
    /// Wrapper for polyline straight skeleton results.
    /// </summary>
    public class StraightSkeleton2DResult : IComparableWithinTolerance
    {
        /// <summary>
        /// Polylines that have been put into input
        /// </summary>
        public List<Polyline> InputOutlines { get; set; } = null;

        /// <summary>
        /// Polylines that have been used as a base for straight skeleton - after moving points op polyline to account for tolerance in higher complexity scenarios.
        /// </summary>
        public List<Polyline> OutlinesToSolve { get; set; } = null;

        /// <summary>
        /// List of lines that determine roof surfaces (top line of isosceles right triangle)
        /// </summary>
        public List<Line> TopLines { get; set; } = null;

        /// <summary>
        /// List of lines that split surfaces into two parts (these lines are exactly under center lines of isosceles right triangles)
        /// </summary>
        public List<Line> DiagonalLines { get; set; } = null;

        /// <summary>
        /// List of points that determine where DiagonalLines start or end.
        /// </summary>
        public List<Point> Nodes { get; set; } = null;

        /// <summary>
        /// Any other type, including null, compares as not equal.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if(another is StraightSkeleton2DResult anotherResult)
            {
                return ToleranceEquals(anotherResult);
            }
            return false;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        private bool ToleranceEquals(StraightSkeleton2DResult another)
        {
            // The comparisons pass lists that default to null, so results are comparable only as
            // far as the Polyline, Point and Line list comparisons handle null lists.
            if (!Polyline.ToleranceEquals(another.InputOutlines,this.InputOutlines))
            {
                return false;
            }
            if (!Polyline.ToleranceEquals(another.OutlinesToSolve, this.OutlinesToSolve))
            {
                return false;
            }
            // Lists are compared in their stored order, so the same nodes or lines in a different
            // order do not match.
            if (!Point.ToleranceEquals(another.Nodes, this.Nodes))
            {
                return false;
            }
            if (!Line.ToleranceEquals(another.TopLines, this.TopLines))
            {
                return false;
            }
            if(!Line.ToleranceEquals(another.DiagonalLines, this.DiagonalLines))
            {
                return false;
            }
            return true;
        }
    }
}
