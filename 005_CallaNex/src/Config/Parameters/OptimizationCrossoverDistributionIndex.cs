/*
 * Declares an Advanced-mode coefficient with a default of 1.3. By the parameter's own description,
 * values below 1 favour children unlike their parents, so 1.3 leans mildly toward near-parent
 * offspring.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class OptimizationCrossoverDistributionIndex : ParameterContinuous
    {
        public override double ValueDefault => 1.3;
        public override Guid Guid => new Guid("9dabb243-40e7-4777-9c7b-27014cef9539");

        public override Unit Unit => Unit.Coefficient;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "Non-negative exponent that defines probability of creating near-parent solutions in the crossover process.\r\nValues below 1 promote children different than the parents, higher values (up to 100) promote children similar to the parents.";
    }
}
