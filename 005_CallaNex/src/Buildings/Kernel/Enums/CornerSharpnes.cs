/*
 * Five corner sharpness grades with fixed integer codes 0 to 4.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum CornerSharpnes
    {
        Regular = 0,
        RegularNorthCircualtion = 1,
        Sharp = 2,
        VerySharp = 3,
        NotSharp = 4
    }
}
