using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines if the project should be evaluated by daylight requirements.
    /// </summary>
    public sealed class ProjectAnalyzeDaylight : ParameterSwitch
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override bool ValueDefault { get { return true; } }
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
        public override UserMode Exposure { get { return UserMode.Advanced; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description { get { return "Determines if the project should be evaluated by daylight requirements."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("b9b4feb9-cd28-41a1-8d7e-e41832e21ae6"); } }
    }
}
