/*
 * Permissions for one path: a default permission plus per-group overrides.
 */
using System.Collections.Generic;

namespace BrasaRio.Services.Models.Permissions
{
    public class ObjectPermissions
    {
        public string Path { get; set; }
        public DefaultPermission DefaultPermission { get; set; }
        public List<GroupPermission> GroupPermissions { get; set; }
    }
}
