/*
 * Declares every request the client can send to the server as an asynchronous method: file
 * transfer and namespace changes on DavPath values, version control, property queries and updates,
 * search and reports, sharing and permissions, and administration of the license, email settings,
 * users and groups. Most methods return a Task of a result object typed by an operation-specific
 * or shared error-code enum, so callers inspect that result to learn the outcome. The interface
 * extends IDisposable, so whatever implements it is disposed when the caller is done with it.
 */
using BrasaRio.WebDavClient.Abstracts.Internal;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Email;
using BrasaRio.WebDavClient.Models.Administration.License;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.Options;
using BrasaRio.WebDavClient.Models.Search;
using BrasaRio.WebDavClient.Models.Subscriptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ErrorCodes = BrasaRio.WebDavClient.Models.ErrorCodes;

namespace BrasaRio.WebDavClient.Abstracts
{
    /// <summary>
    /// All server operations. Paths are absolute DavPath values, and each call reports failure
    /// through its result type.
    /// </summary>
    public interface IClient : IDisposable
    {
        /// <summary>
        /// Returns a plain bool rather than a result object, so no error code comes back from
        /// logging out.
        /// </summary>
        Task<bool> Logout();
        /// <summary>
        /// The totp argument carries a one-time code when the account requires one.
        /// </summary>
        Task<OptionsResult> Options(CancellationToken? cancellationToken = null, string? totp = null);
        /// <summary>
        /// Both the progress callback and the cancellation token may be null, and the token
        /// defaults to null when omitted.
        /// </summary>
        Task<GetResult> Get(
            DavPath absolutePath,
            IProgressCallback? progressCallback,
            CancellationToken? cancellationToken = null);
        Task<Result<ErrorCodes.HeadErrorCode>> Head(
            DavPath absolutePath);
        /// <summary>
        /// deep is a required flag with no default, so every caller must state it, and the outcome
        /// uses the shared common error codes rather than a copy-specific enum.
        /// </summary>
        Task<Result<CommonErrorCode>> Copy(
            DavPath sourceAbsolutePath,
            DavPath destinationAbsolutePath,
            bool deep);
        Task<MoveResult> Move(
            DavPath sourceAbsolutePath,
            DavPath destinationAbsolutePath);
        /// <summary>
        /// newName is a DavPath like the other arguments, while Move takes a full destination path
        /// and returns its own result type.
        /// </summary>
        Task<Result<CommonErrorCode>> Rename(
            DavPath absolutePath,
            DavPath newName);
        /// <summary>
        /// The result carries the checksum of the upload. uploadProgress may be null.
        /// </summary>
        Task<ChecksumResult<ErrorCodes.PutErrorCode>> Put(
            DavPath absolutePath,
            Stream body,
            IProgressCallback? uploadProgress,
            CancellationToken? cancellationToken = null);
        Task<Result<ErrorCodes.MakeCollectionErrorCode>> MakeCollection(
            DavPath absolutePath);
        Task<Result<ErrorCodes.CheckInErrorCode>> CheckIn(
            DavPath absolutePath);
        Task<Result<ErrorCodes.CheckOutErrorCode>> CheckOut(
            DavPath absolutePath);
        /// <summary>
        /// Uses the check-out error enum, so undo failures are reported with the same codes as
        /// CheckOut.
        /// </summary>
        Task<Result<ErrorCodes.CheckOutErrorCode>> UndoCheckOut(
            DavPath absolutePath);
        /// <summary>
        /// Trash and Delete are separate operations with separate result types: Trash reports only
        /// common error codes, while Delete returns a DeleteResult.
        /// </summary>
        Task<Result<CommonErrorCode>> Trash(
            DavPath absolutePath);
        Task<DeleteResult> Delete(
            DavPath absolutePath);
        /// <summary>
        /// Takes the guid as a plain string, not a DavPath, and returns its own response type.
        /// </summary>
        Task<GetPathFromGuidResponse> GetPathFromGuid(
            string guid);
        /// <summary>
        /// sourcePath is optional and defaults to null when the caller does not give one.
        /// </summary>
        Task<Result<CommonErrorCode>> VersionControl(
            DavPath absolutePath,
            DavPath? sourcePath = null);
        Task<SearchResult> Search(
            DavPath absolutePath,
            SearchParameters searchParameters);
        Task<PropertyFindResult> PropertyFind(
            DavPath absolutePath,
            Depth depth,
            List<PropertyToFind> properties);
        /// <summary>
        /// One request for many paths, instead of one PropertyFind per path.
        /// </summary>
        Task<PropertyFindResult> BatchPropertyFind(
            List<DavPath> absoluteNamePathsFromRoot,
            List<PropertyToFind> properties);
        Task<Result<CommonErrorCode>> PropertyPatch(
            DavPath absolutePath,
            List<PropertyToUpdate> properties);
        Task<RunReportResult> RunReport(
            DavPath reportName,
            IDictionary<string, string> parameters);
        /// <summary>
        /// Unlike PropertyFind, depth here is nullable, so a caller may leave it unset.
        /// </summary>
        Task<VersionTreeResult> VersionTree(
            DavPath absolutePath,
            List<PropertyToFind> properties,
            Depth? depth);
        Task<ListSharesResult> ListShares();
        Task<Result<ErrorCodes.SharesErrorCode>> DeleteShare(
            Share share);
        Task<SetShareResult> SetShare(
            Share share);
        Task<GetPermissionsResult> GetPermissions(
            DavPath path);
        Task<Result<ErrorCodes.PermissionsErrorCode>> SetPermissions(
            DavPath path,
            List<GroupPermission> permissions);
        Task<GetLicenseResult> GetLicense();
        Task<SetLicenseResult> SetLicense(
            License license);
        Task<GetEmailConfigurationResult> GetEmailConfiguration();
        Task<Result<SetEmailConfigurationErrorCode>> SetEmailConfiguration(
            EmailConfiguration configuration);
        Task<TestEmailConfigurationResult> TestEmailConfiguration(
            EmailConfiguration configuration);
        Task<UsersAndGroupsResult> UsersAndGroups();
        /// <summary>
        /// parentGroup is a group name string, and the user details go in the UserInformation
        /// argument.
        /// </summary>
        Task<Result<CommonErrorCode>> CreateUser(
            string parentGroup, 
            UserInformation user);
        /// <summary>
        /// originalLogin is the login the server knows now. The login inside user may be a new one.
        /// </summary>
        Task<Result<CommonErrorCode>> ModifyUser(
            string originalLogin,
            UserInformation user);
        Task<Result<CommonErrorCode>> DeleteUserGroup(
            string userGroup);
        Task<Result<CommonErrorCode>> DeleteUser(
            string user);
        /// <summary>
        /// Both the new group and its parent are passed by name as strings.
        /// </summary>
        Task<Result<CommonErrorCode>> CreateUserGroup(
            string userGroup,
            string parentUserGroup);
        Task<Result<CommonErrorCode>> ResetUser(
            string user);
        Task<Result<CommonErrorCode>> SendTOTPemail(
            string user);
        /// <summary>
        /// Null lists are left out of the command, so either side may be skipped.
        /// </summary>
        Task<Result<CommonErrorCode>> ModifyUserGroups(
            string user, 
            List<string> addedGroups,
            List<string> removedGroups);
        Task<SubscriptionsResult> ListSubscriptions();
        Task<Result<CommonErrorCode>> Combine(
            DavPath sourceAbsolutePath,
            DavPath destinationAbsolutePath);
    }
}
