/*
 * Pairs the SMTP settings with the success flag and error code.
 */
namespace BrasaRio.WebDavClient.Models.Administration.Email
{
    public class GetEmailConfigurationResult : Result<GetEmailConfigurationErrorCode>
    {
        public EmailConfiguration Configuration { get; set; }
    }
}
