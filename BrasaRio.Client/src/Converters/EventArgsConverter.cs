/*
 * Maps a validation error event to true only when an error is added; removals and any other
 * arguments give false.
 */
using System.Windows.Controls;
using BrasaRio.Client.Helpers;

namespace BrasaRio.Client.Converters
{
    public class EventArgsConverter : IEventArgsConverter
    {
        public object Convert(object value, object parameter)
        {
            return value is ValidationErrorEventArgs args && args.Action == ValidationErrorEventAction.Added;
        }
    }
}
