using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal.Tags;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Services.Models.Version;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using BrasaRio.WebDavClient.Models.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BrasaRio.Services.Concrete.Internal
{
    /// <summary>
    ///     Helper class for connecting and executing WebDav methods
    /// </summary>
    public class WebDavHelper : IDisposable
    {
        private readonly IClientFactory factory;

        private readonly IFileSystemHelper fileSystemHelper;

        private IClient client;

        public WebDavHelper(IClientFactory factory, IFileSystemHelper fileSystemHelper, TagPropertyConverter tagPropertyConverter, DateConverter dateConverter)
        {
            this.factory = factory;
            this.fileSystemHelper = fileSystemHelper;

            this.tagPropertyConverter = tagPropertyConverter;
            this.dateConverter = dateConverter;
        }

        internal IClient Client
        {
            get
            {
                // Every member that uses Client throws LogoutException once no client is set, for
                // example after Disconnect.
                if (client == null)
                {
                    throw new LogoutException();
                }

                return client;
            }

            private set => client = value;
        }

        /// <summary>
        ///     Username of connected service
        /// </summary>
        internal string UserName { get; private set; }

        internal string PasswordRegexWarning { get; private set; }

        internal string PasswordRegex { get; private set; }

        /// <summary>
        ///     The real username of connected service (not login name, but a fullname of the user)
        /// </summary>
        internal string RealUserName { get; private set; }

        /// <summary>
        ///     E-mail of connected service user
        /// </summary>
        internal string Email { get; private set; }

        /// <summary>
        ///     Is the connected service user should be considered as admin
        /// </summary>
        internal bool IsAdmin { get; private set; }

        internal bool IsBatchAllowed { get; private set; }

        /// <summary>
        ///     Name of the connection
        /// </summary>
        internal string ConnectionName { get; private set; }

        /// <summary>
        ///     Name of the server
        /// </summary>
        internal string ServerName { get; private set; }

        /// <summary>
        ///     Is connection is encripted
        /// </summary>
        internal bool IsConnectionSecure { get; private set; }

        /// <summary>
        ///     Whether the client is connected to the service
        /// </summary>
        internal bool IsConnected { get; private set; }

        /// <summary>
        ///     Logging level
        /// </summary>
        internal LoggingType LoggingType { get; private set; }

        /// <summary>
        ///     What to do with conflicts on upload
        /// </summary>
        internal CleanOnUploadSetting CleanOnUploadSetting { get; private set; }

        /// <summary>
        ///     Features allowed for the user
        /// </summary>
        internal Features AllowedFeatures { get; private set; }

        /// <summary>
        ///     Restrictions allowed to the user
        /// </summary>
        internal List<Restriction> Restrictions { get; private set; }

        /// <summary>
        ///     Whether no changes possible via the service
        /// </summary>
        internal bool IsReadOnly { get; private set; }

        /// <summary>
        ///     Max days to be allowed for the share
        /// </summary>
        public int ShareExpireMax { get; private set; }

        /// <summary>
        ///     Is share must be protected by password
        /// </summary>
        public bool IsShareRequirePassword { get; private set; }

        /// <summary>
        ///     Regex expression the password of the share must match
        /// </summary>
        public string SharePasswordRegex { get; private set; }

        /// <summary>
        ///     Description of the rules applied for the password
        /// </summary>
        public string SharePasswordDescription { get; private set; }

        private readonly TagPropertyConverter tagPropertyConverter;

        private readonly DateConverter dateConverter;

        /// <summary>
        ///     Connects to the service
        /// </summary>
        /// <param name="options">Configuration object needed to establish a connection</param>
        /// <param name="loggingType">Logging level</param>
        internal void Connect(IConnectionOptions options, LoggingType loggingType)
        {
            // Connecting only creates the client. IsConnected stays false until
            // SetConnectionInformation runs, so EnsureConnected rejects calls until then.
            Client = factory.Create(options);
            LoggingType = loggingType;
        }

        /// <summary>
        ///     Disconnects from the service
        /// </summary>
        internal void Disconnect()
{
    try
    {
        Client?.Dispose();
    }
    finally
    {
        // The reset sits in finally, so the state is cleared even when disposing the client
        // throws. Only the fields listed here are reset.
        IsConnected = false;
        LoggingType = LoggingType.WarningsAndErrors;
        UserName = null;
        ConnectionName = null;
        ServerName = null;
        IsConnectionSecure = false;
        Client = null;
        PasswordRegex = null;
        PasswordRegexWarning = null;
    }
}

        /// <summary>
        ///     Sets connection related information
        /// </summary>
        /// <param name="userName">Username of connected service</param>
        /// <param name="realUserName">
        ///     The real username of connected service (not login name, but a fullname of the user)
        /// </param>
        /// <param name="isAdmin">Whether the user is admin</param>
        /// <param name="email">E-mail of connected service user</param>
        /// <param name="connectionName">Connection name</param>
        /// <param name="serverName">Name of the server</param>
        /// <param name="isConnectionSecure">Whether the connection is secure</param>
        /// <param name="cleanOnUploadSetting">What to do with conflicts on upload</param>
        /// <param name="passwordRegex">Password regex</param>
        /// <param name="passwordRegexWarning">Password regex warning text</param>
        /// <param name="allowedFeatures">Features allowed for the connection</param>
        /// <param name="restrictions">Restrictions applied for the connection</param>
        /// <param name="isReadOnly">Whether no changes are possible for the connection</param>
        /// <param name="allowBatchOperations">Whether batch operations are allowed</param>
        internal void SetConnectionInformation(
            string userName,
            string realUserName,
            bool isAdmin,
            string email,
            string connectionName,
            string serverName,
            bool isConnectionSecure,
            CleanOnUploadSetting cleanOnUploadSetting,
            string passwordRegex,
            string passwordRegexWarning,
            Features allowedFeatures,
            List<Restriction> restrictions,
            bool isReadOnly,
            bool allowBatchOperations)
        {
            IsConnected = true;
            UserName = userName;
            RealUserName = realUserName;
            IsAdmin = isAdmin;
            IsBatchAllowed = allowBatchOperations;
            Email = email;
            ConnectionName = connectionName;
            ServerName = serverName;
            IsConnectionSecure = isConnectionSecure;
            CleanOnUploadSetting = cleanOnUploadSetting;
            AllowedFeatures = allowedFeatures;
            PasswordRegex = passwordRegex;
            PasswordRegexWarning = passwordRegexWarning;
            Restrictions = restrictions;
            IsReadOnly = isReadOnly;
        }

        /// <summary>
        /// Sets connection information
        /// </summary>
        /// <param name="user">user data</param>
        /// <param name="optionsResult">options</param>
        /// <param name="connectionOptions">user-entered connection data</param>
        internal void SetConnectionInformation(User user, OptionsResult optionsResult, ConnectionOptions connectionOptions)
        {
            // Share is the only feature this overload can set. All other features stay off.
            var features = new Features();
            if (optionsResult.SharingAllowed)
            {
                features |= Features.Shares;
            }

            // If the server reports no username, the name entered for the connection is used.
            string username = string.IsNullOrEmpty(optionsResult.UserName) ? connectionOptions.Username : optionsResult.UserName;
            IsConnected = true;
            UserName = username;
            // A missing user record leaves the real name and e-mail null, but the connection is
            // still marked as established.
            RealUserName = user?.FullName;
            IsAdmin = optionsResult.UserIsAdmin;
            IsBatchAllowed = optionsResult.AllowBatchOperations;
            Email = user?.Email;
            ConnectionName = connectionOptions.Name;
            ServerName = connectionOptions.Host;
            IsConnectionSecure = connectionOptions.IsSecure;
            CleanOnUploadSetting = optionsResult.CleanOnUploadSetting;
            AllowedFeatures = features;
            PasswordRegex = optionsResult.PasswordRegex;
            PasswordRegexWarning = optionsResult.PasswordRegexWarning;
            Restrictions = optionsResult.Restrictions;
            IsReadOnly = optionsResult.IsReadonlyServer;
            ShareExpireMax = optionsResult.ShareExpireMax;
            IsShareRequirePassword = optionsResult.IsShareRequirePassword;
            SharePasswordRegex = optionsResult.SharePasswordRegex;
            SharePasswordDescription = optionsResult.SharePasswordDescription;
        }

        /// <summary>
        ///     Synchonizes a folder
        /// </summary>
        /// <param name="folder">Folder to synchonize</param>
        /// <param name="readonlyAcces">Whether to only read</param>
        internal async Task SyncFolder(ObjectDescriptor folder, bool readonlyAcces = true)
        {
            // A fresh CancellationToken can never be cancelled, so this overload always runs to
            // the end.
            await SyncFolder(folder, new CancellationToken(), readonlyAcces);
        }

        /// <summary>
        ///     Synchonizes a folder
        /// </summary>
        /// <param name="folder">Folder to synchonize</param>
        /// <param name="token">Cancel token</param>
        /// <param name="readonlyAccess">Whether to only read</param>
        internal async Task SyncFolder(ObjectDescriptor folder, CancellationToken token, bool readonlyAccess = true)
        {
            if (folder == null)
            {
                throw new ArgumentNullException(nameof(folder));
            }

            // A token that was cancelled before the start returns quietly, without throwing.
            if (token.IsCancellationRequested)
            {
                return;
            }

            EnsureConnected();

            if (folder.Type != ObjectType.Folder)
            {
                throw new NotSupportedException(string.Format(ServicesTerms.Common_Message_IsNotAFolder, folder.Path));
            }

            // The local name is computed before the server is queried. It is the root under which
            // unlisted items are removed.
            string localFolderName = fileSystemHelper.LocalName(folder);
            bool exists = fileSystemHelper.CheckFolder(localFolderName);
            // Depth.Infinity lists the whole tree under this collection, so subfolders are created
            // and filled too.
            PropertyFindResult properties = await Client.PropertyFind(folder.Path, Depth.Infinity, new List<PropertyToFind>
            {
                PropertiesToFind.LastModified
            });
            // A missing server folder is not an error. The local cache is then left as it is. Any
            // other failure throws.
            if (!properties.Success && !(properties.ErrorCode is PropertyFindErrorCode.NotFound))
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotFindPropertiesFor, folder.Path));
            }

            if (properties.Success)
            {
                List<Task> tasks = new List<Task>();
                List<FoundObject> foundFiles = properties.FoundObjects.Where(o => o.Type == FoundObjectType.Document)
                                                         .ToList();
                List<string> foundLocalNames = new List<string>();
                foreach (FoundObject file in foundFiles)
                {
                    string localFileName = fileSystemHelper.LocalName(new ObjectDescriptor {Path = file.Path});
                    object rawLastModified = GetPropertyValue(file, "DAV:getlastmodified");
                    DateTime? lastModified = dateConverter.ToDateTime(rawLastModified, null);
                    // A server date equal to DateTime.MinValue counts as unknown. An unknown date
                    // always forces a download, and the cached file then gets no server timestamp.
                    if (lastModified == DateTime.MinValue)
                    {
                        lastModified = null;
                    }

                    // If the local folder is missing, every server file is downloaded without
                    // checking the local copy one by one.
                    if (!exists)
                    {
                        tasks.Add(DownloadAndSaveFile(file.Path, localFileName, lastModified, readonlyAccess));
                    }
                    else
                    {
                        CheckFileResult check = fileSystemHelper.CheckFile(localFileName);
                        // A file is downloaded when it has no local copy, when the server date is
                        // unknown, or when the local copy is older than the server's.
                        if (!check.Exists || !lastModified.HasValue || check.LastModified < lastModified.Value)
                        {
                            tasks.Add(DownloadAndSaveFile(file.Path, localFileName, lastModified, readonlyAccess));
                        }
                    }

                    // Every server file is listed here, whether or not it is downloaded, so the
                    // removal step below keeps it.
                    foundLocalNames.Add(localFileName);
                }

                // The downloads are already running at this point. Returning here leaves them
                // unawaited and skips folder creation and local removal.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                // The downloads run in parallel. A failure in any of them is rethrown here, and
                // then no folders are created and nothing is removed.
                await Task.WhenAll(tasks);

                // Every non-file entry is treated as a folder, and its local path is created and
                // kept.
                List<string> foundDirectories = properties.FoundObjects
                                                          .Where(o => o.Type != FoundObjectType.Document)
                                                          .Select(o => fileSystemHelper.LocalName(new ObjectDescriptor {Path = o.Path}))
                                                          .ToList();

                fileSystemHelper.CreateFolders(foundDirectories);
                // Folders must join the keep list before the removal. Otherwise they and their
                // cached contents would be deleted.
                foundLocalNames.AddRange(foundDirectories);
                // Any local file or folder under this folder that was not reported by the server
                // is removed from the cache.
                fileSystemHelper.RemoveFilesAndFolders(foundLocalNames, localFolderName);
            }

        }

        /// <summary>
        /// Synchonizes document, and return the relevant stream
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="doCheckOut">Whether to check it out</param>
        internal async Task<Stream> SyncAndGetDocument(ObjectDescriptor document, bool doCheckOut)
        {
            // Without a check-out the cached file is saved read-only. With a check-out it stays
            // writable.
            await SyncDocument(document, !doCheckOut);
            string localFileName = fileSystemHelper.LocalName(document);
            if (!fileSystemHelper.CheckFile(localFileName).Exists)
            {
                // Stream.Null is returned when the document still has no local copy after syncing.
                return Stream.Null;
            }
            if (doCheckOut)
            {
                // The check-out happens after the sync, so the returned stream holds the content
                // as downloaded before the check-out.
                await Client.CheckOut(document.Path);
            }
            return fileSystemHelper.LoadFile(localFileName);
        }

        /// <summary>
        ///     Synchronizes a document
        /// </summary>
        /// <param name="document">Document to synchronize</param>
        /// <param name="readonlyAccess">Whether to only read</param>
        internal async Task SyncDocument(ObjectDescriptor document, bool readonlyAccess)
        {
            if (document == null)
            {
                throw new ArgumentNullException(nameof(document));
            }

            EnsureConnected();

            if (document.Type != ObjectType.Document)
            {
                throw new NotSupportedException(string.Format(ServicesTerms.Common_Message_IsNotADocument, document.Path));
            }

            string localFileName = fileSystemHelper.LocalName(document);
            CheckFileResult check = fileSystemHelper.CheckFile(localFileName);
            PropertyFindResult propertyFindResult = await Client.PropertyFind(document.Path, Depth.CurrentOnly, new List<PropertyToFind>
            {
                PropertiesToFind.LastModified,
                PropertiesToFind.CheckedOut
            });
            // Only Error throws. Any other failure, including NotFound, leaves the local copy
            // untouched and returns quietly.
            if (!propertyFindResult.Success && propertyFindResult.ErrorCode is PropertyFindErrorCode.Error)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotFindPropertiesFor, document.Path));
            }

            if (propertyFindResult.Success)
            {
                FoundObject foundObject = propertyFindResult.FoundObjects.FirstOrDefault();
                // Any non-null value counts as checked out.
                bool isCheckedOut = GetPropertyValue(foundObject, "DAV:checked-out") != null;
                object rawLastModified = GetPropertyValue(foundObject, "DAV:getlastmodified");
                DateTime? lastModified = dateConverter.ToDateTime(rawLastModified, null);
                if (lastModified == DateTime.MinValue)
                {
                    lastModified = null;
                }

                // A document that is checked out and already cached is never overwritten, even if
                // the server copy is newer. This keeps local edits.
                if (!check.Exists || (check.Exists && !isCheckedOut && (!lastModified.HasValue ||
                                      check.LastModified < lastModified.Value)))
                {
                    await DownloadAndSaveFile(document.Path, localFileName, lastModified, readonlyAccess);
                }
            }
        }

        private object GetPropertyValue(FoundObject foundObject, string tagId)
        {
            if (foundObject == null)
            {
                return null;
            }

            // The first property whose id matches wins. A missing object or property yields null,
            // which the callers treat as absent.
            return foundObject.FoundProperties.FirstOrDefault(p => p.Id == tagId)?.Value;
        }

        /// <summary>
        ///     Uploads and checks in a document
        /// </summary>
        /// <param name="document">Document to upload and check in</param>
        /// <param name="newContent">New content of the file</param>
        internal async Task UploadAndCheckInDocument(ObjectDescriptor document, Stream newContent)
        {
            //Check if file exists
            PropertyFindResult result = await Client.PropertyFind(document.Path, Depth.CurrentOnly, new List<PropertyToFind>
            {
                PropertiesToFind.CheckedOut
            });

            if (result.Success)
            {
                bool isCheckedOut = true;
                // Only the presence of the checked-out property counts. Its value is not examined.
                // An empty result also leads to a check-out attempt.
                if (!(result.FoundObjects.FirstOrDefault()?.FoundProperties?.Any(p => p.Id == "DAV:checked-out") ?? false))
                {
                    isCheckedOut = (await Client.CheckOut(document.Path)).Success;
                }

                // If the check-out fails, nothing is uploaded and the failure is thrown.
                if (isCheckedOut)
                {
                    await UpdateAndCheckInDocument(document, newContent);
                }
                else
                {
                    throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotSaveContentOfAFile, document.Path));
                }
            }
            else if (result.ErrorCode is PropertyFindErrorCode.NotFound)
            {
                // A document unknown to the server is created as a new one. Error codes other than
                // NotFound and Error fall through without any action.
                await CreateAndUploadDocument(document, newContent);
            }
            else if (result.ErrorCode is PropertyFindErrorCode.Error)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotFindPropertiesFor, document.Path));
            }
        }

        private async Task UpdateAndCheckInDocument(ObjectDescriptor document, Stream content)
        {
            // The content is written to the cache first and then read back. The server thus gets
            // exactly the cached bytes, and the caller's stream is consumed here.
            fileSystemHelper.SaveFile(fileSystemHelper.LocalName(document), content, false);
            using (Stream newFileContent = fileSystemHelper.LoadFile(fileSystemHelper.LocalName(document)))
            {
                ChecksumResult<PutErrorCode> result = await Client.Put(document.Path, newFileContent, null);
                if (!result.Success)
                {
                    throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotSaveContentOfAFile, document.Path));
                }

                // The properties are patched after the Put, so the stored checksum belongs to the
                // content just uploaded.
                if (!(await Client.PropertyPatch(document.Path, new List<PropertyToUpdate>()
                {
                    new PropertyToUpdate()
                    {
                        // These property names and this namespace must match the ones set in
                        // SetInitialProperties and AddDocument. Otherwise the same data is stored
                        // under different names.
                        Name = "file-modified",
                        Namespace = "BRASARIO:",
                        Remove = false,
                        Value = dateConverter.GetNowPropertyValue()
                    },
                    new PropertyToUpdate()
                    {
                        Name = "checksum",
                        Namespace = "BRASARIO:",
                        Value = result.Checksum
                    }
                })).Success)
                {
                    throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotSetFileModifiedNameTo, document.Path));
                }
            }

            // Check-in comes last, so the new version already carries the updated modification
            // time and checksum.
            if (!(await Client.CheckIn(document.Path)).Success)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotCheckInFile, document.Path));
            }
        }

        private void SetInitialProperties(List<PropertyToUpdate> properties)
        {
            // The same timestamp is used for both properties, so a new document starts with equal
            // created and modified times.
            string now = dateConverter.GetNowPropertyValue();
            // Values the caller supplied take precedence and are never overwritten.
            if (!properties.Any(p => p.Namespace == "BRASARIO:" && p.Name == "file-modified"))
            {
                properties.Add(new PropertyToUpdate()
                {
                    Name = "file-modified",
                    Namespace = "BRASARIO:",
                    Remove = false,
                    Value = now
                });
            }

            if (!properties.Any(p => p.Namespace == "BRASARIO:" && p.Name == "file-created"))
            {
                properties.Add(new PropertyToUpdate()
                {
                    Name = "file-created",
                    Namespace = "BRASARIO:",
                    Remove = false,
                    Value = now
                });
            }
        }

        private async Task CreateAndUploadDocument(ObjectDescriptor document, Stream content)
        {
            // Only the direct parent is created. A missing grandparent makes MakeCollection fail,
            // which throws.
            await CreateCollectionIfNotExist(document.Parent.Path);
            string localFileName = fileSystemHelper.LocalName(document);
            fileSystemHelper.SaveFile(localFileName, content, false);
            using (Stream documentContent = fileSystemHelper.LoadFile(localFileName))
            {
                // An empty list lets SetInitialProperties supply both the created and the modified
                // time.
                await AddDocument(document, documentContent, new List<PropertyToUpdate>(), null);
            }
        }

        private async Task CreateCollectionIfNotExist(DavPath settingsCollectionPath)
        {
            PropertyFindResult propertyFindResult = await Client.PropertyFind(settingsCollectionPath, Depth.CurrentOnly, null);
            // Only NotFound triggers creation. Other lookup failures are ignored, and the Put that
            // follows meets them.
            if (!propertyFindResult.Success && propertyFindResult.ErrorCode is PropertyFindErrorCode.NotFound)
            {
                if (!(await Client.MakeCollection(settingsCollectionPath)).Success)
                {
                    throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotСreateСollection, settingsCollectionPath));
                }
            }
        }

        /// <summary>
        /// Adds a document that is located on the local file system
        /// </summary>
        /// <param name="localName">Name on the local file system</param>
        /// <param name="document">Document presentation</param>
        /// <param name="properties">Initial properties</param>
        /// <param name="progress">Task to report a progress</param>
        internal async Task AddExistingDocument(string localName, ObjectDescriptor document, List<PropertyToUpdate> properties, IProgressCallback progress)
        {
            // If the local file does not exist, nothing is uploaded and no error is raised.
            if (fileSystemHelper.CheckFile(localName).Exists)
            {
                using (Stream content = fileSystemHelper.LoadFile(localName))
                {
                    await AddDocument(document, content, properties, progress);
                }
            }
        }

        /// <summary>
        ///     Adds a document
        /// </summary>
        /// <param name="document">Document</param>
        /// <param name="content">Contents of the file</param>
        /// <param name="properties">Initial properties</param>
        /// <param name="progress">Task to report a progress</param>
        internal async Task AddDocument(ObjectDescriptor document, Stream content, List<PropertyToUpdate> properties, IProgressCallback progress)
        {
            // When a progress callback is given, its token can cancel the upload. Without one, no
            // token is passed.
            ChecksumResult<PutErrorCode> result = await Client.Put(document.Path, content, progress, progress?.CancellationToken);
            if (!result.Success)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotAddDocument, document.Path));
            }

            // The list is copied, so the caller's list is not changed by the properties added
            // below.
            List<PropertyToUpdate> newProperties = properties.ToList();
            SetInitialProperties(newProperties);
            newProperties.Add(new PropertyToUpdate
            {
                Name = "checksum",
                Namespace = "BRASARIO:",
                Value = result.Checksum
            });
            Result<CommonErrorCode> propertyPatchResult = await Client.PropertyPatch(document.Path, newProperties);
            if (!propertyPatchResult.Success)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotUpdatePropertiesFor, document.Path));
            }

            // Version control is enabled only after content and properties are stored. The first
            // version therefore includes them.
            Result<CommonErrorCode> versionControlResult = await Client.VersionControl(document.Path);

            if (!versionControlResult.Success)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotAddDocumentToVersionControl, document.Path));
            }
        }

        private async Task DownloadAndSaveFile(DavPath path, string localFileName, DateTime? lastModified, bool isReadonly)
        {
            GetResult result = await Client.Get(path, null);
            // Forbidden is reported as its own exception type, so callers can tell a denied access
            // from a missing file.
            if (result.ErrorCode is GetErrorCode.Forbidden)
            {
                throw new AccessViolationException();
            }
            if (!result.Success)
            {
                throw new Exception(string.Format(ServicesTerms.Common_Message_CouldNotFindFile, path));
            }
            // The cached file takes the server's modification time. This is what makes the date
            // comparison in the sync methods work on the next run.
            if (lastModified.HasValue)
            {
                fileSystemHelper.SaveFile(localFileName, result.Body, lastModified.Value, isReadonly);
            }
            else
            {
                fileSystemHelper.SaveFile(localFileName, result.Body, isReadonly);
            }
        }

        internal async Task<bool> UpdateProperties(UpdateObjectTags tags, List<Tag> allTags)
        {
            List<PropertyToUpdate> propertiesToSet = tagPropertyConverter.PropertiesToUpdate(tags.SetTags, allTags);
            List<PropertyToUpdate> propertiesToRemove = tagPropertyConverter.PropertiesToRemove(tags.RemoveTags, allTags);
            List<PropertyToUpdate> allProperties = new List<PropertyToUpdate>();
            // Null results from the converter are skipped. An empty list is still sent as a patch.
            if (propertiesToSet != null)
            {
                allProperties.AddRange(propertiesToSet);
            }
            if (propertiesToRemove != null)
            {
                allProperties.AddRange(propertiesToRemove);
            }
            // Failure is reported through the return value, not through an exception.
            return (await Client.PropertyPatch(tags.ObjectToUpdate.Path, allProperties)).Success;
        }

        /// <summary>
        ///     Executes some checks on if we are connected
        /// </summary>
        private void EnsureConnected()
        {
            if (Client == null || !IsConnected)
            {
                throw new Exception(ServicesTerms.Common_Message_PleaseConnectFirst);
            }
        }

        public void Dispose()
        {
            client?.Dispose();
        }
    }
}
