using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that plugin expander is changed
    /// </summary>
    public class PluginExpanderChanged : IMessage
    {
        /// <summary>
        /// Indicates whether it is opened
        /// </summary>
        public bool IsOpened { get; set; }
    }
}
