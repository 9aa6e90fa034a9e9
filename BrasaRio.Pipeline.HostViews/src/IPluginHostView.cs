/*
 * This is the contract each plugin implements. Initialize hands the plugin the IPluginApi it later
 * calls. DisplayOptions and FindDisplayOption choose the UI surfaces, CanRun and Run execute with
 * optional arguments, Extension exposes compare or merge behaviour, and Unload ends the plugin.
 */
using BrasaRio.Pipeline.HostViews.Display;
using BrasaRio.Pipeline.HostViews.Extensions;
using BrasaRio.Pipeline.HostViews.PluginResults;

namespace BrasaRio.Pipeline.HostViews
{
    public interface IPluginHostView
    {
        string Name { get; }
        PluginType Type { get; }

        void Initialize(IPluginApi api);

        DisplayOptions DisplayOptions { get; }
        IOption FindDisplayOption(DisplayOptions option);

        bool CanRun(object[] args = null);

        PluginResult Run(object[] args = null);

        IExtension Extension { get; }

        void Unload();
    }

    public enum PluginType
    {
        UI,
        Background,
        Compare,
        CustomFooter,
        UnpackEmail,
        MergeTags
    }
}
