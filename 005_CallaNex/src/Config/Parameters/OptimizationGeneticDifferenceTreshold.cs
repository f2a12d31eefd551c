using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the distance between chromosomes that is enough to consider them distinct.
    /// </summary>
    public class OptimizationGeneticDifferenceTreshold : ParameterContinuous
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override double ValueDefault { get { return 0.001; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("1d46e570-f370-43da-b442-f178f7da2d4a"); } }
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
        public override string Description { get { return "Defines the cartesian distance between normalized chromosomes that is enough to consider them distinct."; } }
    }
}
