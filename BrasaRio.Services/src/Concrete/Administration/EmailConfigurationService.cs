/*
 * Loads, saves and tests an email (SMTP) configuration held on a WebDAV server, converting between
 * the service model and the WebDAV client model. Load fetches the remote configuration and copies
 * it into a new service model. Save and Test both fetch the current remote configuration first,
 * overwrite its fields with the caller's values through Map, and then send it back either to be
 * stored or to be tested. WebDAV failures become ServiceException, or ValidationException for a
 * failed test operation, and are rethrown unchanged; any other exception goes to the base class
 * HandleException.
 */
namespace BrasaRio.Services.Concrete.Administration
{
    using System;
    using System.Threading.Tasks;
    using Abstracts;
    using Abstracts.Administration;
    using Concrete.Internal;
    using BrasaRio.WebDavClient.Models.Administration.Email;
    using Exceptions;
    using Localizations.Properties.Services;
    using Models.Administration.Email;
    using Serilog;
    using EmailConfiguration = BrasaRio.Services.Models.Administration.Email.EmailConfiguration;
    using WebDavEmailConfiguration = BrasaRio.WebDavClient.Models.Administration.Email.EmailConfiguration;

    public class EmailConfigurationService : BaseService, IEmailConfigurationService
    {
        /// <summary>
        /// Formatted with the calling method's name, e.g. nameof(Load) gives
        /// "EmailConfigurationService.Load", which serves as the scope for tracing and error
        /// handling.
        /// </summary>
        private const string ScopePrefix = "EmailConfigurationService.{0}";

        /// <summary>
        /// Supplies the WebDAV client used by every public method.
        /// </summary>
        private readonly WebDavHelper webDavHelper;

        public EmailConfigurationService(
            WebDavHelper webDavHelper,
            IContext context,
            ILogger logger) : base(context, logger)
        {
            this.webDavHelper = webDavHelper;
        }
        public async Task<EmailConfiguration> Load()
        {
            var scope = string.Format(ScopePrefix, nameof(Load));
            try
            {
                // The stopwatch is null when tracing is off; TraceServiceCallEnd is only reached
                // under the same check.
                var stopwatch = IsTracingEnabled ? TraceServiceCallStart(scope) : null;

                var webDavResult = await this.webDavHelper.Client.GetEmailConfiguration();

                EmailConfiguration configuration = null;
                if (webDavResult.Success)
                {
                    var webDavConfiguration = webDavResult.Configuration;
                    // EnableAuthentification is derived rather than stored: a null or empty
                    // Username gives false, any other value gives true. Encryption is cast by
                    // numeric value between two separate enums, so their member values must line
                    // up.
                    configuration = new EmailConfiguration()
                    {
                        SmtpServer = webDavConfiguration.SmtpServer,
                        EmailAddress = webDavConfiguration.EmailAddress,
                        EnableAuthentification = string.IsNullOrEmpty(webDavConfiguration.Username) ? false : true,
                        ShowAllRecipients = webDavConfiguration.ShowAllRecipientsOfEmailAsCc,
                        Name = webDavConfiguration.Name,
                        Username = webDavConfiguration.Username,
                        Password = webDavConfiguration.Password,
                        Port = webDavConfiguration.Port,
                        EnableEmailNotifications = webDavConfiguration.EnableEmailNotifications,
                        Encryption = (Models.Administration.Email.EncryptionType)webDavConfiguration.Encryption,
                        TestEmailAddress = webDavConfiguration.TestEmailAddress
                    };
                }
                else
                {
                    // This always throws, so a failed fetch never returns null here; the
                    // ServiceException passes through the first catch unchanged.
                    this.ProcessGetEmailConfigurationError(webDavResult.ErrorCode);
                }

                // Skipped whenever an exception is thrown above, so failed calls leave no end
                // trace.
                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }

                return configuration;
            }
            catch (ServiceException)
            {
                // Domain errors are rethrown as they are so the general handler below does not
                // process them a second time.
                throw;
            }
            catch (Exception ex)
            {
                // The null return is only reached if HandleException returns without throwing.
                this.HandleException(scope, ex);
                return null;
            }
        }

        /// <summary>
        /// Only ParserError maps to WrongXmlContent; any other code, including null, gives
        /// GeneralWebDavError. Every path throws.
        /// </summary>
        private void ProcessGetEmailConfigurationError(GetEmailConfigurationErrorCode? errorCode)
        {
            if (errorCode == GetEmailConfigurationErrorCode.ParserError)
            {
                throw new ServiceException(ServicesTerms.EmailConfiguration_Message_ErrorOnParsingEmailConfiguration, ServiceExceptionKind.WrongXmlContent);
            }
            else 
            {
                throw new ServiceException(ServicesTerms.EmailConfiguration_Message_ErrorOnGettingEmailConfiguration, ServiceExceptionKind.GeneralWebDavError);
            }
        }

