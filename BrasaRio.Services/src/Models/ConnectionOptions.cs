/*
 * Holds the settings for one server connection: an Id and Name, the Host, Port and IsSecure flag,
 * credential strings with a RememberPassword flag, an authentication type, a timeout in seconds
 * and a tracing switch. Every member is a plain auto-property with no logic.
 */
namespace BrasaRio.Services.Models
{
    using System;

    public class ConnectionOptions
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Code { get; set; }
        public string State { get; set; }
        public string OneTimeCode { get; set; }
        public string Host { get; set; }
        public bool IsSecure { get; set; }
        public bool RememberPassword { get; set; }
        public int Port { get; set; }
        public AuthenticationType Type { get; set; }
        public int TimeoutSeconds { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether request tracing is enabled.
        /// </summary>
        public bool IsTracingEnabled { get; set; }
    }
}
