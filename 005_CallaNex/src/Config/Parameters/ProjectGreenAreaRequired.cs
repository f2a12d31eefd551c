using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the green area required in the project (per Parcel) as hard requirement.
    /// </summary>
    public sealed class ProjectGreenAreaRequired : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return double.PositiveInfinity; } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Percentage; } }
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
        public override string Description { get { return "Required minimum greenery area.\r\n(Wskaźnik powierzchni biologicznie czynnej)"; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("71b4909a-f6ba-432b-a98a-43a35082606e"); } }
    }
}
