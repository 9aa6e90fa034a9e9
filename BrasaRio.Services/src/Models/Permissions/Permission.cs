namespace BrasaRio.Services.Models.Permissions
{
    public enum Permission
    {
        NoAccess = 0,

        ReadOnly = 1,

        ReadWrite = 2,

        ReadWriteDelete = 3,

        Admin = 4,

        Default = 5
    }
}
