/*
 * Parcel solver choices; None is 3, and the last three implicitly take 4, 5 and 6.
 */
namespace CallaNex.SolverSettings.Enums
{
    public enum ParcelSolverType
    {
        SolveByGrid = 0,
        SolveBySplit = 1,

        SolveByGridAndBySplit = 2,
        None = 3,
        BottleBrushGeometryBlob,
        PlaneStrain,
        Orientaion,

    }
}
