/*
 * Gives Tags constants the names that list-row code uses. The nested class does not tell where a
 * constant comes from: IsAdminFolder under WebDav is from Tags.BrasaRio, and Name under BrasaRio
 * is from Tags.Dav.
 */
namespace BrasaRio.Services.Constants
{
    /// <summary>
    /// Names (without namespace) of the properties a list row is built from.
    /// </summary>
    internal static class TagNames
    {
        internal static class WebDav
        {
            /// <summary>
            /// Being const, these values are copied into each place that uses them when it is
            /// compiled.
            /// </summary>
            internal const string Permissions = Tags.Dav.CurrentUserPrivilegeSet;
            internal const string IsAdminFolder = Tags.BrasaRio.AdminFolder;
            internal const string VersionNumber = Tags.Dav.VersionName;
        }

        internal static class BrasaRio
        {
            internal const string CheckedOut = Tags.Dav.CheckedOut;
            internal const string Name = Tags.Dav.DisplayName;
            internal const string CheckedOutByUser = Tags.BrasaRio.CheckedOutUser;
            internal const string BackgroundColor = Tags.DmUser.BackgroundColour;
            internal const string ForegroundColor = Tags.DmUser.ForegroundColour;
            internal const string BrasaRioFolderId = Tags.BrasaRio.FolderId;
            internal const string BrasaRioId = Tags.BrasaRio.DocumentId;
        }
    }
}
