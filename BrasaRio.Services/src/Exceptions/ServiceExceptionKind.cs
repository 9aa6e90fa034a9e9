using System;

namespace BrasaRio.Services.Exceptions
{
    /// <summary>
    /// Exceptions with this enum as Exception.Data["Kind"] property
    /// </summary>
    public enum ServiceExceptionKind
    {
        Error,
        NotFound,
        Forbidden,
        MethodNotAllowed,
        BadRequest,
        WrongXmlContent,
        GeneralWebDavError
    }
}
