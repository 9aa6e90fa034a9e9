using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that a user's Inactive value has changed
    /// </summary>
    public class UserInactiveChanged : IMessage
    {
        /// <summary>
        /// Login of user for which value Inactive was changed
        /// </summary>
        public string UserLogin { get; set; }

        /// <summary>
        /// New value of Inactive parameter
        /// </summary>
        public bool InactiveNewValue { get; set; }
    }
}
