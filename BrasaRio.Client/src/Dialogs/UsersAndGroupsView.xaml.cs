/*
 * Code-behind that builds the view from its XAML and lets the window be resized with a grip; its
 * source-initialized handler does nothing.
 */
using System;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs;

/// <inheritdoc />
[UsedImplicitly]
public partial class UsersAndGroupsView
{
    /// <inheritdoc />
    public UsersAndGroupsView()
    {
        InitializeComponent();
        ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
    }

    private void UsersAndGroupsView_OnSourceInitialized(object sender, EventArgs e)
    {
    }
}
