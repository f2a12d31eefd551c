/*
 * Wraps a single Point so it can take part in tolerance-based comparison and cloning, with
 * equality handed on to the wrapped Point.
 */
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerGeometry.Wrappers
{
    public class PointWrapper : IComparableWithinTolerance, IClone<PointWrapper>
    {
        public Point Point { get; }

        public PointWrapper(Point point)
        {
            this.Point = point;
        }

        public PointWrapper(double x, double y, double z)
        {
            this.Point = new Point(x,y,z);
        }

        public PointWrapper Clone()
        {
            return new PointWrapper(this.Point.Clone());
        }

        /// <summary>
        /// Any argument that is not a PointWrapper, null included, gives false instead of throwing.
        /// </summary>
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (another is PointWrapper anotherPointWrapper)
            {
                return ToleranceEquals(anotherPointWrapper);
            }
            return false;
        }

        /// <summary>
        /// Equality rests entirely on the wrapped Point's own tolerance check, called on the other
        /// wrapper's Point.
        /// </summary>
        private bool ToleranceEquals(PointWrapper another)
        {
            if (another.Point.ToleranceEquals(Point))
            {
                return true;
            }
            return false;
        }
    }
}
