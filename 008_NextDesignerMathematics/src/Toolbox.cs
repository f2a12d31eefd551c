/*
 * Adds a double extension that tests whether a value lies within NumericalTolerance of an integer.
 */
using System;

namespace NextDesignerMathematics {

    public static class Toolbox {
        public static bool IsIntegerInNumericalTolerance(this double value) {
            int converted = Convert.ToInt32(value);

            return Math.Abs(converted - value) <= Settings.NumericalTolerance;
        }
    }
}
