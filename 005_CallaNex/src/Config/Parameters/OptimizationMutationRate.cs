using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the speed of mutation.
    /// </summary>
    public sealed class OptimizationMutationRate : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 0.15; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("adb322cb-7cd9-4fa9-836d-563ae2576c59"); } }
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
        public override string Description { get { return "Defines the speed of mutation (variance of the results).\r\nExpressed as normalized span of the Parameter bounds. The lower the value, the lower the variance in the offspring.\r\nLow rates promote exploration of local optima and high rates promote exploration of the design space."; } }
    }
}
