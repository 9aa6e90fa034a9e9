/*
 * Manages connection entries keyed by Guid: listing them, loading one by id, name or server,
 * saving one and getting its Guid back, reading the last connection's Guid, removing one, and
 * updating a password.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IConnectionsService
    {
        Task<List<ListItem>> List();

        Task<ConnectionOptions> Load(Guid id);

        Task<ConnectionOptions> LoadByName(string name);

        Task<ConnectionOptions> GetByServer(string name);

        Task UpdatePassword(string newPassword);

        Task<Guid> Save(ConnectionOptions options);

        Task<Guid> GetLastConnection();

        Task Remove(Guid id);
    }
}
