/*
 * Wing kinds: TooShort is -1, Linear, Tower and Corner are 0 to 2.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum WingType
    {
        TooShort = -1,
        Linear = 0,
        Tower = 1,
        Corner = 2
    }
}
