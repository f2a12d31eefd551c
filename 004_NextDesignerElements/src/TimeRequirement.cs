/*
 * TimeRequirement pairs an available TimeInterval with a duration, TimeSpanToPass, that has to fit
 * inside it, and the setter rejects a duration longer than the interval. Besides cloning, JSON and
 * comparison, its main use is ToDirectionRange2DForSun: it trims the duration off both ends of the
 * interval, gets the sun's position at the start, end and middle of what remains, and turns the
 * three horizontal directions into a DirectionRange2D. The time zone id is stored, serialised and
 * compared, but no calculation here uses it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using NextDesignerGeometry.Interfaces;
using NextDesignerGeometry.Wrappers;
using NextDesignerMathematics.Interfaces;

namespace NextDesignerElements
{
    public class TimeRequirement : IComparableWithinTolerance, IJsonConvertable, IClone<TimeRequirement>
    {
        #region Properties

        /// <summary>
        /// Written only through the TimeSpanToPass setter, which validates it first.
        /// </summary>
        private TimeSpan _timeSpanToPass;
        public TimeInterval TimeIntervalAvailable { get; }

        public TimeSpan TimeSpanToPass
        {
            get => _timeSpanToPass;
            private set
            {
                // Equal lengths pass: a 2 h span fits a 2 h interval, but 2 h 1 ms does not.
                // TimeIntervalAvailable must already be set when this runs, which is why the
                // constructor assigns it first.
                if (TimeIntervalAvailable.GetTimeSpan().Milliseconds < value.Milliseconds)
                {
                    throw new ArgumentException("Time Interval should be >= than Time Span. If it's not, then no matter what: the requirement won't be satisfied.");
                }

                _timeSpanToPass = value;
            }
        }

        /// <summary>
        /// Left out of the JSON when it is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TimeZoneInfoIdUsedInUIOnly { get; set; }

        #endregion

        #region Constructor

        [JsonConstructor]
        public TimeRequirement(TimeInterval timeIntervalAvailable, TimeSpan timeSpanToPass, string timeZoneInfoIdUsedInUiOnly = null)
        {
            TimeIntervalAvailable = timeIntervalAvailable;
            TimeSpanToPass = timeSpanToPass;
            TimeZoneInfoIdUsedInUIOnly = timeZoneInfoIdUsedInUiOnly;
        }
        #endregion

        #region Extra features
        public TimeRequirement Clone()
        {
            // TimeSpan here is the project's own struct, not System.TimeSpan.
            return new TimeRequirement(TimeIntervalAvailable.Clone(), TimeSpanToPass.Clone(), TimeZoneInfoIdUsedInUIOnly);
        }
        #endregion

        #region Override of ToString
        public override string ToString()
        {
            return $"{TimeIntervalAvailable}, Time Span To Pass: {TimeSpanToPass}";
        }
        #endregion

        #region Implementation of IComparableWithinTolerance
        public bool ToleranceEquals(IComparableWithinTolerance another)
        {
            if (!(another is TimeRequirement requirement))
            {
                return false;
            }

            return this.ToleranceEquals(requirement);
        }
        #endregion

        #region Implementation of IJsonConvertable

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static TimeRequirement FromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<TimeRequirement>(jsonString);
        }
        #endregion

        #region Methods, extensions

        public DirectionRange2D ToDirectionRange2DForSun(LocationOnEarth locationOnEarth, TrueNorth trueNorth)
        {
            // 24 h is 86,400,000 ms; the interval must be strictly shorter than that.
            if (TimeIntervalAvailable.GetTimeSpan().Milliseconds >= 24L * 60 * 60 * 1000)
            {
                throw new ArgumentException("Cannot have a Time Interval >= 24 hours to properly calculate direction range");
            }

            // Requiring more than twice the span keeps the trimmed interval below at a positive
            // length, which TimeInterval demands. Together with the 24 h limit it keeps the span
            // under 12 h, so the int casts below stay in range.
            if (TimeIntervalAvailable.GetTimeSpan().Milliseconds <= TimeSpanToPass.Milliseconds * 2)
            {
                throw new ArgumentException("Time Interval should be > 2 * Time Span to properly calculate direction range");
            }

            // System.TimeSpan is written out because TimeSpan inside this namespace means the
            // project's struct. The span is cut off both ends: 08:00 to 16:00 with a 2 h span
            // becomes 10:00 to 14:00, with its middle at 12:00.
            DateTime minimumDateTimeRequirementShouldBeMetAtLeastOnce =
                TimeIntervalAvailable.Start + new System.TimeSpan(0, 0, 0, 0, (int)(TimeSpanToPass.Milliseconds));
            DateTime lastDateTimeRequirementShouldBeMetAtLeastOnce =
                TimeIntervalAvailable.End - new System.TimeSpan(0, 0, 0, 0, (int)(TimeSpanToPass.Milliseconds));
            TimeInterval reducedTimeInterval = new TimeInterval(minimumDateTimeRequirementShouldBeMetAtLeastOnce, lastDateTimeRequirementShouldBeMetAtLeastOnce);

            DateTime middleDateTime = reducedTimeInterval.GetMiddle();

            // The sun's position is taken at the trimmed start, the trimmed end and the middle for
            // the given location and true north, and each direction is then flattened onto the
            // model's XY plane.
            PositionInSky positionInSky1 = PositionInSky.GetForSun(locationOnEarth, minimumDateTimeRequirementShouldBeMetAtLeastOnce, trueNorth);
            PositionInSky positionInSky2 = PositionInSky.GetForSun(locationOnEarth, lastDateTimeRequirementShouldBeMetAtLeastOnce, trueNorth);
            PositionInSky positionInSkyMiddle = PositionInSky.GetForSun(locationOnEarth, middleDateTime, trueNorth);

            NextDesignerGeometry.Geometry.Vector directionVector1 = positionInSky1.GetDirectionVectorOnXYForModel();
            NextDesignerGeometry.Geometry.Vector directionVector2 = positionInSky2.GetDirectionVectorOnXYForModel();
            NextDesignerGeometry.Geometry.Vector directionVectorMiddle = positionInSkyMiddle.GetDirectionVectorOnXYForModel();

            DirectionRange2D directionRange2D = new DirectionRange2D(directionVector1, directionVector2);

            // The range from the first to the last direction is kept only if it contains the
            // middle direction; otherwise a range built from the middle direction and π is
            // returned.
            if (directionRange2D.DoesContainOneSided(directionVectorMiddle))
            {
                return directionRange2D;
            }
            // else
            return new DirectionRange2D(directionVectorMiddle, Math.PI);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Two lists match only when both are null, or when both are non-null with equal counts and
        /// the items at each index match; order matters.
        /// </summary>
        public static bool ToleranceEquals(List<TimeRequirement> a, List<TimeRequirement> b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return true;
                }

                return false;
            }
            else
            {
                if (b == null)
                {
                    return false;
                }

                if (a.Count != b.Count)
                {
                    return false;
                }

                for (int i = 0; i < a.Count; i++)
                {
                    if (!a[i].ToleranceEquals(b[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Despite the name, every check is exact: the interval's start and end, the span in
        /// milliseconds, and ordinal equality of the time zone id string, where null equals only
        /// null.
        /// </summary>
        private bool ToleranceEquals(TimeRequirement another)
        {
            if (!another.TimeIntervalAvailable.ToleranceEquals(TimeIntervalAvailable))
            {
                return false;
            }

            if (another.TimeSpanToPass.Milliseconds != TimeSpanToPass.Milliseconds)
            {
                return false;
            }

            if (another.TimeZoneInfoIdUsedInUIOnly != TimeZoneInfoIdUsedInUIOnly)
            {
                return false;
            }

            return true;
        }
        #endregion
    }
}
