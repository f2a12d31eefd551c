/*
 * Builds optimization settings for a named preset by starting from the defaults and overriding
 * three sizes; every other setting keeps its default. For first size, population size and
 * solutions limit, Initial uses 64/32/256, Standard 96/48/480 and Extended 128/64/640, so in each
 * case the first size is twice the population.
 */
using System;
using NextDesignerConnector.DataModels.Enums;
using CallaNex.Config.Settings;

namespace NextDesignerConnector.Factories;

public static class OptimalizationSettingsFactory
{
    public static OptimizationSettings Create(SettingsPresetsEnum settingsPreset)
    {
        OptimizationSettings optimSettings = OptimizationSettings.GetDefault();

        switch (settingsPreset)
        {
            // initial
             
            case SettingsPresetsEnum.Initial:
                optimSettings.FirstSize.Value = 64;
                optimSettings.PopulationSize.Value = 32;
                optimSettings.SolutionsLimit.Value = 256;
                return optimSettings;

            // standard
             
            case SettingsPresetsEnum.Standard:
                optimSettings.FirstSize.Value = 96;
                optimSettings.PopulationSize.Value = 48;
                optimSettings.SolutionsLimit.Value = 480;
                return optimSettings;

            // extended

            case SettingsPresetsEnum.Extended:
                optimSettings.FirstSize.Value = 128;
                optimSettings.PopulationSize.Value = 64;
                optimSettings.SolutionsLimit.Value = 640;
                return optimSettings;

            // Any preset without a case throws and names the unsupported value.
            default:
                throw new Exception($"{typeof(OptimalizationSettingsFactory)}: Not supported settings: {settingsPreset}");
        }
    }
}
