/*
 * TimeInterval is an immutable pair of DateTimes in which End must come strictly after Start,
 * enforced by the constructor that JSON deserialisation also uses. Its length is returned as the
 * project's own millisecond TimeSpan, which GetMiddle halves and DivideByTimeSpan uses as its step
 * size; TimeRequirement builds on it to check durations and to pick the moments at which the sun
 * is sampled.
 */
using System;
using System.Collections.Generic;
using NextDesignerMathematics.Interfaces;
using Newtonsoft.Json;
using NextDesignerGeometry.Interfaces;

namespace NextDesignerElements
{
    public class TimeInterval : IJsonConvertable, IComparableWithinTolerance, IClone<TimeInterval>
    {
        public DateTime Start { get; }
        public DateTime End { get; }
        
        [JsonConstructor]
        public TimeInterval(DateTime start, DateTime end)
        {
            // Equal times are rejected as well, so an interval of zero length can never exist.
            if (end <= start)
            {
                throw new ArgumentException("Start should be before end for TimeInterval");
            }

            Start = start;
            End = end;
        }

        #region Override of ToString

        public override string ToString()
        {
            // DateTime values are printed with the current culture's default format.
            return $"UTC Time Interval Start: {Start}, End: {End}";
        }
        #endregion

        #region Implementation of IPropertySource

        public Dictionary<string, string> ToProperties()
        {
            return new Dictionary<string, string>
            {
                {"TimeInterval_UTCTimeIntervalStart", $"{Start}"},
                {"TimeInterval_UTCTimeIntervalEnd", $"{End}"}
            };
        }
        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TimeInterval FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<TimeInterval>(jsonString);
        }
        #endregion

        #region Implementation of IComparableWithinTolerance
        
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (!(another is TimeInterval timeInterval))
            {
                return false;
            }

            // Passes to the private typed overload; any other type gives false.
            return ToleranceEquals(timeInterval);
        }
        #endregion
        
        #region Extra features
        
        #region Cloning
        public TimeInterval Clone()
        {
            return new TimeInterval(Start, End);
        }
        #endregion

        public TimeSpan GetTimeSpan()
        {
            // DateTime subtraction gives a System.TimeSpan, and its TotalMilliseconds is truncated
            // to a whole long for the project's TimeSpan. Example: 10:00 to 12:00 gives 7,200,000
            // ms.
            return new TimeSpan((long)(End - Start).TotalMilliseconds);
        }

        public DateTime GetMiddle()
        {
            TimeSpan timeSpan = GetTimeSpan();
            // Example: 10:00 to 12:00 is 7,200,000 ms, half of that is 3,600,000 ms, so the result
            // is 11:00.
            return Start.AddMilliseconds(timeSpan.Milliseconds / 2d);

        }

        public List<DateTime> DivideByTimeSpan(TimeSpan timeSpan)
        {
            // A zero step would never move past Start, so a step must be at least 1 ms.
            if (timeSpan.Milliseconds <= 0)
            {
                throw new ArgumentException("Cannot divide TimeInterval with TimeSpan with 0 milliseconds or less");
            }

            List<DateTime> result = new List<DateTime>();

            // Start is always included, and End only when it falls exactly on a step. Example:
            // 10:00 to 11:00 with 20 min gives 10:00, 10:20, 10:40 and 11:00; with 25 min it gives
            // 10:00, 10:25 and 10:50.
            for (DateTime timeStep = Start; timeStep <= End; timeStep = timeStep.AddMilliseconds(timeSpan.Milliseconds))
            {
                result.Add(timeStep);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Despite the name, both checks are exact DateTime equality, which compares ticks only.
        /// </summary>
        private bool ToleranceEquals(TimeInterval another)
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
    }
}
