using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the maximum value of the µ coefficient used in crossover.
    /// </summary>
    public class OptimizationCrossoverMiParameter : ParameterContinuous
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 0.65; } }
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
        public override UserMode Exposure { get { return UserMode.ND_Developer; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description {
            // The text states a valid range of 0.1 to 1; nothing here enforces it. The default
            // 0.65 sits above 0.5, so offspring may drift further apart.
            get
            {
                // At 0.5 offspring converge toward each other; at 1.0 converging and diverging are
                // equally likely.
                return "Maximum value of µ coefficient (from 0.1 to 1). 0.5 means the offspring will become more similar to each other after the crossover. Anything above 0.5 allows the offspring to be more different from each other. At 1.0 the probability of having offspring more similar or more different from each other is the same.";}
        }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("13b3a87d-d98b-4eab-8b17-5b1fb6af21d4"); } }
    }
}
