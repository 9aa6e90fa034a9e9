/*
 * Keeps each user's list of recently used files and folders in an XML document at /Home/<user
 * name>/.settings/recents.xml on the WebDAV server, read and written through XmlDocumentHelper.
 * List reads the entries, turns GUID-valued URLs back into paths through the server, and flags
 * checked-out items from one batch property query. Add, Move and Remove filter out configuration
 * objects and then return at once, doing the read-modify-write on a background task. Those tasks
 * share one static semaphore, so only one update of the file runs at a time. Entries are kept
 * newest first, and each successful change publishes RecentDocumentsChanged through the message
 * hub.
 */
namespace BrasaRio.Services.Concrete.Internal
{
    #region Using

    using Models.Preferences;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Abstracts;
    using WebDavClient.Abstracts;
    using Messages;
    using Models;
    using Utils;
    using System.Xml.Linq;
    using System.Threading;
    using Localizations.Properties.Services;
    using Exceptions;
    using WebDavClient.Models;
    using Constants;
    using RecentDocuments = Constants.Elements;
    using Serilog;
    using System.Threading.Tasks;
    #endregion

    public class RecentDocumentsHelper
    {
        #region [  Fields  ]

        private readonly IContext context;
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly PreferencesHelper preferencesHelper;
        private readonly IMessageHub messageHub;
        private readonly BatchPropertyFindHelper propertyFindHelper;
        private readonly WebDavHelper webDavHelper;

        #endregion

        #region [  Constructor  ]

        public RecentDocumentsHelper
        (
            IContext context,
            BatchPropertyFindHelper propertyFindHelper,
            XmlDocumentHelper xmlDocumentHelper,
            PreferencesHelper preferencesHelper,
            IMessageHub messageHub,
            WebDavHelper webDavHelper
        )
        {
            this.context = context;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.preferencesHelper = preferencesHelper;
            this.messageHub = messageHub;
            this.propertyFindHelper = propertyFindHelper;
            // Sets the root element name on the injected helper object itself, so any other holder
            // of that same instance also sees "recents".
            this.xmlDocumentHelper.RootElementName = "recents";
            this.webDavHelper = webDavHelper;
        }

        #endregion

        #region [  Internal Methods  ]

        /// <summary>
        /// Returns the recent files and folders of the current user in a list.
        /// No parameters.
        /// Returns list of objects.
        /// </summary>
        internal async Task<List<ObjectListItem>> List()
        {
            // Passing null makes the checked-out query cover the paths of every recent entry
            // rather than a given subset.
            return await List(null);
        }

        #endregion

        #region [ Internal Methods]

