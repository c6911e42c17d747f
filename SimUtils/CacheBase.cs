using System.Collections.Concurrent;

namespace SimUtils
{
    /// <summary>
    /// Thread-safe key/value cache.
    /// </summary>
    public class CacheBase
    {
        private readonly ConcurrentDictionary<string, object> _items = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Adds only when the key is absent; an existing value is kept.
        /// </summary>
        public void AddCache(string key, object value)
        {
            _items.TryAdd(key, value);
        }

        public void SetCache(string key, object value)
        {
            _items[key] = value;
        }

        /// <summary>
        /// default(T) when the key is absent or holds another type.
        /// </summary>
        public T GetCache<T>(string key)
        {
            object value;
            return _items.TryGetValue(key, out value) && value is T ? (T)value : default(T);
        }

        public void ClearCache()
        {
            _items.Clear();
        }
    }
}
