namespace CallaNex.Config.Settings
{
    using Newtonsoft.Json;
    using CallaNex.Extensions;
    using CallaNex.Config.Parameters;
    using CallaNex.Config.Parameters.Project;
    using System.Linq;

    /// <summary>
    /// Definira specificikranje projekta u sučelju strategije.
    /// </summary>
    public class ProjectSettings : SettingsBase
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
        public override string Description => "Contains project parameters required to determine generation goals and analysis conditions.";
        
        /// <summary>
        /// Unikatan GUID ovog pozadinskog sustava postavki.
        /// </summary>
        public override System.Guid Guid => new System.Guid("b4ba4301-a151-42ef-88ad-461956eea749");

        /// <summary>
        /// Naziv projekta.
        /// </summary>
        public ProjectName Name { get; set; } = new ProjectName();

        /// <summary>
        /// Godina projekta.
        /// </summary>
        public ProjectYear Year { get; set; } = new ProjectYear();

        /// <summary>
        /// Zemljopisna širina lokacije na kojoj se gradi.
        /// </summary>
        public LocationLatitude Latitude { get; set; } = new LocationLatitude();
        
        /// <summary>
        /// Zemljopisna dužina lokacije na kojoj se gradi.
        /// </summary>
        public LocationLongitude Longitude { get; set; } = new LocationLongitude();

        /// <summary>
        /// Kut između pravog i magnetskog sjevera.
        /// Time se definira okretanje koordinatnog sustava s obzirom na koordinate dobivene iz Next-GIS-a.
        /// </summary>
        public ProjectTrueNorthAngle NorthAngle { get; set; } = new ProjectTrueNorthAngle();

        /// <summary>
        /// Da li je lokacija na kojoj se radi u unutarnjoj urbanoj zoni ili je u okolini.
        /// </summary>
        public LocationInnerCity LocationInnerCity { get; set; } = new LocationInnerCity();

        /// <summary>
        /// Preglasava površinu parcele koja se raspoređuje u polju optimizacije.
        /// Ovaj parametar je definiran zbog optimizacijskih prelilmitiranja rješenja.
        /// Može se i pokazati korisnim ako korisnik nije zadovoljan površinom spomenutog
        /// parametra u rezultatima generativnog sustava. Korištenjem ovog parametra, 
        /// korisnik može monitorirati generative logiku i tako derivirati logička omjerna
        /// pravila inicijalnih međusolucija u rezultatima generiranja.
        /// </summary>
        public ProjectPlotAreaOverride AreaOverride { get; set; } = new ProjectPlotAreaOverride();

        /// <summary>
        /// Ciljana površina za optimizacije položaja i odnosa stambenih jedinki.
        /// </summary>
        public ProjectTargetUsableArea TargetUsableArea { get; set; } = new ProjectTargetUsableArea();

        /// <summary>
        /// Maksimalna FZP zauzetost parcele s novim građevinama.
        /// </summary>
        public ProjectBuildAreaRatioLimit BuildAreaRatioLimit { get; set; } = new ProjectBuildAreaRatioLimit();

        /// <summary>
        /// Maksimalna dozvoljena visina zgrade.
        /// </summary>
        public ProjectBuildingHeightLimit BuildingHeightLimit { get; set; } = new ProjectBuildingHeightLimit();
        
        /// <summary>
        /// Definira koliki postotak zelene površine je potrebno 
        /// u odnosu na korisnu površinu projektne parcele.
        /// </summary>
        public ProjectGreenAreaRequired GreenAreaRequired { get; set; } = new ProjectGreenAreaRequired();

        /// <summary>
        /// Zadaje maksimalnu razinu izgrađenosti projektne parcele.
        /// </summary>
        public ProjectFloorAreaRatioLimit FloorAreaRatioLimit { get; set; } = new ProjectFloorAreaRatioLimit();
        
        /// <summary>
        /// Definiranje koliki omjer tlocrta razine pripada stambenim odnosno poslovnim jedinicama.
        /// </summary>
        public ProjectFlatAreaRatioCoefficient FlatAreaRatioCoefficient { get; set; } = new ProjectFlatAreaRatioCoefficient();

        /// <summary>
        /// Da li da projekt automatski traži analize level 1 da se linkaju na rezultat ako je moguće?
        /// </summary>
        public ProjectAnalyzeDaylight ProjectAnalyzeDaylight { get; set; } = new ProjectAnalyzeDaylight();
        
        /// <summary>
        /// Da li da projekt automatski traži analize level 2 da se linkaju na rezultat ako je moguće?
        /// </summary>
        public ProjectAnalyzeObstruction AnalyzeObstruction { get; set; } = new ProjectAnalyzeObstruction();
        
        /// <summary>
        /// Minimalna udaljenost između zgrada u novom projektu.
        /// </summary>
        public ProjectMinimumDistanceBetweenBuildings MinimumDistanceBetweenBuildings { get; set; } = new ProjectMinimumDistanceBetweenBuildings();

        /// <summary>
        /// Kreira staticnu inicijalizacijsku metodu za vraćanje instance s polaznim postavkama.
        /// </summary>
        public static ProjectSettings GetDefault() => new ProjectSettings();

        /// <summary>
        /// Provodi duboko kopiranje.
        /// </summary>
        public ProjectSettings CloneProjectSettings() => CloneSettings() as ProjectSettings;

        /// <summary>
        /// Prepravlja ove postavke u JSON zapis.
        /// </summary>
        public string ToJson()
        {
            // Output uses the custom resolver, while FromJson parses with default settings.
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new WritablePropertiesOnlyResolver();
            // Year, AreaOverride, TargetUsableArea, BuildingHeightLimit, GreenAreaRequired and
            // ProjectAnalyzeDaylight are written too, although only some project parameters are in
            // the solution value list.
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Dekonstruira JSON zapis u instancu ovih postavki.
        /// </summary>
        public static ProjectSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<ProjectSettings>(jsonString);

        /// <summary>
        /// Vraća tekstualni zapis o parametrima u ovom sustavu.
        /// Vrlo je kompaktan, te nije pretjerano koristan u ispisu u konzolu
        /// za debug namjenu, nego jednostavno ljudima da vide koje su im
        /// postavke u parametrima. Formatirani tekst za ljude.
        /// </summary>
        public override string ToString()
        {
            // Same as the base ToString, one parameter per line.
            return string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
        }
    }
}
