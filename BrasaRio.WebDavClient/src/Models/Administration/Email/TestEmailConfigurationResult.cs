namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    /// <summary>
    /// Message is the server's reason when the test mail could not be sent.
    /// </summary>
    public class TestEmailConfigurationResult : Result<TestEmailConfigurationErrorCode>
    {
        public string Message { get; set; }
    }
}
