namespace BrasaRio.Pipeline.AddInContracts.Messages
{
    /// <summary>
    /// Type specifier for the style of the notification displayed to the user.
    /// </summary>
    public enum NotificationType
    {
        /// <summary>
        /// Warning is 0, so it is the default when the value is left unset.
        /// </summary>
        Warning, Error, General
    }
}
