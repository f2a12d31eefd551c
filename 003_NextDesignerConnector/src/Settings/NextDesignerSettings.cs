/*
 * Resolves file-system locations for settings, resources, example projects and solution output.
 * File names come from SettingsManager app-settings keys, and existence checks go through
 * IDataService. Every base path is computed once in static fields from the desktop, roaming
 * application data and the executing assembly's folder. Settings objects are read and written as
 * JSON files named after their type inside the settings directory.
 */
using Connector.Interfaces;
using NextDesignerConnector.DataModels;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Connector.DataServices;
using Connector.Enums;
using Newtonsoft.Json;

namespace NextDesignerConnector.Settings
{
    [Obsolete]
    public class NextDesignerSettings : ISettings
    {
        private static readonly string DataFolderName = "Dradalio";
        private static readonly string DesktopLocation = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        private static readonly string PathToAppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DataFolderName);

        private static readonly string PathToSettingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NextDesigner\\NextDesignerSettings");
        private static readonly string PathToSolutionsResult = Path.Combine(DesktopLocation, "NextDesigner\\NextDesignerSolutions");
        private static readonly string PathToExampleProject = Path.Combine(PathToAppDataDirectory, "ExampleProjects");
        private static readonly string PathToExecutionFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private static readonly string PathToResourcesFolder = Path.Combine(PathToExecutionFolder, "Resources", "files");

        private IDataService _dataService;
        private SettingsManager _settingsManager;

        public NextDesignerSettings(IDataService dataService, SettingsManager settingsManager)
        {
            _dataService = dataService;
            _settingsManager = settingsManager;
            // GetCheckSettings contains no await, so it runs to completion here and Check is set
            // before the constructor returns.
            GetCheckSettings();
        }

        /// <summary>
        /// Blocks on CheckIfReady: false when the settings directory is absent, and an exception
        /// when it exists but required files are missing.
        /// </summary>
        public bool IsReady => CheckIfReady().GetAwaiter().GetResult();
        public bool Check { get; set; }

        public async Task GetCheckSettings()
        {
            // Convert.ToBoolean accepts "true" or "false" in any case and gives false for null;
            // any other text throws FormatException.
            Check = Convert.ToBoolean(_settingsManager.GetSettingByKey("CheckSettings"));
        }

        public async Task<bool> CheckIfReady()
        {
            if (!_dataService.IsContainerReady(PathToSettingsDirectory))
            {
                return false;
            }

            if (!await AreConfigFilesReady())
            {
                throw new Exception($"Settings files missing check: {PathToSettingsDirectory}");
            }

            return true;
        }

        private async Task<bool> AreConfigFilesReady()
        {
            var settings = _settingsManager.GetSettingsDictionary();
            // Only keys containing "SettingsFile" (case-sensitive) count; for example,
            // SettingsFile_Foo = "Foo.json" requires a file named Foo.json, matched ignoring case,
            // in the settings directory.
            var requiredSettingsNames = settings.Where(x => x.Key.Contains("SettingsFile"))
                                                .Select(x => x.Value.ToString()).ToList();

            var requiredSettingsFiles = await _dataService.GetDataNamesInContainer(PathToSettingsDirectory);
            var files = requiredSettingsFiles;
            return requiredSettingsNames.All(required => files.Any(name => string.Equals(name, required, StringComparison.OrdinalIgnoreCase)));
        }

        public string GetPathToExcecutingLocation()
        {
            return PathToExecutionFolder;
        }

        public string GetPathToRecource(ResourceTypeEnum type)
        {
            var fileName = _settingsManager.GetSettingByKey("Resource" + type);
            return Path.Combine(PathToResourcesFolder, fileName);
        }

        public string GetPathToSettings(Type type)
        {
            // For a type named Foo the key is SettingsFile_Foo; outside Revit mode a missing key
            // yields null, which Path.Combine rejects with ArgumentNullException.
            var fileName = _settingsManager.GetSettingByKey("SettingsFile_" + type.Name);
            return Path.Combine(PathToSettingsDirectory, fileName);
        }

        public string GetPathToSettings(string fileName)
        {
            var path = Path.Combine(PathToSettingsDirectory, fileName);

            // A missing file only shows a message box; the path is returned either way.
            if (!_dataService.IsContainerReady(path))
                MessageBox.Show("Settings file missing", "Error");

            return Path.Combine(PathToSettingsDirectory, fileName);
        }
        public string GetPathToSettings()
        {
            return PathToSettingsDirectory;
        }

        public string GetPathToSolutionsResult()
        {
            if (_dataService.IsContainerReady(PathToSolutionsResult))
            {
                return PathToSolutionsResult;
            }

            // Without the solutions folder, output goes straight to the desktop.
            return DesktopLocation;
        }

        public string GetPathToSolutionsResult(string fileName)
        {
            if (_dataService.IsContainerReady(PathToSolutionsResult))
            {
                return Path.Combine(PathToSolutionsResult, fileName);
            }
            else
            {
                // Unlike the overload above, a missing solutions folder throws here instead of
                // falling back to the desktop.
                throw new Exception("Settings file is missing " + fileName);
            }
        }
        public string GetPathToExampleProject()
        {
            return PathToExampleProject;
        }

        public string GetApplicationVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public async Task<T> GetSettings<T>()
        {
            var fileName            = typeof(T).Name;
            // Uses the bare type name rather than a SettingsFile_ key, so a type Foo always maps
            // to Foo.json.
            var destinationLocation = Path.Combine(GetPathToSettings(), $"{fileName}.json");
            var settings = await _dataService.LoadDataAsync<T>(
                                                            destinationLocation, (path) =>
                                                                                 {
                                                                                     // The string LoadDataAsync passes in is deserialized
                                                                                     // as JSON text.
                                                                                     return JsonConvert.DeserializeObject<T>(path);
                                                                                 });

            return settings;
        }

        public async Task StoreSettings<T>(object setting)
        {
            string fileName            = typeof(T).Name;
            var    destinationLocation = Path.Combine(GetPathToSettings(), $"{fileName}.json");
            // T only chooses the file name; the object actually serialized is setting, whatever
            // its type.
            await _dataService.StoreDataAsync(setting, destinationLocation, (p) => JsonConvert.SerializeObject(p));
        }
    }
}
