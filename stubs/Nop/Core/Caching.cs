// Stand-in of the host (nopCommerce): an in-memory static cache and a process-wide locker.
using System.Collections.Concurrent;

namespace Nop.Core.Caching
{
    public class CacheKey
    {
        public CacheKey(string key) => Key = key;
        public string Key { get; protected set; }
    }

    public interface IStaticCacheManager
    {
        Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
        CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters);
        Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
        Task ClearAsync();
    }

    /// <summary>Keeps values in memory until they are removed.</summary>
    public class MemoryCacheManager : IStaticCacheManager
    {
        /// <summary>
        /// Entries here never expire, whereas nopCommerce's memory cache drops each entry after its
        /// key's CacheTime.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _items = new(StringComparer.OrdinalIgnoreCase);

        public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire)
        {
            if (_items.TryGetValue(key.Key, out var value))
                return (T)value;
            var result = await acquire();
            if (result != null)
                _items[key.Key] = result;
            return result;
        }

        public CacheKey PrepareKeyForDefaultCache(CacheKey cacheKey, params object[] cacheKeyParameters) =>
            new(cacheKeyParameters.Length == 0 ? cacheKey.Key : string.Format(cacheKey.Key, cacheKeyParameters));

        public Task RemoveAsync(CacheKey cacheKey, params object[] cacheKeyParameters)
        {
            _items.TryRemove(PrepareKeyForDefaultCache(cacheKey, cacheKeyParameters).Key, out _);
            return Task.CompletedTask;
        }

        public Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
        {
            prefix = prefixParameters.Length == 0 ? prefix : string.Format(prefix, prefixParameters);
            foreach (var key in _items.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
                _items.TryRemove(key, out _);
            return Task.CompletedTask;
        }

        public Task ClearAsync()
        {
            _items.Clear();
            return Task.CompletedTask;
        }
    }

    public interface ILocker
    {
        Task<bool> PerformActionWithLockAsync(string resource, TimeSpan expirationTime, Func<Task> action);
    }

    /// <summary>Runs an action unless another holds the same resource.</summary>
    public class MemoryLocker : ILocker
    {
        private static readonly ConcurrentDictionary<string, DateTime> Locks = new();

        public async Task<bool> PerformActionWithLockAsync(string resource, TimeSpan expirationTime, Func<Task> action)
        {
            var now = DateTime.UtcNow;
            var expires = Locks.AddOrUpdate(resource, now + expirationTime, (_, old) => old < now ? now + expirationTime : old);
            if (expires != now + expirationTime)
                return false;
            try
            {
                await action();
                return true;
            }
            finally
            {
                Locks.TryRemove(resource, out _);
            }
        }
    }
}
