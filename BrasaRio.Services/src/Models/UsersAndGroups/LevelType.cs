using System.ComponentModel;

namespace BrasaRio.Services.Models.UsersAndGroups
{
    public enum LevelType
    {
        [Description("Full")]
        Full,

        [Description("Web User")]
        WebUser
    }
}
