/*
 * Four plane quadrants coded 0 to 3, plus an error value 4.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum PlaneQuadrant
    {
        I = 0,
        II = 1,
        III = 2,
        IV = 3,
        error = 4
    }
}
