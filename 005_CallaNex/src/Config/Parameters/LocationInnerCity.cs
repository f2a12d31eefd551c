using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the "inner city" property of the project.
    /// </summary>
    public sealed class LocationInnerCity : ParameterSwitch
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override bool ValueDefault { get { return false; } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Toggle; } }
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
        public override string Description { get { return "Determines if the project is located in the city centre which affects the insolation/view evaluation. (Polish norm)"; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("37e39c1b-275d-4cc6-ae79-8afb1dce5a94"); } }
    }
}
