using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the maximum allowed building area.
    /// </summary>
    public sealed class ProjectBuildAreaRatioLimit : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 100.0; } }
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
        public override string Description { get { return "Allowed total building area / plot area.\r\n(Wskaźnik powierzchni zabudowy)"; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("fec024c7-bbb2-4a05-a322-3f7ae61285f0"); } }
    }
}
