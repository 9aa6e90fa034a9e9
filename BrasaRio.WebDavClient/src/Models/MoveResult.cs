/*
 * Adds an ErrorMessage string to a move outcome with common codes.
 */
namespace BrasaRio.WebDavClient.Models
{
    public class MoveResult : Result<CommonErrorCode>
    {
        public string ErrorMessage { get; set; }
    }
}
