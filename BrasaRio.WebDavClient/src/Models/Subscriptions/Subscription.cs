namespace BrasaRio.WebDavClient.Models.Subscriptions
{
    /// <summary>
    /// A path the user gets e-mail about, and for which events.
    /// </summary>
    public class Subscription
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public SubscriptionType SubscriptionType { get; set; }
    }
}
