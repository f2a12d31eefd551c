namespace CallaNex.Config.Settings
{
    using System;
    using System.Linq;

    using Newtonsoft.Json;

    using CallaNex.Config.Parameters;
    using CallaNex.Config.Parameters.SingleFamily;
    using CallaNex.Extensions;

    /// <summary>
    /// Parameters for configuring single family house generation.
    /// </summary>
    public sealed class HousesSettings : SettingsBase
    {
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
        public override string Description => "Settings for generating single family housing development.";

        /// <summary>
        /// Unikatan GUID ovog pozadinskog sustava postavki.
        /// </summary>
        public override Guid Guid => new Guid("6b1e38b8-b305-41e0-8b6c-08a94edaddab");

        /// <summary>
        /// The fixed length of each house.
        /// </summary>
        public SingleFamilyHouseLength HouseLength { get; set; } = new SingleFamilyHouseLength();
        
        /// <summary>
        /// The fixed width of each house.
        /// </summary>
        public SingleFamilyHouseWidth HouseWidth { get; set; } = new SingleFamilyHouseWidth();
        
        /// <summary>
        /// The fixed height of each house.
        /// </summary>
        public SingleFamilyHouseHeight HouseHeight { get; set; } = new SingleFamilyHouseHeight();

        /// <summary>
        /// The sufficient distance between the edges of houses and
        /// the parcel boundaries.
        /// </summary>
        public SingleFamilyMinimumDistanceHouseToBorder MinimumDistanceHouseToBorder { get; set; }
            = new SingleFamilyMinimumDistanceHouseToBorder();

        /// <summary>
        /// The parcel area in square meters.
        /// </summary>
        public SingleFamilyPlotArea PlotArea { get; set; }
            = new SingleFamilyPlotArea();
        
        /// <summary>
        /// The width of each house plot in meters.
        /// </summary>
        public SingleFamilyPlotWidth PlotWidth { get; set; }
            = new SingleFamilyPlotWidth();

        /// <summary>
        /// Kreira staticnu inicijalizacijsku metodu za vraćanje instance s polaznim postavkama.
        /// </summary>
        public static HousesSettings GetDefault() => new HousesSettings();

        /// <summary>
        /// Provodi duboko kopiranje.
        /// </summary>
        public HousesSettings CloneHousesSettings() => CloneSettings() as HousesSettings;

        /// <summary>
        /// Prepravlja ove postavke u JSON zapis.
        /// </summary>
        public string ToJson()
        {
            // This is the same JSON shape as the other settings groups. The class is sealed, so
            // GetType() here is always HousesSettings.
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new WritablePropertiesOnlyResolver();
            // None of the house parameters is in either solution input list, so they count as
            // optional for solution input checks.
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Dekonstruira JSON zapis u instancu ovih postavki.
        /// </summary>
        public static HousesSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<HousesSettings>(jsonString);

        /// <summary>
        /// Vraća tekstualni zapis o parametrima u ovom sustavu.
        /// Vrlo je kompaktan, te nije pretjerano koristan u ispisu u konzolu
        /// za debug namjenu, nego jednostavno ljudima da vide koje su im
        /// postavke u parametrima. Formatirani tekst za ljude.
        /// </summary>
        public override string ToString()
        {
            // Same as the base ToString, one parameter per line in reflection order.
            return string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
        }
    }
}
