/*
 * Generates lists of random doubles, integers or booleans. Each call creates its own
 * System.Random, seeded from the current UTC tick count.
 */
using System;
using System.Collections.Generic;

using NextDesignerMathematics.Data;

namespace NextDesignerMathematics.Random {
    public static class PseudorandomGenerator {

        public static List<double> GenerateDoubles(int count, Interval1D bounds) {
            List<double> result = new List<double>();

            // Taking the tick count modulo Int32.MaxValue keeps the seed within int range before
            // the cast.
            int seed = (Int32)(DateTime.UtcNow.Ticks % Int32.MaxValue);
            System.Random random = new System.Random(seed);
            for (int i = 0; i < count; i++) {
                // NextDouble lies in [0, 1), so this scales it into [Start, End). Example: Start
                // 2, End 5 and a draw of 0.5 give 3.5.
                result.Add(random.NextDouble() * (bounds.End - bounds.Start) + bounds.Start);
            }

            return result;
        }

        public static List<int> GenerateIntegers(int count, int min, int max) {
            List<int> result = new List<int>();

            int seed = (Int32)(DateTime.UtcNow.Ticks % Int32.MaxValue);
            System.Random random = new System.Random(seed);
            for (int i = 0; i < count; i++) {
                // Random.Next excludes its upper bound, so max + 1 makes max inclusive. checked
                // throws OverflowException when max is Int32.MaxValue.
                result.Add(random.Next(min, checked(max + 1)));
            }

            return result;
        }

        public static List<bool> GenerateBooleans(int count) {
            List<bool> result = new List<bool>();

            int seed = (Int32)(DateTime.UtcNow.Ticks % Int32.MaxValue);
            System.Random random = new System.Random(seed);
            for (int i = 0; i < count; i++) {
                // A draw of exactly 0.5 yields false.
                result.Add(random.NextDouble() > 0.5);
            }

            return result;
        }
    }
}
