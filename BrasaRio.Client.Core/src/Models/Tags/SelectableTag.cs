using BrasaRio.Services.Models.Administration.Tags;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Selectable tag in available tags dialog
    /// </summary>
    public class SelectableTag : TagDescriptor
    {
        /// <summary>
        /// Indicates if the tag is selected
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Indicates if the tag is group
        /// </summary>
        public bool IsGroup { get; set; }

        /// <summary>
        /// Group children
        /// </summary>
        public List<SelectableTag> Children { get; set; }

        /// <summary>
        /// Indicates if the tag is not required
        /// </summary>
        public bool NotRequired { get; set; }

        /// <summary>
        /// Tag ToolTip
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// C-tor
        /// </summary>
        public SelectableTag()
        {
            // Starts as an empty list rather than null, so callers can add group children without
            // checking for null first.
            Children = new List<SelectableTag>();
        }
    }
}
