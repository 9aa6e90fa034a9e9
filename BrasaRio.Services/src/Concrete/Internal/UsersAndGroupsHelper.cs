/*
 * Supplies all users and all groups from one cached snapshot. The first request fetches both lists
 * from the WebDAV client in a single call and stores them under a fixed cache key. Later calls
 * reuse that entry until the cache no longer returns it.
 */
using BrasaRio.Services.Abstracts;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Models;
using User = BrasaRio.WebDavClient.Models.Administration.Users.User;

namespace BrasaRio.Services.Concrete.Internal
{
    internal class UsersAndGroupsCache
    {
        internal IEnumerable<User> Users { get; set; }
        internal IEnumerable<Group> Groups { get; set; }
    }

    public class UsersAndGroupsHelper
    {
        /// <summary>
        /// Any code that reads or evicts this cache entry must use this same key.
        /// </summary>
        internal const string UsersAndGroupsCacheKey = "UsersAndGroupsCache";
        private readonly WebDavHelper webDavHelper;
        private readonly ICacheHelper cacheHelper;

        public UsersAndGroupsHelper(WebDavHelper webDavHelper, ICacheHelper cacheHelper)
        {
            this.webDavHelper = webDavHelper;
            this.cacheHelper = cacheHelper;
        }

        internal async Task<IEnumerable<User>> AllUsers()
        {
            var usersAndGroups = await GetCache();
            return usersAndGroups.Users;
        }

        internal async Task<IEnumerable<Group>> AllGroups()
        {
            var usersAndGroups = await GetCache();
            return usersAndGroups.Groups;
        }

        private async Task<UsersAndGroupsCache> GetCache()
        {
            var retVal = cacheHelper.Get<UsersAndGroupsCache>(UsersAndGroupsCacheKey);
            if (retVal == null)
            {
                var usersAndGroups = await webDavHelper.Client.UsersAndGroups();
                // Only the two lists are copied into the internal cache type, so both accessors
                // read from the same fetched result.
                retVal = new UsersAndGroupsCache { Users = usersAndGroups.Users, Groups = usersAndGroups.Groups };
                cacheHelper.Put(UsersAndGroupsCacheKey, retVal);
            }

            return retVal;
        }

        internal void ClearCache()
        {
        }
    }
}
