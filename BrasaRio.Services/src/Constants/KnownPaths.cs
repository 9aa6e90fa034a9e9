namespace BrasaRio.Services.Constants
{
    public static class KnownPaths
    {
        public const string Root = "/";

        public const string Contents = "/Contents/";

        public const string Trash = "/Trash/";

        public const string BrasaRioConfig = "/BrasaRioConfig/";

        public const string GlobalViews = "/BrasaRioConfig/Views/";

        public const string Images = "/BrasaRioConfig/Images/";

        public const string MetaTags = "/BrasaRioConfig/MetaTags/";

        public const string Templates = "/BrasaRioConfig/Templates/";

        public const string MasterDocuments = "/BrasaRioConfig/MasterDocuments/";

        public const string MasterDocumentsSnippets = "/BrasaRioConfig/MasterDocuments/Snippets";

        public const string Reports = "/BrasaRioConfig/Reports/";

        public const string ReportsImages = "/BrasaRioConfig/Reports/_Images/";

        public const string Home = "/Home/";
                
        public const string UserHome = "/Home/{0}/";

        public const string UserHomeSnippets = "/Home/{0}/Snippets";

        public const string UserTrash = "/Trash/{0}/";

        public const string UserTrashPrefix = "/Trash/{0}";

        public const string UserSettings = "/Home/{0}/.settings/";

        public const string UserViews = "/Home/{0}/.views/";

        public const string SearchConfiguration = "/BrasaRioConfig/search.cfg";

        public const string Plugins = "/BrasaRioConfig/Client Extensions/Windows/";

        public const string FavouritesDocument = UserSettings + KnownDocuments.Favorites;

        public const string RecentsDocument = UserSettings +  KnownDocuments.RecentDocuments;
    }
}
