using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the first size of the population in a genetic algorithm that solves the optimization problem.
    /// </summary>
    public sealed class OptimizationPopulationSize : ParameterDiscrete
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 4 * 12; } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Count; } }
        /// <summary>
        /// Gets the exposure mode.
        /// </summary>
        /// <value>
        /// The exposure.
        /// </value>
        public override UserMode Exposure { get { return UserMode.Basic; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description { get { return "Defines the size of the population selected from the best individuals in every optimization turn."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("8f7ff9b0-15c1-4f5c-a477-fe3d3ec4b187"); } }
    }
}
