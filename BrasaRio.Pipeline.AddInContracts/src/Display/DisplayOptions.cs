using System;

namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// A Flags enum; a plugin reports several options by OR-ing them together, for example Panel |
    /// Toolbar is 5.
    /// </summary>
    [Flags]
    public enum DisplayOptions : int
    {
        /// <summary>
        /// Zero means the plugin exposes no display elements; testing (value &amp; None) is always
        /// 0.
        /// </summary>
        None = 0,

        /// <summary>
        /// whether this plugin has panel
        /// 1
        /// </summary>
        Panel = 1,

        /// <summary>
        /// whether this plugin has settings
        /// 2
        /// </summary>
        Settings = 2,

        /// <summary>
        /// whether this plugin has toolbar buttons
        /// 4
        /// </summary>
        Toolbar = 4,

        /// <summary>
        /// whether this plugin has options in the main menu
        /// 8
        /// </summary>
        MainMenu = 8,

        /// <summary>
        /// whether this plugin has options in the context menu (in folder tree and in document tree)
        /// 16
        /// </summary>
        ContextMenu = 16
    }
}
