/*
 * Loads the version history dialog's XAML layout, then sets ResizeMode after loading so the user
 * can resize the window.
 */
using System;
using System.Windows;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    public partial class VersionHistoryView
    {
        public VersionHistoryView()
        {
            InitializeComponent();
            ResizeMode = ResizeMode.CanResize;
        }

        private void VersionHistoryView_OnSourceInitialized(object sender, EventArgs e)
        {
        }
    }
}
