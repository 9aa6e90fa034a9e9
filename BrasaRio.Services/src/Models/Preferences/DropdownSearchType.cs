using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum DropdownSearchType
    {
        [Description("None")]
        None,

        [Description("Defalut")]
        Defalut,

        [Description("Sticky")]
        Sticky
    }
}
