/*
 * Closed integer range whose Start is never greater than End. Both constructors enforce this: one
 * checks the arguments and the other takes the minimum and maximum of a list. It offers
 * membership, length, midpoint, exact comparison and Newtonsoft.Json round trips.
 */
using Newtonsoft.Json;
using NextDesignerMathematics.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerMathematics.Data
{
    public readonly struct IntervalInt1D : IJsonConvertable, IClone<IntervalInt1D>
    {
        public int Start { get; }
        public int End { get; }

        /// <summary>
        /// Marked for Newtonsoft.Json so that FromJson also passes through the Start &gt; End
        /// check. Equal ends are allowed and give a zero-length interval.
        /// </summary>
        [JsonConstructor]
        public IntervalInt1D(int start, int end)
        {
            if (start > end)
            {
                throw new System.ArgumentException("Interval cannot have Start > End");
            }

            Start = start;
            End = end;
        }

        /// <summary>
        /// Order of the values does not matter: [5, 1, 3] gives 1..5. Any non-empty list therefore
        /// satisfies Start &lt;= End without a separate check.
        /// </summary>
        public IntervalInt1D(List<int> values)
        {
            if (values.Count == 0)
            {
                throw new System.ArgumentException("Interval cannot be created from empty list of values");
            }

            Start = values.Min();
            End = values.Max();
        }

        public IntervalInt1D Clone()
        {
            return new IntervalInt1D(Start, End);
        }

        public override string ToString()
        {
            return $"{Start} <-> {End}";
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IntervalInt1D FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<IntervalInt1D>(jsonString);
        }

        /// <summary>
        /// Integers are compared exactly; no tolerance is involved despite the method name.
        /// </summary>
        public bool NumericalToleranceEquals(IntervalInt1D another)
        {
            if (Start != another.Start)
            {
                return false;
            }

            if (End != another.End)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both ends are inclusive, so 1..5 contains 1 and 5 but not 0 or 6.
        /// </summary>
        public bool DoesContain(int value)
        {
            if (value < Start)
            {
                return false;
            }

            if (value > End)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empty means Start == End. Such an interval, for example 3..3, still contains its single
        /// value through DoesContain.
        /// </summary>
        public bool IsEmpty()
        {
            return GetLength() == 0;
        }

        /// <summary>
        /// Because Start &lt;= End, this is End - Start; for example, 2..7 gives 5.
        /// </summary>
        public int GetLength()
        {
            return Math.Abs(End - Start);
        }

        /// <summary>
        /// Dividing by 2.0 keeps the fraction, so 1..2 gives 1.5.
        /// </summary>
        public double GetAverage()
        {
            return (Start + End) / 2.0;
        }
    }
}
