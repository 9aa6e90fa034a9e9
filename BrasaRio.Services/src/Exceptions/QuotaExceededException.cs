/*
 * Exception type that carries only a caller-supplied message and adds no members.
 */
using System;

namespace BrasaRio.Services.Exceptions
{
    public class QuotaExceededException : Exception
    {
        public QuotaExceededException(string message) :base(message)
        {
        }
    }
}
