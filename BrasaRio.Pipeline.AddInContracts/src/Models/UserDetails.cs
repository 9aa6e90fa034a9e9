/*
 * Account data that IPluginApi.UserDetails returns for a given login; Id and Login are separate
 * strings.
 */
using System;

namespace BrasaRio.Pipeline.AddInContracts.Models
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
