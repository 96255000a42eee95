// Stand-in for the VALRELIO platform runtime: only the members this library calls.
using System.Runtime.Caching;

namespace VALRELIO.Runtime.Common.Cache
{
    public interface ICache
    {
        bool Contains(string key);
        void Remove(string key);
    }

    /// <summary>
    /// 进程内缓存：每个名称的缓存都是 MemoryCache.Default
    /// </summary>
    public static class CacheFactory
    {
        public static ICache GetInstance(string cacheName)
        {
            return new MemoryCacheStore();
        }

        private class MemoryCacheStore : ICache
        {
            public bool Contains(string key)
            {
                return MemoryCache.Default.Contains(key);
            }

            public void Remove(string key)
            {
                MemoryCache.Default.Remove(key);
            }
        }
    }
}
