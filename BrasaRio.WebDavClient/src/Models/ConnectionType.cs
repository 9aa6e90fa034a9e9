namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Connection authentication types; Digest is 0, so it is the default value.
    /// </summary>
    public enum ConnectionType
    {
        Digest,
        Adfs
    }
}
