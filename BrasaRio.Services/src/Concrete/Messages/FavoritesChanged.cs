using BrasaRio.Services.Abstracts;

namespace BrasaRio.Services.Concrete.Messages
{
    /// <summary>
    /// Message, that send when favorites list have been changed.
    /// </summary>
    public class FavoritesChanged :IMessage
    {
    }
}
