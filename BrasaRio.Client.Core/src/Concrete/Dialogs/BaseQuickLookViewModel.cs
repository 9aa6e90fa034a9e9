/*
 * Drives a quick-look preview window that shows one document or folder at a time and follows
 * selection changes published on the message hub. Each QuicklookUpdateRequested message, while the
 * view model is active, goes to SetItemAsync. That method clears the shared preview model and
 * fills it with fetched folder or document details. Documents that arrive already as
 * DocumentDetails are treated as attachments, and the window broadcasts that attachment state back
 * through the hub. The window bounds are written to UI preferences on every assignment.
 */
using System;
using System.Text.RegularExpressions;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Components;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class BaseQuickLookViewModel : BaseDialogViewModel
        {
        private string title = string.Empty;
        private readonly IFoldersService foldersService;
        private readonly IDocumentsService documentsService;
        private readonly IUiPreferencesService uiPreferencesService;
        /// <summary>
        /// Window position and size; the property setter writes each new value through to the UI
        /// preferences service.
        /// </summary>
        private WindowBounds quickLookBounds;

        public DocumentPreviewModel PreviewModel { get; set; }

        public string Title
            {
            get { return title; }
            set
                {
                title = value;
                OnNotifyPropertyChanged(nameof(Title));
                }
            }

        public bool IsActive { get; protected set; }
        protected readonly IMessageHub messageHub;
        public WindowBounds QuickLookBounds
            {
            get { return quickLookBounds; }
            set
                {
                quickLookBounds = value;
                OnNotifyPropertyChanged(nameof(QuickLookBounds));
                // Also runs during construction, so whatever the caller passed is saved right
                // away. That includes null when the parameters object is not a WindowBounds.
                uiPreferencesService.SaveQuickLookBounds(value);
                }
            }

        /// <summary>
        /// Remembers that the last item shown came in as an attachment, so the next non-attachment
        /// item can publish the switch back.
        /// </summary>
        protected bool IsAttachment;

        public BaseQuickLookViewModel(
            object parameters,
            IFoldersService foldersService,
            IDocumentsService documentsService,
            IMessageHub messageHub,
            DocumentPreviewModel previewModel,
            IUiPreferencesService uiPreferencesService)
            {
            PreviewModel = previewModel;
            this.foldersService = foldersService;
            this.documentsService = documentsService;
            this.uiPreferencesService = uiPreferencesService;
            this.messageHub = messageHub;
            // Set before subscribing so the first incoming message is handled; derived classes can
            // clear it to ignore updates.
            IsActive = true;
            PreviewModel.PreviewViewType = DocumentPreviewModel.ViewType.QuickLookWindow;
            QuickLookBounds = parameters as WindowBounds;

            var quicklookUpdateSubscribe = this.messageHub.Messages<QuicklookUpdateRequested>()
                .Subscribe(e =>
                {
                    if (IsActive)
                        {
                        SetItemAsync(e.Item, e.Name);
                        }
                });

            // Registered with the base dispose list so the subscription ends with the dialog.
            RegisterForDispose(quicklookUpdateSubscribe);
            }

        /// <summary>
        /// async void: callers cannot await it. A second message can start a new load before the
        /// first one's awaits finish, and the title and preview then depend on which load completes
        /// last.
        /// </summary>
        public async void SetItemAsync(ObjectDescriptor item, string name)
            {
            Title = name;
            PreviewModel.Clear();

            if (item.Type == ObjectType.Document)
                {
                DocumentDetails document;
                // An item that already is DocumentDetails is used as is, with no service call, and
                // marks the window as showing an attachment.
                if (item is DocumentDetails details)
                    {
                    messageHub.Publish(new SetAttachmentRequested { IsAttachment = true });
                    IsAttachment = true;
                    document = details;
                    }
                else
                    {
                    // Publishes the reset only when the previous item was an attachment. Once set,
                    // IsAttachment stays true here, so each later non-attachment item publishes it
                    // again.
                    if (IsAttachment)
                        {
                        messageHub.Publish(new SetAttachmentRequested { IsAttachment = false });
                        }

                    document = await documentsService.Details(item);
                    }

                PreviewModel.Document = document;

                // Matches paths with a query string containing "version=" followed by at least one
                // character, such as "doc.pdf?version=3".
                if (Regex.IsMatch(item.Path.ToString(), @"\?.*version=.+"))
                    {
                    // Shorter limit, so the name still fits once the version suffix is added. A
                    // 150-character name becomes its first 117 characters plus "...", 120 in all.
                    var docName = document.Name.Length < 120 ? document.Name : document.Name.Remove(117) + "...";
                    Title = $"{docName} (Version {document.Version})";
                    }
                else
                    {
                    // Names of 130 or more characters are cut to 127 plus "...", so the title
                    // never exceeds 130 characters.
                    Title = document.Name.Length < 130 ? document.Name : document.Name.Remove(127) + "...";
                    }
                }
            else
                {
                var folder = await foldersService.Details(item);

                PreviewModel.Folder = folder;
                Title = folder.Name.Length < 130 ? folder.Name : folder.Name.Remove(127) + "...";
                }
            }

        protected void PublishSetAttachmentRequest()
            {
            messageHub.Publish(new SetAttachmentRequested { IsAttachment = false });
            }
        }
    }
