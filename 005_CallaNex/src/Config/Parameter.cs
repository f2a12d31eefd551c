using System;

namespace CallaNex.Config
{
    using CallaNex.Extensions;

    /// <summary>
    /// Deklarira šalbon, po kojem će konstante biti prepoznate kao parametri.
    /// </summary>
    public abstract class Parameter
    {
        /// <summary>
        /// Jedinstveni GUID parametra, nevirtualno definiran.
        /// </summary>
        public abstract Guid Guid { get; }

        /// <summary>
        /// Mjerna jedinica parametra.
        /// </summary>
        public abstract Unit Unit { get; }

        /// <summary>
        /// Određuje razinu korisničkog načina od koje je parametar izložen korisniku.
        /// </summary>
        public abstract UserMode Exposure { get; }

        /// <summary>
        /// Ime parametra.
        /// </summary>
        public string ShortName => GetType().Name;

        /// <summary>
        /// Ime parametra uređeno od CamelCase konvencije 
        /// u uobičajenu engleski čitljivu verziju s razmacima.
        /// </summary>
        public string DisplayName => Data.ToWordsFromCamelCase(GetType().Name, false);

        /// <summary>
        /// Kratak opis parametra i kako koristi taj parametar.
        /// U implementacijama se nevirtualno definira.
        /// </summary>
        public abstract string Description { get; }
        
        /// <summary>
        /// Provjerava treba li parametar biti prikazan u zadanom korisničkom načinu.
        /// </summary>
        public bool ShouldBeExposed(UserMode uiMode) => uiMode >= Exposure;
        
        /// <summary>
        /// Vraća kopiju parametra.
        /// </summary>
        public virtual Parameter GetClone() => (Parameter) MemberwiseClone();
    }
}
