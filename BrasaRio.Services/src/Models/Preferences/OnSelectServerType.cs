using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum OnSelectServerType
    {
        [Description("Connect")]
        Connect,

        [Description("Edit")]
        Edit
    }
}
