using System.Windows;

namespace BrasaRio.Pipeline.AddInViews.Display
{
    /// <summary>
    /// Screen shown among the host settings.
    /// </summary>
    public interface ISettingsOption : IOption
    {
        /// <summary>Header of screen</summary>
        string Header { get; }

        /// <summary>Element to present</summary>
        FrameworkElement Element { get; }

        /// <summary>Are any settings changed?</summary>
        bool IsChanged();

        /// <summary>Save preferences; return true if changes are correct</summary>
        bool SavePreferences();
    }
}
