namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Outcome of one server call. ErrorCode stays null unless the call set one.
    /// </summary>
    public class Result<T> where T : struct
    {
        public bool Success { get; set; }
        public T? ErrorCode { get; set; }
    }
}
