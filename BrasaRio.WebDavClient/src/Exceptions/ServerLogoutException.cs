using System;

namespace BrasaRio.WebDavClient.Exceptions
{
    /// <summary>
    /// The server refused a nonce it had accepted before, without calling it stale: the session
    /// was ended on the server side.
    /// </summary>
    public class ServerLogoutException : Exception
    {
    }
}
