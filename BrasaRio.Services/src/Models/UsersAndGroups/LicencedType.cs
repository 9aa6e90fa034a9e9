using System.ComponentModel;

namespace BrasaRio.Services.Models.UsersAndGroups
{
    public enum LicencedType
    {
        [Description("Named User")]
        NamedUser,

        [Description("Floating User")]
        FloatingUser
    }
}
