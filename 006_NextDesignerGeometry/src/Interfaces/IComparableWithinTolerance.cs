/*
 * Contract for types that can be compared for equality within a tolerance.
 */
namespace NextDesignerGeometry.Interfaces
{
    public interface IComparableWithinTolerance
    {
        bool ToleranceEquals(IComparableWithinTolerance another);
    }
}
