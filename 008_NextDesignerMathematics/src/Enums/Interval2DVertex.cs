/*
 * Labels four corners of a two-dimensional interval by row and column.
 */
namespace NextDesignerMathematics.Enums
{
    public enum Interval2DVertex
    {
        Row0Column0,
        Row0Column1,
        Row1Column0,
        Row1Column1
    }
}
