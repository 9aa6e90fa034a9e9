/*
 * Carries the server licence alongside the success flag and error code.
 */
namespace BrasaRio.WebDavClient.Models.Administration.License
{
    public class GetLicenseResult : Result<GetLicenseErrorCode>
    {
        public License License { get; set; }
    }
}
