/*
 * Rail solver choices; ClosedCurveOffset, OffsetLineDynamic and LShape implicitly follow as 3, 4
 * and 5.
 */
namespace CallaNex.SolverSettings.Enums
{

    public enum BuildingRailSolverType
    {
        SolveByRows = 0,
        SolveByFit = 1,
        SolveByLinearSegments = 2,
        ClosedCurveOffset,
        OffsetLineDynamic,
        LShape,
    }

}
