/*
 * Callers read the extension entries as plain lists, look up a host view or command by PluginType,
 * or look up an extension by the interface type they ask for.
 */
using System.Collections.Generic;
using System.Reflection;
using BrasaRio.Client.Core.Models;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Extensions;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// The loaded extensions and the toolbar, menu and settings entries built from them.
    /// </summary>
    public interface IPluginManager
    {
        List<ILazySettingsOption> PluginsSettings { get; }
        List<IPluginCommand> PluginsToolbarButtons { get; }
        List<MenuItem> PluginsMainMenuItems { get; }
        List<MenuItem> PluginsContextMenuItems { get; }

        IPluginHostView FindPlugin(PluginType type);

        /// <summary>
        /// The lookup takes only the type argument, which must implement IExtension, and no
        /// PluginType.
        /// </summary>
        T FindPluginExtension<T>() where T : IExtension;

        IPluginCommand FindPluginCommand(PluginType type);

        List<AssemblyName> PluginAssemblies();
    }
}
