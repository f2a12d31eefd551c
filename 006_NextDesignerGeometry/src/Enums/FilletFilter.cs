/*
 * Selects which fillet corners to take: convex, concave, or both.
 */
namespace NextDesignerGeometry.Enums
{
    public enum FilletFilter
    {
        Convex,
        Concave,
        Both
    }
}
