/*
 * Wraps service calls with timing logs and turns exceptions and WebDAV error codes into the
 * service layer's own exception types. A derived service calls TraceServiceCallStart, keeps the
 * returned stopwatch, and passes it back to TraceServiceCallEnd with the same scope.
 * HandleException is meant for catch blocks. It either returns, which swallows the exception, or
 * throws a mapped exception. The Throw*Exception helpers always throw, even for a null or unknown
 * code. The context and logger are given once by the derived class and only read afterwards.
 */
using System;
using System.Diagnostics;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Serilog;

namespace BrasaRio.Services.Concrete
{
    public class BaseService
    {
        private readonly IContext context;
        private readonly ILogger logger;

        /// <summary>
        /// True for the Full and Simple logging types; any other value turns tracing off.
        /// </summary>
        protected bool IsTracingEnabled => context.LoggingType == LoggingType.Full || context.LoggingType == LoggingType.Simple;

        protected BaseService(IContext context, ILogger logger)
        {
            this.context = context;
            this.logger = logger;
        }

        /// <summary>
        /// Logs the start line first and only then starts the stopwatch, so the measured time
        /// leaves out the logging itself.
        /// </summary>
        protected Stopwatch TraceServiceCallStart(string scope, string message = null)
        {
            logger.Information(string.IsNullOrEmpty(message) ? "[Service] Start " + scope : "[Service] Start " + scope + ":" + message);
            var sw = new Stopwatch();
            sw.Start();
            return sw;
        }

        /// <summary>
        /// Stops the same stopwatch that TraceServiceCallStart returned and logs whole elapsed
        /// milliseconds; the scope should match the start call so the two lines can be paired.
        /// </summary>
        protected void TraceServiceCallEnd(Stopwatch stopwatch, string scope, string message = null)
        {
            stopwatch.Stop();
            var elapsed = stopwatch.ElapsedMilliseconds;
            logger.Information(string.IsNullOrEmpty(message) ? $"[Service] End {scope}: {elapsed} ms" : $"[Service] End {scope}: {elapsed} ms: {message}");
        }

        /// <summary>
        /// Returning from this method means the exception is dropped, so callers go on as if
        /// nothing failed; every other path throws. Exceptions that match none of the cases fall
        /// through to a ServiceException of kind Error, with the original kept as the inner
        /// exception.
        /// </summary>
        protected void HandleException(string scope, Exception exception)
        {
            switch (exception)
            {
                case System.Net.Http.HttpRequestException _:
                    // An HttpRequestException without an inner WebException is swallowed, not
                    // rethrown.
                    if (!(exception.InnerException is System.Net.WebException ex))
                    {
                        return;
                    }
                    // Send, receive, protocol, trust, timeout and pending failures are dropped
                    // silently. Failures to reach or keep a connection become NetworkException.
                    // Any status not listed is dropped as well.
                    switch (ex.Status)
                    {
                        case System.Net.WebExceptionStatus.ReceiveFailure:
                        case System.Net.WebExceptionStatus.SendFailure:
                        case System.Net.WebExceptionStatus.ProtocolError:
                        case System.Net.WebExceptionStatus.TrustFailure:
                        case System.Net.WebExceptionStatus.ServerProtocolViolation:
                        case System.Net.WebExceptionStatus.Pending:
                        case System.Net.WebExceptionStatus.Timeout:
                            return;
                        case System.Net.WebExceptionStatus.NameResolutionFailure:
                        case System.Net.WebExceptionStatus.ConnectFailure:
                        case System.Net.WebExceptionStatus.PipelineFailure:
                        case System.Net.WebExceptionStatus.RequestCanceled:
                        case System.Net.WebExceptionStatus.ConnectionClosed:
                        case System.Net.WebExceptionStatus.SecureChannelFailure:
                        case System.Net.WebExceptionStatus.KeepAliveFailure:
                        case System.Net.WebExceptionStatus.ProxyNameResolutionFailure:
                            throw new NetworkException(exception);
                        default:
                            return;
                    }
                // The constraint violation's message is carried over into the
                // IllegalCharactersException.
                case System.Data.ConstraintException _:
                    throw new IllegalCharactersException(exception.Message);
                // A logout raised by the WebDAV client is rethrown as the service's
                // LogoutException, while an existing LogoutException below is only logged and
                // dropped.
                case WebDavClient.Exceptions.ServerLogoutException _:
                    throw new LogoutException();
                case LogoutException _:
                    logger.Information(exception.Message);
                    return;
                // The original exception is not passed on; only its type decides the mapping.
                case System.IO.DirectoryNotFoundException _:
                    throw new PathNotFoundException();
                // The new exception has the same type but wraps the original, so callers that
                // catch TimeoutException still match it.
                case TimeoutException _:
                    logger.Information(exception.Message);
                    throw new TimeoutException("Service layer timeout", exception);
                case System.Threading.Tasks.TaskCanceledException _:
                    logger.Information(exception.Message);
                    //don't treat breaking of execution as exceptions        
                    return;
            }
            throw new ServiceException("Error during service " + scope + " call", exception, ServiceExceptionKind.Error);
        }

