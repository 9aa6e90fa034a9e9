/*
 * GroupPermissions starts empty, so a failed ParsePermissionsToResult leaves an empty list, not
 * null.
 */
using System.Collections.Generic;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    public class GetPermissionsResult : Result<PermissionsErrorCode>
    {
        public List<GroupPermission> GroupPermissions { get; set; } = new List<GroupPermission>();
    }
}
