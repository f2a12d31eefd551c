/*
 * Gene kinds for optimization: Continuous (0) or Discrete (1), implicitly numbered.
 */
namespace CallaNex.Optimization.Enums
{
    public enum GeneType
    {
        Continuous,
        Discrete
    }
}
