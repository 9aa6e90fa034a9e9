/*
 * Gives plugins access to the client: each public method turns plugin-side paths and name/value
 * dictionaries into service-side ObjectDescriptor and TagValue models, calls the matching service,
 * and maps the answer back into plugin result types. Service tasks are waited on synchronously,
 * through GetAwaiter().GetResult() or the RunAsync helper, so these calls block their caller until
 * the service answers. Dialogs, notifications and view refreshes run on the WPF dispatcher, and
 * effects on the shell are sent as messages on the message hub. Check-out, check-in and add first
 * test connection and read-only flags, which a ConnectionChanged subscription made in the
 * constructor keeps current. Many failures come back as a result object with an error message, or
 * as null, rather than as an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using BrasaRio.Client.Components.Shell;
using BrasaRio.Client.Controls;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Client.Helpers;
using BrasaRio.Localizations.Properties.Client;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Pipeline.HostViews;
using BrasaRio.Pipeline.HostViews.Messages;
using BrasaRio.Pipeline.HostViews.Models;
using BrasaRio.Pipeline.HostViews.Models.Search;
using BrasaRio.Pipeline.HostViews.Operation;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models.Reports;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.UsersAndGroups;
using BrasaRio.Services.Models.Version;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;
using Microsoft.WindowsAPICodePack.Dialogs;
using NotificationType = BrasaRio.Client.Core.Models.NotificationType;
using PluginResult = BrasaRio.Pipeline.HostViews.PluginResults.PluginResult;
using ReportResult = BrasaRio.Pipeline.HostViews.PluginResults.ReportResult;
using SearchCriteria = BrasaRio.Services.Models.Search.SearchCriteria;
using TagType = BrasaRio.Pipeline.HostViews.Models.TagType;
using Serilog;
using DavPath = BrasaRio.WebDavClient.Models.DavPath;
using System.Reactive.Linq;
using System.Reactive;
using Patagames.Pdf.Enums;

namespace BrasaRio.Client.Plugins
{
    public class PluginApi : IPluginApi
    {
        private readonly ITabsService tabsService;
        private readonly IVersionService versionService;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly IDialogsService dialogsService;
        private readonly IReportsService reportsService;
        private readonly IContext context;
        private readonly ITagsService tagsService;
        private readonly IDocumentsService documentsService;
        private readonly IFoldersService foldersService;
        private readonly IPrintHelper printHelper;
        private readonly ProgressHelper progressHelper;
        private readonly ITrashService trashService;
        private readonly IViewsService viewsService;
        private readonly ISearchService searchService;
        private readonly IUsersAndGroupsService usersAndGroupsService;
        private readonly IAccessService accessService;
        private readonly IMessageHub messageHub;
        private readonly IPreviewHelper previewHelper;
        private readonly ITemplateService templateService;
        private readonly IPropertiesFinder propertiesFinder;
        private readonly PluginExpanderViewModel pluginExpander;
        private readonly ILogger logger;
        /// <summary>
        /// Written only by the ConnectionChanged handler set up in the constructor; until the first
        /// such message arrives it stays false, so CheckOut, CheckIn, Add and MoveToTrash do
        /// nothing and report failure.
        /// </summary>
        private bool IsConnected { get; set; }

        /// <summary>
        /// Copied from the context each time the connection changes, not read live, so it holds the
        /// read-only state as of the most recent ConnectionChanged message.
        /// </summary>
        private bool IsReadOnly { get; set; }

        /// <summary>
        /// Upper bound applied to every search limit in RunView and RunSearch: a requested limit of
        /// 50000 becomes 10000, while 200 stays 200.
        /// </summary>
        private const int MaxSearchLimit = 10000;

        /// <summary>
        /// All collaborators are injected; the constructor only stores them and subscribes to
        /// connection changes, so no service is contacted while the object is built.
        /// </summary>
        public PluginApi(ITabsService tabsService, IVersionService versionService,
            IFileSystemHelper fileSystemHelper, IDialogsService dialogsService,
            IReportsService reportsService, IContext context,
            ITagsService tagsService, IDocumentsService documentsService,
            IFoldersService foldersService, IPrintHelper printHelper, ProgressHelper progressHelper,
            ITrashService trashService, IViewsService viewsService,
            ISearchService searchService, IUsersAndGroupsService usersAndGroupsService,
            IAccessService accessService, IMessageHub messageHub, IPreviewHelper previewHelper,
            ITemplateService templateService, IPropertiesFinder propertiesFinder, PluginExpanderViewModel pluginExpander,
            ILogger logger)
        {
            this.tabsService = tabsService;
            this.versionService = versionService;
            this.fileSystemHelper = fileSystemHelper;
            this.dialogsService = dialogsService;
            this.reportsService = reportsService;
            this.context = context;
            this.tagsService = tagsService;
            this.documentsService = documentsService;
            this.foldersService = foldersService;
            this.printHelper = printHelper;
            this.progressHelper = progressHelper;
            this.trashService = trashService;
            this.viewsService = viewsService;
            this.searchService = searchService;
            this.usersAndGroupsService = usersAndGroupsService;
            this.accessService = accessService;
            this.messageHub = messageHub;
            this.previewHelper = previewHelper;
            this.templateService = templateService;
            this.propertiesFinder = propertiesFinder;
            this.pluginExpander = pluginExpander;
            this.logger = logger;

            // The subscription updates both flags together on every ConnectionChanged message; the
            // read-only state comes from the shared context rather than from the message.
            messageHub.Messages<ConnectionChanged>().Subscribe(e =>
            {
                IsConnected = e.IsConnected;
                IsReadOnly = context.IsReadOnly;
            });
        }

        /// <summary>
        /// Blocks until the users-and-groups service returns the full user list.
        /// </summary>
        public IList<string> AllUsers()
        {
            return usersAndGroupsService.AllUsers().GetAwaiter().GetResult();
        }

        public IList<string> AllGroups()
        {
            return usersAndGroupsService.AllGroups().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Loads one user by login and copies only the email, id, login and real name into the
        /// plugin-facing UserDetails.
        /// </summary>
        public UserDetails UserDetails(string login)
        {
            User result = usersAndGroupsService.LoadUser(login).GetAwaiter().GetResult();

            return new UserDetails
                       {
                           Email = result.Email,
                           Id = result.Id,
                           Login = result.Login,
                           RealName = result.RealName
                       };
        }

        public string UserName()
        {
            return context.UserName;
        }

        /// <summary>
        /// Loads the report tree and flattens it into path-like names through GetReportNames,
        /// starting with an empty parent so top-level leaf reports get a leading slash.
        /// </summary>
        public IList<string> AllReports()
        {
            List<ReportListItem> reports = reportsService.List().GetAwaiter().GetResult();
            return GetReportNames(string.Empty, reports);
        }

        /// <summary>
        /// Recursively flattens the report tree: a node with children contributes its leaves, a
        /// node with a null or empty Children list is a leaf. Only the immediate parent is
        /// prefixed, so top-level "Summary" gives "/Summary", "Sales" with child "Q1" gives
        /// "Sales/Q1", and "A" &gt; "B" &gt; "C" gives "B/C".
        /// </summary>
        private List<string> GetReportNames(string parentName, List<ReportListItem> reports)
        {
            var result = new List<string>();

            foreach(ReportListItem report in reports)
            {
                // The null-conditional with == true treats a null Children list the same as an
                // empty one, so both count as leaves.
                if(report.Children?.Any() == true)
                {
                    result.AddRange(GetReportNames(report.Name, report.Children));
                }
                else
                {
                    result.Add(parentName + "/" + report.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Wraps each name/value pair as a report parameter whose type is inferred from the runtime
        /// value, runs the report by name, and returns column names plus the raw rows.
        /// </summary>
        public ReportResult RunReport(string reportName, Dictionary<string, object> reportParamerters)
        {
            var parameters = reportParamerters?.Select(pair => new ReportParameterValue
                                                     {
                                                         Id = pair.Key,
                                                         Type = GetParameterTagType(pair.Value),
                                                         Value = pair.Value
                                                     }).ToList();

            // A null parameter dictionary leaves parameters null after the Select, so an empty
            // list is passed to the service instead.
            parameters ??= new List<ReportParameterValue>();

            var result = reportsService.Run(reportName, parameters).GetAwaiter().GetResult();

            return new ReportResult
                       {
                           Columns = result.Columns.Select(x => x.Name).ToList(),
                           Rows = result.Items
                       };
        }

        /// <summary>
        /// Picks the service tag type from the boxed value's exact runtime type: DateTime gives
        /// Date, int gives Integer, double gives Decimal. Anything else, including long, float or
        /// decimal, falls through to String, so 3.5m is sent as String while 3.5 is sent as
        /// Decimal.
        /// </summary>
        private Services.Models.Tags.TagType GetParameterTagType(object value)
        {
            if (value is DateTime)
                return Services.Models.Tags.TagType.Date;

            if (value is int)
                return Services.Models.Tags.TagType.Integer;

            if (value is double)
                return Services.Models.Tags.TagType.Decimal;

            return Services.Models.Tags.TagType.String;
        }

        /// <summary>
        /// Maps every tag definition from the tags service into a plugin Tag, taking identity
        /// fields from the descriptor and pick-list data from the type definition; when the
        /// definition has no Values list, PickValues stays null.
        /// </summary>
        public List<Tag> AllTags()
        {
            return tagsService.AllTags().GetAwaiter().GetResult().Select(tag =>
                new Tag
                    {
                        Id = tag.Descriptor.Id,
                        DisplayName = tag.Descriptor.DisplayName,
                        Namespace = tag.Descriptor.Namespace,
                        Name = tag.Descriptor.Name,
                        IsPicklist = tag.TypeDefinition.IsPicklist,
                        PickValues = tag.TypeDefinition.Values?.ToDictionary(k => k.Value?.ToString(), v => v.Title?.ToString()),
                        Type = GetTagType(tag.TypeDefinition.IsMultiline, tag.TypeDefinition.Type)
                    }).ToList();
        }

        /// <summary>
        /// Asks the folders service which document tags apply inside the given folder and maps each
        /// definition, including whether it is required, into a plugin Tag.
        /// </summary>
        public List<Tag> ListDocumentTagDefinitionsForFolders(ItemDescriptor item)
        {
            var descriptor = new ObjectDescriptor
                {
                    Path = new DavPath(item.Path)
                };

            return foldersService.DocumentTags(descriptor).GetAwaiter().GetResult().Select(tag =>
                new Tag
                    {
                        Id = tag.Id,
                        DisplayName = tag.DisplayName,
                        Namespace = tag.Namespace,
                        Name = tag.Name,
                        IsRequired = tag.IsRequired,
                        IsPicklist = tag.IsPicklist,
                        PickValues = tag.PossibleValues?.ToDictionary(k => k.Value?.ToString(), v => v.Title?.ToString()),
                        Type = GetTagType(tag.IsMultiline, tag.Type)
                    }).ToList();
        }

        /// <summary>
        /// Converts a service tag type to the plugin TagType. The multiline flag is checked first,
        /// so a multiline tag of any underlying type maps to StringMultiline; a type with no case
        /// here throws ArgumentOutOfRangeException.
        /// </summary>
        private TagType GetTagType(bool isMultiline, Services.Models.Tags.TagType tagType)
        {
            if (isMultiline)
                return TagType.StringMultiline;

            switch (tagType)
            {
                case Services.Models.Tags.TagType.String:
                    return TagType.String;

                case Services.Models.Tags.TagType.Integer:
                    return TagType.Integer;

                case Services.Models.Tags.TagType.Decimal:
                    return TagType.Decimal;

                case Services.Models.Tags.TagType.Date:
                    return TagType.Date;

                case Services.Models.Tags.TagType.UserName:
                    return TagType.UserName;

                case Services.Models.Tags.TagType.FileSize:
                    return TagType.FileSize;

                case Services.Models.Tags.TagType.Template:
                    return TagType.Template;
                
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reads tag values from the folders service for folders and from the documents service for
        /// documents, chosen by the caller's IsFolder flag rather than by the path.
        /// </summary>
        public Dictionary<string, object> GetTags(ItemDescriptor item)
        {
            var descriptor = new ObjectDescriptor
                {
                    Path = new DavPath(item.Path)
                };

            List<TagValue> tagValues = item.IsFolder
                ? foldersService.FolderTagValues(descriptor).GetAwaiter().GetResult()
                : documentsService.DocumentTagValues(descriptor)
                    .GetAwaiter().GetResult();

            var result = new Dictionary<string, object>();
            // Repeated tag ids are allowed: the later value overwrites the earlier one, so ids
            // "a"=1 then "a"=2 leave "a"=2.
            foreach (TagValue tag in tagValues)
            {
                if (result.ContainsKey(tag.Id))
                    result[tag.Id] = tag.Value;
                else
                    result.Add(tag.Id, tag.Value);
            }
            
            // The DAV:comment key is always present in the result, holding null when the item has
            // no comment value.
            if (!result.ContainsKey("DAV:comment"))
                result.Add("DAV:comment", null);

            return result;
        }

        /// <summary>
        /// Turns the dictionary into TagValue entries and writes them through the folders service
        /// for folders or through the version service for documents; nothing is returned.
        /// </summary>
        public void SetTags(ItemDescriptor item, Dictionary<string, object> tagValues)
        {
            var descriptor = new ObjectDescriptor
                {
                    Path = new DavPath(item.Path)
                };

            var tags = tagValues.Select(pair => new TagValue
                {
                    Id = pair.Key,
                    Value = pair.Value
                }).ToList();

            if (item.IsFolder)
            {
                foldersService.SetFoldersTags(new UpdateFoldersTags
                    {
                        FoldersToUpdate = new List<ObjectDescriptor> {descriptor},
                        SetTags = tags
                    }).GetAwaiter().GetResult();
            }
            else
            {
                versionService.UpdateTags(new List<UpdateObjectTags>
                    {
                        new UpdateObjectTags
                            {
                                ObjectToUpdate = descriptor,
                                SetTags = tags
                            }
                    }, null).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Fetches tags for many items at once. Descriptors are split by the type each
        /// ObjectDescriptor reports for its path: documents go to the documents service, everything
        /// else to the folders service, and the folder results are merged into the document
        /// dictionary.
        /// </summary>
        public Dictionary<ItemDescriptor, Dictionary<string, object>> GetItemsTags(List<ItemDescriptor> items)
        {
            var descriptors = items.Select(item => new ObjectDescriptor { Path = new DavPath(item.Path) })
                .ToList();
    
           // Both service calls run inside one Task.Run so they are awaited in sequence on a pool
           // thread, and the caller blocks on the combined result.
           var allItemWithTags = Task.Run(async () =>
            {
                var docs = await documentsService.DocumentsTagValues(
                    descriptors.Where(x => x.Type == ObjectType.Document).ToList());

                var folders = await foldersService.FoldersTagValues(
                    descriptors.Where(x => x.Type != ObjectType.Document).ToList());

                foreach (KeyValuePair<ObjectDescriptor, List<TagValue>> item in folders)
                {
                    docs.Add(item.Key, item.Value);
                }

                return docs;
            }).GetAwaiter().GetResult();

             var result = new Dictionary<ItemDescriptor, Dictionary<string, object>>();
            
            // Each item's tags are flattened as in GetTags, with later duplicates winning and
            // DAV:comment added as null when missing.
            foreach (var item in allItemWithTags)
            {
                var tags = new Dictionary<string, object>();
                
                foreach (TagValue tag in item.Value)
                {
                    if (tags.ContainsKey(tag.Id))
                        tags[tag.Id] = tag.Value;
                    else
                        tags.Add(tag.Id, tag.Value);
                }

                if (!tags.ContainsKey("DAV:comment")) 
                    tags.Add("DAV:comment", null);

                // The returned keys are new ItemDescriptor instances built from the service paths,
                // with the folder flag taken from the service descriptor's type rather than from
                // the caller's items.
                result.Add(new ItemDescriptor(item.Key.Path.ToString(), item.Key.Type != ObjectType.Document), tags);
            }

            return result;
        }

        /// <summary>
        /// Removes the named tags: folders through a folder properties save carrying RemoveTags,
        /// documents through the version service's tag update.
        /// </summary>
        public void RemoveTags(ItemDescriptor item, List<string> tags)
        {
            var descriptor = new ObjectDescriptor
                {
                    Path = new DavPath(item.Path)
                };

            if (item.IsFolder)
            {
                foldersService.Save(new FolderProperties
                    {
                        ObjectToUpdate = descriptor,
                        RemoveTags = tags
                    }).GetAwaiter().GetResult();
            }
            else
            {
                versionService.UpdateTags(new List<UpdateObjectTags>
                    {
                        new UpdateObjectTags
                            {
                                ObjectToUpdate = descriptor,
                                RemoveTags = tags
                            }
                    }, null).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Loads full document details and returns each detail tag's id with its value; unlike
        /// GetTags, no DAV:comment entry is added.
        /// </summary>
        public Dictionary<string, object> GetDetails(ItemDescriptor item)
        {
            DocumentDetails details = documentsService.Details(new ObjectDescriptor
                {
                    Path = new DavPath(item.Path)
                }).GetAwaiter().GetResult();

            return details.Tags.ToDictionary(x => x.Tag.Id, x => x.Value);
        }

        /// <summary>
        /// Returns null when the active tab has no selection object; otherwise each selected item
        /// becomes a NamedDescriptor whose folder flag is true for any type other than Document.
        /// </summary>
        public IList<NamedDescriptor> SelectedItems()
        {
            return tabsService.ActiveSelection?.Select(item => new NamedDescriptor(item.Path.ToString(), item.Name, item.Type != Services.Models.ObjectType.Document)).ToList();
        }

        /// <summary>
        /// Returns the active tab's root as a folder descriptor named through the file system
        /// helper, or null when there is no root folder.
        /// </summary>
        public NamedDescriptor ActiveTabRootFolder()
        {
            ExtendedObjectDescriptor root = tabsService.RootFolder;

            if(root != null)
            {
                return new NamedDescriptor(root.Path.ToString(), fileSystemHelper.FolderName(root.Path.ToString()), true);
            }
            return null;
        }

        /// <summary>
        /// Returns null when the path has no parent descriptor; otherwise the parent path with a
        /// folder flag derived from the parent's type.
        /// </summary>
        public ItemDescriptor GetParent(ItemDescriptor item)
        {
            var descriptor = new ObjectDescriptor
            {
                Path = new DavPath(item.Path)
            };

            return descriptor.Parent==null
                ? null
                : new ItemDescriptor(descriptor.Parent.Path.ToString(), descriptor.Parent.Type != ObjectType.Document);
        }

        /// <summary>
        /// Lists the immediate children of a folder through a property-find request that asks only
        /// for DAV:displayname.
        /// </summary>
        public IList<NamedDescriptor> GetChildren(ItemDescriptor item)
        {
            var properties = new List<PropertyToFind>
            {
                new PropertyToFind
                {
                    Namespace = "DAV:",
                    Name = "displayname"
                }
            };

            // Depth.Children lists the folder together with its direct children; the entry for the
            // folder itself is skipped below. The name is the displayname property, and it is null
            // when the server returns none.
            var items = propertiesFinder.PropertyFind(item.Path, Depth.Children, properties).GetAwaiter().GetResult();

            var result = new List<NamedDescriptor>();
            foreach (FoundObject file in items)
            {
                if (file.Path.ToString() == item.Path)
                {
                    continue;
                }

                var descriptor = new ObjectDescriptor { Path = file.Path };
                // The folder flag comes from the type of an ObjectDescriptor built on the found
                // path; the name is the first found property, which here can only be the display
                // name.
                result.Add(new NamedDescriptor(file.Path.ToString(), file.FoundProperties.FirstOrDefault()?.Value?.ToString(), descriptor.Type != ObjectType.Document));
            }

            return result;
        }

        /// <summary>
        /// Opens a path either in a new tab or in the active tab. A null item or empty path returns
        /// failure with no error message; access requires CanOpen to succeed or the user to be an
        /// administrator.
        /// </summary>
        public PluginResult BrowseItem(ItemDescriptor item, bool openNewTab)
        {
            var result = new PluginResult(false);

            if (item != null && !string.IsNullOrEmpty(item.Path))
            {
                var descriptor = new ObjectDescriptor() { Path = new DavPath(item.Path) };

                // CanOpen is awaited before the admin check, so the service is asked even for
                // administrators.
                if (accessService.CanOpen(descriptor).GetAwaiter().GetResult() || context.IsAdmin)
                {
                    if (openNewTab)
                    {
                        // Opening in a new tab is only requested through the message hub; success
                        // means the request was published, not that the tab opened.
                        messageHub.Publish(new OpenTabRequested
                        {
                            Path = descriptor.Path.ToString()
                        });

                        result.Success = true;
                    }
                    else
                    {
                        // Showing in the current tab needs an active tab id, which is cast from
                        // its nullable form only after this check.
                        if (tabsService.ActiveTabId != null)
                        {
                            messageHub.Publish(new ShowFolderRequested
                            {
                                TabId = (Guid)tabsService.ActiveTabId,
                                Folder = descriptor,
                                IsAdmin = foldersService.FolderIsAdmin(descriptor).GetAwaiter().GetResult()
                            });

                            result.Success = true;
                        }
                        else
                        {
                            result.ErrorMessage = "No tab opened";
                        }
                    }
                }
                else
                {
                    // Both a missing path and a lack of access end up with this
                    // folder-does-not-exist message.
                    result.ErrorMessage = CoreTerms.BrasaRioTab_Message_FolderDoesNotExist;
                }
            }

            return result;
        }

        /// <summary>
        /// Publishes a selection request for the given paths; the method returns as soon as the
        /// message is sent and gives no result.
        /// </summary>
        public void SelectItems(IList<ItemDescriptor> items)
        {
            messageHub.Publish(new SelectionChangeRequest
            {
                ObjectsToSelect = items.Select(x => new ObjectDescriptor
                {
                    Path = new DavPath(x.Path)
                }).ToList()
            });
        }

        /// <summary>
        /// Maps the server path to its local working-copy file name and returns it only when that
        /// file exists on disk, otherwise null.
        /// </summary>
        public string LocalPath(ItemDescriptor item)
        {
            string localPath = fileSystemHelper.LocalName(new ObjectDescriptor {Path = new DavPath(item.Path)});

            return File.Exists(localPath) ? localPath : null;
        }

        /// <summary>
        /// Returns the fixed path of the master snippets folder as a string.
        /// </summary>
        public string SnippetMasterFolderPath()
        {
            return ObjectDescriptors.MasterDocumentsSnippets.Path.ToString();
        }

        /// <summary>
        /// Builds the snippets folder path for the current user name from the context.
        /// </summary>
        public string SnippetUserFolderPath()
        {
            return ObjectDescriptors.UserSnippets(UserName()).Path.ToString();
        }

        /// <summary>
        /// Downloads several items through the version service with a file-operation helper named
        /// "download", collecting the local paths of the changed objects. Success is true only if
        /// at least one object changed.
        /// </summary>
        public FilesPluginResult DownloadToTempFolder(List<ItemDescriptor> items, string tempFolder)
        {
            var result = new FilesPluginResult
            {
                Success = false
            };

            try
            {
                var operationHelper = new FileOperationHelper(dialogsService, fileSystemHelper, "download");

                VersionResult versionResult = versionService.Download(items.Select(x => new ObjectDescriptor
                    {
                        Path = new DavPath(x.Path)
                    }), null, null, operationHelper, false, tempFolder)
                    .GetAwaiter().GetResult();

                result.Success = versionResult.ChangedObjects.Any();

                // With no temp folder the files land in the local working copy, so local paths are
                // returned. With a temp folder the paths of the files written into it are returned.
                result.FilesPaths = string.IsNullOrEmpty(tempFolder) 
                    ? versionResult.ChangedObjects.Select(x => fileSystemHelper.LocalName(x)).ToList()
                    : versionResult.ChangedObjects.Select(x => Path.Combine(tempFolder, Path.GetFileName(fileSystemHelper.LocalName(x)))).ToList();

                // Finalizing and reading the log path happen only when the download did not throw;
                // on an exception LogFilePath is left unset and only ErrorMessage is filled.
                operationHelper.FinalizeOperation();
                result.LogFilePath = operationHelper.LogFilePath;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Downloads a single document version through the version service and returns its path. A
        /// Forbidden service error is reported with a localized restriction message; any other
        /// exception passes its own message.
        /// </summary>
        public FilePluginResult DownloadToTempFolder(ItemDescriptor item)
        {
            var result = new FilePluginResult
            {
                Success = false
            };

            try
            {
                string path = versionService.DownloadVersion(new ObjectDescriptor
                    {
                        Path = new DavPath(item.Path)
                    }, null, false,true)
                    .GetAwaiter().GetResult();

                result.Success = true;
                result.FilePath = path;
            }
            catch (ServiceException e) when (e.Kind == ServiceExceptionKind.Forbidden)
            {
                result.ErrorMessage = ClientTerms.PluginApi_DownloadRestrictionsExceeded;
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Produces a PDF at the destination. A source with a .pdf extension, in any letter case,
        /// is copied page by page into a new document; any other source is converted by the preview
        /// helper. Success means a non-empty path came back.
        /// </summary>
        public FilePluginResult ConvertToPDF(string sourcePath, string destinationPath)
        {
            var result = new FilePluginResult
            {
                Success = false
            };

            try
            {
                var ext = fileSystemHelper.FileExtension(sourcePath);

                if(string.Compare(ext, ".pdf", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    var destinationDocument = Patagames.Pdf.Net.PdfDocument.CreateNew();
                    var sourceDocument = Patagames.Pdf.Net.PdfDocument.Load(sourcePath);
                    
                    // The page range string spans all source pages: a 12-page source gives "1-12".
                    destinationDocument.Pages.ImportPages(sourceDocument, $"1-{sourceDocument.Pages.Count}");
                    // Saved with NoIncremental, so the destination is written as a complete file.
                    destinationDocument.Save(destinationPath, SaveFlags.NoIncremental);
                    
                    result.FilePath = destinationPath;
                }
                else
                {
                    result.FilePath = previewHelper.ConvertDocument(sourcePath, destinationPath);
                }

                result.Success = !string.IsNullOrEmpty(result.FilePath);
            }
            catch (Exception e)
            {
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Checks out one document. It returns failure at once when disconnected or read-only, and
        /// also when the item is null, has an empty path or is not a document, without setting an
        /// error message in those cases.
        /// </summary>
        public PluginResult CheckOut(ItemDescriptor item, CheckOutParameters parameters)
        {
            var result = new PluginResult(false);

            if(!IsConnected || IsReadOnly)
                return result;

            if (item != null && !string.IsNullOrEmpty(item.Path))
            {
                var descriptor = new ObjectDescriptor {Path = new DavPath(item.Path)};

                if (descriptor.Type == ObjectType.Document)
                {
                    // A path with characters the helper rejects fails with a localized message
                    // before any service call or progress display starts.
                    if (!EncodingHelper.CheckPathIllegalCharacters(descriptor.Path.ToString()))
                    {
                        result.ErrorMessage = ServicesTerms.VersionService_IllegalCharactersCheckOutInSingleFile;
                        return result;
                    }

                    // When DisplayDialogs is false the progress, download and operation helpers
                    // are all null, so the version service works without any UI.
                    IProgress progress = parameters.DisplayDialogs ? progressHelper.StartProgress() : null;

                    var downloadHelper = parameters.DisplayDialogs
                        ? new DownloadHelper(dialogsService, fileSystemHelper, parameters.AskOnOverwrite)
                        : null;

                    var operationHelper = parameters.DisplayDialogs
                        ? new FileOperationHelper(dialogsService, fileSystemHelper,
                            ClientTerms.FileOperationHelper_CheckOutOperationName)
                        : null;

                    try
                    {
                        VersionResult versionResult = RunAsync(versionService.CheckOut(new[] {descriptor},
                            progress,
                            downloadHelper, operationHelper));

                        // The checked-out file is opened only when requested and when exactly one
                        // changed object came back and it is a document.
                        if (parameters.OpenCheckedOutFile
                            && versionResult !=null 
                            && versionResult.ChangedObjects.Count == 1
                            && versionResult.ChangedObjects[0].Type == ObjectType.Document)
                            OpenFile(versionResult.ChangedObjects[0]);

                        // Null-conditional access makes a null result or a null ChangedObjects
                        // list count as failure.
                        result.Success = versionResult?.ChangedObjects?.Count > 0;
                    }
                    finally
                    {
                        // The progress display is completed in finally so it closes even when the
                        // check-out throws; the exception itself still reaches the caller.
                        progress?.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Checks in one document under the same connection, read-only, null and document-type
        /// rules as CheckOut, with an upload helper only when dialogs are shown.
        /// </summary>
        public PluginResult CheckIn(ItemDescriptor item, OperationParameters parameters)
        {
            var result = new PluginResult(false);

            if (!IsConnected || IsReadOnly)
                return result;

            if (item != null && !string.IsNullOrEmpty(item.Path))
            {
                var descriptor = new ObjectDescriptor {Path = new DavPath(item.Path)};

                if (descriptor.Type == ObjectType.Document)
                {
                    IProgress progress = parameters.DisplayDialogs ? progressHelper.StartProgress() : null;

                    var helper = parameters.DisplayDialogs
                        ? new UploadHelper(dialogsService, fileSystemHelper)
                        : null;

                    try
                    {
                        VersionResult versionResult = RunAsync(versionService.CheckIn(new[] {descriptor}, false, progress, helper, null));

                        if (parameters.RefreshView)
                        {
                            // Refreshes with the items marked as not checked out, targeting the
                            // checked-out left bar, the list view and the details panel, but not
                            // recent documents or favourites.
                            RefreshView(versionResult?.ChangedObjects, false, false, false, true, false, true, true);
                        }

                        result.Success = versionResult?.ChangedObjects?.Count > 0;
                    }
                    finally
                    {
                        progress?.Complete();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Uploads a local file into a folder. If the target document already exists it appends a
        /// new version only when MergeExisting is set and the content has changed; otherwise the
        /// file is copied next to the local working copy and added. Returns the new document's
        /// descriptor, or null.
        /// </summary>
        public ItemDescriptor Add(string path, ItemDescriptor destination, Dictionary<string, object> tagValues, AddParameters parameters)
        {
            if (!IsConnected || IsReadOnly)
                return null;

            if (!string.IsNullOrEmpty(path) && !string.IsNullOrEmpty(destination?.Path))
            {
                ObjectDescriptor resultDescriptor = null;

                // Progress starts before the existence check, so it is shown for both the merge
                // and the add branch and is completed after them.
                IProgress progress = parameters.DisplayDialogs ? progressHelper.StartProgress() : null;

                var folderDescriptor = new ObjectDescriptor() { Path = new DavPath(destination.Path) };
                var documentName = fileSystemHelper.DocumentName(path);
                // The document path is the folder path with the file's document name appended
                // directly, so the destination path must end with a slash: "/Docs/" and "a.txt"
                // give "/Docs/a.txt".
                var documentDescriptor = new ObjectDescriptor() { Path = new DavPath($"{folderDescriptor.Path}{documentName}") };

                // A null tag dictionary becomes an empty list, so the later calls always get a tag
                // collection.
                var tags = tagValues == null
                    ? new List<TagValue>()
                    : tagValues.Select(pair => new TagValue {Id = pair.Key, Value = pair.Value}).ToList();

                if (RunAsync(documentsService.AnyExistingDocuments(new List<ObjectDescriptor>
                {
                    documentDescriptor
                }, null)))
                {
                    if (parameters.MergeExisting)
                    {
                       
                        // The merge goes ahead only if the version service reports this local file
                        // as changed against the existing document; an unchanged file leaves
                        // resultDescriptor null and the method returns null.
                        if (RunAsync(versionService.FilterChangedDocuments(new Dictionary<string, ObjectDescriptor>
                                {
                                    {path, documentDescriptor}
                                },
                                progress)).Count > 0)
                        {
                            var updateTags = new UpdateObjectTags {ObjectToUpdate = documentDescriptor, SetTags = tags};

                            UploadHelper uploadHelper = parameters.DisplayDialogs
                                ? new UploadHelper(dialogsService, fileSystemHelper)
                                : null;

                            // The new version is uploaded with the file's bytes and the tag update
                            // in the same call, so tags are set on the version being created.
                            VersionResult versionResult = RunAsync(versionService.AppendNewVersion(
                                documentDescriptor,
                                fileSystemHelper.ReadFileContent(path), progress, uploadHelper,
                                new List<UpdateObjectTags> {updateTags}));

                            if (versionResult.ChangedObjects.Any())
                            {
                                resultDescriptor = versionResult.ChangedObjects[0];
                            }
                        }
                    }
                }
                else
                {
                    // The local copy is placed in the working-copy folder that corresponds to the
                    // target document, overwriting any file already there, before the add is sent
                    // to the server.
                    var destFile = fileSystemHelper.GetParentPath(fileSystemHelper.LocalName(documentDescriptor)) + "\\" + documentName;
                    fileSystemHelper.CopyFile(path, destFile, true);

                    List<ObjectDescriptor> resultList;

                    try
                    {
                        resultList =
                            RunAsync(documentsService.AddExistingFiles(new List<string> { path }, folderDescriptor, tags,
                                progress));
                    }
                    catch (Exception)
                    {
                        // On a failed add, the progress is completed and null is returned.
                        progress?.Complete();
                        return null;
                    }
                    

                    if (resultList != null && resultList.Any())
                    {
                        resultDescriptor = resultList[0];
                    }
                }

                progress?.Complete();

                // Only a successful add or merge refreshes the recent documents list and the list
                // view; the returned descriptor is always marked as a document.
                if (resultDescriptor != null)
                {
                    if (parameters.RefreshView)
                    {
                        RefreshView(new List<ObjectDescriptor>{ resultDescriptor}, false, false, true, false, false, true, false);
                    }
                    return new ItemDescriptor(resultDescriptor.Path.ToString(), false);
                }
            }

            return null;
        }

        /// <summary>
        /// Moves one document to the trash and returns its new trash path. It returns null when
        /// disconnected, for an empty path, for items already under /Trash/, for folders, for
        /// checked-out documents, and when the trash service refuses removal.
        /// </summary>
        public ItemDescriptor MoveToTrash(ItemDescriptor item, OperationParameters parameters)
        {
            if(!IsConnected)
                return null;

            if(string.IsNullOrEmpty(item?.Path) || item.Path.StartsWith("/Trash/"))
                return null;

            var descriptor = new ObjectDescriptor
            {
                Path = new DavPath(item.Path)
            };

            // The checked-out state is read from the document details before the type and removal
            // checks are evaluated.
            bool isCheckedOut = IsDocumentCheckedOut(descriptor).GetAwaiter().GetResult();

            if (descriptor.Type == ObjectType.Document
                && !isCheckedOut
                && trashService.CanBeRemoved(descriptor))
            {
                IProgress progress = parameters.DisplayDialogs ? progressHelper.StartProgress() : null;

                var operationHelper = parameters.DisplayDialogs
                    ? new FileOperationHelper(dialogsService, fileSystemHelper,
                        ClientTerms.FileOperationHelper_MoveToTrashOperationName)
                    {
                        ErrorDialogTitle = ClientTerms.FileOperationHelper_MoveToTrash_ErrorTitle,
                        ErrorDialogMessage = ClientTerms.FileOperationHelper_MoveToTrash_ErrorMessage,
                        OperationCompletedMessage = ClientTerms.FileOperationHelper_MoveToTrash_CompleteMessage
                    }
                    : null;
                try
                {
                    List<MovedObjectDescriptor> result = RunAsync(trashService.MoveTo(new List<ObjectDescriptor> {descriptor}, progress,
                        operationHelper));

                    // Only a result with exactly one moved object yields a descriptor; any other
                    // count falls through to null after the progress is completed.
                    if (result != null && result.Count == 1)
                    {
                        return new ItemDescriptor(result[0].Path.ToString(), false);
                    }
                   
                }
                finally
                {
                    progress?.Complete();
                }
            }

            return null;
        }

        /// <summary>
        /// Sends refresh requests for the chosen panels on the UI thread. Nothing is sent when
        /// there are no changed objects, unless allItemsRefresh is set; in that case the messages
        /// carry null instead of the changed list.
        /// </summary>
        private void RefreshView(List<ObjectDescriptor> changedObjects, bool isItemsCheckedOut, bool allItemsRefresh,
            bool refreshRecent, bool refreshCheckedOut, bool refreshFavourites, bool refreshListView, bool refreshDetails)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                if ((changedObjects == null || changedObjects.Count <= 0)
                    && !allItemsRefresh)
                    return;

                // Each changed path is sent with the same checked-out flag, given by the caller
                // for the whole batch.
                var changedItems = changedObjects?.Select(o => new ChangedItem
                    {Path = o.Path, IsCheckedOut = isItemsCheckedOut}).ToList();

                if (refreshRecent)
                {
                    messageHub.Publish(new LeftBarUpdateRequest
                    {
                        Collection = LeftBarCollection.RecentDocuments,
                        ChangedObjects = allItemsRefresh ? null : changedItems
                    });
                }

                if (refreshCheckedOut)
                {
                    messageHub.Publish(new LeftBarUpdateRequest
                    {
                        Collection = LeftBarCollection.CheckedOut,
                        ChangedObjects = allItemsRefresh ? null : changedItems
                    });
                }

                if (refreshFavourites)
                {
                    messageHub.Publish(new LeftBarUpdateRequest
                    {
                        Collection = LeftBarCollection.Favourites,
                        ChangedObjects = allItemsRefresh ? null : changedItems
                    });
                }

                if (refreshListView)
                {
                    // Without an active tab the refresh goes out with Guid.Empty as the tab id.
                    messageHub.Publish(new RefreshRequested
                    {
                        TabId = tabsService.ActiveTabId ?? Guid.Empty,
                        SelectedItems = allItemsRefresh ? null : changedObjects,
                        RefreshTarget = RefreshPanels.ListView
                    });
                }
                if (refreshDetails)
                {
                    messageHub.Publish(new TabChangeRequest
                    {
                        TabId = tabsService.ActiveTabId ?? Guid.Empty,
                        Action = TabAction.RefreshDetailsRequested
                    });
                }

            }));
        }

        private void OpenFile(ObjectDescriptor document)
        {
            string path = fileSystemHelper.LocalName(document);

            // The local path is checked for a known extension: a known one opens directly, and
            // an unknown one through the open-with chooser.
            if (document != null && Code.ServiceProviders.Application.IsKnowExtension(path))
                Code.ServiceProviders.Application.OpenFile(path);
            else
                Code.ServiceProviders.Application.OpenFileWith(path);
        }

        /// <summary>
        /// Awaits the document details and returns their checked-out flag.
        /// </summary>
        private async Task<bool> IsDocumentCheckedOut(ObjectDescriptor descriptor)
        {
            DocumentDetails details = await documentsService.Details(descriptor);
            return details.IsCheckedOut;
        }

        /// <summary>
        /// The settings and temp-folder methods are part of the interface but always throw
        /// NotSupportedException here.
        /// </summary>
        public string GetSetting(string key)
        {
            throw new NotSupportedException();
        }

        public void SetSetting(string key, string value)
        {
            throw new NotSupportedException();
        }

        public string GetTempFolderPath()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shows an information dialog on the UI thread only while the main window is the shell;
        /// otherwise the message is dropped and the call still returns normally.
        /// </summary>
        public void ShowMessage(string title, string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
                {
                    if (Application.Current.MainWindow is ShellView)
                    {
                        dialogsService.Information(new InformationParameters
                        {
                            Title = title,
                            Text = message
                        });
                    }
                });
        }

        /// <summary>
        /// Converts the plugin notification type and publishes a notification request on the UI
        /// thread; an unknown type throws from the conversion inside the dispatcher call.
        /// </summary>
        public void ShowNotification(BrasaRio.Pipeline.HostViews.Messages.NotificationType type, string title, string message)
        {
            Application.Current.Dispatcher.Invoke(() =>
                {
                    messageHub.Publish(new ShowNotificationRequested
                    {
                        Type = ConvertNotificationType(type),
                        Title = title,
                        Message = message
                    });
                });
        }

        /// <summary>
        /// Runs the confirmation on the UI thread and returns the user's choice. If the main window
        /// is not the shell, no dialog appears and the result stays true.
        /// </summary>
        public bool ShowConfirmation(BrasaRio.Pipeline.HostViews.Messages.ConfirmationParameters parameters)
        {
            return Application.Current.Dispatcher.Invoke(() =>
                {
                    var dialogResult = true;
                    if (Application.Current.MainWindow is ShellView)
                    {
                        // The dialog is modal: Confirmation returns after it closes, by which time
                        // the confirm or cancel callback has run.
                        dialogsService.Confirmation(new BrasaRio.Client.Core.Models.ConfirmationParameters
                        {
                            Title = parameters.Title,
                            Text = parameters.Message,
                            ButtonText = parameters.ConfirmButtonText,
                            ButtonCloseText = parameters.CancelButtonText,
                            ConfirmCallback = () =>
                            {
                                dialogResult = true;
                            },
                            CancelCallback = () =>
                            {
                                dialogResult = false;
                            }
                        });
                    }

                    return dialogResult;
                });
        }
        /// <summary>
        /// Opens the choose-option dialog on the UI thread and returns whatever the dialog has
        /// stored in the parameters' Result once Open returns.
        /// </summary>
        public string ShowChooseMessage(OptionsParameters parameters)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                var alertParameters = new ChooseOptionParameters()
                {
                    Title = parameters.Title,
                    Message = parameters.Message,
                    OptionsList = parameters.OptionsList?.ToList()
                };

                dialogsService.Open(Dialog.ChooseOption, alertParameters);

                return alertParameters.Result;
            });
        }
        
        /// <summary>
        /// Printing is dispatched to the UI thread and waited for synchronously.
        /// </summary>
        public void Print(string fileName)
        {
            Application.Current.Dispatcher.Invoke(()=>printHelper.Print(fileName));
        }

        /// <summary>
        /// Opens the add-tags dialog on the UI thread. The callback replaces result; if it never
        /// runs, the originally selected list is returned unchanged.
        /// </summary>
        public List<string> SelectTags(List<string> selected, TagSelectionType selectionType)
        {
            List<string> result = selected;

            Application.Current.Dispatcher.Invoke((Action)(() => dialogsService.Open(Dialog.AddTags, 
                new AddTagsParameters
                    {
                        ActionType = GetActionType(selectionType),
                        ExistingTagIds = selected,
                        RequiredTagIds = new List<string>(),
                        AddCallback = list => result = list
                    })));

            return result;
        }

        /// <summary>
        /// Uses the common file dialog in file mode; on cancel the result is null.
        /// </summary>
        public List<string> SelectFiles(bool multiselect)
        {
            return ShowOpenFileDialog(false, multiselect);
        }

        /// <summary>
        /// Multiselect uses the common dialog in folder-picker mode, which returns null on cancel.
        /// Single selection uses the Windows Forms folder browser owned by the main window and
        /// returns an empty list on cancel or one path on OK.
        /// </summary>
        public List<string> SelectFolders(bool multiselect)
        {
            List<string> resultList = new List<string>();
            if (multiselect)
            {
                resultList = ShowOpenFileDialog(true, multiselect);
            }
            else
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    using var dialog = new System.Windows.Forms.FolderBrowserDialog();
                    using var helper = new DialogWindowHelper(Application.Current.MainWindow);
                    var wrapper = new Win32Wrapper(Application.Current.MainWindow);
                    if (dialog.ShowDialog(wrapper) == System.Windows.Forms.DialogResult.OK)
                    { resultList.Add(dialog.SelectedPath); }
                }));
            }
            return resultList;
        }
        /// <summary>
        /// Builds and shows the common open dialog on the UI thread, requiring existing paths and
        /// file-system items only. Returns all chosen names on OK and null otherwise.
        /// </summary>
        private List<string> ShowOpenFileDialog(bool isFolderPicker, bool multiselect)
        {
            List<string> result = new List<string>();

            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                var dialog = new CommonOpenFileDialog
                {
                    Multiselect = multiselect,
                    IsFolderPicker = isFolderPicker,
                    EnsureFileExists = true,
                    EnsurePathExists = true,
                    EnsureReadOnly = false,
                    EnsureValidNames = true,
                    AllowNonFileSystemItems = false,
                    AllowPropertyEditing = false
                };

                result = dialog.ShowDialog() == CommonFileDialogResult.Ok ? dialog.FileNames.ToList() : null;
            }));

            return result;
        }
        
        /// <summary>
        /// Starts a client progress display and wraps it in a PluginProgress for the plugin to
        /// drive.
        /// </summary>
        public IProgressHostView StartProgress()
        {
            return new PluginProgress(progressHelper.StartProgress());
        }

        /// <summary>
        /// Maps each tag selection type to the add-tags dialog action; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private AddTagsActionType GetActionType(TagSelectionType selectionType)
        {
            switch (selectionType)
            {
                case TagSelectionType.DocumentTags:
                    return AddTagsActionType.AddDocumentTags;

                case TagSelectionType.FolderTags:
                    return AddTagsActionType.AddFolderTags;

                case TagSelectionType.MergeTags:
                    return AddTagsActionType.AddMergeTags;

                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionType), selectionType, null);
            }
        }

        /// <summary>
        /// Returns the view shown in the active tab: finds the active tab, takes its search id and
        /// looks it up in the full view list. Returns null when there is no active tab, the tab has
        /// no search, or no view has that id.
        /// </summary>
        public NamedDescriptor GetActiveView()
        {
            NamedDescriptor result = null;

            if(tabsService.ActiveTabId != null)
            {
                Tab tab = tabsService.OpenedTabs?.FirstOrDefault(x => x.TabId == tabsService.ActiveTabId);

                if(tab?.Search != null)
                {
                    string viewId = tab.Search.Id;

                    Services.Models.ViewListItem view = viewsService.List().GetAwaiter().GetResult().FirstOrDefault(x => x.Id == viewId);

                    if(view != null)
                    {
                        result = new NamedDescriptor(view.Path.ToString(), view.Name, false);
                    }
                }
            }
            return result;
        }

        public List<NamedDescriptor> AllViews()
        {
            return viewsService.List().GetAwaiter().GetResult().Select(view 
                => new NamedDescriptor(view.Path.ToString(), view.Name, false)).ToList();
        }

        /// <summary>
        /// Loads a stored view, replaces its scope with the given folder and caps its limit at
        /// MaxSearchLimit before running the search.
        /// </summary>
        public BrasaRio.Pipeline.HostViews.PluginResults.SearchResult RunView(NamedDescriptor viewItem, ItemDescriptor scope, int limit)
        {
            var scopeDescriptor = new ObjectDescriptor { Path = new DavPath(scope.Path) };

            View view = viewsService.Load(viewItem.Path).GetAwaiter().GetResult();
            view.SearchCriteria.Scope = scopeDescriptor;
            view.SearchCriteria.ResultLimit = Math.Min(MaxSearchLimit, limit);

            Services.Models.Search.SearchResult searchResult = searchService.Search(view.SearchCriteria).GetAwaiter().GetResult();

            return CreateSearchResultFromListView(searchResult.SearchResults);
        }

        /// <summary>
        /// Builds service search criteria from the plugin request. Column ids are matched against
        /// all known tags, so unknown ids are dropped and the columns come back in the order of the
        /// tags service list, not in the requested order.
        /// </summary>
        public BrasaRio.Pipeline.HostViews.PluginResults.SearchResult RunSearch(BrasaRio.Pipeline.HostViews.Models.SearchCriteria search)
        {
            List<ITag> allTags = tagsService.AllTags().GetAwaiter().GetResult();
            var columnTagIds = search.Columns.Select(x => x.Id).ToList();

            SearchCriteria searchCriteria = new SearchCriteria()
                {
                    Scope = new ObjectDescriptor { Path = new DavPath(search.Scope.Path) },
                    Columns = allTags.Select(x=>x.Descriptor).Where(tag => columnTagIds.Contains(tag.Id)).ToList(),
                    Type = SearchConditionsHelper.Convert(search.Type),
                    Conditions = search.Conditions?.Select(SearchConditionsHelper.Convert).ToList(),
                    ObjectType = SearchConditionsHelper.Convert(search.ObjectType),
                    ResultLimit = Math.Min(MaxSearchLimit, search.ResultLimit),
                    CanLoadMore = search.CanLoadMore,
                };

            Services.Models.Search.SearchResult searchResult = searchService.Search(searchCriteria).GetAwaiter().GetResult();
            return CreateSearchResultFromListView(searchResult.SearchResults);
        }
    
        /// <summary>
        /// Lists all templates from the folders service as folder descriptors named by their
        /// display names.
        /// </summary>
        public List<NamedDescriptor> AllTemplates()
        {
            return foldersService.AllTemplates().GetAwaiter().GetResult().Select(x 
                     => new NamedDescriptor(x.Path.ToString(), x.DisplayName, true)).ToList();
        }
        
        /// <summary>
        /// Loads the template by the descriptor's Name, not its Path. Returns null for an unknown
        /// template; otherwise its tag values, with later duplicates overwriting earlier ones.
        /// </summary>
        public Dictionary<string, object> TemplateTags(NamedDescriptor item)
        {
            BrasaRio.Services.Models.Administration.Templates.Template template = templateService.Load(item.Name).GetAwaiter().GetResult();
            if (template == null)
                return null;

            var result = new Dictionary<string, object>();
            foreach (TagValue tag in template.TagValues)
            {
                if (result.ContainsKey(tag.Id))
                    result[tag.Id] = tag.Value;
                else
                    result.Add(tag.Id, tag.Value);
            }

            return result;
        }

        /// <summary>
        /// Creates a folder under the parent and applies a template to it. The name is checked for
        /// illegal characters and the target checked for existence first; both failures return a
        /// message without creating anything.
        /// </summary>
        public FilePluginResult CreateFolderFromTemplate(ItemDescriptor parent, string folderName, NamedDescriptor template)
        {
            var result = new FilePluginResult();

            try
            {
                if (!EncodingHelper.CheckNameIllegalCharacters(folderName))
                {
                    result.ErrorMessage = ClientTerms.InformationDialog_IllegalCharactersInSingleFolder;
                    return result;
                }

                // The new path is the parent path plus the trimmed name and a trailing slash:
                // "/Projects/" and " Alpha " give "/Projects/Alpha/". The parent path must
                // therefore end with a slash.
                var folderDescriptor = new ObjectDescriptor
                    {
                        Path = new DavPath(parent.Path + folderName.Trim() + "/")
                    };

                if (foldersService.FolderAlreadyExists(folderDescriptor).GetAwaiter().GetResult())
                {
                    // The message uses the name as passed in, before trimming.
                    result.ErrorMessage = string.Format(CoreTerms.EditFolder_Message_YouCannotCreateAFolderWithThisName, folderName, parent.Path); 

                    return result;
                }

                // The folder is created before the Save below runs.
                foldersService.Create(folderDescriptor).GetAwaiter().GetResult();

                foldersService.Save(new FolderProperties
                    {
                        ObjectToUpdate = folderDescriptor,
                        TemplatePath = template.Path
                    }).GetAwaiter().GetResult();

                result.FilePath = folderDescriptor.Path.ToString();
                result.Success = true;
            }
            catch (ServiceException e)
            {
                result.ErrorMessage = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Closes the plugin expander's view model and then asks the shell, through the message
        /// hub, to collapse the expander.
        /// </summary>
        public void ClosePluginExpander()
        {
            pluginExpander.Close();

            messageHub.Publish(
                new CommonChangeRequest 
                {
                   Action = CommonAction.CollapsePluginExpander
                });
        }
        
        /// <summary>
        /// Converts a service list view into a plugin search result: each column becomes a Tag
        /// without type data, and each row becomes a named descriptor with a dictionary of its tag
        /// values keyed by tag id.
        /// </summary>
        private BrasaRio.Pipeline.HostViews.PluginResults.SearchResult CreateSearchResultFromListView(Services.Models.ListView listView)
        {
            var result = new BrasaRio.Pipeline.HostViews.PluginResults.SearchResult
                {
                    Columns = listView.Columns.Select(column => new Tag
                        {
                            Id = column.Id,
                            DisplayName = column.DisplayName,
                            Name = column.Name,
                            Namespace = column.Namespace
                        }).ToList(),
                    Items = new List<SearchItem>()
                };

            foreach (Services.Models.ListViewItem item in listView.Items)
            {
                var searchItem = new SearchItem
                    {
                        Item = new NamedDescriptor(item.Path.ToString(), item.Name, item.Type != Services.Models.ObjectType.Document),
                        ColumnValues = item.Tags.ToDictionary(tag => tag.Id, tag => tag.Value)
                    };

                result.Items.Add(searchItem);
            }

            return result;
        }
        /// <summary>
        /// Passes the exception and message template straight to the injected logger at error
        /// level.
        /// </summary>
        public void Error(Exception exception, string messageTemplate)
        {
            logger.Error(exception, messageTemplate);
        }
        /// <summary>
        /// Waits on a service task synchronously. If the wrapping Task.Run already holds an
        /// exception when checked, its inner exception is thrown; otherwise task.Result blocks
        /// until the task finishes, and a fault there arrives wrapped in an AggregateException.
        /// </summary>
        private T RunAsync<T>(Task<T> task)
        {
            Task<T> result = Task.Run(() => task);

            if (result.Exception != null)
            {
                throw result.Exception.InnerException ?? result.Exception;
            }

            return task.Result;
        }
    
        /// <summary>
        /// Maps plugin notification types one-to-one onto client types; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private NotificationType ConvertNotificationType(BrasaRio.Pipeline.HostViews.Messages.NotificationType type)
        {
            return type switch
            {
                BrasaRio.Pipeline.HostViews.Messages.NotificationType.Warning => NotificationType.Warning,
                BrasaRio.Pipeline.HostViews.Messages.NotificationType.Error => NotificationType.Error,
                BrasaRio.Pipeline.HostViews.Messages.NotificationType.General => NotificationType.General,
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
            };
        }
    }
}
