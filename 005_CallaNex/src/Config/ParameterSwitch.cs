namespace CallaNex.Config
{
    /// <summary>
    /// Deklarira parametar koji ima samo dva moguća stanja: ukjučen ili isključen.
    /// </summary>
    public abstract class ParameterSwitch : Parameter
    {
        /// <summary>
        /// Polazna vrijednost za ovaj parametar.
        /// </summary>
        public abstract bool ValueDefault { get; }

        /// <summary>
        /// Trenutna vrijednost za ovaj parametar.
        /// Korisnik može kasnije promijeniti ovaj parametar ovisno o svojim potrebama.
        /// </summary>
        public bool Value { get; set; }

        /// <summary>
        /// Inicijalizira vrijednosti polja na polazna.
        /// </summary>
        public ParameterSwitch()
        {
            // ValueDefault is an override read during base construction, so it must be a constant.
            Value = ValueDefault;
        }

        /// <summary>
        /// Vraća kopiju parametra kao ParameterSwitch.
        /// </summary>
        public ParameterSwitch GetClonedSwitch() => (ParameterSwitch) MemberwiseClone();

        /// <summary>
        /// Implicitni geter za bool.
        /// </summary>
        public static implicit operator bool(ParameterSwitch self) => self.Value;

        /// <summary>
        /// Vraća string-ablon ovog parametra predodređen za ispis na ekran.
        /// </summary>
        public override string ToString()
        {
            // Prints True or False as formatted by bool.ToString.
            return $"{DisplayName}: {Value}";
        }
    }
}
