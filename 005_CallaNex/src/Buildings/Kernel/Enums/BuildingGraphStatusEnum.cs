/*
 * Five building-graph status values with explicit integer codes 0 through 4.
 */
namespace CallaNex.Buildings.Kernel.Enums
{
    public enum BuildingGraphStatusEnum
    {
        FromPolyline = 0,
        SolvedCorners = 1,
        SolvedEnds = 2,
        SolvedEndsWithData = 3,
        SolvedPasses = 4,
    }
}
