/*
 * Turns connection options into a ready Client. Create checks that the options are digest options
 * and builds the root URI and a DigestConnection from them. It then hands that connection,
 * together with the helpers injected here, to a new Client.
 */
using System;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Concrete.Internal;
using BrasaRio.WebDavClient.Models;
using Serilog;

namespace BrasaRio.WebDavClient.Concrete
{
    /// <summary>
    /// Builds a Client over a DigestConnection to http(s)://Host:Port/. The helpers are shared by
    /// every client it makes.
    /// </summary>
    public class ClientFactory : IClientFactory
    {
        /// <summary>
        /// These helpers are the same instances in every Client that Create returns; only the
        /// connection is new for each call.
        /// </summary>
        private readonly ILogger logger;
        private readonly LicenseHelper licenseHelper;
        private readonly EmailConfigurationHelper emailConfigurationHelper;
        private readonly CryptographyHelper cryptographyHelper;
        private readonly SharesHelper sharesHelper;
        private readonly AdministratorHelper administratorHelper;
        private readonly UserManagementHelper userManagementHelper;
        private readonly PropertyFindHelper propertyFindHelper;
        private readonly SearchHelper searchHelper;

        public ClientFactory(ILogger logger, LicenseHelper licenseHelper, EmailConfigurationHelper emailConfigurationHelper, CryptographyHelper cryptographyHelper, SharesHelper sharesHelper, AdministratorHelper administratorHelper, UserManagementHelper userManagementHelper, PropertyFindHelper propertyFindHelper, SearchHelper searchHelper)
        {
            this.logger = logger;
            this.licenseHelper = licenseHelper;
            this.emailConfigurationHelper = emailConfigurationHelper;
            this.cryptographyHelper = cryptographyHelper;
            this.sharesHelper = sharesHelper;
            this.administratorHelper = administratorHelper;
            this.userManagementHelper = userManagementHelper;
            this.propertyFindHelper = propertyFindHelper;
            this.searchHelper = searchHelper;
        }

        /// <summary>
        /// Only DigestConnectionOptions carry the credentials, so other options are refused.
        /// </summary>
        public IClient Create(IConnectionOptions options)
        {
            // Null options also fail this test and throw, with an empty type name in the message.
            if (!(options is DigestConnectionOptions digestOptions))
            {
                throw new NotSupportedException("Connection options of type " + options?.GetType().Name + " are not supported");
            }
            var rootUri = new UriBuilder(options.UseSecureConnection ? Uri.UriSchemeHttps : Uri.UriSchemeHttp, options.Host, options.Port).Uri;
            // The digest credentials, the code, state and TOTP value, the tracing flag, the logger
            // and the timeout all go to the connection, not to the Client.
            var connection = new DigestConnection(rootUri, digestOptions.UserName, digestOptions.Password, digestOptions.Code, digestOptions.State, digestOptions.Totp, options.EnableTracing, logger, digestOptions.TimeoutSeconds);
            return new Client(connection, licenseHelper, emailConfigurationHelper, cryptographyHelper, sharesHelper, administratorHelper, userManagementHelper, propertyFindHelper, searchHelper);
        }
    }
}
