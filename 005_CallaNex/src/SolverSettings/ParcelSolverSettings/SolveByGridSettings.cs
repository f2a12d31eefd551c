/*
 * Holds only a rotation angle range and a cell size range. These are set once through the
 * constructor and round-tripped through JSON with Newtonsoft.Json.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;

namespace CallaNex.SolverSettings.ParcelSolverSettings
{
    public class SolveByGridSettings : IJsonConvertable
    {
        public Interval1D RotationAngleInterval { get; }
        public Interval1D CellSizeInterval { get; }
        /// <summary>
        /// Deserialization goes through this constructor because the properties have no setters.
        /// </summary>
        [JsonConstructor]
        public SolveByGridSettings(Interval1D rotationAngleInterval, Interval1D cellSizeInterval)
        {
            RotationAngleInterval = rotationAngleInterval;
            CellSizeInterval = cellSizeInterval;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// A JSON null literal yields null.
        /// </summary>
        public static SolveByGridSettings FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SolveByGridSettings>(jsonString);
        }
    }
}
