/*
 * A result, typed by UsersAndGroupsErrorCode, that carries the users and the groups as two
 * separate lists.
 */
using System.Collections.Generic;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models
{
    public class UsersAndGroupsResult : Result<UsersAndGroupsErrorCode>
    {
        public List<User> Users { get; set; }
        public List<Group> Groups { get; set; }
    }
}
