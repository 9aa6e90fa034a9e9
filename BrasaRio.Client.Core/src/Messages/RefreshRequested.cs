using BrasaRio.Services.Models;
using System.Collections.Generic;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating a refresh request
    /// </summary>
    public class RefreshRequested : BaseTabMessage
    {
        /// <summary>
        /// Optinal path to set
        /// </summary>
        public string NewPath { get; set; }

        /// <summary>
        /// Only changed objects should be refreshed (will be uased with TreeStateChanged message)
        /// </summary>
        public List<ObjectDescriptor> ChangedObjects { get; set; }

        /// <summary>
        /// Selected items that should be kept selected
        /// </summary>
        public List<ObjectDescriptor> SelectedItems { get; set; }

        /// <summary>
        /// Both panels by default. The administration helper narrows this to the list view only.
        /// </summary>
        public RefreshPanels RefreshTarget { get; set; } = RefreshPanels.Both;
    }
}
