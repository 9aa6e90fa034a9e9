// Stand-in of the BrasaRio document server for development and tests: the ADMIN commands (users, groups, permissions, licence), SMTP settings, shares and subscriptions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BrasaRioServer
{
	public class Admin
	{
		private readonly Store store;
		private readonly Dav dav;
		private readonly Func<string> rootUrl;

		public Admin(Store store, Dav dav, Func<string> rootUrl)
		{
			this.store = store;
			this.dav = dav;
			this.rootUrl = rootUrl;
		}

		private static string Flag(bool value) => value ? "1" : "0";

		private static bool Flag(XElement element, string name) => element?.Attribute(name)?.Value == "1";

		private static string Attr(XElement element, string name) => element?.Attribute(name)?.Value;

		/// <summary>Body &lt;BRASARIOADMIN-2.0&gt;&lt;command .../&gt;; the answer is &lt;AdminResponse&gt;&lt;command ok="1"&gt;...; a refusal is an HTTP error with its reason.</summary>
		public void Command(Request r, Response res)
		{
			var command = r.Xml()?.Root;
			command = command?.Name == "BRASARIOADMIN-2.0" ? command.Elements().FirstOrDefault() : null;
			if (command == null)
			{
				res.Text(400, "Expected a BRASARIOADMIN-2.0 command");
				return;
			}
			string name = command.Name.LocalName;
			var answer = new XElement(name, new XAttribute("ok", "1"));
			bool isAdmin = store.IsAdmin(r.User);
			string error = null;
			if (!isAdmin && name != "getGroupsAndUsers" && name != "modifyUser" && name != "getPermissions" && name != "setPermissions")
			{
				res.Text(403, "Only an administrator may " + name);
				return;
			}
			switch (name)
			{
				case "getGroupsAndUsers": GroupsAndUsers(r.User, isAdmin, answer); break;
				case "createUser": error = CreateUser(command); break;
				case "modifyUser": error = ModifyUser(r.User, isAdmin, command); break;
				case "deleteUser": error = DeleteUser(r.User, Attr(command, "userName")); break;
				case "resetUser": error = Find(Attr(command, "userName"), u => u.Downloads.Clear()); break;
				case "sendTOTPemail": error = Find(Attr(command, "userName"), SendTotp); break;
				case "createGroup": error = CreateGroup(Attr(command, "groupName"), Attr(command, "parentGroup")); break;
				case "deleteGroup": error = DeleteGroup(Attr(command, "groupName")); break;
				case "modifyUserGroups": error = ModifyUserGroups(command); break;
				case "getPermissions": error = GetPermissions(r.User, Attr(command, "path"), answer); break;
				case "setPermissions": error = SetPermissions(r.User, command); break;
				case "getLicence":
					// There is no licence service behind this stand-in: it holds no licence and grants none.
					answer.Add(new XElement("LicenceInfo", new XAttribute("application", "BrasaRio"), new XAttribute("key", string.Empty), new XAttribute("expiryDate", string.Empty),
						new[] { "computerSerialNumber", "brasarioSerialNumber", "others", "ports", "version" }.Select(a => new XAttribute(a, string.Empty)),
						new[] { "floatingFullUsers", "floatingLevel2Users", "maximumDiskSpace", "maximumDocuments", "namedFullUsers", "namedLevel2Users" }.Select(a => new XAttribute(a, "0"))));
					break;
				case "modifyLicence":
					answer.Add(new XElement("SimpleInfo", new XAttribute("Message", "Licences cannot be changed: this server has no licence service.")));
					break;
				default: error = "400 Unknown command " + name; break;
			}
			if (error != null)
			{
				res.Text(int.Parse(error.Substring(0, 3)), error.Substring(4));
				return;
			}
			res.Xml(200, new XElement("AdminResponse", answer));
		}

		private void GroupsAndUsers(User me, bool isAdmin, XElement answer)
		{
			var users = isAdmin ? store.State.Users : store.State.Users.Where(u => u == me).ToList();
			var groups = isAdmin ? store.State.Groups : store.State.Groups.Where(g => store.GroupsOf(me).Contains(g.Name)).ToList();
			answer.Add(groups.Select(g => new XElement("Group", new XAttribute("name", g.Name), new XAttribute("isAdmin", Flag(g.IsAdmin)), new XAttribute("isProtected", Flag(g.IsProtected)))));
			answer.Add(users.Select(u => new XElement("User",
				new XAttribute("login", u.Login), new XAttribute("fullName", u.FullName ?? string.Empty), new XAttribute("emailAddress", u.Email ?? string.Empty),
				new XAttribute("folder", u.Folder ?? string.Empty), new XAttribute("inactive", Flag(u.Inactive)), new XAttribute("totpEnabled", Flag(u.TotpEnabled)),
				new XAttribute("named", Flag(u.Named)), new XAttribute("allowSharing", Flag(u.AllowSharing)), new XAttribute("restrictions", u.Restrictions ?? string.Empty),
				new XAttribute("level", u.Level), new XAttribute("authentication", u.Authentication),
				new XElement("groups", u.Groups.Select(g => new XElement("group", new XAttribute("name", g)))))));
		}

		private string Find(string login, Action<User> action)
		{
			var user = store.FindUser(login);
			if (user == null)
			{
				return "404 No user " + login;
			}
			action(user);
			return null;
		}

		private string CheckPassword(string password) =>
			string.IsNullOrEmpty(password) ? "400 A password is needed"
			: !string.IsNullOrEmpty(store.State.Settings.PasswordRegex) && !Regex.IsMatch(password, store.State.Settings.PasswordRegex) ? "400 The password does not follow the password rule"
			: null;

		/// <summary>Copies the fields of a &lt;user&gt; element; an empty password or TOTP secret keeps the old one.</summary>
		private string Apply(User user, XElement element, bool isAdmin)
		{
			string password = Attr(element, "password");
			if (!string.IsNullOrEmpty(password) || string.IsNullOrEmpty(user.Password))
			{
				var error = CheckPassword(password);
				if (error != null)
				{
					return error;
				}
				user.Password = password;
			}
			user.FullName = Attr(element, "fullName");
			user.Email = Attr(element, "emailAddress");
			if (!isAdmin)
			{
				return null;
			}
			string secret = Attr(element, "totpSecret");
			user.TotpSecret = string.IsNullOrEmpty(secret) ? user.TotpSecret : secret.ToUpperInvariant();
			user.TotpEnabled = Flag(element, "totpEnabled");
			if (user.TotpEnabled && (string.IsNullOrEmpty(user.TotpSecret) || !Regex.IsMatch(user.TotpSecret, "^[A-Z2-7]+=*$")))
			{
				return "400 TOTP needs a Base32 secret";
			}
			user.Inactive = Flag(element, "inactive");
			user.Named = Flag(element, "named");
			user.AllowSharing = Flag(element, "allowSharing");
			user.Restrictions = Attr(element, "restrictions");
			int.TryParse(Attr(element, "level"), out user.Level);
			user.Authentication = int.TryParse(Attr(element, "authentication"), out var authentication) && authentication > 0 ? authentication : 3;
			string folder = Attr(element, "newFolder");
			if (!string.IsNullOrEmpty(folder))
			{
				user.Folder = folder.EndsWith("/") ? folder : folder + "/";
				store.EnsureFolder(user.Folder, user.Login);
			}
			return null;
		}

		private string CreateUser(XElement command)
		{
			var element = command.Element("user");
			string login = Attr(element, "login");
			string group = Attr(command, "parentGroup");
			if (string.IsNullOrEmpty(login) || login.Contains("/") || store.FindUser(login) != null)
			{
				return "409 The login is empty or taken: " + login;
			}
			if (!string.IsNullOrEmpty(group) && store.State.Groups.All(g => g.Name != group))
			{
				return "400 No group " + group;
			}
			var user = new User { Login = login };
			var error = Apply(user, element, true);
			if (error == null)
			{
				if (!string.IsNullOrEmpty(group))
				{
					user.Groups.Add(group);
				}
				store.AddUser(user);
			}
			return error;
		}

		/// <summary>An administrator changes any account (and may rename it); a user changes only their own password, name and e-mail address.</summary>
		private string ModifyUser(User me, bool isAdmin, XElement command)
		{
			string original = Attr(command, "originalLogin");
			var user = store.FindUser(original);
			var element = command.Element("user");
			string login = Attr(element, "login");
			if (user == null)
			{
				return "404 No user " + original;
			}
			if (!isAdmin && user != me)
			{
				return "403 Only an administrator may change another user";
			}
			if (isAdmin && !string.IsNullOrEmpty(login) && login != user.Login)
			{
				if (store.FindUser(login) != null || login.Contains("/"))
				{
					return "409 The login is taken: " + login;
				}
				user.Login = login;
			}
			return Apply(user, element, isAdmin);
		}

		private string DeleteUser(User me, string login)
		{
			if (login == me.Login)
			{
				return "400 You cannot delete yourself";
			}
			return Find(login, u => store.State.Users.Remove(u));
		}

		/// <summary>Records the e-mail with the user's TOTP secret (this server sends no mail).</summary>
		private void SendTotp(User user)
		{
			store.State.Outbox.Add(DateTime.UtcNow.ToString("u") + " To: " + user.Email + " Subject: BrasaRio one-time codes Body: otpauth://totp/BrasaRio:" + Uri.EscapeDataString(user.Login) + "?secret=" + user.TotpSecret);
		}

		private string CreateGroup(string name, string parent)
		{
			if (string.IsNullOrEmpty(name) || name == "*" || store.State.Groups.Any(g => g.Name == name))
			{
				return "409 The group name is empty or taken: " + name;
			}
			if (!string.IsNullOrEmpty(parent) && store.State.Groups.All(g => g.Name != parent))
			{
				return "400 No group " + parent;
			}
			store.State.Groups.Add(new Group { Name = name, Parent = string.IsNullOrEmpty(parent) ? null : parent });
			return null;
		}

		private string DeleteGroup(string name)
		{
			var group = store.State.Groups.FirstOrDefault(g => g.Name == name);
			if (group == null)
			{
				return "404 No group " + name;
			}
			if (group.IsProtected)
			{
				return "403 The group " + name + " is protected";
			}
			store.State.Groups.Remove(group);
			store.State.Groups.Where(g => g.Parent == name).ToList().ForEach(g => g.Parent = group.Parent);
			store.State.Users.ForEach(u => u.Groups.Remove(name));
			store.All.ToList().ForEach(n => n.Permissions.Remove(name));
			return null;
		}

		private string ModifyUserGroups(XElement command)
		{
			var added = command.Elements("addedGroups").Select(e => e.Value).ToList();
			var unknown = added.FirstOrDefault(g => store.State.Groups.All(x => x.Name != g));
			if (unknown != null)
			{
				return "400 No group " + unknown;
			}
			return Find(Attr(command, "user"), user =>
			{
				user.Groups.AddRange(added.Where(g => !user.Groups.Contains(g)).Distinct());
				command.Elements("removedGroups").ToList().ForEach(e => user.Groups.Remove(e.Value));
			});
		}

		/// <summary>Every group and "*": its own entry on the folder or document, or (inherited="1") the rights it has there from above.</summary>
		private string GetPermissions(User me, string path, XElement answer)
		{
			var node = path == null ? null : store.Get(Uri.UnescapeDataString(path));
			if (node == null)
			{
				return "404 No object " + path;
			}
			if (!dav.Can(me, node.Path, Rights.Read))
			{
				return "403 No read permission on " + node.Path;
			}
			var list = new XElement("GroupPermissions");
			foreach (var group in store.State.Groups.Select(g => g.Name).Concat(new[] { "*" }))
			{
				var rights = Rights.None;
				bool own = node.Permissions.TryGetValue(group, out rights);
				if (!own)
				{
					rights = store.RightsOf(new User { Login = "?", Groups = group == "*" ? new List<string>() : new List<string> { group } }, node.Path);
				}
				list.Add(new XElement("permissions", new XAttribute("name", group), new XAttribute("isAdmin", Flag(store.State.Groups.Any(g => g.Name == group && g.IsAdmin))),
					new XAttribute("read", Flag(rights.HasFlag(Rights.Read))), new XAttribute("write", Flag(rights.HasFlag(Rights.Write))),
					new XAttribute("remove", Flag(rights.HasFlag(Rights.Remove))), new XAttribute("admin", Flag(rights.HasFlag(Rights.Admin))), new XAttribute("inherited", Flag(!own))));
			}
			answer.Add(list);
			return null;
		}

		/// <summary>Sets or (inherited="1") clears the listed groups' entries on a folder or document; needs the admin right there.</summary>
		private string SetPermissions(User me, XElement command)
		{
			string path = Attr(command, "path");
			var node = path == null ? null : store.Get(Uri.UnescapeDataString(path));
			if (node == null)
			{
				return "404 No object " + path;
			}
			if (!dav.Can(me, node.Path, Rights.Admin))
			{
				return "403 No admin permission on " + node.Path;
			}
			var entries = command.Element("GroupPermissions")?.Elements("permissions").ToList() ?? new List<XElement>();
			var unknown = entries.Select(e => Attr(e, "name")).FirstOrDefault(g => g != "*" && store.State.Groups.All(x => x.Name != g));
			if (unknown != null || entries.Any(e => Attr(e, "name") == null))
			{
				return "400 No group " + unknown;
			}
			foreach (var entry in entries)
			{
				string group = Attr(entry, "name");
				node.Permissions.Remove(group);
				if (!Flag(entry, "inherited"))
				{
					node.Permissions[group] = (Flag(entry, "read") ? Rights.Read : Rights.None) | (Flag(entry, "write") ? Rights.Write : Rights.None)
						| (Flag(entry, "remove") ? Rights.Remove : Rights.None) | (Flag(entry, "admin") ? Rights.Admin : Rights.None);
				}
			}
			return null;
		}

		/// <summary>SMTPGET answers the stored &lt;SMTP-Config&gt;; SMTPSET checks and stores one; SMTPTEST only checks the one it is given (it sends nothing).</summary>
		public void Smtp(Request r, Response res)
		{
			if (!store.IsAdmin(r.User))
			{
				res.Text(403, "Only an administrator may see the e-mail settings");
				return;
			}
			var smtp = store.State.Smtp;
			if (r.Method == "SMTPGET")
			{
				res.Xml(200, new XElement("SMTP-Config", smtp.Enabled ? new XElement("enabled") : null, smtp.ShowRecipients ? new XElement("show-recipients") : null,
					new XElement("server", smtp.Server), new XElement("port", smtp.Port), new XElement("encryption", smtp.Encryption), new XElement("name", smtp.Name),
					new XElement("password", smtp.Password), new XElement("test", smtp.Test), new XElement("fromname", smtp.FromName), new XElement("from", smtp.From)));
				return;
			}
			var config = r.Xml()?.Root;
			if (config?.Name != "SMTP-Config")
			{
				res.Text(400, "Expected an SMTP-Config");
				return;
			}
			int.TryParse(config.Element("port")?.Value, out var port);
			var given = new Smtp
			{
				Enabled = config.Element("enabled") != null, ShowRecipients = config.Element("show-recipients") != null, Server = config.Element("server")?.Value, Port = port,
				Encryption = config.Element("encryption")?.Value, Name = config.Element("name")?.Value, Password = config.Element("password")?.Value,
				Test = config.Element("test")?.Value, FromName = config.Element("fromname")?.Value, From = config.Element("from")?.Value,
			};
			string problem = Check(given, r.Method == "SMTPTEST");
			if (r.Method == "SMTPTEST")
			{
				res.Xml(200, new XElement("SMTP-TestResponse", new XAttribute("success", Flag(problem == null)), new XAttribute("reason", problem ?? string.Empty)));
			}
			else if (problem != null && given.Enabled)
			{
				res.Text(400, problem);
			}
			else
			{
				store.State.Smtp = given;
				res.Status = 200;
			}
		}

		private static string Check(Smtp smtp, bool test)
		{
			const string email = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
			if (string.IsNullOrEmpty(smtp.Server) || Uri.CheckHostName(smtp.Server) == UriHostNameType.Unknown)
			{
				return "The SMTP server is not a host name";
			}
			if (smtp.Port < 1 || smtp.Port > 65535)
			{
				return "The port is not between 1 and 65535";
			}
			if (!new[] { "none", "ssl", "default" }.Contains(smtp.Encryption))
			{
				return "Unknown encryption " + smtp.Encryption;
			}
			if (!Regex.IsMatch(smtp.From ?? string.Empty, email))
			{
				return "The sender is not an e-mail address";
			}
			if (!string.IsNullOrEmpty(smtp.Name) && string.IsNullOrEmpty(smtp.Password))
			{
				return "A user name needs a password";
			}
			return test && !Regex.IsMatch(smtp.Test ?? string.Empty, email) ? "The test address is not an e-mail address" : null;
		}

		private static XElement ShareElement(Share s) =>
			new XElement("share", new XAttribute("id", s.Id), new XAttribute("path", s.Path ?? string.Empty), new XAttribute("title", s.Title ?? string.Empty),
				new XAttribute("recipient", s.Recipient ?? string.Empty), new XAttribute("expires", s.Expires ?? string.Empty), new XAttribute("url", s.Url),
				new XAttribute("user", s.User), new XAttribute("hash", s.Hash), new XAttribute("update", Flag(s.Update)), new XAttribute("add", Flag(s.Add)),
				new XAttribute("history", Flag(s.History)), new XAttribute("has-password", Flag(s.HasPassword)), s.HasPassword ? new XAttribute("password", s.Password) : null);

		/// <summary>A DM01 share password: "DM01" + base64 (no padding) of 0x10, a 16-byte salt and SHA1(salt + password).</summary>
		public static bool IsDm01(string value)
		{
			if (value == null || !value.StartsWith("DM01"))
			{
				return false;
			}
			string base64 = value.Substring(4);
			try
			{
				var bytes = Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
				return bytes.Length == 37 && bytes[0] == 16;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		/// <summary>LISTSHARES lists the user's shares (all for an administrator); SETSHARE on the shared object's path makes or changes one and answers it; DELETESHARE removes one.</summary>
		public void Shares(Request r, Response res)
		{
			bool isAdmin = store.IsAdmin(r.User);
			if (r.Method == "LISTSHARES")
			{
				res.Xml(200, new XElement("shares", store.State.Shares.Where(s => isAdmin || s.User == r.User.Login).Select(ShareElement)));
				return;
			}
			var given = r.Xml()?.Root;
			if (given?.Name != "share")
			{
				res.Text(400, "Expected a share");
				return;
			}
			var share = store.State.Shares.FirstOrDefault(s => !string.IsNullOrEmpty(Attr(given, "hash")) && s.Hash == Attr(given, "hash") || !string.IsNullOrEmpty(Attr(given, "id")) && s.Id == Attr(given, "id"));
			if (share != null && share.User != r.User.Login && !isAdmin)
			{
				res.Text(403, "The share is another user's");
				return;
			}
			if (r.Method == "DELETESHARE")
			{
				if (share == null)
				{
					res.Text(404, "No such share");
					return;
				}
				store.State.Shares.Remove(share);
				res.Status = 200;
				return;
			}
			var settings = store.State.Settings;
			var node = store.Get(r.Path);
			bool hasPassword = Flag(given, "has-password");
			string password = Attr(given, "password") ?? (hasPassword ? share?.Password : null);
			bool expires = DateTime.TryParseExact(Attr(given, "expires"), "yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiry)
				|| DateTime.TryParse(Attr(given, "expires"), CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry);
			string problem =
				node == null ? "404 No object " + r.Path
				: !dav.Can(r.User, node.Path, Rights.Read) ? "403 No read permission on " + node.Path
				: !settings.SharingAllowed || !r.User.AllowSharing ? "403 Sharing is not allowed"
				: hasPassword && !IsDm01(password) ? "400 The share password is not a DM01 hash"
				: settings.ShareRequirePassword && !hasPassword ? "400 A share needs a password"
				: !expires || expiry > DateTime.Now.AddDays(settings.ShareExpireMax + 1) ? "400 A share expires within " + settings.ShareExpireMax + " days"
				: null;
			if (problem != null)
			{
				res.Text(int.Parse(problem.Substring(0, 3)), problem.Substring(4));
				return;
			}
			if (share == null)
			{
				var bytes = new byte[12];
				using (var random = RandomNumberGenerator.Create())
				{
					random.GetBytes(bytes);
				}
				share = new Share { Id = Guid.NewGuid().ToString("N"), Hash = string.Concat(bytes.Select(b => b.ToString("x2"))), User = r.User.Login };
				share.Url = rootUrl() + "share/" + share.Hash;
				store.State.Shares.Add(share);
			}
			share.Path = Dav.Href(node, null);
			share.Title = Attr(given, "title");
			share.Recipient = Attr(given, "recipient");
			share.Expires = Attr(given, "expires");
			share.Update = Flag(given, "update");
			share.Add = Flag(given, "add");
			share.History = Flag(given, "history");
			share.HasPassword = hasPassword;
			share.Password = hasPassword ? password : null;
			res.Xml(200, ShareElement(share));
		}

		/// <summary>The objects the user subscribed to, with their display name and EmailNotification value.</summary>
		public void Notifications(Request r, Response res)
		{
			var names = new List<XName> { Dav.D + "displayname", Dav.B + "EmailNotification" };
			res.Xml(207, Dav.Multistatus(store.All.Where(n => n.Subscriptions.ContainsKey(r.User.Login) && dav.Can(r.User, n.Path, Rights.Read))
				.OrderBy(n => n.Path, StringComparer.Ordinal).Select(n => dav.ResponseFor(n, null, names, r.User))));
		}
	}
}
