namespace CallaNex.Config
{
    /// <summary>
    /// Parametar je neprekidna varijabla za definiranje generative domene.
    /// </summary>
    public abstract class ParameterContinuousVariable : ParameterContinuous
    {
        /// <summary>
        /// Polazna vrijednost za granicu.
        /// </summary>
        public abstract double LowerBoundDefault { get; }

        /// <summary>
        /// Polazna vrijednost za granicu.
        /// </summary>
        public abstract double UpperBoundDefault { get; }

        /// <summary>
        /// Definira raspon parametra u kojemu se može generirati vrijednosti.
        /// </summary>
        public double LowerBound { get; set; }

        /// <summary>
        /// Definira raspon parametra u kojemu se može generirati vrijednosti.
        /// </summary>
        public double UpperBound { get; set; }

        /// <summary>
        /// Inicijalizira vrijednosti polja na polazna.
        /// </summary>
        public ParameterContinuousVariable()
        {
            // These abstract getters run from the base constructor, before any field initializer
            // of the derived class body is complete. The defaults must therefore be constants, not
            // depend on instance state.
            LowerBound = LowerBoundDefault; 
            UpperBound = UpperBoundDefault;
            // The default value is not clamped, so it can start outside the default bounds.
            Value = ValueDefault;
        }

        /// <summary>
        /// Vraća kopiju parametra.
        /// </summary>
        public ParameterContinuousVariable GetClonedContinuousVariable()
            => (ParameterContinuousVariable) MemberwiseClone();

        /// <summary>
        /// Ograničava vrijednost na zadane granice.
        /// </summary>
        public void Clamp()
        {
            // Only one bound is applied per call. With LowerBound above UpperBound, a low value is
            // raised to LowerBound and stays above UpperBound.
            if (Value < LowerBound)
                Value = LowerBound;
            else if (Value > UpperBound)
                Value = UpperBound;
        }

        /// <summary>
        /// Implicitni geter za double.
        /// </summary>
        public static implicit operator double(ParameterContinuousVariable self) => self.Value;

        /// <summary>
        /// Vraća string-ablon ovog parametra predodređen za ispis na ekran.
        /// </summary>
        public override string ToString()
        {
            // This is for display only. Numbers are formatted with the current culture.
            return $"{DisplayName}: {Value} / generative range: <{LowerBound}; {UpperBound}>";
        }
    }
}
