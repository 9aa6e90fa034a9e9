/*
 * Passed to IPluginApi.SelectTags together with the list of currently selected tag IDs.
 */
namespace BrasaRio.Pipeline.AddInContracts
{
    public enum TagSelectionType
    {
        DocumentTags,

        FolderTags,

        MergeTags
    }
}