        /// <summary>
        /// Returns the recent files and folders of the current user in a list.
        /// </summary>
        internal async Task<List<ObjectListItem>> List(List<ObjectDescriptor> changedObjects)
        {
            List<ObjectListItem> recents = new List<ObjectListItem>();
            // Add, Move and Remove build the same per-user path, so all four methods work on one
            // file.
            string path = string.Format("/Home/{0}/.settings/recents.xml", context.UserName);
            XDocument recentsXml = await xmlDocumentHelper.GetXmlContent(path, false);
            // Matching by local name ignores XML namespaces, and Descendants finds recent elements
            // at any depth, not only under the root.
            List<XElement> xmlElements = recentsXml.Descendants().Where(e => e.Name.LocalName == RecentDocuments.Recent).ToList();
            foreach (XElement element in xmlElements)
            {
                ObjectListItem objectlistItem = new ObjectListItem();
                //czy jest guidem czy urlem
                string objectSubPath = element.Descendants().FirstOrDefault(e => e.Name.LocalName == RecentDocuments.Url)?.Value ?? string.Empty;
                // A URL value that parses as a GUID is treated as an object id and resolved to the
                // object's current path on the server. Any other value is decoded and used
                // directly as the path.
                if (Guid.TryParse(objectSubPath, out _))
                {
                    GetPathFromGuidResponse response = await webDavHelper.Client.GetPathFromGuid(objectSubPath);
                    if (!response.Success)
                    {
                        // An id the server cannot resolve only drops the entry from the returned
                        // list. The XML file itself is left unchanged.
                        continue;
                    }
                    objectlistItem.Name = element.Descendants().FirstOrDefault(e => e.Name.LocalName == "title")?.Value;
                    objectlistItem.Path = new DavPath(EncodingHelper.DecodePath(response.Path));
                }
                else
                {
                    objectlistItem.Name = element.Descendants().FirstOrDefault(e => e.Name.LocalName == "title")?.Value;
                    objectlistItem.Path = new DavPath(EncodingHelper.DecodePath(objectSubPath));
                }
                recents.Add(objectlistItem);
            }

            // With changedObjects given, only those paths are queried. Recents outside that set
            // then get IsCheckedOut false, because their keys are absent from the result.
            List<DavPath> objectDavPaths = changedObjects != null ? changedObjects.Select(c => c.Path).ToList() : recents.Select(r => r.Path).ToList();

            Dictionary<string, List<PropertyFound>> foundProperties = await propertyFindHelper.BatchPropertyFind
            (
                objectDavPaths.ToList(),
                WebDavClient.Models.Depth.CurrentOnly,
                new List<PropertyToFind>
                {
                    PropertiesToFind.CheckedOut
                }
            );
            recents.ForEach(f =>
            {
                // Result keys are compared with DavPath.ToString(). An item counts as checked out
                // only when its exact path string is a key and that key's properties include
                // DAV:checked-out.
                f.IsCheckedOut = foundProperties.ContainsKey(f.Path.ToString()) && foundProperties[f.Path.ToString()].Any(p => p.Id == "DAV:checked-out");
            });
            return recents;
        }

        /// <summary>
        /// Static, so it is shared by every instance in the process. It lets one Add, Move or
        /// Remove background update hold the recents file at a time.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1,1);

