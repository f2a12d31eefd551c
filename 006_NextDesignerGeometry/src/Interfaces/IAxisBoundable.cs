/*
 * Contract for types that can report their axis-aligned bounds as an Interval3D.
 */
using NextDesignerMathematics.Data;

namespace NextDesignerGeometry.Interfaces
{
    public interface IAxisBoundable
    {
        Interval3D ToInterval3D();
    }
}
