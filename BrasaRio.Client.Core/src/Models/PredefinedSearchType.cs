/*
 * Five predefined search kinds with implicit values 0 to 4.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum PredefinedSearchType
    {
        DocumentMatch,
        FolderMatch,
        NameMatch,
        ContentInclude,
        NameOrContentInclude
    }
}
