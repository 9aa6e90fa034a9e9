/*
 * Stores and fetches objects and struct values by string key in the process-wide
 * MemoryCache.Default, which every instance of this class shares. Set overwrites an existing key,
 * and the default CacheItemPolicy sets no expiration.
 */
using BrasaRio.Services.Abstracts;
using System.Runtime.Caching;

namespace BrasaRio.Client.Helpers
{
    public class CacheHelper: ICacheHelper
    {
        public T Get<T>(string key) where T : class
        {
            return MemoryCache.Default.Get(key) as T;
        }

        public void Put<T>(string key, T cachedObject) where T : class
        {
            MemoryCache.Default.Set(key, cachedObject, new CacheItemPolicy());
        }

        public void PutValue<T>(string key, T cachedValue) where T : struct
        {
            MemoryCache.Default.Set(key, cachedValue, new CacheItemPolicy());
        }

        /// <summary>
        /// A missing key or a boxed value of another type yields null: a stored int 5 read with
        /// GetValue&lt;long&gt; gives null.
        /// </summary>
        public T? GetValue<T>(string key) where T : struct
        {
            var cachedValue = MemoryCache.Default.Get(key);

            if (cachedValue is T result) 
                return result;

            return null;
        }

        public void Remove(string key)
        {
            MemoryCache.Default.Remove(key);
        }
    }
}
