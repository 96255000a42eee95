// Stand-in for the VALRELIO platform runtime: only the members this library calls.
using System.Collections.Concurrent;
using System.Runtime.Caching;

namespace VALRELIO.Runtime.Common.Cache
{
    public interface ICache
    {
        bool Contains(string key);
        void Remove(string key);
    }

    /// <summary>
    /// 进程内缓存：每个名称一个 MemoryCache
    /// </summary>
    public static class CacheFactory
    {
        private static readonly ConcurrentDictionary<string, ICache> _caches = new ConcurrentDictionary<string, ICache>();

        public static ICache GetInstance(string cacheName)
        {
            return _caches.GetOrAdd(cacheName, name => new MemoryCacheStore(new MemoryCache(name)));
        }

        private class MemoryCacheStore : ICache
        {
            private readonly MemoryCache _cache;

            public MemoryCacheStore(MemoryCache cache)
            {
                _cache = cache;
            }

            public bool Contains(string key)
            {
                return _cache.Contains(key);
            }

            public void Remove(string key)
            {
                _cache.Remove(key);
            }
        }
    }
}
