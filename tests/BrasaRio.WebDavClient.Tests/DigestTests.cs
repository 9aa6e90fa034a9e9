/*
 * Checks the client's Digest login against a local HttpListener that plays a two-request exchange.
 * The first request arrives without credentials and gets a 401 challenge with a realm and nonce.
 * The second must carry an Authorization header whose response field is computed from the user,
 * realm, password, nonce, method and URI. The test awaits the listener task before asserting, so
 * both captured headers are set.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Concrete;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Concrete.Internal;
using BrasaRio.WebDavClient.Models;
using Xunit;

// Mono 6.8 now and then crashes (SIGSEGV in native code) when this assembly's test classes start in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaRio.WebDavClient.Tests
{
	public class DigestTests
	{
		[Fact]
		public async Task Options_AnswersTheChallengeWithTheRfc2069Response()
		{
			// Binding to port 0 and stopping again finds a free port that HttpListener can then
			// claim.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			// firstAuthorization starts non-null so that the later Assert.Null proves the first
			// request was read and had no Authorization header.
			string firstAuthorization = "unset", authorization = null;
			Task server = Task.Run(async () =>
			{
				HttpListenerContext first = await listener.GetContextAsync();
				firstAuthorization = first.Request.Headers["Authorization"];
				first.Response.StatusCode = 401;
				first.Response.AddHeader("WWW-Authenticate", "Digest realm=\"BrasaRio\", nonce=\"5f2b9c\"");
				first.Response.Close();
				HttpListenerContext second = await listener.GetContextAsync();
				authorization = second.Request.Headers["Authorization"];
				second.Response.AddHeader("x-brasario-username", "ann");
				second.Response.AddHeader("x-brasario-userIsAdmin", "1");
				second.Response.AddHeader("x-brasario-userCapabilities", "ADDF,DELD,AQRY");
				second.Response.Close();
			});

			var propertyFindHelper = new PropertyFindHelper();
			var factory = new ClientFactory(Serilog.Core.Logger.None, new LicenseHelper(), new EmailConfigurationHelper(), new CryptographyHelper(),
				new SharesHelper(new CryptographyHelper()), new AdministratorHelper(), new UserManagementHelper(), propertyFindHelper,
				new SearchHelper(propertyFindHelper, new DateConverter()));
			using (var client = factory.Create(new DigestConnectionOptions { Host = "127.0.0.1", Port = port, UserName = "ann", Password = "s3cret" }))
			{
				var result = await client.Options();
				// Awaiting the listener task ensures both headers have been captured before they
				// are compared.
				await server;
				listener.Stop();

				Assert.True(result.Success);
				Assert.Equal("ann", result.UserName);
				Assert.False(result.UserIsAdmin);
			}

			// RFC 2069: response = MD5(MD5(user:realm:password) ":" nonce ":" MD5(method ":" uri))
			string expected = Md5(Md5("ann:BrasaRio:s3cret") + ":5f2b9c:" + Md5("OPTIONS:/"));
			Assert.Null(firstAuthorization);
			// OPTIONS goes to the server root, so the URI in the header, and in the hashed
			// "OPTIONS:/" part, is "/".
			Assert.StartsWith("Digest username=\"ann\", realm=\"BrasaRio\", nonce=\"5f2b9c\", uri=\"/\"", authorization);
			Assert.EndsWith("response=\"" + expected + "\"", authorization);
		}

		private static string Md5(string text)
		{
			using (var md5 = MD5.Create())
			{
				var sb = new StringBuilder();
				// ASCII matches the plain-text inputs here, and each byte becomes two lowercase
				// hex digits, giving the 32-character form that the header carries.
				foreach (byte b in md5.ComputeHash(Encoding.ASCII.GetBytes(text)))
				{
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
