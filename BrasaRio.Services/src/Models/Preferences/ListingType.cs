using System.ComponentModel;

namespace BrasaRio.Services.Models.Preferences
{
    public enum ListingType
    {
        [Description("Separated")]
        Separated,

        [Description("Mixed")]
        Mixed
    }
}
