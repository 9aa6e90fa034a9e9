using System.ComponentModel;

namespace BrasaRio.Services.Models.Administration.Email
{
    public enum EncryptionType
    {
        [Description("None")]
        None,

        [Description("Default")]
        Default,

        [Description("SSL")]
        Ssl
    }
}
