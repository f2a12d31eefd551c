using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the ratio of calculated floor area to the area of the apartment outlines.
    /// </summary>
    public sealed class ProjectFlatAreaRatioCoefficient : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 0.75; } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Coefficient; } }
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
        public override string Description { get { return "Determines the ratio of calculated floor area to the area of the apartment's outlines.\r\n(wskaźnik pomniejszenia PUM względem obrysów mieszkań)"; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("88ac6ba7-b8c0-43f5-920f-41247bdfe964"); } }
    }
}
