/*
 * Segment kinds: TooShort is -1, the rest 1 to 5, so zero names none.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum SegmentType
    {
        TooShort = -1,
        Segment = 1,
        Corridor = 2,
        Gallery = 3,
        Tower = 4,
        Corner = 5
    }
}
