/*
 * Holds the building width and level height ranges and the level count bounds as get-only
 * properties that are set once in the constructor. ToJson and FromJson round-trip these properties
 * through Newtonsoft.Json.
 */
using NextDesignerMathematics.Interfaces;
using NextDesignerMathematics.Data;
using Newtonsoft.Json;

namespace CallaNex.SolverSettings.BuildingMassSolverSettings
{
    public class SolveByOffsetSettings : IJsonConvertable
    {
        public Interval1D BuildingWidthInterval { get; }
        public int MinNumberOfLevels { get; }
        public int MaxNumberOfLevels { get; }
        public Interval1D LevelHeightInterval { get; }

        /// <summary>
        /// Newtonsoft.Json uses this constructor on read because the properties have no setters,
        /// and it matches parameters to JSON names by name. Values are stored as given, so nothing
        /// checks that the minimum is at most the maximum.
        /// </summary>
        [JsonConstructor]
        public SolveByOffsetSettings(Interval1D buildingWidthInterval, int minNumberOfLevels, int maxNumberOfLevels, Interval1D levelHeightInterval)
        {
            BuildingWidthInterval = buildingWidthInterval;
            MinNumberOfLevels = minNumberOfLevels;
            MaxNumberOfLevels = maxNumberOfLevels;
            LevelHeightInterval = levelHeightInterval;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A JSON null literal returns null, and malformed text throws a JsonException.
        /// </summary>
        public static SolveByOffsetSettings FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SolveByOffsetSettings>(jsonString);
        }

    }
}
