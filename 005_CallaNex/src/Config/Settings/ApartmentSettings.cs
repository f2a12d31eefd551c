namespace CallaNex.Config.Settings
{
    using NextDesignerElements;
    using Newtonsoft.Json;

    using CallaNex.Extensions;
    using CallaNex.Config.Settings;
    using CallaNex.Config.Parameters;

    using System.Linq;

    /// <summary>
    /// Definiranje svih postavki vezano uz generiranje stanova i njegovu strukturnu domenu.
    /// </summary>
    public class ApartmentSettings : SettingsBase
    {
        /// <summary>
        /// Prema nadjačanim svojstvima iz derivirane klase pročita raspored stanova
        /// iz postavki i pretvori u zapis kakav konstruktor stambene zgrade prihvaća.
        /// </summary>
        public StructureRatio StructureRatio => new StructureRatio(
            new Structure(
                (int)System.Math.Round((double)M1Ratio * 100),
                (int)System.Math.Round((double)M2Ratio * 100),
                (int)System.Math.Round((double)M3Ratio * 100),
                (int)System.Math.Round((double)M4Ratio * 100),
                (int)System.Math.Round((double)M5Ratio * 100)
            )
        );
        
        /// <summary>
        /// Ime sustava u Camel Case konvenciji iz koje se ovaj modul dekonstruira.
        /// Koristan za opisni ispis u listi pozadinskih sustava.
        /// </summary>
        public override string DisplayName => Data.ToWordsFromCamelCase(GetType().Name);

        /// <summary>
        /// Ime sustava kojim se samo sustav identificira u prikazu.
        /// </summary>
        public override string ShortName => GetType().Name;
        
        /// <summary>
        /// Kratak opis, teksualni. Vrlo koristan u tekojemu prikazu korisniku.
        /// </summary>
        public override string Description => "Contains parameters that influence flat generation.";

        /// <summary>
        /// Unikatan GUID ovog pozadinskog sustava postavki.
        /// </summary>
        public override System.Guid Guid => new System.Guid("d1a78195-6e27-4cd7-a399-2d139e3369b1");

        /// <summary>
        /// Koeficijent u postotku koliko treba od stanova s najmanjim
        /// brojem soba odnosno kvadraturom uključit u postavku.
        /// </summary>
        public ApartmentRatio0Bedroom M1Ratio { get; set; } = new ApartmentRatio0Bedroom();

        /// <summary>
        /// Koeficijent u postotku koliko treba od stanova s jednom sobom
        /// uključit u postavku.
        /// </summary>
        public ApartmentRatio1Bedroom M2Ratio { get; set; } = new ApartmentRatio1Bedroom();

        /// <summary>
        /// Koeficijent u postotku koliko treba od stanova s dvije sobe
        /// uključit u postavku.
        /// </summary>
        public ApartmentRatio2Bedrooms M3Ratio { get; set; } = new ApartmentRatio2Bedrooms();

        /// <summary>
        /// Koeficijent u postotku koliko treba od stanova s tri sobe
        /// uključit u postavku.
        /// </summary>
        public ApartmentRatio3Bedrooms M4Ratio { get; set; } = new ApartmentRatio3Bedrooms();

        /// <summary>
        /// Koeficijent u postotku koliko treba od stanova s najvećim
        /// brojem soba odnosno kvadraturom uključit u postavku.
        /// </summary>
        public ApartmentRatio4Bedrooms M5Ratio { get; set; } = new ApartmentRatio4Bedrooms();

        /// <summary>
        /// Kreira staticnu inicijalizacijsku metodu za vraćanje instance s polaznim postavkama.
        /// </summary>
        public static ApartmentSettings GetDefault() => new ApartmentSettings();

        /// <summary>
        /// Provodi duboko kopiranje.
        /// </summary>
        public ApartmentSettings CloneApartmentSettings() => CloneSettings() as ApartmentSettings;

        /// <summary>
        /// Prepravlja ove postavke u JSON zapis.
        /// </summary>
        public string ToJson()
        {
            // Serialization uses a custom contract resolver, but FromJson below uses default
            // settings. The two directions are not configured alike.
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new WritablePropertiesOnlyResolver();
            // The ratio values go out as parameter objects. The StructureRatio property is
            // computed and is not a stored value.
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Dekonstruira JSON zapis u instancu ovih postavki.
        /// </summary>
        public static ApartmentSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<ApartmentSettings>(jsonString);

        /// <summary>
        /// Vraća tekstualni zapis o parametrima u ovom sustavu.
        /// Vrlo je kompaktan, te nije pretjerano koristan u ispisu u konzolu
        /// za debug namjenu, nego jednostavno ljudima da vide koje su im
        /// postavke u parametrima. Formatirani tekst za ljude.
        /// </summary>
        public override string ToString()
        {
            // Same output as the base ToString. Listed order follows reflection over the five
            // ratio properties.
            return string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
        }
    }
}
