// Stand-in for the maker's BeOpen.Common.Cache.SerializableCache<T>: items by id kept in a JSON file.
using System;
using System.Collections.Generic;

namespace BeOpen.Common.Cache
{
    /// <summary>
    /// Items keyed by a Guid, saved to the JSON file after every change and read when made.
    /// </summary>
    public class SerializableCache<T> : IDisposable
    {
        private readonly string _path;
        private readonly object _locker = new object();
        private readonly Dictionary<Guid, T> _items;

        public SerializableCache(string path)
        {
            _path = path;
            _items = JsonFile.Read<Dictionary<Guid, T>>(path);
        }

        /// <summary>
        /// A copy, so callers may change the cache while they go through it.
        /// </summary>
        public List<T> Items
        {
            get
            {
                lock (_locker)
                {
                    return new List<T>(_items.Values);
                }
            }
        }

        public bool Contains(Guid id)
        {
            lock (_locker)
            {
                return _items.ContainsKey(id);
            }
        }

        public bool TryGetById(Guid id, out T item)
        {
            lock (_locker)
            {
                return _items.TryGetValue(id, out item);
            }
        }

        public void AddOrUpdate(Guid id, T item)
        {
            lock (_locker)
            {
                _items[id] = item;
                Save();
            }
        }

        public void Delete(Guid id)
        {
            lock (_locker)
            {
                _items.Remove(id);
                Save();
            }
        }

        public void Dispose()
        {
            lock (_locker)
            {
                Save();
            }
        }

        private void Save()
        {
            JsonFile.Write(_path, _items);
        }
    }
}
