using System;

namespace CallaNex.Config.Parameters
{
    /// <summary>
    /// Determines fitness function for optimization or sorting.
    /// </summary>
    public sealed class OptimizationFitnessFunction : ParameterDiscrete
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
        public override Guid Guid { get { return new Guid("ba3222e1-fe33-4fb6-9f93-902b4089fa31"); } }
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
            // The returned text is shown to users; option numbers 0 to 4 are the values
            // ValueDefault and stored settings refer to, so renumbering or reordering the lines
            // changes what saved projects mean.
            get
            {
                // Default 3 selects the single-criterion option. Option 4 leaves solutions
                // unsorted, so it only suits random generation, per the text below.
                return "Determines fitness function for optimization or sorting.@\r\n" +
                    "0 - Maksymalizowanie wielokryterialne PUM, nasłonecznienie, przesłaniaine i hard constrain PZ, PC\r\n" +
                    "1 - Maksymalizowanie wielokryterialne nasłonecznienie, przesłaniaine i PUM karany za odległość do maks PZ PC\r\n" +
                    "2 - Maksymalizowanie wielokryterialne nasłonecznienie, przesłaniaine i PUM karany za przekroczenie maks PZ PC\r\n" +
                    "3 - Maksymalizowanie jednokryterialne: PUM spełniający karany za przekroczenie maks PZ PC\r\n" +
                    "4 - Brak funkcji (ma zastosowanie tylko przy generowaniu losowych rozwiązań, które w takim wypadku nie są sortowane)";
            }
        }
    }
}
