using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the number of iterations of the process.
    /// </summary>
    public sealed class OptimizationIterations : ParameterDiscrete
    {

        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("730101c9-211f-417b-80c5-9410ac1a7c24"); } }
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
        public override string Description { get { return "Number of iterations in a single run. Doesn't affect the dynamic realtime solver."; } }
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 1; } }
    }
}
