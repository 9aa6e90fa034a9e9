namespace BrasaRio.Services.Abstracts
{
    /// <summary>
    /// Marks a message that goes through IMessageHub.
    /// </summary>
    public interface IMessage
    {
    }
}
