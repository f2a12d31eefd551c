using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the limit of evaluated solutions for the process.
    /// </summary>
    public class OptimizationGeneratedSolutionsLimit : ParameterDiscrete
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 4 * 120; } }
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
        public override UserMode Exposure { get { return UserMode.ND_Developer; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description { get { return "Defines the number of evaluated solutions after which the optimization process should stop. This setting overrides all others (first size, offspring size, result size etc.) so set it with caution."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("dfa2f757-223b-496a-93c9-d3e2de9d13f1"); } }
    }
}
