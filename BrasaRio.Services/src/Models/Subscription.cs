/*
 * Links one object descriptor to the kind of subscription held on it.
 */
namespace BrasaRio.Services.Models
{
    public class Subscription
    {
        #region public properties

        public ObjectDescriptor ObjectDescriptor { get; set; }

        public SubscriptionType SubscriptionType { get; set; }
        #endregion
    }
}
