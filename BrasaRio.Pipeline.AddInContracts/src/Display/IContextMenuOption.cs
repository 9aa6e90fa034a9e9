#region

using System.AddIn.Contract;

#endregion

namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// Interface for plugins that are interested in using the application's context menu.
    /// </summary>
    public interface IContextMenuOption : IOption
    {
        /// <summary>
        /// Displayable text
        /// </summary>
        string ContextMenuText { get; }
    }
}
