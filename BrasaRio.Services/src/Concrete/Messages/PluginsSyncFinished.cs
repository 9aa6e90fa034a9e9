using BrasaRio.Services.Abstracts;

namespace BrasaRio.Services.Concrete.Messages
{
    /// <summary>
    /// Message, that send when a PluginsSyncService.Sync() method is finished..
    /// </summary>
    public class PluginsSyncFinished :IMessage 
    {
    }
}
