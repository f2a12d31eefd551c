/*
 * Seven keys for solution data, implicitly numbered from zero in declaration order.
 */
namespace CallaNex.Settings.Enums
{
    public enum SolutionDataKeyEnum
    {
        Optimization_id,
        Optimization_seed,
        Optimization_rank,
        Optimization_objectives,
        originKey,
        Display,
        SolutionName,
    }
}
