using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Share is the share as the server stored it.
    /// </summary>
    public class SetShareResult : Result<SharesErrorCode>
    {
        public Share Share { get; set; }
    }
}
