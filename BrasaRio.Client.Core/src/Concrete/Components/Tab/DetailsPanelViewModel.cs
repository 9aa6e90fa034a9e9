/*
 * Drives the details panel of one tab. It listens on the message hub for selection, toggle, folder
 * and version requests, fetches the chosen document or folder through the documents or folders
 * service, and rebuilds the flat TreeItems row list and the preview from the returned tags.
 * Loading happens only while ShowDetails is true. A counter is bumped on each load, so a fetch
 * still in flight can see that a newer load began and drop its result. Email documents skip the
 * custom and extended sections, and their attachment tags become rows that unpack and open the
 * attachment when selected. Subscriptions and child view models are registered with the base class
 * for disposal.
 */
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Constants;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Concrete.Components.Tab
{
    /// <summary>
    /// TabId and RegisterForDispose are not declared here and come from the base class; TabId is
    /// what restricts each tab-scoped subscription to this panel's tab.
    /// </summary>
    public class DetailsPanelViewModel : BaseTabViewModel
    {
        private readonly IFoldersService foldersService;
        private readonly IDocumentsService documentsService;
        private readonly ITabsService tabsService;
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Details of the last document or folder loaded. Attachment paths and the email download
        /// used for extraction are based on it.
        /// </summary>
        private ObjectDescriptor selectedObjectItem;
        /// <summary>
        /// Set once the current email's attachments have been extracted. LoadDetails resets it
        /// whenever a document's rows are rebuilt, so extraction runs again for the next email.
        /// </summary>
        private bool isAttachmentsLoaded;
        /// <summary>
        /// Descriptors for the current email's attachments, refilled by LoadPrimarySection and
        /// passed to the preview service to get the cache paths for extraction.
        /// </summary>
        private readonly List<DocumentDetails> attachmentsArray = new List<DocumentDetails>();
        /// <summary>
        /// Incremented by DoLoad before each load. LoadDetails compares it with its captured copy
        /// after each await and drops the results of a superseded load.
        /// </summary>
        private long jobNumber;
        public ICommandProvider commandProvider;
        private bool showDetails;
        private bool showButtons;

        /// <summary>
        /// if true - EDIT is a default for a double-click
        /// </summary>
        private bool isOpenEditDefault;
        /// <summary>
        /// if true - OPEN READ ONLY is a default for a double-click
        /// </summary>
        private bool isOpenViewDefault;
        private bool isFolder;

        public ObservableCollection<DetailsTreeItem> TreeItems { get; set; }
        public string FileVersion { get; private set; }
        public SpinnerViewModel SpinnerModel { get; set; }
        public BlockScreenViewModel BlockScreenModel { get; set; }
        public DocumentPreviewModel PreviewModel { get; set; }
        public ICommand OpenView { get; }
        public ICommand OpenEdit { get; }
        public ICommand OpenVersions { get; }
        public ICommand AttachmentSelectedItemChanged { get; }

        /// <summary>
        /// Hiding the panel also clears the preview, so a hidden panel keeps no rendered document.
        /// </summary>
        public bool ShowDetails
        {
            get => showDetails;
            set
            {
                showDetails = value;
                if (!value)
                {
                    PreviewModel.Clear();
                }
                OnNotifyPropertyChanged(nameof(ShowDetails));
            }
        }
        public bool ShowButtons
        {
            get => showButtons;
            set
            {
                showButtons = value;
                OnNotifyPropertyChanged(nameof(ShowButtons));
            }
        }
        public bool IsOpenEditDefault
        {
            get => isOpenEditDefault;
            set
            {
                isOpenEditDefault = value;
                OnNotifyPropertyChanged(nameof(IsOpenEditDefault));
            }
        }
        public bool IsOpenViewDefault
        {
            get => isOpenViewDefault;
            set
            {
                isOpenViewDefault = value;
                OnNotifyPropertyChanged(nameof(IsOpenViewDefault));
            }
        }

        public bool IsFolder
        {
            get => isFolder;
            set
            {
                isFolder = value;
                OnNotifyPropertyChanged(nameof(IsFolder));
            }
        }
        public DetailsPanelViewModel(
            IMessageHub messageHub,
            ICommandProvider commandProvider,
            IFoldersService foldersService,
            IDocumentsService documentsService,
            ITabsService tabsService,
            IPreviewService previewService,
            CommandHelper commandHelper,
            SpinnerViewModel spinnerModel,
            BlockScreenViewModel blockScreenViewModel,
            DocumentPreviewModel previewModel,
            IVersionService versionService,
            IFileSystemHelper fileSystemHelper,
            IMailHelper mailHelper
            )
        {
            this.messageHub = messageHub;
            this.foldersService = foldersService;
            this.documentsService = documentsService;
            this.tabsService = tabsService;
            this.commandProvider = commandProvider;
            this.SpinnerModel = spinnerModel;
            this.PreviewModel = previewModel;
            this.BlockScreenModel = blockScreenViewModel;
            RegisterForDispose(SpinnerModel);
            RegisterForDispose(PreviewModel);
            RegisterForDispose(BlockScreenModel);
            // The open and version commands are the helper's own instances, exposed here so the
            // panel's buttons run those same commands.
            OpenView = commandHelper.OpenViewCommand;
            OpenEdit = commandHelper.OpenEditCommand;
            OpenVersions = commandHelper.VersionHistoryCommand;
            PreviewModel.PreviewViewType = DocumentPreviewModel.ViewType.PreviewPane;
            // Only selection changes and refresh requests for this tab pass. Throttle waits for
            // 300 ms without a new message, so clicking through five rows quickly triggers a
            // single load, for the last row. ObserveOnDispatcher then runs DoLoad on the
            // dispatcher thread.
            var selectionSubscription = messageHub.Messages<TabChangeRequest>()
                .Where(e => e.TabId == TabId && (e.Action == TabAction.SelectionChanged || e.Action == TabAction.RefreshDetailsRequested))
                .Throttle(TimeSpan.FromMilliseconds(300))
                .ObserveOnDispatcher()
                .Subscribe(async e => await DoLoad());
            RegisterForDispose(selectionSubscription);
            // Version requests are matched by panel instance rather than by tab id and are ignored
            // while the panel is hidden. They call LoadDetails directly, so the rows are not
            // cleared first and jobNumber is not bumped. The spinner is reset even if the load
            // throws.
            var versionDetailsSubscription = messageHub.Messages<VersionDetailsRequested>()
                .Subscribe(async e =>
                {
                    if (e.Panel == this && ShowDetails)
                    {
                        SpinnerModel.IsBusy = true;
                        try
                        {
                            await LoadDetails(e.SelectedVersion);
                        }
                        finally
                        {
                            SpinnerModel.IsBusy = false;
                        }
                    }
                });
            RegisterForDispose(versionDetailsSubscription);

            // Toggle and open requests are not throttled and load at once.
            var detailsToggleSubscription = messageHub.Messages<TabChangeRequest>()
                .Where(e => e.TabId == TabId
                && (e.Action == TabAction.DetailsToggled 
                || e.Action == TabAction.OpenDetailsRequested 
                || e.Action == TabAction.OpenEditDetailsRequested 
                || e.Action == TabAction.OpenViewDetailsRequested))
                .Subscribe(async e =>
                {
                    // An open request of any kind always shows the panel. DetailsToggled flips the
                    // current state. Example: the panel is hidden and DetailsToggled arrives, so it
                    // becomes shown.
                    ShowDetails = e.Action == TabAction.OpenDetailsRequested
                        || e.Action == TabAction.OpenEditDetailsRequested
                        || e.Action == TabAction.OpenViewDetailsRequested
                        || !ShowDetails;
                    // At most one of the two double-click defaults is true. DetailsToggled and
                    // OpenDetailsRequested clear both.
                    IsOpenEditDefault = e.Action == TabAction.OpenEditDetailsRequested;
                    IsOpenViewDefault = e.Action == TabAction.OpenViewDetailsRequested;
                    // Buttons are offered only when the panel is visible and the tab's current
                    // selection is a document. DoLoad sets them again from the item it actually
                    // loads.
                    ShowButtons = ShowDetails && tabsService.SelectedPath?.Type == ObjectType.Document;
                    await DoLoad();
                });
            RegisterForDispose(detailsToggleSubscription);

            // The folder named in the request is passed to DoLoad and takes precedence over the
            // tab's selection.
            var showFolderSubscription = messageHub.Messages<ShowFolderRequested>()
                .Where(e => e.TabId == TabId)
                .Subscribe(async e => { await DoLoad(e.Folder); });
            RegisterForDispose(showFolderSubscription);

            // The same collection instance is kept for the view model's lifetime; loads clear and
            // refill it instead of replacing it.
            if (TreeItems == null)
            {
                TreeItems = new ObservableCollection<DetailsTreeItem>();
            }

            // Reacts to every quota message, with no tab filter, by swapping the preview for a
            // quota-exceeded viewer with the short error hidden.
            var quotaSubscription = messageHub
                .Messages<DownloadQuotaMessage>()
                .Subscribe(e =>
                {
                    PreviewModel.CurrentView = new Components.NonRenderableViewer.NonRenderableViewerViewModel()
                    {
                        RenderErrorType = Components.NonRenderableViewer.ErrorType.QuotaExceeded,
                        IsShortErrorVisible = false,
                    };
                });

            RegisterForDispose(quotaSubscription);

            // Always executable. The handler returns at once unless its argument is a
            // DetailsTreeItem flagged as an attachment.
            AttachmentSelectedItemChanged = commandProvider.CreateRelayCommand(
                o => true,
                async o =>
                {
                    if (!(o is DetailsTreeItem d)) { return; }
                    if (!d.IsAttachment) { return; }

                    // The attachment's path is the loaded email's path combined with the
                    // attachment name, built the same way as the descriptors in attachmentsArray.
                    ObjectDescriptor document = new DocumentDetails
                    {
                        Path = new WebDavClient.Models.DavPath(
                           Path.Combine(selectedObjectItem.Path.ToString(), d.Value.ToString())),
                        Name = d.Value.ToString(),
                        IsAttachment = true,
                    };

                    // Extraction runs once per loaded email. The email is downloaded to its local
                    // name only when no file exists there, then all attachments in
                    // attachmentsArray are unpacked to the cache paths the preview service gives
                    // for them.
                    if (!isAttachmentsLoaded)
                    {
                        var documentPath = fileSystemHelper.LocalName(selectedObjectItem);
                        if (!fileSystemHelper.CheckFile(documentPath).Exists)
                        {
                            var stream = await versionService.DownloadFileAsStream(selectedObjectItem);
                            fileSystemHelper.SaveFile(documentPath, stream, false);
                        }
                        mailHelper.ExtractAttachments(documentPath, previewService.GetAttachmentsCachePaths(attachmentsArray.ToArray()));
                        isAttachmentsLoaded = true;
                    }

                    // Opens the selected attachment from its local name on every selection,
                    // whether or not extraction ran in this call.
                    commandHelper.QuickLook(document, fileSystemHelper.LocalName(document));
                });
        }

        /// <summary>
        /// Reloads the panel. The item shown is the argument if given, else the tab's selected
        /// path, else its root folder; for example, a ShowFolderRequested folder wins even when a
        /// document is selected. When the panel is hidden, the method only clears the rows and the
        /// preview.
        /// </summary>
        private async Task DoLoad(ObjectDescriptor selectedItem = null)
        {
            if (ShowDetails)
            {
                // The spinner is reset in the finally block, so it stops on success, on a service
                // error and on any other exception.
                SpinnerModel.IsBusy = true;
                try
                {

                    // Rows and preview are cleared before the fetch, so stale details are not
                    // shown while the spinner runs.
                    TreeItems.Clear();
                    PreviewModel.Clear();
                    ObjectDescriptor detailedObject = selectedItem ?? tabsService.SelectedPath ?? tabsService.RootFolder;
                    if (detailedObject != null)
                    {
                        // Marks a new load. Any earlier LoadDetails still awaiting a service call
                        // will see the changed number and stop.
                        jobNumber++;
                        await LoadDetails(detailedObject);
                        // Buttons apply only to documents. This line runs even when LoadDetails
                        // returned early because a newer load started.
                        ShowButtons = detailedObject.Type == ObjectType.Document;
                    }
                }
                catch (ServiceException)
                {
                    // A service failure publishes DetailsToggled for this tab. The toggle
                    // subscription then flips ShowDetails, so a visible panel is hidden and
                    // cleared rather than left with partial rows.
                    messageHub.Publish(new TabChangeRequest { TabId = TabId, Action = TabAction.DetailsToggled });
                }
                finally
                {
                    SpinnerModel.IsBusy = false;
                }
            }
            else
            {
                TreeItems.Clear();
                PreviewModel.Clear();
            }
        }

        /// <summary>
        /// Fetches details for a document or folder and builds its rows and preview. The disconnect
        /// button is disabled for the whole fetch and re-enabled in the finally block, which also
        /// runs on exceptions and early returns.
        /// </summary>
        private async Task LoadDetails(ObjectDescriptor listItem)
        {
            try
            {
                messageHub.Publish<CommonChangeRequest>(new CommonChangeRequest(CommonAction.DisableDisconnectButton));
                //store jobNumber while parent folder contents is shown
                long currentJobNumber = jobNumber;
                // Anything that is not a document is loaded as a folder.
                if (listItem.Type == ObjectType.Document)
                {
                    // IsFolder is set before the fetch, so it changes even if the result is later
                    // dropped.
                    IsFolder = false;
                    var file = await documentsService.Details(listItem);
                    // If a newer DoLoad started during the await, nothing is applied, not even the
                    // preview.
                    if (jobNumber != currentJobNumber) { return; }//folder changed

                    PreviewModel.Document = file;
                    // The display name decides whether rows are rebuilt. When the
                    // "DAV:displayname" tag is missing, the preview is updated, but the existing
                    // rows and selectedObjectItem stay as they were.
                    var fileName = file.Tags.FirstOrDefault(d => d.Tag?.Id == "DAV:displayname")?.Value?.ToString();
                    if (fileName != null)
                    {
                        TreeItems.Clear();
                        // Email detection uses a case-sensitive suffix check, so "note.msg" counts
                        // as an email but "NOTE.MSG" does not.
                        file.IsEmail = fileName.EndsWith(".eml") || fileName.EndsWith(".msg");
                        LoadPrimarySection(file.Tags, file.IsCheckedOut, file.IsEmail, listItem);
                        selectedObjectItem = file;
                        isAttachmentsLoaded = false;
                        // For documents that are not emails, the custom "DMUSER:" rows follow the
                        // primary rows, and then the extended group.
                        if (!file.IsEmail)
                        {
                            FormCustomTree(file.Tags);
                            FormExtendedTree(file.Tags);
                        }
                    }
                    // Raised explicitly, so bindings re-read both properties even though the
                    // instances themselves are unchanged.
                    OnNotifyPropertyChanged(nameof(TreeItems));
                    OnNotifyPropertyChanged(nameof(PreviewModel));
                }
                else
                {
                    IsFolder = true;
                    var folder = await foldersService.Details(listItem);
                    if (jobNumber != currentJobNumber) { return; }//folder changed
                    // Stored even when the service returned null; in that case the rows and
                    // preview are left untouched.
                    selectedObjectItem = folder;
                    if (folder != null)
                    {
                        PreviewModel.Folder = folder;
                        LoadFolderSection(folder.Tags, folder.IsCheckedOut);
                        FileVersion = null;
                        OnNotifyPropertyChanged(nameof(TreeItems));
                        OnNotifyPropertyChanged(nameof(PreviewModel));
                    }
                }
            }
            finally
            {
                messageHub.Publish<CommonChangeRequest>(new CommonChangeRequest(CommonAction.EnableDisconnectButton));
            }
        }

        /// <summary>
        /// Adds the primary rows in the order of the chosen id list (email or non-email), using the
        /// first tag found for each id; ids with no tag are skipped. Attachment-name tags are the
        /// exception: every tag with that id becomes an attachment row.
        /// </summary>
        private void LoadPrimarySection(List<TagValueDetailed> tagValues, bool isCheckedOut, bool isEmail, ObjectDescriptor listItem)
        {
            // The default version. Only a "DAV:version-name" tag met earlier in the id list
            // changes it. If the last-modified id comes first, version is still "1" and the date
            // is shown as never.
            string version = "1";
            foreach (string infoId in isEmail ? Details.EmailPrimaryInfoIds : Details.NonEmailPrimaryInfoIds)
            {
                TagValueDetailed tagValue = tagValues?.FirstOrDefault(tv => tv?.Tag?.Id == infoId);

                if (tagValue != null)
                {
                    if (infoId.Equals("email:Attachment-Name"))
                    {
                        // All tags with this id are taken, not just the first. attachmentsArray is
                        // rebuilt from them in the same loop that adds the rows, so both describe
                        // the same attachments.
                        var attachments = tagValues.Where(tv => tv?.Tag?.Id == infoId).ToList();
                        attachmentsArray.Clear();

                        foreach (TagValueDetailed attachment in attachments)
                        {
                            DocumentDetails detailsDescriptor = new DocumentDetails
                            {
                                Path = new WebDavClient.Models.DavPath(
                                    Path.Combine(listItem.Path.ToString(), attachment.Value.ToString())),
                                Name = attachment.Value.ToString(),
                                IsAttachment = true,
                            };
                            attachmentsArray.Add(detailsDescriptor);
                            // Attachment rows have an empty name and are indented. Their Type
                            // comes from the first attachment tag found for the id.
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = "",
                                Value = attachment.Value,
                                ToolTip = attachment.Value,
                                IsCheckedOut = false,
                                IsCheckedIn = false,
                                IsIntend = true,
                                IsAttachment = true,
                                Type = tagValue.Type,
                            });
                        }
                        continue;
                    }
                    else
                    {
                        //! We should hide some attributes if document is Checked-In
                        if (isCheckedOut) //document is checked out
                        {
                            //shouldn't be shown if checked out
                            if (tagValue.Tag?.Id == "DAV:checked-in-user")
                            {
                                continue;
                            }
                        }

                        if (!isCheckedOut)//document is checked in
                        {
                            //shouldn't be shown if checked in
                            if (tagValue.Tag?.Id == "BRASARIO:checked-out-user")
                            {
                                continue;
                            }

                            if (tagValue.Tag?.Id == "BRASARIO:checked-out-date")
                            {
                                continue;
                            }
                        }

                        if (tagValue.Tag?.Id == "DAV:version-name")
                        {
                            // Becomes null when the tag has no value; the null check below then
                            // keeps the real date.
                            version = tagValue.Value?.ToString(); //for the custom properties
                        }

                        // For version "1" the date is replaced by the localized never text. These
                        // assignments change the TagValueDetailed object itself, so the document's
                        // tag list keeps the new value and name.
                        if (tagValue.Tag?.Id == "DAV:getlastmodified")
                        {
                            if (version != null && version.Equals("1"))
                            {
                                tagValue.Value = CoreTerms.DetailsPanel_TagValue_Never;
                            }
                            tagValue.Name = CoreTerms.DetailsPanel_TagValue_LastUpdated;
                        }

                        // Checked-in and checked-out user and date rows that pass the filters
                        // above are drawn indented.
                        bool isIntend = tagValue.Tag?.Id == "DAV:checked-in-user" ||
                            tagValue.Tag?.Id == "BRASARIO:checked-out-user" ||
                            tagValue.Tag?.Id == "BRASARIO:checked-out-date";

                        TreeItems.Add(new DetailsTreeItem
                        {
                            Name = tagValue.Name,
                            Value = tagValue.Value,
                            ToolTip = tagValue.Value,
                            IsCheckedOut = false, //always add as simple row
                            IsCheckedIn = false,
                            IsIntend = isIntend,
                            Type = tagValue.Type,
                        });

                        // The status row is built from isCheckedOut, not from a tag, so it appears
                        // only when the last-modified tag exists.
                        if (tagValue.Tag?.Id == "DAV:getlastmodified") //adding current status field after last modified datetime field
                        {
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = CoreTerms.DetailsPanel_TagValue_CurrentStatus,
                                Value = isCheckedOut ? CoreTerms.DetailsPanel_TagValue_CheckedOut : CoreTerms.DetailsPanel_TagValue_CheckedIn,
                                IsCheckedOut = isCheckedOut,
                                IsCheckedIn = !isCheckedOut,
                                IsIntend = false,
                            });
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the rows for a folder, following the order of Details.FolderAllIds. Three ids
        /// expand into a header row followed by indented child rows; the rest become plain rows,
        /// with checked-out user and date hidden for a folder that is not checked out.
        /// </summary>
        private void LoadFolderSection(List<TagValueDetailed> tagValues, bool isCheckedOut)
        {
            TreeItems.Clear();
            foreach (string infoId in Details.FolderAllIds)
            {
                TagValueDetailed tagValue = tagValues?.FirstOrDefault(tv => tv?.Tag?.Id == infoId);

                if (tagValue != null)
                {
                    if (tagValue.Tag?.Id == DetailsProperties.Folder.ViewColumnsId)
                    {
                        // Column entries show only their names; neither the header nor the
                        // children carry a value.
                        TreeItems.Add(new DetailsTreeItem
                        {
                            Name = CoreTerms.DetailsPanel_TagValue_ColumnsDisplayed,
                            Value = null,
                            ToolTip = null,
                            IsCheckedOut = false,
                            IsCheckedIn = false,
                            IsIntend = false,
                            Type = tagValue.Type,
                        });
                        (tagValue.Value as List<TagValueDetailed>)?.ForEach(t =>
                        {
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = t.Name,
                                IsCheckedOut = false,
                                IsCheckedIn = false,
                                IsIntend = true,
                                Type = tagValue.Type,
                            });
                        });
                    }
                    else if (tagValue.Tag?.Id == DetailsProperties.Folder.FolderMetatagOrderId)
                    {
                        // The order tag holds descriptors. Each one is looked up in tagValues and
                        // shown in descriptor order; descriptors with no matching tag value are
                        // skipped, and an empty list adds no header at all.
                        if ((tagValue.Value is List<TagDescriptor> orderTags) && (orderTags.Any()))
                        {
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = CoreTerms.DetailsPanel_TagValue_TagsSetAgainstThisFolder,
                                Value = null,
                                ToolTip = null,
                                IsCheckedOut = false,
                                IsCheckedIn = false,
                                IsIntend = false,
                                Type = tagValue.Type,
                            });
                            orderTags.ForEach(t =>
                            {
                                TagValueDetailed currentTag = tagValues.FirstOrDefault(tv => tv?.Tag?.Id == t.Id);
                                if (currentTag != null)
                                {
                                    TreeItems.Add(new DetailsTreeItem
                                    {
                                        Name = currentTag.Name,
                                        Value = currentTag.Value,
                                        ToolTip = currentTag.Tooltip,
                                        IsCheckedOut = false,
                                        IsCheckedIn = false,
                                        IsIntend = true,
                                        Type = currentTag.Type,
                                    });
                                }
                            });
                        }
                    }
                    else if (tagValue.Tag?.Id == DetailsProperties.Folder.FileMetaTagsId)
                    {
                        TreeItems.Add(new DetailsTreeItem
                        {
                            Name = CoreTerms.DetailsPanel_TagValue_TagsSetAgainstThisFolder,
                            Value = null,
                            ToolTip = null,
                            IsCheckedOut = false,
                            IsCheckedIn = false,
                            IsIntend = false,
                            Type = tagValue.Type,
                        });
                        (tagValue.Value as List<TagValueDetailed>)?.ForEach(t =>
                        {
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = t.Name,
                                Value = t.Value,
                                ToolTip = t.Tooltip,
                                IsCheckedOut = false,
                                IsCheckedIn = false,
                                IsIntend = true,
                                Type = tagValue.Type,
                            });
                        });
                    }
                    else
                    {
                        if (!isCheckedOut)//document is checked in
                        {
                            //shouldn't be shown if checked in
                            if (tagValue.Tag?.Id == "BRASARIO:checked-out-user")
                            {
                                continue;
                            }

                            if (tagValue.Tag?.Id == "BRASARIO:checked-out-date")
                            {
                                continue;
                            }
                        }

                        if (tagValue.Tag?.Id == "DAV:getlastmodified")
                        {
                            tagValue.Name = CoreTerms.DetailsPanel_TagValue_LastUpdated;
                        }

                        // Only the folder's checked-out user and checked-out rows are indented.
                        bool isIntend = tagValue.Tag?.Id == DetailsProperties.Folder.CheckedOutUserId ||
                             tagValue.Tag?.Id == DetailsProperties.Folder.CheckedOutId;

                        // Unlike documents, a folder's status row goes directly before the
                        // checked-out row rather than after the last-modified row.
                        if (tagValue.Tag?.Id == DetailsProperties.Folder.CheckedOutId)
                        {
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = CoreTerms.DetailsPanel_TagValue_CurrentStatus,
                                Value = isCheckedOut
                                ? CoreTerms.DetailsPanel_TagValue_CheckedOut
                                : CoreTerms.DetailsPanel_TagValue_CheckedIn,
                                IsCheckedOut = isCheckedOut,
                                IsCheckedIn = !isCheckedOut,
                                IsIntend = false,
                            });
                        }

                        TreeItems.Add(new DetailsTreeItem
                        {
                            Name = tagValue.Name,
                            Value = tagValue.Value,
                            ToolTip = tagValue.Value,
                            IsCheckedOut = false,
                            IsCheckedIn = false,
                            IsIntend = isIntend,
                            Type = tagValue.Type,
                        });
                    }
                }
                else //Folder doesn't have an Order tags info
                {
                    // Fallback when the folder has no order tag: every tag whose id is outside
                    // DetailsProperties.Folder.AllIds is listed under the header, sorted by
                    // display name. Example: tags named "Zone" and "Area" that are not folder
                    // properties appear as Area, then Zone.
                    if (infoId == DetailsProperties.Folder.FolderMetatagOrderId)
                    {
                        var remainedTags = tagValues.Where(t => t.Tag != null &&
                                                            !DetailsProperties.Folder.AllIds.Contains(t.Tag?.Id))
                                           .OrderBy(t => t.Name).ToList();
                        if (remainedTags.Any())
                        {
                            TreeItems.Add(new DetailsTreeItem
                            {
                                Name = CoreTerms.DetailsPanel_TagValue_TagsSetAgainstThisFolder,
                                Value = null,
                                ToolTip = null,
                                IsCheckedOut = false,
                                IsCheckedIn = false,
                                IsIntend = false,
                                Type = TagType.String,
                            });
                            remainedTags.ForEach(t =>
                            {
                                TreeItems.Add(new DetailsTreeItem
                                {
                                    Name = t.Name,
                                    Value = t.Value,
                                    IsCheckedOut = false,
                                    IsCheckedIn = false,
                                    IsIntend = true,
                                    Type = t.Type,
                                });
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends every "DMUSER:" tag as a flat row after the primary section, sorted by name with
        /// an ordinal, case-insensitive comparison; for example, "beta" and "Alpha" come out as
        /// Alpha, then beta.
        /// </summary>
        private void FormCustomTree(List<TagValueDetailed> tagValues)
        {
            List<DetailsTreeItem> items = new List<DetailsTreeItem>();

            tagValues.Where(t => t.Tag.Id.StartsWith("DMUSER:")).ToList().ForEach(t =>
            {
                items.Add(new DetailsTreeItem
                {
                    Name = t.Name,
                    Value = t.Value,
                    ToolTip = t.Value,
                    IsCheckedOut = false,
                    IsCheckedIn = false,
                    Type = t.Type,
                });
            });
            //sorted Tree
            items.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            items.ForEach(t =>
            {
                TreeItems.Add(t);
            });
        }

        /// <summary>
        /// The extended section holds every tag outside the "DMUSER:", "DAV:" and "BRASARIO:"
        /// prefixes. The section is added only when at least one such tag exists.
        /// </summary>
        private void FormExtendedTree(List<TagValueDetailed> tagValues)
        {
            // The group row holds its entries as children instead of adding them as flat rows.
            DetailsTreeChildItem extendedDetailsTreeItem = new DetailsTreeChildItem
            {
                Title = CoreTerms.DetailsPanel_Title_ExtendedFileInfo,
            };
            List<DetailsTreeItem> items = new List<DetailsTreeItem>();
            tagValues.Where(t => !t.Tag.Id.StartsWith("DMUSER:") && !t.Tag.Id.StartsWith("DAV:") && !t.Tag.Id.StartsWith("BRASARIO:")).ToList().ForEach(t =>
            {
                items.Add(new DetailsTreeItem
                {
                    Name = t.Name,
                    Value = t.Value,
                    ToolTip = t.Value,
                    IsCheckedOut = false,
                    IsCheckedIn = false,
                    Type = t.Type,
                });
            });
            //sorted Tree
            items.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
            // Children are added in the sorted order, ordinal and ignoring case, as in
            // FormCustomTree.
            items.ForEach(t =>
            {
                extendedDetailsTreeItem.Children.Add(t);
            });
            if (items.Count > 0)
            {
                TreeItems.Add(extendedDetailsTreeItem);
            }
        }
    }
}
