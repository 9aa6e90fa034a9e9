/*
 * Provides the shared request pipeline for WebDAV connections. It builds an HttpRequestMessage
 * from SendParameters against the root URI, adds the user agent and any authorization header, and
 * sends it under an inactivity-based timeout. Derived classes supply the HttpClient, the
 * authorization scheme, the handling of an unauthorized response, and the activity clock that the
 * timeout reads. The client is created lazily on first use, a derived class may replace it through
 * InternalClient, and Dispose releases whichever client is current. A count of in-flight requests
 * lets the activity clock be reset once the last concurrent request finishes.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Abstracts.Internal;
using BrasaRio.WebDavClient.Constants;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Internal;
using Serilog;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	internal abstract class ConnectionBase : IConnection
	{
		/// <summary>
		/// Used when the caller passes zero or a negative timeout, so 60 seconds becomes 60000
		/// milliseconds.
		/// </summary>
		private const int DefaultTimeout = 60;
		private readonly Uri rootUri;
		private readonly long timeoutMilliseconds;
		/// <summary>
		/// Number of Send calls currently awaiting SendAsync; it is changed with Interlocked so
		/// concurrent sends on one connection keep the count consistent.
		/// </summary>
		private int activeRequests;
		private HttpClient client;

		protected ConnectionBase(
			Uri rootUri,
			bool enableTracing,
			ILogger logger,
			int timeoutSeconds)
		{
			this.rootUri = rootUri;
			if (timeoutSeconds <= 0)
			{
				timeoutSeconds = DefaultTimeout;
			}
			timeoutMilliseconds = timeoutSeconds * 1000;
			EnableTracing = enableTracing;
			Logger = logger;
		}

		protected HttpClient InternalClient
		{
			// Creates the client on first access; a client assigned by a derived class is used as
			// is, without going through CreateClient.
			get { return client ?? (client = CreateClient()); }
			set { client = value; }
		}

		public string Nonce
		{
			get { return DigestConnectionNonce(); }
		}

		public void Dispose()
		{
			client?.Dispose();
		}

		public bool EnableTracing { get; }

		public ILogger Logger { get; }

		public async Task<HttpResponseMessage> Send(SendParameters parameters)
		{
			if (parameters == null)
			{
				throw new ArgumentNullException(nameof(parameters));
			}
			if (parameters.Method == null)
			{
				throw new ArgumentNullException(nameof(parameters.Method));
			}
			// An empty path is accepted only for BatchPropertyFind; every other method needs a
			// target path.
			if (string.IsNullOrEmpty(parameters.Path.GetValue()) && parameters.Method != Methods.BatchPropertyFind)
			{
				throw new ArgumentNullException(nameof(parameters.Path));
			}
			using (HttpRequestMessage request = CreateRequest(parameters.Method, parameters.Path, parameters.RequestParameters,parameters.ProgressCallback))
			{
				AddUserAgent(request);
				ApplyAuthorizationHeader(request);
				HttpResponseMessage result;
				// cancellationTokenSource is a fixed timer that fires once after the timeout.
				// timeoutTokenSource is the token actually given to SendAsync; it is linked to the
				// caller's token when one is supplied, so a caller cancel also aborts the send.
				var cancellationTokenSource = new CancellationTokenSource();
				var timeoutTokenSource = parameters.CancellationToken != null
					? CancellationTokenSource.CreateLinkedTokenSource(parameters.CancellationToken.Value)
					: new CancellationTokenSource();
				cancellationTokenSource.CancelAfter((int) timeoutMilliseconds);
				// When the timer fires, the send is cancelled only if the derived class reports no
				// activity for longer than the timeout; with 60 s configured and progress seen 5 s
				// earlier, the send continues.
				var registration = cancellationTokenSource.Token.Register(() =>
				{
					if (MillisecondsSinceLastActivity() > timeoutMilliseconds)
					{
						timeoutTokenSource.Cancel();
					}
				});
				using (timeoutTokenSource)
				using (cancellationTokenSource)
				using (registration)
				{
					Interlocked.Increment(ref activeRequests);
					try
					{
						result = await InternalClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeoutTokenSource.Token);
					}
					catch (OperationCanceledException) when (cancellationTokenSource.IsCancellationRequested && !(parameters.CancellationToken?.IsCancellationRequested ?? false))
					{
						TimeoutExpired(timeoutMilliseconds, parameters.Method.Method, parameters.Path.GetValue());
						throw;
					}
					finally
					{
						// When the last active request finishes, the derived class resets its
						// activity clock, so idle time between requests does not count against the
						// next request.
						Interlocked.Decrement(ref activeRequests);
						if (activeRequests == 0)
						{
							StopTracking();
						}
					}
				}
				// Runs after the timeout sources are disposed, so any resend made by the derived
				// class is outside this inactivity timeout.
				result = await CheckAuthorization(request, parameters, result);
				if (EnableTracing)
				{
					if (result.IsSuccessStatusCode)
					{
						Logger.Information("[WebDav] Response {StatusCode}", result.StatusCode);
					}
					else
					{
						Logger.Error("[WebDav] Response {StatusCode}", result.StatusCode);
					}
				}
				return result;
			}
		}
		protected void AddUserAgent(HttpRequestMessage request)
		{
			// The header takes the form name/version (OS version string), built from the executing
			// assembly and the operating system.
			AssemblyName executingAssemblyName = Assembly.GetExecutingAssembly().GetName();
			string assemblyName = executingAssemblyName.Name;
			string assemblyVersion = executingAssemblyName.Version.ToString();
			string osVersion = Environment.OSVersion.VersionString;
			string userAgent = assemblyName + "/" + assemblyVersion + " (" + osVersion + ")";
			request.Headers.Add("User-Agent", userAgent);
		}

		protected HttpRequestMessage CreateRequest(
			HttpMethod method,
			DavPath path,
			RequestParameters parameters,
			IProgressCallback progressCallback)
		{
			// The DavPath value replaces any path in rootUri, while scheme, host and port come
			// from rootUri; when parameters exist, their query is set verbatim.
			var uriBuilder = new UriBuilder(rootUri)
			{
				Path = path.GetValue()
			};
			if (parameters != null)
			{
				uriBuilder.Query = parameters.Query;
			}
			var request = new HttpRequestMessage(method, uriBuilder.Uri);
			if (EnableTracing)
			{
				Logger.Information("[WebDav] Request {Method} {PathAndQuery}", request.Method, request.RequestUri.PathAndQuery);
			}
			if (parameters != null)
			{
				foreach (string key in parameters.Headers.Keys)
				{
					request.Headers.Add(key, parameters.Headers[key]);
					if (EnableTracing)
					{
						string headerValue = parameters.Headers[key];
						Logger.Information("[WebDav] Header {Header} = {Value}", key, headerValue);
					}
				}
				if (parameters.Content != null)
				{
					// A string body is wrapped in StringContent, and a StreamContent is attached
					// as it is.
					var content = parameters.Content as string;
					if (content != null)
					{
						request.Content = new StringContent(content);
					}
					var streamContent = parameters.Content as StreamContent;
					if (streamContent != null)
					{
						request.Content = streamContent;
					}
					if (!string.IsNullOrEmpty(parameters.ContentType))
					{
						request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(parameters.ContentType);
					}
					if (EnableTracing)
					{
						var stringContent = parameters.Content as StringContent;
						if (stringContent != null)
						{
							string contentString = stringContent.ReadAsStringAsync().GetAwaiter().GetResult();
							Logger.Information("[WebDav] Request Content\n{Content}", contentString);
						}
					}
				}
			}
			if (progressCallback != null)
			{
				// Stored on the request because the progress handler receives only the request as
				// sender; UpdateProgress looks the callback up under this key.
				request.Properties.Add("progressCallback", progressCallback);
			}

			return request;
		}

		private void TimeoutExpired(long timeout, string method, string path)
		{
			throw new TimeoutException();
		}

		#region abstract members

		/// <summary>
		/// These hooks are implemented by the concrete connection: client construction, the
		/// activity clock and its reset, authorization before sending and after a response, and the
		/// nonce exposed through Nonce.
		/// </summary>
		protected abstract HttpClient CreateClient();
		protected abstract long MillisecondsSinceLastActivity();
		protected abstract void StopTracking();
		protected abstract Task<HttpResponseMessage> CheckAuthorization(
			HttpRequestMessage originalRequest,
			SendParameters parameters,
			HttpResponseMessage response);
		protected abstract void ApplyAuthorizationHeader(HttpRequestMessage request);
		protected abstract string DigestConnectionNonce();

		#endregion
	}
}
