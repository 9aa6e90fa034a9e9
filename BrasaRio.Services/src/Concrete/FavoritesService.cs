/*
 * Keeps a per-user list of favourites in an XML document at /Home/{user}/.settings/favourites.xml
 * on a WebDAV server, reading and writing it through XmlDocumentHelper. Listing parses each
 * favourite entry and turns GUID urls or ids into paths through the WebDAV client. It then sets
 * checked-out flags from one batched property lookup. Adding first looks up the display name and
 * id of every item in parallel, appends entries whose path is not yet present, and writes the
 * document back. Removing and renaming load, edit and rewrite the same document. Public methods
 * wrap their work in optional tracing and send failures to HandleException.
 */
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace BrasaRio.Services.Concrete
{
    /// <summary>
    /// Represents a service for managing user favorites.
    /// </summary>
    public class FavoritesService : BaseService, IFavoritesService
    {
        /// <summary>
        /// Formatted with the calling method's name, for example "FavoritesService.List", and used
        /// as the scope for tracing and exception handling.
        /// </summary>
        private const string ScopePrefix = "FavoritesService.{0}";
        private readonly IContext context;
        private readonly WebDavHelper webDavHelper;
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly BatchPropertyFindHelper propertyFindHelper;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FavoritesService"/> class.
        /// </summary>
        /// <param name="webDavHelper">The web DAV helper utility.</param>
        /// <param name="propertyFindHelper">The property find helper utility.</param>
        /// <param name="xmlDocumentHelper">The XML document helper utility.</param>
        /// <param name="context">The context used by the service.</param>
        /// <param name="logger">The logger used for logging.</param>
        public FavoritesService(WebDavHelper webDavHelper, BatchPropertyFindHelper propertyFindHelper, IContext context, ILogger logger, XmlDocumentHelper xmlDocumentHelper):base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.context = context;
            this.propertyFindHelper = propertyFindHelper;
            this.xmlDocumentHelper = xmlDocumentHelper;
            // The root name is set on the injected helper object itself, so every later
            // GetXmlContent and UpdateDocumentContent call in this class works against a
            // "favourites" root.
            this.xmlDocumentHelper.RootElementName = "favourites";
        }

        /// <summary>
        /// Lists the user's favorites.
        /// </summary>
        /// <returns>A list of favorites.</returns>
        public async Task<List<Favorite>> List()
        {
            var scope = string.Format(ScopePrefix, nameof(List));
            try
            {
                var stopwatch = this.IsTracingEnabled ? this.TraceServiceCallStart(scope) : null;
                // Passing null makes the private overload query checked-out state for every parsed
                // favourite instead of a subset.
                var result = await List(null);
                if (this.IsTracingEnabled) this.TraceServiceCallEnd(stopwatch, scope);
                return result;
            }
            catch (Exception e)
            {
                this.HandleException(scope, e);
                // If HandleException returns instead of throwing, callers receive null rather than
                // an empty list.
                return null;
            }
        }

        /// <summary>
        /// Refreshes the user's favorites.
        /// </summary>
        /// <param name="changedObjects">A list of changed objects.</param>
        /// <returns>An updated list of favorites.</returns>
        public async Task<List<Favorite>> Refresh(List<ObjectDescriptor> changedObjects)
        {
            var scope = string.Format(ScopePrefix, nameof(Refresh));
            try
            {
                var stopwatch = this.IsTracingEnabled ? this.TraceServiceCallStart(scope) : null;
                // Differs from List only in narrowing the batch property lookup to changedObjects;
                // the favourites file is still read and parsed in full.
                var result = await List(changedObjects);
                if (this.IsTracingEnabled) this.TraceServiceCallEnd(stopwatch, scope);
                return result;
            }
            catch (Exception e)
            {
                this.HandleException(scope, e);
                return null;
            }
        }

        private async Task<List<Favorite>> List(List<ObjectDescriptor> changedObjects)
        {
            // Returned even after a TaskCanceledException, so a cancelled call yields the entries
            // collected so far, possibly without checked-out flags.
            var favorites = new List<Favorite>();
            try
            {
                var favoritesUrl = $"/Home/{this.context.UserName}/.settings/favourites.xml";
                var favorites_xml = await xmlDocumentHelper.GetXmlContent(favoritesUrl, false);
                // Matching on LocalName ignores XML namespaces, and Descendants finds favourite
                // elements at any depth.
                var items = favorites_xml.Descendants().Where(e => e.Name.LocalName == "favourite").ToList();
                foreach (var item in items)
                {
                    var favorite = new Favorite();
                    // A missing url or title becomes an empty string; a missing id stays null,
                    // which skips the server lookup below.
                    var url = item.Descendants().FirstOrDefault(e => e.Name.LocalName == "url")?.Value ?? string.Empty;
                    favorite.Name = item.Descendants().FirstOrDefault(e => e.Name.LocalName == "title")?.Value ?? string.Empty;
                    favorite.Id = item.Descendants().FirstOrDefault(e => e.Name.LocalName == "id")?.Value;
                    //if favorite is id of entity, get path and id from webDav server
                    if(Guid.TryParse(url, out _))
                    {
                        // A url that parses as a Guid replaces any id element, and the url is
                        // cleared so only the path resolved by the server can be used.
                        favorite.Id = url;
                        url = null;
                    }
                    //get path by id
                    if(favorite.Id != null)
                    {
                        // One sequential round trip per favourite with an id. If the lookup fails,
                        // the url read from XML is kept, but an entry whose url was a Guid is now
                        // null and gets dropped.
                        var result = await this.webDavHelper.Client.GetPathFromGuid(favorite.Id);
                        if (result.Success)
                        {
                            url = result.Path;
                        }
                    }
                    // Entries with neither a usable url nor a resolvable id are left out of the
                    // result without any error.
                    if (!string.IsNullOrEmpty(url))
                    {
                        // The stored url is decoded before it becomes a DavPath; RemoveItems and
                        // Rename decode in the same way when comparing.
                        favorite.Path = new DavPath(EncodingHelper.DecodePath(url));
                        favorites.Add(favorite);
                    }
                }
                
                // With changedObjects, only those paths are queried, so favourites outside that
                // set find no entry in results and get IsCheckedOut false.
                var objects = changedObjects != null ? changedObjects.Select(c => c.Path) : favorites.Select(f => f.Path);
                var results = await this.propertyFindHelper.BatchPropertyFind(objects.ToList(), Depth.CurrentOnly, new List<PropertyToFind>()
                {
                    PropertiesToFind.CheckedOut
                });

                foreach (var favorite in favorites)
                {
                    // Results are keyed by the path string. Only the presence of a
                    // "DAV:checked-out" property counts, not its value.
                    favorite.IsCheckedOut = results.TryGetValue(favorite.Path.ToString(), out var result) && result.Any(f => f.Id == "DAV:checked-out");
                }

            }
            catch (TaskCanceledException)
            {
            }

            return favorites;
        }
        
        /// <summary>
        /// Adds items to the user's favorites.
        /// </summary>
        /// <param name="items">The items to add.</param>
        /// <returns>A task representing the operation.</returns>
        public async Task AddItems(List<ObjectDescriptor> items)
        {
            // Checked outside the try block, so the ArgumentNullException reaches the caller
            // directly instead of going through HandleException.
            if (items == null) throw new ArgumentNullException(nameof(items));
            var scope = string.Format(ScopePrefix, nameof(AddItems));
            try
            {
                var stopwatch = this.IsTracingEnabled ? TraceServiceCallStart(scope) : null;
                var favoritesUrl = $"/Home/{this.context.UserName}/.settings/favourites.xml";
                var favouritesDescriptor = new ObjectDescriptor()
                {
                    Path = new DavPath(favoritesUrl)
                };
                #region info lookup

                var propertytofind = new List<PropertyToFind>()
                {
                    PropertiesToFind.DisplayName,
                    PropertiesToFind.DocumentId,
                    PropertiesToFind.FolderId
                };

                // Starts one PropertyFind per item at once. Reading Result after Task.WhenAll does
                // not block because every task has completed.
                var propTasks = items.Select(item => this.webDavHelper.Client.PropertyFind(item.Path, Depth.CurrentOnly, propertytofind)).ToList();

                await Task.WhenAll(propTasks);

                // Any failed lookup stops the add before the favourites file is read; only the
                // first failure's error code is passed on.
                var failedFindTasks = propTasks.Where(p => !p.Result.Success).ToList();
                if (failedFindTasks.Any())
                {
                    ThrowPropertiesFindException(failedFindTasks.First().Result.ErrorCode);
                }
                
                #endregion


                var favorites_xml = await xmlDocumentHelper.GetXmlContent(favoritesUrl, true);
                // If the document or its root is null, nothing is added or written and the method
                // finishes without error.
                if (favorites_xml?.Root != null)
                {
                    foreach (var item in items)
                    {
                        #region info lookup

                        // The result for this item is found by searching all results for one whose
                        // found objects include the item's path, not by position.
                        var propResult = propTasks
                            .Select(p => p.Result)
                            .FirstOrDefault(p => p.FoundObjects.Any(o => o.Path == item.Path));
                        if (propResult == null) ThrowPropertiesFindException(PropertyFindErrorCode.NotFound, item.Path.ToString());
                        // The display name is matched by Id and the ids by Name. The documentid is
                        // preferred and folderid is the fallback; if both are missing, the id
                        // element is created empty.
                        var propValue = propResult.FoundObjects.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString();
                        var objectDocumentId = propResult.FoundObjects.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Name == "documentid")?.Value?.ToString();
                        if (objectDocumentId == null)
                        {
                            objectDocumentId = propResult.FoundObjects.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Name == "folderid")?.Value?.ToString();
                        }

                        #endregion

                        // A path already in the document is skipped. Because entries are appended
                        // as the loop runs, a path repeated within items is also added only once.
                        if (!xmlDocumentHelper.PathExistsInDocument(favorites_xml, item.Path.ToString()))
                        {
                            favorites_xml.Root.Add(
                                new XElement("favourite",
                                    new XElement("title", propValue),
                                    new XElement("url", item.Path.ToString()),
                                    new XElement("id", objectDocumentId)
                                )
                            );
                        }
                    }
                    // All additions are written in a single update after the loop.
                    await xmlDocumentHelper.UpdateDocumentContent(favorites_xml,favouritesDescriptor);
                }

                if (this.IsTracingEnabled) this.TraceServiceCallEnd(stopwatch, scope);
            }
            catch (ServiceException)
            {
                // ServiceException is rethrown unchanged so lookup errors reach the caller; any
                // other exception goes to HandleException.
                throw;
            }
            catch (Exception e)
            {
                this.HandleException(scope, e);
            }
        }

        /// <summary>
        /// Removes items from the user's favorites.
        /// </summary>
        /// <param name="items">The items to remove.</param>
        /// <returns>A task representing the operation.</returns>
        public async Task RemoveItems(List<ObjectDescriptor> items)
        {
            if (items == null) throw new ArgumentNullException(nameof(items));
            var scope = string.Format(ScopePrefix, nameof(RemoveItems));
            try
            {
                var stopwatch = this.IsTracingEnabled ? TraceServiceCallStart(scope, $"Remove objects {string.Join(",", items)} from favourites") : null;
                var favoritesUrl = $"/Home/{this.context.UserName}/.settings/favourites.xml";
                var favouritesDescriptor = new ObjectDescriptor()
                {
                    Path = new DavPath(favoritesUrl)
                };

                var favorites_xml = await xmlDocumentHelper.GetXmlContent(favoritesUrl, true);

                var paths = items.Select(i => i.Path).ToList();

                // A favourite is removed when any of its url children, once decoded, equals the
                // string of one of the requested paths. Entries whose url holds an object id
                // instead of a path do not match here.
                var documentsToRemove = favorites_xml.Descendants().Where(e => e.Name.LocalName == "favourite" && e.Descendants().Any(d => d.Name.LocalName == "url" && paths.Any(i => i.ToString() == EncodingHelper.DecodePath(d.Value)))).ToList();
                
                if(documentsToRemove.Any())
                {
                    documentsToRemove.ForEach(e => e.Remove());
                }
                
                // The document is written back even when no entry was removed.
                await xmlDocumentHelper.UpdateDocumentContent(favorites_xml, favouritesDescriptor);
                if (this.IsTracingEnabled) this.TraceServiceCallEnd(stopwatch, scope);
            }
            catch (Exception e)
            {
                this.HandleException(scope, e);
            }
        }

        /// <summary>
        /// Renames an item in the user's favorites.
        /// </summary>
        /// <param name="item">The item to rename.</param>
        /// <param name="newName">The new name for the item.</param>
        /// <returns>A task representing the operation.</returns>
        public async Task Rename(ObjectDescriptor item, string newName)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (newName == null) throw new ArgumentNullException(nameof(newName));
            var scope = string.Format(ScopePrefix, nameof(Rename));
            try
            {
                var stopwatch = this.IsTracingEnabled ? TraceServiceCallStart(scope, $"Rename favourite {item.Path} to {newName}") : null;
                var favoritesUrl = $"/Home/{this.context.UserName}/.settings/favourites.xml";
                var favouritesDescriptor = new ObjectDescriptor()
                {
                    Path = new DavPath(favoritesUrl)
                };
                var favouritesXml = await xmlDocumentHelper.GetXmlContent(favoritesUrl, true);
                // First tries to match by decoded url against the item's path.
                var favouritElement = favouritesXml.Descendants().FirstOrDefault(e => e.Name.LocalName == "favourite" && e.Descendants().Any(d => d.Name.LocalName == "url" && EncodingHelper.DecodePath(d.Value) == item.Path.ToString()));
                if (favouritElement == null)
                {
                    //not found by path, search by id
                    var objectId = await GetDocumentOrFolderId(new ObjectDescriptor()
                    {
                        Path = item.Path
                    });
                    // Fallback for favourites stored with an object id as their url: the raw url
                    // value is compared with the id fetched from the server.
                    favouritElement = favouritesXml.Descendants().FirstOrDefault(e => e.Name.LocalName == "favourite" && e.Descendants().Any(d => d.Name.LocalName == "url" && d.Value == objectId));
                    if (favouritElement == null) ThrowPropertiesFindException(PropertyFindErrorCode.NotFound, item.Path.ToString());

                }
                // Only the first title element is changed. If there is none, nothing changes, but
                // the document is still written.
                favouritElement.Descendants().FirstOrDefault(e => e.Name.LocalName == "title")?.SetValue(newName);
                await xmlDocumentHelper.UpdateDocumentContent(favouritesXml, favouritesDescriptor);
                if (this.IsTracingEnabled) this.TraceServiceCallEnd(stopwatch, scope);
            }
            catch (Exception e)
            {
                this.HandleException(scope, e);
            }
        }

        /// <summary>
        /// Chooses documentid or folderid from the object's Type. For any other Type, the property
        /// list and idPropertyName stay empty.
        /// </summary>
        private async Task<string> GetDocumentOrFolderId(ObjectDescriptor objectToFind)
        {
            var idPropertyName = "";
            var propertytofind = new List<PropertyToFind>();

            if (objectToFind.Type == ObjectType.Document)
            {
                propertytofind.Add(PropertiesToFind.DocumentId);
                idPropertyName = "documentid";
            }

            if (objectToFind.Type == ObjectType.Folder)
            {
                propertytofind.Add(PropertiesToFind.FolderId);
                idPropertyName = "folderid";
            }

            var result = await this.webDavHelper.Client.PropertyFind(objectToFind.Path, Depth.CurrentOnly, propertytofind);

            // A failed lookup becomes a ServiceException, which Rename's catch block hands to
            // HandleException.
            if (!result.Success)
                throw new ServiceException($"Objects Canot find property {objectToFind.Path}", ServiceExceptionKind.Error);

            var objectId = result.FoundObjects.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Name == idPropertyName)?.Value?.ToString();

            // An object without the requested id property also raises a ServiceException rather
            // than returning an empty id.
            if (string.IsNullOrEmpty(objectId))
                throw new ServiceException($"Objects does not nave property {idPropertyName}", ServiceExceptionKind.Error);

            return objectId;
        }
    }
}
