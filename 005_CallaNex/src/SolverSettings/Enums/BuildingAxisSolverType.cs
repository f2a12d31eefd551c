/*
 * Axis solver choices; the last two implicitly take 4 and 5 after GetClosedCornersPerimeter.
 */
namespace CallaNex.SolverSettings.Enums
{
    public enum BuildingAxisSolverType
    {
        GetFull = 0,
        GetLinear = 1,
        GetOpenCornersPerimeter = 2,
        GetClosedCornersPerimeter = 3,
        CloseToBorderLine,
        ParallelToBorderLine,
    }
}
