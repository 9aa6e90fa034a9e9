/*
 * Implements the connection with Digest or code-based Negotiate authorization and progress-driven
 * timeout tracking. A request is sent without credentials until a 401 arrives. CheckAuthorization
 * then reads realm and nonce from WWW-Authenticate, stores them and resends once with an
 * Authorization header from CreateAuthorizationHeader; later requests get the same header through
 * ApplyAuthorizationHeader. Progress events from the handler restart a stopwatch that
 * ConnectionBase reads as the time since the last activity. The stopwatch is reset when no
 * requests remain active. The nonce and realm fields are shared by every request on the
 * connection.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Concrete.Progress;
using BrasaRio.WebDavClient.Exceptions;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Internal;
using Serilog;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	internal class DigestConnection : ConnectionBase
	{
		private readonly CredentialCache credentialCache = new CredentialCache();
		private readonly string userName;
		private readonly string password;
		private readonly string code;
		private readonly string state;
		private readonly string totp;
		/// <summary>
		/// Measures the time since the last progress event; it is restarted on each send or receive
		/// progress event and reset when the active request count drops to zero.
		/// </summary>
		private readonly Stopwatch timeoutTimer = new Stopwatch();
		private string nonce;
		private string realm;

		public DigestConnection(
			Uri rootUri,
			string userName,
			string password,
			string code,
			string state,
			string totp,
			bool enableTracing,
			ILogger logger,
			int timeoutSeconds)
			: base(rootUri, enableTracing, logger, timeoutSeconds)
		{
			this.userName = userName;
			this.password = password;
			this.code = code;
			this.state = state;
			this.totp = totp;
			credentialCache.Add(rootUri, "Digest", new NetworkCredential(userName, password));
			if (enableTracing)
			{
				logger.Information(
					"[WebDav] Digest connection created (Uri: {rootUri}, Timeout: {TimeoutSeconds} s, User: {userName})",
					rootUri, timeoutSeconds, userName);
			}
		}

		protected override HttpClient CreateClient()
		{
			var httpHandler = new HttpClientHandler();
			if (httpHandler.SupportsAutomaticDecompression)
			{
				// Only GZip is enabled, so deflate-encoded responses are not decompressed.
				httpHandler.AutomaticDecompression = DecompressionMethods.GZip;
			}
			var progressHandler = new ProgressMessageHandler(httpHandler);
			progressHandler.HttpSendProgress += UpdateProgress;
			progressHandler.HttpReceiveProgress += UpdateProgress;
			// This sets a process-wide ServicePointManager default, which applies to other HTTP
			// clients in the process as well.
			ServicePointManager.DefaultConnectionLimit = 4;

			var client = new HttpClient(progressHandler)
			{
				Timeout = System.Threading.Timeout.InfiniteTimeSpan
			};
			return client;
		}

		protected override void ApplyAuthorizationHeader(HttpRequestMessage request)
		{
			// Before the first 401 challenge, nonce and realm are empty, so the request goes out
			// without credentials.
			if (!string.IsNullOrEmpty(nonce) && !string.IsNullOrEmpty(realm))
			{
				string authorizationHeader = CreateAuthorizationHeader(request.Method, request.RequestUri);
				request.Headers.TryAddWithoutValidation("Authorization", authorizationHeader);
			}
		}

		protected override string DigestConnectionNonce()
		{
			return nonce;
		}

		protected override async Task<HttpResponseMessage> CheckAuthorization(HttpRequestMessage originalRequest, SendParameters parameters, HttpResponseMessage response)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				try
				{
					string wwwAuthenticateHeader = response.Headers.WwwAuthenticate.ToString();
					realm = GetDigestHeaderAttribute("realm", wwwAuthenticateHeader);
					string newNonce = GetDigestHeaderAttribute("nonce", wwwAuthenticateHeader);
					// Retries only when no nonce was held yet, or when the server marks the old
					// nonce stale and sends a different one. A 401 while the current nonce is
					// still valid is reported as ServerLogoutException.
					if (string.IsNullOrEmpty(nonce) || NonceIsStale(newNonce, wwwAuthenticateHeader))
					{
						nonce = newNonce;
						// The new client is stored in InternalClient, so later requests on this
						// connection use it too.
						InternalClient = CreateClient();
						using (HttpRequestMessage request = CreateRequest(parameters.Method, parameters.Path, parameters.RequestParameters,parameters.ProgressCallback))
						{
							AddUserAgent(request);
							ApplyAuthorizationHeader(request);
							response = await InternalClient.SendAsync(request);
						}
					}
					else
					{
						throw new ServerLogoutException();
					}
				}
				catch (ServerLogoutException)
				{
					throw;
				}
				catch
				{
					return response;
				}
			}
			return response;
		}

		private void UpdateProgress(object sender, HttpProgressEventArgs e)
		{
			timeoutTimer.Restart();
			var request = sender as HttpRequestMessage;
			if (request != null && request.Properties.ContainsKey("progressCallback"))
			{
				var progressCallback = request.Properties["progressCallback"] as IProgressCallback;
				if (progressCallback != null)
				{
					progressCallback.UpdateProgress(e.BytesTransferred);
				}
			}
		}

		private bool NonceIsStale(string responseNonce, string wwwAuthenticateHeader)
		{
			string responseIsStale = GetDigestHeaderAttribute("stale", wwwAuthenticateHeader);
			// With the current nonce "a", a header carrying nonce="b" and stale=TRUE returns true;
			// the same header with nonce="a", or one without stale, returns false.
			return responseNonce != nonce && !string.IsNullOrEmpty(responseIsStale) &&
				responseIsStale.Equals("true", StringComparison.InvariantCultureIgnoreCase);
		}

		private string CreateAuthorizationHeader(HttpMethod method, Uri uri)
		{
			// Order matters: code plus state wins over code alone, which wins over user name and
			// password. All three branches need a realm, so none applies before a challenge has
			// been parsed.
			if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(state) && !string.IsNullOrEmpty(realm))
			{
				return "Negotiate code=\"OKTA&" + code + "&state=" + state + "\",nonce=\"" + nonce + "\"";
			}
			if (!string.IsNullOrEmpty(code) && !string.IsNullOrEmpty(realm))
			{
				return "Negotiate code=\"" + code + "\",nonce=\"" + nonce + "\"";
			}
			if (!string.IsNullOrEmpty(nonce) && !string.IsNullOrEmpty(realm))
			{
				// Digest calculation without qop: HA1 = MD5(user:realm:password), HA2 =
				// MD5(method:path and query), response = MD5(HA1:nonce:HA2), each as lowercase
				// hex.
				string ha1 = ComputeMd5Hash(userName + ":" + realm + ":" + password);
				string ha2 = ComputeMd5Hash(string.Format("{0}:{1}", method, uri.PathAndQuery));
				string response = ComputeMd5Hash(ha1 + ":" + nonce + ":" + ha2);
				return "Digest username=\"" + userName + "\", realm=\"" + realm + "\", nonce=\"" + nonce +
					"\", uri=\"" + uri.PathAndQuery + "\", algorithm=MD5, response=\"" + response + "\"";
			}
			return null;
		}

		private string GetDigestHeaderAttribute(string attributeName, string digestAuthHeader)
		{
			// Captures the value after name=, quoted or not, up to the next quote, space or comma.
			// For realm="files", nonce="ab12", looking up nonce yields ab12, and a quoted value
			// containing a space is cut off at the space.
			var attributeRegex = new Regex(attributeName + "=\"?([^\" ,]*)\"?");
			Match m = attributeRegex.Match(digestAuthHeader);
			if (m.Success)
			{
				return m.Groups[1].Value;
			}
			return null;
		}

		private string ComputeMd5Hash(string input)
		{
			// Encoding.ASCII turns any non-ASCII character in the hashed text into '?' before
			// hashing.
			byte[] inputBytes = Encoding.ASCII.GetBytes(input);
			byte[] hash = MD5.Create().ComputeHash(inputBytes);
			var sb = new StringBuilder();
			foreach (byte t in hash)
			{
				sb.Append(t.ToString("x2"));
			}
			return sb.ToString();
		}

		protected override long MillisecondsSinceLastActivity()
		{
			return timeoutTimer.ElapsedMilliseconds;
		}

		protected override void StopTracking()
		{
			timeoutTimer.Reset();
		}
	}
}
