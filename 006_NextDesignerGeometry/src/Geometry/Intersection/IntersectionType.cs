/*
 * Describes an intersection result: none, a single point, or an overlap.
 */
namespace NextDesignerGeometry.Geometry.Intersection
{
    public enum IntersectionType
    {
        None,
        Point,
        Overlap
    }
}
