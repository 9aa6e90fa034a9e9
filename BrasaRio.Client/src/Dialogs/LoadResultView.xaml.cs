/*
 * Code-behind that only builds the view's content from its XAML markup when constructed.
 */
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs;

/// <inheritdoc />
[UsedImplicitly]
public partial class LoadResultView
{
    /// <inheritdoc />
    public LoadResultView()
    {
        InitializeComponent();
    }
}
