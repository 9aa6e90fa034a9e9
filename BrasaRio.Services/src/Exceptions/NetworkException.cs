/*
 * Wraps any inner exception under the fixed message "Network problem at service layer".
 */
using System;

namespace BrasaRio.Services.Exceptions
{
    public class NetworkException : Exception
    {
        public NetworkException(Exception innerException) : base("Network problem at service layer", innerException)
        {
        }
    }
}
