using BrasaRio.WebDavClient.Abstracts;

namespace BrasaRio.WebDavClient.Models
{
    /// <summary>
    /// Options of a Digest connection. Code and State, when set, replace the user name and
    /// password with an OKTA/ADFS code. A TimeoutSeconds of 0 or less means the default.
    /// </summary>
    public class DigestConnectionOptions : IConnectionOptions
    {
        public ConnectionType Type { get; set; }
        public bool UseSecureConnection { get; set; }
        public int Port { get; set; }
        public string Host { get; set; }
        public bool EnableTracing { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Code { get; set; }
        public string State { get; set; }
        public string Totp { get; set; }
        public int TimeoutSeconds { get; set; }
    }
}
