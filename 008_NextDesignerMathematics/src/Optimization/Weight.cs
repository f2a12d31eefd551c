/*
 * Holds named non-negative weights whose total is positive. Rating.GetAverage uses them as the
 * divisor and as per-key multipliers. Validation happens once, in the constructor, through the
 * private setter. The rest of the class renders the weights as a markdown table or a string map,
 * and sums them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerMathematics.Optimization {
    public class Weight : IProperties {

        /// <summary>
        /// Unlike Rating and Result, this is a plain Dictionary, so ToString rows follow dictionary
        /// order and not sorted order.
        /// </summary>
        private Dictionary<string, double> _values;

        public Dictionary<string, double> Values {
            get { return this._values; }
            // Non-empty and non-negative alone would still allow {a:0, b:0}. The sum check rejects
            // that, so GetSum never returns zero for a divisor.
            private set {
                if (value.Keys.Count == 0)
                    throw new ArgumentException("There should be at least one weight");

                foreach (double weights in value.Values) {
                    if (weights < 0.0)
                        throw new ArgumentException("Every weight value should be >= 0.0");
                }

                if (value.Sum(weight => weight.Value) <= 0.0)
                    throw new ArgumentException("Weight sum should be > 0.0");

                this._values = value;
            }
        }


        public Weight(Dictionary<string, double> values) {
            this.Values = values;
        }


        public override string ToString() {
            StringBuilder result = new StringBuilder();

            result.Append("### Weight");
            result.Append("\n\n");

            result.Append("| Weight Name | Weight Value |");
            result.Append("\n");
            result.Append("| ----------- | ------------ |");
            result.Append("\n");

            foreach (KeyValuePair<string, double> value in this.Values) {
                result.Append("| " + value.Key + " | " + value.Value.ToStringReport() + " |");
                result.Append("\n");
            }

            result.Append("\n");

            return result.ToString();
        }

        public Dictionary<string, string> ToProperties() {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (var value in this.Values) {
                result.Add(value.Key, value.Value.ToStringReport());
            }

            return result;
        }

        /// <summary>
        /// Recomputed on every call.
        /// </summary>
        public double GetSum() {
            return this.Values.Sum(weight => weight.Value);
        }
    }
}
