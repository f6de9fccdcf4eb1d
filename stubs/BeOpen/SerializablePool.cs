// Stand-in for the maker's BeOpen.Common.Cache.SerializablePool<T>: a list kept in a JSON file.
using System;
using System.Collections.Generic;

namespace BeOpen.Common.Cache
{
    /// <summary>
    /// A list saved to its JSON file after every change; the file is read when the pool is made.
    /// </summary>
    public class SerializablePool<T> : IDisposable
    {
        private readonly string _path;
        private readonly object _locker = new object();
        private List<T> _list;

        public SerializablePool(string path)
        {
            _path = path;
            _list = JsonFile.Read<List<T>>(path);
        }

        public List<T> List
        {
            get { return _list; }
            set
            {
                lock (_locker)
                {
                    _list = value;
                    Save();
                }
            }
        }

        public void Add(T item)
        {
            lock (_locker)
            {
                _list.Add(item);
                Save();
            }
        }

        public void Remove(T item)
        {
            lock (_locker)
            {
                _list.Remove(item);
                Save();
            }
        }

        public void Clear()
        {
            lock (_locker)
            {
                _list.Clear();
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
            JsonFile.Write(_path, _list);
        }
    }
}
