using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the distance between objectives that is enough to consider them distinct.
    /// </summary>
    public class OptimizationObjectivesImprovementTreshold : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 1.0; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("46481268-03bb-4066-920e-f70538016b95"); } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Value; } }
        /// <summary>
        /// Gets the exposure mode.
        /// </summary>
        /// <value>
        /// The exposure.
        /// </value>
        public override UserMode Exposure { get { return UserMode.ND_Developer; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description { get { return "Defines the cartesian distance between objectives vectors that is enough to consider the solutions distinct."; } }
    }
}
