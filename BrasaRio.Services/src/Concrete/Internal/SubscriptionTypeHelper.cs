/*
 * Maps a found object's email-notification property to a SubscriptionType, returning None when the
 * property is missing, empty or not an integer.
 */
using BrasaRio.Services.Models;
using System.Linq;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete.Internal
{
    public class SubscriptionTypeHelper
    {
        internal static SubscriptionType GetSubscriptionType(FoundObject foundObject)
        {
            string subscriptionValue = SubscriptionPropertyValue(foundObject);
            if (string.IsNullOrEmpty(subscriptionValue) || !int.TryParse(subscriptionValue, out int subscriptionTypeNumber))
                return SubscriptionType.None;

            // Any parsed integer is cast directly, so a number with no matching enum member still
            // comes back as that raw value.
            return (SubscriptionType)subscriptionTypeNumber;
        }

        private static string SubscriptionPropertyValue(FoundObject foundObject)
        {
            PropertyFound foundProperty = foundObject.FoundProperties.FirstOrDefault(p => p.Id == "BRASARIO:EmailNotification");
            return foundProperty?.Value?.ToString();
        }
    }
}