        /// <summary>
        /// The task from Task.Run is discarded, so the caller neither waits for the update nor sees
        /// exceptions thrown inside it.
        /// </summary>
        internal void Add(List<ObjectDescriptor> objectsToAdd)
        {
            // If every object lies under the configuration descriptor, nothing is read or written
            // and no message is published.
            objectsToAdd = objectsToAdd.Where(x => !IsSystemObject(x)).ToList();
            if (!objectsToAdd.Any())
            {
                return;
            }
            Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    string path = string.Format("/Home/{0}/.settings/recents.xml", context.UserName);
                    ObjectDescriptor recentsDescriptor = new ObjectDescriptor() 
                    {
                        Path = new DavPath(path)
                    };
                    XDocument recentsXml = await xmlDocumentHelper.GetXmlContent(path, true);
                    Preferences preferences = await preferencesHelper.Load();

                    // Keeps only the last MaximumRecentDocuments objects. For example, 12 objects
                    // with a maximum of 10 give tookValues 2, so the first two are skipped. Each
                    // kept object is then inserted at the top in turn, so the last object in the
                    // list ends up first.
                    int tookValues = objectsToAdd.Count - preferences.MaximumRecentDocuments;
                    List<ObjectDescriptor> toTakeObjects;
                    if (tookValues > 0)
                    {
                        toTakeObjects = objectsToAdd.Skip(tookValues).ToList();
                    }
                    else
                    {
                        toTakeObjects = objectsToAdd;
                    }


                    // One batch request fetches display name, document id and folder id for all
                    // kept paths. The results are keyed by path string.
                    Dictionary<string, List<PropertyFound>> foundProperties =
                        await propertyFindHelper.BatchPropertyFind
                        (
                            toTakeObjects.Select(i => i.Path).ToList(),
                            Depth.CurrentOnly,
                            new List<PropertyToFind>()
                            {
                                PropertiesToFind.DisplayName,
                                PropertiesToFind.DocumentId,
                                PropertiesToFind.FolderId
                            }
                        );

                    // A null result aborts the whole update before anything is saved. The finally
                    // block still releases the semaphore.
                    if (foundProperties == null)
                    {
                        throw new ServiceException(ServicesTerms.Common_Message_ErrorOnFindProperties, ServiceExceptionKind.GeneralWebDavError);
                    }

                    foreach (ObjectDescriptor objectDescriptor in toTakeObjects)
                    {
                        // A single missing path aborts the whole batch, including objects already
                        // changed in memory, because the save comes only after the loop.
                        if (!foundProperties.ContainsKey(objectDescriptor.Path.ToString()))
                        {
                            throw new ServiceException(string.Format(ServicesTerms.Common_Message_ErrorOnFindPropertiesParam, objectDescriptor.Path), ServiceExceptionKind.GeneralWebDavError);
                        }
                        // The URL defaults to the encoded path. It is replaced below by the
                        // document or folder id when the server returns one.
                        string urlValue = EncodingHelper.EncodePath(objectDescriptor.Path.ToString());
                        string titleValue = foundProperties[objectDescriptor.Path.ToString()].FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString();
                        string folderId = foundProperties[objectDescriptor.Path.ToString()].FirstOrDefault(p => p.Name == WebDavClient.Constants.WebDav.FolderId)?.Value?.ToString();
                        string documentId = foundProperties[objectDescriptor.Path.ToString()].FirstOrDefault(p => p.Name == WebDavClient.Constants.WebDav.DocumentId)?.Value?.ToString();
                        XElement recentElement = null;
                        // Removing an entry with the same id before inserting moves the object to
                        // the top instead of listing it twice.
                        if (!string.IsNullOrEmpty(documentId))
                        {
                            recentElement = ExistingRecentElement(recentsXml, documentId);
                            urlValue = documentId;
                            if (recentElement  != null)
                            {
                                recentElement.Remove();
                            }
                        }

                        // The folder id is checked after the document id. If both are present, the
                        // folder id becomes the stored URL and decides recentElement.
                        if (!string.IsNullOrEmpty(folderId))
                        {
                            recentElement = ExistingRecentElement(recentsXml, folderId);
                            urlValue = folderId;
                            if (recentElement != null)
                            {
                                recentElement.Remove();
                            }
                        }

                        // The path is matched only when no id lookup found an entry, or when
                        // neither id was returned. This catches entries that were stored by path.
                        if (recentElement == null)
                        {
                            recentElement = ExistingRecentElement(recentsXml, objectDescriptor.Path.ToString());
                            if (recentElement != null)
                            {
                                recentElement.Remove();
                            }
                        }

                        // AddFirst makes this the newest entry. If the document has no root, the
                        // entry is silently not added.
                        recentsXml.Root?.AddFirst
                        (
                            new XElement
                            (
                                RecentDocuments.Recent,
                                new XElement(RecentDocuments.Title, titleValue),
                                new XElement(RecentDocuments.Url, urlValue)
                            )
                        );
                    }
                    // Trimming after all insertions keeps the first N entries, which are the
                    // newest. For example, 10 stored entries plus 3 new ones with a maximum of 10
                    // drops the 3 oldest.
                    RemoveOldRecentObjects(recentsXml, preferences.MaximumRecentDocuments);
                    // A failed save is only logged, and the change message below is still
                    // published.
                    try
                    {
                        await xmlDocumentHelper.UpdateDocumentContent(recentsXml, recentsDescriptor);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Unable to synchronize recents.xml");
                    }
                    messageHub.Publish(new RecentDocumentsChanged());
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        /// <summary>
        /// Asks the server for the document id when Type is Document, or the folder id when Type is
        /// Folder, and throws if the request fails or the value is empty.
        /// </summary>
        private async Task<string> GetDocumentOrFolderId(ObjectDescriptor objectToFind)
        {
            List<PropertyToFind> toFindProperties = new List<PropertyToFind>();
            string objectTag = String.Empty;
            if (objectToFind.Type == ObjectType.Document)
            {
                toFindProperties.Add(PropertiesToFind.DocumentId);
                objectTag = WebDavClient.Constants.WebDav.DocumentId;
            }
            if (objectToFind.Type == ObjectType.Folder)
            {
                toFindProperties.Add(PropertiesToFind.FolderId);
                objectTag = WebDavClient.Constants.WebDav.FolderId;
            }

            PropertyFindResult findResult = await webDavHelper.Client.PropertyFind(objectToFind.Path, Depth.CurrentOnly, toFindProperties);
            if (!findResult.Success)
            {
                throw new ServiceException(string.Format("Objects Canot find property {0}", objectToFind.Path), ServiceExceptionKind.Error);
            }
            // Uses the first returned object and the first of its properties whose name equals the
            // chosen tag.
            string result = findResult.FoundObjects.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Name == objectTag)?.Value?.ToString();
            if (string.IsNullOrEmpty(result))
            {
                throw new ServiceException("Objects does not nave property " + objectTag, ServiceExceptionKind.Error);
            }

            return result;
        }

