using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the project's North orientation in relation to the geographical North.
    /// </summary>
    public sealed class ProjectTrueNorthAngle : ParameterContinuous
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 0.0; } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Radians; } }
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
        public override string Description { get { return "The angle between the model's Y axis and geographic true north. Measured counter-clockwise."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("fcbf3f85-e622-4f35-8974-3db8519efa19"); } }
    }
}
