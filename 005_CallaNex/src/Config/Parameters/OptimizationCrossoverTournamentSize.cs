/*
 * Declares an Advanced-mode integer count with a default of 3. By its description, a size of 1
 * makes parent selection fully random, while the default of 3 picks the best of three randomly
 * chosen individuals.
 */
using System;

namespace CallaNex.Config.Parameters
{
    public sealed class OptimizationCrossoverTournamentSize : ParameterDiscrete
    {
        public override int ValueDefault => 3;
        public override Guid Guid => new Guid("37c7c1cc-6afa-46d6-9648-bea090357e7b");

        public override Unit Unit => Unit.Count;

        public override UserMode Exposure => UserMode.Advanced;

        public override string Description => "Defines the size of the pool of randomly selected individuals from which the best will become parents of crossed over offspring.\r\n1 - fully random selection. Higher values decrease chances of less fit individuals to create offspring.";
    }
}
