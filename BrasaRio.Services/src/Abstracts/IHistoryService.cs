/*
 * Returns a history ListView for the given BrowseCriteria.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IHistoryService
    {
        Task<ListView> List(BrowseCriteria browseCriteria);
    }
}
