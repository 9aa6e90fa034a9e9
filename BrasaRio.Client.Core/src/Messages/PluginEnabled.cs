/*
 * Message carrying the assembly name of an enabled plugin.
 */
using BrasaRio.Services.Abstracts;
using System.Reflection;

namespace BrasaRio.Client.Core.Messages
{
    public class PluginEnabled : IMessage
    {
        public AssemblyName PluginAssembly { get; set; }
    }
}
