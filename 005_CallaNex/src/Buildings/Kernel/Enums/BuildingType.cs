/*
 * Building kinds; TooShort is -1, below Linear (0) and Tower (1).
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum BuildingType
    {
        TooShort = -1,
        Linear = 0,
        Tower = 1
    }
}
