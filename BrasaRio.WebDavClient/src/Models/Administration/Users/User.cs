using System.Collections.Generic;

namespace BrasaRio.WebDavClient.Models.Administration.Users
{
    /// <summary>
    /// An account as the server lists it, with the names of its groups.
    /// </summary>
    public class User : UserInformation
    {
        public List<string> Groups { get; set; } = new List<string>();
    }
}
