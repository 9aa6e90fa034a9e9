/*
 * Nine left bar collections, implicit 0–8, from Root to Views.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum LeftBarCollection
    {
        Root,
        Favourites,
        RecentDocuments,
        CheckedOut,
        AwaitingAdd,
        Subscriptions,
        Dashboard,
        Shares,
        Views
    }
}
