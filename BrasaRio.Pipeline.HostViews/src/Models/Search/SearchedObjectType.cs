/*
 * Restricts a search to files, to folders, or to both kinds of item.
 */
namespace BrasaRio.Pipeline.HostViews.Models.Search
{
    public enum SearchedObjectType
    {
        Both,
        Files,
        Folders
    }
}
