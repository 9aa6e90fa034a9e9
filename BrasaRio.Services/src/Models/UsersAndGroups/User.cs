namespace BrasaRio.Services.Models.UsersAndGroups
{
    using System.Collections.Generic;

    /// <summary>
    /// User model
    /// </summary>
    public class User
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the login.
        /// </summary>
        public string Login { get; set; }

        /// <summary>
        /// Gets or sets the real name.
        /// </summary>
        public string RealName { get; set; }

        /// <summary>
        /// Gets or sets authentication type.
        /// </summary>
        public AuthenticationType Authentication { get; set; }

        /// <summary>
        /// Gets or sets user password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the email of user.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether TOTP is enabled.
        /// </summary>
        public bool TotpEnabled { get; set; }

        /// <summary>
        /// Gets or sets the Base32 TOTP secret.
        /// </summary>
        public string TotpSecret { get; set; }

        /// <summary>
        /// Gets or sets the level type: user or power user.
        /// </summary>
        public LicencedType Licenced { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user is allowed ti share documents in system.
        /// </summary>
        public bool IsAllowSharing { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user is restricted to admin only.
        /// </summary>
        public string Restrictions { get; set; }

        /// <summary>
        /// Gets or sets whether user is able ti configure application (user level) or just use application.
        /// </summary>
        public LevelType Level { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether user is active or no.
        /// </summary>
        public bool IsInactive { get; set; }

        /// <summary>
        /// Gets or sets the list of groups user belongs to.
        /// </summary>
        public List<string> ListGroups { get; set; }
    }
}
