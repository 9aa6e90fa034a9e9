namespace BrasaRio.WebDavClient.Constants
{
    /// <summary>
    /// Names of the server's id properties (namespace BRASARIO:).
    /// </summary>
    public static class WebDav
    {
        public const string DocumentId = "documentid";
        public const string FolderId = "folderid";
    }
}
