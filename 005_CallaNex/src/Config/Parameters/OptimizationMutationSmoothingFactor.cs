using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the smoothing factor for gaussian mutation operator.
    /// </summary>
    public class OptimizationMutationSmoothingFactor : ParameterDiscrete
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 5; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("3a9d4d05-55ea-4c54-9aa5-39325210ac94"); } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Coefficient; } }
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
        public override string Description { get { return "Smooth factor (>= 1), integral number. The number of random values to pick and average. Larger numbers will result in higher probability of getting a value similar to the parent Gene."; } }
    }
}
