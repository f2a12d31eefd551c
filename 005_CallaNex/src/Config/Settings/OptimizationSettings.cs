namespace CallaNex.Config.Settings
{
    using CallaNex.Config.Parameters;
    using CallaNex.Config.Parameters.Optimization;
    using CallaNex.Extensions;
    using Newtonsoft.Json;
    using System;
    using System.Linq;

    /// <summary>
    /// Kreiranje postavki optimizacijskog algoritma.
    /// </summary>
    public class OptimizationSettings : SettingsBase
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
        public override string Description => "Contains parameters that define the optimization process.";

        /// <summary>
        /// Unikatan GUID ovog pozadinskog sustava postavki.
        /// </summary>
        public override Guid Guid => new Guid("d952efc8-84bd-483c-be18-b26c483b0498");

        /// <summary>
        /// Sjemenka za generiranje randomizacija. Koristi se za osigurani
        /// rekonstruiran rezultat optimizacije pri višesokratnim generativnim pokusima.
        /// </summary>
        public OptimizationSeed Seed { get; set; } = new OptimizationSeed();

        /// <summary>
        /// Količina iteracija optimizacijskog algoritma.
        /// </summary>
        public OptimizationIterations Iterations { get; set; } = new OptimizationIterations();

        /// <summary>
        /// Veličina prve generacije od koje počinje prva iteracija optimizacije.
        /// </summary>
        public OptimizationFirstSize FirstSize { get; set; } = new OptimizationFirstSize();
        
        /// <summary>
        /// Veličina svake nove generacije rješenja koja pridolazi u roditelja na kraju
        /// svake iteracije optimizacijskog algoritma.
        /// </summary>
        public OptimizationOffspringSize OffspringSize { get; set; } = new OptimizationOffspringSize();
        
        /// <summary>
        /// Veličina maksimalne populacije koja održava generaciju roditelja.
        /// </summary>
        public OptimizationPopulationSize PopulationSize { get; set; } = new OptimizationPopulationSize();

        /// <summary>
        /// Maksmimalan broj rješenja koji će se sa optimizacije 
        /// uključiti na ekran za evaluaciju korisniku.
        /// </summary>
        public OptimizationDisplayCount OptimizationDisplayCount { get; set; } = new OptimizationDisplayCount();

        /// <summary>
        /// Ukupna količina rješenja koja ukupno evaluira optimizacijski algoritam.
        /// </summary>
        public OptimizationGeneratedSolutionsLimit SolutionsLimit { get; set; } = new OptimizationGeneratedSolutionsLimit();

        /// <summary>
        /// Vjerojatnost mutacije ove specificirane jedinke.
        /// </summary>
        public OptimizationMutationProbability MutationProbability { get; set; } = new OptimizationMutationProbability();

        /// <summary>
        /// Vjerojatnost mutacije svake pojedine gena-vrijednosti u odabranoj jedinki
        /// za njezin sljedeći izgled.
        /// </summary>
        public OptimizationMutationRate MutationRate { get; set; } = new OptimizationMutationRate();
        
        /// <summary>
        /// Faktor uzglađivanja tijekom mutacije, interpreter varijation koeficijenta.
        /// </summary>
        public OptimizationMutationSmoothingFactor MutationSmoothingFactor { get; set; } = new OptimizationMutationSmoothingFactor();
        
        /// <summary>
        /// Tournament size for mutation.
        /// </summary>
        public OptimizationMutationTournamentSize MutationTournamentSize { get; set; } = new OptimizationMutationTournamentSize();

        /// <summary>
        /// Vjerojatnost križanja pri pripremi nove generacije.
        /// </summary>
        public OptimizationCrossoverProbability CrossoverProbability { get; set; } = new OptimizationCrossoverProbability();

        /// <summary>
        /// Parametar koji kontrolira poremećivanje geja za novu generaciju.
        /// </summary>
        public OptimizationCrossoverDistributionIndex CrossoverDistributionIndex { get; set; } = new OptimizationCrossoverDistributionIndex();

        /// <summary>
        /// "Mi" parametar koji je upravljački za veličinu promjene četnog tijekom
        /// rekombinacije u diferencijalnoj evoluciji.
        /// </summary>
        public OptimizationCrossoverMiParameter CrossoverMiParameter { get; set; } = new OptimizationCrossoverMiParameter();
        
        /// <summary>
        /// Tournament size for crossover.
        /// </summary>
        public OptimizationCrossoverTournamentSize CrossoverTournamentSize { get; set; } = new OptimizationCrossoverTournamentSize();

        /// <summary>
        /// Svi algoritmi jednoobjektne optimizacije u ovoj biblioteci imaju u sebi implementirane funkcije 
        /// deljenja čestica. Ova postavka definira granicu udaljenosti genetskih brojčanih razlika za 
        /// klasificiranje, rješenja će se smatrati ekvivalentnim ako su im brojčane razlike manje od ove
        /// vrijednosti.
        /// </summary>
        public OptimizationGeneticDifferenceTreshold GeneticDifferenceTreshold { get; set; } = new OptimizationGeneticDifferenceTreshold();

        /// <summary>
        /// Kad optimizacija konvergira do rješenja i počne polako ljenčariti, biti će
        /// dosta ponavljajućih generacija kojima u objektivu nema neke značajne razlike.
        /// S obzirom da gradacije domena mogu biti sitne i precizne, ukupna količina
        /// generacija bez poboljšanja se može uvjetno zaokružiti. Ako je razlika u
        /// objektivnim vrijednostima matematičkog tipa float manja od ove postavke,
        /// to će se smatrati nebitnim poboljšanjem. 
        /// </summary>
        public OptimizationObjectivesImprovementTreshold ObjectivesImprovementTreshold { get; set; } = new OptimizationObjectivesImprovementTreshold();

        /// <summary>
        /// Da li se kažnjavaju zgrade izvan zone gradnje.
        /// </summary>
        public OptimizationPenalizeBuildingsOutsideBuildingZone PenalizeBuildingsOutsideBuildingZone { get; set; } = new OptimizationPenalizeBuildingsOutsideBuildingZone();
        
        /// <summary>
        /// Da li algoritam nakon normalnog genetskog poboljšanja treba da učini manipulaciju
        /// lokalne promjene pozicije i rotacije za mikro-poboljšanja. Povećava točnost, ali
        /// u pravilu značajno povećava vrijeme izračuna.
        /// </summary>
        public OptimizationFineTuningStage FineTuningStage { get; set; } = new OptimizationFineTuningStage();
        
        /// <summary>
        /// Tip funkcije privlačnosti odnosno korisne transformacije iz matematičke
        /// funkcije u brojčano reprezentativnu ocjenu kvalitete.
        /// </summary>
        public OptimizationFitnessFunction FitnessFunction { get; set; } = new OptimizationFitnessFunction();
        
        /// <summary>
        /// Strategija koja se koristi pri pronalaženju geneske podobnosti te izmjenu fitness
        /// vrijednosti s obzirom na neobjektivne evaluacije. Za više info 
        /// na sljedećoj enum postavci @see OptimizationGeneSharingStrategy.
        /// </summary>
        public OptimizationGeneSharingStrategy GeneSharingStrategy { get; set; } = new OptimizationGeneSharingStrategy();
        
        /// <summary>
        /// Prag sličnosti za grupiranje rješenja u klaster.
        /// </summary>
        public OptimizationSimilarityClusterThreshold SimilarityClusterThreshold { get; set; } = new OptimizationSimilarityClusterThreshold();
        
        /// <summary>
        /// Prag sličnosti od kojeg se rješenja smatraju identičnima.
        /// </summary>
        public OptimizationSimilarityIdentityThreshold SimilarityIdentityThreshold { get; set; } = new OptimizationSimilarityIdentityThreshold();
        
        /// <summary>
        /// Razmak uzorkovanja pri usporedbi sličnosti rješenja.
        /// </summary>
        public OptimizationSimilaritySamplingSpacing SimilaritySamplingSpacing { get; set; } = new OptimizationSimilaritySamplingSpacing();

        /// <summary>
        /// Kreira staticnu inicijalizacijsku metodu za vraćanje instance s polaznim postavkama.
        /// </summary>
        public static OptimizationSettings GetDefault() => new OptimizationSettings();

        /// <summary>
        /// Provodi duboko kopiranje.
        /// </summary>
        public OptimizationSettings CloneOptimizationSettings() => CloneSettings() as OptimizationSettings;

        /// <summary>
        /// Prepravlja ove postavke u JSON zapis.
        /// </summary>
        public string ToJson()
        {
            // This resolver applies only on output. FromJson reads with default settings and
            // relies on the settable parameter properties.
            var settings = new JsonSerializerSettings();
            settings.ContractResolver = new WritablePropertiesOnlyResolver();
            // All optimization parameters are written. None of them is in either solution input
            // list in SettingsBase.
            return JsonConvert.SerializeObject(this, Formatting.Indented, settings);
        }

        /// <summary>
        /// Dekonstruira JSON zapis u instancu ovih postavki.
        /// </summary>
        public static OptimizationSettings FromJson(string jsonString) => JsonConvert.DeserializeObject<OptimizationSettings>(jsonString);

        /// <summary>
        /// Vraća tekstualni zapis o parametrima u ovom sustavu.
        /// Vrlo je kompaktan, te nije pretjerano koristan u ispisu u konzolu
        /// za debug namjenu, nego jednostavno ljudima da vide koje su im
        /// postavke u parametrima. Formatirani tekst za ljude.
        /// </summary>
        public override string ToString()
        {
            // Same as the base ToString: one parameter per line, in reflection order.
            return string.Join("\n", GetParameters().Select(p => p.ToString()).ToArray());
        }
    }
}
