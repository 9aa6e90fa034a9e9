/*
 * Caches items under string keys: reference types use Get and Put, value types use PutValue and
 * GetValue, and GetValue returns a nullable T.
 */
namespace BrasaRio.Services.Abstracts
{
    public interface ICacheHelper
    {
        T Get<T>(string key) where T : class;

        void Put<T>(string key, T cachedObject) where T : class;

        void PutValue<T>(string key, T cachedValue) where T : struct;

        T? GetValue<T>(string key) where T : struct;

        void Remove(string key);
    }
}
