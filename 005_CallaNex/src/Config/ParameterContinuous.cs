/*
 * Wraps a double setting that starts at its subclass's default, copies shallowly and converts
 * implicitly to double.
 */
namespace CallaNex.Config
{
    public abstract class ParameterContinuous : Parameter
    {
        public abstract double ValueDefault { get; }

        public double Value { get; set; }

        /// <summary>
        /// ValueDefault is read here, before the subclass constructor body runs.
        /// </summary>
        public ParameterContinuous() => Value = ValueDefault;

        public ParameterContinuous GetClonedContinuous() => (ParameterContinuous)MemberwiseClone();

        public static implicit operator double(ParameterContinuous self) => self.Value;

        public override string ToString() => $"{DisplayName}: {Value}";
    }
}