        /// <summary>
        /// Each descriptor carries the old Path and the NewPath. With doNotChangeOrder true,
        /// matching entries are updated in place. With false, they are moved to the top under the
        /// new path.
        /// </summary>
        internal void Move(List<MovedObjectDescriptor> objectsToAdd, bool doNotChangeOrder = true)
        {
            objectsToAdd = objectsToAdd.Where(x => !IsSystemObject(x)).ToList();
            if (!objectsToAdd.Any())
            {
                return;
            }
            Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    string path = string.Format("/Home/{0}/.settings/recents.xml", context.UserName);
                    ObjectDescriptor recentsDescriptor = new ObjectDescriptor()
                    {
                        Path = new DavPath(path)
                    };
                    XDocument recentsXml = await xmlDocumentHelper.GetXmlContent(path, true);

                    Preferences preferences = await preferencesHelper.Load();
                    List<MovedObjectDescriptor> objects;
                    if (doNotChangeOrder)
                    {
                        //if we do not change order than we should not remove records to objects from list and we should not add objects that not exist.
                        objects = await ExistingRecentPaths(recentsXml, objectsToAdd);
                    }
                    else
                    {
                        // This is the same trimming as in Add. Move does not call
                        // RemoveOldRecentObjects afterwards.
                        int tookValues = objectsToAdd.Count - preferences.MaximumRecentDocuments;
                        if (tookValues > 0)
                        {
                            objects = objectsToAdd.Skip(tookValues).ToList();
                        }
                        else
                        {
                            objects = objectsToAdd;
                        }
                    }

                    // Properties are read at the new path, and the keys of the result are NewPath
                    // strings.
                    Dictionary<string, List<PropertyFound>> foundProperties =
                       await propertyFindHelper.BatchPropertyFind
                       (
                           objects.Select(i => new DavPath(i.NewPath)).ToList(),
                           Depth.CurrentOnly,
                           new List<PropertyToFind>()
                           {
                                PropertiesToFind.DisplayName,
                                PropertiesToFind.DocumentId,
                                PropertiesToFind.FolderId
                           }
                       );

                    if (foundProperties == null)
                    {
                        throw new ServiceException(ServicesTerms.Common_Message_ErrorOnFindProperties, ServiceExceptionKind.GeneralWebDavError);
                    }
                    foreach (MovedObjectDescriptor objectDescriptor in objects)
                    {
                        // Looks first for an entry stored under the old path. If there is none, it
                        // fetches the object's id at the new path and looks for an entry stored by
                        // that id. GetDocumentOrFolderId throws when no id is found, which aborts
                        // the whole move update.
                        XElement recentElement = ExistingRecentElement(recentsXml, objectDescriptor.Path.ToString());

                        if (recentElement == null)
                        {
                           
                            ObjectDescriptor descriptor = new ObjectDescriptor()
                            {
                                Path = new DavPath(objectDescriptor.NewPath)
                            };
                            var objectId = await GetDocumentOrFolderId(descriptor);
                            recentElement = ExistingRecentElement(recentsXml, objectId);
                        }

                        if (recentElement != null)
                        {
                            // The key is the NewPath string exactly as given, compared with the
                            // result keys without going through DavPath.
                            if (!foundProperties.ContainsKey(objectDescriptor.NewPath))
                            {
                                throw new ServiceException(string.Format(ServicesTerms.Common_Message_ErrorOnFindPropertiesParam, objectDescriptor.NewPath), ServiceExceptionKind.GeneralWebDavError);
                            }
                            string titleValue = foundProperties[objectDescriptor.NewPath].FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString();

                            if (doNotChangeOrder)
                            {
                                // ChangeExistingRecent keeps a GUID URL as it is and only renames
                                // the entry, so id-based entries keep working after the move.
                                ChangeExistingRecent(recentElement, objectDescriptor.NewPath, titleValue);
                            }
                            else
                            {
                                // The reinserted entry always stores the encoded new path, even if
                                // the removed one was stored by id.
                                recentElement.Remove();                               
                                
                                recentsXml.Root?.AddFirst
                                (
                                    new XElement
                                    (
                                        RecentDocuments.Recent,
                                        new XElement(RecentDocuments.Title, titleValue),
                                        new XElement(RecentDocuments.Url, EncodingHelper.EncodePath(objectDescriptor.NewPath))
                                    )
                                );
                            }
                        }
                    }

                    // Runs over the full filtered input list rather than the subset in objects, so
                    // entries below a moved folder are rewritten even when the folder itself is
                    // not a recent.
                    ChangePathsForChildRecents(recentsXml, objectsToAdd);

                    // Unlike Add, a save failure here is not caught. It leaves the task, and no
                    // change message is published.
                    await xmlDocumentHelper.UpdateDocumentContent(recentsXml, recentsDescriptor);
                    messageHub.Publish(new RecentDocumentsChanged());

                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        private void ChangePathsForChildRecents(XDocument recentsXml, List<MovedObjectDescriptor> movedObjects)
        {
            // Only direct children of the root are considered here, whereas the other lookups
            // search all descendants. The list holds each entry's URL element, which is edited in
            // place below.
            var recents = recentsXml.Root?.Elements().Where(e => e.Name.LocalName == RecentDocuments.Recent).Select(e => e.Elements().FirstOrDefault(a => a.Name.LocalName == RecentDocuments.Url)).ToList();

            foreach (var movedObject in movedObjects)
            {
                // Documents are skipped because only folders can have entries beneath them.
                if (movedObject.Type == ObjectType.Document || recents == null || !recents.Any())
                {
                    continue;
                }
                foreach (var recent in recents)
                {
                    // GUID-valued entries never start with a folder path, so they are left
                    // unchanged.
                    string decodedPath = EncodingHelper.DecodePath(recent.Value);
                    // Moved folder paths end in "/", so "/A/B/" does not match "/A/BC/x".
                    if (!decodedPath.StartsWith(movedObject.Path.ToString()) || decodedPath == movedObject.Path.ToString())
                    {
                        continue;
                    }
                    // For example, folder "/A/" moved to "/B/" turns the stored "/A/x.doc" into
                    // "/B/x.doc", re-encoded.
                    recent.SetValue(EncodingHelper.EncodePath(decodedPath.Replace(movedObject.Path.ToString(), movedObject.NewPath)));
                }
            }
        }

        /// <summary>
        /// Runs in the background like Add and Move. Entries are matched by path or by the
        /// descriptor's Id.
        /// </summary>
        internal void Remove(List<ObjectDescriptor> objectsToRemove)
        {
            objectsToRemove = objectsToRemove.Where(x => !IsSystemObject(x)).ToList();
            if (!objectsToRemove.Any())
            {
                return;
            }
            Task.Run(async () =>
            {
                await semaphore.WaitAsync();
                try
                {
                    string path = string.Format("/Home/{0}/.settings/recents.xml", context.UserName);
                    ObjectDescriptor recentsDescriptor = new ObjectDescriptor()
                    {
                        Path = new DavPath(path)
                    };
                    XDocument recentsXml = await xmlDocumentHelper.GetXmlContent(path, true);

                    var removeTags = objectsToRemove.Select(i => new { objectPath = i.Path, objectId = i.Id }).ToList();

                    // Documents match when the decoded URL equals their path exactly. Any other
                    // type matches by prefix, so removing a folder also removes every entry
                    // beneath it. Any type also matches when the URL equals its Id.
                    List<XElement> recentsToRemove =
                        recentsXml.Descendants().Where(e =>
                                e.Name.LocalName == RecentDocuments.Recent
                                &&
                                e.Descendants().Any(d =>
                                    d.Name.LocalName == RecentDocuments.Url
                                    &&
                                    objectsToRemove.Any(removedObject =>
                                        (
                                            removedObject.Type == ObjectType.Document
                                            && EncodingHelper.DecodePath(d.Value) == removedObject.Path.ToString()
                                        )
                                        ||
                                        (
                                            removedObject.Type != ObjectType.Document
                                            &&
                                            EncodingHelper.DecodePath(d.Value).StartsWith(removedObject.Path.ToString())
                                        )
                                        ||
                                        (
                                            removedObject.Type == ObjectType.Document
                                            && EncodingHelper.DecodePath(d.Value) == removedObject.Id
                                        )
                                        ||
                                        (
                                            removedObject.Type != ObjectType.Document
                                            && EncodingHelper.DecodePath(d.Value)  == removedObject.Id
                                        )
                                    )
                                )
                            ).ToList();

                    // The file is written and the message published only when at least one entry
                    // matched.
                    if (recentsToRemove.Any())
                    {
                        recentsToRemove.ForEach(e => { e.Remove(); });
                        await xmlDocumentHelper.UpdateDocumentContent(recentsXml, recentsDescriptor);
                        messageHub.Publish(new RecentDocumentsChanged());
                    }
                }
                finally
                {
                    semaphore.Release();
                }
            });
        }

        /// <summary>
        /// Returns the first recent entry whose decoded URL equals the given string. Callers pass
        /// both paths and ids, and ids go through DecodePath as well.
        /// </summary>
        private XElement ExistingRecentElement(XDocument recentsXml, string path)
        {
            return recentsXml.Descendants().FirstOrDefault(e => 
                e.Name.LocalName == RecentDocuments.Recent
                && e.Descendants().Any(d => d.Name.LocalName == RecentDocuments.Url && EncodingHelper.DecodePath(d.Value) == path));
        }

        /// <summary>
        /// Copies are made so that ExistingRecentPaths can overwrite Path with an id without
        /// changing the caller's descriptors, which Move later passes to
        /// ChangePathsForChildRecents.
        /// </summary>
        private MovedObjectDescriptor Clone(MovedObjectDescriptor objectDescriptor)
        {
            return new MovedObjectDescriptor
            {
                Id = objectDescriptor.Id,
                NewPath = objectDescriptor.NewPath,
                Path = objectDescriptor.Path,
                IsDeletable = objectDescriptor.IsDeletable,
                IsReadOnly = objectDescriptor.IsReadOnly
            };
        }

        /// <summary>
        /// Returns the clones whose old path is already a recent. For each remaining clone, it
        /// reads the id at the new path, puts that id into Path, and keeps the clone if an entry's
        /// raw, undecoded URL equals the id. Move then finds those entries through
        /// ExistingRecentElement.
        /// </summary>
        private async Task<List<MovedObjectDescriptor>> ExistingRecentPaths(XDocument recentsXml, List<MovedObjectDescriptor> objectsToAdd)
        {
            List<MovedObjectDescriptor> result = new List<MovedObjectDescriptor>();

            List<MovedObjectDescriptor> clonedObjects = new List<MovedObjectDescriptor>();
            foreach (var objectToClone in objectsToAdd)
            {
                clonedObjects.Add(Clone(objectToClone));
            }

            result.AddRange(clonedObjects.Where(o => recentsXml.Descendants().Any
                (e => e.Name.LocalName == RecentDocuments.Recent
                && e.Descendants().Any(d => d.Name.LocalName == RecentDocuments.Url && EncodingHelper.DecodePath(d.Value) == o.Path.ToString()))).ToList());

            // Leaves only the clones that were not already matched by their old path.
            List<MovedObjectDescriptor> newPathObjects = clonedObjects.Except(result).ToList();

            foreach (var o in newPathObjects)
            {
                PropertyFindResult find = await webDavHelper.Client.PropertyFind(new DavPath(o.NewPath), Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.DocumentId, PropertiesToFind.FolderId });

                FoundObject foundObject = find.FoundObjects.FirstOrDefault();
                // Prefers the document id and falls back to the folder id.
                string objectId = foundObject?.FoundProperties?.FirstOrDefault(p => p.Name == WebDavClient.Constants.WebDav.DocumentId)?.Value?.ToString() ?? foundObject?.FoundProperties?.FirstOrDefault(p => p.Name == WebDavClient.Constants.WebDav.FolderId)?.Value?.ToString();
               o.Path = new DavPath(objectId);
            }
            result.AddRange(newPathObjects.Where(o => recentsXml.Descendants().Any
                (e => e.Name.LocalName == RecentDocuments.Recent
                && e.Descendants().Any(d => d.Name.LocalName == RecentDocuments.Url && d.Value == o.Path.ToString()))).ToList());
                
            return result;
                
         }

