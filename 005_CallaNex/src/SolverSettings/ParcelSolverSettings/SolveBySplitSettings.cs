/*
 * Holds the split parcel settings: a rotation angle range, the division spacing, a sample count
 * and angle range for direction variance, and a maximum area. All are get-only and fixed at
 * construction. The JSON form uses the same property names as SolveByGridAndBySplitSettings.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;

namespace CallaNex.SolverSettings.ParcelSolverSettings
{
    public class SolveBySplitSettings : IJsonConvertable
    {
        public Interval1D RotationAngleInterval { get; }
        public double DivisionSpacing { get; }
        public int DirectionVarianceSampleCount { get; }
        public Interval1D DivisionDirectionVarianceAngleInterval { get; }
        public double MaxArea { get; }

        /// <summary>
        /// Newtonsoft.Json binds JSON keys to these parameters by name. A key it cannot find gets
        /// the type's default, such as zero for the count.
        /// </summary>
        [JsonConstructor]
        public SolveBySplitSettings(Interval1D rotationAngleInterval, double divisionSpacing, int directionVarianceSampleCount, Interval1D divisionDirectionVarianceAngleInterval, double maxArea)
        {
            RotationAngleInterval = rotationAngleInterval;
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
        /// Returns null when the JSON is the literal null.
        /// </summary>
        public static SolveBySplitSettings FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<SolveBySplitSettings>(jsonString);
        }
    }
}
