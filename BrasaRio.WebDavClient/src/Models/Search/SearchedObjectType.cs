/*
 * What a search covers. Both is 0, so an unset value reads as Both.
 */
namespace BrasaRio.WebDavClient.Models.Search
{
    public enum SearchedObjectType
    {
        Both,
        Files,
        Folders
    }
}
