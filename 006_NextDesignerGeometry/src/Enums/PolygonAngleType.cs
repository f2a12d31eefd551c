/*
 * Classifies a polygon angle as convex, concave, or straight.
 */
namespace NextDesignerGeometry.Enums
{
    public enum PolygonAngleType
    {
        Convex,
        Concave,
        Straight
    }
}
