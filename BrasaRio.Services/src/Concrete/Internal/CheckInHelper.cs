/*
 * Prepares and carries out the local side of a WebDAV check-in. PrepareObjects walks the selected
 * folders and documents, finds checked-out items, and hands each one to versionServiceHelper,
 * which records its outcome in a shared CheckInPreparedResult. PrepareObjects also compares each
 * folder's local contents with the server listing to queue new subfolders and files, and gathers
 * tag values for those files. CreateSubfolders and FirstCheckInDocuments later read that result's
 * FoldersToCreate, DocumentsToAdd, UpdateTags and PreparedObjects lists. After each upload, the
 * local copy is either removed or set to read-only.
 */
using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete.Internal
{
  public class CheckInHelper
  {
    /// <summary>
    /// Upper bound on upload tasks that FirstCheckInDocuments keeps running at once.
    /// </summary>
    private const int MaxTasksNumber = 4;
    private readonly WebDavHelper webDavHelper;
    private readonly IFileSystemHelper fileSystemHelper;
    private readonly DateConverter dateConverter;
    private readonly TagPropertyConverter tagPropertyConverter;
    private readonly IContext context;
    private readonly IFoldersService foldersService;
    private readonly SearchHelper searchHelper;
    private readonly VersionServiceHelper versionServiceHelper;

    public CheckInHelper(WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, DateConverter dateConverter,
      TagPropertyConverter tagPropertyConverter, IContext context, IFoldersService foldersService,
      SearchHelper searchHelper, VersionServiceHelper versionServiceHelper)
    {
      this.webDavHelper = webDavHelper;
      this.fileSystemHelper = fileSystemHelper;
      this.dateConverter = dateConverter;
      this.tagPropertyConverter = tagPropertyConverter;
      this.context = context;
      this.foldersService = foldersService;
      this.searchHelper = searchHelper;
      this.versionServiceHelper = versionServiceHelper;
    }

    /// <summary>
    /// Returns null whenever cancellation is seen at any checkpoint; otherwise returns the filled
    /// result. Selected folders are processed first, then documents selected directly, then tags
    /// for new files when checkInFolder is set.
    /// </summary>
    internal async Task<CheckInPreparedResult> PrepareObjects(List<ObjectDescriptor> objects, bool checkIn,
      bool appendNewVersion, bool checkInFolder, IProgress progress, IUploadCallback uploadHelper)
    {
      // Holds document tag definitions per parent folder for this call only, shared by the folder
      // pass and the document pass so repeated parents reuse one lookup.
      var foldersDocumentTagsCache = new Dictionary<ObjectDescriptor, List<ObjectTag>>();
      var preparedResult = new CheckInPreparedResult
      {
        PreparedObjects = new List<ObjectDescriptor>(),
        NotCheckInObjects = new List<ObjectDescriptor>(),
        ChangedContentDocuments = new List<ObjectDescriptor>(),
        UpdateTags = new List<UpdateObjectTags>(),
        DocumentsToAdd = new List<ObjectDescriptor>(),
        FoldersToCreate = new List<ObjectDescriptor>(),
        TagValues = new Dictionary<string, TagValue>(),
        InitialDocuments = objects.ToList(),
      };

      // Keeps only folders whose parent is not also selected, e.g. selecting /a and /a/b keeps
      // only /a; this requires every folder descriptor to have a non-null Parent.
      var folders = objects.Where(o => o.Type == ObjectType.Folder && objects.All(a => a.Path != o.Parent.Path))
        .ToList();

      progress?.Step(ServicesTerms.Version_Message_PreparingFiles);

      var folderDocuments = new List<string>();

      foreach (var folder in folders)
      {
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return null;
        }

        progress?.Step(string.Format(ServicesTerms.Version_Message_PreparingFilesForFolder, folder.Path));
        // Others' checkouts are included only when checkIn is false and the current user is an
        // admin.
        var checkedOut = await searchHelper.FindCheckoutObjects(folder, !checkIn && context.IsAdmin);

        if (!foldersDocumentTagsCache.ContainsKey(folder))
        {
          var folderTags = await foldersService.DocumentTags(folder);
          foldersDocumentTagsCache.Add(folder, folderTags);
        }

        foreach (var foundObject in checkedOut)
        {
          progress?.Step(string.Format(ServicesTerms.Version_Message_PreparingFile, foundObject.Path));
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return null;
          }

          // Every found item is passed with its top selected folder's tag definitions, not its own
          // parent's.
          versionServiceHelper.CheckObjectForChanges(foundObject, checkIn, appendNewVersion, checkInFolder, uploadHelper,
            progress,
            preparedResult, foldersDocumentTagsCache[folder]);

          if (foundObject.Type == FoundObjectType.Document)
          {
            // Records document paths already handled here so the later pass over directly selected
            // documents can skip them.
            folderDocuments.Add(foundObject.Path.ToString());
          }
        }

        // Lists the folder's existing server contents at every depth; local subfolders and files
        // missing from this list become items to create or add.
        var newDocuments = await webDavHelper.Client.PropertyFind(folder.Path, Depth.Infinity,
          new List<PropertyToFind>());
        if (newDocuments.Success)
        {
          // Matching is by exact path string, so the listing's path format must equal what
          // ServerName produces; if the listing fails, nothing is queued for this folder.
          CheckFoldersAndDocumentsToCreate(folder, newDocuments.FoundObjects.Select(o => o.Path.ToString()).ToList(),
            preparedResult);
        }
      }

      if (progress?.CancellationToken.IsCancellationRequested == true)
      {
        return null;
      }

      // Documents selected on their own, minus those already reached through a folder.
      var documents = objects.Where(d => d.Type == ObjectType.Document && !folderDocuments.Contains(d.Path.GetValue()))
        .ToList();
      if (documents.Any())
      {
        var docsProperties = await versionServiceHelper.GetDocumentsProperties(documents);

        foreach (var docProperty in docsProperties)
        {
          var foundObj = new FoundObject
          {
            Path = new DavPath(docProperty.Key),
            Type = FoundObjectType.Document,
            FoundProperties = docProperty.Value
          };

          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return null;
          }

          // The current user's checkouts always qualify; anyone's checkout qualifies only for an
          // admin when checkIn is false.
          if (versionServiceHelper.CheckedOutByCurrentUser(foundObj) ||
              (!checkIn && versionServiceHelper.CheckedOut(foundObj) && context.IsAdmin))
          {
            if (progress?.CancellationToken.IsCancellationRequested == true)
            {
              return null;
            }

            // The parent is derived from the document path and used as the tag-cache key.
            var folder = new ObjectDescriptor { Path = new DavPath(docProperty.Key) }.Parent;
            if (!foldersDocumentTagsCache.ContainsKey(folder))
            {
              var folderTags = await foldersService.DocumentTags(folder);
              foldersDocumentTagsCache.Add(folder, folderTags);
            }

            versionServiceHelper.CheckObjectForChanges(foundObj, checkIn, appendNewVersion, checkInFolder,
              uploadHelper, progress,
              preparedResult, foldersDocumentTagsCache[folder]);

            // Once the result is flagged as applied to all, the remaining documents in this loop
            // are not passed to CheckObjectForChanges.
            if (preparedResult.IsAppliedToAll)
            {
              break;
            }
          }
        }
      }

      if (progress?.CancellationToken.IsCancellationRequested == true)
      {
        return null;
      }

      // Tag handling for new files happens only on folder check-in, after the document pass so it
      // can use TagValues gathered there.
      if (checkInFolder && preparedResult.DocumentsToAdd.Any())
      {
        var openTagsDialog = true;
        // For a single new file, the dialog is skipped when its folder defines tags, some values
        // are already stored, and every required tag has a stored value.
        if (preparedResult.DocumentsToAdd.Count == 1)
        {
          var folderTags = await foldersService.DocumentTags(preparedResult.DocumentsToAdd[0].Parent);
          if (folderTags != null && folderTags.Count > 0 && preparedResult.TagValues.Count > 0)
          {
            // check if all required tags exist
            if (folderTags.Where(t => t.IsRequired)
              .All(t => preparedResult.TagValues.ContainsKey(t.Id)))
            {
              openTagsDialog = false;

              // SetTags keeps only stored values whose Id the folder defines; the old and new
              // names are the same, so nothing is renamed.
              var x = new UpdateObjectTags
              {
                ObjectToUpdate = preparedResult.DocumentsToAdd[0],
                NewName = versionServiceHelper.GetObjectName(preparedResult.DocumentsToAdd[0]),
                OldName = versionServiceHelper.GetObjectName(preparedResult.DocumentsToAdd[0]),
                RemoveTags = null,
                SetTags = preparedResult.TagValues.Values.Where(x => folderTags.Any(y => y.Id == x.Id)).ToList(),
              };
              preparedResult.UpdateTags.Add(x);

              // add comment
              if (x.SetTags.All(x => x.Id != "DAV:comment") && preparedResult.TagValues.ContainsKey("DAV:comment"))
              {
                x.SetTags.Add(preparedResult.TagValues["DAV:comment"]);
              }
            }
          }
        }
        else if (preparedResult.TagValues.ContainsKey("DAV:comment"))
        {
          // With several new files, the stored comment goes into an entry for the first file only,
          // and the dialog below still opens.
          preparedResult.UpdateTags.Add(new UpdateObjectTags
          {
            ObjectToUpdate = preparedResult.DocumentsToAdd[0],
            NewName = versionServiceHelper.GetObjectName(preparedResult.DocumentsToAdd[0]),
            OldName = versionServiceHelper.GetObjectName(preparedResult.DocumentsToAdd[0]),
            RemoveTags = null,
            SetTags = new List<TagValue> { preparedResult.TagValues["DAV:comment"] },
          });
        }

        if (openTagsDialog)
        {
          // The callback returns one tag update per file it handled and reports whether the user
          // chose to apply the values to all files.
          var result =
            uploadHelper.SetTags(preparedResult.DocumentsToAdd, progress, preparedResult, true, true, out var applyToAll);
          preparedResult.UpdateTags.AddRange(result);

          // Choosing apply-to-all copies the chosen values into TagValues, overwriting by Id, so
          // later entries win when several files set the same tag.
          if (applyToAll)
          {
            foreach (var tag in result.SelectMany(x => x.SetTags))
            {
              if (preparedResult.TagValues.ContainsKey(tag.Id))
              {
                preparedResult.TagValues[tag.Id] = tag;
              }
              else
              {
                preparedResult.TagValues.Add(tag.Id, tag);
              }
            }
          }
        }
      }

      progress?.Step(ServicesTerms.Version_Message_FilesArePrepared);
      return preparedResult;
    }

    private void CheckFoldersAndDocumentsToCreate(ObjectDescriptor folderToCheckIn, List<string> existingPaths,
      CheckInPreparedResult preparedResult)
    {
      // Nothing is queued if CheckFolder fails for the local path. Otherwise, local subfolders and
      // files are converted to server paths, and only those absent from existingPaths are added.
      var folderPath = fileSystemHelper.LocalName(folderToCheckIn);
      if (fileSystemHelper.CheckFolder(folderPath))
      {
        var dirs = fileSystemHelper.ListSubFolders(folderPath).Select(p => fileSystemHelper.ServerName(p));
        preparedResult.FoldersToCreate.AddRange(dirs.Where(folderPath => !existingPaths.Contains(folderPath))
          .Select(path => new ObjectDescriptor { Path = new DavPath(path) }));

        var files = fileSystemHelper.ListFiles(folderPath).Select(p => fileSystemHelper.ServerName(p));
        preparedResult.DocumentsToAdd.AddRange(files.Where(filePath => !existingPaths.Contains(filePath))
          .Select(path => new ObjectDescriptor { Path = new DavPath(path) }));
      }
    }

    /// <summary>
    /// The using declaration keeps the content stream open until the awaited Put finishes, then
    /// disposes it.
    /// </summary>
    internal async Task<ChecksumResult<PutErrorCode>> UploadNewContent(ObjectDescriptor checkInObject,
      IProgressCallback fileProgressHelper)
    {
      var sourcePath = fileSystemHelper.LocalName(checkInObject);
      using var content = fileSystemHelper.ReadFileContent(sourcePath);
      return await webDavHelper.Client.Put(checkInObject.Path, content, fileProgressHelper,
        fileProgressHelper?.CancellationToken);
    }

    /// <summary>
    /// Returns false as soon as a finished task reports cancellation; otherwise returns true after
    /// every upload has completed.
    /// </summary>
    internal async Task<bool> FirstCheckInDocuments(CheckInPreparedResult preparedResult, ObjectDescriptor folder, IProgress progress,
      VersionResult result, bool cleanAfterCheckIn, List<Tag> allTags)
    {
      // Picks new files whose path starts with the folder's path and that either sit directly in
      // it or have a parent that is not itself a prepared object.
      var addedDocuments = preparedResult.DocumentsToAdd.Where(f =>
        f.Path.StartsWith(folder.Path.ToString()) && (f.Parent?.Path == folder.Path ||
                                           preparedResult.PreparedObjects.All(o => o.Path != f.Parent.Path)))
        .ToList();
      var tasksList = new List<Task<FileTaskResult>>();
      var documentsCount = addedDocuments.Count;
      for (var i = 0; i < documentsCount; i++)
      {
        var addedDocument = addedDocuments[i];
        // addedDocument is declared inside the loop, so each task captures its own file and not
        // the last one.
        tasksList.Add(Task.Run(async () =>
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return new FileTaskResult { Cancel = true, };
          }

          progress?.Step(string.Format(ServicesTerms.Version_Message_AddDoc, addedDocument.Path));
          var sourcePath = fileSystemHelper.LocalName(addedDocument);
          // Tags come from the first UpdateTags entry for this path; without one, only the created
          // date is sent.
          var setTags = preparedResult.UpdateTags.FirstOrDefault(t => t.ObjectToUpdate.Path == addedDocument.Path)
            ?.SetTags;
          var properties = setTags != null
            ? tagPropertyConverter.PropertiesToUpdate(setTags,
              allTags)
            : new List<PropertyToUpdate>();
          // Adds the local file's creation date to the properties sent with the upload.
          tagPropertyConverter.SetFileCreatedDate(properties, sourcePath);

          await webDavHelper.AddExistingDocument(sourcePath, addedDocument, properties,
            new FileProgressHelper(progress));
          // Runs inside each task after its upload, so local files are removed or locked one by
          // one as uploads finish.
          CleanOrSetReadonlyDocument(addedDocument, cleanAfterCheckIn);
          // Tasks run concurrently, so each append to ChangedObjects takes its lock.
          lock (result.ChangedObjects)
          {
            result.ChangedObjects.Add(addedDocument);
          }

          return new FileTaskResult { Success = true };
        }));

        // Adds without waiting while fewer than MaxTasksNumber tasks run and at least
        // MaxTasksNumber files remain after this one. For example, with 6 files, i=0 and i=1 only
        // queue tasks, and from i=2 onward each iteration waits.
        if (tasksList.Count != MaxTasksNumber && documentsCount - i - 1 >= MaxTasksNumber)
        {
          continue;
        }

        // The last iteration waits for every task, so nothing is still uploading when the method
        // returns true.
        if (i == documentsCount - 1)
        {
          await Task.WhenAll(tasksList);
        }
        else
        {
          await Task.WhenAny(tasksList);
        }

        // Only completed tasks are inspected; when this returns false, tasks still running are not
        // awaited.
        if (tasksList.Where(x => x.IsCompleted).Any(x => x.Result.Cancel))
        {
          return false;
        }

        // Dropping finished tasks frees slots, so the count stays at or below MaxTasksNumber.
        tasksList.RemoveAll(x => x.IsCompleted);
      }

      return true;
    }

    internal void SetFileModifiedProperty(UpdateObjectTags tagsToUpdate)
    {
      // The value is appended without checking for an existing entry with the same Id.
      tagsToUpdate.SetTags ??= new List<TagValue>();
      tagsToUpdate.SetTags.Add(new TagValue
        { Id = "BRASARIO:file-modified", Value = dateConverter.GetNowPropertyValue() });
    }

    internal void SetChecksumProperty(UpdateObjectTags tagsToUpdate, string checksum)
    {
      // SetTags is created if missing, and the checksum is appended as given.
      tagsToUpdate.SetTags ??= new List<TagValue>();
      tagsToUpdate.SetTags.Add(new TagValue
        { Id = "BRASARIO:checksum", Value = checksum });
    }

    /// <summary>
    /// Does nothing when the local path cannot be written. Otherwise, documents are deleted when
    /// clean is set, and anything else, including folders, is made read-only.
    /// </summary>
    internal void CleanOrSetReadonlyDocument(ObjectDescriptor objectDescriptor, bool clean)
    {
      var objectPath = fileSystemHelper.LocalName(objectDescriptor);
      if (fileSystemHelper.CannotWriteTo(objectPath))
      {
        return;
      }

      if (clean && objectDescriptor.Type == ObjectType.Document)
      {
        fileSystemHelper.RemoveFile(objectDescriptor, true);
      }
      else
      {
        fileSystemHelper.SetFileToReadonly(objectPath);
      }
    }

    internal async Task CreateSubfolders(CheckInPreparedResult preparedResult, ObjectDescriptor folder, IProgress progress,
      VersionResult result)
    {
      // Ordering by path length puts parents before children, e.g. /a/b is created before /a/b/c.
      var folders = preparedResult.FoldersToCreate.Where(f =>
          f.Path.StartsWith(folder.Path.ToString()) && (f.Parent?.Path == folder.Path ||
                                             preparedResult.PreparedObjects.All(o => o.Path != f.Parent.Path)))
        .OrderBy(f => f.Path.ToString().Length);

      foreach (var addedSubfolder in folders)
      {
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return;
        }

        progress?.UpdateMessage(string.Format(ServicesTerms.Version_Message_CreateFolder, addedSubfolder.Path));
        // A failed MKCOL is not recorded, and the loop moves on to the next folder.
        var makeCollectionResult = await webDavHelper.Client.MakeCollection(addedSubfolder.Path);
        if (makeCollectionResult.Success)
        {
          // No lock is needed because folders are created one after another.
          result.ChangedObjects.Add(addedSubfolder);
        }
      }
    }
  }
}
