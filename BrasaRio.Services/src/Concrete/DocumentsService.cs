/*
 * Wraps a WebDAV client in document operations: reading a document's details and tag values,
 * creating documents from a master or from local files, finding which target paths already exist
 * on the server, and renaming. Most public methods check their arguments before the try block, so
 * argument errors reach the caller directly. They then build a scope from ScopePrefix, optionally
 * time the call with the base tracing helpers, and send other exceptions to HandleException before
 * returning null or false. Server properties come from PropertyFind or the batch helper and are
 * matched against TagHelper's tag list to build TagValue lists. Uploads run as Task.Run jobs, at
 * most four at a time. CreateFromMaster records the new document in the recent list, and Rename
 * moves entries in the recent and favorites lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using BrasaRio.WebDavClient.Models.Options;
using Serilog;

namespace BrasaRio.Services.Concrete
{
	/// <summary>
	/// The service, responsible for the document management (Get/CheckIn/CheckOut etc.)
	/// </summary>
	public class DocumentsService : BaseService, IDocumentsService
	{
		/// <summary>
		/// Formatted with the method name to give the scope used for tracing and HandleException,
		/// for example "DocumentService.Details".
		/// </summary>
		private const string ScopePrefix = "DocumentService.{0}";
		/// <summary>
		/// Upper bound on uploads running at once in AddExistingFiles, which waits for at least one
		/// to finish before the list grows past this count.
		/// </summary>
		private const int MaxTasksNumber = 4;
		private readonly IFileSystemHelper fileSystemHelper;
		private readonly DetailsHelper detailsHelper;
		private readonly WebDavHelper webDavHelper;
		private readonly TagHelper tagHelper;
		private readonly TagPropertyConverter tagPropertyConverter;
		private readonly PreferencesHelper preferencesHelper;
		/// <summary>
		/// Kept apart from the base class so this class can read CleanOnUploadSetting in
		/// AddExistingFiles and UserName in FindExistingDocuments.
		/// </summary>
		private readonly IContext context;
		private readonly RecentDocumentsHelper recentDocumentsHelper;
		private readonly FavoritesHelper favoritesHelper;
		private readonly TagValueConverter tagValueConverter;
		private readonly WebDavClient.Concrete.Converters.DateConverter dateConverter;
		private readonly BatchPropertyFindHelper batchPropertyFindHelper;

		/// <summary>
		/// Initializes a new instance of the <see cref="DocumentsService"/> class.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="logger">The logger.</param>
		/// <param name="detailsHelper">The details helper.</param>
		/// <param name="webDavHelper">The web DAV helper.</param>
		/// <param name="fileSystemHelper">The fileSystemHelper.</param>
		/// <param name="batchPropertyFindHelper">The batch property find helper.</param>
		/// <param name="tagPropertyConverter">The tag property converter.</param>
		/// <param name="tagHelper">The tag helper.</param>
		/// <param name="preferencesHelper">The preferences helper.</param>
		/// <param name="recentDocumentsHelper">The recent documents helper.</param>
		/// <param name="favoritesHelper">The favorites helper.</param>
		/// <param name="tagValueConverter">The tag value converter.</param>
		/// <param name="dateConverter">The date converter.</param>
		public DocumentsService(IContext context, ILogger logger, DetailsHelper detailsHelper,
			WebDavHelper webDavHelper, IFileSystemHelper fileSystemHelper, TagPropertyConverter tagPropertyConverter,
			TagHelper tagHelper, PreferencesHelper preferencesHelper, RecentDocumentsHelper recentDocumentsHelper, FavoritesHelper favoritesHelper, TagValueConverter tagValueConverter, WebDavClient.Concrete.Converters.DateConverter dateConverter, BatchPropertyFindHelper batchPropertyFindHelper)
			: base(context, logger)
		{
			this.detailsHelper = detailsHelper;
			this.webDavHelper = webDavHelper;
			this.fileSystemHelper = fileSystemHelper;
			this.tagPropertyConverter = tagPropertyConverter;
			this.tagHelper = tagHelper;
			this.context = context;
			this.preferencesHelper = preferencesHelper;
			this.recentDocumentsHelper = recentDocumentsHelper;
			this.favoritesHelper = favoritesHelper;
			this.tagValueConverter = tagValueConverter;
			this.dateConverter = dateConverter;
			this.batchPropertyFindHelper = batchPropertyFindHelper;
		}

		/// <summary>
		/// Get FilePath/CheckOut status/User name/Version/Primary data for the document
		/// </summary>
		public async Task<Models.DocumentDetails> Details(Models.ObjectDescriptor document)
		{
			// Runs before the try block, so a null or non-document argument throws to the caller
			// instead of going through HandleException.
			CheckIsNotNullDocument(document);
			string scope = String.Format(ScopePrefix, "Details");
			try
			{
				Stopwatch stopwatch = null;
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope, string.Format("Document '{0}'", document.Path));
				}

				// The same full detail list feeds all four filters below; each filter picks its
				// own subset.
				List<TagValueDetailed> allDetails = await detailsHelper.GetDetailedTagValues(document.Path);
                List<TagValueDetailed> detailsList = new List<TagValueDetailed>();
                // Email files get the email primary set first, and the non-email primary set is
                // still added after it for every document, emails included.
                if (FileExtensions.EmailExtensions.Contains(fileSystemHelper.FileExtension(document.Path.ToString())))
                    detailsList.AddRange(FormPrimaryDetailsForEmail(allDetails));
                detailsList.AddRange(FormPrimaryInfoForNonEmail(allDetails));
                detailsList.AddRange(FormCustomDetails(allDetails));
                detailsList.AddRange(FormExtendedInfoDetails(allDetails));

                // IsCheckedOut only sees tags that passed the four filters above, so a
                // checked-out-user tag dropped by them does not count.
                var result = new Models.DocumentDetails
				{
					Path = document.Path,
					IsCheckedOut = detailsList.Any(t => t.Tag?.Id == "BRASARIO:checked-out-user"),
					Tags = detailsList
				};
				// A display name tag with a null value leaves the name null.
				result.Name = result.Tags.FirstOrDefault(t => t?.Tag?.Id == "DAV:displayname")?.Value?.ToString();

				// TryParse fails on a missing tag, a null value or text such as "1.2", leaving
				// Version at its default; "3" gives 3.
				int version;
				if (Int32.TryParse(result.Tags.FirstOrDefault(t => t?.Tag?.Id == "DAV:version-name")?.Value?.ToString(), out version))
				{
					result.Version = version;
				}

				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}

				return result;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

		/// <summary>
		/// Get tag values for the specified document.
		/// </summary>
		/// <param name="document">Document.</param>
		/// <returns>List of tag values.</returns>
		public async Task<List<TagValue>> DocumentTagValues(Models.ObjectDescriptor document)
		{
			CheckIsNotNullDocument(document);

			string scope = String.Format(ScopePrefix, "DocumentTagValues");
			try
			{
				Stopwatch stopwatch = null;
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope, string.Format("Document '{0}'", document.Path));
				}

				List<Models.Administration.Tags.Tag> allTags = await tagHelper.AllTags();
				// A null property list is passed, so this lookup asks for no named subset of
				// properties.
				PropertyFindResult findResult = await webDavHelper.Client.PropertyFind(document.Path, Depth.CurrentOnly, null);
				if (!findResult.Success)
				{
				    // Only the generic Error code is treated as "no values" and yields an empty
				    // list; any other failure code throws, and that exception is caught below and
				    // handed to HandleException.
				    if (findResult.ErrorCode == PropertyFindErrorCode.Error)
				        return new List<TagValue>();
                    throw new Exception($"Could not find properties for {document.Path}");
				}

				List<string> editableTagIds = allTags.Where(t => t.IsEditable).Select(t => t.Descriptor.Id).ToList();
				// Only the entry whose path equals the requested path is used; if none matches,
				// properties is null and the result stays empty.
				List<PropertyFound> properties = findResult.FoundObjects.FirstOrDefault(o => o.Path == document.Path)?.FoundProperties;
				List<TagValue> values = new List<TagValue>();
				if (properties != null && properties.Any())
				{
					var allTagIds = allTags.Select(t => t.Descriptor.Id).ToList();
					// Server properties absent from the tag list count as unclassified, except the
					// privilege set, which is always skipped.
					var unclassifiedTagIds = properties.Where(p => !allTagIds.Contains(p.Id) && p.Id != "DAV:current-user-privilege-set").Select(p => p.Id).ToList();
					// Keeps editable known tags and unclassified ones, so known read-only tags are
					// dropped. With tags A (editable) and B (read-only) and properties A, B, C and
					// the privilege set, the result holds A and C. For C the converter gets a null
					// tag.
					values = properties.Where(p => editableTagIds.Contains(p.Id) || unclassifiedTagIds.Contains(p.Id)).
						Select(p =>
						{
							Models.Administration.Tags.Tag tag = allTags.FirstOrDefault(t => t.Descriptor.Id == p.Id);
							return tagValueConverter.GetTagValue(tag, p);
						}).ToList();
				}

				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}

				return values;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

		/// <summary>
		/// Gets the tag values for the list of documents
		/// </summary>
		/// <param name="documents">List of documents.</param>
		public async Task<Dictionary<Models.ObjectDescriptor, List<TagValue>>> DocumentsTagValues(IEnumerable<Models.ObjectDescriptor> documents)
		{
			// Every descriptor is checked before the try block, so one null or non-document item
			// throws before any server call.
			foreach (var doc in documents)
			{
				CheckIsNotNullDocument(doc);
			}

			string scope = String.Format(ScopePrefix, "DocumentTagValues");
			try
			{
				Stopwatch stopwatch = null;
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope, $"Document '{String.Join(", ", documents.Select(x => x.Path))}'");
				}

				List<Models.Administration.Tags.Tag> allTags = await tagHelper.AllTags();
				// One batch request covers all paths; the response is keyed by path string rather
				// than by the caller's descriptors.
				Dictionary<string, List<PropertyFound>> response = await batchPropertyFindHelper.BatchPropertyFind(documents.Select(x => x.Path).ToList(), Depth.CurrentOnly);

				var result = new Dictionary<Models.ObjectDescriptor, List<TagValue>>();

				foreach (KeyValuePair<string, List<PropertyFound>> doc in response)
				{
					List<TagValue> tagValues = new List<TagValue>();
					List<string> editableTagIds = allTags.Where(t => t.IsEditable).Select(t => t.Descriptor.Id).ToList();
					List<PropertyFound> properties = doc.Value;
					// Applies the same editable-or-unclassified filter as DocumentTagValues to
					// each path in the batch response.
					if (properties != null && properties.Any())
					{
						var allTagIds = allTags.Select(t => t.Descriptor.Id).ToList();
						var unclassifiedTagIds = properties.Where(p => !allTagIds.Contains(p.Id) && p.Id != "DAV:current-user-privilege-set").Select(p => p.Id).ToList();
						tagValues = properties.Where(p => editableTagIds.Contains(p.Id) || unclassifiedTagIds.Contains(p.Id)).
							Select(p =>
							{
								Models.Administration.Tags.Tag tag = allTags.FirstOrDefault(t => t.Descriptor.Id == p.Id);
								return tagValueConverter.GetTagValue(tag, p);
							}).ToList();
					}

					// Keys are new descriptors built from the path strings in the response, not
					// the instances passed in, and hold only a Path.
					result.Add(new Models.ObjectDescriptor { Path = new WebDavClient.Models.DavPath(doc.Key) }, tagValues);
				}

				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}

				return result;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

		/// <summary>
		/// Create new document based on the master
		/// </summary>
		public async Task<Models.ObjectDescriptor> CreateFromMaster(Models.ObjectDescriptor master, string name,
			Models.ObjectDescriptor destination, List<TagValue> tags, Stream fileContent)
		{
			if (master == null)
			{
				throw new ArgumentNullException(nameof(master));
			}

			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException(nameof(name));
			}

			if (destination == null)
			{
				throw new ArgumentNullException(nameof(destination));
			}

			string scope = String.Format(ScopePrefix, "CreateFromMaster");
			try
			{
				Stopwatch stopwatch = null;
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope,
						string.Format("Master '{0}', destination '{1}', name '{2}'", master.Path, destination.Path, name));
				}

				GetResult masterContents = null;
				// Supplied content takes priority; the master is downloaded only when no stream is
				// given, though the master argument is still required.
				if (fileContent == null)
				{
					masterContents = await webDavHelper.Client.Get(master.Path, null);
					if (!masterContents.Success)
					{
						// The download's error code and the master path are passed to
						// ThrowGetException.
						ThrowGetException(masterContents.ErrorCode, master.Path.ToString());
					}
				}

				// The server path comes from the given name and the destination folder.
				Models.ObjectDescriptor document = GetDocumentDescriptor(name, destination.Path.ToString());
				List<PropertyToUpdate> updateProperties = tagPropertyConverter.PropertiesToUpdate(tags, await tagHelper.AllTags());
				// Uses the supplied stream if present, otherwise the downloaded master body, which
				// is non-null here because it was fetched when the stream was null.
				await webDavHelper.AddDocument(document, fileContent ?? masterContents.Body, updateProperties, null);
				// The document is added to the recent list only after the upload call has
				// returned.
				recentDocumentsHelper.Add(new List<Models.ObjectDescriptor> {document});
				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}

				return document;
			}
			catch (ServiceException)
			{
				throw;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

		/// <summary>
		/// Uploads the new documents from the list of the files from the local computer.
		/// </summary>
		/// <param name="localFileNames">The local file names.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="tags">Tag properties.</param>
		/// <param name="progress">The IProgress implementation.</param>
		/// <param name="fileOperationHelper">The FileOperationCallback implementation.</param>
		/// <param name="filesContents">The all file contents.</param>
		/// <returns>the list of upload document servers</returns>
		public async Task<List<Models.ObjectDescriptor>> AddExistingFiles(List<string> localFileNames,
			Models.ObjectDescriptor destination, List<TagValue> tags, IProgress progress, IFileOperationCallback fileOperationHelper = null, Dictionary<string, MemoryStream> filesContents = null)
		{
			if (localFileNames == null)
			{
				throw new ArgumentNullException(nameof(localFileNames));
			}

			if (destination == null)
			{
				throw new ArgumentNullException(nameof(destination));
			}

			string scope = String.Format(ScopePrefix, "AddExistingFiles");
			var addedFiles = new List<Models.ObjectDescriptor>();
			Stopwatch stopwatch = null;

			bool cleanAfterUpload;
			Models.Preferences.Preferences preferences;

			// Only loading the preferences sits in this try block; later failures, such as those
			// from loading the tag list, propagate to the caller.
			try
			{
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope,
						string.Format("Files '{0}', destination '{1}'", String.Join(",", localFileNames), destination.Path));
				}

				preferences = await preferencesHelper.Load();

				// An explicit Yes setting always wins; the user preference is consulted only
				// when the setting is User.
				cleanAfterUpload = context.CleanOnUploadSetting == CleanOnUploadSetting.Yes ||
					(context.CleanOnUploadSetting == CleanOnUploadSetting.User && preferences.IsOnInitialUpload);
			}
			catch (Exception exception)
			{
				// A cancellation raised while preferences load, with the token actually cancelled,
				// returns the still-empty list instead of reporting an error.
				if (exception is OperationCanceledException && progress?.CancellationToken.IsCancellationRequested == true)
				{
					return addedFiles;
				}
				HandleException(scope, exception);
				return null;
			}

			var tasksList = new List<Task<Models.FileTaskResult>>();

			List<PropertyToUpdate> updateProperties = tagPropertyConverter.PropertiesToUpdate(tags, await tagHelper.AllTags());

			// Checks for cancellation again after the tag list has loaded, before any upload
			// starts.
			if (progress?.CancellationToken.IsCancellationRequested == true)
			{
				return addedFiles;
			}

			int filesCount = localFileNames.Count;
			for (int i = 0; i < filesCount; i++)
			{
				string file = localFileNames[i];
				// A new list with the same elements gives each upload its own list, since
				// UploadFile passes it to SetFileCreatedDate for its own file.
				List<PropertyToUpdate> updatePropertiesCopy = new List<PropertyToUpdate>(updateProperties);

				tasksList.Add(UploadFile(progress, filesContents, file, destination, updatePropertiesCopy, fileOperationHelper, cleanAfterUpload));

				// Waits when four tasks are pending or when fewer than four files remain after
				// this one. With 10 files: at i = 3 the list is full and it waits for one task; at
				// i = 7 and 8 it waits on each pass; at i = 9 it waits for all.
				if (tasksList.Count == MaxTasksNumber || (filesCount - i - 1) < MaxTasksNumber)
				{
					if (i == filesCount - 1)
					{
						await Task.WhenAll(tasksList);
					}
					else
					{
						await Task.WhenAny(tasksList);
					}

					// Only finished tasks are harvested; unfinished ones stay in the list for a
					// later round.
					List<Models.FileTaskResult> completedResults = tasksList.Where(x => x.IsCompleted).Select(x => x.Result).ToList();

					addedFiles.AddRange(completedResults.Where(x => x.Success).Select(x => x.Document));

					// A cancel result from any finished task ends the whole batch, with successes
					// gathered so far; uploads still in flight are not awaited.
					if (completedResults.Any(x => x.Cancel))
					{
						progress?.Step(ServicesTerms.Uploading_Cancelled_Message);
						return addedFiles;
					}

					foreach (var taskResult in completedResults.Where(x => x.Error != null))
					{
						// The callback decides whether to go on after a failure. With no callback,
						// the null-conditional result is null, which is not equal to false, so the
						// loop continues.
						if (fileOperationHelper?.HandleException(taskResult.Error, taskResult.Document) == false)
						{
							return addedFiles;
						}
					}

					// Drops harvested tasks so the count check above reflects only running
					// uploads.
					tasksList.RemoveAll(x => x.IsCompleted);
				}
			}

			// Tracing end is recorded only when the loop runs to completion; the early returns
			// skip it.
			if (IsTracingEnabled)
			{
				TraceServiceCallEnd(stopwatch, scope);
			}

			return addedFiles;
		}

		/// <summary>
		/// Uploads the new document from the local computer.
		/// </summary>
		/// <param name="progress">The progress.</param>
		/// <param name="filesContents">The files contents.</param>
		/// <param name="localFileName">Name of the local file.</param>
		/// <param name="destination">The destination.</param>
		/// <param name="updateProperties">The update properties.</param>
		/// <param name="fileOperationHelper">The file operation helper.</param>
		/// <param name="cleanAfterUpload">if set to <c>true</c> [clean after upload].</param>
		private async Task<Models.FileTaskResult> UploadFile(IProgress progress, Dictionary<string, MemoryStream> filesContents, string localFileName,
			Models.ObjectDescriptor destination, List<PropertyToUpdate> updateProperties, IFileOperationCallback fileOperationHelper, bool cleanAfterUpload)
		{
			// Runs each upload on the thread pool so several can proceed at once. Every outcome is
			// returned as a FileTaskResult instead of being thrown.
			return await Task.Run(async () =>
			{
				// Built before the try block so a failure result still carries the target
				// document.
				Models.ObjectDescriptor document = GetDocumentDescriptor(localFileName, destination.Path.ToString());
				try
				{
					// With a null progress, the null-conditional skips the whole call, including
					// reading MessageMaxLenght from progress.
					progress?.UpdateMessage(TrimFileProgressMessage(ServicesTerms.Uploading_Progress_Message,
							fileSystemHelper.DocumentName(localFileName), progress.MessageMaxLenght));
					if (progress?.CancellationToken.IsCancellationRequested == true)
					{
						return new Models.FileTaskResult { Cancel = true };
					}

					// With in-memory contents, the stream is looked up by local file name; a
					// missing key throws and comes back as an Error result.
					if (filesContents != null)
					{
						await webDavHelper.AddDocument(document, filesContents[localFileName], updateProperties,
							new FileProgressHelper(progress, 0));
					}
					else
					{
						// Only uploads from disk get a file-created property, taken from the local
						// file.
						tagPropertyConverter.SetFileCreatedDate(updateProperties, localFileName);
						await webDavHelper.AddExistingDocument(localFileName, document, updateProperties,
							new FileProgressHelper(progress, 0));
					}

					// Reports one finished file to the callback.
					fileOperationHelper?.HandleSuccess(1);

					// The local file is removed only after a successful upload, and only if
					// AddExistingFiles decided to clean.
					if (cleanAfterUpload)
					{
						fileSystemHelper.RemoveLocalFile(localFileName);
					}

					return new Models.FileTaskResult {Success = true, Document = document};
				} catch (Exception exception)
				{
					return new Models.FileTaskResult {Error = exception, Document = document};
				}
			});
		}

		/// <summary>
		/// Validate documents and directories for existing documents
		/// </summary>
		/// <param name="objects"></param>
		/// <returns>List of the existing checkoutable objects</returns>
		public async Task<List<Models.CheckoutableObject>> ExistingDocuments(List<Models.ObjectDescriptor> objects)
		{
			if (objects == null)
			{
				throw new ArgumentNullException(nameof(objects));
			}

			string scope = String.Format(ScopePrefix, "ExistingDocuments");
			try
			{
				Stopwatch stopwatch = null;
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope, null);
				}

				List<Models.CheckoutableObject> existingObjects = new List<Models.CheckoutableObject>();

				// Collects the parent folder of every requested object.
				List<Models.ObjectDescriptor> objectParents =
					objects.Select(o => o.Parent).Distinct().ToList();
				// Keeps only topmost parents, because the recursive search descends from them.
				// With /a/x.doc and /a/b/y.doc, the parent /a/b/ is dropped since its own parent
				// /a/ is in the list, and only /a/ is queried.
				List<Models.ObjectDescriptor> objectParentsToRequest = objectParents.Where(o =>
					objectParents.All(a => a.Path != o.Parent.Path)).ToList();

				foreach (Models.ObjectDescriptor o in objectParentsToRequest)
				{
					List<Models.CheckoutableObject> objs = await FindExistingDocuments(o.Path, objects);
					existingObjects.AddRange(objs);
				}

				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}

				return existingObjects;
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
				return null;
			}
		}

		/// <summary>
		/// Finds any existing document.
		/// </summary>
		/// <param name="objectPath">The object path.</param>
		/// <param name="objects">The objects.</param>
		private async Task<List<Models.CheckoutableObject>> FindExistingDocuments(WebDavClient.Models.DavPath objectPath, List<Models.ObjectDescriptor> objects)
		{
			List<Models.CheckoutableObject> existingObjects = new List<Models.CheckoutableObject>();
			// Asks for direct children with only the two check-out properties.
			PropertyFindResult serverObjects = await webDavHelper.Client.PropertyFind(objectPath, Depth.Children,
				new List<PropertyToFind>
				{
					PropertiesToFind.CheckedOut, PropertiesToFind.CheckOutUserName
				});
			// A failed lookup yields no matches for this folder and raises nothing.
			if (serverObjects.Success)
			{
				foreach (FoundObject foundObject in serverObjects.FoundObjects)
				{
					// The queried folder itself comes back among the results and is skipped.
					if (objectPath == foundObject.Path)
					{
						continue;
					}

					if (objects.FirstOrDefault(x => x.IsEqualsTo(foundObject.Path)) != null)
					{
						// IsCheckedOut depends only on the presence of the check-out property.
						// IsCheckedOutToMe compares the check-out user text with the current user
						// name, case-sensitively.
						existingObjects.Add(new Models.CheckoutableObject
						{
							Path = foundObject.Path,
							IsCheckedOut = foundObject.FoundProperties.Any(p => p.Id == "DAV:checked-out"),
							IsCheckedOutToMe = foundObject.FoundProperties.FirstOrDefault(p => p.Id == "BRASARIO:checked-out-user")?.Value?.ToString() == context.UserName
						});
					}

					// Descends only into found objects of type Document that have some requested
					// object below them; all others end the search on that branch.
					if (foundObject.Type != FoundObjectType.Document || !objects.Any(x => x.IsChildOf(foundObject.Path)))
					{
						continue;
					}
					
					List<Models.CheckoutableObject> objs = await FindExistingDocuments(foundObject.Path, objects);
					if (objs != null && objs.Count > 0)
					{
						existingObjects.AddRange(objs);
					}
				}
			}
			return existingObjects;
		}

		/// <summary>
		/// Determines whether any existing document.
		/// </summary>
		/// <param name="objects">The objects.</param>
		/// <param name="progress">The progress.</param>
		/// <returns>
		/// True - some item exists, False - nothing found.
		/// </returns>
		public async Task<bool> AnyExistingDocuments(List<Models.ObjectDescriptor> objects, IProgress progress)
		{
			if (objects == null)
			{
				throw new ArgumentNullException(nameof(objects));
			}

			string scope = String.Format(ScopePrefix, "AnyExistingDocuments");
			try
			{
				Stopwatch stopwatch = null;
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope, null);
				}

				// No Distinct is applied here, so the progress total counts a shared parent once
				// for each object under it.
				List<Models.ObjectDescriptor> objectParents =
					objects.Select(o => o.Parent).ToList();

				// Same topmost-parent selection as in ExistingDocuments.
				List<Models.ObjectDescriptor> objectParentsToRequest = objectParents.Where(o => objectParents.All(a => a.Path != o.Parent.Path)).ToList();


				progress?.UpdateTotal(objectParentsToRequest.Count, ServicesTerms.Version_Message_PreparingFiles);
				foreach (Models.ObjectDescriptor o in objectParentsToRequest)
				{
					progress?.Step();
					// Stops at the first hit, which skips the tracing end for this call.
					if (await FindAnyExistingDocuments(o.Path, objects))
					{
						return true;
					}
				}

				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}
				return false;

			}
			catch (Exception exception)
			{
				// After HandleException, a failure reads as "nothing exists".
				HandleException(scope, exception);
				return false;
			}
		}

		/// <summary>
		/// Finds any existing document.
		/// </summary>
		/// <param name="objectPath">The object path.</param>
		/// <param name="objects">The objects.</param>
		private async Task<bool> FindAnyExistingDocuments(WebDavClient.Models.DavPath objectPath,
			List<Models.ObjectDescriptor> objects)
		{
			// Same traversal as FindExistingDocuments, but it returns as soon as one match is
			// found.
			PropertyFindResult serverObjects = await webDavHelper.Client.PropertyFind(objectPath, Depth.Children, new List<PropertyToFind>
			{
				PropertiesToFind.CheckedOut, PropertiesToFind.CheckOutUserName
			});
			if (serverObjects.Success)
			{
				foreach (FoundObject foundObject in serverObjects.FoundObjects)
				{
					if (objectPath == foundObject.Path)
					{
						continue;
					}

					if (objects.FirstOrDefault(x => x.IsEqualsTo(foundObject.Path)) != null)
					{
						return true;
					}

					if (foundObject.Type != FoundObjectType.Document || !objects.Any(x => x.IsChildOf(foundObject.Path)))
					{
						continue;
					}

					if (await FindAnyExistingDocuments(foundObject.Path, objects))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Renames the specified document
		/// </summary>
		/// <param name="document">The document.</param>
		/// <param name="newName">The new name.</param>
		/// <param name="progress">The progress.</param>
		public async Task Rename(Models.ObjectDescriptor document, string newName, IProgress progress)
		{
			CheckIsNotNullDocument(document);
			string scope = String.Format(ScopePrefix, "Rename");
			try
			{
				Stopwatch stopwatch = null;
				// A null name throws here, inside the try block, so HandleException receives it.
				string validNewName = newName.Trim();
				if (IsTracingEnabled)
				{
					stopwatch = TraceServiceCallStart(scope, string.Format("Document '{0}', new name '{1}'", document.Path, validNewName));
				}

				// The new name alone is sent as the target path, not a full path.
				await webDavHelper.Client.Rename(document.Path, new WebDavClient.Models.DavPath(validNewName));

				// No separator is inserted, so this path is correct only when the parent path ends
				// with one. Parent "/docs/" and name " b.doc " give "/docs/b.doc".
				string newPath = $"{document.Parent.Path}{validNewName}";
				var moved = new List<Models.MovedObjectDescriptor> { new Models.MovedObjectDescriptor { Path = document.Path, NewPath = newPath } };
				// Recent and favorite entries are moved only after the server rename has been
				// awaited.
				recentDocumentsHelper.Move(moved, true);
				favoritesHelper.Move(moved);

				if (IsTracingEnabled)
				{
					TraceServiceCallEnd(stopwatch, scope);
				}
			}
			catch (Exception exception)
			{
				HandleException(scope, exception);
			}
		}

		#region Private methods

		/// <summary>
		/// Used both with a bare name in CreateFromMaster and with a local file path in UploadFile;
		/// fileSystemHelper derives the server path from it.
		/// </summary>
		private Models.ObjectDescriptor GetDocumentDescriptor(string localName, string destinationPath)
		{
			return new Models.ObjectDescriptor
			{
				Path = new WebDavClient.Models.DavPath(fileSystemHelper.ServerDocumentPath(localName, destinationPath))
			};
		}

		/// <summary>
		/// Besides the null check, rejects folders and any other non-document type with a plain
		/// Exception.
		/// </summary>
		private void CheckIsNotNullDocument(Models.ObjectDescriptor document)
		{
			if (document == null)
			{
				throw new ArgumentNullException(nameof(document));
			}

			if (document.Type != Models.ObjectType.Document)
			{
				throw new Exception("Method should be called for documents only!");
			}
		}

		private void SetFileCreatedDate(List<PropertyToUpdate> properties, string localFileName)
		{
			Models.CheckFileResult fileInfo = fileSystemHelper.CheckFile(localFileName);
			properties.Add(new PropertyToUpdate
			{
				Name = "file-created",
				Namespace = "BRASARIO:",
				Remove = false,
				Value = dateConverter.ConvertToString(fileInfo.Created.DateTime)
			});
		}

        private List<TagValueDetailed> FormPrimaryDetailsForEmail(List<TagValueDetailed> allDetails)
        {
            // The ?? fallback means a detail without a tag is checked with an empty id instead of
            // a null one.
            return allDetails.Where(d => DetailsProperties.EmailPrimaryInfoIds.Contains(d.Tag?.Id ?? string.Empty)).ToList();
        }

        private List<TagValueDetailed> FormPrimaryInfoForNonEmail(List<TagValueDetailed> allDetails)
        {
            return allDetails.Where(d => DetailsProperties.NonEmailPrimaryInfoIds.Contains(d.Tag?.Id ?? string.Empty)).ToList();
        }

        private List<TagValueDetailed> FormCustomDetails(List<TagValueDetailed> allDetails)
        {
            // Custom details are the user-namespace tags that have a value.
            return allDetails.Where(d => d.Tag?.Namespace == "DMUSER:" && d.Value != null).ToList();
        }

        private List<TagValueDetailed> FormExtendedInfoDetails(List<TagValueDetailed> allDetails)
        {
            // Extended details are the remaining tagged, valued entries outside the user namespace
            // and outside both primary sets whose tag file path is listed. This keeps them from
            // overlapping the primary and custom groups in Details.
            return allDetails.Where(d => d.Value != null && d.Tag != null && d.Tag.Namespace != "DMUSER:" &&
                                         !DetailsProperties.EmailPrimaryInfoIds.Contains(d.Tag?.Id) && !DetailsProperties.NonEmailPrimaryInfoIds.Contains(d.Tag.Id) &&
                                         DetailsProperties.ExtendedInfoFilePaths.Contains(d.Tag.FilePath)).ToList();
        }
        #endregion
    }
}
