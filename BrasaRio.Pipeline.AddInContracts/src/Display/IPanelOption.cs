#region

using System.AddIn.Contract;

#endregion

namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// Interface for plugins that are interested in using the application's plugin expansion panel.
    /// </summary>
    public interface IPanelOption : IOption
    {
        /// <summary>
        /// Width of the control from the plugin.
        /// </summary>
        double DesiredWidth { get; }

        /// <summary>
        /// Asks plugin for the plugin to which plugin's native panel can be attached.
        /// </summary>
        INativeHandleContract GetPanel();
    }
}
