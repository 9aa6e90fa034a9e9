namespace BrasaRio.Services.Constants
{
    public static class KnownDocuments
    {
        public const string RecentDocuments = "recents.xml";

        public const string Favorites = "favourites.xml";
    }
}
