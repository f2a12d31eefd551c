/*
 * Visibility levels for properties; Basic, the first member, is the default.
 */
namespace NextDesignerElements.Enums
{
    public enum UserMode
    {
        Basic,
        Advanced,
        Expert,
        Developer,
        Hidden,
        Min,
        Max,
        PublicMode
    }
}
