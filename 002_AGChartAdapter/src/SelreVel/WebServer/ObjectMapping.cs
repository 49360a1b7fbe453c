/*
 * Shared map from a string key to one object, where Add replaces any object already stored under
 * that key.
 */
using System.Collections.Generic;

namespace SelreVel.WebServer
{
    public class ObjectMapping<T>
    {
        private readonly Dictionary<string, T> _objects = new Dictionary<string, T>();
        public int Count
        {
            get
            {
                return _objects.Count;
            }
        }

        public void Add(string key, T obj)
        {
            lock (_objects)
            {
                _objects[key] = obj;
            }
        }

        public T GetObject(string key)
        {
            T obj;
            if (_objects.TryGetValue(key, out obj))
            {
                return obj;
            }
            // A missing key gives default(T), which is null for reference types.
            return default(T);
        }

        public void Remove(string key)
        {
            lock (_objects)
            {
                if (_objects.ContainsKey(key))
                {
                    _objects.Remove(key);
                }
            }
        }

        public void Clear()
        {
            lock (_objects)
            {
                _objects.Clear();
            }
        }

        /// <summary>
        /// Returns the dictionary's live value view rather than a copy, so it reflects later
        /// changes.
        /// </summary>
        public Dictionary<string, T>.ValueCollection GetAllValues()
        {
            return _objects.Values;
        }
    }
}
