using Connector;
using Connector.Containers;
using Connector.DataModels;
using Connector.Interfaces;
using Newtonsoft.Json;
using NextDesignerConnector.Interfaces;
using NextDesignerElements;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace NextDesignerConnector.Repositories
{
    /// <summary>
    /// Keeps solutions in memory and saves or loads them as JSON files under
    /// "Generation_&lt;id&gt;" folders of the active project.
    /// </summary>
    public class SolutionRepository<TSolution> : Container<TSolution> where TSolution : Solution
    {
        IDocumentManager _documentManager;
        IDataService _dataService;

        private string dataExtension = ".ndsolution";

		/// <summary>
		/// With this false, Add never writes to disk even when storeData is true; saving happens
		/// through Store or StoreAll.
		/// </summary>
		private bool autoSaveData = false;

        public SolutionRepository(IDocumentManager documentManager, IDataService dataService,
            ISettings settingsService) : base(dataService, settingsService)
        {
            _documentManager = documentManager;
            _dataService = dataService;
        }
        
        /// <summary>
        /// Checks if entity dictionary already contains an element with an identic Id
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool IsLoaded(Guid guid)
        {
            lock (_lock)
            {
                return _data.Any(x => x.Guid.Equals(guid));
            }
        }


        /// <summary>
        /// Checks if entity already exists as a file
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public async Task<bool> IsExisting(Guid guid)
        {
            try
            {

                // A null path means either no file or more than one file matched the guid, so both
                // count as not existing.
                var solutionPath = await GetSolutionPath(guid);

                if (solutionPath != null)
                {
                    return true;
                }
                return false;


            }
            catch
            {
                return false;
            }
        }


		/// <summary>
		/// Checks if entity already exists as a file
		/// </summary>
		/// <param name="entity"></param>
		/// <returns></returns>
		public async  override Task<bool> IsExisting(TSolution entity)
        {
			return await IsExisting(entity.Guid);
        }

		/// <summary>
		/// Add an entity to the entities dictionary. If the 
		/// entity is not contained inside an external file,
		/// it will be stored first if storeData and auto saving are enabled
		/// </summary>
		/// <param name="entity"></param>
		/// <param name="storeData"></param>
		/// <returns></returns>
		public async override Task Add(TSolution entity, bool storeData = true)
        {
			// A guid already in memory is skipped, so the list never gets a second entry for the
			// same solution.
			var alreadyLoaded = IsLoaded(entity.Guid);

			if (alreadyLoaded)
					return;

			if (storeData && autoSaveData)
            {

                if (!alreadyLoaded)
                {

                    // Writes the file only when none exists yet, so an existing file is not
                    // overwritten by Add.
                    if (! await IsExisting(entity))
                    {
                        await Store(entity);
                    }
                }


            }
            lock (_lock)
            {
                _data.Add(entity);
            }


        }

        /// <summary>
        /// Returns an entity
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public async override Task<TSolution> Get(Guid guid)
        {
            // SingleOrDefault throws if the list ever holds two entries with this guid, so Add and
            // LoadAll must keep guids unique.
            TSolution entity;
            lock (_lock)
            {
                entity = _data.Where(x => x.Guid.Equals(guid)).SingleOrDefault();
            }

            if (entity != null)
            {
                return entity;
            }

            // Cache miss: the solution is read from its file and then kept in memory for later
            // calls.
            entity = await Load(guid);

            if (entity != null)
            {
                lock (_lock)
                {
                    _data.Add(entity);
                }
                return entity;
            }

            return default;

        }

        /// <summary>
        /// Returns a list of entities for multiple guids
        /// </summary>
        /// <param name="guids"></param>
        /// <returns></returns>
        public async override Task<List<TSolution>> Get(List<Guid> guids)
        {
            var entities = new List<TSolution>();
            // A guid that is neither loaded nor on disk adds a null entry, so the result always
            // has one item per guid in the same order.
            foreach (var guid in guids)
            {
                var entity = await Get(guid);
                entities.Add(entity);
            }

            return entities;
        }


        public async Task Remove(IEnumerable<Guid> solutionsToRemove)
        {
            foreach (var solutionGuid in solutionsToRemove)
            {
                // The path is looked up but only the in-memory entry is dropped; the file stays on
                // disk.
                var path = await GetSolutionPath(solutionGuid);

                lock (_lock)
                {
                    var solution = _data.SingleOrDefault(x => x.Guid.Equals(solutionGuid));
                    if (solution != null)
                        _data.Remove(solution);
                }
            }
        }

        /// <summary>
        /// Removes given entity
        /// </summary>
        /// <param name="entity"></param>
        public override void Remove(TSolution entity)
        {
            lock (_lock)
            {
                _data.Remove(entity);
            }
         
        }


        /// <summary>
        /// Stores given entity inside project directory
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public override async Task Store(TSolution entity)
        {
            // The target folder follows the project's current generation, for example generation 3
            // gives "Generation_3/<guid>.ndsolution".
            var containerName = "Generation_" + _documentManager.ActiveProject.CurrentGenerationID.ToString();
            var dataPath = Path.Combine(_documentManager.ActiveProject.ProjectPath, containerName);

            dataPath = Path.Combine(dataPath, entity.Guid.ToString() + dataExtension);



            // Solutions are serialized with Json.NET's default settings.
            await _dataService.StoreDataAsync(entity, dataPath, x => JsonConvert.SerializeObject(x));
        }

        /// <summary>
        /// We store all solutions that aren't already stored on the disk.
        /// </summary>
        /// <returns></returns>
        public override async Task StoreAll()
        {
            // get all the solutions already stored on the disk.
            var solutionPaths = await GetSolutionPaths();

            // go through all the loaded solutions, as they are now: solutions still being
            // processed may be added meanwhile.
            foreach (var solution in GetAll())
            {
                //check if the solution was not stored on the disk yet
                var alreadyStored = solutionPaths.Any(x => x.Contains(solution.Guid.ToString()));

                //if the solution is not stored yet, then store it.
                if (!alreadyStored)
                {
                    await Store(solution);
                }

            }
        }


        /// <summary>
        /// Loads solution from project directory
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        protected async Task<TSolution> Load(Guid guid)
        {
            // The empty guid is never looked up on disk.
            if (guid == Guid.Empty)
                return default;

            var path = await GetSolutionPath(guid);

            if (path != null)
            {
                return await _dataService.LoadDataAsync<TSolution>(path, Solution.FromJson);

            }
            return default;
        }

        /// <summary>
        /// Loads all solutions asynchronously and stores them inside the loading channel container
        /// </summary>
        /// <param name="loadingChannel"></param>
        /// <param name="cts"></param>
        /// <returns></returns>
        public async Task LoadAll(ChannelContainer<TSolution> loadingChannel, System.Threading.CancellationTokenSource cts = null, IProgress<int> progress = null)
        {
            // Every file whose path contains "Generation_" is treated as a solution file.
            var solutionPaths = await GetSolutionPaths();

            // Items are added to _data under _lock because the loads run in parallel; a guid
            // already in memory is not added again.
            await TaskManager.ParallelForEachAsyncStreams(solutionPaths, async solutionPath =>
            {
                var item = await _dataService.LoadDataAsync<TSolution>(solutionPath, Solution.FromJson);
                lock (_lock)
                {
                    if (!IsLoaded(item.Guid)) _data.Add(item);
                }
                await loadingChannel.AddData(item);

            }, -1, null, cts, progress).ContinueWith(task =>
            {
                // The continuation stops the channel whether the loads finished, failed or were
                // cancelled, so readers stop waiting, and then hands a failed load on to the caller.
                loadingChannel.Stop();
                if (task.IsFaulted) task.GetAwaiter().GetResult();
            });
        }

        private async Task<List<string>> GetSolutionPaths()
        {

            var directory = _documentManager.ActiveProject.ProjectPath;
            var files = await _dataService.GetDataInAllContainers(directory);

            var results = from name in files
                          where name.Contains("Generation_")
                          select name;

            // Paths cover all containers of the project directory, not only the current
            // generation.
            return results.Select(x => x).ToList();
        }

        private async Task<string> GetSolutionPath(Guid guid)
        {
            var paths = await GetSolutionPaths();

            // The guid is matched as a substring of the full path; exactly one match is required
            // below.
            var filepath = paths.Where(x => x.Contains(guid.ToString())).Select(x => x);

            if (filepath == null || filepath.Count() != 1)
            {
                return null;
            }

            return filepath.Single();
        }

        public override void Update(TSolution entity)
        {
            // Not under _lock: on a cache miss Get takes it again from another thread.
            var solution = Get(entity.Guid).Result;
        }
    }
}