        public async Task Save(EmailConfiguration configuration)
        {
            var scope = string.Format(ScopePrefix, nameof(Save));
            try
            {
                var stopwatch = IsTracingEnabled ? TraceServiceCallStart(scope) : null;

                // Fetching first means any WebDAV field that Map does not assign keeps the
                // server's current value when the object is written back.
                var result = await this.webDavHelper.Client.GetEmailConfiguration();

                if (result.Success)
                {
                    var webDavConfiguration = result.Configuration;
                    // Map changes the fetched object in place, and that same instance is then sent
                    // to SetEmailConfiguration.
                    this.Map(configuration, webDavConfiguration);

                    var setResult = await this.webDavHelper.Client.SetEmailConfiguration(webDavConfiguration);
                    if (!setResult.Success)
                    {
                        // Throws, so tracing is skipped for a failed save.
                        this.ProcessSetEmailConfigurationError();
                    }
                }
                else
                {
                    this.ProcessGetEmailConfigurationError(result.ErrorCode);
                }

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.HandleException(scope, ex);
            }
        }

        /// <summary>
        /// Copies the caller's values onto the WebDAV object. Fields not assigned here are left as
        /// they were, and Encryption is cast by numeric value.
        /// </summary>
        private void Map(EmailConfiguration configuration, WebDavEmailConfiguration webDavConfiguration)
        {
            webDavConfiguration.Encryption = (WebDavClient.Models.Administration.Email.EncryptionType)configuration.Encryption;
            webDavConfiguration.EmailAddress = configuration.EmailAddress;
            webDavConfiguration.EnableEmailNotifications = configuration.EnableEmailNotifications;
            webDavConfiguration.Port = configuration.Port;
            webDavConfiguration.ShowAllRecipientsOfEmailAsCc = configuration.ShowAllRecipients;
            webDavConfiguration.Name = configuration.Name;
            webDavConfiguration.SmtpServer = configuration.SmtpServer;
            webDavConfiguration.TestEmailAddress = configuration.TestEmailAddress;

            // Credentials are cleared to empty strings when authentication is off. Load then reads
            // the empty Username back as EnableAuthentification = false, so the flag survives a
            // save and load cycle.
            if (configuration.EnableAuthentification)
            {
                webDavConfiguration.Username = configuration.Username;
                webDavConfiguration.Password = configuration.Password;
            }
            else 
            {
                webDavConfiguration.Username = string.Empty;
                webDavConfiguration.Password = string.Empty;
            }
        }

        /// <summary>
        /// The set result carries no error detail, so every failed save becomes the same general
        /// WebDAV error.
        /// </summary>
        private void ProcessSetEmailConfigurationError()
        {
            throw new ServiceException(ServicesTerms.EmailConfiguration_Message_ErrorOnSetEmailConfiguration, ServiceExceptionKind.GeneralWebDavError);
        }

        public async Task Test(EmailConfiguration configuration)
        {
            var scope = string.Format(ScopePrefix, nameof(Test));
            try
            {
                var stopwatch = IsTracingEnabled ? TraceServiceCallStart(scope) : null;

                // Uses the same fetch-then-Map steps as Save, but the merged configuration goes
                // only to TestEmailConfiguration, not to SetEmailConfiguration.
                var result = await this.webDavHelper.Client.GetEmailConfiguration();

                if (result.Success)
                {
                    var webDavConfiguration = result.Configuration;
                    this.Map(configuration, webDavConfiguration);

                    var testResult = await this.webDavHelper.Client.TestEmailConfiguration(webDavConfiguration);
                    if (!testResult.Success)
                    {
                        // ParserError maps to WrongXmlContent. OperationError becomes a
                        // ValidationException carrying the server's own message. Any other code
                        // gives GeneralWebDavError.
                        if (testResult.ErrorCode == TestEmailConfigurationErrorCode.ParserError)
                        {
                            throw new ServiceException(ServicesTerms.EmailConfiguration_Message_ErrorOnParsingTestEmailResult, ServiceExceptionKind.WrongXmlContent);
                        }
                        else if (testResult.ErrorCode == TestEmailConfigurationErrorCode.OperationError)
                        {
                            throw new Exceptions.ValidationException(testResult.Message);
                        }
                        else
                        {
                            throw new ServiceException(ServicesTerms.EmailConfiguration_Message_ErrorOnTestEmail, ServiceExceptionKind.GeneralWebDavError);
                        }
                    }
                }
                else
                {
                    this.ProcessGetEmailConfigurationError(result.ErrorCode);
                }

                if (this.IsTracingEnabled)
                {
                    this.TraceServiceCallEnd(stopwatch, scope);
                }
            }
            catch (BrasaRio.Services.Exceptions.ValidationException)
            {
                throw;
            }
            catch (ServiceException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.HandleException(scope, ex);
            }
        }
    }
}
