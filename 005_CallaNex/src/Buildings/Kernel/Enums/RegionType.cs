/*
 * Seven region kinds with explicit integer codes running from 0 to 6.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum RegionType
    {
        Corner = 0,
        Corridor = 1,
        Segment = 2,
        Tower = 3,
        End = 4,
        Regular = 5,
        Straight = 6
    }
}
