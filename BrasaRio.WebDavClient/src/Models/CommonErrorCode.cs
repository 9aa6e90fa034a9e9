namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Single error code; Error is the default value 0.
    /// </summary>
    public enum CommonErrorCode
    {
        Error
    }
}
