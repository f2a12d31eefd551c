/*
 * A graph node that tags a 3D point with a division type, end-flat settings and a display color.
 * IsEndNodde treats both End and EndSun as ends, and GetColor picks a semi-transparent color for
 * each known division type.
 */
using CallaNex.Buildings.Kernel.Enums;
using NextDesignerGeometry.Geometry;
using System.Drawing;
using System.Text;
using Point = NextDesignerGeometry.Geometry.Point;

namespace CallaNex.Buildings.Kernel.Graph
{
    public class BuildingDivisionNode : GeometryNode
    {
        /// <summary>
        /// Role of this node in the division graph; both IsEndNodde and GetColor decide from this
        /// value alone.
        /// </summary>
        public DivisionType Division;
        public EndTypes EndType;
        public double EndFlatWidth;
        DivisionType end;
        Point point;

        public enum EndTypes { None, OneRectangle, TwoRectangles, Pistol }

        /// <summary>
        /// The parameterless form places the node at the origin and leaves Division at its enum
        /// default value.
        /// </summary>
        public BuildingDivisionNode() :base (new Point(0, 0, 0))
        {

        }

        public BuildingDivisionNode(DivisionType divisionType, Point point) : base(point)
        {
            Division = divisionType;
            Point = point;
        }

        public override string ToString()
        {
            StringBuilder s = new StringBuilder();
            s.Append("Division Node");
            s.Append(" | ");
            s.Append(Point.ToString());
            s.Append(" | ");
            s.Append(Division.ToString());
            s.Append(" | ");
            s.Append(EndType.ToString());
            s.Append(" | ");
            s.Append(EndFlatWidth.ToString());
            s.Append(" | ");

            return s.ToString();
        }

        public bool IsEndNodde()
        {
            if (Division == DivisionType.End || Division == DivisionType.EndSun)
            {
                return true;
            }
            return false;

        }

        public Color GetColor()
        {
            // An alpha of 100 out of 255 makes the four known division types semi-transparent; the
            // default branch returns red without applying this alpha, so it is fully opaque.
            var alpha = 100;
            switch (Division)
            {
                case DivisionType.End:
                    return Color.FromArgb(alpha, Color.Cyan);
                case DivisionType.EndSun:
                    return Color.FromArgb(alpha, Color.Orange);
                case DivisionType.Corner:
                    return Color.FromArgb(alpha, Color.Gray);
                case DivisionType.Pass:
                    return Color.FromArgb(alpha, Color.Green);
                default:
                    return Color.Red;
            }
        }
    }
}
