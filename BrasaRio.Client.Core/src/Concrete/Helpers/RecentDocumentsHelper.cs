/*
 * Wires message hub subscriptions at construction. Favourite and recent document changes each
 * request a refresh of the matching left bar collection, and add requests are forwarded to the
 * recent documents service.
 */
using System;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Messages;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
  public class RecentDocumentsHelper
  {
    public RecentDocumentsHelper(IRecentDocumentsService recentDocumentsService, IMessageHub messageHub)
    {
      messageHub.Messages<FavoritesChanged>().Subscribe(_ => { messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.Favourites }); });
      messageHub.Messages<RecentDocumentsChanged>().Subscribe(_ => { messageHub.Publish(new LeftBarUpdateRequest { Collection = LeftBarCollection.RecentDocuments }); });
      messageHub.Messages<AddRecentDocumentsRequest>().Subscribe(message =>
      {
        // Runs on the thread pool without being awaited, so the handler returns at once.
        Task.Run(async () => await recentDocumentsService.Add(message.DocumentsToAdd, null));
      });
    }
  }
}
