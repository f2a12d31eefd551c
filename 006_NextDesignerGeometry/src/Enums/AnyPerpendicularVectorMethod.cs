/*
 * Names two modes, Any3D and Any2D, for picking a perpendicular vector.
 */
namespace NextDesignerGeometry.Enums
{
    public enum AnyPerpendicularVectorMethod
    {
        Any3D,
        Any2D
    }
}
