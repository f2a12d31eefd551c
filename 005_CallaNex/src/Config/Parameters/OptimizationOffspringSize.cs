using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the size of the offspring generated in one iteration of a genetic algorithm that solves the optimization problem.
    /// </summary>
    public sealed class OptimizationOffspringSize : ParameterDiscrete
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 4 * 24; } }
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
        public override string Description { get { return "Defines the size of the offspring population generated in every optimization turn."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("41b8617c-f31d-405b-85b5-200b37fa80a0"); } }
    }
}
