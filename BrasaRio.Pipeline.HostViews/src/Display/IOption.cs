/*
 * Each non-None DisplayOptions flag has one option interface, and each interface extends IOption
 * with the data that surface needs. IPluginHostView.FindDisplayOption returns the IOption for a
 * given flag.
 */
using System.Windows;

namespace BrasaRio.Pipeline.HostViews.Display
{
    public interface IPanelOption : IOption
    {
        double DesiredWidth { get; }
        FrameworkElement GetPanel();
    }

    public interface ISettingsOption : IOption
    {
        string Header { get; }

        FrameworkElement Element { get; }

        /// <summary>
        /// IsChanged and SavePreferences each return a bool, so settings pages report their own
        /// state.
        /// </summary>
        bool IsChanged();

        bool SavePreferences();
    }

    public interface IToolbarOption : IOption
    {
        string Id { get; }
        string ButtonText { get; }
        string IconPath { get; }
        string Tooltip { get; }

    }

    public interface IMainMenuOption : IOption
    {
        string MainMenuText { get; }

    }

    public interface IContextMenuOption : IOption
    {
        string ContextMenuText { get; }

    }
}
