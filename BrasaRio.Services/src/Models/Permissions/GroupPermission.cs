/*
 * Permissions granted to one named group, plus an admin flag.
 */
namespace BrasaRio.Services.Models.Permissions
{
    public class GroupPermission
    {
        public string Name { get; set; }
        public bool IsAdmin { get; set; }
        public Permission Permissions { get; set; }
    }
}
