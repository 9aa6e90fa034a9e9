using System.ComponentModel;

namespace BrasaRio.Services.Models.UsersAndGroups
{
    public enum AuthenticationType
    {
        [Description("Name and Password")]
        NameAndPasswordOnly
    }
}
