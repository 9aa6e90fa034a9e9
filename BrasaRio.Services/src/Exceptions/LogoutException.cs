/*
 * Exception with no message or data; its type alone identifies the condition.
 */
using System;

namespace BrasaRio.Services.Exceptions
{
    public class LogoutException : Exception
    {
        public LogoutException()
        {
        }
    }
}
