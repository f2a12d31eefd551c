/*
 * Declares a Basic-mode integer count with a default of 96 for the size of the first random
 * population, six times the default display count of 16.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class OptimizationFirstSize : ParameterDiscrete
    {
        public override int ValueDefault => 96;
        public override Unit Unit => Unit.Count;
        public override UserMode Exposure => UserMode.Basic;
        public override string Description => "Defines the size of the first randomly generated population.";
        public override Guid Guid => new Guid("f8b622f4-07a3-4746-9880-85dbad9c42b0");
    }
}
