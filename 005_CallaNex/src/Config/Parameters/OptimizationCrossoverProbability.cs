/*
 * Declares an Advanced-mode ratio with a default of 0.3. By its description, the range runs from
 * 0.0 (no genes crossed over) to 1.0 (all genes), so by default each gene has a 0.3 chance.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class OptimizationCrossoverProbability : ParameterContinuous
    {
        public override double ValueDefault => 0.3;
        public override Guid Guid => new Guid("a4880faf-9c1c-48f0-b992-28a3b3bfaddc");

        public override Unit Unit => Unit.Ratio;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "Defines the probability of every Gene being crossed over with another Gene when generating offspring.\r\nFor 1.0 all Genes will be crossed over, for 0.0 no Genes will be crossed over.";
    }
}
