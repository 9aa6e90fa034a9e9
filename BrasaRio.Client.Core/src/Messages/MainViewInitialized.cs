using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Core.Messages
{
    /// <summary>
    /// Message indicating that main view is initialized
    /// </summary>
    public class MainViewInitialized : IMessage
    {
    }
}
