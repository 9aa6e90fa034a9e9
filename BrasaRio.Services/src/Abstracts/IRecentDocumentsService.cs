/*
 * Tracks recently used documents: lists them, refreshes the list for changed objects, and adds
 * objects while reporting progress.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IRecentDocumentsService
    {
        Task<List<ObjectListItem>> List();

        Task<List<ObjectListItem>> Refresh(List<ObjectDescriptor> changedObjects);

        Task Add(List<ObjectDescriptor> objectsToAdd, IProgress progress);
    }
}
