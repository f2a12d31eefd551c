/*
 * Declares an Expert-mode integer option with a default of 1. Its description maps that value to
 * fine-tuning during Building Rails generation, while 0 turns fine-tuning off.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class OptimizationFineTuningStage : ParameterDiscrete
    {
        public override int ValueDefault => 1;
        public override Guid Guid => new Guid("4b1249d1-9604-4089-b703-0b3471ba50c8");

        public override Unit Unit => Unit.Option;

        public override UserMode Exposure => UserMode.Expert;

        public override string Description => "Determines when fine-tuning is used.\r\n0 - never\r\n1 - during Building Rails generation\r\n2 - during Building Axes generation";
    }
}
