/*
 * Moves objects to the trash and restores them, empties it, checks restores beforehand and deletes
 * objects; RestoreFrom and MoveTo report per-file outcomes through IFileOperationCallback and
 * return MovedObjectDescriptor entries.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface ITrashService
    {
        Task EmptyTrashcan(IProgress progress);

        Task<List<MovedObjectDescriptor>> RestoreFrom(List<ObjectDescriptor> objectsToRestore, IProgress progress, IFileOperationCallback restoreHelper);

        Task<RestoreCheckResult> CheckRestoringDocuments(IEnumerable<ObjectDescriptor> objectsToRestore, IProgress progress);

        Task<List<MovedObjectDescriptor>> MoveTo(List<ObjectDescriptor> objectsToRemove, IProgress progress, IFileOperationCallback moveToTrashHelper);

        Task<DeleteResult> Delete(IEnumerable<ObjectDescriptor> objectsToRemove, IProgress progress);

        /// <summary>
        /// The only synchronous member, and it answers for a single object.
        /// </summary>
        bool CanBeRemoved(ObjectDescriptor objectToRemove);
    }
}
