/*
 * Keeps the user's favourites XML file at /Home/{user}/.settings/favourites.xml in step when
 * documents and folders are removed or moved. Remove and Move first drop objects under the
 * BrasaRio config tree. They then hand the rest to a background task, which loads the file through
 * XmlDocumentHelper, finds favourite elements by their url child, edits or deletes them, saves the
 * document back and publishes FavoritesChanged. When no url matches an object's old path, Move
 * falls back to matching its WebDAV id, and UpdateFavorite rewrites urls and titles. Both methods
 * return before the file is touched, and the background work's results and exceptions are not
 * passed back to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Messages;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Services.Concrete.Internal
{
// ReSharper disable once ClassNeverInstantiated.Global
    public class FavoritesHelper
    {
        private readonly IContext context;
        private readonly XmlDocumentHelper xmlDocumentHelper;
        private readonly IFileSystemHelper fileSystemHelper;
        /// <summary>
        /// Receives a FavoritesChanged message after each save of the favourites file.
        /// </summary>
        private readonly IMessageHub messageHub;
        /// <summary>
        /// Used only for the WebDAV id lookup in GetDocumentOrFolderId.
        /// </summary>
        private readonly WebDavHelper webDavHelper;

        public FavoritesHelper(
            IContext context,
            XmlDocumentHelper xmlDocumentHelper,
            IFileSystemHelper fileSystemHelper,
            IMessageHub messageHub,
            WebDavHelper webDavHelper)
        {
            this.context = context;
            this.xmlDocumentHelper = xmlDocumentHelper;
            this.fileSystemHelper = fileSystemHelper;
            this.messageHub = messageHub;
            // Sets the injected helper's root element name before any load or save in this class
            // runs; it is a property of that helper instance, so any other holder of the same
            // instance sees it too.
            this.xmlDocumentHelper.RootElementName = "favourites";
            this.webDavHelper = webDavHelper;
        }

        internal void Remove(List<ObjectDescriptor> itemsToRemove)
        {
            // System objects are dropped first; if none remain, no background work starts and the
            // file is not read.
            itemsToRemove = itemsToRemove.Where(x => !IsSystemObject(x)).ToList();
            if (!itemsToRemove.Any())
                return;

            // The work is not awaited, so a caller that reads favourites right after this returns
            // may still see the removed entries.
            _ = System.Threading.Tasks.Task.Run(async () =>
              {
                  var favouritesPath = $"/Home/{context.UserName}/.settings/favourites.xml";
                  var favouritesDescriptor = new ObjectDescriptor {Path = new DavPath(favouritesPath)};
                  var favouritesXml = await xmlDocumentHelper.GetXmlContent(favouritesPath, true);

                  // A favourite matches when its url equals a removed document's path, starts with
                  // a removed folder's path, or equals the removed item's id, whatever its type.
                  // Folder paths end in "/", so removing folder "/A/" drops "/A/b.txt" but not "/AB/".
                  var elementsToRemove = favouritesXml.Descendants()
                                                      .Where(e => e.Name.LocalName == "favourite" &&
                                                                  e.Descendants()
                                                                   .Any(d => d.Name.LocalName == "url" && itemsToRemove.Any(removedItem => 
                                                                                    (EncodingHelper.DecodePath(d.Value) == removedItem.Path.ToString() && removedItem.Type == ObjectType.Document) ||
                                                                                    (EncodingHelper.DecodePath(d.Value).StartsWith(removedItem.Path.ToString()) && removedItem.Type != ObjectType.Document) ||
                                                                                    (EncodingHelper.DecodePath(d.Value) == removedItem.Id && removedItem.Type == ObjectType.Document) ||
                                                                                    (EncodingHelper.DecodePath(d.Value) == removedItem.Id && removedItem.Type != ObjectType.Document)
                                                                                    )))
                                                      .ToList();

                  // The file is saved and the message published only when at least one favourite
                  // matched, so unrelated deletions leave both untouched.
                  if (elementsToRemove.Any())
                  {
                      elementsToRemove.ForEach(e => e.Remove());
                      await xmlDocumentHelper.UpdateDocumentContent(favouritesXml, favouritesDescriptor);
                      messageHub.Publish(new FavoritesChanged());
                  }
              });
        }

        internal void Move(List<MovedObjectDescriptor> movedObjects)
        {
            // Unlike Remove, a null list throws here, synchronously, before any background work.
            if (movedObjects is null)
                throw new ArgumentNullException(nameof(movedObjects));

            movedObjects = movedObjects.Where(x => !IsSystemObject(x)).ToList();

            if (!movedObjects.Any())
                return;

            _ = System.Threading.Tasks.Task.Run(async () =>
              {
                  var favouritesPath = $"/Home/{context.UserName}/.settings/favourites.xml";
                  var favouritesDescriptor = new ObjectDescriptor {Path = new DavPath(favouritesPath)};
                  var favouritesXml = await xmlDocumentHelper.GetXmlContent(favouritesPath, true);

                  // Each moved object updates every matching favourite. The file is saved
                  // and a change is published once per object that matched, not once per batch.
                  foreach (var movedObject in movedObjects)
                  {
                      // The id at the new location is fetched on every iteration, even when the
                      // path match below succeeds; a ServiceException from it ends the background
                      // task, so later objects in the batch are not processed.
                      var ObjectId = await GetDocumentOrFolderId(new ObjectDescriptor {Path = new DavPath(movedObject.NewPath)});

                      var objectToUpdate = 
                               favouritesXml.Descendants().Where(e => e.Name.LocalName == "favourite" &&
                                                                          e.Descendants().Any(d =>
                                                                          {
                                                                                 // Only url elements count; any other element yields
                                                                                 // null, which the IsNullOrEmpty check rejects.
                                                                                 // Documents need an exact match on the old path and
                                                                                 // folders a prefix match, e.g. folder "/A/" matches
                                                                                 // "/A/b/c.txt".
                                                                                 var url = d.Name.LocalName == "url" ? EncodingHelper.DecodePath(d.Value) : null;
                                                                                 return string.IsNullOrEmpty(url) ? false : (movedObject.Type == ObjectType.Document && url == movedObject.Path.ToString() ||
                                                                                                                             movedObject.Type != ObjectType.Document && url.StartsWith(movedObject.Path.ToString()));
                                                                          })).ToList();

                      // Fallback for favourites stored by id: compares the raw, undecoded url text
                      // with the id fetched above.
                      if (!objectToUpdate.Any())
                           objectToUpdate = favouritesXml.Descendants().Where(e => e.Name.LocalName == "favourite" &&
                                                                                           e.Descendants().Any(d => d.Name.LocalName == "url" &&
                                                                                                                   d.Value == ObjectId)).ToList();
                      if (objectToUpdate.Any())
                      {
                          // Every matched favourite is rewritten in memory first, then the whole
                          // document is saved once for this moved object.
                          objectToUpdate.ForEach(o => UpdateFavorite(o, movedObject.Path.ToString(), movedObject.NewPath));
                          await xmlDocumentHelper.UpdateDocumentContent(favouritesXml, favouritesDescriptor);
                          messageHub.Publish(new FavoritesChanged());
                      }
                  }
              });
        }





        /// <summary>
        /// Reads the documentid or folderid WebDAV property of the object itself only
        /// (Depth.CurrentOnly) and returns it as a string; the descriptor's Type decides which
        /// property is requested.
        /// </summary>
        private async System.Threading.Tasks.Task<string> GetDocumentOrFolderId(ObjectDescriptor objectToFind)
        {
            var propertiesToFind = new List<PropertyToFind>();
            var idPropertyName = string.Empty;

            if (objectToFind.Type == ObjectType.Document)
            {
                propertiesToFind.Add(PropertiesToFind.DocumentId);
                idPropertyName = "documentid";
            }
            if (objectToFind.Type == ObjectType.Folder)
            {
                propertiesToFind.Add(PropertiesToFind.FolderId);
                idPropertyName = "folderid";
            }

            var findResult = await webDavHelper.Client.PropertyFind(objectToFind.Path, Depth.CurrentOnly,  propertiesToFind);
            // A failed request and a missing or empty value both throw ServiceException, so
            // callers never get null back.
            if (!findResult.Success)
                throw new ServiceException($"Objects Canot find property {objectToFind.Path}", ServiceExceptionKind.Error);

            // Takes the first returned object and its first property with the wanted name; a
            // missing link anywhere in this chain yields null, which the next check turns into an
            // exception.
            var objectId = findResult.FoundObjects.FirstOrDefault()?.FoundProperties?.FirstOrDefault(p => p.Name == idPropertyName)?.Value?.ToString();

            if (string.IsNullOrEmpty(objectId))
                throw new ServiceException($"Objects does not nave property {idPropertyName}", ServiceExceptionKind.Error);

            return objectId;
        }

        private void UpdateFavorite(XElement element, string currentPath, string newPath)
        {
            if (element != null)
            {
                var url = element.Descendants().FirstOrDefault(e => e.Name.LocalName == "url");
                // A missing url element gives an empty string, which fails the Guid parse and
                // falls through to the path branch.
                var oldUrlValue = url?.Value != null ? EncodingHelper.DecodePath(url.Value) : string.Empty;

                // Id-based favourite: the id stays valid after a move, so the url is written back
                // unchanged; only a document's title is replaced, with the name taken from the new
                // path, whatever the title held before.
                if (Guid.TryParse(oldUrlValue, out var id)) // Id instead of path
                {
                    var newName = fileSystemHelper.DocumentName(newPath);

                    var newUrlValue = oldUrlValue;
                    url?.SetValue(newUrlValue);

                    if (new ObjectDescriptor {Path = new DavPath(newPath)}.Type == ObjectType.Document)
                     element.Descendants().FirstOrDefault(e => e.Name.LocalName == "title")
                                          ?.SetValue(fileSystemHelper.DocumentName(newName));
                }
                else
                {
                    var oldNameValue = fileSystemHelper.DocumentName(currentPath);
                    // Path-based favourite: the old path is swapped for the new one and
                    // re-encoded, e.g. url "/A/b.txt" with folder "/A/" moved to "/C/" becomes
                    // "/C/b.txt".
                    var newName = oldUrlValue.Replace(currentPath, newPath);
                    var newUrlValue = EncodingHelper.EncodePath(newName);
                    url?.SetValue(newUrlValue);

                    // Titles change only when the new path is a document and the title still
                    // equals the old file name; a title that differs from the old name is kept.
                    if (new ObjectDescriptor {Path = new DavPath(newPath)}.Type == ObjectType.Document)
                    {
                        var titleElement = element.Descendants().FirstOrDefault(e => e.Name.LocalName == "title");
                        var titleValue = titleElement?.Value;
                        if (titleValue == oldNameValue)
                            titleElement?.SetValue(fileSystemHelper.DocumentName(newName));
                    }
                }
            }
        }

        private bool IsSystemObject(ObjectDescriptor objectDescriptor)
        {
            // A null descriptor counts as non-system; objects under
            // ObjectDescriptors.BrasaRioConfig are left out of favourites upkeep by both Remove
            // and Move.
            return objectDescriptor != null && objectDescriptor.IsChildOf(ObjectDescriptors.BrasaRioConfig);
        }
    }
}
