/*
 * Wraps a plugin settings option as a lazily built settings page. The header, the change check and
 * saving are passed straight to the option, while its visual element is fetched only when
 * CreateElement is called. That call runs on the application dispatcher, because WPF elements
 * belong to the UI thread. Assigning Element raises PropertyChanged, so bound views show the new
 * content. IsElementCreated tells callers whether that step has already happened.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Pipeline.HostViews.Display;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace BrasaRio.Client.Plugins
{
    public class ExtensionSettingsModel : ILazySettingsOption
    {
        private FrameworkElement element;
        private readonly ISettingsOption option;
        public ExtensionSettingsModel(ISettingsOption option)
        {
            this.option = option;
        }

        public string Header
        {
            get { return option.Header; }
        }

        public FrameworkElement Element
        {
            get
            {
                return element; 
            }
            set
            {
                element = value;
                OnPropertyChanged();
            }
        }

        public bool IsChanged()
        {
            return option.IsChanged();
        }

        public bool SavePreferences()
        {
            return option.SavePreferences();
        }

        public bool IsElementCreated 
        { 
            get
            {
                return element != null;
            }
        }

        public void CreateElement()
        {
            // Dispatcher.Invoke is synchronous, so a caller on a background thread waits here
            // until the element exists.
            Application.Current.Dispatcher.Invoke(() =>
            {
                return Element = option.Element;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
