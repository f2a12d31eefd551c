/*
 * Numeric helpers: a degrees-to-radians conversion and a list of values stepped from start toward
 * stop, with stop included when reached.
 */
using System;
using System.Collections.Generic;


namespace CallaNex.Buildings.Kernel.Extensions
{
    public static class Numeric
    {
        public static double ToRadians(this double value)
        {
            return value * Math.PI / 180;
        }
        
        public static List<double> Range(double start, double stop, double step)
        {
            if (step == 0) throw new ArgumentException("Step cannot be 0 for calculating a series of numbers", "step");

            var ret = new List<double>();
            double value = start;
           
            // Example: Range(0, 1, 0.5) gives 0, 0.5, 1; a negative step counts down, and a step
            // pointing away from stop returns an empty list.
            if (step > 0)
            {
                while (value <= stop)
                {
                    ret.Add(value);
                    value += step;
                }
            }
            else
            {
                while (value >= stop)
                {
                    ret.Add(value);
                    value += step;
                }
            }
            return ret;
        }
    }
}
