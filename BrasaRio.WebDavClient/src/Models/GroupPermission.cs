namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// The rights of one group on one path. The group "*" stands for everyone else.
    /// </summary>
    public class GroupPermission
    {
        public string GroupName { get; set; }
        public bool IsAdmin { get; set; }
        public Permissions Permissions { get; set; }
    }
}
