using System;

namespace BrasaRio.Pipeline.AddInContracts.Models
{
    /// <summary>
    /// Describes a file or a folder staored in the repository
    /// </summary>
    [Serializable]
    public class ItemDescriptor
    {
        /// <summary>
        /// DMS supports read only via WebDAV protocol and does not tell whether the object is a folder or a file in the HTTP response.
        /// This protocol is dealing with HTTP requests targeting a URI that specifies a file or folder. 
        /// DMS uses special post-fix method (underscore = file) to show that requested object is a file.
        /// Posfix does uses for folder as it is default.
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Set separately from Path, so the two values are not checked against each other here.
        /// </summary>
        public bool IsFolder { get; set; }
    }

    /// <summary>
    /// An item descriptor with a display name, used for views, templates and tab roots.
    /// </summary>
    [Serializable]
    public class NamedDescriptor : ItemDescriptor
    {
        /// <summary>
        /// Name is not checked here, so it may be null or repeat another item's name.
        /// </summary>
        public string Name { get; set; }
    }
}
