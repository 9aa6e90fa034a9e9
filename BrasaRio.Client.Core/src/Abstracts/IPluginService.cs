using System.Reflection;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// Adds, updates, enables, disables and uninstalls extensions.
    /// </summary>
    public interface IPluginService
    {
        bool IsPermanentPlugin(AssemblyName assemblyName);

        bool IsPluginEnabled(AssemblyName assemblyName);

        Task<System.Version?> LatestVersion(AssemblyName assemblyName);

        ObjectDescriptor? PluginPath(AssemblyName assemblyName);

        Task<bool> AddPlugin(string url);

        Task<bool> EnablePlugin(AssemblyName assemblyName);

        Task<bool> DisablePlugin(AssemblyName assemblyName);

        Task<bool> UninstallPlugin(AssemblyName assemblyName);

        Task<bool> UpdatePlugin(AssemblyName assemblyName);
    }
}
