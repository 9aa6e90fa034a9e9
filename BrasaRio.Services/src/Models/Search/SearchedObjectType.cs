namespace BrasaRio.Services.Models.Search
{
    public enum SearchedObjectType
    {
        Both,

        Files,

        Folders
    }
}
