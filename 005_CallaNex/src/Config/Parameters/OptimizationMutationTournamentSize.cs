using System;
using System.Linq;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Defines the size of the pool of individuals from which the best creates mutated offspring.
    /// </summary>
    public sealed class OptimizationMutationTournamentSize : ParameterDiscrete
    {
        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 3; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("2c7587f9-3873-4f12-a9ec-9b1a1a5be4bf"); } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Count; } }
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
        public override string Description
        {
            // Size 1 makes selection fully random. Each increase favours fitter individuals more
            // strongly, since the best of a larger random pool wins. The default 3 gives moderate
            // pressure; values below 1 leave the pool empty.
            get
            {
                // Keep the description consistent with the meaning of the value 1 when changing
                // the selection logic.
                return "Defines the size of the pool of randomly selected individuals from which the best will create mutated offspring.\r\n" +
                    "1 - fully random selection. Higher values decrease chances of less fit individuals to create offspring.";
            }
        }
    }
}
