using System;
using System.Linq;
using System.Threading.Tasks;
using Connector.Containers;
using Connector.Interfaces;
using Newtonsoft.Json;
using NextDesignerConnector.DataModels;
using NextDesignerConnector.Interfaces;
using NextDesignerElements;

namespace NextDesignerConnector.Repositories
{
    /// <summary>
    /// Repository for per-solution data records; it only keeps them in memory, nothing here reads
    /// or writes files.
    /// </summary>
    public class SolutionDataRepository<TSolutionData> : Container<TSolutionData> where TSolutionData : SolutionData
    {
        public SolutionDataRepository(IDataService dataService, ISettings settingsService) : base(dataService, settingsService)
        {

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
                // Reads the shared list under _lock so a concurrent Add cannot change it during
                // the scan.
                return _data.Any(x => x.Guid.Equals(guid));
            }
        }



        /// <summary>
        /// Add an entity to the entities dictionary. If 
        /// storeData is true, the base container may store it.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="storeData"></param>
        /// <returns></returns>
        public override async Task Add(TSolutionData entity, bool storeData = false)
        {
            await base.Add(entity, storeData);
        }


       

        /// <summary>
        /// Returns an entity
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public override async Task<TSolutionData> Get(Guid guid)
        {
            // Like IsLoaded this reads _data under _lock, and it never falls back to
            // disk.
            TSolutionData entity;
            lock (_lock)
            {
                entity = _data.Where(x => x.Guid.Equals(guid)).FirstOrDefault();
            }

            if (entity != null)
            {
                return entity;
            }

            return default;
        }

        /// <summary>
        /// Records are not persisted by this repository, so storing all completes at once.
        /// </summary>
        public override Task StoreAll()
        {
            return Task.CompletedTask;
        }

    }
}
