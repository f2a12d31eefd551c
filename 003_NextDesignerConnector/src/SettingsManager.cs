/*
 * Reads app-settings values either from the process configuration or, in Revit mode, from the
 * configuration file of NextDesignerRevitAdd.dll beside this assembly. ChangeConfigurationProvider
 * can swap that file for another configuration.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NextDesignerConnector
{
     public class SettingsManager
    {
        public System.Configuration.Configuration _configuration;
        private bool revitMode = false;

        public SettingsManager(){}

        public SettingsManager(IDictionary<object, object> properties){}

        public SettingsManager(bool isRevitMode)
        {
            revitMode = isRevitMode;
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string addInPath = Path.Combine(assemblyFolder, "NextDesignerRevitAdd.dll");
            // OpenExeConfiguration given a path opens that path with ".config" appended.
            this._configuration = ConfigurationManager.OpenExeConfiguration(addInPath);
        }

        public void ChangeConfigurationProvider(System.Configuration.Configuration config)
        {
            this._configuration = config;
        }


        public string GetSettingByKey(string key)
        {
            if (revitMode)
            {
                // Revit mode returns an empty string for a missing key, while the branch below
                // returns null.
                return _configuration.AppSettings.Settings[key]?.Value ?? string.Empty;
            }

           return ConfigurationManager.AppSettings[key];
        }
        
        
        public Dictionary<string, string> GetSettingsDictionary()
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // Keys always come from the process configuration, even in Revit mode, where each
            // value is then looked up in the add-in file.
            foreach (string allKey in ConfigurationManager.AppSettings.AllKeys.ToList<string>())
                dictionary.Add(allKey, this.GetSettingByKey(allKey));
            return dictionary;
        }
    }
}
