/*
 * Builds preset sunlight requirements: a time window on one day, a minimum duration and, where
 * given, a time-zone id. GetByPresetType chooses the preset. The Polish presets use the equinox
 * day from a fixed table that covers 2023 to 2034. Spring and autumn presets each give one
 * requirement, and the combined Polish presets give two, spring first. Presets are built from the
 * current clock, so the same call made in different years or on different days can return
 * different dates.
 */
using NextDesignerElements.Enums;
using System;
using System.Collections.Generic;

namespace NextDesignerElements.Factories
{
    public static class TimeRequirementFactory
    {
        /// <summary>
        /// Getting Equinox day for Poland.
        /// </summary>
        /// <param name="year"></param>
        /// <returns> returns tuple (Spring, Autumn) where values are numbers of day </returns>
        /// <exception cref="ArgumentException"></exception>
        public static (int, int) GetEquinoxDayForPoland(int year)
        {
            // The data is collected only for the coming years, as this method cannot be tested for earlier years.
            switch (year)
            {
                case 2023:
                    return (20, 23);
                case 2024:
                    return (20, 22);
                case 2025:
                    return (20, 22);
                case 2026:
                    return (20, 23);
                case 2027:
                    return (20, 23);
                case 2028:
                    return (20, 22);
                case 2029:
                    return (20, 22);
                case 2030:
                    return (20, 23);
                case 2031:
                    return (20, 23);
                case 2032:
                    return (20, 22);
                case 2033:
                    return (20, 22);
                case 2034:
                    return (20, 23);
                default:
                    throw new ArgumentException("Given year is outside the known range (2023-2034) of GetEquinoxDayForPoland method");
            }
        }

        /// <summary>
        /// Returns list of TimeRequirement for specified presetType
        /// </summary>
        /// <param name="presetType"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static List<TimeRequirement> GetByPresetType(TimeRequirementPresetType presetType)
        {
            // Read once, so the Custom and NorwegianSquare dates come from the same moment.
            var now = DateTime.Now;
            switch (presetType)
            {
                // Today's date from 06:00 to 16:00 UTC, needing 3 hours, with no time-zone id.
                case TimeRequirementPresetType.Custom:
                    return new List<TimeRequirement>() {
                        new TimeRequirement(new TimeInterval(new DateTime(now.Year, now.Month, now.Day, 6, 0, 0, DateTimeKind.Utc),
                                                             new DateTime(now.Year, now.Month, now.Day, 16, 0, 0, DateTimeKind.Utc)),
                                                                            new TimeSpan(3, 0, 0), null) };
                case TimeRequirementPresetType.PolandNotDowntown:
                    // The combined presets return a spring entry followed by an autumn entry, with
                    // the same required duration in both.
                    return GetPoland(false);
                case TimeRequirementPresetType.PolandDowntown:
                    return GetPoland(true);
                case TimeRequirementPresetType.PolandSpringNotDowntown:
                    return GetPolandSpring(false);
                case TimeRequirementPresetType.PolandSpringDowntown:
                    return GetPolandSpring(true);
                case TimeRequirementPresetType.PolandAutumnNotDowntown:
                    return GetPolandAutumn(false);
                case TimeRequirementPresetType.PolandAutumnDowntown:
                    return GetPolandAutumn(true);
                case TimeRequirementPresetType.NorwegianSquare:
                    // Norwegian norm for outdoor squares: 5 hours of sun on the spring equinox, 21 March,
                    // within the day from 06:00 to 18:00 UTC (a sun path needs a window under 24 h).
                    return new List<TimeRequirement>() {
                        new TimeRequirement(new TimeInterval(new DateTime(now.Year, 3, 21, 6, 0, 0, DateTimeKind.Utc),
                                                             new DateTime(now.Year, 3, 21, 18, 0, 0, DateTimeKind.Utc)),
                                                                            new TimeSpan(5, 0, 0), "W. Europe Standard Time") };
                default:
                    throw new ArgumentException("Unknown TimeRequirementPresetType");
            }
        }

        /// <summary>
        /// Joins the spring and autumn lists. Both read DateTime.Now on their own, so the two years
        /// can differ if the calls run across midnight on New Year's Eve.
        /// </summary>
        private static List<TimeRequirement> GetPoland(bool isDowntown)
        {
            var list = new List<TimeRequirement>();
            list.AddRange(GetPolandSpring(isDowntown));
            list.AddRange(GetPolandAutumn(isDowntown));
            return list;
        }

        private static List<TimeRequirement> GetPolandSpring(bool isDowntown)
        {
            // Years after 2034 are clamped to 2034 so the table lookup still succeeds. Years
            // before 2023 are not clamped and make GetEquinoxDayForPoland throw.
            int year = DateTime.Now.Year;
            if (year > 2034) year = 2034;
            // Downtown needs 1 h 30 min of sun, otherwise 3 h.
            TimeSpan timeReq = (isDowntown) ? new TimeSpan(1, 30, 0) : new TimeSpan(3, 0, 0);

            var days = GetEquinoxDayForPoland(year);
            // March window from 06:00 to 16:00 UTC on the table's spring day. Example for 2024: 20
            // March, 06:00 to 16:00 UTC, needing 3 h outside downtown.
            return new List<TimeRequirement>() { new TimeRequirement(new TimeInterval(new DateTime(year, 3, days.Item1, 6, 0, 0, DateTimeKind.Utc),
                                                                        new DateTime(year, 3, days.Item1, 16, 0, 0, DateTimeKind.Utc)),
                                                                        timeReq, "Central European Standard Time") };
        }

        private static List<TimeRequirement> GetPolandAutumn(bool isDowntown)
        {
            int year = DateTime.Now.Year;
            if (year > 2034) year = 2034;
            TimeSpan timeReq = (isDowntown) ? new TimeSpan(1, 30, 0) : new TimeSpan(3, 0, 0);

            var days = GetEquinoxDayForPoland(year);
            // September window from 05:00 to 15:00 UTC on the table's autumn day. Example for
            // 2024: 22 September, 05:00 to 15:00 UTC.
            return new List<TimeRequirement>() { new TimeRequirement(new TimeInterval(new DateTime(year, 9, days.Item2, 5, 0, 0, DateTimeKind.Utc),
                                                                        new DateTime(year, 9, days.Item2, 15, 0, 0, DateTimeKind.Utc)),
                                                                        timeReq, "Central European Standard Time") };
        }
    }
}
