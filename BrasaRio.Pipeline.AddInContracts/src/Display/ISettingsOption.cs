#region

using System.AddIn.Contract;

#endregion

namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// Interface for plugins that are interested in using the application's "Settings" submenu.
    /// </summary>
    public interface ISettingsOption : IOption
    {
        /// <summary>
        /// Text displayed in the settings submenu.
        /// </summary>
        string Header { get; }

        /// <summary>
        /// Control displayed on the settings submenu.
        /// </summary>
        INativeHandleContract Element { get; }

        /// <summary>
        /// Checks whether direct changes made to the plugin's "Settings" submenu has been made.
        /// </summary>
        bool IsChanged();

        /// <summary>
        /// Asks the plugin to save its settings to the database.
        /// </summary>
        bool SavePreferences();
    }
}
