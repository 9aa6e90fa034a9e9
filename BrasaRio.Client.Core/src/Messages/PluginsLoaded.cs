using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that all plugins are loaded
    /// </summary>
    public class PluginsLoaded : IMessage
    {
        /// <summary>
        /// Indicates if plugins are loaded
        /// </summary>
        public bool IsLoaded { get; }

        /// <param name="isLoaded">Indicates if plugins are loaded</param>
        public PluginsLoaded(bool isLoaded)
        {
            // Read-only after construction, so handlers can't change the flag.
            IsLoaded = isLoaded;
        }
    }
}
