using BrasaRio.Services.Abstracts;

namespace BrasaRio.Services.Concrete.Messages
{
    /// <summary>
    /// Message, that send when recent documents list have been changed.
    /// </summary>
    public class RecentDocumentsChanged : IMessage
    {
    }
}
