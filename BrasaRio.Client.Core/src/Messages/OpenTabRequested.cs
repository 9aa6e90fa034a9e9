using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using System;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that tab need to be opened
    /// </summary>
    public class OpenTabRequested : IMessage
    {
        /// <summary>
        /// C-tor
        /// </summary>
        public OpenTabRequested()
        {
            // Tabs load by default. The caller sets false to open a tab without loading it.
            DoLoad = true;
        }

        /// <summary>
        /// Tab guid identifier
        /// </summary>
        public Guid? TabId { get; set; }

        /// <summary>
        /// The path of tab
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// The name of folder - if defined it will superseed the name extracted from path
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Indicated if tab is admin tab
        /// </summary>
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Indicates if Tab will be opned only as readonly
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Indicates if the tab should be loaded
        /// </summary>
        public bool DoLoad { get; set; }

        /// <summary>
        /// Indicates the index of tab in tabs collection
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Rules for requested search
        /// </summary>
        public View SearchView { get; set; }

        /// <summary>
        /// Navigation history to restore in the opened tab.
        /// </summary>
        public NavigationHistory NavigationHistory { get; set; }

        /// <summary>
        /// Nullable, so "no action given" can be told apart from every enum value.
        /// </summary>
        public OpenTabAction? Action { get; set; }

        public string ViewId { get; set; }
    }
}
