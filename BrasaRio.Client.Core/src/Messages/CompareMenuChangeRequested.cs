using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message containing the compare menu item that was clicked
    /// </summary>
    public class CompareMenuChangeRequested : IMessage
    {
        /// <summary>
        /// The menu item picked from the compare menu.
        /// </summary>
        public Models.MenuItem NewMenuItem { get; set; }
    }
}
