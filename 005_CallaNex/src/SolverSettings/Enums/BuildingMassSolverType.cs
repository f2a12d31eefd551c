/*
 * Mass solver choices; NextDesignerMath and LoadBalanced implicitly continue as 2 and 3.
 */
namespace CallaNex.SolverSettings.Enums
{
    public enum BuildingMassSolverType
    {
        SolveByOffset = 0,
        SolveByGraphBuilderType1 = 1,
        NextDesignerMath,
        LoadBalanced,
    }
}
