using CallaNex.Config;
using System.Collections.Generic;

namespace NextDesignerConnector.NextDesignerServices
{
    /// <summary>
    /// Settings are looked up by their type, which must derive from SettingsBase.
    /// </summary>
    public interface IGeneratorSettingsManager
    {
        /// <summary>
        /// Gets a setting of a specific type.
        /// </summary>
        /// <typeparam name="T">The type of the setting to retrieve.</typeparam>
        /// <returns>The setting of type T.</returns>
        T GetSetting<T>() where T : SettingsBase;
        
        /// <summary>
        /// Returns every setting as the base type; callers cast or use GetSetting for a typed
        /// value.
        /// </summary>
        List<SettingsBase> GetAllSettigns();
    }
}
