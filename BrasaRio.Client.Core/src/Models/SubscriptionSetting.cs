/*
 * A selectable subscription type paired with its description text.
 */
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Models
{
    public class SubscriptionSetting
    {
        public bool IsSelected { get; set; }

        public SubscriptionType SubscriptionType { get; set; }

        public string Description { get; set; }
    }
}
