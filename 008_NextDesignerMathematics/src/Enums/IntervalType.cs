/*
 * Shapes Interval3D.GetIntervalType reports from which axis intervals are empty.
 */
namespace NextDesignerMathematics.Enums
{
    public enum IntervalType
    {
        Box, // XYZ
        RectangleXY,
        RectangleYZ,
        RectangleXZ,
        LineX,
        LineY,
        LineZ,
        Empty
    }
}
