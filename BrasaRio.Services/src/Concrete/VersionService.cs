/*
 * Runs version operations against a WebDAV server: checking objects out to local copies, checking
 * them back in with new content and properties, undoing checkouts, appending a version,
 * downloading, and finding changed documents. Most public methods follow the same pattern. They
 * validate arguments, start an optional trace whose scope name comes from ScopePrefix, and report
 * work through IProgress. They also poll the progress token between steps, so a cancelled call
 * returns the partial VersionResult gathered so far. A ServiceException is rethrown unchanged, and
 * any other exception goes to the base HandleException. Check-out, download and bulk undo run
 * per-object work on Task.Run in windows of at most MaxTasksNumber tasks; each task returns a
 * FileTaskResult carrying success, cancel or an error, which the outer loop routes to the
 * callbacks.
 */
namespace BrasaRio.Services.Concrete
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Threading.Tasks;

  using BrasaRio.Localizations.Properties.Services;
  using BrasaRio.Services.Abstracts;
  using BrasaRio.Services.Concrete.Internal;
  using BrasaRio.Services.Concrete.Internal.Tags;
  using BrasaRio.Services.Constants;
  using BrasaRio.Services.Exceptions;
  using BrasaRio.Services.Models;
  using BrasaRio.Services.Models.Administration.Tags;
  using BrasaRio.Services.Models.Preferences;
  using BrasaRio.Services.Models.Tags;
  using BrasaRio.Services.Models.Version;
  using BrasaRio.Utils;
  using BrasaRio.WebDavClient.Concrete.Converters;
  using BrasaRio.WebDavClient.Models;
  using BrasaRio.WebDavClient.Models.ErrorCodes;
  using BrasaRio.WebDavClient.Models.Options;

  using Serilog;

  /// <summary>"Version service" service</summary>
  public class VersionService : BaseService, IVersionService
  {
    /// <summary>
    /// Filled with a method name: "CheckOut" gives "VersionService.CheckOut", which names the trace
    /// scope and is the scope passed to HandleException.
    /// </summary>
    private const string ScopePrefix = "VersionService.{0}";

    /// <summary>
    /// Upper bound on file tasks in flight at once in CheckOut, Download and
    /// UndoCheckOutForObjects; each of those loops waits for tasks to finish once its list reaches
    /// this size or the remaining objects drop below it.
    /// </summary>
    private const int MaxTasksNumber = 4;

    /// <summary>
    /// Its Client issues the WebDAV calls used here (Get, Put, CheckOut, CheckIn, UndoCheckOut,
    /// PropertyFind, PropertyPatch); UpdateProperties and SyncDocument are called on the helper
    /// itself.
    /// </summary>
    private readonly WebDavHelper webDavHelper;

    /// <summary>
    /// Maps server objects to local paths, checks local files and path length, and writes files and
    /// folders; DownloadFile, CheckOutDocument and CheckOutFolder call it from pool threads.
    /// </summary>
    private readonly IFileSystemHelper fileSystemHelper;

    private readonly TagHelper tagHelper;

    private readonly INotificationHelper notificationHelper;

    /// <summary>
    /// Its CleanOnUploadSetting decides whether local copies are cleaned after check-in or undo,
    /// and CheckIn stores the current selection in SelectedObjectDescriptors for the length of the
    /// call.
    /// </summary>
    private readonly IContext context;

    /// <summary>
    /// Used only by UnlockFolder, to produce the current-time value written to the file-modified
    /// property.
    /// </summary>
    private readonly DateConverter dateConverter;

    /// <summary>
    /// Loaded on demand: gives the cleaning flags when the setting is User, and the
    /// metadata-removal flag for downloads.
    /// </summary>
    private readonly PreferencesHelper preferencesHelper;
    private readonly RecentDocumentsHelper recentDocumentsHelper;
    private readonly FoundObjectParseHelper foundObjectParseHelper;
    private readonly SearchHelper searchHelper;
    private readonly BatchPropertyFindHelper batchPropertyFindHelper;
    private readonly VersionServiceHelper versionServiceHelper;
    /// <summary>
    /// Builds the ObjectCheckoutInfo list that CheckOut and CheckDocumentsChanges start from, and
    /// asks the download callback which existing local files may be overwritten.
    /// </summary>
    private readonly CheckOutHelper checkOutHelper;
    /// <summary>
    /// Sorts objects before check-in or undo, uploads new content, adds the file-modified and
    /// checksum properties, and is handed each local copy after a check-in or undo together with
    /// the cleaning flag.
    /// </summary>
    private readonly CheckInHelper checkInHelper;
    private readonly IMetadataHelper metadataHelper;

    /// <summary>Initializes a new instance of the <see cref="VersionService"/> class.</summary>
    /// <param name="webDavHelper">The web dav helper.</param>
    /// <param name="fileSystemHelper">The file system helper.</param>
    /// <param name="context">Context (Session) for connection</param>
    /// <param name="tagHelper">The tag helper.</param>
    /// <param name="notificationHelper">The notification helper.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="dateConverter">The date converter.</param>
    /// <param name="preferencesHelper">The preferences helper.</param>
    /// <param name="recentDocumentsHelper">The recent documents helper.</param>
    /// <param name="foundObjectParseHelper">The found object parse helper.</param>
    /// <param name="searchHelper">The search helper.</param>
    /// <param name="batchPropertyFindHelper">The batch property find helper.</param>
    /// <param name="versionServiceHelper">The version service helper.</param>
    /// <param name="checkOutHelper">The check out helper.</param>
    /// <param name="checkInHelper">The check in helper.</param>
    /// <param name="metadataHelper">The metadata helper.</param>
    public VersionService(
      WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, IContext context, TagHelper tagHelper,
      INotificationHelper notificationHelper, ILogger logger, DateConverter dateConverter,
      PreferencesHelper preferencesHelper, RecentDocumentsHelper recentDocumentsHelper,
      FoundObjectParseHelper foundObjectParseHelper, SearchHelper searchHelper,
      BatchPropertyFindHelper batchPropertyFindHelper, VersionServiceHelper versionServiceHelper,
      CheckOutHelper checkOutHelper, CheckInHelper checkInHelper, IMetadataHelper metadataHelper)
      : base(context, logger)
    {
      this.webDavHelper = webDavHelper;
      this.fileSystemHelper = fileSystemHelper;
      this.notificationHelper = notificationHelper;
      this.context = context;
      this.tagHelper = tagHelper;
      this.dateConverter = dateConverter;
      this.preferencesHelper = preferencesHelper;
      this.recentDocumentsHelper = recentDocumentsHelper;
      this.foundObjectParseHelper = foundObjectParseHelper;
      this.searchHelper = searchHelper;
      this.batchPropertyFindHelper = batchPropertyFindHelper;
      this.versionServiceHelper = versionServiceHelper;
      this.checkOutHelper = checkOutHelper;
      this.checkInHelper = checkInHelper;
      this.metadataHelper = metadataHelper;
    }

    /// <summary>Check Out objects</summary>
    /// <param name="objects">Objects to Check Out</param>
    /// <param name="addToRecent">If it is true and Check Out is succeed all not existing Check Out files will added to recent</param>
    /// <param name="progress">Progress callback</param>
    /// <param name="downloadHelper">Download helper</param>
    /// <param name="fileOperationHelper">Helper to process errors</param>
    /// <returns>Result of operation</returns>
    public async Task<VersionResult> CheckOut(
      IEnumerable<ObjectDescriptor> objects, IProgress progress, IDownloadCallback downloadHelper,
      IFileOperationCallback fileOperationHelper, bool addToRecent = true)
    {
      // The throw happens before the try, so the finally block that adds to the recent list does
      // not run for a null argument.
      if (objects == null)
      {
        throw new ArgumentNullException("objects");
      }

      string scope = string.Format(ScopePrefix, "CheckOut");
      // Created before the try so that every early return, the cancel path and the finally block
      // share one list. The list grows as task windows finish.
      var result = new VersionResult { ChangedObjects = new List<ObjectDescriptor>() };
      try
      {
        // Materialized once, so the trace text and the helper call see the same objects.
        List<ObjectDescriptor> documents = objects.ToList();
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, "Check Out objects " + string.Join(",", documents));
        }

        // Each entry carries the server path, the type and whether the object is already checked
        // out; for documents it can also carry a FileInfo with server data such as LastModified.
        List<ObjectCheckoutInfo> objectsToCheckout = await checkOutHelper.GetObjectsCheckoutInfo(documents, progress);
        // CheckPathIllegalCharacters returns false for a path that cannot be used locally. Those
        // entries are offered to the error callback before any download or server checkout starts.
        List<ObjectCheckoutInfo> illegalCharactersObjects = objectsToCheckout.Where(x => !EncodingHelper.CheckPathIllegalCharacters(x.Path.ToString())).ToList();
        if (illegalCharactersObjects.Any())
        {
          foreach (ObjectCheckoutInfo objectCheckoutInfo in illegalCharactersObjects)
          {
            string exceptionMessage = objectCheckoutInfo.Type == ObjectType.Document
                                        ? ServicesTerms.VersionService_IllegalCharactersCheckOutInSingleFile
                                        : ServicesTerms.VersionService_IllegalCharactersCheckOutInSingleFolder;
            // A true answer skips just that object. A false answer abandons the whole check-out
            // and returns the still-empty result, since nothing has been checked out at this
            // point.
            if (fileOperationHelper.HandleException(new IllegalCharactersException(exceptionMessage), objectCheckoutInfo))
            {
              objectsToCheckout.Remove(objectCheckoutInfo);
            }
            else
            {
              return result;
            }
          }
        }

        // Only documents not yet checked out that have server file info qualify, keyed by server
        // path.
        Dictionary<DavPath, DownloadingFileInfo> downloadFilesInfo = objectsToCheckout.Where(x => x.Type == ObjectType.Document && !x.IsCheckedOut && (x.FileInfo != null)).ToDictionary(l => l.Path, l => l.FileInfo);
        // Cancellation is checked between each preparation step; returning here leaves the server
        // untouched.
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // Sets the progress total to the remaining object count before the per-object steps below.
        progress?.UpdateTotal(objectsToCheckout.Count, ServicesTerms.Version_Message_PreparingFiles, false);
        // Server modification dates keyed by path string, so SaveDocument can stamp each saved
        // file. For example, a document whose LastModified is set keeps that date on disk, while
        // one with a null date is left out of this map and saved without an explicit timestamp.
        Dictionary<string, DateTime> lastModifiedDates = downloadFilesInfo.Where(f => f.Value.LastModified.HasValue).ToDictionary(l => l.Key.ToString(), l => l.Value.LastModified.Value);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // Asks the download callback about existing local files for documents not yet checked out.
        // Each value is a (check out, download) pair keyed by local name; a local name missing
        // from the map means both steps run.
        Dictionary<string, ValueTuple<bool, bool>> overriteFiles = await checkOutHelper.CheckWritablesFilesForCheckout(
                                                                     downloadHelper,
                                                                     objectsToCheckout.Where(x => !x.IsCheckedOut && x.Type == ObjectType.Document)
                                                                                      .ToList());
        var tasksList = new List<Task<FileTaskResult>>();
        // Objects already checked out on the server are skipped entirely: they are neither
        // recorded as changed nor downloaded again.
        List<ObjectCheckoutInfo> objectsToCheckoutList = objectsToCheckout.Where(x => !x.IsCheckedOut).ToList();
        int objectsCount = objectsToCheckoutList.Count;
        for (int i = 0; i < objectsCount; i++)
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return result;
          }

          ObjectCheckoutInfo checkOutObject = objectsToCheckoutList[i];
          // The local name is also the key into overriteFiles, so it has to match the name used
          // when the callback was asked.
          string localName = fileSystemHelper.LocalName(checkOutObject);
          progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_CheckingOut, versionServiceHelper.GetObjectName(checkOutObject), progress.MessageMaxLenght));
          if (checkOutObject.Type == ObjectType.Document)
          {
            // A callback answer of (true, false) checks the document out on the server but keeps
            // the existing local file. An answer of (false, anything) makes CheckOutDocument
            // return neither success nor error, so the document is silently left out.
            bool doCheckOut = !overriteFiles.ContainsKey(localName) || overriteFiles[localName].Item1;
            bool doDownload = !overriteFiles.ContainsKey(localName) || overriteFiles[localName].Item2;
            tasksList.Add(CheckOutDocument(progress, checkOutObject, localName, lastModifiedDates, doCheckOut, doDownload));
          }
          else if (checkOutObject.Type == ObjectType.Folder)
          {
            tasksList.Add(CheckOutFolder(progress, checkOutObject, localName));
          }

          // The list is drained once it holds MaxTasksNumber tasks, or once fewer than
          // MaxTasksNumber objects remain after this one. With 6 objects, nothing waits after i=0
          // and i=1. At i=2, three tasks are pending and 3 objects remain, so the loop waits for
          // any one of them, and it waits again after each further add. At i=5, the last, it waits
          // for all.
          if (tasksList.Count != 0 && ((tasksList.Count == MaxTasksNumber) || (objectsCount - i - 1 < MaxTasksNumber)))
          {
            if (i == objectsCount - 1)
            {
              // On the last object every outstanding task must finish, so that no result is left
              // uncollected.
              await Task.WhenAll(tasksList);
            }
            else
            {
              // Otherwise one finished task frees a slot. Several may have finished by then, and
              // all of them are collected below.
              await Task.WhenAny(tasksList);
            }

            // Result is read only from completed tasks, so this does not block; tasks still
            // running stay in the list for a later round.
            List<FileTaskResult> taskResults = tasksList.Where(x => x.IsCompleted).Select(x => x.Result).ToList();
            List<ObjectDescriptor> checkedOutObjects = taskResults.Where(x => x.Success).Select(x => x.Document).ToList();
            // ChangedObjects is appended only on this awaiting flow, never inside the tasks, so
            // check-out needs no lock here.
            result.ChangedObjects.AddRange(checkedOutObjects);
            // The success callback gets the count for this round, not a running total.
            fileOperationHelper?.HandleSuccess(checkedOutObjects.Count);
            // One cancelled task stops the whole operation, after this round's successes have been
            // recorded. Tasks still running are not awaited.
            if (taskResults.Any(x => x.Cancel))
            {
              progress?.Step(ServicesTerms.Version_Message_DownloadCancelled);
              return result;
            }

            // Errors are handled in list order. The first one that stops the loop drops the
            // remaining errors of this round.
            foreach (FileTaskResult taskResult in taskResults.Where(x => x.Error != null))
            {
              // Forbidden is produced by CheckOutDocument when the GET is refused. It shows the
              // download quota message and stops all further check-outs.
              if (taskResult.Error is ServiceException serviceException && serviceException.Kind == ServiceExceptionKind.Forbidden)
              {
                notificationHelper.ShowDownloadQuotaMessage();
                return result;
              }

              // An IOException with this HResult shows only the inaccessible-file message for that
              // document; the loop then continues without asking the error callback.
              if (taskResult.Error is IOException ioException && (ioException.HResult == -2147024864))
              {
                downloadHelper?.ShowFileIsInaccessibleMessage(fileSystemHelper.DocumentName(taskResult.Document.Path.ToString()));
              }
              else if (fileOperationHelper != null)
              {
                // The callback decides: true moves on to the next error and objects, false returns
                // what has been checked out so far.
                bool continueDownload = fileOperationHelper.HandleException(taskResult.Error, taskResult.Document);
                if (!continueDownload)
                {
                  return result;
                }
              }
              else
              {
                // Without an error callback the error leaves the loop and reaches the catch
                // blocks: a ServiceException is rethrown to the caller, and any other exception
                // goes to HandleException.
                throw taskResult.Error;
              }
            }

            // Removing finished tasks frees slots, so the next iterations can fill the window to
            // MaxTasksNumber again.
            tasksList.RemoveAll(x => x.IsCompleted);
          }
        }

        // Complete is reached only on a full run; early returns leave the progress as it stands.
        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (OperationCanceledException ex)
      {
        // A cancel requested through progress returns the partial result. An
        // OperationCanceledException without a requested cancel is treated as a failure.
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        HandleException(scope, ex);
        // If HandleException returns, the caller gets null rather than the partial result.
        return null;
      }
      catch (ServiceException)
      {
        // Service errors pass through unchanged, so the caller can read their Kind.
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
      finally
      {
        // Runs on every exit from the try, including early returns and errors, so whatever was
        // checked out before the stop still reaches the recent list.
        if (addToRecent)
        {
          // Objects whose parent was also checked out in this call are left out, so a checked-out
          // folder is listed without each item under it. For example, with /a and /a/x.doc both in
          // the result, only /a is added.
          recentDocumentsHelper.Add(result.ChangedObjects.Where(o => result.ChangedObjects.All(a => a.Path != o.Parent.Path)).ToList());
        }
      }
    }

    /// <summary>
    /// Downloads and saves the document, then checks it out on the server, all on a pool thread,
    /// and folds the outcome into a FileTaskResult. The download runs only when both flags are set.
    /// With doCheckOut alone, only the server checkout happens. With doCheckOut false, the result
    /// has Success false and no document or error. Errors in the download part come back as Error
    /// with the document attached, so CheckOut can route them to its callback.
    /// </summary>
    private async Task<FileTaskResult> CheckOutDocument(IProgress progress, ObjectDescriptor checkOutDocument, string localName, Dictionary<string, DateTime> lastModifiedDates, bool doCheckOut, bool doDownload)
    {
      // Task.Run moves the GET and the local file write in SaveDocument onto a pool thread, so
      // CheckOut can keep several documents going at once.
      return await Task.Run(async () =>
                            {
                              if (doCheckOut && doDownload)
                              {
                                if (progress?.CancellationToken.IsCancellationRequested == true)
                                {
                                  return new FileTaskResult { Cancel = true };
                                }

                                try
                                {
                                  // The same illegal-character test as in CheckOut, here turned
                                  // into an error result for this one document.
                                  if (!EncodingHelper.CheckPathIllegalCharacters(checkOutDocument.Path.ToString()))
                                  {
                                    throw new IllegalCharactersException(ServicesTerms.VersionService_IllegalCharactersCheckOutInSingleFile);
                                  }

                                  GetResult getResult = await webDavHelper.Client.Get(checkOutDocument.Path, null);
                                  // A refused GET becomes a Forbidden ServiceException with an
                                  // empty message, which CheckOut turns into the download quota
                                  // notice.
                                  if (getResult.ErrorCode == GetErrorCode.Forbidden)
                                  {
                                    return new FileTaskResult
                                           {
                                             Error = new ServiceException(string.Empty, ServiceExceptionKind.Forbidden),
                                             Document = checkOutDocument
                                           };
                                  }

                                  // A failed GET with any other code is returned as an error,
                                  // before the server checkout.
                                  if (!getResult.Success)
                                  {
                                    ThrowGetException(getResult.ErrorCode, checkOutDocument.Path.ToString());
                                  }

                                  // The checked-out copy is saved writable (readOnly false) and,
                                  // when the server date is known, with that modification time.
                                  SaveDocument(checkOutDocument.Path.ToString(), localName, getResult.Body, lastModifiedDates, false);
                                }
                                catch (Exception ex)
                                {
                                  return new FileTaskResult
                                         {
                                           Error = ex,
                                           Document = checkOutDocument
                                         };
                                }
                              }

                              // Reached with doCheckOut true either after a successful download or
                              // when the callback chose to keep the local file.
                              if (doCheckOut)
                              {
                                if (progress?.CancellationToken.IsCancellationRequested == true)
                                {
                                  return new FileTaskResult { Cancel = true };
                                }

                                // Only a successful server checkout marks the document as changed.
                                // A refused checkout falls through to Success false without an
                                // error.
                                Result<CheckOutErrorCode> checkOutResult = await webDavHelper.Client.CheckOut(checkOutDocument.Path);
                                if (checkOutResult.Success)
                                {
                                  return new FileTaskResult
                                         {
                                           Document = checkOutDocument,
                                           Success = true
                                         };
                                }
                              }

                              // This result has no Document and no Error, so CheckOut neither
                              // records it nor reports it.
                              return new FileTaskResult { Success = false };
                            });
    }

    /// <summary>
    /// Creates the local folder first and then checks the folder out on the server. Success mirrors
    /// the server answer, and validation or local file errors come back as an error result for this
    /// folder.
    /// </summary>
    private async Task<FileTaskResult> CheckOutFolder(IProgress progress, ObjectDescriptor checkOutFolder, string localName)
    {
      return await Task.Run(async () =>
                            {
                              try
                              {
                                if (!EncodingHelper.CheckPathIllegalCharacters(checkOutFolder.Path.ToString()))
                                {
                                  throw new IllegalCharactersException(ServicesTerms.VersionService_IllegalCharactersCheckOutInSingleFolder);
                                }

                                // Length is checked before CreateFolder, so an overlong local path
                                // fails with PathTooLongException and the localized message.
                                if (!fileSystemHelper.CheckPathLength(localName))
                                {
                                  throw new PathTooLongException(ServicesTerms.VersionService_FolderPathTooLong);
                                }

                                fileSystemHelper.CreateFolder(localName);
                                // A cancel at this point leaves the newly created local folder in
                                // place without a server checkout.
                                if (progress?.CancellationToken.IsCancellationRequested == true)
                                {
                                  return new FileTaskResult { Cancel = true };
                                }

                                Result<CheckOutErrorCode> folderResult = await webDavHelper.Client.CheckOut(checkOutFolder.Path);
                                // A failed server checkout still sets Document, but Success is
                                // false, so the folder is neither recorded nor reported as an
                                // error.
                                return new FileTaskResult
                                       {
                                         Document = checkOutFolder,
                                         Success = folderResult.Success
                                       };
                              }
                              catch (Exception ex)
                              {
                                return new FileTaskResult
                                       {
                                         Error = ex,
                                         Document = checkOutFolder
                                       };
                              }
                            });
    }

    /// <summary>
    /// Gets last-modified and length for every path in one batch request. A path missing from the
    /// reply is treated as an error and throws.
    /// </summary>
    private async Task<Dictionary<string, DownloadingFileInfo>> GetDownloadingFilesInfo(List<DavPath> paths, IProgress progress)
    {
      var fileInfoDictionary = new Dictionary<string, DownloadingFileInfo>();
      // The total is set before the batch request; each parsed path below then advances it by one
      // Step.
      progress?.UpdateTotal(1, ServicesTerms.Version_Message_PreparingFiles, true);
      // One batch request at depth zero covers all paths, asking for last-modified, file-modified
      // and content length. The reply is keyed by path string, which is how each path is looked up
      // below.
      Dictionary<string, List<PropertyFound>> propertiesFoundResults = await Task.Run(async () => await batchPropertyFindHelper.BatchPropertyFind(
                                                                                                         paths, Depth.CurrentOnly,
                                                                                                         new List<PropertyToFind>
                                                                                                         {
                                                                                                           PropertiesToFind.LastModified,
                                                                                                           PropertiesToFind.FileModified,
                                                                                                           PropertiesToFind.ContentLength
                                                                                                         }));
      foreach (DavPath path in paths)
      {
        if (!propertiesFoundResults.ContainsKey(path.ToString()))
        {
          ThrowPropertiesFindException(PropertyFindErrorCode.Error);
        }

        var fileInfo = new DownloadingFileInfo();

        // The date comes from GetServerFileModified over the found properties. Without one,
        // LastModified stays unset, and the file is later saved without an explicit date.
        DateTime? serverDate = foundObjectParseHelper.GetServerFileModified(propertiesFoundResults[path.ToString()]);
        if (serverDate != null)
        {
          fileInfo.LastModified = serverDate.Value;
        }

        // A missing or non-numeric DAV:getcontentlength leaves ContentLength as constructed, so
        // that file adds no bytes to Download's progress total.
        if (long.TryParse(foundObjectParseHelper.PropertyStringValue(propertiesFoundResults[path.ToString()], "DAV:getcontentlength"), out long contentLength))
        {
          fileInfo.ContentLength = contentLength;
        }

        fileInfoDictionary.Add(path.ToString(), fileInfo);
        // On cancel the loop stops after storing the current path, so the dictionary may hold only
        // the first paths. Download checks the token right after this call returns.
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          break;
        }

        progress?.Step();
      }

      return fileInfoDictionary;
    }

    /// <summary>Check if documents were changed</summary>
    /// <param name="objects">Objects to check for changes</param>
    /// <param name="progress">Progress to show</param>
    /// <returns>Result of operation</returns>
    public async Task<ChangesCheckResult> CheckDocumentsChanges(IEnumerable<ObjectDescriptor> objects, IProgress progress)
    {
      if (objects == null)
      {
        throw new ArgumentNullException("objects");
      }

      string scope = string.Format(ScopePrefix, "CheckDocumentsChanges");
      try
      {
        List<ObjectDescriptor> documents = objects.ToList();
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, "Check " + string.Join(",", documents) + " for changes");
        }

        // Reuses the check-out preparation to gather server state, then lets checkOutHelper build
        // the ChangesCheckResult from that list.
        List<ObjectCheckoutInfo> objectsToCheck = await checkOutHelper.GetObjectsCheckoutInfo(documents, progress);
        ChangesCheckResult result = await checkOutHelper.GetChangesCheckResult(objectsToCheck);
        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>
    /// Picks the SaveFile overload by whether a server date is known. lastModifiedDates is keyed by
    /// the server path string, not by the local name.
    /// </summary>
    private void SaveDocument(string path, string localName, Stream content, Dictionary<string, DateTime> lastModifiedDates, bool readOnly)
    {
      if (lastModifiedDates.ContainsKey(path))
      {
        fileSystemHelper.SaveFile(localName, content, lastModifiedDates[path], readOnly);
      }
      else
      {
        fileSystemHelper.SaveFile(localName, content, readOnly);
      }
    }

    /// <summary>Download file content and return stream</summary>
    /// <param name="document">Document file name</param>
    /// <returns>Stream with document content</returns>
    public async Task<Stream> DownloadFileAsStream(ObjectDescriptor document)
    {
      if (document == null)
      {
        throw new ArgumentNullException("document");
      }

      // Only documents can be read. Any other type throws a plain Exception before the try, so it
      // never reaches HandleException.
      if (document.Type != ObjectType.Document)
      {
        throw new Exception(ServicesTerms.Common_Exception_MethodShould);
      }

      string scope = string.Format(ScopePrefix, "DownloadFileAsStream");
      try
      {
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, $"Download content of document {document.Path}");
        }

        // The GET runs without a progress helper. A failed answer is handed to ThrowGetException
        // with its error code and path.
        GetResult getResult = await webDavHelper.Client.Get(document.Path, null);
        if (!getResult.Success)
        {
          ThrowGetException(getResult.ErrorCode, document.Path.ToString());
        }

        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        // Ownership of the body stream passes to the caller.
        return getResult.Body;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Undo Check Out objects</summary>
    /// <param name="objects">Objects to Undo Check Out</param>
    /// <param name="progress">Progress callback</param>
    /// <param name="uploadHelper">Upload helper</param>
    /// <returns>Result of operation</returns>
    public async Task<VersionResult> UndoCheckOut(
      IEnumerable<ObjectDescriptor> objects, IProgress progress, IUploadCallback uploadHelper)
    {
      if (objects == null)
      {
        throw new ArgumentNullException("objects");
      }

      string scope = string.Format(ScopePrefix, "UndoCheckOut");
      var result = new VersionResult { ChangedObjects = new List<ObjectDescriptor>() };
      try
      {
        List<ObjectDescriptor> pathsToUndoCheckout = objects.ToList();
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, "Undo Check Out of " + string.Join(",", pathsToUndoCheckout));
        }

        // An explicit Yes setting wins. User defers to the saved user
        // preference, and any other value means no cleaning.
        bool cleanAfterUndoLock = context.CleanOnUploadSetting == CleanOnUploadSetting.Yes;
        if (context.CleanOnUploadSetting == CleanOnUploadSetting.User)
        {
          Preferences preferences = await preferencesHelper.Load();
          cleanAfterUndoLock = preferences.IsOnUndoLock;
        }

        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // PrepareObjects sorts the selection, and only its PreparedObjects are undone here. A null
        // result or an empty list means there is nothing to undo, and the call completes normally.
        CheckInPreparedResult preparedResult = await checkInHelper.PrepareObjects(pathsToUndoCheckout, false, false, false, progress, uploadHelper);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        if (preparedResult != null && preparedResult.PreparedObjects.Any())
        {
          // The total is the number of prepared objects. Each finished undo steps it once inside
          // UndoCheckOutForObjects.
          progress?.UpdateTotal(preparedResult.PreparedObjects.Count, ServicesTerms.Version_Message_CheckOutForFiles, true);
          // Undo runs in parallel windows. A false answer means a task saw cancellation, and the
          // partial result is returned without completing progress.
          var checkedInFiles = await UndoCheckOutForObjects(preparedResult.PreparedObjects, result, cleanAfterUndoLock, progress);
          if (checkedInFiles == false)
          {
            return result;
          }
        }

        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        // Unlike CheckOut, cancellation is recognised inside the general catch; a requested cancel
        // returns what was undone so far.
        if (ex is OperationCanceledException)
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return result;
          }
        }

        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Check In objects</summary>
    /// <param name="objects">Objects to Check In</param>
    /// <param name="appendNewVersion">If is true - append new version for documents (not Older Office documents)</param>
    /// <param name="progress">Progress callback</param>
    /// <param name="uploadHelper">Upload helper</param>
    /// <param name="documentTags">Sets tags after check in</param>
    /// <returns>Result of operation</returns>
    public async Task<VersionResult> CheckIn(
      IEnumerable<ObjectDescriptor> objects, bool appendNewVersion, IProgress progress, IUploadCallback uploadHelper, List<UpdateObjectTags> documentTags)
    {
      if (objects == null)
      {
        throw new ArgumentNullException("objects");
      }

      string scope = string.Format(ScopePrefix, "CheckIn");
      var result = new VersionResult
                   {
                     ChangedObjects = new List<ObjectDescriptor>(),
                     TagValues = new Dictionary<string, TagValue>()
                   };
      try
      {
        var pathsToCheckIn = objects.ToList();
        // The selection is published on the shared context for the length of the call and cleared
        // in finally on every exit, including errors and early returns.
        context.SelectedObjectDescriptors = pathsToCheckIn;
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, "Check In " + string.Join(",", pathsToCheckIn));
        }

        // The fourth argument is true when the selection holds any non-document. The result drives
        // the rest of the call: PreparedObjects are checked in, NotCheckInObjects only have their
        // checkout undone, and ChangedContentDocuments are the documents whose content gets
        // uploaded.
        CheckInPreparedResult preparedResult = await checkInHelper.PrepareObjects(
                                                 pathsToCheckIn, true, appendNewVersion, pathsToCheckIn.Any(o => !(o.Type == ObjectType.Document)), progress, uploadHelper);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // Tag values gathered during preparation are returned even if the call is cancelled right
        // after.
        result.TagValues = preparedResult.TagValues;
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // The total counts the objects to check in plus the objects whose checkout will only be
        // undone.
        progress?.UpdateTotal(preparedResult.PreparedObjects.Count + preparedResult.NotCheckInObjects.Count, ServicesTerms.Version_Message_CheckInFiles, true);
        // All tag definitions are fetched once and reused by every property update in the loop.
        List<Tag> allTags = await tagHelper.AllTags();
        // Check-in and undo have separate cleaning flags. With the setting Yes both are on, with
        // User each comes from the saved preferences, and with any other value both stay off.
        bool cleanAfterCheckIn = context.CleanOnUploadSetting == CleanOnUploadSetting.Yes;
        bool cleanAfterUndoLock = context.CleanOnUploadSetting == CleanOnUploadSetting.Yes;
        if (context.CleanOnUploadSetting == CleanOnUploadSetting.User)
        {
          Preferences preferences = await preferencesHelper.Load();
          cleanAfterCheckIn = preferences.IsOnCheckIn;
          cleanAfterUndoLock = preferences.IsOnUndoLock;
        }

        foreach (ObjectDescriptor checkInObject in preparedResult.PreparedObjects)
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return result;
          }

          progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_CheckingIn, versionServiceHelper.GetObjectName(checkInObject), progress.MessageMaxLenght));
          if (checkInObject.Type == ObjectType.Document)
          {
            string localName = fileSystemHelper.LocalName(checkInObject);
            // A document with no local file is skipped: nothing is uploaded or set for it, and no
            // check-in is made.
            if (fileSystemHelper.CheckFile(localName).Exists)
            {
              // Content is uploaded only for documents that preparation marked as changed.
              // Otherwise uploadSuccess stays false, and only a property update can lead to a
              // check-in.
              bool newContent = preparedResult.ChangedContentDocuments.Any(o => o.Path == checkInObject.Path);
              bool uploadSuccess = false;
              string fileChecksum = null;
              if (newContent)
              {
                var uploadResult = await checkInHelper.UploadNewContent(checkInObject, null);
                uploadSuccess = uploadResult.Success;
                fileChecksum = uploadResult.Checksum;
              }

              if (progress?.CancellationToken.IsCancellationRequested == true)
              {
                return result;
              }

              // Tag changes prepared for this path, if any, are merged with the file-modified and
              // checksum properties after a successful upload.
              UpdateObjectTags updateObjectTags = preparedResult.UpdateTags?.FirstOrDefault(u => u.ObjectToUpdate.Path == checkInObject.Path);
              if (uploadSuccess)
              {
                if (updateObjectTags == null)
                {
                  // An empty tag update is created so the upload's properties have a carrier even
                  // when no tags change.
                  updateObjectTags = new UpdateObjectTags { ObjectToUpdate = checkInObject, RemoveTags = new List<string>(), SetTags = new List<TagValue>() };
                }

                checkInHelper.SetFileModifiedProperty(updateObjectTags);
                checkInHelper.SetChecksumProperty(updateObjectTags, fileChecksum);
              }

              bool updateProperties = false;
              if (updateObjectTags != null)
              {
                // UpdateProperties writes tags and properties together, resolving them against
                // allTags. A true answer counts as a change on its own.
                updateProperties = await webDavHelper.UpdateProperties(updateObjectTags, allTags);
              }

              // Check-in requires that the upload or the property update succeeded. For example,
              // an unchanged document with a tag change is checked in carrying only new
              // properties, while an unchanged document with no tag update is not checked in here.
              if (uploadSuccess || updateProperties)
              {
                await CheckInDocument(checkInObject, cleanAfterCheckIn, result);
              }
            }
          }

          if (checkInObject.Type == ObjectType.Folder)
          {
            // Missing subfolders are created and new local files added before the folder's own
            // checkout is undone.
            await checkInHelper.CreateSubfolders(preparedResult, checkInObject, progress, result);
            await checkInHelper.FirstCheckInDocuments(preparedResult, checkInObject, progress, result, cleanAfterCheckIn, allTags);
            if (progress?.CancellationToken.IsCancellationRequested == true)
            {
              return result;
            }

            if (progress?.CancellationToken.IsCancellationRequested == true)
            {
              return result;
            }

            // The folder itself is never checked in: its server checkout is undone, using the undo
            // cleaning flag.
            await UndoCheckOutForObject(checkInObject, result, cleanAfterUndoLock);
          }
        }

        // Objects that need no check-in have their checkouts undone in parallel windows after the
        // main loop.
        if (preparedResult.NotCheckInObjects.Any())
        {
          var checkedInFiles = await UndoCheckOutForObjects(preparedResult.NotCheckInObjects, result, cleanAfterUndoLock, progress);
          if (checkedInFiles == false)
          {
            return result;
          }
        }

        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (OperationCanceledException ex)
      {
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        HandleException(scope, ex);
        return null;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
      finally
      {
        context.SelectedObjectDescriptors = null;
      }
    }

    /// <summary>
    /// Runs UndoCheckOutForObject for each object on pool threads, in windows of MaxTasksNumber
    /// using the same drain rule as CheckOut. Returns false as soon as a finished task reports
    /// cancellation, and true once the last window has finished. A refused server undo is not
    /// reported; it only leaves that object out of result.
    /// </summary>
    private async Task<bool> UndoCheckOutForObjects(List<ObjectDescriptor> objectsToUndoLock, VersionResult result, bool cleanAfterUndoLock, IProgress progress)
    {
      var tasksList = new List<Task<FileTaskResult>>();
      int documentsCount = objectsToUndoLock.Count;
      for (int i = 0; i < documentsCount; i++)
      {
        // Read into a local inside the loop, so the lambda captures this object rather than the
        // shared loop counter.
        ObjectDescriptor objectToUndoLock = objectsToUndoLock[i];
        tasksList.Add(Task.Run(async () =>
                               {
                                 if (progress?.CancellationToken.IsCancellationRequested == true)
                                 {
                                   return new FileTaskResult { Cancel = true };
                                 }

                                 // Tasks run at the same time and all add to the shared
                                 // `result.ChangedObjects`, under its lock.
                                 await UndoCheckOutForObject(objectToUndoLock, result, cleanAfterUndoLock);
                                 // The step comes after the server call, so progress counts
                                 // finished undos whether or not the server accepted them.
                                 progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_UndoCheckOut, versionServiceHelper.GetObjectName(objectToUndoLock), progress.MessageMaxLenght));
                                 return new FileTaskResult { Success = true };
                               }));

        // Same window rule as CheckOut. With 5 objects, the first wait comes at i=1, when 5-1-1=3
        // objects remain, and every later iteration waits too.
        if ((tasksList.Count == MaxTasksNumber) || (documentsCount - i - 1 < MaxTasksNumber))
        {
          if (i == documentsCount - 1)
          {
            await Task.WhenAll(tasksList);
          }
          else
          {
            await Task.WhenAny(tasksList);
          }

          // Only completed tasks are inspected. A cancelled one stops the remaining objects from
          // being started.
          if (tasksList.Where(x => x.IsCompleted).Any(x => x.Result.Cancel))
          {
            return false;
          }

          tasksList.RemoveAll(x => x.IsCompleted);
        }
      }

      return true;
    }

    private async Task UndoCheckOutForObject(ObjectDescriptor checkedOutObject, VersionResult result, bool cleanAfterUndoLock)
    {
      var uncheckOutResult = await webDavHelper.Client.UndoCheckOut(checkedOutObject.Path);
      if (uncheckOutResult.Success)
      {
        // The local copy is handed to CleanOrSetReadonlyDocument with cleanAfterUndoLock before
        // the object is recorded; a refused undo touches neither the local copy nor result.
        checkInHelper.CleanOrSetReadonlyDocument(checkedOutObject, cleanAfterUndoLock);
        lock (result.ChangedObjects)
        {
          result.ChangedObjects.Add(checkedOutObject);
        }
      }
    }

    /// <summary>
    /// Records the object only when the server check-in succeeds. ChangedObjects is appended
    /// without a lock because every caller in this class awaits it one object at a time.
    /// </summary>
    private async Task CheckInDocument(ObjectDescriptor checkInObject, bool cleanAfterCheckIn, VersionResult result)
    {
      var checkInResult = await webDavHelper.Client.CheckIn(checkInObject.Path);
      if (checkInResult.Success)
      {
        checkInHelper.CleanOrSetReadonlyDocument(checkInObject, cleanAfterCheckIn);
        result.ChangedObjects.Add(checkInObject);
      }
    }

    /// <summary>Updates tags for documents</summary>
    /// <param name="updateTags">Tag to update</param>
    /// <param name="progress">Progress callback</param>
    /// <returns>Task to update tags</returns>
    public async Task UpdateTags(List<UpdateObjectTags> updateTags, IProgress progress)
    {
      if (updateTags == null)
      {
        throw new ArgumentNullException("updateTags");
      }

      string scope = string.Format(ScopePrefix, "UpdateTags");
      try
      {
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, null);
        }

        // The checked-out state of every object is read in parallel before any change is made.
        List<Task<PropertyFindResult>> propertiesTasks = updateTags.Select(o => webDavHelper.Client.PropertyFind(o.ObjectToUpdate.Path, Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.CheckedOut })).ToList();
        await Task.WhenAll(propertiesTasks);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return;
        }

        // If any object is checked out, no tag is changed at all. The exception is not a
        // ServiceException, so it goes to HandleException.
        if (propertiesTasks.Any(t => t.Result.FoundObjects.Any(o => o.FoundProperties.Any(p => p.Id == "DAV:checked-out"))))
        {
          throw new Exception(ServicesTerms.Version_Exception_TagsNotUpdated);
        }

        progress?.UpdateTotal(updateTags.Count, ServicesTerms.Version_Message_UpdateTagsWasStarted, true);
        List<Tag> allTags = await tagHelper.AllTags();
        // Objects are updated one at a time. Folders are stepped in progress but left unchanged.
        foreach (UpdateObjectTags update in updateTags)
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return;
          }

          progress?.Step(string.Format(ServicesTerms.Version_Message_UpdateTagsFor, update.ObjectToUpdate.Path));
          if (update.ObjectToUpdate.Type == ObjectType.Document)
          {
            await UpdateDocumentTags(update, allTags);
          }
        }

        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        // UpdateTags returns no value, so after HandleException returns the caller sees plain
        // completion.
        HandleException(scope, ex);
      }
    }

    /// <summary>
    /// Wraps the property update in a server checkout and check-in. If the checkout fails, the
    /// document is skipped silently. If the update fails, the checkout is undone before throwing,
    /// and that exception stops the remaining updates in UpdateTags.
    /// </summary>
    private async Task UpdateDocumentTags(UpdateObjectTags update, List<Tag> allTags)
    {
      var checkOutResult = await webDavHelper.Client.CheckOut(update.ObjectToUpdate.Path);
      if (checkOutResult.Success)
      {
        bool success = await webDavHelper.UpdateProperties(update, allTags);
        if (success)
        {
          await webDavHelper.Client.CheckIn(update.ObjectToUpdate.Path);
        }
        else
        {
          await webDavHelper.Client.UndoCheckOut(update.ObjectToUpdate.Path);
          throw new Exception(string.Format(ServicesTerms.Version_Exception_CouldnotUpdate, update.ObjectToUpdate.Path));
        }
      }
    }

    /// <summary>Check for changes in documents between server and local</summary>
    /// <param name="objects">Version objects to check</param>
    /// <param name="progress">Progress</param>
    /// <returns>Changed documents</returns>
    public async Task<List<ObjectDescriptor>> FilterChangedDocuments(Dictionary<string, ObjectDescriptor> objects, IProgress progress)
    {
      if (objects == null)
      {
        throw new ArgumentNullException(nameof(objects));
      }

      string scope = string.Format(ScopePrefix, "FilterChangedDocuments");
      try
      {
        // Keys are local file paths and values the matching server objects; the keys are what
        // CheckFile reads below.
        List<ObjectDescriptor> objectsToCheck = objects.Values.ToList();
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, "Check " + string.Join(",", objectsToCheck) + " for changes");
        }

        var changedDates = new ChangesCheckResult
                           {
                             ChangedObjects = new List<NamedObjectDescriptor>(),
                             UnchangedObjects = new List<NamedObjectDescriptor>()
                           };
        // One depth-zero lookup per object runs in parallel, asking for last-modified and content
        // length.
        List<Task<PropertyFindResult>> tasks = objectsToCheck.Select(o => webDavHelper.Client.PropertyFind(o.Path, Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.LastModified, PropertiesToFind.ContentLength })).ToList();
        await Task.WhenAll(tasks);
        foreach (var objectToCheck in objects)
        {
          // Each object is matched to the reply whose first found object has the same path. With
          // no match, the object lands in neither list and so is never returned as changed.
          Task<PropertyFindResult> task = tasks.FirstOrDefault(t => t.Result.FoundObjects?.FirstOrDefault()?.Path == objectToCheck.Value.Path);
          if (task != null)
          {
            // FoundObjects[0] exists here because the match above read the first found object.
            List<PropertyFound> presult = task.Result.FoundObjects[0].FoundProperties;
            // Name is the DAV:displayname value when the reply contains one, otherwise null.
            var checkFile = new NamedObjectDescriptor
                            {
                              Path = objectToCheck.Value.Path,
                              Name = presult.FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString()
                            };
            CheckFileResult localFileInfo = fileSystemHelper.CheckFile(objectToCheck.Key);
            string contentLength = foundObjectParseHelper.PropertyStringValue(presult, "DAV:getcontentlength");
            // Length takes precedence when the server reports one: a server length of 2048 against
            // a local size of 2000 is passed to CompareByLength. Only when the length is missing
            // or empty is the modification date compared.
            if (!string.IsNullOrEmpty(contentLength))
            {
              versionServiceHelper.CompareByLength(checkFile, contentLength, localFileInfo.FileSize, changedDates);
            }
            else
            {
              versionServiceHelper.CompareByLastModifiedDate(checkFile, presult, localFileInfo.LastModified, changedDates);
            }
          }
        }

        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        // Only changed objects are returned, cast back to ObjectDescriptor.
        return changedDates.ChangedObjects.Select(o => (ObjectDescriptor)o).ToList();
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Undo Check Out for all files in folder recursive</summary>
    /// <param name="folder">Folder for Undo Check Out</param>
    /// <param name="progress">Progress callback</param>
    /// <returns>Success for operation</returns>
    public async Task<VersionResult> UndoChanges(ObjectDescriptor folder, IProgress progress)
    {
      if (folder == null)
      {
        throw new ArgumentNullException("folder");
      }

      // Documents are rejected with a ServiceException before the try, so the caller receives it
      // directly.
      if (folder.Type == ObjectType.Document)
      {
        throw new ServiceException(ServicesTerms.Version_Exception_MethodShouldCalledForFoldersOnly, ServiceExceptionKind.Error);
      }

      string scope = string.Format(ScopePrefix, "UnlockFolder");
      var result = new VersionResult { ChangedObjects = new List<ObjectDescriptor>() };
      try
      {
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, $"Unlock folder {folder.Path}");
        }

        // Every checked-out object found under the folder is rebuilt as a descriptor with only
        // Path set.
        List<ObjectDescriptor> objects = (await searchHelper.FindCheckoutObjects(folder, false)).Select(x => new ObjectDescriptor { Path = x.Path }).ToList();
        progress?.UpdateTotal(objects.Count, ServicesTerms.Version_Message_CheckOutForFiles, false);
        foreach (ObjectDescriptor item in objects)
        {
          progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_UndoCheckOut, versionServiceHelper.GetObjectName(item), progress.MessageMaxLenght));
          // Undos run one after another with cleaning off, so each local copy is handed to
          // CleanOrSetReadonlyDocument with false. A refused undo is skipped without error.
          await UndoCheckOutForObject(item, result, false);
        }

        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Unlock folder recursively</summary>
    /// <param name="folder">Folder to unlock</param>
    /// <param name="progress">Progress</param>
    /// <returns>Result of operation</returns>
    public async Task<VersionResult> UnlockFolder(ObjectDescriptor folder, IProgress progress)
    {
      if (folder == null)
      {
        throw new ArgumentNullException("folder");
      }

      if (folder.Type == ObjectType.Document)
      {
        throw new ServiceException(ServicesTerms.Version_Exception_MethodShouldCalledForFoldersOnly, ServiceExceptionKind.Error);
      }

      string scope = string.Format(ScopePrefix, "UnlockFolder");
      var result = new VersionResult { ChangedObjects = new List<ObjectDescriptor>() };
      try
      {
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, $"Unlock folder {folder.Path}");
        }

        // Starts with all four lists empty; CheckObjectForChanges fills it for each found object
        // below.
        var preparedFiles = new CheckInPreparedResult
        {
          ChangedContentDocuments = new List<ObjectDescriptor>(),
          NotCheckInObjects = new List<ObjectDescriptor>(),
          PreparedObjects = new List<ObjectDescriptor>(),
          UpdateTags = new List<UpdateObjectTags>()
        };

        List<FoundObject> checkedOutObjects = await searchHelper.FindCheckoutObjects(folder, false);
        progress?.UpdateTotal(checkedOutObjects.Count, ServicesTerms.Version_Message_PreparingFiles, false);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        foreach (FoundObject checkedOutObject in checkedOutObjects)
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return result;
          }

          progress?.Step();
          // The two loops below read NotCheckInObjects and PreparedObjects from what this call has
          // filled.
          versionServiceHelper.CheckObjectForChanges(checkedOutObject, true, false, true, null, progress, preparedFiles, null);
        }

        // Progress restarts with a total covering both the undo loop and the check-in loop.
        progress?.UpdateTotal(preparedFiles.NotCheckInObjects.Count + preparedFiles.PreparedObjects.Count, ServicesTerms.Version_Message_CheckOutForFiles, true);
        if (preparedFiles.NotCheckInObjects.Any())
        {
          foreach (ObjectDescriptor objectToUndoCheckOut in preparedFiles.NotCheckInObjects)
          {
            if (progress?.CancellationToken.IsCancellationRequested == true)
            {
              return result;
            }

            progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_UndoCheckOut, versionServiceHelper.GetObjectName(objectToUndoCheckOut), progress.MessageMaxLenght));
            // Objects with nothing to check in only have their checkout undone, without cleaning.
            await UndoCheckOutForObject(objectToUndoCheckOut, result, false);
          }
        }

        foreach (ObjectDescriptor objectToCheckIn in preparedFiles.PreparedObjects)
        {
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return result;
          }

          progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_CheckingIn, versionServiceHelper.GetObjectName(objectToCheckIn), progress.MessageMaxLenght));
          // Content is uploaded first, and its checksum feeds the property patch below.
          var checkInResult = await checkInHelper.UploadNewContent(objectToCheckIn, null);
          // Two properties are written: file-modified set to the current time from dateConverter,
          // and checksum from the upload.
          List<PropertyToUpdate> propertiesToUpdate = new List<PropertyToUpdate>
                                                      {
                                                        new PropertyToUpdate
                                                        {
                                                          Namespace = "BRASARIO:",
                                                          Name = "file-modified",
                                                          Remove = false,
                                                          Value = dateConverter.GetNowPropertyValue()
                                                        },
                                                        new PropertyToUpdate
                                                        {
                                                          Name = "checksum",
                                                          Namespace = "BRASARIO:",
                                                          Value = checkInResult.Checksum
                                                        }
                                                      };
          if (progress?.CancellationToken.IsCancellationRequested == true)
          {
            return result;
          }

          // Properties are patched while the document is still checked out; CheckInDocument then
          // checks it in with cleaning off.
          await webDavHelper.Client.PropertyPatch(objectToCheckIn.Path, propertiesToUpdate);
          await CheckInDocument(objectToCheckIn, false, result);
        }

        progress?.Complete();
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (OperationCanceledException ex)
      {
        // A requested cancel returns what was undone or checked in so far. Otherwise the exception
        // is handled like any other failure.
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }
        HandleException(scope, ex);
        return null;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Append new version for document</summary>
    /// <param name="document">Document to append version</param>
    /// <param name="newContent">New document version content</param>
    /// <param name="progress">Progress to show</param>
    /// <param name="uploadHelper">The upload Helper.</param>
    /// <param name="documentTags">The document Tags.</param>
    /// <returns>Success for operation</returns>
    public async Task<VersionResult> AppendNewVersion(ObjectDescriptor document, Stream newContent, IProgress progress, IUploadCallback uploadHelper, List<UpdateObjectTags> documentTags = null)
    {
      if (document == null)
      {
        throw new ArgumentNullException(nameof(document));
      }

      // Non-documents are refused with MethodNotAllowed before the try.
      if (document.Type != ObjectType.Document)
      {
        throw new ServiceException(ServicesTerms.Common_Exception_MethodShould, ServiceExceptionKind.MethodNotAllowed);
      }

      string scope = string.Format(ScopePrefix, "AppendNewVersion");
      var result = new VersionResult { ChangedObjects = new List<ObjectDescriptor>() };
      // Set only when this call made the checkout, so the cancel paths undo a checkout made here
      // and never one the user already held.
      var undoCheckOutNeeded = false;
      try
      {
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, null);
        }

        progress?.Step(TrimFileProgressMessage(ServicesTerms.Version_Message_PreparingFile, fileSystemHelper.DocumentName(document.Path.ToString()), progress.MessageMaxLenght));
        // Reads the checked-out state of the document and the user holding it.
        PropertyFindResult searchResult = await webDavHelper.Client.PropertyFind(document.Path, Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.CheckedOut, PropertiesToFind.CheckOutUserName });
        FoundObject foundObject = searchResult.FoundObjects?.First();
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // A failed lookup, or a checkout held by another user, stops the append with a
        // ServiceException that reaches the caller unchanged.
        if (!searchResult.Success || (versionServiceHelper.CheckedOut(foundObject) && !versionServiceHelper.CheckedOutByCurrentUser(foundObject)))
        {
          throw new ServiceException(string.Format(ServicesTerms.Version_Exception_CouldNotAppendNewVerToDoc, document.Path), ServiceExceptionKind.Error);
        }

        // Explicit documentTags take precedence; otherwise the upload callback may supply tags.
        // With neither, or with no entry for this path, updateTags stays null.
        List<UpdateObjectTags> updateTagsList = documentTags ?? uploadHelper?.SetTags(new List<ObjectDescriptor> { document }, progress, null, false, false, out _, null);
        UpdateObjectTags updateTags = updateTagsList?.FirstOrDefault(u => u.ObjectToUpdate.Path == document.Path);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // newContent.Length sets the progress total, so the stream must report its length.
        progress?.UpdateTotal(ServicesTerms.Version_Message_AppendingDocument, newContent.Length, true);
        // A document not yet checked out is checked out here. One already checked out by the
        // current user is used as it is, and is still checked in at the end.
        if (!versionServiceHelper.CheckedOut(foundObject))
        {
          var checkOutResult = await webDavHelper.Client.CheckOut(document.Path);
          if (!checkOutResult.Success)
          {
            throw new ServiceException(string.Format(ServicesTerms.Version_Exception_CouldNotAppendNewVerToDoc, document.Path), ServiceExceptionKind.Error);
          }

          undoCheckOutNeeded = true;
        }

        List<Tag> allTags = await tagHelper.AllTags();
        bool cleanAfterCheckIn = context.CleanOnUploadSetting == CleanOnUploadSetting.Yes;
        if (context.CleanOnUploadSetting == CleanOnUploadSetting.User)
        {
          Preferences preferences = await preferencesHelper.Load();
          cleanAfterCheckIn = preferences.IsOnCheckIn;
        }

        // A cancel before the upload releases a checkout made by this call.
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          if (undoCheckOutNeeded)
          {
            await webDavHelper.Client.UndoCheckOut(document.Path);
          }

          return result;
        }

        string caption = string.Format(ServicesTerms.Version_Message_CheckingIn, document.Path);
        progress?.UpdateTotal(caption, newContent.Length, true);
        // The content is sent with Put, which reports bytes through FileProgressHelper and
        // receives the cancellation token.
        var uploadResult = await webDavHelper.Client.Put(document.Path, newContent, new FileProgressHelper(progress), progress?.CancellationToken);
        if (uploadResult.Success)
        {
          // As in CheckIn, a successful upload adds file-modified and checksum to the tag update,
          // creating an empty update when none was supplied.
          if (updateTags == null)
          {
            updateTags = new UpdateObjectTags { ObjectToUpdate = document, RemoveTags = new List<string>(), SetTags = new List<TagValue>() };
          }

          checkInHelper.SetFileModifiedProperty(updateTags);
          checkInHelper.SetChecksumProperty(updateTags, uploadResult.Checksum);
        }

        bool updateProperties = false;
        if (updateTags != null)
        {
          updateProperties = await webDavHelper.UpdateProperties(updateTags, allTags);
        }

        // Check-in requires that the upload or the property update succeeded; if neither did, no
        // check-in is made.
        if (uploadResult.Success || updateProperties)
        {
          await CheckInDocument(document, cleanAfterCheckIn, result);
        }

        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (OperationCanceledException ex)
      {
        // A requested cancel during the work undoes a checkout made by this call and returns the
        // empty result.
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          if (undoCheckOutNeeded)
          {
            await webDavHelper.Client.UndoCheckOut(document.Path);
          }
          return result;
        }

        HandleException(scope, ex);
        return null;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Download item from server</summary>
    /// <param name="objects">Objects to download</param>
    /// <param name="progress">Progress callback</param>
    /// <param name="downloadHelper">Function to process duplicate files</param>
    /// <param name="fileOperationHelper">The file Operation Helper.</param>
    /// <param name="removeMetadata">If it is true metadata will removed</param>
    /// <param name="tempFolder">Optional folder for temporary download file</param>
    /// <returns>Downloaded versions</returns>
    public async Task<VersionResult> Download(
      IEnumerable<ObjectDescriptor> objects, IProgress progress, IDownloadCallback downloadHelper,
      IFileOperationCallback fileOperationHelper, bool removeMetadata = false, string tempFolder = null)
    {
      if (objects == null)
      {
        throw new ArgumentNullException(nameof(objects));
      }

      string scope = string.Format(ScopePrefix, "Download");
      var result = new VersionResult { ChangedObjects = new List<ObjectDescriptor>() };
      try
      {
        var objectDescriptors = objects.ToList();
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, "Download " + string.Join(",", objectDescriptors));
        }

        // Selected folders whose parent is not also selected become the top-level folders.
        // Selecting /a and /a/b keeps only /a, and its contents are found recursively later.
        List<ObjectDescriptor> allDownloadObjects = objectDescriptors.Where(
            o => (o.Type == ObjectType.Folder) && objectDescriptors.All(a => a.Path != o.Parent.Path))
          .Distinct()
          .ToList();
        List<ObjectDescriptor> illegalCharactersObjects = allDownloadObjects.Where(x => !EncodingHelper.CheckPathIllegalCharacters(x.Path.ToString())).ToList();
        if (illegalCharactersObjects.Any())
        {
          foreach (ObjectDescriptor objectDescriptor in illegalCharactersObjects)
          {
            var exception = new IllegalCharactersException(ServicesTerms.VersionService_IllegalCharactersDownloadInSingleFolder);
            // True skips that folder; false ends the download before anything is created or
            // fetched.
            if (fileOperationHelper.HandleException(exception, objectDescriptor))
            {
              allDownloadObjects.Remove(objectDescriptor);
            }
            else
            {
              return result;
            }
          }
        }

        // Each top-level folder is created locally before any document is listed or fetched.
        foreach (ObjectDescriptor createdFolder in allDownloadObjects.Distinct())
        {
          try
          {
            string localFolderName = fileSystemHelper.LocalName(createdFolder);
            if (!fileSystemHelper.CheckPathLength(localFolderName))
            {
              throw new PathTooLongException(ServicesTerms.VersionService_FolderPathTooLong);
            }

            fileSystemHelper.CreateFolder(localFolderName);
          }
          catch (Exception ex)
          {
            // Errors creating a folder go to the callback when one is given. Without a callback,
            // the exception leaves the loop for the outer catch blocks.
            if (fileOperationHelper != null)
            {
              // As in the illegal-characters handling above, a false answer ends the download.
              if (!fileOperationHelper.HandleException(ex, createdFolder))
              {
                return result;
              }
            }
            else
            {
              throw;
            }
          }
        }

        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // Null means the call was cancelled while listing folders, and an empty list means there
        // is nothing to fetch; both end the call with the empty result.
        List<ObjectDescriptor> documentsToDownload = await GetDocumentsForDownload(objectDescriptors, allDownloadObjects, progress);
        if (documentsToDownload == null || documentsToDownload.Count == 0)
        {
          return result;
        }

        // Documents found inside the folders get the same illegal-character check, here with the
        // single-file message.
        List<ObjectDescriptor> documentsWithIllegalCharacters = documentsToDownload.Where(x => !EncodingHelper.CheckPathIllegalCharacters(x.Path.ToString())).ToList();
        if (documentsWithIllegalCharacters.Any())
        {
          foreach (ObjectDescriptor objectDescriptor in documentsWithIllegalCharacters)
          {
            var exception = new IllegalCharactersException(ServicesTerms.VersionService_IllegalCharactersDownloadInSingleFile);
            if (fileOperationHelper.HandleException(exception, objectDescriptor))
            {
              documentsToDownload.Remove(objectDescriptor);
            }
            else
            {
              return result;
            }
          }
        }

        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        // Info is requested only for documents, in one batch. Its server dates feed SaveDocument
        // and its lengths feed the byte total.
        Dictionary<string, DownloadingFileInfo> filesInfo = await GetDownloadingFilesInfo(
                                                              documentsToDownload.Where(o => o.Type == ObjectType.Document).Select(o => o.Path).ToList(), progress);
        Dictionary<string, DateTime> lastModifiedDates = filesInfo.Where(r => r.Value.LastModified.HasValue).ToDictionary(u => u.Key, v => v.Value.LastModified.Value);
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        var tasksList = new List<Task<FileTaskResult>>();
        int documentsCount = documentsToDownload.Count;
        // The progress total is the sum of server content lengths in bytes, advanced by
        // FileProgressHelper during each GET.
        progress?.UpdateTotal(ServicesTerms.Version_Message_PreparingFiles, filesInfo.Sum(fileInfo => fileInfo.Value.ContentLength), true);
        // Loaded once, outside the loop. The saved RemoveDownloadedFileMetadata preference is what
        // each DownloadFile receives as its removeMetadata flag.
        Preferences preferences = await preferencesHelper.Load();
        for (int i = 0; i < documentsCount; i++)
        {
          ObjectDescriptor downloadDocument = documentsToDownload[i];
          tasksList.Add(DownloadFile(progress, downloadHelper, downloadDocument, lastModifiedDates, preferences.RemoveDownloadedFileMetadata, tempFolder));
          // Same window rule as CheckOut: at most MaxTasksNumber downloads run at once, and the
          // last iteration waits for all of them.
          if (tasksList.Count != 0 && ((tasksList.Count == MaxTasksNumber) || (documentsCount - i - 1 < MaxTasksNumber)))
          {
            if (i == documentsCount - 1)
            {
              await Task.WhenAll(tasksList);
            }
            else
            {
              await Task.WhenAny(tasksList);
            }

            List<FileTaskResult> taskResults = tasksList.Where(x => x.IsCompleted).Select(x => x.Result).ToList();
            List<ObjectDescriptor> downloaded = taskResults.Where(x => x.Success).Select(x => x.Document).ToList();
            result.ChangedObjects.AddRange(downloaded);
            fileOperationHelper?.HandleSuccess(downloaded.Count);
            // Handling of cancel, quota refusal, the inaccessible-file case and other errors
            // mirrors CheckOut; only successful downloads are recorded.
            if (taskResults.Any(x => x.Cancel))
            {
              progress?.Step(ServicesTerms.Version_Message_DownloadCancelled);
              return result;
            }

            foreach (FileTaskResult taskResult in taskResults.Where(x => x.Error != null))
            {
              if (taskResult.Error is ServiceException serviceException && serviceException.Kind == ServiceExceptionKind.Forbidden)
              {
                notificationHelper.ShowDownloadQuotaMessage();
                return result;
              }

              if (taskResult.Error is IOException ioException && (ioException.HResult == -2147024864))
              {
                downloadHelper?.ShowFileIsInaccessibleMessage(fileSystemHelper.DocumentName(taskResult.Document.Path.ToString()));
              }
              else if (fileOperationHelper != null)
              {
                bool continueDownload = fileOperationHelper.HandleException(taskResult.Error, taskResult.Document);
                if (!continueDownload)
                {
                  return result;
                }
              }
              else
              {
                throw taskResult.Error;
              }
            }

            tasksList.RemoveAll(x => x.IsCompleted);
          }
        }

        // Reached after every window has drained. The finally below completes the progress on this
        // and every other exit.
        progress?.Step(ServicesTerms.Version_Message_FilesWereDownloaded);
        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        return result;
      }
      catch (OperationCanceledException ex)
      {
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return result;
        }

        HandleException(scope, ex);
        return null;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
      finally
      {
        // Complete runs on every exit, including cancel and error, unlike the other methods here.
        progress?.Complete();
      }
    }

    /// <summary>
    /// Lists every document to fetch: all documents under the top-level selected folders, found by
    /// one infinite-depth PropertyFind per folder, plus directly selected documents not already
    /// found. Subfolders that are found are appended to the folders list passed in. Returns null if
    /// cancelled between folders.
    /// </summary>
    private async Task<List<ObjectDescriptor>> GetDocumentsForDownload(List<ObjectDescriptor> objects, List<ObjectDescriptor> folders, IProgress progress)
    {
      var documentsToDownload = new List<ObjectDescriptor>();
      List<ObjectDescriptor> distictsFolders = objects.Where(o => (o.Type == ObjectType.Folder) && objects.All(a => a.Path != o.Parent.Path)).ToList();
      // Folders inside another selected folder are dropped, so each subtree is listed only once.
      List<ObjectDescriptor> checkingFolders = distictsFolders.Where(folder => !distictsFolders.Any(folder.IsChildOf)).ToList();
      progress?.UpdateTotal(checkingFolders.Count, ServicesTerms.Version_Message_PreparingFolders, true);
      foreach (ObjectDescriptor folder in checkingFolders)
      {
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return null;
        }

        progress?.Step(string.Format(ServicesTerms.Version_Message_PreparingFilesForFolder, folder.Path));
        PropertyFindResult findResult = await webDavHelper.Client.PropertyFind(folder.Path, Depth.Infinity, new List<PropertyToFind> { PropertiesToFind.DisplayName });
        // A failed listing contributes nothing and raises no error.
        if (findResult.Success)
        {
          foreach (FoundObject foundObject in findResult.FoundObjects)
          {
            if (foundObject.Type == FoundObjectType.Document)
            {
              documentsToDownload.Add(new ObjectDescriptor { Path = foundObject.Path });
            }
            else
            {
              folders.Add(new ObjectDescriptor { Path = foundObject.Path });
            }
          }
        }
      }

      List<DavPath> folderDocuments = documentsToDownload.Select(d => d.Path).ToList();
      // Directly selected documents are added after the folder contents, skipping any path already
      // found, so a document selected together with its folder is fetched once.
      documentsToDownload.AddRange(objects.Where(d => d.Type == ObjectType.Document && !folderDocuments.Contains(d.Path)).ToList());
      return documentsToDownload;
    }

    /// <summary>
    /// Fetches one document on a pool thread and saves it, unless the local check reports
    /// CheckLocalFile; in that case nothing is downloaded and success is still reported. Every
    /// failure comes back as an error result for this document.
    /// </summary>
    private async Task<FileTaskResult> DownloadFile(IProgress progress, IDownloadCallback downloadHelper, ObjectDescriptor downloadDocument, Dictionary<string, DateTime> lastModifiedDates, bool removeMetadata, string tempFolder)
    {
      return await Task.Run(async () =>
                            {
                              try
                              {
                                if (progress?.CancellationToken.IsCancellationRequested == true)
                                {
                                  return new FileTaskResult { Cancel = true };
                                }

                                if (!EncodingHelper.CheckPathIllegalCharacters(downloadDocument.Path.ToString()))
                                {
                                  throw new IllegalCharactersException(ServicesTerms.VersionService_IllegalCharactersDownloadInSingleFile);
                                }

                                CheckFileResult checkFileResult = fileSystemHelper.CheckFile(fileSystemHelper.LocalName(downloadDocument));
                                // CheckLocalFile keeps the existing local file, and any other
                                // result leads to a download.
                                bool doDownload = checkFileResult.Result != CheckFileResultKind.CheckLocalFile;
                                if (doDownload)
                                {
                                  // Without `tempFolder` the file goes to its local copy, otherwise
                                  // into `tempFolder`.
                                  string tempLocalName = tempFolder == null ? fileSystemHelper.LocalName(downloadDocument) : Path.Combine(tempFolder, Path.GetFileName(fileSystemHelper.LocalName(downloadDocument)));
                                  // Bytes read are reported through FileProgressHelper against the
                                  // byte total set in Download.
                                  GetResult downloadResult = await webDavHelper.Client.Get(downloadDocument.Path, new FileProgressHelper(progress));
                                  if (!downloadResult.Success)
                                  {
                                    // Any failed GET becomes a plain Exception with the document
                                    // attached, which Download passes to its error callback.
                                    return new FileTaskResult
                                           {
                                             Error = new Exception("Document was not found on server"),
                                             Document = downloadDocument,
                                             Success = false
                                           };
                                  }

                                  // The saved file keeps the read-only state reported for the
                                  // local file it replaces, and takes the server date when one is
                                  // known.
                                  SaveDocument(downloadDocument.Path.ToString(), tempLocalName, downloadResult.Body, lastModifiedDates, checkFileResult.IsReadonly);
                                  if (removeMetadata)
                                  {
                                    // Metadata is stripped from the file just written, including a
                                    // copy in tempFolder.
                                    metadataHelper.RemoveMetadata(tempLocalName);
                                  }
                                }

                                return new FileTaskResult
                                       {
                                         Document = downloadDocument,
                                         Success = true
                                       };
                              }
                              catch (Exception exception)
                              {
                                return new FileTaskResult
                                       {
                                         Error = exception,
                                         Document = downloadDocument,
                                         Success = false
                                       };
                              }
                            });
    }

    /// <summary>Download document version</summary>
    /// <param name="versionObject">Document version for download</param>
    /// <param name="progress">The progress.</param>
    /// <param name="removeMetadata">The removeMetadata.</param>
    /// <param name="asReadonly">Sets as read-only</param>
    /// <returns>Version info</returns>
    public async Task<string> DownloadVersion(ObjectDescriptor versionObject, IProgress progress, bool removeMetadata, bool asReadonly = true)
    {
      if (versionObject == null)
      {
        throw new ArgumentNullException(nameof(versionObject));
      }

      string scope = string.Format(ScopePrefix, "DownloadVersion");
      try
      {
        Stopwatch stopwatch = null;
        if (IsTracingEnabled)
        {
          stopwatch = TraceServiceCallStart(scope, $"Download {versionObject.Path}");
        }

        progress?.Step(ServicesTerms.Version_Message_PreparingFile);
        // Length and display name are read only to size the progress. A failed lookup or a missing
        // length skips that step without stopping the download.
        PropertyFindResult searchResult = await webDavHelper.Client.PropertyFind(versionObject.Path, Depth.CurrentOnly, new List<PropertyToFind> { PropertiesToFind.ContentLength, PropertiesToFind.DisplayName });
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          // A cancel returns an empty string, distinct from the null returned after
          // HandleException.
          return string.Empty;
        }

        string lengthProperty = foundObjectParseHelper.PropertyStringValue(searchResult.FoundObjects?.FirstOrDefault()?.FoundProperties, "DAV:getcontentlength");
        if (searchResult.Success && long.TryParse(lengthProperty, out long contentLength))
        {
          string displayName = foundObjectParseHelper.PropertyStringValue(searchResult.FoundObjects?.FirstOrDefault()?.FoundProperties, "DAV:displayname");
          progress?.UpdateTotal(TrimFileProgressMessage(ServicesTerms.Version_Message_Download, displayName, progress.MessageMaxLenght), contentLength, true);
        }

        // The version is saved to a temporary location from fileSystemHelper, not to the
        // document's local copy.
        string localName = fileSystemHelper.GetTemporaryLocation(versionObject);
        GetResult downloadResult = await webDavHelper.Client.Get(versionObject.Path, new FileProgressHelper(progress), progress?.CancellationToken);
        if (!downloadResult.Success)
        {
          ThrowGetException(downloadResult.ErrorCode, versionObject.Path.ToString());
        }

        fileSystemHelper.SaveFile(localName, downloadResult.Body, asReadonly);
        // Metadata is removed only when the caller asks for it and the saved preference also
        // allows it.
        if (removeMetadata)
        {
          Preferences preferences = await preferencesHelper.Load();
          if (preferences.RemoveDownloadedFileMetadata)
          {
            metadataHelper.RemoveMetadata(localName);
          }
        }

        if (IsTracingEnabled)
        {
          TraceServiceCallEnd(stopwatch, scope);
        }

        // The caller receives the local path of the saved version.
        return localName;
      }
      catch (OperationCanceledException ex)
      {
        if (progress?.CancellationToken.IsCancellationRequested == true)
        {
          return string.Empty;
        }

        HandleException(scope, ex);
        return null;
      }
      catch (ServiceException)
      {
        throw;
      }
      catch (Exception ex)
      {
        HandleException(scope, ex);
        return null;
      }
    }

    /// <summary>Downloads updated file</summary>
    /// <param name="file">Downloaded object desriptor</param>
    /// <returns>Task</returns>
    public Task SyncDocument(ObjectDescriptor file)
    {
      // Delegates to webDavHelper with true and returns its task without awaiting it, so the
      // tracing and error handling used elsewhere in this class do not apply.
      return webDavHelper.SyncDocument(file, true);
    }
  }
}
