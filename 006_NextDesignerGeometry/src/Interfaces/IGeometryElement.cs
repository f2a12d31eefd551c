/*
 * Combines the mesh, points, bounds, tolerance-equality, and JSON contracts with moving by a
 * vector and cloning as an IGeometryElement.
 */
using NextDesignerGeometry.Geometry;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerGeometry.Interfaces
{
    public interface IGeometryElement : IMeshRenderable, IPointsConvertable, IAxisBoundable, IComparableWithinTolerance, IJsonConvertable
    {
        void Move(Vector vector);

        IGeometryElement CloneToIGeometryElement();
    }
}
