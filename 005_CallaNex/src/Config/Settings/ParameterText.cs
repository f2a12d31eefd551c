namespace CallaNex.Config.Settings
{
    /// <summary>
    /// Deklarira parametar koji ima tekst vrijednost.
    /// </summary>
    public abstract class ParameterText : Parameter
    {
        /// <summary>
        /// Polazna vrijednost za ovaj parametar.
        /// </summary>
        public abstract string ValueDefault { get; }

        /// <summary>
        /// Trenutna vrijednost za ovaj parametar.
        /// Korisnik može kasnije promijeniti ovaj parametar ovisno o svojim potrebama.
        /// </summary>
        public string Value { get; set; }
        
        /// <summary>
        /// Inicijalizira vrijednosti polja na polazna.
        /// </summary>
        public ParameterText()
        {
            // ValueDefault is read from the override during base construction. A null default
            // leaves Value null.
            Value = ValueDefault;
        }

        /// <summary>
        /// Vraća kopiju parametra kao ParameterText.
        /// </summary>
        public ParameterText GetClonedText() => (ParameterText) MemberwiseClone();

        /// <summary>
        /// Implicitni geter za string.
        /// </summary>
        public static implicit operator string(ParameterText self) => self.Value;

        /// <summary>
        /// Vraća string-ablon ovog parametra predodređen za ispis na ekran.
        /// </summary>
        public override string ToString()
        {
            // A null Value prints as an empty string after the colon.
            return $"{DisplayName}: {Value}";
        }
    }
}
