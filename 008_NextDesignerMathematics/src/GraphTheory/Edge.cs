/*
 * Represents a directed edge between two integer node indexes, with an optional weight and an
 * optional payload of type T. If no weight is given it is 0.0, and if no Data is given it stays
 * default(T). Edges round-trip through Newtonsoft.Json and compare by indexes and weight within
 * tolerance.
 */
using Newtonsoft.Json;

using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerMathematics.GraphTheory {
    public class Edge<T> : IJsonConvertable {

        public int StartIndex { get; }
        public int EndIndex { get; }
        public double Weight { get; }
        /// <summary>
        /// A null Data is left out of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public T Data { get; set; }


        public Edge(int startIndex, int endIndex) {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Weight = 0.0;
        }

        public Edge(int startIndex, int endIndex, double weight) {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Weight = weight;
        }

        /// <summary>
        /// FromJson builds edges through this constructor, which matches JSON properties to
        /// parameters by name.
        /// </summary>
        [JsonConstructor]
        public Edge(int startIndex, int endIndex, double weight, T data) {
            this.StartIndex = startIndex;
            this.EndIndex = endIndex;
            this.Weight = weight;
            this.Data = data;
        }



        /// <summary>
        /// A weight within tolerance of zero counts as unweighted: edge 1→2 prints "1 --&gt; 2";
        /// otherwise the weight appears between the arrows.
        /// </summary>
        public override string ToString() {
            if (this.Weight.NumericalToleranceEquals(0))
                return this.StartIndex.ToString() + " --> " + this.EndIndex.ToString();
            else
                return this.StartIndex.ToString() + " -- " + this.Weight.ToStringReport() + " --> " + this.EndIndex.ToString();
        }

        public string ToJson() {
            return JsonConvert.SerializeObject(this);
        }

        public static Edge<T> FromJson(string jsonString) {
            return JsonConvert.DeserializeObject<Edge<T>>(jsonString);
        }

        /// <summary>
        /// Data is ignored, so edges with different payloads can still compare equal.
        /// </summary>
        public bool NumericalToleranceEqualsWithoutData(Edge<T> another) {
            if (another.StartIndex != this.StartIndex)
                return false;
            if (another.EndIndex != this.EndIndex)
                return false;
            if (another.Weight.NumericalToleranceEquals(this.Weight) == false)
                return false;

            return true;
        }

        /// <summary>
        /// Data is passed unchanged, so a reference-type payload is shared by both edges.
        /// </summary>
        public Edge<T> GetReversed() {
            return new Edge<T>(this.EndIndex, this.StartIndex, this.Weight, this.Data);
        }
    }
}
