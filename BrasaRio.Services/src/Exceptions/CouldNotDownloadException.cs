/*
 * Exception type that carries only a caller-supplied message and adds no members.
 */
using System;

namespace BrasaRio.Services.Exceptions
{
    public class CouldNotDownloadException : Exception
    {
        public CouldNotDownloadException(string message) : base(message)
        {
        }
    }
}
