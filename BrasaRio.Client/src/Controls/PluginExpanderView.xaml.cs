/*
 * The view only loads its markup. Its view model drives a side panel. Open sets the width, shows
 * the loading overlay and expands the panel. ShowPanel then swaps the overlay for the content, but
 * only while the panel is still expanded. Close clears the content and collapses the panel. Each
 * real change of IsExpanded is announced through the message hub.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace BrasaRio.Client.Controls
{
    /// <summary>
    /// Interaction logic for PluginExpanderView.xaml
    /// </summary>
    public partial class PluginExpanderView : UserControl
    {
        private const double AnimationTime = 400;
        private PluginExpanderViewModel model;
        private Storyboard openStoryboard = null;
        private Storyboard closeStoryboard = null;

        public PluginExpanderView()
        {
            this.InitializeComponent();
        }
    }

    public class PluginExpanderViewModel : Core.Concrete.Base.BaseViewModel
    {
        private readonly Services.Abstracts.IMessageHub messageHub;
        private FrameworkElement pluginExpanderContent;
        private bool isExpanded;
        private double contentWidth;

        /// <summary>
        /// The block screen shows the localized loading text while IsBusy is true; the
        /// CloseExpander command just calls Close.
        /// </summary>
        public PluginExpanderViewModel(Services.Abstracts.IMessageHub messageHub,
            Core.Abstracts.ICommandProvider commandProvider,
            Core.Concrete.Components.Tab.BlockScreenViewModel blockScreenViewModel)
        {
            this.messageHub = messageHub;
            this.ContentBlockScreenModel = blockScreenViewModel;
            this.ContentBlockScreenModel.LabelText =
                Localizations.Properties.Core.CoreTerms.Common_Message_Loading;

            this.CloseExpander = commandProvider.CreateRelayCommand(_ =>
            {
                Close();
            });
        }

        /// <summary>
        /// Gets or sets the content
        /// </summary>
        public FrameworkElement PluginExpanderContent
        {
            get => this.pluginExpanderContent;
            set
            {
                this.pluginExpanderContent = value;
                OnNotifyPropertyChanged(nameof(PluginExpanderContent));
            }
        }

        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Repeated sets to the same value publish nothing and raise no notification.
                if (value != isExpanded)
                {
                    isExpanded = value;

                    this.messageHub.Publish(new Client.Core.Messages.PluginExpanderChanged()
                    {
                        IsOpened = value
                    });
                    OnNotifyPropertyChanged(nameof(IsExpanded));
                }
            }
        }

        public double ContentWidth
        {
            get => contentWidth;
            set
            {
                contentWidth = value;
                OnNotifyPropertyChanged(nameof(ContentWidth));
            }
        }

        public Core.Concrete.Components.Tab.BlockScreenViewModel ContentBlockScreenModel { get; }

        public System.Windows.Input.ICommand CloseExpander
        {
            get;
        }

        public void Open(double width)
        {
            this.ContentWidth = width;
            // The overlay is made busy before expanding, so the panel opens already showing the
            // loading state.
            this.ContentBlockScreenModel.IsBusy = true;
            this.IsExpanded = true;
        }

        public void ShowPanel(System.Windows.FrameworkElement content)
        {
            // Content that arrives after Close is dropped, and the overlay is left as it is.
            if (this.IsExpanded)
            {
                this.ContentBlockScreenModel.IsBusy = false;
                this.PluginExpanderContent = content;
            }
        }

        public void Close()
        {
            // The content is cleared before collapsing, so a later Open starts with the loading
            // overlay rather than the old content.
            this.PluginExpanderContent = null;
            this.IsExpanded = false;
            this.ContentBlockScreenModel.IsBusy = false;
        }
    }
}
