using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    /// <summary>
    ///     Provides methods for working with views
    /// </summary>
    public interface IViewsService
    {
        /// <summary>
        ///     Gets the list of available views
        /// </summary>
        /// <returns></returns>
        Task<List<ViewListItem>> List();

        /// <summary>
        ///     Loads and parses the view
        /// </summary>
        /// <param name="path">path to view model</param>
        /// <returns></returns>
        Task<View> Load(string path);

        /// <summary>
        ///     Saves the view
        /// </summary>
        /// <param name="view">view to be saved</param>
        /// <returns></returns>
        Task Save(View view);

        /// <summary>
        ///     Removes view
        /// </summary>
        /// <param name="item">View to be removed</param>
        /// <returns></returns>
        Task Remove(ObjectDescriptor item);
    }
}
