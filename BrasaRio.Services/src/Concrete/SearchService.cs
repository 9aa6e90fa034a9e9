/*
 * Runs searches against a WebDAV document store. It suggests objects by name through a server-side
 * report, filters tag definitions in memory by name, builds a user pick list, runs criteria-based
 * searches, and supplies the list of result columns. Each public method follows the same steps:
 * check its arguments, build a scope label, time the call only when tracing is on, then call the
 * helpers. A ServiceException is rethrown unchanged, while any other exception goes to
 * HandleException before null is returned. The tag list from TagHelper is used both to translate
 * search conditions and to resolve column descriptors.
 */
using BrasaRio.Localizations;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Search;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Search;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SearchCriteria = BrasaRio.WebDavClient.Models.Search.SearchCriteria;
using SearchParameters = BrasaRio.WebDavClient.Models.Search.SearchParameters;
using SearchResult = BrasaRio.Services.Models.Search.SearchResult;
using SearchType = BrasaRio.WebDavClient.Models.Search.SearchType;

namespace BrasaRio.Services.Concrete
{
    public class SearchService : BaseService, ISearchService
    {
        #region Fields

        /// <summary>
        /// Formatted with the calling method's name, for example "SearchService.Search", to label
        /// trace output and exception handling.
        /// </summary>
        private const string ScopePrefix = "SearchService.{0}";

        private readonly WebDavHelper webDavHelper;
        private readonly TagHelper tagHelper;
        private readonly FoundObjectParseHelper foundObjectParseHelper;
        private readonly SearchHelper searchHelper;
        private readonly UsersAndGroupsHelper usersAndGroupsHelper;
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly ICacheHelper cacheHelper;
        private readonly XmlParseHelper xmlParseHelper;

        private const string UsersCacheKey = "Users";

        #endregion

        public SearchService(
            WebDavHelper webDavHelper,
            TagHelper tagHelper,
            ICacheHelper cacheHelper,
            FoundObjectParseHelper foundObjectParseHelper,
            XmlDocumentHelper xmlDocumentHelper,
            XmlParseHelper xmlParseHelper,
            SearchHelper searchHelper,
            IContext context,
            ILogger logger,
            UsersAndGroupsHelper usersAndGroupsHelper)
            : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.tagHelper = tagHelper;
            this.foundObjectParseHelper = foundObjectParseHelper;
            this.searchHelper = searchHelper;
            this.usersAndGroupsHelper = usersAndGroupsHelper;
            this.cacheHelper = cacheHelper;
            this.xmlDocumentHelper = xmlDocumentHelper;
            // Set once here, before GetSearchColumns reads search.cfg through this helper.
            this.xmlDocumentHelper.RootElementName = "search";
            this.xmlParseHelper = xmlParseHelper;
        }

