namespace CallaNex.Config
{
    /// <summary>
    /// Parametar je prekidna varijabla za definiranje generative domene.
    /// </summary>
    public abstract class ParameterDiscreteVariable : ParameterDiscrete
    {
        /// <summary>
        /// Polazna vrijednost za granicu.
        /// </summary>
        public abstract int LowerBoundDefault { get; }

        /// <summary>
        /// Polazna vrijednost za granicu.
        /// </summary>
        public abstract int UpperBoundDefault { get; }

        /// <summary>
        /// Definira raspon parametra u kojemu se može generirati vrijednosti.
        /// </summary>
        public int LowerBound { get; set; }

        /// <summary>
        /// Definira raspon parametra u kojemu se može generirati vrijednosti.
        /// </summary>
        public int UpperBound { get; set; }

        /// <summary>
        /// Inicijalizira vrijednosti polja na polazna.
        /// </summary>
        public ParameterDiscreteVariable()
        {
            // Defaults are read from overrides during base construction, so they must not rely on
            // derived instance state.
            LowerBound = LowerBoundDefault;
            UpperBound = UpperBoundDefault;
            // The default value is not clamped against the default bounds.
            Value = ValueDefault;
        }

        /// <summary>
        /// Vraća kopiju parametra.
        /// </summary>
        public ParameterDiscreteVariable GetClonedDiscreteVariable()
            => (ParameterDiscreteVariable) MemberwiseClone();
        
        /// <summary>
        /// Ograničava vrijednost na zadane granice.
        /// </summary>
        public void Clamp()
        {
            // This is clamped to one side only. With reversed bounds, the result can still lie
            // outside UpperBound.
            if (Value < LowerBound)
                Value = LowerBound;
            else if (Value > UpperBound)
                Value = UpperBound;
        }

        /// <summary>
        /// Implicitni geter za integer.
        /// </summary>
        public static implicit operator int(ParameterDiscreteVariable self) => self.Value;

        /// <summary>
        /// Vraća string-ablon ovog parametra predodređen za ispis na ekran.
        /// </summary>
        public override string ToString()
        {
            // This is for display only, and it matches the continuous parameter format.
            return $"{DisplayName}: {Value} / generative range: <{LowerBound}; {UpperBound}>";
        }
    }
}
