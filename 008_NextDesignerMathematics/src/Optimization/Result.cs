/*
 * Holds named non-negative factor values, such as measured design outcomes, in sorted key order,
 * with an optional identifier. Clones copy the dictionary, so callers can change a copy without
 * touching the original. Several helpers build on KeysEquals: tolerance equality, value
 * replacement, and the per-key maximum across a list. ToRating divides each factor by the matching
 * factor of a perfect Result to produce a Rating. Merge joins disjoint Results into one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Newtonsoft.Json;

using NextDesignerMathematics.Converters;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerMathematics.Optimization {
    public class Result : IProperties, IClone<Result> {

        private SortedDictionary<string, double> _factors;

        public SortedDictionary<string, double> Factors {
            get { return this._factors; }
            // Only negative values are rejected; unlike Rating, an empty set of factors is
            // allowed. The dictionary is stored as passed.
            private set {
                foreach (KeyValuePair<string, double> factor in value) {
                    if (factor.Value < 0.0)
                        throw new ArgumentException("All factors should be >= 0.0");
                }

                this._factors = value;
            }
        }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Identifier { get; }


        public Result(SortedDictionary<string, double> factors) {
            this.Factors = factors;
        }

        [JsonConstructor]
        public Result(SortedDictionary<string, double> factors, string identifier) {
            this.Factors = factors;
            this.Identifier = identifier;
        }


        /// <summary>
        /// Copies the entries into a new dictionary, so changing the clone's factors leaves this
        /// instance unchanged.
        /// </summary>
        public Result Clone() {
            SortedDictionary<string, double> factors = new SortedDictionary<string, double>();
            foreach (var factor in this.Factors) {
                factors.Add(factor.Key, factor.Value);
            }

            return new Result(factors, this.Identifier);
        }

        /// <summary>
        /// Same copy as Clone, but the new Result has a null identifier.
        /// </summary>
        public Result CloneWithoutIdentifier() {
            SortedDictionary<string, double> factors = new SortedDictionary<string, double>();
            foreach (var factor in this.Factors) {
                factors.Add(factor.Key, factor.Value);
            }

            return new Result(factors);
        }

        public override string ToString() {
            StringBuilder result = new StringBuilder();

            string header = (this.Identifier == null) ? "### Result" : "### " + this.Identifier + " Result";
            result.Append(header);
            result.Append("\n\n");

            result.Append("| Factor Name | Factor Value |");
            result.Append("\n");
            result.Append("| ----------- | ------------ |");
            result.Append("\n");

            foreach (KeyValuePair<string, double> factor in this.Factors) {
                result.Append("| " + factor.Key + " | " + factor.Value.ToStringReport() + " |");
                result.Append("\n");
            }

            result.Append("\n");

            return result.ToString();
        }

        public Dictionary<string, string> ToProperties() {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (KeyValuePair<string, double> factor in this.Factors) {
                result.Add(factor.Key, factor.Value.ToStringReport());
            }

            return result;
        }

        /// <summary>
        /// Identifiers must both be null or be equal as strings compared ordinally.
        /// </summary>
        public bool NumericalToleranceEquals(Result another) {
            if (AreBothIdentifiersSame(this.Identifier, another.Identifier) == false)
                return false;

            return this.NumericalToleranceEqualsWithoutIdentifiers(another);
        }

        /// <summary>
        /// KeysEquals makes the another.Factors lookup below safe.
        /// </summary>
        public bool NumericalToleranceEqualsWithoutIdentifiers(Result another) {
            if (this.KeysEquals(another) == false)
                return false;

            foreach (KeyValuePair<string, double> factor in this.Factors) {
                if (factor.Value.NumericalToleranceEquals(another.Factors[factor.Key]) == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// The replacing keys must be a subset of this Result's keys. Example: {a:1, b:2} replaced
        /// by {b:5} gives {a:1, b:5}, and this Result's identifier is kept. The replacing values
        /// already passed the non-negative check when their Result was constructed.
        /// </summary>
        public Result GetWithReplacedValues(Result replacingValues) {
            if (this.ContainKeysFrom(replacingValues) == false)
                throw new ArgumentException("During GetWithReplacedValues there are factors that doesn't exist in the replacing Result");

            Result result = this.Clone();

            foreach (var factor in replacingValues.Factors) {
                result.Factors[factor.Key] = factor.Value;
            }

            return result;
        }

        /// <summary>
        /// Copies the factors and attaches the given identifier, which may be null.
        /// </summary>
        public Result GetWithReplacedIdentifier(string replacingIdentifier) {
            return new Result(this.CloneWithoutIdentifier().Factors, replacingIdentifier);
        }

        /// <summary>
        /// Tests whether the keys of anotherResult are a subset of this Result's keys; an empty
        /// anotherResult always passes.
        /// </summary>
        public bool ContainKeysFrom(Result anotherResult) {
            return anotherResult.Factors.Keys.All(this.Factors.ContainsKey);
        }

        /// <summary>
        /// Equal counts plus the subset test mean the key sets are identical.
        /// </summary>
        public bool KeysEquals(Result anotherResult) {
            if (this.Factors.Count != anotherResult.Factors.Count)
                return false;

            return this.ContainKeysFrom(anotherResult);
        }

        /// <summary>
        /// An empty list throws and a single Result returns true; every other Result is compared
        /// with the first.
        /// </summary>
        public static bool KeysEquals(List<Result> results) {
            if (results.Count < 1)
                throw new ArgumentException("Cannot check KeysEquals for empty list of Results");

            Result one = results[0];

            for (int i = 1; i < results.Count; i++) {
                if (one.KeysEquals(results[i]) == false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Scores each factor against the perfect value, and undershoot and overshoot are penalised
        /// alike. Example with pV = 10: fV = 8 gives 0.8, and fV = 12 gives 0.8 too. fV = 25 comes
        /// out below zero and is clamped to 0. The identifier carries over to the Rating.
        /// </summary>
        public Rating ToRating(Result perfectResult) {
            // Nouns check
            if (this.KeysEquals(perfectResult) == false)
                throw new ArgumentException("Perfect Result's names should match Result's names to convert it to Rating");

            SortedDictionary<string, double> grades = new SortedDictionary<string, double>();
            foreach (KeyValuePair<string, double> factor in this.Factors) {
                double fV = factor.Value;
                double pV = perfectResult.Factors[factor.Key];

                double grade = fV / pV;

                // Here D / pV equals grade − 1, so the grade becomes 2 − fV/pV and mirrors the
                // overshoot below 1.
                if (grade > 1) {
                    double D = fV - pV;
                    grade = 1 - D / pV;
                }

                // The clamp keeps every grade at or above 0, which the Rating setter requires.
                if (grade < 0) {
                    grade = 0;
                }

                grades.Add(factor.Key, grade);
            }

            Rating rating = new Rating(grades, identifier: this.Identifier);

            return rating;
        }

        /// <summary>
        /// Factor names must be distinct across all inputs, because a repeated name makes
        /// SortedDictionary.Add throw. Identifiers are dropped, and an empty list yields an empty
        /// Result.
        /// </summary>
        public static Result Merge(List<Result> results) {
            SortedDictionary<string, double> factors = new SortedDictionary<string, double>();

            foreach (var result in results) {
                foreach (var factor in result.Factors) {
                    factors.Add(factor.Key, factor.Value);
                }
            }

            return new Result(factors);
        }

        /// <summary>
        /// Gives the per-key maximum. Example: {a:1, b:5} and {a:3, b:2} give {a:3, b:5}. Equal key
        /// sets guarantee that the lookup below succeeds.
        /// </summary>
        public static Result GetMaxValues(List<Result> results) {
            if (results.Count < 1)
                throw new ArgumentException("There should be at least one Result to get maximum values");
            
            if (KeysEquals(results) == false)
                throw new ArgumentException("To get maximum values for list of Results they have to have the same Factors' names");

            // Starting from a copy leaves results[0] unchanged.
            Result maxValues = results[0].CloneWithoutIdentifier();
            for (int i = 1; i < results.Count; i++) {
                foreach (var factor in results[i].Factors) {
                    double max = maxValues.Factors[factor.Key];
                    double current = factor.Value;

                    if (current > max) {
                        maxValues.Factors[factor.Key] = current;
                    }
                }
            }

            return maxValues;
        }


        //PRIVATE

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
