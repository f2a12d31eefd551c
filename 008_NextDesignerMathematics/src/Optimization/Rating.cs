/*
 * Holds a set of named grades, each between 0.0 and 1.0, kept in sorted key order. The private
 * setter validates the grades once, when a constructor runs. After that, the class renders the
 * grades as a markdown table or a string map and compares them with other ratings within
 * tolerance. It also checks whether key sets match those of another Rating, a Weight or a list,
 * and computes a plain or weighted average. Result.ToRating is one producer of Ratings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

using NextDesignerMathematics.Data;
using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerMathematics.Optimization {
    public class Rating : IProperties {

        private SortedDictionary<string, double> _grades;

        public SortedDictionary<string, double> Grades {
            get { return this._grades; }
            // Rejects an empty set and any grade outside the 0.0–1.0 interval. The dictionary is
            // stored as passed, not copied.
            private set {
                if (value.Keys.Count == 0)
                    throw new ArgumentException("There should be at least one grade");

                Interval1D criterion = new Interval1D(0.0, 1.0);
                foreach (double grade in value.Values) {
                    if (grade.IsInside(criterion) == false)
                        throw new ArgumentException("Every grade should be in range 0.0 - 1.0");
                }

                this._grades = value;
            }
        }
        /// <summary>
        /// Identifier may be null; it is then left out of the JSON and ToString uses a generic
        /// header.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Identifier { get; }


        public Rating(SortedDictionary<string, double> grades) { this.Grades = grades; }

        [JsonConstructor]
        public Rating(SortedDictionary<string, double> grades, string identifier) {
            this.Grades = grades;
            this.Identifier = identifier;
        }


        /// <summary>
        /// Builds a markdown heading plus a two-column table, with one row per grade in sorted key
        /// order.
        /// </summary>
        public override string ToString() {
            StringBuilder result = new StringBuilder();

            string header = (this.Identifier == null) ? "### Rating" : "### " + this.Identifier + " Rating";
            result.Append(header);
            result.Append("\n\n");

            result.Append("| Grade Name | Grade Value |");
            result.Append("\n");
            result.Append("| ---------- | ----------- |");
            result.Append("\n");

            foreach (KeyValuePair<string, double> grade in this.Grades) {
                result.Append("| " + grade.Key + " | " + grade.Value.ToStringReport() + " |");
                result.Append("\n");
            }

            result.Append("\n");

            return result.ToString();
        }

        /// <summary>
        /// Grade keys are already unique, so Add cannot hit a duplicate here.
        /// </summary>
        public Dictionary<string, string> ToProperties() {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (KeyValuePair<string, double> grade in this.Grades) {
                result.Add(grade.Key, grade.Value.ToStringReport());
            }

            return result;
        }

        /// <summary>
        /// Identifiers must both be null or be equal as strings compared ordinally; only then are
        /// the grades compared.
        /// </summary>
        public bool NumericalToleranceEquals(Rating another) {
            if (AreBothIdentifiersSame(this.Identifier, another.Identifier) == false)
                return false;

            return this.NumericalToleranceEqualsWithoutIdentifiers(another);
        }

        /// <summary>
        /// Checking the key sets first ensures that the lookup in another.Grades below always finds
        /// each key.
        /// </summary>
        public bool NumericalToleranceEqualsWithoutIdentifiers(Rating another) {
            if (this.KeysEquals(another) == false)
                return false;

            foreach (KeyValuePair<string, double> grade in this.Grades) {
                if (grade.Value.NumericalToleranceEquals(another.Grades[grade.Key]) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Equal counts plus every grade key being present in the weight means the two key sets are
        /// identical, because keys are unique.
        /// </summary>
        public bool KeysEquals(Weight weight) {
            if (this.Grades.Count == weight.Values.Count)
                return this.Grades.Keys.All(weight.Values.ContainsKey);
            else
                return false;
        }

        public bool KeysEquals(Rating another) {
            if (this.Grades.Count == another.Grades.Count)
                return this.Grades.Keys.All(another.Grades.ContainsKey);
            else
                return false;
        }

        /// <summary>
        /// Comparing every rating against the first is enough, because equal key sets are
        /// transitive. A one-element list returns true and an empty list throws.
        /// </summary>
        public static bool KeysEquals(List<Rating> ratings) {
            if (ratings.Count < 1)
                throw new ArgumentException("Cannot check KeysEquals for empty list of Ratings");

            Rating one = ratings[0];

            for (int i = 1; i < ratings.Count; i++) {
                if (one.KeysEquals(ratings[i]) == false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The setter forbids empty grades, so the count is never zero. Example: grades 0.2, 0.6
        /// and 1.0 give 1.8 / 3 = 0.6.
        /// </summary>
        public double GetAverage() {
            return this.Grades.Sum(grade => grade.Value) / this.Grades.Count;
        }

        /// <summary>
        /// Gives a weighted mean. Example: a = 0.5 with weight 1 and b = 1.0 with weight 3 gives
        /// (0.5 + 3.0) / 4 = 0.875. Weight guarantees a positive sum.
        /// </summary>
        public double GetAverage(Weight weight) {
            if (this.KeysEquals(weight) == false)
                throw new ArgumentException("Weight names does not match Rating names");

            return this.Grades.Sum(grade => grade.Value * weight.Values[grade.Key]) / weight.GetSum();
        }

        /// <summary>
        /// Both arrays follow the sorted key order, so grades[i] belongs to names[i].
        /// </summary>
        public (double[] grades, string[] names) ToDoubleStringData() {
            int count = this.Grades.Count;
            double[] grades = new double[count];
            string[] names = new string[count];

            int i = 0;
            foreach (var grade in this.Grades) {
                grades[i] = grade.Value;
                names[i] = grade.Key;
                i++;
            }

            return (grades, names);
        }


        // PRIVATE

        private static bool AreBothIdentifiersSame(string a, string b) {
            // Check identifiers
            if (a == null) {
                if (b == null)
                    return true;
                else
                    return false;
            } else {
                if (b == null)
                    return false;
                else {
                    if (a.Equals(b) == false)
                        return false;
                }
            }

            return true;
        }
    }

}