        /// <summary>
        /// A GUID URL identifies the object regardless of where it is, so only the title changes.
        /// Otherwise both the URL and the title are rewritten. A null element does nothing.
        /// </summary>
        private void ChangeExistingRecent(XElement recentElement, string newPath, string newName)
        {
            if (recentElement != null)
            {
                XElement urlElement = recentElement.Descendants().FirstOrDefault(e => e.Name.LocalName == RecentDocuments.Url);
                if (Guid.TryParse(urlElement?.Value, out _))
                {
                    recentElement.Descendants().FirstOrDefault(e => e.Name.LocalName == RecentDocuments.Title)?.SetValue(newName);
                    return;
                }
                urlElement?.SetValue(EncodingHelper.EncodePath(newPath));
                recentElement.Descendants().FirstOrDefault(e => e.Name.LocalName == RecentDocuments.Title)?.SetValue(newName);
            }
        }

        /// <summary>
        /// Keeps the first maxRecentDocuments entries in document order. A maximum of 0, or a
        /// negative one since Skip then skips nothing, removes all entries.
        /// </summary>
        private void RemoveOldRecentObjects(XDocument recentsXml, int maxRecentDocuments)
        {
            List<XElement> elementsToRemove = recentsXml.Descendants().Where(e => e.Name.LocalName == RecentDocuments.Recent).Skip(maxRecentDocuments).ToList();
            if (elementsToRemove.Any())
            {
                elementsToRemove.ForEach(e => e.Remove());
            }
        }

        /// <summary>
        /// A null descriptor is not treated as a system object, so it passes the filters in Add,
        /// Move and Remove.
        /// </summary>
        private bool IsSystemObject(ObjectDescriptor objectDescriptor)
        {
            return objectDescriptor != null && objectDescriptor.IsChildOf(ObjectDescriptors.BrasaRioConfig);
        }
        #endregion
    }
}
