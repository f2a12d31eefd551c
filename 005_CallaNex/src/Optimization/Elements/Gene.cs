/*
 * Represents one optimization parameter whose value is stored as a normalized fraction between 0
 * and 1 of its bounds, with the real value worked out from that fraction on demand. A discrete
 * gene rounds both the stored fraction and the real value to whole steps, and every assignment is
 * clamped to the 0–1 range. The constructors, mutation and most crossover operators draw random
 * numbers from a new OptimizationUtility built from the seed they are given, so the same seed and
 * the same inputs repeat the same result. Every operator works on a clone and returns new genes,
 * leaving the current gene unchanged. Type and bounds must be set before NormalizedValue, because
 * the setter depends on both.
 */
using System;
using System.Linq;
using CallaNex.Optimization.Enums;
using NextDesignerMathematics;
using Newtonsoft.Json;
using CallaNex.Optimization;

namespace CallaNex.Optimization.Elements
{
    /// <summary>
    /// A value is only meaningful together with its bounds. Crossover operators clone this gene, so
    /// children take this gene's bounds, type and name, not those of the other parent.
    /// </summary>
    public class Gene
    {
        // Properties

        private double _normalizedValue; //enables assigning value using NormalizedValue, when type Real

        // real value bounds

        public double LowerBound { get; set; }
        public double UpperBound { get; set; }
        /// <summary>
        /// The constructor that takes bounds rejects a zero span, because RealValue's setter and
        /// the discrete rounding both divide by it.
        /// </summary>
        public double Span { get { return UpperBound - LowerBound; } }

        public double RealValue
        {
            get
            {
                // Maps the fraction back onto the bounds; with bounds 10 to 20 and a fraction of
                // 0.35 the value is 13.5, and a discrete gene returns 14.
                double value = LowerBound + Span * NormalizedValue;
                if (Type == GeneType.Discrete)
                    return System.Math.Round(value);
                else
                    return value;
            }
            set
            {
                // Converts a real value into a fraction of the span; for bounds 10 to 20,
                // assigning 15 gives 0.5, and assigning 25 gives 1.5, which the setter clamps to
                // 1.
                NormalizedValue = (value - LowerBound) / Span;
            }
        }
        public double NormalizedValue
        {
            get
            {
                return _normalizedValue;
            }
            set
            {
                // A discrete fraction is snapped to whole steps of the span: with bounds 2 to 6
                // (span 4), assigning 0.3 gives round(1.2) / 4 = 0.25, which is the real value 3.
                if (Type == GeneType.Continuous)
                    _normalizedValue = value;
                else if (Type == GeneType.Discrete)
                    _normalizedValue = System.Math.Round(value * Span) / Span;
                // Assigning the clamped value goes through this setter again, but the value is
                // then in range, so the second call changes nothing.
                EnsureValidity();
            }
        }

        /// <summary>
        /// Set only in the constructors, and always before NormalizedValue, because the setter
        /// chooses its rounding from it.
        /// </summary>
        public GeneType Type { get; }

        /// <summary>
        /// the string "Name" corresponds to the parameter name from which it is derived!
        /// </summary>
        public string Name { get; }


        /// <summary>
        /// Creates a new gene. Provide a custom seed for deterministic randomness.
        /// </summary>
        public Gene(string name, double lowerBoundReal, double upperBoundReal, GeneType type, int seed)
        {
            // Type is set first so that the random value assigned at the end is rounded correctly.
            Type = type;
            Name = name;

            // check and save bounds

            if (System.Math.Abs(upperBoundReal - lowerBoundReal) < double.Epsilon)
                throw new ArgumentException("Span of the Gene cannot be equal to 0. Upper bound and lower bound are the same. Do you really need to optimize this parameter?", "In Gene " + name);
            // Bounds are not swapped, so reversed bounds fail instead of giving a negative span.
            if (lowerBoundReal > upperBoundReal)
                throw new ArgumentException("Lower bound cannot be larger than upper bound.", "lowerBoundReal in Gene " + name);

            if (type == GeneType.Discrete)
            {
                LowerBound = System.Math.Round(lowerBoundReal);
                UpperBound = System.Math.Round(upperBoundReal);
                // Bounds within 0.001 of a whole number are accepted and rounded, so 2.0005 is
                // stored as 2, while 2.01 throws.
                if (System.Math.Abs(LowerBound - lowerBoundReal) > 0.001)
                    throw new ArgumentException("Please provide integral bounds for a discrete Gene.", "lowerBoundReal in Gene " + name);
                if (System.Math.Abs(UpperBound - upperBoundReal) > 0.001)
                    throw new ArgumentException("Please provide integral bounds for a discrete Gene.", "upperBoundReal in Gene " + name);
            }
            else if (type == GeneType.Continuous)
            {
                LowerBound = lowerBoundReal;
                UpperBound = upperBoundReal;
            }

            // make random

            MakeRandom(seed);
        }

