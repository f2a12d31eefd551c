/*
 * Places a point relative to a polyline: inside, outside, or on.
 */
namespace NextDesignerGeometry.Enums
{
    public enum WherePointOnPolyline
    {
        Inside,
        Outside,
        On
    }
}
