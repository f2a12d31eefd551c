/*
 * Places a point relative to a vector: left, right, on, or OnReversed.
 */
namespace NextDesignerGeometry.Enums
{
    public enum WherePointOnVector
    {
        Left,
        Right,
        On,
        OnReversed
    }
}
