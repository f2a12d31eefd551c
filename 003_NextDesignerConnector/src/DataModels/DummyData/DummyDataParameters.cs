/*
 * Returns parameter lists taken from default settings. DummyParams reads
 * BuildingSettings.GetDefault() and DummyParamsRail reads ParcelSettings.GetDefault(), and both
 * pass the result through GetParameters.
 */
using CallaNex.Config;
using CallaNex.Config.Settings;
using System.Collections.Generic;

namespace NextDesignerConnector.DataModels.DummyData
{
    public static class DummyDataParameters
    {
        public static List<Parameter> DummyParams()
        {
            var result = BuildingSettings.GetDefault();
            return result.GetParameters();
        }

        public static List<Parameter> DummyParamsRail()
        {
            var result = ParcelSettings.GetDefault();
            return result.GetParameters();
        }

    }
}
