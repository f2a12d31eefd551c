/*
 * Holds four ranges: rotation angle, building axis length, gap length between buildings and
 * distance between rows. Each is stored as an Interval1D in a get-only property set once by the
 * constructor. ToJson writes all four through Newtonsoft.Json, and FromJson rebuilds an instance
 * by passing the JSON values to that constructor.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;

namespace CallaNex.SolverSettings.BuildingRailSolverSettings
{
    public class SolveByRowsSettings : IJsonConvertable
    {
        public Interval1D RotationAngleInterval { get; }
        public Interval1D BuildingAxisLengthInterval { get; }
        public Interval1D BuildingGapsLengthInterval { get; }
        public Interval1D DistanceBetweenRowsInterval { get; }

        /// <summary>
        /// JSON property names must match these parameter names for the values to reach the
        /// properties. A key missing from the JSON gets the parameter type's default value.
        /// </summary>
        [JsonConstructor]
        public SolveByRowsSettings(Interval1D rotationAngleInterval,
            Interval1D buildingAxisLengthInterval,
            Interval1D buildingGapsLengthInterval,
            Interval1D distanceBetweenRowsInterval)
        {
            RotationAngleInterval = rotationAngleInterval;
            BuildingAxisLengthInterval = buildingAxisLengthInterval;
            BuildingGapsLengthInterval = buildingGapsLengthInterval;
            DistanceBetweenRowsInterval = distanceBetweenRowsInterval;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A JSON null literal returns null instead of an instance.
        /// </summary>
        public static SolveByRowsSettings FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SolveByRowsSettings>(jsonString);
        }
    }
}
