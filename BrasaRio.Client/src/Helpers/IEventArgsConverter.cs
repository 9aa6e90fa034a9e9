namespace BrasaRio.Client.Helpers
{
    /// <summary>
    /// Turns an event's arguments into the parameter of the command the event runs.
    /// </summary>
    public interface IEventArgsConverter
    {
        object Convert(object value, object parameter);
    }
}
