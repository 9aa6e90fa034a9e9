/*
 * Shares starts as an empty list, so an unfilled result has no shares rather than null.
 */
using System.Collections.Generic;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    public class ListSharesResult : Result<SharesErrorCode>
    {
        public List<Share> Shares { get; set; } = new List<Share>();
    }
}
