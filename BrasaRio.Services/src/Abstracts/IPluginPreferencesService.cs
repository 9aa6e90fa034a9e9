/*
 * Gets and sets string preferences, scoped by plugin id and key.
 */
using System.Threading.Tasks;

namespace BrasaRio.Services.Abstracts
{
    public interface IPluginPreferencesService
    {
        Task<string> GetPreference(string pluginId, string key);

        Task SetPreference(string pluginId, string key, string value);
    }
}
