/*
 * Lists interpolation kinds: Bezier2, Bezier3, rational conic, superellipse, and linear.
 */
namespace NextDesignerGeometry.Enums
{
    public enum InterpolationType
    {
        Bezier2,
        Bezier3,
        RationalConic,
        SuperEllipse,
        Linear
    }
}
