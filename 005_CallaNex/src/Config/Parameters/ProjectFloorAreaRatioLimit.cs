using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the maximum allowed floor area.
    /// </summary>
    public sealed class ProjectFloorAreaRatioLimit : ParameterContinuous
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 10.00; } }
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
        public override UserMode Exposure { get { return UserMode.Basic; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description { get { return "Allowed total floor area of all floors of the building / plot area.\r\n(Wskaźnik intensywności zabudowy)"; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("5008fa1a-ac4e-4fc4-96e4-18f1bd65e85d"); } }
    }
}
