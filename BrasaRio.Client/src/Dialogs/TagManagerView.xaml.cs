/*
 * Code-behind that builds the view from its XAML and lets the window be resized with a grip.
 */
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs;

/// <inheritdoc />
[UsedImplicitly]
public partial class TagManagerView
{
    /// <inheritdoc />
    public TagManagerView()
    {
        InitializeComponent();

        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }
}
