/*
 * Names two grid triangulation layouts, N and ReversedN, as choices.
 */
namespace NextDesignerGeometry.Enums
{
    public enum GridTriangulationType
    {
        N,
        ReversedN
    }
}
