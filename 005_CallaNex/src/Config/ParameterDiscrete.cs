/*
 * Integer setting that starts at its subclass's default, copies shallowly and converts implicitly
 * to int.
 */
namespace CallaNex.Config
{
    public abstract class ParameterDiscrete : Parameter
    {
        public abstract int ValueDefault { get; }

        public int Value { get; set; }

        public ParameterDiscrete() => Value = ValueDefault;

        /// <summary>
        /// The copy carries the current Value rather than the default, and from then on changes
        /// independently of the source.
        /// </summary>
        public ParameterDiscrete GetClonedDiscrete() => (ParameterDiscrete)MemberwiseClone();

        public static implicit operator int(ParameterDiscrete self) => self.Value;

        public override string ToString() => $"{DisplayName}: {Value}";
    }
}
