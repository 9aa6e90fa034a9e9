using System.ComponentModel;

namespace BrasaRio.Services.Models.UsersAndGroups
{
    public enum RestrictionType
    {
        [Description("None")]
        None,

        [Description("Low")]
        Low,

        [Description("Medium")]
        Medium,

        [Description("High")]
        High
    }
}
