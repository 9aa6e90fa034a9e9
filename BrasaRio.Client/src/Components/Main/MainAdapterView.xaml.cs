/*
 * Code-behind for a WPF view that builds its markup-defined layout on construction; its load
 * handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace BrasaRio.Client.Components.Main;

/// <summary>
///     Interaction logic for MainAdapterView.xaml
/// </summary>
public partial class MainAdapterView {
    public MainAdapterView() {
        // Must run first so elements declared in the XAML exist.
        InitializeComponent();
    }

    private void ShadowView_Loaded(object sender, RoutedEventArgs e) {
    }
}
