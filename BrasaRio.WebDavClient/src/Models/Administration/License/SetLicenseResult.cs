namespace BrasaRio.WebDavClient.Models.Administration.License
{
    /// <summary>
    /// Message is the server's reason for refusing the licence.
    /// </summary>
    public class SetLicenseResult : Result<SetLicenseErrorCode>
    {
        public string Message { get; set; }
    }
}