        /// <summary>
        /// Deep clone constructor using exact same values without randomizing the value.
        /// </summary>
        /// <param name="other"></param>
        public Gene(Gene other)
        {
            // Type and bounds are copied before the value, so the copied fraction is rounded
            // against the same span.
            Type = other.Type;

            Name = other.Name;
            LowerBound = other.LowerBound;
            UpperBound = other.UpperBound;

            NormalizedValue = other.NormalizedValue;
        }

        /// <summary>
        /// Deep clone constructor randomizing the value.
        /// </summary>
        /// <param name="other"></param>
        /// <param name="seed">the seed used to randomize the value</param>
        public Gene(Gene other, int seed)
        {
            Type = other.Type;
            Name = other.Name;
            LowerBound = other.LowerBound;
            UpperBound = other.UpperBound;

            // Gets the same type and bounds as the source, but draws a new value instead of
            // copying the old one.
            MakeRandom(seed);
        }

        public Gene Clone()
        {
            var result = new Gene(this);

            return result;
        }

        /// <summary>
        /// Create a clone with random value. Provide a specific seed to generate deterministic randomness.
        /// </summary>
        /// <returns></returns>
        public Gene CloneRandom(int seed)
        {
            var result = new Gene(this, seed);

            return result;
        }

        public void MakeRandom(int seed)
        {
            // A new generator on each call means the same seed always gives the same value.
            OptimizationUtility rng = new OptimizationUtility(seed);

            if (Type == GeneType.Continuous)
                NormalizedValue = rng.NextRandomDouble();
            else if (Type == GeneType.Discrete)
            {
                int lower = (int)LowerBound;
                int upper = (int)UpperBound;
                // Both bounds are inclusive, and the drawn integer is stored as a real value;
                // bounds 2 to 6 can give any of 2, 3, 4, 5 or 6.
                RealValue = rng.NextRandomInteger(lower, upper);
            }
        }
        public Gene GetMutated(double normalizedMutationRate, int seed, int smoothingFactor = 5, double mutationToleranceNormalized = 0.0005)
        {
            Gene child = this.Clone();

            if (this.Type == GeneType.Discrete)
            {
                // The rate is converted to real units before delegating: a rate of 0.1 on a span
                // of 20 becomes 2, and the discrete path then rounds it up to a whole number.
                double realMutationRate = normalizedMutationRate * Span;
                return GetMutatedReal(realMutationRate, seed, smoothingFactor, 0.0005);
            }

            OptimizationUtility rng = new OptimizationUtility(seed);

            // The search window is the current fraction plus or minus the rate, cut to 0–1; a
            // value of 0.95 with a rate of 0.1 gives a window from 0.85 to 1.
            double min = this.NormalizedValue - normalizedMutationRate;
            double max = this.NormalizedValue + normalizedMutationRate;
            if (min < 0)
                min = 0;
            if (max > 1)
                max = 1;

            // Tries up to 100 averaged draws to get a value at least the tolerance away from the
            // current one.
            child.NormalizedValue = GetDistinctRandomDouble(rng, min, max, this.NormalizedValue, mutationToleranceNormalized, 100, smoothingFactor);

            return child;
        }
        public Gene GetMutatedReal(double realMutationRate, int seed, int smoothingFactor = 5, double mutationToleranceNormalized = 0.0005)
        {
            Gene child = this.Clone();

            OptimizationUtility rng = new OptimizationUtility(seed);

            if (this.Type == GeneType.Discrete)
                realMutationRate = System.Math.Ceiling(realMutationRate);


            double originalValue = this.RealValue;
            double min = originalValue - realMutationRate;
            double max = originalValue + realMutationRate;
            // The window is cut to the bounds, so a value at a bound can only move inward.
            if (min < LowerBound)
                min = LowerBound;
            if (max > UpperBound)
                max = UpperBound;

            if (mutationToleranceNormalized > 0.2)
                mutationToleranceNormalized = 0.2; // limit mutation tolerance range

            double result = originalValue;
            double realMutationInterval = System.Math.Abs(max - min);

            // An empty window, for example from a rate of 0, returns a clone holding the unchanged
            // value.
            if (realMutationInterval < double.Epsilon) // zero mutation
            {
                return child;
            }

            if (this.Type == GeneType.Discrete)
            {
                // The tolerance is scaled to the window and is never less than 1; for the value 5
                // on bounds 0 to 10 with a rate of 2, the window 3 to 7 gives round(4 × 0.0005) =
                // 0, which is raised to 1, so the search looks for a different integer.
                int realMutationTolerance = (int)System.Math.Round(realMutationInterval * mutationToleranceNormalized);
                if (realMutationTolerance <= 0)
                    realMutationTolerance = 1;
                result = GetDistinctRandomInteger(rng, (int)min, (int)max, (int)originalValue, realMutationTolerance, 100, smoothingFactor);
            }
            else if (this.Type == GeneType.Continuous)
            {
                result = GetDistinctRandomDouble(rng, min, max, originalValue, mutationToleranceNormalized, 100, smoothingFactor);
            }

            // Assigning through RealValue applies the discrete rounding and the clamp again.
            child.RealValue = result;
            return child;
        }

