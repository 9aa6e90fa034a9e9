// Stand-in of the BrasaRio document server for development and tests: the HTTP listener, Digest and TOTP log-in, OPTIONS and the dispatch of every method.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace BrasaRioServer
{
	public class Request
	{
		public string Method, Path, Query;
		public NameValueCollection Headers;
		public byte[] Body;
		public User User;
		public Session Session;
		public string Text => Encoding.UTF8.GetString(Body);

		/// <summary>The body as XML (the reader follows a byte order mark, as in run-report's UTF-32); null when empty or not XML.</summary>
		public XDocument Xml()
		{
			try
			{
				return Body.Length == 0 ? null : XDocument.Load(new MemoryStream(Body));
			}
			catch (XmlException)
			{
				return null;
			}
		}

		public int? Version => Query != null && Query.StartsWith("version=") && int.TryParse(Query.Substring(8), out var v) ? v : (int?)null;
	}

	public class Response
	{
		public int Status = 200;
		public byte[] Body = new byte[0];
		public string ContentType;
		public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();

		public Response Text(int status, string text, string contentType = "text/plain; charset=utf-8")
		{
			Status = status;
			Body = Encoding.UTF8.GetBytes(text ?? string.Empty);
			ContentType = contentType;
			return this;
		}

		public Response Xml(int status, XElement root)
		{
			Status = status;
			ContentType = "text/xml; charset=utf-8";
			using (var stream = new MemoryStream())
			{
				using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
				{
					root.Save(writer);
				}
				Body = stream.ToArray();
			}
			return this;
		}

		public void Header(string name, string value) => Headers.Add(new KeyValuePair<string, string>(name, value));
	}

	public class Session
	{
		public string Nonce, User;
		public DateTime LastUsed = DateTime.UtcNow;
		public bool TotpOk, LoggedOut;
	}

	public sealed class Server : IDisposable
	{
		private const string Realm = "BrasaRio";
		private static readonly string[] ReadOnlyMethods = { "OPTIONS", "GET", "HEAD", "PROPFIND", "BPROPFIND", "REPORT", "SEARCH", "RUNREPORT", "GUIDTOURL", "LISTSHARES", "LISTNOTIFICATIONS", "SMTPGET", "SMTPTEST" };
		private readonly object gate = new object();
		private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		private readonly HttpListener listener = new HttpListener();
		private readonly Dav dav;
		private readonly Search search;
		private readonly Admin admin;
		public readonly Store Store;

		public int Port { get; }
		public string RootUrl => "http://127.0.0.1:" + Port + "/";
		/// <summary>A nonce unused for this long is stale: the client is asked to sign again with a new one.</summary>
		public TimeSpan NonceLifetime { get; set; } = TimeSpan.FromMinutes(30);

		private Server(int port, string dataDir, string adminLogin, string adminPassword)
		{
			Port = port;
			Store = new Store(dataDir, adminLogin, adminPassword);
			dav = new Dav(Store);
			search = new Search(Store, dav, UserOfNonce);
			admin = new Admin(Store, dav, () => RootUrl);
			listener.Prefixes.Add(RootUrl);
		}

		/// <summary>Starts serving on 127.0.0.1; port 0 takes a free one. The administrator is made only on the first start of a data folder.</summary>
		public static Server Start(int port, string dataDir, string adminLogin, string adminPassword)
		{
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			var server = new Server(port, dataDir, adminLogin, adminPassword);
			server.listener.Start();
			Task.Run(server.Loop);
			return server;
		}

		public void Stop()
		{
			if (listener.IsListening)
			{
				listener.Stop();
			}
			listener.Close();
		}

		public void Dispose() => Stop();

		private async Task Loop()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				var _ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			var response = new Response();
			try
			{
				var body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				string raw = context.Request.RawUrl;
				int q = raw.IndexOf('?');
				var request = new Request
				{
					Method = context.Request.HttpMethod,
					Path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q)),
					Query = q < 0 ? null : raw.Substring(q + 1),
					Headers = context.Request.Headers,
					Body = body.ToArray(),
				};
				lock (gate)
				{
					if (Authenticate(request, response))
					{
						Dispatch(request, response);
						if (!ReadOnlyMethods.Contains(request.Method))
						{
							Store.Save();
						}
					}
				}
			}
			catch (Exception e)
			{
				response = new Response().Text(500, e.Message);
			}
			try
			{
				var output = context.Response;
				output.StatusCode = response.Status;
				foreach (var header in response.Headers)
				{
					output.AddHeader(header.Key, header.Value);
				}
				if (response.ContentType != null)
				{
					output.ContentType = response.ContentType;
				}
				if (context.Request.HttpMethod != "HEAD" && response.Status != 204)
				{
					output.ContentLength64 = response.Body.Length;
					output.OutputStream.Write(response.Body, 0, response.Body.Length);
				}
				output.Close();
			}
			catch (Exception)
			{
				// The client went away.
			}
		}

		private void Dispatch(Request request, Response response)
		{
			switch (request.Method)
			{
				case "OPTIONS": Options(request, response); break;
				case "LOGOUT":
					request.Session.LoggedOut = true;
					response.Status = 200;
					break;
				case "ADMIN": admin.Command(request, response); break;
				case "SMTPGET":
				case "SMTPSET":
				case "SMTPTEST": admin.Smtp(request, response); break;
				case "LISTSHARES":
				case "SETSHARE":
				case "DELETESHARE": admin.Shares(request, response); break;
				case "LISTNOTIFICATIONS": admin.Notifications(request, response); break;
				case "SEARCH": search.Find(request, response); break;
				case "RUNREPORT": search.RunReport(request, response); break;
				default: dav.Handle(request, response); break;
			}
		}

		private void Options(Request request, Response response)
		{
			var user = request.User;
			var settings = Store.State.Settings;
			bool isAdmin = Store.IsAdmin(user);
			response.Header("Server", "BrasaRio server stand-in");
			response.Header("DAV", "1, 2, version-control");
			response.Header("Allow", "OPTIONS, GET, HEAD, PUT, DELETE, MKCOL, COPY, MOVE, PROPFIND, BPROPFIND, PROPPATCH, SEARCH, REPORT, VERSION-CONTROL, CHECKOUT, CHECKIN, UNCHECKOUT");
			response.Header("x-brasario-username", user.Login);
			response.Header("x-brasario-protocol", settings.Protocol.ToString());
			// A web-level user (level 1) only reads; the full level works on documents; an administrator may do all.
			response.Header("x-brasario-userCapabilities", isAdmin ? "ALL" : user.Level == 1
				? "VIEW,HIST,SUB,UNSUB,AQRY,SQRY,PREF,REF,REFA,DISC"
				: "ADDD,ADDF,EDITF,VIEW,CHKOUT,CHKIN,CAN,DELD,DELF,REND,RENF,HIST,SUB,UNSUB,AQRY,SQRY,PREF,REF,REFA,DISC,NEWS,REMS");
			if (isAdmin)
			{
				response.Header("x-brasario-userIsAdmin", "1");
			}
			// An administrator gets every profile to choose from; a user the limits of their own.
			string restrictions = isAdmin ? settings.Restrictions : Store.Limits(user);
			if (!string.IsNullOrEmpty(restrictions) && restrictions.Contains(":"))
			{
				response.Header("x-brasario-restrictions", restrictions);
			}
			response.Header("x-brasario-sharing-allowed", settings.SharingAllowed && user.AllowSharing ? "1" : "0");
			response.Header("x-brasario-share-expire-max", settings.ShareExpireMax.ToString());
			response.Header("x-brasario-share-require-password", settings.ShareRequirePassword ? "1" : "0");
			response.Header("x-brasario-suppress-packages", settings.SuppressPackages ? "1" : "0");
			var optional = new Dictionary<string, string>
			{
				{ "x-brasario-share-password-regex", settings.SharePasswordRegex },
				{ "x-brasario-share-password-description", settings.SharePasswordDescription },
				{ "x-brasario-cleanOnUpload", settings.CleanOnUpload },
				{ "x-brasario-passwordRegex", settings.PasswordRegex },
				{ "x-brasario-passwordRegexWarning", settings.PasswordRegexWarning },
				{ "x-brasario-warning", settings.Warning },
			};
			foreach (var header in optional.Where(h => !string.IsNullOrEmpty(h.Value)))
			{
				response.Header(header.Key, header.Value);
			}
			settings.Messages.ForEach(m => response.Header("x-brasario-message", m));
			response.Status = 200;
		}

		/// <summary>
		/// Digest as RFC 2069 (no qop): a request without it, or with an unknown nonce, gets a new nonce (stale=true when
		/// the signature was otherwise right); a wrong signature, an inactive user or a logged-out nonce keeps the nonce.
		/// A user with TOTP also needs "x-brasario-authorization: totp=code" once per session.
		/// </summary>
		private bool Authenticate(Request request, Response response)
		{
			foreach (var old in sessions.Values.Where(s => !s.LoggedOut && DateTime.UtcNow - s.LastUsed > NonceLifetime + NonceLifetime).ToList())
			{
				sessions.Remove(old.Nonce);
			}
			string header = request.Headers["Authorization"] ?? string.Empty;
			var fields = Regex.Matches(header, "(\\w+)=(?:\"([^\"]*)\"|([^\\s,]*))").Cast<Match>()
				.GroupBy(m => m.Groups[1].Value).ToDictionary(g => g.Key, g => g.First().Groups[2].Success ? g.First().Groups[2].Value : g.First().Groups[3].Value);
			if (!header.StartsWith("Digest ") || !fields.TryGetValue("nonce", out var nonce) || !fields.ContainsKey("username"))
			{
				return Challenge(response, NewSession().Nonce, false);
			}
			var user = Store.FindUser(fields["username"]);
			bool signed = user != null && !user.Inactive && user.Authentication != 1 && fields.TryGetValue("uri", out var uri)
				&& Uri.UnescapeDataString(uri.Split('?')[0]) == request.Path
				&& fields.TryGetValue("response", out var signature)
				&& signature == Md5(Md5(user.Login + ":" + Realm + ":" + user.Password) + ":" + nonce + ":" + Md5(request.Method + ":" + uri));
			sessions.TryGetValue(nonce, out var session);
			if (session?.LoggedOut == true)
			{
				return Challenge(response, nonce, false);
			}
			if (session == null || DateTime.UtcNow - session.LastUsed > NonceLifetime)
			{
				var renewed = NewSession();
				if (session != null && session.User == user?.Login)
				{
					renewed.TotpOk = session.TotpOk;
				}
				return Challenge(response, renewed.Nonce, signed);
			}
			if (!signed || session.User != null && session.User != user.Login)
			{
				return Challenge(response, nonce, false);
			}
			session.User = user.Login;
			session.LastUsed = DateTime.UtcNow;
			if (user.TotpEnabled && !session.TotpOk)
			{
				var code = Regex.Match(request.Headers["x-brasario-authorization"] ?? string.Empty, "totp=(\\d+)");
				if (!code.Success || !Totp.Check(user.TotpSecret, code.Groups[1].Value))
				{
					response.Header("x-brasario-authenticate", "totp=True");
					return Challenge(response, nonce, false);
				}
				session.TotpOk = true;
			}
			request.User = user;
			request.Session = session;
			return true;
		}

		private Session NewSession()
		{
			var bytes = new byte[16];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(bytes);
			}
			var session = new Session { Nonce = string.Concat(bytes.Select(b => b.ToString("x2"))) };
			sessions[session.Nonce] = session;
			return session;
		}

		private static bool Challenge(Response response, string nonce, bool stale)
		{
			response.Header("WWW-Authenticate", "Digest realm=\"" + Realm + "\", nonce=\"" + nonce + "\", algorithm=MD5" + (stale ? ", stale=true" : string.Empty));
			response.Text(401, "Authentication required");
			return false;
		}

		/// <summary>The user of a nonce that is still signed in (run-report names its nonce in the body).</summary>
		public string UserOfNonce(string nonce) => nonce != null && sessions.TryGetValue(nonce, out var s) && !s.LoggedOut ? s.User : null;

		private static string Md5(string text)
		{
			using (var md5 = MD5.Create())
			{
				return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
			}
		}
	}

	/// <summary>RFC 6238 codes: HMAC-SHA1 over 30-second steps, 6 digits, Base32 secret.</summary>
	public static class Totp
	{
		public static string Code(string base32Secret, DateTime utc)
		{
			long step = (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds / 30;
			var counter = BitConverter.GetBytes(step);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(counter);
			}
			using (var hmac = new HMACSHA1(Base32(base32Secret)))
			{
				var hash = hmac.ComputeHash(counter);
				int offset = hash[19] & 0xf;
				int binary = (hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3];
				return (binary % 1000000).ToString("D6");
			}
		}

		/// <summary>Accepts the code of this step and of the one before or after it.</summary>
		public static bool Check(string base32Secret, string code)
		{
			if (string.IsNullOrEmpty(base32Secret))
			{
				return false;
			}
			var now = DateTime.UtcNow;
			return new[] { -30, 0, 30 }.Any(s => Code(base32Secret, now.AddSeconds(s)) == code);
		}

		private static byte[] Base32(string text)
		{
			const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
			var bytes = new List<byte>();
			int buffer = 0, bits = 0;
			foreach (char c in text.ToUpperInvariant().Where(c => c != '=' && c != ' '))
			{
				int value = alphabet.IndexOf(c);
				if (value < 0)
				{
					throw new FormatException("Not a Base32 secret");
				}
				buffer = buffer << 5 | value;
				bits += 5;
				if (bits >= 8)
				{
					bytes.Add((byte)(buffer >> (bits - 8)));
					bits -= 8;
				}
			}
			return bytes.ToArray();
		}
	}
}
