/*
 * Places a point relative to a plane: above, below, or on.
 */
namespace NextDesignerGeometry.Enums
{
    public enum WherePointOnPlane
    {
        Above,
        Below,
        On
    }
}
