// Stand-in of the BrasaRio document server for development and tests: what it stores (objects, versions, users, shares, settings) and how it keeps it in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BrasaRioServer
{
	[Flags]
	public enum Rights
	{
		None = 0,
		Read = 1,
		Write = 2,
		Remove = 4,
		Admin = 8,
		All = Read | Write | Remove | Admin
	}

	public class Node
	{
		public string Path;
		public string Guid;
		public bool IsFolder;
		public DateTime Created;
		public DateTime Modified;
		public string Creator;
		public long Length;
		/// <summary>Dead properties: expanded name ("{ns}name") to the inner XML of the property.</summary>
		public Dictionary<string, string> Props = new Dictionary<string, string>();
		public List<Version> Versions = new List<Version>();
		public string CheckedOutBy;
		public DateTime? CheckedOutAt;
		/// <summary>The name a PROPPATCH gave the document while checked out by its caller; taken at CHECKIN, dropped at UNCHECKOUT.</summary>
		public string NewName;
		/// <summary>The EmailNotification value of each user who subscribed.</summary>
		public Dictionary<string, int> Subscriptions = new Dictionary<string, int>();
		/// <summary>Rights per group ("*" for everyone else); a group not listed inherits from the folders above.</summary>
		public Dictionary<string, Rights> Permissions = new Dictionary<string, Rights>();
	}

	public class Version
	{
		public int Number;
		public DateTime Date;
		public string User;
		public long Length;
		public Dictionary<string, string> Props = new Dictionary<string, string>();
	}

	public class User
	{
		public string Login, Password, FullName, Email, Folder, TotpSecret, Restrictions;
		public bool Inactive, TotpEnabled, Named, AllowSharing;
		public int Level, Authentication = 3;
		public List<string> Groups = new List<string>();
		/// <summary>When the user downloaded, kept while the user has download restrictions.</summary>
		public List<DateTime> Downloads = new List<DateTime>();
	}

	public class Group
	{
		public string Name, Parent;
		public bool IsAdmin, IsProtected;
	}

	public class Share
	{
		public string Id, Path, Title, Recipient, Expires, Hash, Password, Url, User;
		public bool Update, Add, History, HasPassword;
	}

	public class Smtp
	{
		public bool Enabled, ShowRecipients;
		public string Server, Encryption = "default", Name, Password, Test, FromName, From;
		public int Port = 25;
	}

	/// <summary>Server-wide values sent with OPTIONS; edit state.json to change them.</summary>
	public class Settings
	{
		public int Protocol = 2;
		public bool SharingAllowed = true, ShareRequirePassword, SuppressPackages;
		public int ShareExpireMax = 90;
		public string SharePasswordRegex, SharePasswordDescription, CleanOnUpload, PasswordRegex, PasswordRegexWarning, Warning;
		/// <summary>The download restriction profiles an administrator gives users, by name.</summary>
		public string Restrictions = "LICENSE:perday=100,perweek=500,permonth=2000;INSTANCE:perday=28,perweek=28,permonth=28";
		public List<string> Messages = new List<string>();
	}

	public class State
	{
		public List<Node> Nodes = new List<Node>();
		public List<User> Users = new List<User>();
		public List<Group> Groups = new List<Group>();
		public List<Share> Shares = new List<Share>();
		public Smtp Smtp = new Smtp();
		public Settings Settings = new Settings();
		/// <summary>E-mails the server would have sent (it sends none).</summary>
		public List<string> Outbox = new List<string>();
	}

	public class Store
	{
		public const string AdminGroup = "Administrators";
		/// <summary>The definitions of the properties this server computes (and the comment and document tags it keeps) that the client shows as columns and details.</summary>
		private const string SystemTags = @"<MetaTagDefinition>
<metatag tag=""DAV:/displayname"" displayname=""Name""><string/></metatag>
<metatag tag=""DAV:/getcontentlength"" displayname=""Size"" editable=""false""><filesize/></metatag>
<metatag tag=""DAV:/getlastmodified"" displayname=""Modified"" editable=""false""><date/></metatag>
<metatag tag=""DAV:/creationdate"" displayname=""Created"" editable=""false""><date/></metatag>
<metatag tag=""DAV:/creator-displayname"" displayname=""Creator"" editable=""false""><username/></metatag>
<metatag tag=""DAV:/version-name"" displayname=""Version"" editable=""false""><integer/></metatag>
<metatag tag=""DAV:/checked-in-user"" displayname=""Checked in by"" editable=""false""><username/></metatag>
<metatag tag=""BRASARIO:/checked-out-user"" displayname=""Checked out by"" editable=""false""><username/></metatag>
<metatag tag=""BRASARIO:/checked-out-date"" displayname=""Checked out"" editable=""false""><date/></metatag>
<metatag tag=""BRASARIO:/documentid"" displayname=""Document ID"" editable=""false""><string/></metatag>
<metatag tag=""BRASARIO:/file-name"" displayname=""Document name"" editable=""false""><string/></metatag>
<metatag tag=""BRASARIO:/folder-name"" displayname=""Folder name"" editable=""false""><string/></metatag>
<metatag tag=""DAV:/comment"" displayname=""Comment""><string/></metatag>
<metatag tag=""BRASARIO:/filemetatags"" displayname=""Document tags"" viewable=""false""><string/></metatag>
</MetaTagDefinition>";
		private readonly string dataDir;
		private readonly Dictionary<string, Node> nodes = new Dictionary<string, Node>(StringComparer.Ordinal);
		public State State;

		public Store(string dataDir, string adminLogin, string adminPassword)
		{
			this.dataDir = dataDir;
			Directory.CreateDirectory(Path.Combine(dataDir, "blobs"));
			string file = Path.Combine(dataDir, "state.json");
			if (File.Exists(file))
			{
				State = JsonConvert.DeserializeObject<State>(File.ReadAllText(file));
				State.Nodes.ForEach(n => nodes[n.Path] = n);
				return;
			}
			State = new State();
			foreach (var folder in new[] { "/", "/Contents/", "/Home/", "/Trash/", "/BrasaRioConfig/", "/BrasaRioConfig/Images/", "/BrasaRioConfig/MetaTags/",
				"/BrasaRioConfig/Templates/", "/BrasaRioConfig/Views/", "/BrasaRioConfig/Reports/", "/BrasaRioConfig/MasterDocuments/",
				"/BrasaRioConfig/Client Extensions/", "/BrasaRioConfig/Client Extensions/Windows/" })
			{
				Add(folder, true, adminLogin);
			}
			Get("/BrasaRioConfig/").Props["{BRASARIO:}admin-folder"] = "1";
			// "_" marks the system definitions as protected in the tag manager; it adds new tags to UserTags.xml.
			WriteContent(Add("/BrasaRioConfig/MetaTags/_System.xml", false, adminLogin), Encoding.UTF8.GetBytes(SystemTags));
			WriteContent(Add("/BrasaRioConfig/MetaTags/UserTags.xml", false, adminLogin), Encoding.UTF8.GetBytes("<MetaTagDefinition/>"));
			State.Groups.Add(new Group { Name = AdminGroup, IsAdmin = true, IsProtected = true });
			AddUser(new User { Login = adminLogin, Password = adminPassword, FullName = adminLogin, Named = true, AllowSharing = true, Groups = { AdminGroup } });
			Save();
		}

		public void Save()
		{
			State.Nodes = nodes.Values.OrderBy(n => n.Path, StringComparer.Ordinal).ToList();
			string file = Path.Combine(dataDir, "state.json");
			File.WriteAllText(file + ".tmp", JsonConvert.SerializeObject(State, Formatting.Indented));
			if (File.Exists(file))
			{
				File.Delete(file);
			}
			File.Move(file + ".tmp", file);
		}

		public void AddUser(User user)
		{
			State.Users.Add(user);
			foreach (var folder in new[] { "/Home/{0}/", "/Home/{0}/.settings/", "/Home/{0}/.views/", "/Trash/{0}/" })
			{
				string path = string.Format(folder, user.Login);
				if (Get(path) == null)
				{
					Add(path, true, user.Login);
				}
			}
		}

		public User FindUser(string login) => State.Users.FirstOrDefault(u => u.Login == login);

		/// <summary>The user's groups and every group above them.</summary>
		public List<string> GroupsOf(User user)
		{
			var result = new List<string>();
			var pending = new Queue<string>(user.Groups);
			while (pending.Count > 0)
			{
				var name = pending.Dequeue();
				if (result.Contains(name))
				{
					continue;
				}
				result.Add(name);
				var parent = State.Groups.FirstOrDefault(g => g.Name == name)?.Parent;
				if (!string.IsNullOrEmpty(parent))
				{
					pending.Enqueue(parent);
				}
			}
			return result;
		}

		/// <summary>The user's restrictions: the profile of Settings.Restrictions they name (such as "LICENSE:perday=100,perweek=500,permonth=2000"), else as written.</summary>
		public string Limits(User user) =>
			string.IsNullOrEmpty(user.Restrictions) ? user.Restrictions
			: (State.Settings.Restrictions ?? string.Empty).Split(';').FirstOrDefault(p => p.StartsWith(user.Restrictions + ":")) ?? user.Restrictions;

		/// <summary>The user's limits count the downloads of the last 1, 7 and 30 days; the reason when one is reached, else null.</summary>
		public string OverLimit(User user)
		{
			foreach (Match limit in Regex.Matches(Limits(user) ?? string.Empty, "(perday|perweek|permonth)=(\\d+)"))
			{
				int days = limit.Groups[1].Value == "perday" ? 1 : limit.Groups[1].Value == "perweek" ? 7 : 30;
				if (user.Downloads.Count(d => d > DateTime.UtcNow.AddDays(-days)) >= int.Parse(limit.Groups[2].Value))
				{
					return "Download limit reached: " + limit.Value;
				}
			}
			return null;
		}

		public bool IsAdmin(User user) => GroupsOf(user).Any(g => State.Groups.Any(x => x.Name == g && x.IsAdmin));

		/// <summary>
		/// The nearest object (the object itself, then its folders upwards) with an entry for one of the user's groups decides;
		/// failing that, its "*" entry; with no entry anywhere everyone may read, write and remove.
		/// </summary>
		public Rights RightsOf(User user, string path)
		{
			if (IsAdmin(user))
			{
				return Rights.All;
			}
			var groups = GroupsOf(user);
			string at = path;
			while (at != null)
			{
				var node = Get(at);
				if (node != null)
				{
					var own = node.Permissions.Where(p => groups.Contains(p.Key)).ToList();
					if (own.Any())
					{
						return Expand(own.Aggregate(Rights.None, (a, p) => a | p.Value));
					}
					if (node.Permissions.TryGetValue("*", out var everyone))
					{
						return Expand(everyone);
					}
				}
				at = Parent(at);
			}
			return Rights.Read | Rights.Write | Rights.Remove;
		}

		private static Rights Expand(Rights rights) => rights.HasFlag(Rights.Admin) ? Rights.All : rights;

		public static string Parent(string path)
		{
			if (path == "/")
			{
				return null;
			}
			string trimmed = path.TrimEnd('/');
			return trimmed.Substring(0, trimmed.LastIndexOf('/') + 1);
		}

		public static string Name(string path) => path == "/" ? "/" : path.TrimEnd('/').Substring(path.TrimEnd('/').LastIndexOf('/') + 1);

		/// <summary>Finds a path as given, or the same path as a folder or as a file.</summary>
		public Node Get(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			if (nodes.TryGetValue(path, out var node) || nodes.TryGetValue(path + "/", out node) || nodes.TryGetValue(path.TrimEnd('/'), out node))
			{
				return node;
			}
			return null;
		}

		public Node ByGuid(string guid) => nodes.Values.FirstOrDefault(n => n.Guid == guid);

		public IEnumerable<Node> All => nodes.Values;

		/// <summary>The folder's children, or with deep its whole subtree, without the folder itself.</summary>
		public List<Node> Children(Node folder, bool deep) =>
			!folder.IsFolder ? new List<Node>() :
			nodes.Values.Where(n => n.Path != folder.Path && n.Path.StartsWith(folder.Path, StringComparison.Ordinal) && (deep || Parent(n.Path) == folder.Path))
				.OrderBy(n => n.Path, StringComparer.Ordinal).ToList();

		public Node Add(string path, bool folder, string user)
		{
			if (folder && !path.EndsWith("/"))
			{
				path += "/";
			}
			var now = DateTime.UtcNow;
			var node = new Node { Path = path, Guid = System.Guid.NewGuid().ToString(), IsFolder = folder, Created = now, Modified = now, Creator = user };
			nodes[path] = node;
			return node;
		}

		/// <summary>Makes every missing folder of a folder path.</summary>
		public Node EnsureFolder(string path, string user)
		{
			var node = Get(path);
			if (node != null)
			{
				return node;
			}
			EnsureFolder(Parent(path), user);
			return Add(path, true, user);
		}

		public void Remove(Node node)
		{
			foreach (var n in Children(node, true).Concat(new[] { node }))
			{
				nodes.Remove(n.Path);
				if (!n.IsFolder && Directory.Exists(BlobDir(n)))
				{
					Directory.Delete(BlobDir(n), true);
				}
			}
		}

		/// <summary>Moves a node and its subtree to a new path (the target's parent must exist).</summary>
		public void Move(Node node, string target)
		{
			if (node.IsFolder && !target.EndsWith("/"))
			{
				target += "/";
			}
			string old = node.Path;
			foreach (var n in Children(node, true).Concat(new[] { node }).ToList())
			{
				nodes.Remove(n.Path);
				n.Path = target + n.Path.Substring(old.Length);
				nodes[n.Path] = n;
			}
		}

		/// <summary>Copies a node and its subtree with new guids; withHistory keeps every version, otherwise a versioned file starts again at version 1.</summary>
		public Node Copy(Node node, string target, string user, bool withHistory)
		{
			if (node.IsFolder && !target.EndsWith("/"))
			{
				target += "/";
			}
			Node copy = null;
			foreach (var n in new[] { node }.Concat(Children(node, true)).ToList())
			{
				var c = Add(target + n.Path.Substring(node.Path.Length), n.IsFolder, user);
				c.Props = new Dictionary<string, string>(n.Props);
				c.Length = n.Length;
				c.Permissions = new Dictionary<string, Rights>(n.Permissions);
				if (!n.IsFolder)
				{
					File.Copy(ContentFile(n, null), ContentFile(c, null), true);
					if (withHistory)
					{
						foreach (var v in n.Versions)
						{
							File.Copy(ContentFile(n, v.Number), ContentFile(c, v.Number), true);
							c.Versions.Add(new Version { Number = v.Number, Date = v.Date, User = v.User, Length = v.Length, Props = new Dictionary<string, string>(v.Props) });
						}
					}
					else if (n.Versions.Any())
					{
						NewVersion(c, user);
					}
				}
				copy = copy ?? c;
			}
			return copy;
		}

		private string BlobDir(Node node) => Path.Combine(dataDir, "blobs", node.Guid);

		/// <summary>The file holding the working content, or that of a version.</summary>
		public string ContentFile(Node node, int? version)
		{
			Directory.CreateDirectory(BlobDir(node));
			string file = Path.Combine(BlobDir(node), version.HasValue ? "v" + version.Value : "current");
			if (!version.HasValue && !File.Exists(file))
			{
				File.WriteAllBytes(file, new byte[0]);
			}
			return file;
		}

		public void WriteContent(Node node, byte[] content)
		{
			File.WriteAllBytes(ContentFile(node, null), content);
			node.Length = content.Length;
			node.Modified = DateTime.UtcNow;
		}

		/// <summary>Records the working content and dead properties as the next version.</summary>
		public Version NewVersion(Node node, string user)
		{
			var version = new Version { Number = node.Versions.Count + 1, Date = DateTime.UtcNow, User = user, Length = node.Length, Props = new Dictionary<string, string>(node.Props) };
			File.Copy(ContentFile(node, null), ContentFile(node, version.Number), true);
			node.Versions.Add(version);
			return version;
		}

		/// <summary>Puts back the content and dead properties of the last version.</summary>
		public void Revert(Node node)
		{
			var last = node.Versions.LastOrDefault();
			if (last != null)
			{
				File.Copy(ContentFile(node, last.Number), ContentFile(node, null), true);
				node.Length = last.Length;
				node.Props = new Dictionary<string, string>(last.Props);
				node.Modified = last.Date;
			}
		}
	}
}
