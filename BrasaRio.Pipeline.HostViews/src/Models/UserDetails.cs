/*
 * The serializable user record returned by IPluginApi.UserDetails for a login: id, login, real
 * name and email.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Models
{
    [Serializable]
    public class UserDetails
    {
        public string Id { get; set; }
        public string Login { get; set; }
        public string RealName { get; set; }
        public string Email { get; set; }
    }
}
