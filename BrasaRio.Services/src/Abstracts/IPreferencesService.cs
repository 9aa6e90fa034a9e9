/*
 * Loads, saves and supplies default Preferences, each through an asynchronous call.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models.Preferences;

namespace BrasaRio.Services.Abstracts
{
    public interface IPreferencesService
    {
        Task<Preferences> Default();

        Task<Preferences> Load();

        Task Save(Preferences preferences);
    }
}
