using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// One response of a multistatus: its decoded path and the properties the server found and
    /// did not find.
    /// </summary>
    public class FoundObject
    {
        public DavPath Path { get; set; }
        public FoundObjectType Type { get; set; }
        public List<PropertyFound> FoundProperties { get; set; }
        public List<PropertyToFind> MissedProperties { get; set; }
    }
}
