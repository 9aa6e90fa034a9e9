/*
 * Reads the product licence from the server through the WebDAV client and writes one back. Load
 * copies the server licence into a Licence model, and Save builds a new server licence from a
 * Licence model and sends it. Both methods follow the same steps: build a scope from the method
 * name, start tracing if it is enabled, call the client, and turn an unsuccessful result into an
 * exception. ServiceException and ValidationException go to the caller unchanged, and any other
 * exception goes to HandleException from BaseService. The only shared state is the injected
 * helper, and Load and Save can be called in either order.
 */
namespace BrasaRio.Services.Concrete.Administration
{
    using System;
    using System.Threading.Tasks;
    using Abstracts;
    using Abstracts.Administration;
    using BrasaRio.Services.Concrete.Internal;
    using BrasaRio.WebDavClient.Models.Administration.License;
    using Exceptions;
    using Localizations.Properties.Services;
    using Models;
    using Serilog;

    /// <summary>
    /// Administration service for loading and saving the product licence over WebDAV.
    /// </summary>
    public class LicenceService : BaseService, ILicenceService
    {
        /// <summary>
        /// Gives scopes such as "LicenceService.Load" for tracing and error handling.
        /// </summary>
        private const string ScopePrefix = "LicenceService.{0}";

        /// <summary>
        /// Assigned once in the constructor and never reassigned, so both methods use the same
        /// client.
        /// </summary>
        private readonly WebDavHelper webDavHelper;

        public LicenceService(
            WebDavHelper webDavHelper,
            IContext context,
            ILogger logger) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
        }

        public async Task<Licence> Load()
        {
            var scope = string.Format(ScopePrefix, nameof(Load));
            try
            {
                var stopwatch = IsTracingEnabled ? TraceServiceCallStart(scope) : null;

                // Unlike the e-mail service, this method's errors are plain literal messages, not
                // ServicesTerms entries.
                var webDavResult = await this.webDavHelper.Client.GetLicense();

                // On a normal return this is never null, because the failure branch below always
                // throws.
                Licence licence = null;
                if (webDavResult.Success)
                {
                    // Every field is copied one to one, with no defaults applied. Whatever the
                    // server returns, including nulls, is passed through as is.
                    var webDavLicence = webDavResult.License;
                    // If the server reports success but License is null, reading its fields throws
                    // a NullReferenceException, which the generic catch hands to HandleException.
                    licence = new Licence()
                    {
                        Application = webDavLicence.Application,
                        BrasaRioSerialNumber = webDavLicence.BrasaRioSerialNumber,
                        ComputerSerialNumber = webDavLicence.ComputerSerialNumber,
                        Ports = webDavLicence.Ports,
                        FullUsersNamed = webDavLicence.FullUsersNamed,
                        FullUsersFloating = webDavLicence.FullUsersFloating,
                        MaximumDocuments = webDavLicence.MaximumDocuments,
                        DiskSpace = webDavLicence.DiskSpace,
                        Others = webDavLicence.Others,
                        ExpiryDate = webDavLicence.ExpiryDate,
                        Key = webDavLicence.Key,
                        Version = webDavLicence.Version
                    };
                }
                else
                {
                    // Only ParserError gets its own message and kind, and every other code falls
                    // through to the general WebDAV error.
                    if (webDavResult.ErrorCode == GetLicenseErrorCode.ParserError)
                    {
                        throw new ServiceException("Error on parsing license", ServiceExceptionKind.WrongXmlContent);
                    }
                    else
                    {
                        throw new ServiceException("Error on getting license", ServiceExceptionKind.GeneralWebDavError);
                    }
                }

                // Tracing ends only when nothing above threw, so a failed call has a start trace
                // but no end trace.
                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }

                return licence;
            }
            catch (ServiceException)
            {
                // ServiceExceptions thrown above are rethrown here, so the generic catch below
                // never handles them a second time.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a failure inside the client call, are passed on with
                // this method's scope.
                this.HandleException(scope, ex);
                // This is reached only when HandleException does not throw. The caller then
                // receives null.
                return null;
            }
        }

        public async Task Save(Licence licence)
        {
            var scope = string.Format(ScopePrefix, nameof(Save));
            try
            {
                var stopwatch = IsTracingEnabled ? TraceServiceCallStart(scope) : null;

                // A fresh server object is built from the model without reading the current
                // licence first, so every field sent comes from the caller's licence. A null
                // licence fails here and is handed to HandleException.
                var webDavLicence = new BrasaRio.WebDavClient.Models.Administration.License.License()
                {
                    Application = licence.Application,
                    Others = licence.Others,
                    BrasaRioSerialNumber = licence.BrasaRioSerialNumber,
                    ComputerSerialNumber = licence.ComputerSerialNumber,
                    MaximumDocuments = licence.MaximumDocuments,
                    Ports = licence.Ports,
                    FullUsersNamed = licence.FullUsersNamed,
                    DiskSpace = licence.DiskSpace,
                    Key = licence.Key,
                    FullUsersFloating = licence.FullUsersFloating,
                    ExpiryDate = licence.ExpiryDate,
                    Version = licence.Version
                };

                var result = await this.webDavHelper.Client.SetLicense(webDavLicence);
                // No read happens before this call, so the set result is the only server response
                // checked here.
                if (!result.Success)
                {
                    if (result.ErrorCode == SetLicenseErrorCode.ParserError)
                    {
                        throw new ServiceException(ServicesTerms.Licence_Message_ErrorOnParsingSetLicenseResult, ServiceExceptionKind.WrongXmlContent);
                    }
                    else if (result.ErrorCode == SetLicenseErrorCode.OperationError)
                    {
                        // OperationError is raised as a ValidationException carrying the server's
                        // message, so the caller can show that text.
                        throw new BrasaRio.Services.Exceptions.ValidationException(result.Message);
                    }
                    else
                    {
                        // Any code other than ParserError or OperationError is reported as a
                        // general WebDAV error with a localized message.
                        throw new ServiceException(ServicesTerms.Licence_Message_ErrorOnSetLicense, ServiceExceptionKind.GeneralWebDavError);
                    }
                }

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (BrasaRio.Services.Exceptions.ValidationException)
            {
                // Caught before the generic handler, so the server's validation message reaches
                // the caller as it is rather than going to HandleException.
                throw;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // A null licence or an exception from SetLicense ends up here. Save then completes
                // normally unless HandleException throws.
                this.HandleException(scope, ex);
            }
        }
    }
}
