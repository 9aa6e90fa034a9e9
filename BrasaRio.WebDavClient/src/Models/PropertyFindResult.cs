/*
 * FoundObjects has no initializer, so it stays null until something assigns it.
 */
using System.Collections.Generic;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    public class PropertyFindResult : Result<PropertyFindErrorCode>
    {
        public List<FoundObject> FoundObjects { get; set; }
    }
}