        /// <summary>
        /// A null path adds nothing to the message, because of the ?? fallback.
        /// </summary>
        protected void ThrowPropertiesFindException(PropertyFindErrorCode? errorCode, string path = null)
        {
            if (errorCode != null)
            {
                switch (errorCode.Value)
                {
                    case PropertyFindErrorCode.NotFound:
                        throw new ServiceException("Properties not found " + (path ?? string.Empty) + "!", ServiceExceptionKind.NotFound);
                    case PropertyFindErrorCode.Error:
                        throw new ServiceException("Error on find properties " + (path ?? string.Empty) + "!", ServiceExceptionKind.GeneralWebDavError);
                }
            }
            // Reached for a null code or for any enum value the switch does not handle, so the
            // method never returns normally.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Like the method above, but for GET results, which also map Forbidden. A null path adds
        /// an empty string to the messages.
        /// </summary>
        protected void ThrowGetException(GetErrorCode? errorCode, string path)
        {
            if (errorCode != null)
            {
                switch (errorCode.Value)
                {
                    case GetErrorCode.Forbidden:
                        throw new ServiceException("Forbidden to get " + path, ServiceExceptionKind.Forbidden);
                    case GetErrorCode.NotFound:
                        throw new ServiceException("Object " + path + " not found", ServiceExceptionKind.NotFound);
                    case GetErrorCode.Error:
                        throw new ServiceException("Error on getting " + path, ServiceExceptionKind.GeneralWebDavError);
                }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// NotFound and Error are the only delete codes that map to a ServiceException; anything
        /// else ends in NotSupportedException.
        /// </summary>
        protected void ThrowDeleteException(DeleteErrorCode? errorCode, string path)
        {
            if (errorCode != null)
            {
                switch (errorCode.Value)
                {
                    case DeleteErrorCode.NotFound:
                        throw new ServiceException("Could not delete. Pth " + path + " is not found", ServiceExceptionKind.NotFound);
                    case DeleteErrorCode.Error:
                        throw new ServiceException("Could not delete " + path, ServiceExceptionKind.GeneralWebDavError);
                }
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Shortens only the file name inside the formatted message, keeping its head and tail
        /// around "...". Example: format "Uploading {0}" with a 20-character name and a limit of 20
        /// gives 30 characters, so difference is 10 and part is (20-10-3)/2 = 3.5, truncated to 3.
        /// The shortened name is 3+3+3 = 9 characters and the message is 19.
        /// </summary>
        protected string TrimFileProgressMessage(string progressMessageFormat, string fileName, int maxLenght)
        {
            var progressMessage = string.Format(progressMessageFormat, fileName);
            if (progressMessage.Length > maxLenght)
            {
                var difference = progressMessage.Length - maxLenght;
                // The name must be longer than difference plus 3; otherwise part is negative and
                // Substring throws ArgumentOutOfRangeException.
                var part = (int)((fileName.Length - difference - 3) / 2F);
                var newPath = fileName.Substring(0, part) + "..." + fileName.Substring(fileName.Length - part, part);
                progressMessage = string.Format(progressMessageFormat, newPath);
            }
            return progressMessage;
        }
    }
}
