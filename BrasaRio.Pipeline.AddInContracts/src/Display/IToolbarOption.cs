namespace BrasaRio.Pipeline.AddInContracts.Display
{
    /// <summary>
    /// Interface for plugins that are interested in using the application's toolbar.
    /// </summary>
    public interface IToolbarOption : IOption
    {
        /// <summary>
        /// Toolbar element unique id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// Text appearing on the toolbar button.
        /// </summary>
        string ButtonText { get; }

        /// <summary>
        /// File path to the icon displayed on the toolbar. The icon is best displayed if it has someting like 24x24 pixel size with transparent background..
        /// </summary>
        string IconPath { get; }

        /// <summary>
        /// This text is displayed when hovering with the mouse control over the toolbar element.
        /// </summary>
        string Tooltip { get; }
    }
}
