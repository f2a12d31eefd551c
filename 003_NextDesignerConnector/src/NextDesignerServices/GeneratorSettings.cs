/*
 * Holds the generator's setting groups together with the seed, variable parameters and flags.
 * Typed lookups read from a list of these groups.
 */
using CallaNex.Config;
using CallaNex.Config.Settings;
using System.Collections.Generic;
using System.Linq;

namespace NextDesignerConnector.NextDesignerServices
{
    public class GeneratorSettings : IGeneratorSettingsManager
    {
        private ProjectSettings projectSettings;
        private ParcelSettings parcelSettings;
        private RailSettings railSettings;
        private BuildingSettings buildingSettings;
        private ApartmentSettings apartmentSettings;
        private OptimizationSettings optimizationSettings;
        private int seed;
        private List<Parameter> variableParameters;
        private bool penalizeOutsideArea;
        private bool moveToOrigin;
        /// <summary>
        /// The only flag that starts true; the other flags default to false.
        /// </summary>
        private bool trimTerrain = true;

        public GeneratorSettings()
        {
        }

        /// <summary>
        /// Returns the first group whose runtime type is T or derives from it. OfType skips null
        /// fields, so an unset group gives null.
        /// </summary>
        public T GetSetting<T>() where T : SettingsBase => GetAllSettigns().OfType<T>().FirstOrDefault();

        /// <summary>
        /// Builds a new list on each call in a fixed order, and that order decides which group
        /// GetSetting returns when several match.
        /// </summary>
        public List<SettingsBase> GetAllSettigns() => new List<SettingsBase> { projectSettings, parcelSettings, railSettings, buildingSettings, apartmentSettings, optimizationSettings };

      
    }
}
