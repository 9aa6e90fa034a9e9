using System;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components.MediaViewer;
using BrasaRio.Client.Core.Concrete.Components.NonRenderableViewer;
using BrasaRio.Client.Core.Concrete.Components.PDFViewer;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Components.FolderViewer;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using Serilog;

namespace BrasaRio.Client.Core.Concrete.Components
{
    /// <summary>
    /// This controls the right-hand page of the main application. It is also used to open an open up
    /// files in a quicklook window.
    /// </summary>
    public class DocumentPreviewModel : BaseViewModel
    {
        private readonly IPreviewService previewService;
        private readonly CommandHelper commandHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        public SpinnerViewModel SpinnerModel { get; }

        public DocumentPreviewModel(IPreviewService previewService, SpinnerViewModel spinnerModel, CommandHelper commandHelper, IFileSystemHelper fileSystemHelper)
        { 
            this.previewService = previewService;
            this.SpinnerModel = spinnerModel;
            this.commandHelper = commandHelper;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// Incremented on each new selection; a load that finishes after the user has moved on sees
        /// a different number and drops its result.
        /// </summary>
        private long jobNumber;

        /// <summary>
        /// By default the DocumentPreview page is in Preview Pane mode - meaning it lives on the right side of the application
        /// on the main page. By setting this to Quicklook, the view is formatted to appear properly inside a QuickLook Window.
        /// </summary>
        public ViewType PreviewViewType { get; set; } = ViewType.PreviewPane;

        public enum ViewType
        {
            QuickLookWindow,
            PreviewPane
        }

        private BaseViewModel currentView;

        /// <summary>
        /// View for the right-hand pane or QuickLook view that opens up when someone presses
        /// the spacebar over a highlighted file.
        /// </summary>
        public BaseViewModel CurrentView
        {
            get => currentView;
            set
            {
                // Any view swap, including to null, stops the spinner and disposes the old view,
                // so a view must not be reused once replaced.
                this.SpinnerModel.IsBusy = false;
                currentView?.Dispose();
                currentView = value;
                OnNotifyPropertyChanged(nameof(CurrentView));
            }
        }

        public void Clear()
        {
            // The busy flag is raised after clearing, because the CurrentView setter resets it to
            // false.
            this.SpinnerModel.IsBusy = true;
            this.CurrentView = null;
            // Set it to nothing for now
        }

        /// <summary>
        /// This is only for files, not folders, which are known as Document.
        /// </summary>
        public DocumentDetails Document
        {
            set
            {
                if (value != null)
                {
                    // The job number is raised before the view is cleared, so a preview still
                    // loading cannot set its view over this document.
                    jobNumber++;
                    CurrentView = null;
                    ViewDocument(value);
                }
            }
        }

        /// <summary>
        /// This is only for folders, not files, which are known as Document.
        /// </summary>
        public FolderDetails Folder
        {
            set
            {
                if (value != null)
                {
                    jobNumber++;
                    CurrentView = new FolderViewerViewModel
                    {
                        Folder = value
                    };
                }
            }
        }

        /// <summary>
        /// Renders the currently selected file (non-folder) on the right-hand view
        /// or in quicklook view depending upon user settings
        /// </summary>
        /// <param name="document"></param>
        private async void ViewDocument(DocumentDetails document)
        {
            // Captured before the first await; compared against the field after each await.
            var thisJob = jobNumber;
            try
            {
                this.SpinnerModel.IsBusy = true;

                // The query and fragment are removed before the extension is read, so a path like
                // "a.mp4?v=2" still counts as media.
                if (MediaViewerViewModel.IsMediaFile(GetDocumentExtension(document.Path.ToString())))
                {
                    // Media such as AVI, MOV or MP4 go to the media player control and can play in PreviewViewType window
                    var localCachePath = await previewService.CacheDocument(document);
                    // A null cache path falls through to the finally block, which shows
                    // NotSupported.
                    if (localCachePath != null && jobNumber == thisJob)
                    {
                        CurrentView = new MediaViewerViewModel { MediaPlayerSource = new Uri(localCachePath) };
                    }
                }
                else if (IsPDFConvertibleType())
                {
                    // PPtx, Doc, ect we can convert to PDF and render as PDF
                    // Once we get to this tpe of view model, we need to determine whether the view should be slanted for
                    // QuickLook or for the built-in preview pane
                    var pdfPath = await previewService.PdfFromDocument(document);
                    if (pdfPath != null && jobNumber == thisJob)
                    {
                        CurrentView = (PreviewViewType == ViewType.QuickLookWindow)
                            ? new PDFQuickLookViewModel(commandHelper) { PDFFilePath = pdfPath } as BaseViewModel
                            : new PDFPreviewViewModel(commandHelper) {PDFFilePath = pdfPath};

                    }
                }
                
            }
            catch (Exception ex)
            {
                if (jobNumber != thisJob)
                {
                    return;
                }

                // Quota and download errors return at once; the NotSupported check in finally
                // still runs but finds a view already set.
                if (ex is QuotaExceededException)
                {
                    CurrentView = new NonRenderableViewerViewModel
                    {
                        RenderErrorType = ErrorType.QuotaExceeded,
                        IsShortErrorVisible = false
                    };

                    return;
                }

                if (ex is CouldNotDownloadException)
                {
                    CurrentView = new NonRenderableViewerViewModel
                    {
                        RenderErrorType = ErrorType.CouldNotDownload,
                        IsShortErrorVisible = false
                    };

                    return;
                }

                // Errors other than these two show BadFile and are logged. Like the quota and
                // download views, this view is set only for the current job.
                CurrentView = new NonRenderableViewerViewModel
                {
                    RenderErrorType = ErrorType.BadFile,
                    IsFullErrorVisible = PreviewViewType == ViewType.QuickLookWindow
                };
                Log.Logger.Error(ex, ex.Message);
            }
            finally
            {
                // Reached when nothing produced a view, for example a null PDF path, but only if
                // this is still the current job.
                if (jobNumber == thisJob && CurrentView == null)
                {
                    CurrentView = new NonRenderableViewerViewModel
                    {
                        RenderErrorType = ErrorType.NotSupported,
                        IsFullErrorVisible = PreviewViewType == ViewType.QuickLookWindow
                    };
                }
            }
        }

        /// <summary>
        /// Returns the lower-case extension of a document path, ignoring any query or fragment
        /// </summary>
        /// <param name="documentPath"></param>
        /// <returns></returns>
        private string GetDocumentExtension(string documentPath)
        {
            // Split always returns at least one element, so index 0 is always valid, even for an
            // empty path.
            var path = documentPath.Split(new[] { '?', '#' })[0];
            var extension = fileSystemHelper.FileExtension(path);
            return extension?.ToLower();
        }

        /// <summary>
        /// Currently we can convert any file to PDF on the server, so this is pretty much useless, but we're leaving
        /// this here if we later decide that we can only convert a certain type of file
        /// </summary>
        /// <returns></returns>
        private bool IsPDFConvertibleType()
        {
            return true; // Any enterprise document could potentially have any extension, and we can convert to PDF
        }
    }
}
