namespace BrasaRio.Services.Models.Permissions
{
    public enum DefaultPermission
    {
        NoAccess = 0,

        ReadOnly = 1,

        ReadWrite = 2,

        ReadWriteDelete = 3,

        InheritedFromParent = 4
    }
}
