using System.ComponentModel;

namespace BrasaRio.Services.Models
{
    public enum AuthenticationType
    {
        [Description("Name and Password")]
        Digest,

        [Description("ADFS is Active Directory Federation Services. It is typically only used by larger enterprises. It will show your company login page or will warning if not supported on this server.")]
        ActiveDirectory,

        [Description("One Time Password")]
        MultiFactor,

        [Description("Where Supported: this is a cloud-based single sign-on product which can sync from any number of identity stores typically Active Directory")]
        OKTA
    }
}
