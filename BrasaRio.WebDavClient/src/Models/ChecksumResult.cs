namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Checksum is the MD5 of the uploaded body, as lower-case hex.
    /// </summary>
    public class ChecksumResult<T> : Result<T> where T : struct
    {
        public string Checksum { get; set; }
    }
}
