/*
 * Lists, loads by hash, creates, saves and removes shares; Create returns a string.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models.Shares;

namespace BrasaRio.Services.Abstracts
{
    public interface ISharesService
    {
        Task<List<ShareListItem>> List();

        Task<Share> Load(string hash);

        Task Save(Share share);

        Task<string> Create(Share share);

        Task Remove(Share share);
    }
}
