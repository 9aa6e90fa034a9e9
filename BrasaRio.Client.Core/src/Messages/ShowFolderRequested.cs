using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating UI left/top bar folder display 
    /// </summary>
    public class ShowFolderRequested : BaseTabMessage
    {
        /// <summary>
        /// The folder to display
        /// </summary>
        public ObjectDescriptor Folder { get; set; }

        /// <summary>
        /// The value that defines is the folder open as Administration mode. Can be null 
        /// </summary>
        public bool? IsAdmin { get; set; }

        /// <summary>
        /// Identifies if the request should load from history or not
        /// </summary>
        public bool LoadFromHistory { get; set; }

        /// <summary>
        /// Rules for requested search. Filled if search is requested
        /// </summary>
        public View SearchView { get; set; }

        /// <summary>
        /// Nullable, so it can be left unset.
        /// </summary>
        public OpenTabAction? Action { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Id of the view to show for the folder.
        /// </summary>
        public string ViewId { get; set; }
    }
}
