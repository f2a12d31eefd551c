using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Determines the latitude in degrees.
    /// </summary>
    public sealed class LocationLatitude : ParameterContinuous
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 54.444092; } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Degrees; } }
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
        public override string Description { get {return "Defines the south-north location in degrees. Use a negative value for the southern hemisphere."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("888d439e-4adc-4261-982a-bb561d7f522a"); } }
    }
}
