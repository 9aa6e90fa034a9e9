/*
 * Runs a WebDAV property find through the shared client for a path, a depth and a list of
 * properties. A failed request returns an empty list rather than an error, so callers cannot tell
 * a failure from a search that found nothing.
 */
namespace BrasaRio.Services.Concrete
{
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading.Tasks;
    using Abstracts;
    using Internal;
    using WebDavClient.Models;

    [ExcludeFromCodeCoverage]
    public class PropertiesFinder : IPropertiesFinder
    {
        private readonly WebDavHelper webDavHelper;

        public PropertiesFinder(WebDavHelper webDavHelper)
        {
            this.webDavHelper = webDavHelper;
        }

        /// <inheritdoc />
        public async Task<List<FoundObject>> PropertyFind(string path, Depth depth, List<PropertyToFind> properties)
        {
            var findResult = await this.webDavHelper.Client.PropertyFind(new DavPath(path), depth, properties);

            return findResult.Success ? findResult.FoundObjects : new List<FoundObject>();
        }
    }
}
