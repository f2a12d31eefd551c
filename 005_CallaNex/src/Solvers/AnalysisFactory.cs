/*
 * Builds a DaylightCustom analysis from a location, a true north angle, a test interval and a list
 * of time requirements. The two convenience overloads of GetPL23 turn project settings or raw
 * numbers into LocationOnEarth and TrueNorth, then call the third overload. That overload always
 * asks GetTimeRequirementsPL for the year 2023. GetTimeRequirementsPL takes the equinox days from
 * TimeRequirementFactory.GetEquinoxDayForPoland and returns two windows, one in March and one in
 * September.
 */
using NextDesignerAnalysis.Daylight;
using NextDesignerElements;
using NextDesignerElements.Factories;
using CallaNex.Config;
using CallaNex.Config.Settings;
using System.Collections.Generic;

namespace CallaNex.Solvers
{
    public static class AnalysisFactory
    {
        public static DaylightCustom GetPL23(ProjectSettings projectSettings, int testIntervalInMinutes = 15)
        {
            // Each coordinate and the north angle is cast to ParameterContinuous and then to
            // double, and the inner-city flag goes through ParameterSwitch to bool. The settings
            // must therefore hold those parameter kinds.
            LocationOnEarth location = new LocationOnEarth((double)(ParameterContinuous)projectSettings.Latitude, (double)(ParameterContinuous)projectSettings.Longitude);
            TrueNorth north = new TrueNorth((double)(ParameterContinuous)projectSettings.NorthAngle);
            return GetPL23(location, north, (bool)(ParameterSwitch)projectSettings.LocationInnerCity, testIntervalInMinutes);
        }

        public static DaylightCustom GetPL23(double latitude, double longitude, double projectNorthAngle, bool isLocatedInInnerCity, int testIntervalInMinutes = 15)
        {
            LocationOnEarth location = new LocationOnEarth(latitude, longitude);
            TrueNorth north = new TrueNorth(projectNorthAngle);
            return GetPL23(location, north, isLocatedInInnerCity, testIntervalInMinutes);
        }

        /// <summary>
        /// The test interval is built with testIntervalInMinutes in the third argument. With the
        /// default of 15, that gives new TimeSpan(0, 0, 15, 0).
        /// </summary>
        public static DaylightCustom GetPL23(LocationOnEarth location, TrueNorth north, bool isLocatedInInnerCity, int testIntervalInMinutes = 15)
        {
            List<TimeRequirement> reqList = GetTimeRequirementsPL(2023, isLocatedInInnerCity);
            NextDesignerElements.TimeSpan testInterval = new NextDesignerElements.TimeSpan(0, 0, testIntervalInMinutes, 0);

            return new DaylightCustom(location, north, testInterval, reqList);
        }


        public static List<TimeRequirement> GetTimeRequirementsPL(int yearOfAnalysis, bool isLocatedInInnerCity)
        {
            // The inner-city flag picks TimeSpan(0, 1, 30, 0) over TimeSpan(0, 3, 0, 0). Both
            // windows then require the same span.
            NextDesignerElements.TimeSpan timeRequirement = isLocatedInInnerCity ? new NextDesignerElements.TimeSpan(0, 1, 30, 0) : new NextDesignerElements.TimeSpan(0, 3, 0, 0);
            (int marchDaylights, int septemberDaylights) = TimeRequirementFactory.GetEquinoxDayForPoland(yearOfAnalysis);

            // The March window runs from 06:00 to 16:00 UTC and the September window from 05:00 to
            // 15:00 UTC, each on the equinox day returned above. Both use a null third argument.
            return new List<TimeRequirement>()
            {
                 new TimeRequirement(new TimeInterval(new System.DateTime(yearOfAnalysis,3,marchDaylights,6,0,0,System.DateTimeKind.Utc),
                                         new System.DateTime(yearOfAnalysis,3,marchDaylights,16,0,0,System.DateTimeKind.Utc)),
                                         timeRequirement, null),

                new TimeRequirement(new TimeInterval(new System.DateTime(yearOfAnalysis,9,septemberDaylights,5,0,0,System.DateTimeKind.Utc),
                                         new System.DateTime(yearOfAnalysis,9,septemberDaylights,15,0,0,System.DateTimeKind.Utc)),
                                         timeRequirement, null)
            };

        }
    }
}
