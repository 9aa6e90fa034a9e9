/*
 * Turns the error kind held in the view's Tag into an icon colour, a short message and a full
 * message. The switch runs on each update of the bound value, and each known kind replaces all
 * three outputs.
 */
using System.Windows.Data;
using System.Windows.Media;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Core.Concrete.Components.NonRenderableViewer;
using BrasaRio.Localizations.Properties.Client;
using MainResources = BrasaRio.Localizations.Properties.Client.ClientTerms;


namespace BrasaRio.Client.Components.NonRenderableViewer
{
    [UsedImplicitly]
    public partial class NonRenderableViewerView
    {
        public NonRenderableViewerView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tag is bound to RenderErrorType with NotifyOnTargetUpdated, so this runs every time the value
        /// changes. Values not listed keep the previous texts and icon colour.
        /// </summary>
        private void NonRenderableViewerView_OnTargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Tag is an object, so a case matches only a boxed ErrorType. A null or any other
            // value falls through and changes nothing.
            switch (Tag)
            {
                case ErrorType.NotSupported:
                    // NotSupported alone uses orange and a short message. The other kinds use red
                    // and clear the short text.
                    CancelIcon.Foreground = new SolidColorBrush(Colors.Orange);
                    ShortErrorMessage.Text = MainResources.NonRenderableViewer_FileFormatNotSupported_Short;
                    FullErrorMessage.Text = MainResources.NonRenderableViewer_FileFormatNotSupported_Full;
                    break;
                case ErrorType.BadFile:
                    CancelIcon.Foreground = new SolidColorBrush(Colors.Red);
                    ShortErrorMessage.Text = null;
                    FullErrorMessage.Text = MainResources.NonRenderableViewer_ProblemDisplayingFile_Full;
                    break;
                case ErrorType.QuotaExceeded:
                    CancelIcon.Foreground = new SolidColorBrush(Colors.Red);
                    ShortErrorMessage.Text = null;
                    // Two resource strings are joined with a newline to make one two-line message.
                    FullErrorMessage.Text = $"{MainResources.NonRenderableViewer_QuotaExceeded_Full}\n{MainResources.NonRenderableViewer_QuotaExceeded_Full1}";
                    break;
                case ErrorType.CouldNotDownload:
                    CancelIcon.Foreground = new SolidColorBrush(Colors.Red);
                    ShortErrorMessage.Text = null;
                    FullErrorMessage.Text = MainResources.NonRenderableViewer_CouldNotDownload_Full;
                    break;
            }
        }
    }
}
