/*
 * Names the Start and End endpoints of a one-dimensional interval.
 */
namespace NextDesignerMathematics.Enums
{
    public enum Interval1DVertex
    {
        Start,
        End
    }
}
