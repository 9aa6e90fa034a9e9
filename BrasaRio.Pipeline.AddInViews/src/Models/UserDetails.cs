/*
 * Serializable user record: identifier, login, real name and email address.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Models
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
