/*
 * Contract for types that convert to the Optimization namespace's Result.
 */
using NextDesignerMathematics.Optimization;

namespace NextDesignerMathematics.Interfaces
{
    public interface IResult
    {
        Result ToResult();
    }
}
