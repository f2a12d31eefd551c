/*
 * Contract for JSON text output; Interval3D, IntervalColor and IntervalInt1D implement it.
 */
namespace NextDesignerMathematics.Interfaces
{
    public interface IJsonConvertable
    {
        string ToJson();
    }
}
