/*
 * Fetches WebDAV properties for a list of paths and returns them keyed by path string. When the
 * context allows batching it sends one batch request; otherwise it sends one PropertyFind per
 * path, concurrently. Failed results are left out of the map.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete.Internal
{
    public class BatchPropertyFindHelper
    {
        private readonly WebDavHelper webDavHelper;
        private readonly IContext context;

        public BatchPropertyFindHelper(WebDavHelper webDavHelper, IContext context)
        {
            this.context = context;
            this.webDavHelper = webDavHelper;
        }

        /// <summary>
        /// Depth reaches only the per-path requests, because the batch call is not given it. When
        /// several results share a path key, only the first one's properties are kept.
        /// </summary>
        internal async Task<Dictionary<string, List<PropertyFound>>> BatchPropertyFind(List<DavPath> paths, Depth depth, List<PropertyToFind> properties = null)
        {
            var propertiesPerPath = new Dictionary<string, List<PropertyFound>>();

            if (context.IsBatchAllowed)
            {
                var batchPropertyFindTask = webDavHelper.Client.BatchPropertyFind(paths, properties);
                await batchPropertyFindTask;
                // A null or unsuccessful batch result leaves the dictionary empty rather than
                // throwing.
                if (batchPropertyFindTask.Result?.Success ?? false)
                {
                    propertiesPerPath = batchPropertyFindTask.Result.FoundObjects.GroupBy(t => t.Path.ToString())
                        .ToDictionary(grp => grp.Key, grp => grp.FirstOrDefault()?.FoundProperties);
                }
            }
            else // Otherwise, just send a request for each path
                {
                var propertyFindTasks = paths
                    .Select(path => webDavHelper.Client.PropertyFind(path, depth, properties))
                    .ToList();

                // If any request throws, awaiting WhenAll rethrows it and no partial map is
                // returned.
                await Task.WhenAll(propertyFindTasks);

                // Only the first found object of each response is read, so any further entries in
                // a response are dropped.
                propertiesPerPath = propertyFindTasks.Where(t => t.Result.Success && t.Result.FoundObjects.FirstOrDefault() != null)
                    .GroupBy(t => t.Result.FoundObjects.FirstOrDefault()?.Path.ToString())
                    .ToDictionary(grp => grp.Key, grp => grp.FirstOrDefault()?.Result.FoundObjects.FirstOrDefault()?.FoundProperties);
            }

            return propertiesPerPath;
        }
    }
}
