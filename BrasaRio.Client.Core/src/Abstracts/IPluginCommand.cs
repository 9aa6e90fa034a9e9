using System;
using System.Reflection;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// A toolbar or menu command that runs an extension with the arguments given.
    /// </summary>
    public interface IPluginCommand : IBaseToolbarCommand, IRelayCommand, IDisposable
    {
        AssemblyName PluginAssembly { get; }

        bool CanExecutePlugin(params object[] args);

        PluginResult ExecutePlugin(params object[] args);
    }
}
