/*
 * Wraps one System.Random that the constructor rebuilds from the given seed, so two instances with
 * the same seed produce the same sequence. Every draw adds one to _useCount, and the averaging
 * overloads add one for each sample, so UseCountRandom reports how many raw draws were made. The
 * Constrain helpers clamp a value in place to an inclusive range.
 */
using System;
using System.Linq;

namespace CallaNex.Optimization.Elements
{
    /// <summary>
    /// Purpose: seeded source of random numbers that counts how often it was used
    /// </summary>
    public class OptimizationUtility
    {
        // PROPERTIES
        Random _random = new Random();

        private int _useCount = 0;
        public int UseCountRandom
        {
            get { return _useCount; }
        }
        public int Seed { get; private set; }

        // METHODS

        public OptimizationUtility(int seed)
        {
            // Replaces the unseeded generator from the field initializer, so the output depends
            // only on the seed.
            _random = new Random(seed);
            Seed = seed;
        }

        public double NextRandomDouble()
        {
            _useCount++;
            return _random.NextDouble();
        }
        public double NextRandomDouble(double min, double max)
        {
            _useCount++;
            double span = max - min;
            return _random.NextDouble() * span + min;
        }
        /// <summary>
        /// Averages count uniform draws: the result stays between min and max but gathers around
        /// their midpoint as count grows, and a count of 1 behaves like the overload without count.
        /// </summary>
        public double NextRandomDouble(double min, double max, int count)
        {
            if (count <= 0)
                throw new DivideByZeroException("Count cannot be smaller than one");
            
            double result = 0;
            for (int i = 0; i < count; i++)
            {
                _useCount++;
                double span = max - min;
                result += _random.NextDouble() * span + min;
            }
            return result/count;
        }
        public int NextRandomInteger()
        {
            _useCount++;
            return _random.Next();
        }
        public int NextRandomInteger(int min, int max)
        {
            _useCount++;
            // Random.Next excludes its upper bound, so adding 1 makes max reachable; (0, 3) can
            // return 0, 1, 2 or 3.
            return _random.Next(min, max+1);
        }
        public int NextRandomInteger(int min, int max, int count)
        {
            if (count <= 0)
                throw new DivideByZeroException("Count cannot be smaller than one");
            
            double result = 0;
            for (int i = 0; i < count; i++)
            {
                _useCount++;
                result += _random.Next(min, max + 1);
            }
            // The average is rounded to the nearest integer and then clamped to [min, max].
            int res = (int)Math.Round(result/count);
            Constrain(ref res, min, max);
            return res;
        }

        public void Constrain(ref int value, int min, int max)
        {
            value = Math.Max(Math.Min(value, max), min);
        }
        public void Constrain(ref double value, double min, double max)
        {
            value = Math.Max(Math.Min(value, max), min);
        }
    }
}
