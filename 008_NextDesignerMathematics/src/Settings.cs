/*
 * Shared constants: a comparison tolerance for doubles and a number format string.
 */
namespace NextDesignerMathematics {
    public static class Settings {

        public const double NumericalTolerance = 0.00000001;

        public static readonly string DoubleFormat = "0.000";
    }
}
