using System.ComponentModel;
using System.Windows;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// An extension's settings page whose element is built only when first needed.
    /// </summary>
    public interface ILazySettingsOption : INotifyPropertyChanged
    {
        string Header { get; }
        FrameworkElement Element { get; set; }
        bool IsElementCreated { get; }

        bool IsChanged();

        bool SavePreferences();

        void CreateElement();
    }
}
