/*
 * A non-negative duration stored as a whole number of milliseconds; inside this namespace it hides
 * System.TimeSpan, which is why other files write System.TimeSpan out in full. Constructors build
 * it either from a raw millisecond count or from day, hour, minute and second parts, with overflow
 * and negative checks. ToString breaks the total back into units through
 * RepackToDaysHoursMinutesSecondsMilliseconds and prints only the non-zero ones, and the
 * comparison operators compare the totals.
 */
using System;
using System.Collections.Generic;
using System.Text;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerElements.Extensions;

namespace NextDesignerElements
{
    public readonly struct TimeSpan : IJsonConvertable, IClone<TimeSpan>
    {
        /// <summary>
        /// Holds the full duration, not a millisecond component; default(TimeSpan) is 0.
        /// </summary>
        public long Milliseconds { get; }

        [JsonConstructor]
        public TimeSpan(long milliseconds)
        {
            // JSON deserialisation also goes through this check, since this is the
            // JsonConstructor.
            if (milliseconds < 0)
            {
                throw new ArgumentException("Time Span cannot be < 0");
            }

            Milliseconds = milliseconds;
        }

        public TimeSpan(long hours, long minutes, long seconds) : this(0, hours, minutes, seconds) { }

        public TimeSpan(long days, long hours, long minutes, long seconds)
        {
            // All checks and arithmetic are left to the five-part constructor, and only its total
            // is copied.
            Milliseconds = new TimeSpan(days, hours, minutes, seconds, 0).Milliseconds;
        }

        public TimeSpan(long days, long hours, long minutes, long seconds, long milliseconds)
        {
            // The total is first computed in double so that an oversized result is caught before
            // the long arithmetic below could overflow. Example: 1 day, 1 h, 30 min gives
            // 86,400,000 + 5,400,000 = 91,800,000 ms.
            double totalMilliseconds = days * 24d * 60 * 60 * 1000 +
                                       hours * 60d * 60 * 1000 +
                                       minutes * 60d * 1000 +
                                       seconds * 1000d +
                                       milliseconds;

            // Parts only have to be non-negative and may exceed their usual range, so 90 minutes
            // is accepted.
            if (days < 0 || hours < 0 || minutes < 0 || seconds < 0 || milliseconds < 0)
            {
                throw new ArgumentException("Values for Time Span cannot be < 0");
            }

            if (totalMilliseconds > long.MaxValue)
            {
                throw new ArgumentException("Time Span too big for given values");
            }

            // All parts are long, so this sum is computed in long.
            Milliseconds = days * 24 * 60 * 60 * 1000 +
                           hours * 60 * 60 * 1000 +
                           minutes * 60 * 1000 +
                           seconds * 1000 +
                           milliseconds;
        }
        #region Extra features

        public TimeSpan Clone()
        {
            return new TimeSpan(Milliseconds);
        }
        #endregion
        #region Override of ToString

        public override string ToString()
        {
            // Below one second only the millisecond count is printed, singular for exactly 1, so 0
            // prints as "0 milliseconds".
            if (Milliseconds < 1000)
            {
                string millisecondText = Milliseconds == 1 ? " millisecond" : " milliseconds";
                return Milliseconds + millisecondText;
            }

            (long, long, long, long, long) repack = RepackToDaysHoursMinutesSecondsMilliseconds();

            // Each non-zero unit is appended with a trailing ", " and zero units are skipped.
            // Example: 90,061,001 ms prints "1 day, 1 hour, 1 minute, 1 second, 1 millisecond",
            // and 3,600,000 ms prints "1 hour".
            StringBuilder stringBuilder = new StringBuilder();

            if (repack.Item1 != 0)
            {
                stringBuilder.Append(repack.Item1);
                stringBuilder.Append(" ");
                stringBuilder.Append(repack.Item1 == 1 ? "day" : "days");
                stringBuilder.Append(", ");
            }

            if (repack.Item2 != 0)
            {
                stringBuilder.Append(repack.Item2);
                stringBuilder.Append(" ");
                stringBuilder.Append(repack.Item2 == 1 ? "hour" : "hours");
                stringBuilder.Append(", ");
            }

            if (repack.Item3 != 0)
            {
                stringBuilder.Append(repack.Item3);
                stringBuilder.Append(" ");
                stringBuilder.Append(repack.Item3 == 1 ? "minute" : "minutes");
                stringBuilder.Append(", ");
            }

            if (repack.Item4 != 0)
            {
                stringBuilder.Append(repack.Item4);
                stringBuilder.Append(" ");
                stringBuilder.Append(repack.Item4 == 1 ? "second" : "seconds");
                stringBuilder.Append(", ");
            }

            if (repack.Item5 != 0)
            {
                stringBuilder.Append(repack.Item5);
                stringBuilder.Append(" ");
                stringBuilder.Append(repack.Item5 == 1 ? "millisecond" : "milliseconds");
                stringBuilder.Append(", ");
            }

            string resultString = stringBuilder.ToString();
            // Removes the last ", "; at least one unit is non-zero here because the total is at
            // least 1000 ms.
            return resultString.Remove(resultString.Length - 2);
        }
        #endregion

        #region Implementation of IPropertySource

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {this.ToClassAndOutputKey("TimeSpan"), ToString()}
            };
        }
        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TimeSpan FromJson(string jsonString)
        {
            // The JSON holds only Milliseconds, which goes back through the validating
            // constructor.
            return JsonConvert.DeserializeObject<TimeSpan>(jsonString);
        }
        #endregion

        #region operators

        /// <summary>
        /// Compares total durations; equality operators are not defined here.
        /// </summary>
        public static bool operator >(TimeSpan a, TimeSpan b)
        {
            return a.Milliseconds > b.Milliseconds;
        }

        public static bool operator <(TimeSpan a, TimeSpan b)
        {
            return a.Milliseconds < b.Milliseconds;
        }
        #endregion
        #region Private methods

        /// <summary>
        /// Repeated subtraction peels off whole units from the largest down, so each day costs one
        /// loop pass; the value left after seconds is the millisecond part and is always below
        /// 1000.
        /// </summary>
        private (long, long, long, long, long) RepackToDaysHoursMinutesSecondsMilliseconds()
        {
            long days = 0;
            long hours = 0;
            long minutes = 0;
            long seconds = 0;
            long resultLeft = Milliseconds;

            for (; resultLeft >= 24 * 60 * 60 * 1000; resultLeft -= 24 * 60 * 60 * 1000)
            {
                days += 1;
            }

            for (; resultLeft >= 60 * 60 * 1000; resultLeft -= 60 * 60 * 1000)
            {
                hours += 1;
            }

            for (; resultLeft >= 60 * 1000; resultLeft -= 60 * 1000)
            {
                minutes += 1;
            }

            for (; resultLeft >= 1000; resultLeft -= 1000)
            {
                seconds += 1;
            }

            return (days, hours, minutes, seconds, resultLeft);
        }
        #endregion
    }
}
