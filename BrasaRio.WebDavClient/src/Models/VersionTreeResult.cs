using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// One found object per version.
    /// </summary>
    public class VersionTreeResult : Result<CommonErrorCode>
    {
        public List<FoundObject> FoundObjects { get; set; }
    }
}
