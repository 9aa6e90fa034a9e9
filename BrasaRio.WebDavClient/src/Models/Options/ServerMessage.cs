namespace BrasaRio.WebDavClient.Models.Options
{
    /// <summary>
    /// ReadonlyMode puts the whole connection in read-only mode.
    /// </summary>
    public class ServerMessage
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public bool ReadonlyMode { get; set; }
        public MessageType Type { get; set; }
    }
}
