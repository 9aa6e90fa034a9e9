/*
 * Which objects a search returns: files, folders or both.
 */
namespace BrasaRio.Pipeline.AddInViews.Models.Search
{
    public enum SearchedObjectType
    {
        Both,
        Files,
        Folders
    }
}
