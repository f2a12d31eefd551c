/*
 * Holds the union of the grid and split parcel settings: the rotation and cell size ranges plus
 * the division spacing, the direction variance sample count and angle range, and the maximum area.
 * The fields match those of SolveByGridSettings and SolveBySplitSettings, and their JSON names are
 * identical. As in those classes, the constructor sets every property once, and Newtonsoft.Json
 * handles both serialization and deserialization.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;

namespace CallaNex.SolverSettings.ParcelSolverSettings
{
    public class SolveByGridAndBySplitSettings : IJsonConvertable
    {
        public Interval1D RotationAngleInterval { get; }
        public Interval1D CellSizeInterval { get; }
        public double DivisionSpacing { get; }
        public int DirectionVarianceSampleCount { get; }
        public Interval1D DivisionDirectionVarianceAngleInterval { get; }
        public double MaxArea { get; }

        /// <summary>
        /// Values are stored unchecked, so a zero or negative sample count, spacing or area passes
        /// through unchanged.
        /// </summary>
        [JsonConstructor]
        public SolveByGridAndBySplitSettings(Interval1D rotationAngleInterval, Interval1D cellSizeInterval, double divisionSpacing, int directionVarianceSampleCount, Interval1D divisionDirectionVarianceAngleInterval, double maxArea)
        {
            RotationAngleInterval = rotationAngleInterval;
            CellSizeInterval = cellSizeInterval;
            DivisionSpacing = divisionSpacing;
            DirectionVarianceSampleCount = directionVarianceSampleCount;
            DivisionDirectionVarianceAngleInterval = divisionDirectionVarianceAngleInterval;
            MaxArea = maxArea;
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Returns null for a JSON null literal and throws on malformed text.
        /// </summary>
        public static SolveByGridAndBySplitSettings FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SolveByGridAndBySplitSettings>(jsonString);
        }
    }
}
