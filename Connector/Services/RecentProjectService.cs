/*
 * Keeps a most-recent-first list of at most ten project paths in memory and mirrors it to a JSON
 * file under the user's roaming AppData folder. The list is read once, synchronously, in the
 * constructor. Every AddProjectPath rewrites the whole file through IDataService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connector.DataModels;
using Connector.Interfaces;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Connector.Services
{
    /// <summary>
    /// The project folders opened last, newest first, kept in
    /// %AppData%\&lt;AppName&gt;\RecentProjects.json.
    /// </summary>
    public class RecentProjectService
    {
        private const int Capacity = 10;
        private readonly IDataService _dataService;
        private readonly string _storePath;
        private readonly List<string> _paths;

        public RecentProjectService(IDataService dataService, IOptions<AppSettings> appSettings)
        {
            _dataService = dataService;
            // The folder name comes from AppSettings.AppName; StoreDataAsync creates the folder on
            // the first write.
            _storePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appSettings.Value.AppName, "RecentProjects.json");
            // Blocks on the load so the list is complete before the service is used; a missing
            // file starts an empty list.
            _paths = dataService.DataExists(_storePath)
                ? dataService.LoadDataAsync<List<string>>(_storePath, JsonConvert.DeserializeObject<List<string>>).GetAwaiter().GetResult()
                : new List<string>();
        }

        public async Task AddProjectPath(string path)
        {
            List<string> paths;
            // The lock guards _paths, and a snapshot is taken inside it so the file write below
            // runs outside the lock. Matching ignores case: [A, B] plus b gives [b, A].
            lock (_paths)
            {
                _paths.RemoveAll(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
                _paths.Insert(0, path);
                // An eleventh entry is cut from the end, so the oldest path falls off.
                if (_paths.Count > Capacity)
                    _paths.RemoveRange(Capacity, _paths.Count - Capacity);
                paths = _paths.ToList();
            }
            await _dataService.StoreDataAsync(paths, _storePath);
        }

        /// <summary>
        /// The folder of the project opened last, or null when there is none.
        /// </summary>
        public string GetLastProjectContainer()
        {
            lock (_paths)
            {
                return _paths.FirstOrDefault();
            }
        }
    }
}
