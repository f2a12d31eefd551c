/*
 * Holds entities of type T in an in-memory list. Every access to the list is made under _lock, and
 * GetAll returns a copy. Derived classes supply lookup by Guid, and the list overload calls that
 * lookup once per Guid. Store does nothing here, so Add with storeData and StoreAll write only in
 * overrides. Contains, Remove and IndexOf use T's Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connector.Interfaces;

namespace Connector.Containers
{
    /// <summary>
    /// Base of the repositories: a list of entities guarded by _lock. The base keeps them in memory
    /// only; Store is for derived repositories that write them to disk.
    /// </summary>
    public abstract class Container<T>
    {
        /// <summary>
        /// Derived classes that touch _data directly must hold this lock.
        /// </summary>
        protected readonly object _lock = new();
        protected List<T> _data = new();

        protected Container(IDataService dataService, ISettings settings)
        {
            DataService = dataService;
            Settings = settings;
        }

        protected IDataService DataService { get; }
        protected ISettings Settings { get; }

        /// <summary>
        /// Store runs after the lock is released, so a slow write does not block other callers. The
        /// entity stays in the list even if Store throws. Duplicates are allowed.
        /// </summary>
        public virtual async Task Add(T entity, bool storeData = false)
        {
            lock (_lock)
            {
                _data.Add(entity);
            }
            if (storeData)
                await Store(entity);
        }

        public abstract Task<T> Get(Guid guid);

        /// <summary>
        /// The Guids are awaited one after another, so results come back in input order, and a
        /// repeated Guid gives a repeated entry.
        /// </summary>
        public virtual async Task<List<T>> Get(List<Guid> guids)
        {
            var entities = new List<T>();
            foreach (var guid in guids)
                entities.Add(await Get(guid));
            return entities;
        }

        public virtual Task<bool> IsExisting(T entity)
        {
            lock (_lock)
            {
                return Task.FromResult(_data.Contains(entity));
            }
        }

        /// <summary>
        /// Only the first equal entity is removed.
        /// </summary>
        public virtual void Remove(T entity)
        {
            lock (_lock)
            {
                _data.Remove(entity);
            }
        }

        public virtual Task Store(T entity)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// This iterates a snapshot, so entities added while storing are left out.
        /// </summary>
        public virtual async Task StoreAll()
        {
            foreach (var entity in GetAll())
                await Store(entity);
        }

        /// <summary>
        /// Replaces the equal entity in the list, or adds it when there is none.
        /// </summary>
        public virtual void Update(T entity)
        {
            lock (_lock)
            {
                // If T does not override Equals, a new instance with the same contents is not
                // found and gets appended instead of replacing the old one.
                int index = _data.IndexOf(entity);
                if (index < 0)
                    _data.Add(entity);
                else
                    _data[index] = entity;
            }
        }

        /// <summary>
        /// Only the in-memory list is emptied.
        /// </summary>
        public Task Clean()
        {
            lock (_lock)
            {
                _data.Clear();
            }
            return Task.CompletedTask;
        }

        public IEnumerable<T> GetAll()
        {
            lock (_lock)
            {
                // The copy lets callers iterate without holding the lock while others change the
                // list.
                return _data.ToList();
            }
        }
    }
}
