#region

using System.AddIn.Contract;

#endregion

namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// Represents a plugin visual element, that can be displayed in the application's main menu.
    /// </summary>
    public interface IMainMenuOption : IOption
    {
        /// <summary>
        /// Name that will appear in the application's main menu item.
        /// </summary>
        string MainMenuText { get; }
    }
}
