/*
 * Extension methods that convert DateTime values between UTC and a time zone, read a zone's offset
 * and daylight-saving state, and map between System.TimeSpan and NextDesignerElements.TimeSpan.
 * The conversions check DateTime.Kind to skip work when a value already has the target kind.
 */
using System;
using NextDesignerElements;
using SysTimeSpan = System.TimeSpan;
using TimeSpan = NextDesignerElements.TimeSpan;

namespace UI_WPF.Extensions
{
    public static class DateTimeConversions
    {

        public static DateTime ToUtc(this DateTime date, TimeZoneInfo timeZoneInfo)
        {
            if (date.Kind == DateTimeKind.Utc)
                return date;

            // Forcing Unspecified makes ConvertTimeToUtc read the clock time as a time in
            // timeZoneInfo; a Local kind combined with a non-local zone would make it throw.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), timeZoneInfo);
        }

        public static DateTime ToUtc(this DateTime date)
        {
            TimeZoneInfo info = TimeZoneInfo.Local;
            return date.ToUtc(info);
        }

        public static DateTime ToLocal(this DateTime date, TimeZoneInfo timeZoneInfo)
        {
            if (date.Kind == DateTimeKind.Local)
                return date;

            // Input with an Unspecified kind is treated as UTC here.
            DateTime temp = TimeZoneInfo.ConvertTimeFromUtc(date, timeZoneInfo);
            if (temp.Kind == DateTimeKind.Unspecified)
            {
                temp = DateTime.SpecifyKind(temp, DateTimeKind.Local);
            }
            return temp;
        }

        public static DateTime ToLocal(this DateTime date)
        {
            TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;
            return date.ToLocal(timeZoneInfo);
        }

        public static double GetOffset(this DateTime date, TimeZoneInfo timeZoneInfo)
        {
            // Returns hours as a double, for example 5.5 for a zone at UTC+05:30.
            return timeZoneInfo.GetUtcOffset(date).TotalHours;
        }

        public static bool GetEnergySaving(this DateTime date, TimeZoneInfo timeZoneInfo)
        {
            return timeZoneInfo.IsDaylightSavingTime(date);
        }

        public static SysTimeSpan ToSystem(this TimeSpan timeSpan)
        {
            return new SysTimeSpan(0, 0, 0, 0, (int)timeSpan.Milliseconds);
        }

        public static TimeSpan ToNextDesinger(this SysTimeSpan timeSpan)
        {
            // The cast to long drops fractional milliseconds, so 1.7 ms becomes 1.
            return new TimeSpan(0, 0, 0, 0, (long)timeSpan.TotalMilliseconds);
        }
    }
}
