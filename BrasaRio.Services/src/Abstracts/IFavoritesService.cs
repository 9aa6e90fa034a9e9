/*
 * Keeps the user's favorites: lists them, refreshes the list for changed objects, adds and removes
 * items, and renames one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IFavoritesService
    {
        Task<List<Favorite>> List();

        Task<List<Favorite>> Refresh(List<ObjectDescriptor> changedObjects);

        Task AddItems(List<ObjectDescriptor> items);

        Task RemoveItems(List<ObjectDescriptor> items);

        Task Rename(ObjectDescriptor item, string newName);
    }
}
