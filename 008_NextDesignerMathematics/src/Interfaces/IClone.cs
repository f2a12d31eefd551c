/*
 * Generic contract for a type that returns a copy of itself.
 */
namespace NextDesignerMathematics.Interfaces
{
    public interface IClone<T>
    {
        T Clone();
    }
}
