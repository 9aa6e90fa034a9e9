/*
 * Lists, loads, saves, creates and removes shares by calling a WebDAV client, and converts between
 * the service's Share model and the client's share model. Each public method runs the same frame:
 * it starts an optional traced scope with a stopwatch, lets ServiceException pass through
 * unchanged, and hands any other exception to HandleException. Load and Save read the server's
 * full share list through GetShares and pick one entry by hash, because there is no single-share
 * query. Outgoing shares are built by MapToWebDavShare, which writes the expiry as an
 * invariant-culture string that GetExpiryDateFromString parses back. Failed server responses
 * become exceptions through ThrowShareException.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Utils;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Concrete.Internal;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.Shares;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;
using Share = BrasaRio.Services.Models.Shares.Share;

#endregion

namespace BrasaRio.Services.Concrete
{
    /// <summary>
    /// Shares service
    /// </summary>
    public class ShareService : BaseService, ISharesService
    {
        #region Constants

        /// <summary>
        /// Formatted with the calling method's name, so List traces and reports under the scope
        /// "ShareService.List".
        /// </summary>
        private const string ScopePrefix = "ShareService.{0}";
        /// <summary>
        /// The format writes the month as an invariant-culture abbreviated name (MMM) and the time
        /// in 24-hour form (HH), and it is always applied with the invariant culture.
        /// </summary>
        private const string ExpiryDateFormat = "yyyy-MMM-dd HH:mm:ss";

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the Client that makes every server call in this class.
        /// </summary>
        private readonly WebDavHelper webDavHelper;
        /// <summary>
        /// Kept so each public method can check AllowedFeatures for the Shares flag.
        /// </summary>
        private readonly IContext context;

        #endregion


        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="webDavHelper">Shared WebDav helper</param>
        /// <param name="context">Application context</param>
        /// <param name="logger">Optional logger instance</param>
        public ShareService(WebDavHelper webDavHelper, IContext context, ILogger logger)
            : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
            this.context = context;
        }

        #region ISharesService

        /// <summary>
        /// Query for all shares
        /// </summary>
        /// <returns>All shares</returns>
        public async Task<List<ShareListItem>> List()
        {
            string scope = string.Format(ScopePrefix, "List");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                var result = new List<ShareListItem>();

                // When the Shares feature is off, List returns an empty list, while every other
                // public method throws a ServiceException.
                if (context.AllowedFeatures.HasFlag(Features.Shares))
                {
                    var shares = await GetShares();
                    // Starts one display-name lookup per share without awaiting it, so the lookups
                    // run at the same time. ToList starts all of them before WhenAll. Paths are
                    // decoded first because MapToWebDavShare stores them encoded.
                    var objectProperties = shares.Select(s =>
                            webDavHelper.Client.PropertyFind(new DavPath(EncodingHelper.DecodePath(s.Path)),
                                Depth.CurrentOnly, new List<PropertyToFind>
                                {
                                    PropertiesToFind.DisplayName,
                                })).ToList();
                    // Once every lookup has finished, the Result reads below return at once and do
                    // not block.
                    await Task.WhenAll(objectProperties);

                    // IsDeleted is true when no successful lookup found an object whose path
                    // equals this share's decoded path. The search covers all lookups, not only
                    // the share's own, and a share whose lookup failed or found nothing is marked
                    // deleted.
                    result = shares
                        .Select(s => new ShareListItem
                        {
                            BrasarioId = s.BrasarioId,
                            Recipient = s.Recipient,
                            Title = s.Title,
                            Hash = s.Hash,
                            ExpiryDate = GetExpiryDateFromString(s.ExpiryDateString),
                            IsDeleted = !objectProperties.Any(p => p.Result.Success &&
                            p.Result.FoundObjects.Any(o =>
                                    o.Path.ToString() == EncodingHelper.DecodePath(s.Path))),
                        })
                        .ToList();
                }

                // Tracing ends only on the success path, so an exception skips
                // TraceServiceCallEnd.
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
            catch (Exception e)
            {
                HandleException(scope, e);
                // Null is returned to the caller whenever HandleException returns instead of
                // throwing.
                return null;
            }
        }

        /// <summary>
        /// Load a share with given hash
        /// </summary>
        /// <param name="hash">Hash to search for</param>
        /// <returns>Request share</returns>
        public async Task<Share> Load(string hash)
        {
            // The feature and null checks run before the try block, so their exceptions reach the
            // caller directly and never pass through HandleException.
            if (!context.AllowedFeatures.HasFlag(Features.Shares))
            {
                throw new ServiceException("Shares are not allowed on the server");
            }

            if (hash == null)
            {
                throw new ArgumentNullException(nameof(hash));
            }

            string scope = string.Format(ScopePrefix, "Load");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // this is a bit clumsy, but there is no dav query for querying a single share at a time.
                var shares = await GetShares();
                // Hashes are compared exactly, and the first match in the server's list is used.
                var webDavShare = shares.FirstOrDefault(s => s.Hash == hash);
                if (webDavShare == null)
                {
                    throw new ServiceException($"Could not find share with title {hash}");
                }

                // query for folder
                var folderRequest =
                    await webDavHelper.Client.PropertyFind(
                        new DavPath(EncodingHelper.DecodePath(webDavShare.Path)), Depth.CurrentOnly,
                        new List<PropertyToFind>
                        {
                            PropertiesToFind.DisplayName,
                            PropertiesToFind.AdminFolder,
                        });


                // SharedObject is null when the folder lookup failed. Otherwise it reads only the
                // first found object. Name comes from that object's DAV:displayname value.
                // IsAdminFolder is true when the admin-folder property is present at all, whatever
                // its value, and false when the property list is null.
                var result =
                    new Share
                    {
                        BrasarioId = webDavShare.BrasarioId,
                        Hash = webDavShare.Hash,
                        AddDocuments = webDavShare.AddDocuments,
                        AddVersions = webDavShare.AddVersions,
                        ShowVersionHistory = webDavShare.ShowVersionHistory,
                        HasPassword = webDavShare.HasPassword,
                        ExpiryDate = GetExpiryDateFromString(webDavShare.ExpiryDateString),
                        Url = webDavShare.Url,
                        Title = webDavShare.Title,
                        Recipient = webDavShare.Recipient,
                        Path = webDavShare.Path,
                        SharedObject = !folderRequest.Success
                                ? null
                                : new SharedObjectDescriptor
                                {
                                    Path = folderRequest.FoundObjects?[0].Path,
                                    Name = folderRequest.FoundObjects?[0].FoundProperties?
                                        .FirstOrDefault(p => p.Id == "DAV:displayname")?.Value?.ToString(),
                                    IsAdminFolder =
                                        folderRequest.FoundObjects?[0].FoundProperties?
                                                         .Any(p => p.Id == "BRASARIO:admin-folder") ?? false,
                                },
                    };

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
            catch (Exception e)
            {
                HandleException(scope, e);
                return null;
            }
        }

        /// <summary>
        /// Save changes to a share
        /// </summary>
        /// <param name="share">Share to save</param>
        public async Task Save(Share share)
        {
            // Save follows the same order as Load: feature check, then argument check, then the
            // traced try block.
            if (!context.AllowedFeatures.HasFlag(Features.Shares))
            {
                throw new ServiceException("Shares are not allowed on the server");
            }

            // argument checks
            if (share == null)
            {
                throw new ArgumentNullException(nameof(share));
            }

            string scope = string.Format(ScopePrefix, "Save");

            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // map to webdav version
                var webDavShare = MapToWebDavShare(share);

                // if share has password but it is to be left as is
                if (share.HasPassword && share.UseOldPassword)
                {
                    // To keep the existing password, the stored share with the same hash is
                    // fetched and its SecurePassword is copied onto the outgoing share. If no
                    // stored share matches, SecurePassword is left null. RawPassword is still
                    // taken from share.Password by MapToWebDavShare.
                    var currentStored = (await GetShares())
                        .FirstOrDefault(s => s.Hash == share.Hash);

                    webDavShare.SecurePassword = currentStored?.SecurePassword;
                }

                // call server
                var result = await webDavHelper.Client.SetShare(webDavShare);
                // ThrowShareException never returns, and the ServiceException it raises is
                // rethrown by the first catch block below.
                if (!result.Success)
                {
                    ThrowShareException(result.ErrorCode, share.Title);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Save returns nothing, so once HandleException returns, the call simply
                // completes.
                HandleException(scope, e);
            }
        }

        /// <summary>
        /// Create a share
        /// </summary>
        /// <param name="share">Share to register</param>
        /// <returns>Share url</returns>
        public async Task<string> Create(Share share)
        {
            // Create uses the same SetShare call as Save but does not look up a stored password.
            if (!context.AllowedFeatures.HasFlag(Features.Shares))
            {
                throw new ServiceException("Shares are not allowed on the server");
            }

            // argument checks
            if (share == null)
            {
                throw new ArgumentNullException(nameof(share));
            }

            string scope = string.Format(ScopePrefix, "Create");

            try
            {
                // The stopwatch stays null when tracing is off, and it is only used under the same
                // IsTracingEnabled check.
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // map to webdav version
                var webDavShare = MapToWebDavShare(share);

                // call server
                var result = await webDavHelper.Client.SetShare(webDavShare);
                if (!result.Success)
                {
                    ThrowShareException(result.ErrorCode, share.Title);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }

                // The URL comes from the share the server sent back, not from the input share.
                return result.Share.Url;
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
        /// Removes a share
        /// </summary>
        /// <param name="share">Share to remove</param>
        public async Task Remove(Share share)
        {
            // Remove maps the whole share, including passwords and expiry, before passing it to
            // DeleteShare.
            if (!context.AllowedFeatures.HasFlag(Features.Shares))
            {
                throw new ServiceException("Shares are not allowed on the server");
            }

            // argument checks
            if (share == null)
            {
                throw new ArgumentNullException(nameof(share));
            }

            string scope = string.Format(ScopePrefix, "Remove");

            // A failed DeleteShare response is turned into a ServiceException carrying the share's
            // title.
            try
            {
                Stopwatch stopwatch = null;
                if (IsTracingEnabled)
                {
                    stopwatch = TraceServiceCallStart(scope);
                }

                // map to webdav version
                var webDavShare = MapToWebDavShare(share);

                // call server
                var result = await webDavHelper.Client.DeleteShare(webDavShare);
                if (!result.Success)
                {
                    ThrowShareException(result.ErrorCode, share.Title);
                }

                if (IsTracingEnabled)
                {
                    TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception e)
            {
                HandleException(scope, e);
            }
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Makes one ListShares round trip on every call, with no caching, so List, Load and Save
        /// each fetch the full list again. A failure throws without a title.
        /// </summary>
        private async Task<List<WebDavClient.Models.Share>> GetShares()
        {
            var response = await webDavHelper.Client.ListShares();
            if (!response.Success)
            {
                ThrowShareException(response.ErrorCode);
            }

            return response.Shares;
        }

        /// <summary>
        /// An empty, null or unparseable string yields DateTime.MaxValue, so a share without a
        /// readable expiry is treated as never expiring. Parsing uses the invariant culture, as
        /// MapToWebDavShare writes with the invariant culture.
        /// </summary>
        private DateTime GetExpiryDateFromString(string expiryDateString)
        {
            return
                DateTime.TryParse(expiryDateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiryDate)
                    ? expiryDate
                    : DateTime.MaxValue;
        }

        /// <summary>
        /// Converts the service model into the client's share model. Only this method writes the
        /// expiry string and chooses the path form that is sent to the server.
        /// </summary>
        private WebDavClient.Models.Share MapToWebDavShare(Share share)
        {
            // path is always relative - we want the client to store
            // the absolute path in it's share data and we then 
            // apply the users folder in the server logic
            string path;
            // With a SharedObject, its path is encoded and sent. Without one, the share's stored
            // Path is passed through unchanged, as it was read from the server in encoded form.
            if (share.SharedObject != null)
            {
                path = EncodingHelper.EncodePath(share.SharedObject?.Path.ToString());
            }
            else
            {
                path = share.Path;
            }

            return new WebDavClient.Models.Share
            {
                BrasarioId = share.BrasarioId,
                Hash = share.Hash,
                Path = path,
                AddVersions = share.AddVersions,
                AddDocuments = share.AddDocuments,
                ShowVersionHistory = share.ShowVersionHistory,
                ExpiryDateString = share.ExpiryDate.ToString(ExpiryDateFormat, CultureInfo.InvariantCulture),
                HasPassword = share.HasPassword,
                RawPassword = share.Password,
                Recipient = share.Recipient,
                Title = share.Title,
            };
        }

        /// <summary>
        /// Never returns normally. NotFound, MethodNotAllowed and Error become a ServiceException
        /// with the matching kind. A null code or any other code becomes NotSupportedException,
        /// which is not a ServiceException, so in the public methods it reaches HandleException.
        /// </summary>
        private void ThrowShareException(SharesErrorCode? errorCode, string title = null)
        {
            if (errorCode.HasValue)
            {
                switch (errorCode)
                {
                    case SharesErrorCode.NotFound:
                        {
                            // With a null title the message ends in "share(s) " followed by
                            // nothing, as GetShares produces.
                            throw new ServiceException("Could not find share(s) " + (title ?? string.Empty),
                                ServiceExceptionKind.NotFound);
                        }

                    case SharesErrorCode.MethodNotAllowed:
                        {
                            throw new ServiceException("Not allowed. Share(s) " + (title ?? string.Empty),
                                ServiceExceptionKind.MethodNotAllowed);
                        }

                    case SharesErrorCode.Error:
                        {
                            throw new ServiceException("Error with share(s) " + (title ?? string.Empty),
                                ServiceExceptionKind.GeneralWebDavError);
                        }
                }
            }

            // Reached when errorCode is null or matches none of the three handled cases.
            throw new NotSupportedException();
        }

        #endregion
    }
}
