/*
 * Classifies orientation as clockwise, counterclockwise, or collinear.
 */
namespace NextDesignerGeometry.Enums
{
    public enum Orientation
    {
        Clockwise,
        CounterClockwise,
        Collinear
    }
}
