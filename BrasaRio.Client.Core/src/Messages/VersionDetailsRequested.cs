using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Services.Models;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating version details have been requested
    /// </summary>
    public class VersionDetailsRequested : IMessage
    {
        /// <summary>
        /// The version selected in the listview/detailsPanel
        /// </summary>
        public ObjectDescriptor SelectedVersion { get; set; }

        /// <summary>
        /// The Panel that contained the version selected top show details
        /// </summary>
        public DetailsPanelViewModel Panel { get; internal set; }
    }
}
