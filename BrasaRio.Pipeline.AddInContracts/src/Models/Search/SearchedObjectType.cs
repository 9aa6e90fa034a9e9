/*
 * Whether a search covers files, folders or both; Both is the enum's default value, 0.
 */
namespace BrasaRio.Pipeline.AddInContracts.Models.Search
{
    public enum SearchedObjectType
    {
        Both,

        Files,

        Folders
    }
}
