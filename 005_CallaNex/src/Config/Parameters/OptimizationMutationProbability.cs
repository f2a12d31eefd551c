using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the probability of mutation.
    /// </summary>
    public sealed class OptimizationMutationProbability : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 0.3; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("c133ca51-ff8f-4163-ab28-b388bb87c6cd"); } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Ratio; } }
        /// <summary>
        /// Gets the exposure mode.
        /// </summary>
        /// <value>
        /// The exposure.
        /// </value>
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description { get { return "Defines the probability of every Gene being mutated when generating offspring.\r\nFor 1.0 all Genes will be mutated, for 0.0 no Genes will be mutated."; } }
    }
}
