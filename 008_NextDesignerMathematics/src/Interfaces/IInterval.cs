/*
 * Contract for reporting an IntervalType shape; Interval3D implements it.
 */
using NextDesignerMathematics.Enums;

namespace NextDesignerMathematics.Interfaces
{
    public interface IInterval
    {
        IntervalType GetIntervalType();
    }
}
