/*
 * Extension methods shared by the library's data types. They convert between degrees and radians
 * and format doubles and lists of doubles as invariant-culture report text. They also test whether
 * a number lies within an Interval1D and compare doubles against Settings.NumericalTolerance.
 * Report formatting goes through either Settings.DoubleFormat or a format string chosen by
 * DoubleStringReportType.
 */
using NextDesignerMathematics.Data;
using NextDesignerMathematics.Enums;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NextDesignerMathematics.Converters
{
    public static class Extensions
    {
        /// <summary>
        /// Multiplies by π/180, so 180.0 becomes Math.PI and 90.0 becomes π/2.
        /// </summary>
        public static double ToRadians(this double value)
        {
            return Math.PI / 180.0 * value;
        }

        public static double ToDegrees(this double value)
        {
            return value * (180.0 / Math.PI);
        }

        /// <summary>
        /// The invariant culture keeps the decimal separator as '.' whatever the current thread
        /// culture is, so report text does not change between machines.
        /// </summary>
        public static string ToStringReport(this double value)
        {
            return value.ToString(Settings.DoubleFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The enum picks a fixed number of decimals through DoubleStringReportTypeToDoubleFormat.
        /// For example 2.5 with Three gives "2.500" and 1.0/3 with Two gives "0.33".
        /// </summary>
        public static string ToStringReport(this double value, DoubleStringReportType doubleStringReportType)
        {
            return value.ToString(doubleStringReportType.DoubleStringReportTypeToDoubleFormat(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty list gives the literal "Empty list". Otherwise each item is formatted with
        /// ToStringReport and joined with " &amp; ", so [1, 2] gives the two formatted numbers
        /// separated by " &amp; ".
        /// </summary>
        public static string ToStringReport(this List<double> values)
        {
            if (values.Count == 0)
            {
                return "Empty list";
            }

            StringBuilder returnValue = new StringBuilder();

            returnValue.AppendFormat(values[0].ToStringReport());

            for (int i = 1; i < values.Count; i++)
            {
                returnValue.AppendFormat(" & ");
                returnValue.AppendFormat(values[i].ToStringReport());
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Both ends are inclusive, so a value equal to Start or End counts as inside.
        /// </summary>
        public static bool IsInside(this double x, Interval1D interval)
        {
            return x >= interval.Start && x <= interval.End;
        }

        /// <summary>
        /// Widens both ends by Settings.NumericalTolerance before the inclusive test, so values
        /// that rounding has pushed just outside still count as inside.
        /// </summary>
        public static bool IsInsideWithinNumericalTolerance(this double x, Interval1D interval)
        {
            return x >= interval.Start - Settings.NumericalTolerance && x <= interval.End + Settings.NumericalTolerance;
        }

        /// <summary>
        /// Uses a strict &lt;, so a difference exactly equal to the tolerance is not equal. A NaN
        /// on either side always gives false.
        /// </summary>
        public static bool NumericalToleranceEquals(this double value, double otherValue)
        {
            if (Math.Abs(value - otherValue) < Settings.NumericalTolerance)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two NaNs count as equal here; a single NaN still falls through to
        /// NumericalToleranceEquals and gives false.
        /// </summary>
        public static bool NumericalToleranceEqualsWithNaNsEquality(this double value, double otherValue)
        {
            if (double.IsNaN(value) && double.IsNaN(otherValue))
            {
                return true;
            }

            return value.NumericalToleranceEquals(otherValue);
        }

        /// <summary>
        /// Any value outside the three named members, for example an integer cast to the enum,
        /// throws ArgumentException.
        /// </summary>
        private static string DoubleStringReportTypeToDoubleFormat(this DoubleStringReportType doubleStringReportType)
        {
            switch (doubleStringReportType)
            {
                case DoubleStringReportType.Two:
                    return "0.00";
                case DoubleStringReportType.Three:
                    return "0.000";
                case DoubleStringReportType.Ten:
                    return "0.0000000000";
                default:
                    throw new ArgumentException("Not recognized DoubleStringReportType");
            }
        }
    }
}
