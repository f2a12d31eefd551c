using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Determines strategy for sharing Genes between Building Zones during optimization.
    /// </summary>
    public sealed class OptimizationGeneSharingStrategy : ParameterDiscrete
    {

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public override int ValueDefault { get { return 0; } }
        /// <summary>
        /// Gets the project GUID.
        /// </summary>
        /// <value>
        /// The GUID.
        /// </value>
        public override Guid Guid { get { return new Guid("a0fafc76-7113-4110-89d5-60fa06d908ea"); } }
        /// <summary>
        /// Gets the setting unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        public override Unit Unit { get { return Unit.Option; } }
        /// <summary>
        /// Gets the exposure mode.
        /// </summary>
        /// <value>
        /// The exposure.
        /// </value>
        public override UserMode Exposure { get { return UserMode.Expert; } }
        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public override string Description
        {
            // Default 0 means no sharing. The numbers listed in the text are the stored values, so
            // keep them stable when adding strategies.
            get
            {
                // Option 1 shares only Genes common to every Zone; option 2 shares as many as
                // possible.
                return "Determines strategy for sharing Genes between Building Zones during optimization.\r\n" +
                    "0 - no sharing\r\n" +
                    "1 - share only Genes that are same for all Zones\r\n" +
                    "2 - share as many as possible";
            }
        }
    }
}
