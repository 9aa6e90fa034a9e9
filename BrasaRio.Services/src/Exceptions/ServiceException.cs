/*
 * Application-level exception tagged with a ServiceExceptionKind. The message-only constructor
 * defaults the kind to Error, while the wrapping constructor requires the kind explicitly.
 */
using System;
namespace BrasaRio.Services.Exceptions
{
    public class ServiceException : ApplicationException
    {
        public ServiceExceptionKind Kind { get; }

        public ServiceException(string message, ServiceExceptionKind kind = ServiceExceptionKind.Error) 
            : base(message)
        {
            Kind = kind;
        }

        public ServiceException(string message, Exception innerException,  ServiceExceptionKind kind)
            : base(message, innerException)
        {
            Kind = kind;
        }
    }
}
