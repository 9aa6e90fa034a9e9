namespace BrasaRio.Services.Models.UsersAndGroups
{
    using System.Collections.Generic;
    using BrasaRio.WebDavClient.Models.Administration.Users;

    /// <summary>
    /// User group model.
    /// </summary>
    public class Group
    {
        /// <summary>
        /// Gets or sets the identifier of group.
        /// </summary>
        public string Id { get; set; }
        
        /// <summary>
        /// Gets or sets the name of group.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether returned group could be updated.
        /// </summary>
        public bool IsProtected { get; set; }

        /// <summary>
        /// Gets a value indicating whether group is administrative
        /// </summary>
        public bool IsAdministrative { get; set; }

        /// <summary>
        /// Gets or sets the list of users in group.
        /// </summary>
        public List<BrasaRio.WebDavClient.Models.Administration.Users.User> Users { get; set; }
    }
}
