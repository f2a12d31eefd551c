/*
 * Immutable start and end pair of System.Drawing colours with no range check or interpolation of
 * its own. It clones, prints both colours, and serializes to and from JSON through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Interfaces;
using System.Drawing;

namespace NextDesignerMathematics.Data
{
    public readonly struct IntervalColor : IJsonConvertable, IClone<IntervalColor>
    {
        public Color Start { get; }
        public Color End { get; }

        public IntervalColor(Color start, Color end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// System.Drawing.Color is a struct, so the clone holds copies of both colour values.
        /// </summary>
        public IntervalColor Clone()
        {
            return new IntervalColor(Start, End);
        }

        public override string ToString()
        {
            return $"IntervalColor: {Start} <-> {End}";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IntervalColor FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<IntervalColor>(jsonString);
        }
    }
}