        public Gene GetIntermediateCrossoverWith(Gene other)
        {
            Gene child = this.Clone();
            // Takes the midpoint of the two normalized values, so parents of different types or
            // bounds mix fractions and not real values.
            child.NormalizedValue = (this.NormalizedValue + other.NormalizedValue) * 0.5;

            return child;
        }
        public (Gene childA, Gene childB) GetSimulatedBinaryCrossoverWith(Gene other, double distributionIndex, int seed, double uMax = 0.65)
        {
            // expect 0 < distributionIndex < +infinity
            if (distributionIndex < 0)
                distributionIndex = 0;

            // high uMax values indicate higher diversity: 0.1 <= uMax <= 1, when 0 only updates on first iteration, becoming deterministic!
            if (uMax < 0.1)
                uMax = 0.1;
            else if (uMax > 1)
                uMax = 1;

            OptimizationUtility rng = new OptimizationUtility(seed);
            Gene childA = this.Clone(); // high similarity with parent A, SBX parent A
            Gene childB = this.Clone(); // low similarity wtih parent A, SBX parent B

            double exponent = distributionIndex; // in Optimal Design of Laminated Composites Using a New Variable Independent Genetic Algorithm paper they say this exponent varies between 0 and 30 but doesn't seem to make any difference!! 
            // Multiplying by uMax limits u to [0, uMax); when uMax is 0.5 or less only the
            // contracting branch below can run.
            double u = rng.NextRandomDouble() * uMax;
            double beta;
            if (u <= 0.5)
            {
                // For u of 0.5 or less, beta is at most 1 and the children move toward the
                // parents' mean; with u = 0.25 and an index of 1, beta = 0.5^(1/2) ≈ 0.707.
                beta = System.Math.Pow(2 * u, 1.0 / (exponent + 1.0));
            }
            else
            {
                // For u above 0.5, beta is above 1 and the children spread past the parents;
                // results outside 0–1 are clamped by the setter.
                beta = System.Math.Pow(1.0 / (2 - (2 * u)), 1.0 / (exponent + 1.0));
            }
            // The two children are mirror images around the mean, so before clamping their sum
            // equals the parents' sum; parents 0.2 and 0.6 with beta 0.707 give about 0.259 and
            // 0.541.
            childA.NormalizedValue = 0.5 * ((1 + beta) * this.NormalizedValue + (1 - beta) * other.NormalizedValue);
            childB.NormalizedValue = 0.5 * ((1 - beta) * this.NormalizedValue + (1 + beta) * other.NormalizedValue);
            return (childA, childB);
        }
        public Gene GetDifferentialCrossoverWith(Gene target, double normalizedDifferentialWeight, double normalizedMutationRange, int seed)
        {
            // Get a child populated from a mutant parent trying to be as close as possible to the target ( A + F (target - A), where A is a mutant)
            // see new concepts - DISCO source, reduced influence of differential weight (1st paper)
            normalizedDifferentialWeight = System.Math.Max(System.Math.Min(normalizedDifferentialWeight,1),0);

            OptimizationUtility rng = new OptimizationUtility(seed);
            // One generator supplies both the seed for the mutation and the random weight, so the
            // whole result depends only on the seed passed in.
            Gene mutant = this.GetMutated(normalizedMutationRange, rng.NextRandomInteger());
            double randomNormalizedWeight = rng.NextRandomDouble(0, normalizedDifferentialWeight);
            double dif = target.NormalizedValue - mutant.NormalizedValue;
            // The step starts from this gene's own value, moved by a random share in [0, weight)
            // of the distance from the mutant to the target; the mutant object is reused only to
            // hold the result.
            double normalizedValue = this.NormalizedValue + dif * randomNormalizedWeight;
            mutant.NormalizedValue = normalizedValue;
            return mutant;
        }
        public Gene GetUniformCrossoverWith(Gene other, int seed)
        {
            Gene child = this.Clone();
            OptimizationUtility rng = new OptimizationUtility(seed);
            // Each parent's value has a 50% chance of being kept.
            if (rng.NextRandomDouble() < 0.5)
                child.NormalizedValue = other.NormalizedValue;

            return child;
        }
        public Gene GetNPointUniformCrossoverWith(Gene[] parents, int seed)
        {
            Gene child = this.Clone();
            OptimizationUtility rng = new OptimizationUtility(seed);
            // The draw includes both ends, so each parent and the option of keeping the current
            // value are equally likely; for an empty array the draw is always 0 and the value is
            // kept.
            int parentIndex = rng.NextRandomInteger(0, parents.Length); // includes 0 as a special case (child gene retains original value)
            if (parentIndex > 0)
                child.NormalizedValue = parents[parentIndex - 1].NormalizedValue;
            return child;
        }


