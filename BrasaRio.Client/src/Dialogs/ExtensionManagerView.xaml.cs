/*
 * Loads the extension manager dialog's XAML, then sets ResizeMode after InitializeComponent so the
 * user can resize the window.
 */
using BrasaRio.Client.Core.Annotations;
using System.Windows;

namespace BrasaRio.Client.Dialogs
{
    /// <summary>
    /// Interaction logic for ExtensionManagerView.xaml
    /// </summary>
    [UsedImplicitly]
    public partial class ExtensionManagerView
    {
        public ExtensionManagerView()
        {
            InitializeComponent();
            ResizeMode = ResizeMode.CanResize;
        }
    }
}
