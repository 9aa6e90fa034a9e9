/*
 * Manages the session with a server: connecting with ConnectionOptions and a cancellation token,
 * testing options, checking the connection, changing the password and disconnecting.
 */
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IClientService
    {
        Task Connect(ConnectionOptions options, CancellationToken cancellationToken);

        Task<bool> TestConnection(ConnectionOptions options, CancellationToken token);

        Task<bool> CheckIfConnected();

        Task ChangePassword(string newPassword);

        Task Disconnect(bool logoutNeeded = true);
    }
}
