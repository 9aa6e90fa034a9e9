/*
 * Exception type that carries only a caller-supplied message and adds no members.
 */
using System;

namespace BrasaRio.Services.Exceptions
{
    public class IllegalCharactersException : Exception
    {
        public IllegalCharactersException(string message) : base(message)
        {
        }
    }
}
