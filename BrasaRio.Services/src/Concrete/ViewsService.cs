/*
 * Manages view definitions stored as XML files in a shared views folder and in a per-user views
 * folder on the server. Listing and loading read local copies located through IFileSystemHelper;
 * saving goes through XmlDocumentHelper, and removal deletes on the server through WebDavHelper
 * and then drops the local copy. Each public method checks its argument outside the try, traces
 * start and end when tracing is on, and passes other failures to HandleException under a scope
 * such as "ViewsService.Load".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;

namespace BrasaRio.Services.Concrete
{
    /// <summary>
    ///     Provides methods for working with Views
    /// </summary>
    public class ViewsService : BaseService, IViewsService
    {
        /// <summary>
        /// Filled with the method name, giving scopes such as "ViewsService.Save" for tracing and
        /// error handling.
        /// </summary>
        private const string ScopePrefix = "ViewsService.{0}";
        private readonly Internal.WebDavHelper webDavHelper;
        private readonly Internal.XmlDocumentHelper xmlDocumentHelper;
        private readonly IContext context;
        private readonly IFileSystemHelper fileSystemHelper;
        private readonly Internal.XmlParseHelper xmlParseHelper;

        private readonly Internal.ViewsParseHelper viewsParseHelper;

        /// <summary>
        ///     Initializes a new instance of the ViewsService class.
        /// </summary>
        /// <param name="webDavHelper">The WebDavHelper instance</param>
        /// <param name="context">The current context</param>
        /// <param name="logger">The logger instance</param>
        /// <param name="xmlDocumentHelper">The xml document helper instance</param>
        /// <param name="fileSystemHelper">The filesystem helper instance</param>
        /// <param name="xmlParseHelper">The Xml parse helper instance</param>
        /// <param name="viewsParseHelper">The views parse helper instance</param>
        public ViewsService(Internal.WebDavHelper webDavHelper,
            IContext context, ILogger logger, Internal.XmlDocumentHelper xmlDocumentHelper,
            IFileSystemHelper fileSystemHelper, Internal.XmlParseHelper xmlParseHelper,
            Internal.ViewsParseHelper viewsParseHelper) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.context = context;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.xmlParseHelper = xmlParseHelper;
            this.viewsParseHelper = viewsParseHelper;
        }

        /// <summary>
        ///     Gets the list of available views
        /// </summary>
        /// <returns></returns>
        public async Task<List<ViewListItem>> List()
        {
            var scope = string.Format(ScopePrefix, nameof(List));

            try
            {
                // The start is recorded only when tracing is on; when an exception is thrown, the
                // end trace is skipped and only HandleException runs.
                var st = IsTracingEnabled ? TraceServiceCallStart(scope) : null;

                var res = await LoadList();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(st, scope);
                }

                return res;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                // Reached only if HandleException returns, in which case the caller gets null
                // instead of a list.
                return null;
            }
        }

        private async Task<List<ViewListItem>> LoadList()
        {
            var list = new List<ViewListItem>();
            // Shared views come first, then the current user's personal views; each group is
            // sorted by name separately, so the combined list is not sorted as a whole.
            list.AddRange(GetViewItems(ObjectDescriptors.Views, ViewType.Shared));
            list.AddRange(GetViewItems(ObjectDescriptors.UserViews(context.UserName), ViewType.Personal));
            // The work is synchronous and is already finished when this wrapped result is
            // returned.
            return await Task.FromResult(list);
        }

        /// <summary>
        ///     Loads and parses the view
        /// </summary>
        /// <param name="path">path to view model</param>
        /// <returns></returns>
        public async Task<View> Load(string path)
        {
            // Checked before the try, so the ArgumentNullException reaches the caller instead of
            // HandleException; Save and Remove follow the same pattern.
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            var scope = string.Format(ScopePrefix, nameof(Load));

            try
            {
                var st = IsTracingEnabled ? TraceServiceCallStart(scope, "Load view " + path) : null;

                // Maps the server path to the local copy's file name; the view is read only from
                // this local copy and is not fetched from the server here.
                var filePath = fileSystemHelper.LocalName(new ObjectDescriptor {Path = new WebDavClient.Models.DavPath(path)});

                if (!fileSystemHelper.CheckFile(filePath).Exists)
                {
                    throw new ServiceException("Could not load view " + path + ". File is not found",
                        ServiceExceptionKind.Error);
                }

                var result = await viewsParseHelper.LoadAndParseView(filePath);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(st, scope);
                }

                return result;
            }
            catch (ServiceException)
            {
                // A ServiceException, including the missing-file error above, is rethrown
                // unchanged instead of being passed to HandleException.
                throw;
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        ///     Saves the view
        /// </summary>
        /// <param name="view">view to be saved</param>
        /// <returns></returns>
        public async Task Save(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            var scope = string.Format(ScopePrefix, nameof(Save));

            try
            {
                var st = IsTracingEnabled ? TraceServiceCallStart(scope, "Save view " + view.Id) : null;

                // The XML is built before a new path is assigned; the view, now carrying its path,
                // is then handed to UpdateDocumentContent.
                var xmlDoc = viewsParseHelper.CreateViewXml(view);

                // Only a view without a path is treated as new; an existing view keeps its path
                // and is written over.
                if (view.Path == null)
                {
                    SetPathForNewView(view);
                }

                await xmlDocumentHelper.UpdateDocumentContent(xmlDoc, view);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(st, scope);
                }
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
            }
        }

        private void SetPathForNewView(View view)
        {
            // Example: a shared view with Id "sales" gets "/BrasaRioConfig/Views/SALES.xml"; a
            // personal one gets the uppercased Id and ".xml" appended directly to the user's views
            // folder path.
            var basePath = view.ViewType == ViewType.Personal
                ? ObjectDescriptors.UserViews(context.UserName).Path.ToString()
                : "/BrasaRioConfig/Views/";
            view.Path = new WebDavClient.Models.DavPath(basePath + view.Id.ToUpperInvariant() + ".xml");
        }

        /// <summary>
        ///     Removes view
        /// </summary>
        /// <param name="item">View to be removed</param>
        /// <returns></returns>
        public async Task Remove(ObjectDescriptor item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            var scope = string.Format(ScopePrefix, nameof(Remove));

            try
            {
                var st = IsTracingEnabled ? TraceServiceCallStart(scope, $"Remove view {item.Path}") : null;

                // The server copy is deleted first, and the local copy is removed only afterwards.
                var deleteRes = await webDavHelper.Client.Delete(item.Path);

                // A failed delete goes through ThrowDeleteException with the server error code;
                // any exception it raises lands in the catch below and skips the local removal.
                if (!deleteRes.Success)
                {
                    ThrowDeleteException(deleteRes.ErrorCode, item.Path.ToString());
                }

                fileSystemHelper.RemoveFile(item, true);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(st, scope);
                }
            }
            catch (Exception ex)
            {
                HandleException(scope, ex);
            }
        }

        private List<ViewListItem> GetViewItems(ObjectDescriptor viewsDescriptor, ViewType viewType)
        {
            var list = new List<ViewListItem>();

            var files = GetViewFilePaths(viewsDescriptor);

            foreach (var fileName in files)
            {
                using (var fs = fileSystemHelper.LoadFile(fileName))
                {
                    // A file that is not well-formed XML makes XDocument.Load throw, which aborts
                    // the whole listing and reaches HandleException in List.
                    var xdoc = XDocument.Load(fs);

                    var listItem = new ViewListItem
                    {
                        Path = new WebDavClient.Models.DavPath(fileSystemHelper.ServerName(fileName)),
                        Name = xmlParseHelper.GetElementValue(xdoc, "name"),
                        Id = xmlParseHelper.GetElementValue(xdoc, "id"),
                        ViewType = viewType
                    };
                    list.Add(listItem);
                }
            }

            // OrderBy with the default string comparer places views whose name is null ahead of
            // named ones.
            return list.OrderBy(v => v.Name).ToList();
        }

        private List<string> GetViewFilePaths(ObjectDescriptor viewsDescriptor)
        {
            var path = fileSystemHelper.LocalName(viewsDescriptor);

            // A missing local folder gives no views for that group instead of an error.
            if (!fileSystemHelper.CheckFolder(path))
            {
                return new List<string>();
            }

            return fileSystemHelper.ListFolderFiles(path);
        }
    }
}
