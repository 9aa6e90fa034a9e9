/*
 * Which set of tags a tag selection dialog offers: document, folder or merge tags.
 */
namespace BrasaRio.Pipeline.AddInViews
{
    public enum TagSelectionType
    {
        DocumentTags,
        FolderTags,
        MergeTags
    }
}
