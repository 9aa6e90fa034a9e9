/*
 * Looks up stored connections, either one ConnectionOptions by name or the full ConnectionsList,
 * and supplies a connections file path as a string.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IConnectionHelper
    {
        Task<ConnectionOptions> GetConnectionByName(string contextConnectionName);

        Task<ConnectionsList> GetConnections();

        Task<string> GetFileConnectionsPath();
    }
}
