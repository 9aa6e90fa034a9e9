/*
 * Adds a Message string to the outcome of a delete.
 */
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    public class DeleteResult : Result<DeleteErrorCode>
    {
        public string Message { get; set; }
    }
}
