using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum ActionOnFileDoubleClickType
    {
        [Description("Info (Default Checkout) ")]
        InfoDefaultCheckout,

        [Description("Info (Default Download)")]
        InfoDefaultDownload,

        [Description("Ask (Default Checkout)")]
        AskDefaultCheckout,

        [Description("Ask (Default Download)")]
        AskDefaultDownload,

        [Description("Checkout")]
        Checkout,

        [Description("Download")]
        Download,

        [Description("Quick Look")]
        QuickLook,

        [Description("Ignore")]
        Ignore
    }
}
