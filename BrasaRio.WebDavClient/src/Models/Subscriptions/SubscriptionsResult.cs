/*
 * A result, typed by SubscriptionsErrorCode, that carries a list of subscriptions.
 */
using System.Collections.Generic;
using BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Models.Subscriptions
{
    public class SubscriptionsResult : Result<SubscriptionsErrorCode>
    {
        public List<Subscription> Subscriptions { get; set; }
    }
}
