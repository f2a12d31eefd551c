namespace CallaNex.Optimization.Enums
{
    /// <summary>
    /// Options 0 to 3 of the OptimizationFitnessFunction setting; 4 (no function) has no member.
    /// </summary>
    public enum EFitnessFunction
    {
        PUM_penalty_lack_of_sun_and_obstruction = 0,
        PUM_distance_from_optimal_PZ_and_PC = 1,
        PUM_max_penalty_percentage_PZ_and_PC = 2,
        PUM_fullfils_sun_and_obstruction_max_penalty_percentage_PZ_and_PC = 3
    }
}
