namespace BrasaRio.Services.Constants
{
    public static class DynamicParameters
    {
        public const string SelectedFolder = "@{selectedfolder}";

        public const string SelectedDocument = "@{selecteddocument}";

        public const string User = "@{user}";

        public const string CurrentUser = "@{currentuser}";

        public const string AnyUser = "@{anyuser}";

        public const string AnyUserValue = "<Any User>";

        internal const string AnyTagValue = "<Any>";

        internal const string UserNameType = "DAV:/username";

        internal const string AnyUserNameType = "DAV:/anyusername";

        internal const string AnyTagType = "DAV:/anyusertag";
    }
}
