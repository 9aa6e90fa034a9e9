/*
 * Runs a WebDAV property find on a server path at a given Depth and returns the objects found.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface IPropertiesFinder
    {
        Task<List<FoundObject>> PropertyFind(string path, Depth depth, List<PropertyToFind> properties);
    }
}