        // helper methods
        private double GetDistinctRandomDouble(OptimizationUtility rng, double min, double max, double original, double minDifference, int trials, int smoothingFactor)
        {
            // Keeps the candidate farthest from the original seen so far, so a window too narrow
            // to reach minDifference still returns its most different draw.
            double bestValue = 0;

            double bestDif = 0; // just for the null-case

            for (int i = 0; i < trials; i++)
            {
                // Averaging smoothingFactor uniform draws pulls candidates toward the middle of
                // the window rather than toward the original value.
                double randomValue = rng.NextRandomDouble(min, max, smoothingFactor);
                double dif = System.Math.Abs(original - randomValue);

                // Using >= means that among equally distant candidates the later one wins.
                if (dif >= bestDif)
                {
                    bestValue = randomValue;
                    bestDif = dif;
                }

                if (dif >= minDifference) // accept new value
                    break;
            }

            return bestValue;
        }
        private double GetDistinctRandomInteger(OptimizationUtility rng, int minInclusive, int maxInclusive, int original, int minDifference, int trials, int smoothingFactor)
        {
            int bestInt = 0;

            int bestDif = 0; // just for the null-case

            for (int i = 0; i < trials; i++)
            {
                // The averaged integer draw includes both ends and is clamped to them.
                int randomInt = rng.NextRandomInteger(minInclusive, maxInclusive, smoothingFactor);
                int dif = System.Math.Abs(original - randomInt);

                if (dif >= bestDif)
                {
                    bestInt = randomInt;
                    bestDif = dif;
                }

                if (dif >= minDifference) // accept new value
                    break;
            }

            return bestInt;
        }
        private void EnsureValidity()
        {
            // Assignments inside this method go back through the NormalizedValue setter, which
            // calls this method once more with the value already in range.
            if (NormalizedValue < 0)
                NormalizedValue = 0;
            else if (NormalizedValue > 1)
                NormalizedValue = 1;
        }

        /// <summary>
        /// Returns an integer value generated deterministically from the current gene. Using RNGs with the same seeds produces the same RNG sequences.
        /// </summary>
        /// <returns></returns>
        public int GetRandomSeedFromGene()
        {
            unchecked
            {                
                // Uses the low byte of each character of the name, summed; unchecked lets sums and
                // casts wrap instead of throwing.
                int nameSum = Name.Select(c => (int)(byte)c).Sum();
                // 10E5 equals one million, so a fraction of 0.25 gives 250000.
                int valueInt = (int)(NormalizedValue* 10E5);
                Random value = new Random(valueInt);
                Random name = new Random(nameSum);
                // Two System.Random instances seeded from the name and the value make the result
                // repeat for the same name and value.
                return value.Next(0, nameSum) + name.Next(0, valueInt);
            }
            
        }

        public override string ToString()
        {
            return Name + ": " + RealValue + " from (" + LowerBound + " to " + UpperBound + ")";
        }
    }
}
