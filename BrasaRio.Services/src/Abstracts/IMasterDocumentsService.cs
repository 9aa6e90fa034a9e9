/*
 * Lists the available master documents as a single MasterDocuments object.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models.MasterDocuments;

namespace BrasaRio.Services.Abstracts
{
    public interface IMasterDocumentsService
    {
        Task<MasterDocuments> List();
    }
}
