using System.AddIn.Pipeline;
using System.Windows.Controls;
using BrasaRio.Pipeline.AddInViews.Display;
using BrasaRio.Pipeline.AddInViews.Extensions;
using BrasaRio.Pipeline.AddInViews.Messages;
using BrasaRio.Pipeline.AddInViews.Models;
using BrasaRio.Pipeline.AddInViews.Models.Search;
using BrasaRio.Pipeline.AddInViews.Operation;
using BrasaRio.Pipeline.AddInViews.PluginResults;

namespace BrasaRio.Pipeline.AddInViews
{
    /// <summary>
    /// Marks this interface as the add-in side view for System.AddIn discovery.
    /// </summary>
    [AddInBase()]
    public interface IPluginView
    {
        /// <summary>Name of the plugin</summary>
        string Name { get; }

        /// <summary>Types of plugin: UI, Background, File Analyze, etc.</summary>
        PluginType Type { get; }

        /// <summary>
        /// Gives the plugin the host API; the interface sets no order between this and the other
        /// members.
        /// </summary>
        void Initialize(IPluginApi api);

        /// <summary>Show button on the toolbar, or panel on the left, or menu entries</summary>
        DisplayOptions DisplayOptions { get; }

        /// <summary>Provide display option object (for required type of display) when requested for the given plugin</summary>
        /// <returns>Object containing all information about display option</returns>
        IOption FindDisplayOption(DisplayOptions option);

        /// <summary>
        /// Check if plugin can run with given context and needs UI to be displayed
        /// </summary>
        /// <param name="args">Parameters passed to plugin by BrasaRio</param>
        bool CanRun(object[] args = null);

        /// <summary>
        /// Execute plugin procedure of UI type
        /// </summary>
        /// <param name="args">Parameters passed to plugin by BrasaRio</param>
        PluginResult Run(object[] args = null);

        /// <summary>
        /// Returns plugin extension if plugin supports type extension
        /// </summary>
        IExtension Extension { get; }
    }
}