        /// <summary>
        /// Runs the "$simplesearch$" report, passing the folder path and the text wrapped in
        /// percent signs. For example, "inv" is sent as "%inv%". Each returned row becomes a list
        /// item whose path is built under the searched folder.
        /// </summary>
        public async Task<List<ListViewItem>> SuggestObjects(SimpleSearchParameters simpleSearchParameters)
        {
            if (simpleSearchParameters == null)
            {
                throw new ArgumentNullException(nameof(simpleSearchParameters));
            }

            string scope = string.Format(ScopePrefix, nameof(SuggestObjects));

            try
            {
                Stopwatch stopwatch = null;
                // The stopwatch exists only when tracing is on, and the end trace at the bottom
                // checks the same flag, so it never receives a null stopwatch unless the flag
                // changes in between.
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Search dropdown objects in {simpleSearchParameters.Folder.Path} by '{simpleSearchParameters.Text}'");
                }

                var result = await webDavHelper.Client.RunReport(
                                new DavPath("$simplesearch$"),
                                new Dictionary<string, string>
                                {
                                    { "@{selectedpath}", simpleSearchParameters.Folder.Path.ToString() },
                                    { "@{pattern}", $"%{simpleSearchParameters.Text}%" }
                                });

                if (!result.Success)
                {
                    // This call always throws a ServiceException, so a failed report never reaches
                    // the column parsing below, and the first catch rethrows it unchanged.
                    ThrowRunReportException(result.ErrorCode, simpleSearchParameters);
                }

                // Columns are found by name, not by position. If a column is missing,
                // FirstOrDefault gives null and IndexOf returns -1, so ElementAt throws for every
                // row and the general catch handles it.
                var nameIndex = result.Columns.IndexOf(result.Columns.FirstOrDefault(c => c.Name == "name"));
                var typeIndex = result.Columns.IndexOf(result.Columns.FirstOrDefault(c => c.Name == "type"));

                var found = result.FoundItems.Select(o =>
                {
                    var name = o.ElementAt(nameIndex);

                    return new ListViewItem
                    {
                        Name = name,
                        Path = o.ElementAt(typeIndex) == "folder" ? new DavPath($"{simpleSearchParameters.Folder.Path}{name}/") : new DavPath($"{simpleSearchParameters.Folder.Path}{name}"),
                        IsCheckedOut = false,
                        IsAdminFolder = false
                    };
                }).ToList();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return found;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        /// <summary>
        /// BadRequest and WrongResponseXmlFormat get their own exception kinds. A null code, or any
        /// other code, falls through to the GeneralWebDavError throw at the end, so this method
        /// never returns normally.
        /// </summary>
        private void ThrowRunReportException(BrasaRio.WebDavClient.Models.ErrorCodes.RunReportErrorCode? errorCode, SimpleSearchParameters parameters)
        {
            if (errorCode.HasValue)
            {
                switch (errorCode.Value)
                {
                    case BrasaRio.WebDavClient.Models.ErrorCodes.RunReportErrorCode.BadRequest:
                        throw new ServiceException($"Bad request for simple search in {parameters.Folder.Path} by '{parameters.Text}'", ServiceExceptionKind.BadRequest);
                    case BrasaRio.WebDavClient.Models.ErrorCodes.RunReportErrorCode.WrongResponseXmlFormat:
                        throw new ServiceException($"Xml content was not well formed for simple search in {parameters.Folder.Path} by '{parameters.Text}'", ServiceExceptionKind.WrongXmlContent);
                    default:
                        break;
                }
            }

            throw new ServiceException($"Error while simple search in {parameters.Folder.Path} by '{parameters.Text}'", ServiceExceptionKind.GeneralWebDavError);
        }

        /// <summary>
        /// Returns only queryable tags whose display name contains the text, ignoring case. An
        /// empty string matches every queryable tag, because Contains("") is true.
        /// </summary>
        public async Task<List<ITag>> SuggestTags(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException(nameof(text));
            }

            string scope = string.Format(ScopePrefix, nameof(SuggestTags));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, "Search tags with name that contains '" + text + "'");
                }

                var allTags = await tagHelper.AllTags();

                // Both sides are lowered with the invariant culture, so "Inv" matches a tag shown
                // as "INVOICE" no matter what the current culture is.
                var lowerText = text.ToLowerInvariant();
                var found = allTags
                    .Where(t => t.IsQueryable && t.Descriptor.DisplayName.ToLowerInvariant().Contains(lowerText)).OfType<ITag>()
                    .ToList();

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return found;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        public async Task<List<PickListValue>> GetUsersList()
        {
            string scope = string.Format(ScopePrefix, nameof(GetUsersList));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, null);
                }

                // Each user's login is used as both the shown title and the stored value.
                var list = (await usersAndGroupsHelper.AllUsers()).Select(u => new PickListValue { Title = u.Login, Value = u.Login }).ToList();

                // The "<ANY>" entry is inserted after the user list is built, so it is always
                // first, even when there are no users.
                list.Insert(0, new PickListValue { Value = "<ANY>", Title = "<Any User>" });

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return list;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        public async Task<SearchResult> Search(Models.Search.SearchCriteria criteria)
        {
            if (criteria == null)
            {
                throw new ArgumentNullException(nameof(criteria));
            }

            string scope = string.Format(ScopePrefix, nameof(Search));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, $"Search in {criteria.Scope.Path}");
                }

                List<Tag> allTags = await tagHelper.AllTags();
                // A limit of zero or less means no practical limit. For example, 0 becomes
                // 2147483647 and 50 stays 50. The value used is echoed back in the result.
                int resultLimit = criteria.ResultLimit > 0 ? criteria.ResultLimit : Int32.MaxValue;

                // Null column entries are skipped for the request. The mandatory properties are
                // then appended, so the server returns them even if the caller did not ask for
                // them.
                var propertiesToFind = criteria.Columns.Where(c => c != null).Select(c => new PropertyToFind { Name = c.Name, Namespace = c.Namespace }).ToList();
                AddMandatoryProperties(propertiesToFind);

                var result = await webDavHelper.Client.Search
                (
                    ObjectDescriptors.Root.Path,
                    new SearchParameters
                    {
                        ScopePath = criteria.Scope.Path.ToString(),
                        Depth = Depth.Infinity,
                        Limit = resultLimit,
                        PropertiesToFind = propertiesToFind,
                        SearchCriteria = new SearchCriteria
                        {
                            SearchType = criteria.Type == Models.Search.SearchType.All ? SearchType.And : SearchType.Or,
                            ObjectType = (WebDavClient.Models.Search.SearchedObjectType)criteria.ObjectType,
                            Conditions = searchHelper.GetSearchConditions(criteria.Conditions, allTags)
                        }
                    }
                );

                if (!result.Success)
                {
                    // Failures here carry no report-specific error code and are always reported as
                    // GeneralWebDavError.
                    throw new ServiceException($"Search in folder {criteria.Scope.Path} failed!", ServiceExceptionKind.GeneralWebDavError);
                }

                SearchResult searchResult = new SearchResult();
                searchResult.SearchResults = new ListView();
                searchResult.CanLoadMore = result.CanLoadMore;
                searchResult.ResultLimit = resultLimit;

                // Receives the caller's original column list, including any null entries, while
                // the found objects also carry the mandatory properties added above.
                await foundObjectParseHelper.LoadListView(result.FoundObjects, criteria.Columns, searchResult.SearchResults);

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return searchResult;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        /// <summary>
        /// Each property is added only when no entry with the same name and namespace already
        /// exists, so the caller's entries are kept and none is duplicated. Matching is exact and
        /// case-sensitive. For example, if the request already has DAV: displayname, the other
        /// seven are appended in the fixed order below.
        /// </summary>
        private void AddMandatoryProperties(List<PropertyToFind> propertiesToFind)
        {
            // must have
            if (!propertiesToFind.Any(p => p.Name == "displayname" && p.Namespace == "DAV:"))
            {
                propertiesToFind.Add(PropertiesToFind.DisplayName);
            }
            if (!propertiesToFind.Any(p => p.Name == "checked-out" && p.Namespace == "DAV:"))
            {
                propertiesToFind.Add(PropertiesToFind.CheckedOut);
            }
            if (!propertiesToFind.Any(p => p.Name == "admin-folder" && p.Namespace == "BRASARIO:"))
            {
                propertiesToFind.Add(PropertiesToFind.AdminFolder);
            }
            if (!propertiesToFind.Any(p => p.Name == "EmailNotification" && p.Namespace == "BRASARIO:"))
            {
                propertiesToFind.Add(PropertiesToFind.EmailNotification);
            }
            if (!propertiesToFind.Any(p => p.Name == "checked-out-user" && p.Namespace == "BRASARIO:"))
            {
                propertiesToFind.Add(PropertiesToFind.CheckOutUserName);
            }
            if (!propertiesToFind.Any(p => p.Name == "BackgroundColour" && p.Namespace == "DMUSER:"))
            {
                propertiesToFind.Add(PropertiesToFind.BackgroundColor);
            }
            if (!propertiesToFind.Any(p => p.Name == "ForegroundColour" && p.Namespace == "DMUSER:"))
            {
                propertiesToFind.Add(PropertiesToFind.ForegroundColor);
            }
            if (!propertiesToFind.Any(p => p.Name == "current-user-privilege-set" && p.Namespace == "DAV:"))
            {
                propertiesToFind.Add(PropertiesToFind.CurrentUserPrivelege);
            }
        }

        /// <summary>
        /// Reads column tags from "/BrasaRioConfig/search.cfg" and resolves each one against the
        /// tag list by internal name. It falls back to the default columns when the file yields
        /// none.
        /// </summary>
        public async Task<List<ITagDescriptor>> GetSearchColumns()
        {
            string scope = string.Format(ScopePrefix, nameof(GetSearchColumns));

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope, null);
                }

                List<Tag> allTags = await tagHelper.AllTags();
                List<ITagDescriptor> columns = new List<ITagDescriptor>();

                XDocument searchConfigContent = await xmlDocumentHelper.GetXmlContent("/BrasaRioConfig/search.cfg", false);

                XElement columnsElement = xmlParseHelper.GetElement(searchConfigContent, "columns");

                if (columnsElement != null)
                {
                    // Descendants visits nested elements at any depth, not just direct children,
                    // so a tag attribute anywhere under the columns element counts.
                    foreach (var desc in columnsElement.Descendants())
                    {
                        var column = desc.Attribute("tag")?.Value;
                        if (column != null)
                        {
                            // An unknown tag name adds a null entry. That null still counts toward
                            // Any below, so the defaults are not used in that case.
                            columns.Add(allTags.FirstOrDefault(c => c.Descriptor.InternalName == column)?.Descriptor);
                        }
                    }
                }

                // The defaults apply only when the columns element is missing or none of its
                // descendants has a tag attribute.
                if (!columns.Any())
                {
                    columns.AddRange(GetDefaultColumns(allTags));
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                return columns;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        /// <summary>
        /// Matches tags by Id and keeps only tags that can be used as columns. A default with no
        /// match adds null in its place, so the result has as many entries as the default constant
        /// list.
        /// </summary>
        private List<ITagDescriptor> GetDefaultColumns(List<Tag> allTags)
        {
            List<ITagDescriptor> columns = new List<ITagDescriptor>();
            foreach (var column in BrasaRio.Services.Constants.Tags.DefaultSearchColumnsWithNamespaces.All)
            {
                columns.Add(allTags.FirstOrDefault(t => t.Descriptor.Id == column && t.CanUseAsColumn)?.Descriptor);
            }
            return columns;
        }
    }
}
