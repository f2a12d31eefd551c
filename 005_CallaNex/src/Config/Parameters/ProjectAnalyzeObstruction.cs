using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines if the project should be evaluated by obstruction levels.
    /// </summary>
    public sealed class ProjectAnalyzeObstruction : ParameterSwitch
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
        public override string Description { get { return "Determines if the project should be evaluated by obstruction (Polish norm) requirements."; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("6c5bc750-dbd7-4878-963d-3b269293a37c"); } }
    }
}
