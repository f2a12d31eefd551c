using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Determines the longitude in degrees.
    /// </summary>
    public sealed class LocationLongitude : ParameterContinuous
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 18.570328; } }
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
        public override string Description { get { return "Defines the east-west location in degrees. Use a negative value for the western hemisphere."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("60247cca-4883-41e5-8254-09803ada2073"); } }
    }
}
