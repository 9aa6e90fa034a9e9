using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Object that indicated that object is changed in folder updtate tags
    /// </summary>
    public class ObjectToRename
    {
        /// <summary>
        /// The object descriptor
        /// </summary>
        public ObjectDescriptor Descriptor { get; set; }

        /// <summary>
        /// New name of descriptor
        /// </summary>
        public string NewName { get; set; }

        /// <summary>
        /// Old name of descriptor
        /// </summary>
        public string OldName { get; set; }
    }
}
