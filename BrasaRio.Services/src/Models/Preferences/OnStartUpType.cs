using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum OnStartUpType
    {
        [Description("Show Logo")]
        ShowLogo,

        [Description("Open Last Connection")]
        OpenLastConnection,

        [Description("Open Specific Connection")]
        OpenSpecificConnection
    }
}
