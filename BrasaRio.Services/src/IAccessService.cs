/*
 * Gives two asynchronous checks for an ObjectDescriptor: whether the user has access to it and
 * whether it can be opened.
 */
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services
{
    public interface IAccessService
    {
        Task<bool> HasAccessTo(ObjectDescriptor objectToCheck);

        Task<bool> CanOpen(ObjectDescriptor objectToOpen);
    }
}
