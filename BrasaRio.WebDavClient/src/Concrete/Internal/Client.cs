/*
 * Wraps one IConnection with typed WebDAV-style operations: each method fills a SendParameters
 * with a method, a path and optional body, headers or query, awaits connection.Send, and turns the
 * HTTP status into a result object with an operation-specific error code. Request bodies are
 * built, and response bodies parsed, by helper objects passed to the constructor, so this class
 * only wires requests to responses and maps status codes. When connection.EnableTracing is on,
 * response bodies are first read into a string so they can be logged before parsing; otherwise
 * most parsers read the HttpContent directly. Downloads are buffered in pooled streams from a
 * manager owned by the instance, and Dispose disposes the shared connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using BrasaRio.Utils;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Abstracts.Internal;
using BrasaRio.WebDavClient.Constants;
using BrasaRio.WebDavClient.Exceptions;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Email;
using BrasaRio.WebDavClient.Models.Administration.License;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using BrasaRio.WebDavClient.Models.Internal;
using BrasaRio.WebDavClient.Models.Options;
using BrasaRio.WebDavClient.Models.Search;
using BrasaRio.WebDavClient.Models.Subscriptions;
using Microsoft.IO;
using Serilog;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
    /// <summary>
    /// Holds no per-request state: apart from the readonly collaborators set in the constructor,
    /// every value lives in locals, so separate calls do not share data through this class.
    /// </summary>
    internal class Client : IClient
    {
        /// <summary>
        /// The only transport; besides Send it supplies EnableTracing, Logger and Nonce, which the
        /// methods below read on every call that traces or builds a report query. Dispose disposes
        /// it, so the client owns it.
        /// </summary>
        private readonly IConnection connection;
        /// <summary>
        /// The helper fields below only build request bodies and parse response bodies; none of
        /// them sends anything itself, so each call still goes through connection.Send here.
        /// </summary>
        private readonly LicenseHelper licenseHelper;
        private readonly EmailConfigurationHelper emailConfigurationHelper;
        private readonly CryptographyHelper cryptographyHelper;
        private readonly SharesHelper sharesHelper;
        private readonly AdministratorHelper administratorHelper;
        private readonly UserManagementHelper userManagementHelper;
        private readonly PropertyFindHelper propertyFindHelper;
        private readonly SearchHelper searchHelper;
        /// <summary>
        /// Created once per client; Get takes its download buffers from this pool and hands them to
        /// the caller through GetResult.Body without disposing them here.
        /// </summary>
        private readonly RecyclableMemoryStreamManager rmsManager;

        /// <summary>
        /// Only stores its arguments; there are no null checks, so a missing helper shows up as a
        /// NullReferenceException only when an operation that uses it runs.
        /// </summary>
        public Client(IConnection connection, LicenseHelper licenseHelper, EmailConfigurationHelper emailConfigurationHelper, CryptographyHelper cryptographyHelper, SharesHelper sharesHelper, AdministratorHelper administratorHelper, UserManagementHelper userManagementHelper, PropertyFindHelper propertyFindHelper, SearchHelper searchHelper)
        {
            this.connection = connection;
            this.licenseHelper = licenseHelper;
            this.emailConfigurationHelper = emailConfigurationHelper;
            this.cryptographyHelper = cryptographyHelper;
            this.sharesHelper = sharesHelper;
            this.administratorHelper = administratorHelper;
            this.userManagementHelper = userManagementHelper;
            this.propertyFindHelper = propertyFindHelper;
            this.searchHelper = searchHelper;
            rmsManager = new RecyclableMemoryStreamManager();
        }

        /// <summary>
        /// Only the connection is released; the null-conditional call means disposing a client
        /// built with a null connection does not throw.
        /// </summary>
        public void Dispose()
        {
            connection?.Dispose();
        }

        /// <summary>
        /// Sends the version-control method to the encoded path. A request body naming the source
        /// is added only when sourcePath carries a non-empty value, so a null sourcePath and one
        /// holding an empty string both send a bare request.
        /// </summary>
        public async Task<Result<CommonErrorCode>> VersionControl(DavPath absolutePath, DavPath sourcePath = null)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.VersionControl,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            // The null-conditional call turns a null sourcePath into null, which IsNullOrEmpty
            // treats like an empty value.
            if (!string.IsNullOrEmpty(sourcePath?.GetValue()))
            {
                parameters.RequestParameters = new RequestParameters
                {
                    Content = propertyFindHelper.CreateVersionControlSourceQuery(sourcePath.GetValue()),
                };
            }

            // Only the status code is used; the response, body included, is disposed by the using
            // block as soon as the result is built.
            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CommonErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                // Every failing status, whatever its number, collapses to CommonErrorCode.Error;
                // callers cannot tell a 404 from a 500 here.
                if (!result.Success)
                {
                    result.ErrorCode = CommonErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Same shape as VersionControl without a body: the trash method on the encoded path, with
        /// any failure reported as CommonErrorCode.Error.
        /// </summary>
        public async Task<Result<CommonErrorCode>> Trash(DavPath absolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Trash,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CommonErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    result.ErrorCode = CommonErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Creates a collection at the encoded path; unlike most operations here, one failure
        /// status gets a code of its own.
        /// </summary>
        public async Task<Result<MakeCollectionErrorCode>> MakeCollection(DavPath absolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.MakeCollection,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<MakeCollectionErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    // A 405 response becomes MethodNotAllowed so callers can treat it apart from
                    // other failures; a 409 or 500, for example, ends up as the generic Error.
                    if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
                    {
                        result.ErrorCode = MakeCollectionErrorCode.MethodNotAllowed;
                    }
                    else
                    {
                        result.ErrorCode = MakeCollectionErrorCode.Error;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Asks the server to resolve a GUID by sending it as the request body to the root path; a
        /// null guid is sent as an empty body rather than throwing.
        /// </summary>
        public async Task<GetPathFromGuidResponse> GetPathFromGuid(string guid)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.GuidToUrl,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = guid ?? string.Empty,
                },
            };
            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                // This intermediate result only decides Success and ErrorCode; both are copied
                // into the GetPathFromGuidResponse returned below.
                var result = new Result<GetPathFromGuidError>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    // 404 maps to NotFound and any other failure to Error.
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        result.ErrorCode = GetPathFromGuidError.NotFound;
                    }
                    else
                    {
                        result.ErrorCode = GetPathFromGuidError.Error;
                    }
                }

                // The body is read whether or not the call succeeded, so on failure Path holds
                // whatever text the server sent back instead of a path.
                var content = response.Content.ReadAsStringAsync().Result;

                return new GetPathFromGuidResponse
                {
                    Success = result.Success,
                    ErrorCode = result.ErrorCode,
                    Path = content,
                };
            }
        }

        /// <summary>
        /// The resource to rename travels in the URL and the new name in a custom request header;
        /// both pass through CreateEncodedPath, so the name is encoded the same way paths are.
        /// </summary>
        public async Task<Result<CommonErrorCode>> Rename(DavPath absolutePath, DavPath newName)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Rename,
                Path = DavPath.CreateEncodedPath(absolutePath),
                RequestParameters = new RequestParameters(),
            };
            // RequestParameters was created in the initializer above, so its Headers collection is
            // available here.
            parameters.RequestParameters.Headers["x-brasario-rename_NewName"] = DavPath.CreateEncodedPath(newName).GetValue();
            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CommonErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    result.ErrorCode = CommonErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Uploads the stream and returns a locally computed checksum with the outcome. The stream
        /// must be seekable, because the checksum pass reads it and its position is reset before
        /// sending; a non-seekable stream throws on the reset.
        /// </summary>
        public async Task<ChecksumResult<PutErrorCode>> Put(DavPath absolutePath, Stream body, IProgressCallback uploadProgress, CancellationToken? cancellationToken = default)
        {
            var putResult = new ChecksumResult<PutErrorCode>();

            // The checksum is taken before the upload and is returned even when the server rejects
            // the request.
            putResult.Checksum = cryptographyHelper.Checksum(body);
            // Rewinds after the checksum pass, which may leave the stream anywhere, so
            // StreamContent sends the body from its first byte.
            body.Position = 0;

            var parameters = new SendParameters
            {
                Method = HttpMethod.Put,
                Path = DavPath.CreateEncodedPath(absolutePath),
                RequestParameters = new RequestParameters
                {
                    Content = new StreamContent(body),
                    ContentType = "application/octet-stream",
                },
                ProgressCallback = uploadProgress,
                CancellationToken = cancellationToken,
            };

            // Only Success is set from the status; the checksum assigned above stays in the result
            // either way.
            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                putResult.Success = response.IsSuccessStatusCode;
                return putResult;
            }
        }

        /// <summary>
        /// Cancels a checkout; failures go through SetCheckoutErrorCodes, the same mapping CheckOut
        /// uses, so both report 404 and 412 the same way.
        /// </summary>
        public async Task<Result<CheckOutErrorCode>> UndoCheckOut(DavPath absolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.UndoCheckout,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CheckOutErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    SetCheckoutErrorCodes(result, response.StatusCode);
                }

                return result;
            }
        }

        /// <summary>
        /// Sends the logout method to the root path and reports only whether the status was
        /// successful; there is no error code to inspect.
        /// </summary>
        public async Task<bool> Logout()
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Logout,
                Path = DavPath.CreateRootPath(),
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                return response.IsSuccessStatusCode;
            }
        }

        /// <summary>
        /// Checks a resource in; unlike the checkout mapping, a 403 here gets its own Forbidden
        /// code.
        /// </summary>
        public async Task<Result<CheckInErrorCode>> CheckIn(DavPath absolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.CheckIn,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CheckInErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            result.ErrorCode = CheckInErrorCode.NotFound;
                            break;
                        case HttpStatusCode.Forbidden:
                            result.ErrorCode = CheckInErrorCode.Forbidden;
                            break;
                        // A 412 is reported as RepeatedActionAttempt, the same meaning
                        // SetCheckoutErrorCodes gives it for checkouts.
                        case HttpStatusCode.PreconditionFailed:
                            result.ErrorCode = CheckInErrorCode.RepeatedActionAttempt;
                            break;
                        default:
                            result.ErrorCode = CheckInErrorCode.Error;
                            break;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Checks a resource out at the encoded path; error mapping is shared with UndoCheckOut.
        /// </summary>
        public async Task<Result<CheckOutErrorCode>> CheckOut(DavPath absolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.CheckOut,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CheckOutErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    SetCheckoutErrorCodes(result, response.StatusCode);
                }

                return result;
            }
        }

        /// <summary>
        /// Downloads a resource into a pooled memory stream. The Path set in the initializer is
        /// replaced by SetPathAndQuery, which splits a trailing version query off the path and
        /// encodes the rest.
        /// </summary>
        public async Task<GetResult> Get(DavPath absolutePath, IProgressCallback progressCallback, CancellationToken? cancellationToken = default)
        {
            var parameters = new SendParameters
            {
                Method = HttpMethod.Get,
                Path = absolutePath,
                ProgressCallback = progressCallback,
                CancellationToken = cancellationToken,
            };
            // Must run before Send: it overwrites parameters.Path with the encoded path and, only
            // when a version query is found, creates RequestParameters to carry it.
            SetPathAndQuery(absolutePath, parameters);

            var getResult = new GetResult();
            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                getResult.Success = result.IsSuccessStatusCode;
                // The body is buffered only on success; on failure Body is left unset and only
                // ErrorCode is filled.
                if (getResult.Success)
                {
                    // The pooled stream is not disposed here; ownership passes to the caller
                    // through getResult.Body.
                    var rms = rmsManager.GetStream();
                    using (var body = await result.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        // With a token the copy can be cancelled between chunks; 81920 bytes is
                        // the same buffer size the overload without a token uses, so only
                        // cancellation differs between the two branches.
                        if (cancellationToken != null)
                        {
                            await body.CopyToAsync(rms, 81920, cancellationToken.Value).ConfigureAwait(false);
                        }
                        else
                        {
                            await body.CopyToAsync(rms).ConfigureAwait(false);
                        }
                    }

                    // Rewound after the copy, so the consumer reads the body from its start.
                    rms.Position = 0;
                    getResult.Body = rms;
                }
                else
                {
                    // 404 maps to NotFound, 403 to Forbidden, and any other failure to Error.
                    switch (result.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            getResult.ErrorCode = GetErrorCode.NotFound;
                            break;
                        case HttpStatusCode.Forbidden:
                            getResult.ErrorCode = GetErrorCode.Forbidden;
                            break;
                        default:
                            getResult.ErrorCode = GetErrorCode.Error;
                            break;
                    }
                }
            }

            return getResult;
        }

        /// <summary>
        /// Queries the server's capabilities and the current user's settings from response headers
        /// of an OPTIONS request to the root path.
        /// </summary>
        public async Task<OptionsResult> Options(CancellationToken? cancellationToken = default, string totp = null)
        {
            var requestParameters = new RequestParameters();
            // A TOTP code is attached only when one is given; an empty string is still sent, as a
            // header whose value is just the totp= prefix.
            if (totp != null)
            {
                requestParameters.Headers.Add("x-brasario-authorization", "totp=" + totp);
            }

            var parameters = new SendParameters
            {
                Method = HttpMethod.Options,
                Path = DavPath.CreateRootPath(),
                CancellationToken = cancellationToken,
                RequestParameters = requestParameters,
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new OptionsResult
                {
                    Success = response.IsSuccessStatusCode,
                };

                // Wraps the response headers so each setting below can be read by name with a
                // typed getter.
                var optionsResponse = new OptionsHelper(response.Headers);

                // Read before the success check, so this value is filled in on failed responses as
                // well as successful ones.
                result.AuthenticateTotp = optionsResponse.GetAuthenticateTotp();

                if (result.Success)
                {
                    // Everything from here on is read only for a successful response; on failure
                    // these properties keep their defaults.
                    result.UserName = optionsResponse.GetStringValue("x-brasario-username");
                    result.Server = optionsResponse.GetStringValue("Server");
                    result.UserCapabilities = optionsResponse.GetUserCapabilities();
                    result.Restrictions = optionsResponse.GetRestrictions();
                    // Both conditions must hold: a server that reports the user as admin while
                    // returning anything other than UserCapabilities.All yields false.
                    result.UserIsAdmin = optionsResponse.GetBooleanValue("x-brasario-userIsAdmin") && result.UserCapabilities == UserCapabilities.All;
                    result.ProtocolNumber = optionsResponse.GetProtocolNumber();
                    result.SharingAllowed = optionsResponse.GetBooleanValue("x-brasario-sharing-allowed");
                    // A negative header value means no server limit was given, so the library
                    // default is used; for example -1 becomes Constants.Defaults.SharesExpireMax
                    // while 30 stays 30.
                    result.ShareExpireMax = optionsResponse.GetIntValue("x-brasario-share-expire-max") < 0 ? Constants.Defaults.SharesExpireMax : optionsResponse.GetIntValue("x-brasario-share-expire-max");
                    result.IsShareRequirePassword = optionsResponse.GetBooleanValue("x-brasario-share-require-password");
                    result.SharePasswordRegex = optionsResponse.GetStringValue("x-brasario-share-password-regex");
                    result.SharePasswordDescription = optionsResponse.GetStringValue("x-brasario-share-password-description");
                    result.CleanOnUploadSetting = optionsResponse.GetCleanOnUploadSetting();
                    result.SuppressPackages = optionsResponse.GetBooleanValue("x-brasario-suppress-packages");
                    result.ServerMessages = optionsResponse.GetServerMessages();
                    // True as soon as any server message is flagged read-only; an empty message
                    // list gives false.
                    result.IsReadonlyServer = result.ServerMessages.Any(m => m.ReadonlyMode);
                    result.PasswordRegex = optionsResponse.GetStringValue("x-brasario-passwordRegex");
                    result.PasswordRegexWarning = optionsResponse.GetStringValue("x-brasario-passwordRegexWarning");

                    // Derived from the Allow content header: batch operations count as allowed
                    // only when the advertised methods include BPROPFIND.
                    result.AllowBatchOperations = response.Content.Headers.Allow.Contains("BPROPFIND");
                }
                else
                {
                    result.ErrorCode = OptionsErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Runs a server-side search below the given path and reports whether further pages exist.
        /// The path is passed as given, without CreateEncodedPath.
        /// </summary>
        public async Task<SearchResult> Search(DavPath absoluteNamePathFromRoot, SearchParameters searchParameters)
        {
            // An explicitly empty condition list returns an empty successful result without
            // contacting the server. A null Conditions makes the comparison null == 0, which is
            // false, so that case still sends a request.
            if (searchParameters.SearchCriteria.Conditions?.Count == 0)
            {
                return new SearchResult
                {
                    CanLoadMore = false,
                    Success = true,
                    FoundObjects = new List<FoundObject>(),
                };
            }

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Search,
                Path = absoluteNamePathFromRoot,
                RequestParameters = new RequestParameters
                {
                    Content = searchHelper.CreateSearchQuery(searchParameters),
                    HeadersFirst = true,
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var searchResult = new SearchResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                // Failure sets the error code but falls through; both later blocks require
                // Success, so searchResult is returned with FoundObjects unset.
                if (searchResult.Success == false)
                {
                    searchResult.ErrorCode = CommonErrorCode.Error;
                }

                // A 204 counts as success with nothing found and no further page.
                if (searchResult.Success && result.StatusCode == HttpStatusCode.NoContent)
                {
                    searchResult.CanLoadMore = false;
                    searchResult.FoundObjects = new List<FoundObject>();
                    return searchResult;
                }

                if (searchResult.Success)
                {
                    // Avoid reading the content to string when we are not tracing
                    if (connection.EnableTracing)
                    {
                        // The whole body is read into memory only on this tracing branch; the
                        // branch below lets the parser read from the content directly.
                        var content = await ReadContent(result.Content).ConfigureAwait(false);

                        // The conditional is needed because TraceResponse has an allocation of parameters
                        if (connection.EnableTracing)
                        {
                            TraceResponse(result, content);
                        }

                        searchResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(content).ConfigureAwait(false);
                    }
                    else
                    {
                        searchResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(result.Content).ConfigureAwait(false);
                    }

                    // if more results, root path will be included but with no properties
                    searchResult.CanLoadMore = searchResult.FoundObjects.Any(o => o.Path == DavPath.CreateRootPath() && !o.FoundProperties.Any());
                    // Must come after CanLoadMore: removing the marker first would make the Any
                    // check above always false. Only the root entry with no properties is removed;
                    // a root entry that carries properties stays in the results.
                    searchResult.FoundObjects.RemoveAll(o => o.Path == DavPath.CreateRootPath() && !o.FoundProperties.Any());
                }

                return searchResult;
            }
        }

        /// <summary>
        /// Fetches properties for several paths in one request: the paths go into the request body
        /// and the URL path is empty.
        /// </summary>
        public async Task<PropertyFindResult> BatchPropertyFind(List<DavPath> absoluteNamePathsFromRoot, List<PropertyToFind> properties)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.BatchPropertyFind,
                RequestParameters = new RequestParameters
                {
                    Content = propertyFindHelper.CreateBatchPropertyFindQuery(absoluteNamePathsFromRoot, properties),
                    HeadersFirst = true,
                },
                Path = new DavPath(string.Empty),
            };

            // Depth 0 keeps the server to each listed path itself, without descending into
            // children.
            parameters.RequestParameters.Headers["Depth"] = "0";

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var propertyFindResult = new PropertyFindResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                // Returns before the body is read; 404 maps to NotFound and every other failure to
                // Error.
                if (!result.IsSuccessStatusCode)
                {
                    propertyFindResult.ErrorCode = result.StatusCode == HttpStatusCode.NotFound
                        ? PropertyFindErrorCode.NotFound
                        : PropertyFindErrorCode.Error;
                    return propertyFindResult;
                }

                // A 204 is a successful answer with no properties, reported as an empty list
                // rather than a null one.
                if (result.StatusCode == HttpStatusCode.NoContent)
                {
                    propertyFindResult.FoundObjects = new List<FoundObject>();
                    return propertyFindResult;
                }

                // Avoid reading the content to string when we are not tracing
                if (connection.EnableTracing)
                {
                    // The string is traced and then parsed; ReadFoundObjects has overloads for a
                    // string and for HttpContent, and both branches fill FoundObjects.
                    var content = await ReadContent(result.Content).ConfigureAwait(false);

                    if (connection.EnableTracing)
                    {
                        TraceResponse(result, content);
                    }

                    propertyFindResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(content).ConfigureAwait(false);
                }
                else
                {
                    propertyFindResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(result.Content).ConfigureAwait(false);
                }

                return propertyFindResult;
            }
        }

        /// <summary>
        /// Fetches properties of one path to the given depth; as in Get, a version query at the end
        /// of the path is split off by SetPathAndQuery.
        /// </summary>
        public async Task<PropertyFindResult> PropertyFind(DavPath absoluteNamePathFromRoot, Depth depth, List<PropertyToFind> properties)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.PropertyFind,
                RequestParameters = new RequestParameters
                {
                    Content = propertyFindHelper.CreatePropertyFindQuery(properties),
                    HeadersFirst = true,
                },
            };

            // RequestParameters already exists from the initializer, so SetPathAndQuery only
            // encodes the path and, when needed, sets Query on that existing object.
            SetPathAndQuery(absoluteNamePathFromRoot, parameters);

            // The helper turns the Depth value into the header text; this runs after
            // SetPathAndQuery, which never replaces an existing RequestParameters, so the header
            // is kept.
            parameters.RequestParameters.Headers["Depth"] = propertyFindHelper.CreateDepthValue(depth);

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var propertyFindResult = new PropertyFindResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                // Returns before any body is read; 404 maps to NotFound and every other failure to
                // Error.
                if (!result.IsSuccessStatusCode)
                {
                    propertyFindResult.ErrorCode = result.StatusCode == HttpStatusCode.NotFound
                        ? PropertyFindErrorCode.NotFound
                        : PropertyFindErrorCode.Error;
                    return propertyFindResult;
                }

                // Avoid reading the content to string when we are not tracing
                if (connection.EnableTracing)
                {
                    var content = await ReadContent(result.Content).ConfigureAwait(false);

                    if (connection.EnableTracing)
                    {
                        TraceResponse(result, content);
                    }

                    propertyFindResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(content).ConfigureAwait(false);
                }
                else
                {
                    propertyFindResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(result.Content).ConfigureAwait(false);
                }

                return propertyFindResult;
            }
        }

        /// <summary>
        /// Updates properties on the encoded path with a body built by propertyFindHelper; the
        /// response body is ignored and any failure becomes CommonErrorCode.Error.
        /// </summary>
        public async Task<Result<CommonErrorCode>> PropertyPatch(DavPath absoluteNamePathFromRoot, List<PropertyToUpdate> properties)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.PropertyPatch,
                Path = DavPath.CreateEncodedPath(absoluteNamePathFromRoot),
                RequestParameters = new RequestParameters
                {
                    Content = propertyFindHelper.CreatePropertyPatchQuery(properties),
                },
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CommonErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    result.ErrorCode = CommonErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Runs a named server report at the root path. The query is built as a stream that
        /// includes connection.Nonce, so each report request carries the connection's current nonce
        /// value.
        /// </summary>
        public async Task<RunReportResult> RunReport(DavPath reportName, IDictionary<string, string> parameters)
        {
            var report = new RunReportResult();

            var sendParameters = new SendParameters
            {
                Method = Constants.Methods.RunReport,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = new StreamContent(propertyFindHelper.CreateRunReportQuery(reportName.GetValue(), connection.Nonce, parameters)),
                    ContentType = "text/xml",
                    HeadersFirst = true,
                },
            };

            using (var result = await connection.Send(sendParameters).ConfigureAwait(false))
            {
                // The body is read before the status check, so it is consumed on every response
                // even though only a successful one is parsed below.
                var content = await ReadContent(result.Content).ConfigureAwait(false);

                report.Success = result.IsSuccessStatusCode;
                if (!report.Success)
                {
                    // Only 400 is told apart, as BadRequest; the method returns without tracing or
                    // parsing the body.
                    SetRunReportErrorCodes(report, result.StatusCode);
                    return report;
                }

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                // The parser fills report in place, ErrorCode included; the SqlError check below
                // reads the code it may have set.
                searchHelper.ParseFoundObjects(content, report);

                if (report.ErrorCode == RunReportErrorCode.SqlError)
                {
                    // If we have a SQL Error, expose the content
                    report.Message = content;
                }

                return report;
            }
        }

        /// <summary>
        /// Requests the version tree of a resource with the report method; the Depth header is sent
        /// only when a depth is supplied, otherwise the request carries none.
        /// </summary>
        public async Task<VersionTreeResult> VersionTree(DavPath absolutePath, List<PropertyToFind> properties, Depth? depth)
        {
            var versionResult = new VersionTreeResult();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Report,
                Path = DavPath.CreateEncodedPath(absolutePath),
                RequestParameters = new RequestParameters
                {
                    Content = propertyFindHelper.CreateVersionTreeQuery(properties),
                    HeadersFirst = true,
                },
            };

            if (depth.HasValue)
            {
                parameters.RequestParameters.Headers["Depth"] = propertyFindHelper.CreateDepthValue(depth.Value);
            }

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                versionResult.Success = result.IsSuccessStatusCode;

                if (!versionResult.Success)
                {
                    // Any failure returns at once with CommonErrorCode.Error and FoundObjects
                    // unset.
                    versionResult.ErrorCode = CommonErrorCode.Error;
                    return versionResult;
                }

                // Avoid reading the content to string when we are not tracing
                if (connection.EnableTracing)
                {
                    // Tracing here needs no second check: the branch already ran only with tracing
                    // on.
                    var content = await ReadContent(result.Content).ConfigureAwait(false);
                    TraceResponse(result, content);
                    versionResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(content).ConfigureAwait(false);
                }
                else
                {
                    versionResult.FoundObjects = await propertyFindHelper.ReadFoundObjects(result.Content).ConfigureAwait(false);
                }

                return versionResult;
            }
        }

        /// <summary>
        /// Lists users and groups. Like the other admin calls below, it sends the Admin method to
        /// the root path, with the operation chosen entirely by the XML body.
        /// </summary>
        public async Task<UsersAndGroupsResult> UsersAndGroups()
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateGroupsAndUsersQuery(),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var userAndGroupsResult = new UsersAndGroupsResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                if (!userAndGroupsResult.Success)
                {
                    // Failure returns before the body is read, so nothing is traced for a failed
                    // listing.
                    userAndGroupsResult.ErrorCode = UsersAndGroupsErrorCode.Error;
                    return userAndGroupsResult;
                }

                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                // The administrator helper, not the user-management helper that built the query,
                // parses the answer into userAndGroupsResult in place.
                administratorHelper.ParseUserAndGroupsResponseToResult(content, userAndGroupsResult);

                return userAndGroupsResult;
            }
        }

        /// <summary>
        /// Updates a user; both the original login and the new user data go into the query, and the
        /// response body is ignored.
        /// </summary>
        public async Task<Result<CommonErrorCode>> ModifyUser(string originalLogin, UserInformation user)
        {
            var modifyUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateModifyUserQuery(originalLogin, user),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                modifyUserResult.Success = result.IsSuccessStatusCode;

                if (!modifyUserResult.Success)
                {
                    modifyUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return modifyUserResult;
            }
        }

        /// <summary>
        /// Asks the server to send a TOTP e-mail to the named user; only the status code decides
        /// the result.
        /// </summary>
        public async Task<Result<CommonErrorCode>> SendTOTPemail(string userName)
        {
            var modifyUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateSendTOTPemailQuery(userName),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                modifyUserResult.Success = result.IsSuccessStatusCode;

                if (!modifyUserResult.Success)
                {
                    modifyUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return modifyUserResult;
            }
        }

        /// <summary>
        /// Creates a user below the given parent group; any failure status becomes
        /// CommonErrorCode.Error.
        /// </summary>
        public async Task<Result<CommonErrorCode>> CreateUser(string parentGroup, UserInformation user)
        {
            var modifyUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateCreateUserQuery(parentGroup, user),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                modifyUserResult.Success = result.IsSuccessStatusCode;

                if (!modifyUserResult.Success)
                {
                    modifyUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return modifyUserResult;
            }
        }

        /// <summary>
        /// Creates a user group under a parent group; note the argument order, new group first and
        /// parent second, as the query builder takes them.
        /// </summary>
        public async Task<Result<CommonErrorCode>> CreateUserGroup(string userGroup, string parentUserGroup)
        {
            var createUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateCreateGroupQuery(userGroup, parentUserGroup),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                createUserResult.Success = result.IsSuccessStatusCode;

                if (!createUserResult.Success)
                {
                    createUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return createUserResult;
            }
        }

        /// <summary>
        /// Deletes a user group by name; the body is not read on success or failure.
        /// </summary>
        public async Task<Result<CommonErrorCode>> DeleteUserGroup(string userGroup)
        {
            var deleteUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateDeleteGroupQuery(userGroup),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                deleteUserResult.Success = result.IsSuccessStatusCode;

                if (!deleteUserResult.Success)
                {
                    deleteUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return deleteUserResult;
            }
        }

        /// <summary>
        /// Deletes a user by name with the same status-only handling as the other admin mutations.
        /// </summary>
        public async Task<Result<CommonErrorCode>> DeleteUser(string user)
        {
            var deleteUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateDeleteUserQuery(user),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                deleteUserResult.Success = result.IsSuccessStatusCode;

                if (!deleteUserResult.Success)
                {
                    deleteUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return deleteUserResult;
            }
        }

        /// <summary>
        /// Resets a user through an admin query; success is the status code alone.
        /// </summary>
        public async Task<Result<CommonErrorCode>> ResetUser(string user)
        {
            var resetUserResult = new Result<CommonErrorCode>();

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateResetUserQuery(user),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                resetUserResult.Success = result.IsSuccessStatusCode;

                if (!resetUserResult.Success)
                {
                    resetUserResult.ErrorCode = CommonErrorCode.Error;
                }

                return resetUserResult;
            }
        }

        /// <summary>
        /// Adds and removes group memberships for one user in a single request; both lists go to
        /// the query builder as they are.
        /// </summary>
        public async Task<Result<CommonErrorCode>> ModifyUserGroups(string user, List<string> addedGroups, List<string> removedGroups)
        {
            var modifyUserGroupsResult = new Result<CommonErrorCode>();
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = userManagementHelper.CreateModifyUserGroupsQuery(user, addedGroups, removedGroups),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                modifyUserGroupsResult.Success = result.IsSuccessStatusCode;
                if (!modifyUserGroupsResult.Success)
                {
                    modifyUserGroupsResult.ErrorCode = CommonErrorCode.Error;
                }

                return modifyUserGroupsResult;
            }
        }

        /// <summary>
        /// Lists the current user's subscriptions with the list-notifications method at the root
        /// path.
        /// </summary>
        public async Task<SubscriptionsResult> ListSubscriptions()
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.ListNotifications,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters(),
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var subscriptionsResult = new SubscriptionsResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                // Read before the status check, so failed responses are traced too; the body is
                // parsed only when the call succeeded.
                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                if (!result.IsSuccessStatusCode)
                {
                    subscriptionsResult.ErrorCode = SubscriptionsErrorCode.Error;
                    return subscriptionsResult;
                }

                // Parsing goes through the property-find helper, which turns the XML body into the
                // subscription list.
                subscriptionsResult.Subscriptions = await propertyFindHelper.GetSubscriptions(content).ConfigureAwait(false);

                return subscriptionsResult;
            }
        }

        /// <summary>
        /// Combines the source resource into the destination: the source is the request URL and the
        /// destination travels encoded in the Destination header.
        /// </summary>
        public async Task<Result<CommonErrorCode>> Combine(DavPath sourceAbsolutePath, DavPath destinationAbsolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Combine,
                Path = DavPath.CreateEncodedPath(sourceAbsolutePath),
                RequestParameters = new RequestParameters(),
            };

            parameters.RequestParameters.Headers["Destination"] = DavPath.CreateEncodedPath(destinationAbsolutePath).GetValue();

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var combineResult = new Result<CommonErrorCode>
                {
                    Success = result.IsSuccessStatusCode,
                };

                if (!combineResult.Success)
                {
                    combineResult.ErrorCode = CommonErrorCode.Error;

                    // The body is read only on failure and only for tracing; a successful response
                    // body is never read.
                    if (connection.EnableTracing)
                    {
                        var content = await ReadContent(result.Content).ConfigureAwait(false);
                        TraceResponse(result, content);
                    }
                }

                return combineResult;
            }
        }

        /// <summary>
        /// Lists shares at the root path; failures are mapped by SetSharesStatusCode and the body
        /// is parsed only on success.
        /// </summary>
        public async Task<ListSharesResult> ListShares()
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.ListShares,
                Path = DavPath.CreateRootPath(),
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var listResult = new ListSharesResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                if (!listResult.Success)
                {
                    SetSharesStatusCode(listResult, result.StatusCode);
                }
                else
                {
                    var content = await ReadContent(result.Content).ConfigureAwait(false);

                    if (connection.EnableTracing)
                    {
                        TraceResponse(result, content);
                    }

                    // The shares helper fills listResult in place from the body text.
                    sharesHelper.ParseSharesListToResult(content, listResult);
                }

                return listResult;
            }
        }

        /// <summary>
        /// Deletes a share. The share path is wrapped as given, without encoding, and the body is
        /// built with the same query builder SetShare uses; the method sent decides the action.
        /// </summary>
        public async Task<Result<SharesErrorCode>> DeleteShare(Share share)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.DeleteShare,
                Path = new DavPath(share.Path),
                RequestParameters = new RequestParameters
                {
                    Content = sharesHelper.CreateUpdateShareQuery(share),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                // A ListSharesResult serves as the returned Result<SharesErrorCode>;
                // SetSharesStatusCode accepts it because it derives from that type.
                var deleteShareResult = new ListSharesResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                if (!deleteShareResult.Success)
                {
                    SetSharesStatusCode(deleteShareResult, result.StatusCode);
                }

                return deleteShareResult;
            }
        }

        /// <summary>
        /// Creates or updates a share and, on success, returns the share as the server sent it
        /// back.
        /// </summary>
        public async Task<SetShareResult> SetShare(Share share)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.SetShare,
                Path = new DavPath(share.Path),
                RequestParameters = new RequestParameters
                {
                    Content = sharesHelper.CreateUpdateShareQuery(share),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var shareResult = new SetShareResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                if (!shareResult.Success)
                {
                    SetSharesStatusCode(shareResult, result.StatusCode);
                }
                else
                {
                    var content = await ReadContent(result.Content).ConfigureAwait(false);

                    if (connection.EnableTracing)
                    {
                        TraceResponse(result, content);
                    }

                    // The share object comes from the response body, so values the server fills in
                    // are taken from its answer, not from the argument.
                    shareResult.Share = sharesHelper.GetShare(content);
                }

                return shareResult;
            }
        }

        /// <summary>
        /// Reads group permissions for a path through an admin query sent to the root path.
        /// </summary>
        public async Task<GetPermissionsResult> GetPermissions(DavPath path)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = administratorHelper.CreateGetPermissionsQuery(new UriBuilder { Path = path.GetValue() }.Uri.AbsolutePath),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var permissionsResult = new GetPermissionsResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                // Read and traced before the status check; parsing into permissionsResult happens
                // only for a successful response.
                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                if (permissionsResult.Success)
                {
                    administratorHelper.ParsePermissionsToResult(content, permissionsResult);
                }

                return permissionsResult;
            }
        }

        /// <summary>
        /// Sets group permissions for a path, with the path normalised through UriBuilder exactly
        /// as in GetPermissions.
        /// </summary>
        public async Task<Result<PermissionsErrorCode>> SetPermissions(DavPath path, List<GroupPermission> permissions)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = administratorHelper.CreateSetPermissionsQuery(new UriBuilder { Path = path.GetValue() }.Uri.AbsolutePath, permissions),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var permissionsResult = new Result<PermissionsErrorCode>
                {
                    Success = result.IsSuccessStatusCode,
                };

                // Only the status decides the result; the body read here is used for tracing.
                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                return permissionsResult;
            }
        }

        /// <summary>
        /// Reads license information through an admin query; the body is traced whether or not the
        /// call succeeded and parsed only on success.
        /// </summary>
        public async Task<GetLicenseResult> GetLicense()
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = licenseHelper.CreateGetLicenseRequest(),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var licenseResult = new GetLicenseResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                if (licenseResult.Success)
                {
                    // Parsing fills licenseResult in place from the body text.
                    licenseHelper.ParseGetLicenseResponse(content, licenseResult);
                }
                else
                {
                    licenseResult.ErrorCode = GetLicenseErrorCode.Error;
                }

                return licenseResult;
            }
        }

        /// <summary>
        /// Sends a license to the server and parses its reply into SetLicenseResult; a failure
        /// status sets SetLicenseErrorCode.Error instead.
        /// </summary>
        public async Task<SetLicenseResult> SetLicense(License license)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Admin,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = licenseHelper.CreateSetLicenseRequest(license),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var licenseResult = new SetLicenseResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                if (licenseResult.Success)
                {
                    licenseHelper.ParseSetLicenseResponse(content, licenseResult);
                }
                else
                {
                    licenseResult.ErrorCode = SetLicenseErrorCode.Error;
                }

                return licenseResult;
            }
        }

        /// <summary>
        /// Reads the mail server settings with the SMTP get method at the root path; no request
        /// body is sent.
        /// </summary>
        public async Task<GetEmailConfigurationResult> GetEmailConfiguration()
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.SmtpAdminGet,
                Path = DavPath.CreateRootPath(),
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var emailConfigurationResult = new GetEmailConfigurationResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                if (emailConfigurationResult.Success)
                {
                    // The email helper fills the result from the body only on success; on failure
                    // ErrorCode is set instead.
                    emailConfigurationHelper.ParseGetEmailConfigurationResponse(content, emailConfigurationResult);
                }
                else
                {
                    emailConfigurationResult.ErrorCode = GetEmailConfigurationErrorCode.Error;
                }

                return emailConfigurationResult;
            }
        }

        /// <summary>
        /// Stores mail server settings; only the status is used, the response body is never read
        /// and no error code is set.
        /// </summary>
        public async Task<Result<SetEmailConfigurationErrorCode>> SetEmailConfiguration(EmailConfiguration configuration)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.SmtpAdminSet,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = emailConfigurationHelper.CreateEmailConfigurationRequest(configuration),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var emailConfigurationResult = new Result<SetEmailConfigurationErrorCode>
                {
                    Success = result.IsSuccessStatusCode,
                };

                return emailConfigurationResult;
            }
        }

        /// <summary>
        /// Sends a settings set with the test method and parses the server's test outcome from the
        /// body on success.
        /// </summary>
        public async Task<TestEmailConfigurationResult> TestEmailConfiguration(EmailConfiguration configuration)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.SmtpAdminTest,
                Path = DavPath.CreateRootPath(),
                RequestParameters = new RequestParameters
                {
                    Content = emailConfigurationHelper.CreateEmailConfigurationRequest(configuration),
                },
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var emailConfigurationResult = new TestEmailConfigurationResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                var content = await ReadContent(result.Content).ConfigureAwait(false);

                if (connection.EnableTracing)
                {
                    TraceResponse(result, content);
                }

                if (emailConfigurationResult.Success)
                {
                    // The test outcome is read from the body, so a successful HTTP status alone
                    // does not make the e-mail test pass; the parsed result carries that.
                    emailConfigurationHelper.ParseTestEmailConfigurationResponse(content, emailConfigurationResult);
                }
                else
                {
                    emailConfigurationResult.ErrorCode = TestEmailConfigurationErrorCode.Error;
                }

                return emailConfigurationResult;
            }
        }

        /// <summary>
        /// Shared by ListShares, DeleteShare and SetShare: 404 maps to NotFound, 405 to
        /// MethodNotAllowed and anything else to Error.
        /// </summary>
        private void SetSharesStatusCode(Result<SharesErrorCode> sharesResult, HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.NotFound:
                    sharesResult.ErrorCode = SharesErrorCode.NotFound;
                    break;
                case HttpStatusCode.MethodNotAllowed:
                    sharesResult.ErrorCode = SharesErrorCode.MethodNotAllowed;
                    break;
                default:
                    sharesResult.ErrorCode = SharesErrorCode.Error;
                    break;
            }
        }

        /// <summary>
        /// Shared by CheckOut and UndoCheckOut: 404 maps to NotFound, 412 to RepeatedActionAttempt
        /// and anything else, 403 included, to Error.
        /// </summary>
        private void SetCheckoutErrorCodes(Result<CheckOutErrorCode> checkoutResult, HttpStatusCode statusCode)
        {
            switch (statusCode)
            {
                case HttpStatusCode.NotFound:
                    checkoutResult.ErrorCode = CheckOutErrorCode.NotFound;
                    break;
                case HttpStatusCode.PreconditionFailed:
                    checkoutResult.ErrorCode = CheckOutErrorCode.RepeatedActionAttempt;
                    break;
                default:
                    checkoutResult.ErrorCode = CheckOutErrorCode.Error;
                    break;
            }
        }

        /// <summary>
        /// Only 400 is told apart, as BadRequest; every other failure status becomes Error.
        /// </summary>
        private void SetRunReportErrorCodes(RunReportResult runReportResult, HttpStatusCode statusCode)
        {
            if (statusCode == HttpStatusCode.BadRequest)
            {
                runReportResult.ErrorCode = RunReportErrorCode.BadRequest;
                return;
            }

            runReportResult.ErrorCode = RunReportErrorCode.Error;
        }

        /// <summary>
        /// Checks that a resource exists without fetching its body. The path is sent as given,
        /// without CreateEncodedPath; 401 and 404 get their own codes and all other failures become
        /// Error.
        /// </summary>
        public async Task<Result<HeadErrorCode>> Head(DavPath absolutePath)
        {
            var headResult = new Result<HeadErrorCode>();

            var parameters = new SendParameters
            {
                Method = HttpMethod.Head,
                Path = absolutePath,
            };

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                headResult.Success = response.IsSuccessStatusCode;

                if (!response.IsSuccessStatusCode)
                {
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.Unauthorized:
                            headResult.ErrorCode = HeadErrorCode.Unauthorized;
                            break;
                        case HttpStatusCode.NotFound:
                            headResult.ErrorCode = HeadErrorCode.NotFound;
                            break;
                        default:
                            headResult.ErrorCode = HeadErrorCode.Error;
                            break;
                    }
                }

                return headResult;
            }
        }

        /// <summary>
        /// Deletes the resource at the encoded path; on failure the server's body is kept as a
        /// decoded message for the caller.
        /// </summary>
        public async Task<DeleteResult> Delete(DavPath absolutePath)
        {
            var deleteResult = new DeleteResult();

            var parameters = new SendParameters
            {
                Method = HttpMethod.Delete,
                Path = DavPath.CreateEncodedPath(absolutePath),
            };

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                deleteResult.Success = result.IsSuccessStatusCode;

                if (!result.IsSuccessStatusCode)
                {
                    // Read only on failure, where the text is both traced and kept as the message.
                    var content = await ReadContent(result.Content).ConfigureAwait(false);
                    if (connection.EnableTracing)
                    {
                        TraceResponse(result, content);
                    }

                    deleteResult.ErrorCode = result.StatusCode == HttpStatusCode.NotFound ? DeleteErrorCode.NotFound : DeleteErrorCode.Error;
                    // The raw body text is passed through EncodingHelper.DecodeString before it is
                    // exposed.
                    deleteResult.Message = EncodingHelper.DecodeString(content);
                }

                return deleteResult;
            }
        }

        /// <summary>
        /// Copies a resource; a deep copy is delegated to DeepCopy, otherwise the copy method is
        /// sent with the source in the URL and the destination in a header.
        /// </summary>
        public async Task<Result<CommonErrorCode>> Copy(DavPath sourceAbsolutePath, DavPath destinationAbsolutePath, bool deep)
        {
            if (deep)
            {
                return await DeepCopy(sourceAbsolutePath, destinationAbsolutePath).ConfigureAwait(false);
            }

            var parameters = new SendParameters
            {
                Method = Constants.Methods.Copy,
                Path = DavPath.CreateEncodedPath(sourceAbsolutePath),
                RequestParameters = new RequestParameters(),
            };

            parameters.RequestParameters.Headers["Destination"] = DavPath.CreateEncodedPath(destinationAbsolutePath).GetValue();
            // F asks the server not to replace an existing destination, so copying onto a path
            // that already exists comes back as a failure mapped to CommonErrorCode.Error.
            parameters.RequestParameters.Headers["Overwrite"] = "F";

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CommonErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    result.ErrorCode = CommonErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Performs the deep copy as a version-control request on the destination path, with a body
        /// naming the encoded source path as the version to use, instead of sending a copy request.
        /// </summary>
        private async Task<Result<CommonErrorCode>> DeepCopy(DavPath sourceAbsolutePath, DavPath destinationAbsolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.VersionControl,
                Path = DavPath.CreateEncodedPath(destinationAbsolutePath),
                RequestParameters = new RequestParameters(),
            };

            var requestBody = new StringBuilder();
            // The XML is written into the StringBuilder without a declaration: a version-control
            // element in the DAV: namespace wrapping version and href, with the encoded source
            // path as the href text.
            using (var writer = XmlWriter.Create(requestBody, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Document, OmitXmlDeclaration = true, Encoding = Encoding.UTF8 }))
            {
                writer.WriteStartElement("version-control", "DAV:");
                writer.WriteStartElement("version");
                writer.WriteStartElement("href");
                writer.WriteString(DavPath.CreateEncodedPath(sourceAbsolutePath).ToString());
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }

            // Runs only after the writer's using block ends, because disposing the writer flushes
            // buffered output; reading the builder earlier could give incomplete XML.
            parameters.RequestParameters.Content = requestBody.ToString();

            using (var response = await connection.Send(parameters).ConfigureAwait(false))
            {
                var result = new Result<CommonErrorCode>
                {
                    Success = response.IsSuccessStatusCode,
                };

                if (!result.Success)
                {
                    result.ErrorCode = CommonErrorCode.Error;
                }

                return result;
            }
        }

        /// <summary>
        /// Moves a resource, refusing to overwrite an existing destination as Copy does, and
        /// returns the server's body text as ErrorMessage on failure.
        /// </summary>
        public async Task<MoveResult> Move(DavPath sourceAbsolutePath, DavPath destinationAbsolutePath)
        {
            var parameters = new SendParameters
            {
                Method = Constants.Methods.Move,
                Path = DavPath.CreateEncodedPath(sourceAbsolutePath),
                RequestParameters = new RequestParameters(),
            };

            parameters.RequestParameters.Headers["Destination"] = DavPath.CreateEncodedPath(destinationAbsolutePath).GetValue();
            parameters.RequestParameters.Headers["Overwrite"] = "F";

            using (var result = await connection.Send(parameters).ConfigureAwait(false))
            {
                var moveResult = new MoveResult
                {
                    Success = result.IsSuccessStatusCode,
                };

                if (!moveResult.Success)
                {
                    // The body is read only on failure; it becomes ErrorMessage verbatim and is
                    // traced when tracing is on.
                    var content = await ReadContent(result.Content).ConfigureAwait(false);
                    moveResult.ErrorCode = CommonErrorCode.Error;
                    moveResult.ErrorMessage = content;

                    if (connection.EnableTracing)
                    {
                        TraceResponse(result, content);
                    }
                }

                return moveResult;
            }
        }

        /// <summary>
        /// Splits a version query from a file path and stores the encoded path on parameters. For
        /// /docs/a.txt?version=3 the marker is at index 11, so Query becomes version=3 and the path
        /// /docs/a.txt; a path ending in a slash or without the marker is encoded unchanged with no
        /// query.
        /// </summary>
        private void SetPathAndQuery(DavPath absolutePath, SendParameters parameters)
        {
            var cleanedAbsolutePath = absolutePath.Clone();
            var query = string.Empty;

            // Paths ending in a slash are collections, so no split is attempted even if the text
            // contains the marker.
            if (!absolutePath.EndsWith("/"))
            {
                // The last occurrence wins: in /a?version=1/b?version=2 only version=2 becomes the
                // query and the rest stays in the path.
                var versionIndex = absolutePath.LastIndexOf("?version=", StringComparison.InvariantCulture);
                if (versionIndex > -1)
                {
                    // The +1 drops the question mark, so Query holds just name=value text.
                    query = absolutePath.Substring(versionIndex + 1);
                    cleanedAbsolutePath = new DavPath(absolutePath.Substring(0, versionIndex));
                }
            }

            parameters.Path = DavPath.CreateEncodedPath(cleanedAbsolutePath);
            if (!string.IsNullOrEmpty(query))
            {
                // Get builds its parameters without RequestParameters, so one is created only when
                // there is a query to carry; callers that already set one keep it and its headers.
                if (parameters.RequestParameters == null)
                {
                    parameters.RequestParameters = new RequestParameters();
                }

                parameters.RequestParameters.Query = query;
            }
        }

        /// <summary>
        /// Logs a response body through the connection's Serilog logger: successful responses at
        /// Information level and failures at Error level, with the body as the structured Content
        /// property.
        /// </summary>
        private void TraceResponse(HttpResponseMessage response, string content)
        {
            if (response.IsSuccessStatusCode)
            {
                connection.Logger.Information("[WebDav] Response Content\n{Content}", content);
            }
            else
            {
                connection.Logger.Error("[WebDav] Response Content\n{Content}", content);
            }
        }

        /// <summary>
        /// Reads the whole body into memory and decodes it as UTF-8 regardless of the charset the
        /// response declares; as with any StreamReader built this way, a byte order mark at the
        /// start overrides that choice.
        /// </summary>
        private async Task<string> ReadContent(HttpContent httpContent)
        {
            using (var responseStream = await httpContent.ReadAsStreamAsync().ConfigureAwait(false))
            using (var reader = new StreamReader(responseStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
