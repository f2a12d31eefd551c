/*
 * Wall kinds coded 0 to 4; None is 0 and so the default.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum WallType
    {
        None = 0,
        Outer = 1,
        Inner = 2,
        Circulation = 3,
        Access = 4
    }
}
