using System;

namespace BrasaRio.Client.Dialogs;

/// <summary>
/// Interaction logic for ReportView.xaml
/// </summary>
public partial class ReportView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ReportView"/> class.
    /// </summary>
    public ReportView()
    {
        InitializeComponent();
        // Set after InitializeComponent so it overrides whatever the XAML declares.
        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }

    private void ReportView_OnSourceInitialized(object sender, EventArgs e)
    {
    }
}
