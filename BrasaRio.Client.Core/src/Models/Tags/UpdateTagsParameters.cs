using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Tags;
using System;
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// The parameters for update tags dialog initialization
    /// </summary>
    public class UpdateTagsParameters
    {
        /// <summary>
        /// Specifies wheather is changing tags cause save or remove
        /// </summary>
        public UpdateTagsActionType UpdateTagsAction { get; set; }

        /// <summary>
        /// Documents that will update tags
        /// </summary>
        public List<ObjectDescriptor> Documents { get; set; }

        /// <summary>
        /// All objects in folder. Not only documents. used in rename to ensure no duplicates will be occured.
        /// </summary>
        public List<ObjectDescriptor> AllDocuments { get; set; }

        /// <summary>
        /// Action performed when window closed successfully. first argument specifies user tag changes and second one specifies apply to all
        /// </summary>
        public Action<ActionUpdateTags, bool> OnUpdate { get; set; }

        /// <summary>
        /// Indicates if cancel button is hidden
        /// </summary>
        public bool HideCancelButton { get; set; }

        /// <summary>
        /// Action performed when window is canceled
        /// </summary>
        public Action OnCancel { get; set; }

        /// <summary>
        /// Tags values that will be shown(colored) as added Tags
        /// </summary>
        public List<TagValue> TagValues { get; set; }

        /// <summary>
        /// Indicates if this is document tags new add (pin)
        /// </summary>
        public bool IsNewAdd { get; set; }

        /// <summary>
        /// Indicates if apply to all check box will be displayed
        /// </summary>
        public bool DisplayApplyToAll { get; set; }

        /// <summary>
        /// Number of documents to apply.
        /// </summary>
        public int ApplyToFilesNumber { get; set; }

        /// <summary>
        /// Merge Tags to apply to files in a folder - copy/move
        /// </summary>
        public MasterMergeTags MergeTagsToSet { get; set; }

        /// <summary>
        /// Folders with their inherited tags dictionary
        /// </summary>
        public Dictionary<ObjectDescriptor, List<TagValue>> FoldersTagsValues { get; set; }

        /// <summary>
        /// Tags of folder documents
        /// </summary>
        public List<ObjectTag> FolderDocumentTags { get; set; }

        /// <summary>
        /// Documents and list of tags that were in server
        /// </summary>
        public Dictionary<ObjectDescriptor, List<TagValue>> DocumentsTagValues { get; set; }
    }
}
