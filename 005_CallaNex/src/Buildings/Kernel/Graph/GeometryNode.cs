/*
 * Wraps a single Point as a graph node; FlatOutlineGraph requires its node type to derive from
 * this class.
 */
using NextDesignerGeometry.Geometry;

namespace CallaNex.Buildings.Kernel.Graph
{
    public class GeometryNode
    {
        #region * Geometry

        public Point Point;
        #endregion

        #region * Constructor

        public GeometryNode(Point point)
        {
            this.Point = point;
        }

        #endregion
    }
}
