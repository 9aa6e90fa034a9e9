/*
 * Left bar events with implicit values 0–11; several come as request and completion pairs, such as
 * LoadShares with SharesLoaded.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum LeftBarAction
    {
        SubscriptionsLoaded,
        CheckedOutLoaded,
        RecentDocumentsLoaded,
        FavouritesLoaded,
        RootFoldersLoaded,
        AwaitingAddDocumentsLoaded,
        BrasaRioTabActivate,
        ViewsTabActivate,
        LoadShares,
        SharesLoaded,
        LoadViews,
        ViewsLoaded
    }
}
