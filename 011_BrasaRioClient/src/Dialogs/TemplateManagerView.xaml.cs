using System;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs;

/// <summary>
/// Interaction logic for TemplateManagerView.xaml
/// </summary>
[UsedImplicitly]
public partial class TemplateManagerView
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TemplateManagerView"/> class.
    /// </summary>
    public TemplateManagerView()
    {
        InitializeComponent();
        // Set after InitializeComponent so a resize grip is always shown, whatever the XAML says.
        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }

    private void TemplateManagerView_OnSourceInitialized(object sender, EventArgs e)
    {
    }
}
