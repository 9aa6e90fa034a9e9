/*
 * Lists subscribed objects, loads the subscription type for one object, and saves a batch of
 * subscriptions.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using BrasaRio.Services.Models;

namespace BrasaRio.Services.Abstracts
{
    public interface ISubscriptionsService
    {
        Task<List<NamedObjectDescriptor>> List();

        Task<SubscriptionType> Load(ObjectDescriptor objectDescriptor);

        Task Save(List<Subscription> subscriptions);
    }
}
