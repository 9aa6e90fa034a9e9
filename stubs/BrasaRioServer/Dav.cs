// Stand-in of the BrasaRio document server for development and tests: documents, folders, properties and versions (WebDAV, DeltaV and the server's own verbs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace BrasaRioServer
{
	public class Dav
	{
		public static readonly XNamespace D = "DAV:";
		public static readonly XNamespace B = "BRASARIO:";
		private static readonly string[] SystemFolders = { "/", "/Contents/", "/Home/", "/Trash/", "/BrasaRioConfig/" };
		private static readonly XName[] LiveNames =
		{
			D + "displayname", D + "creationdate", D + "getlastmodified", D + "getcontentlength", D + "resourcetype", D + "current-user-privilege-set",
			D + "version-name", D + "checked-out", D + "checked-in", D + "creator-displayname", D + "checked-in-user",
			B + "checked-out-user", B + "checked-out-date", B + "documentid", B + "folderid", B + "EmailNotification"
		};
		private readonly Store store;

		public Dav(Store store)
		{
			this.store = store;
		}

		public bool Can(User user, string path, Rights rights) => (store.RightsOf(user, path) & rights) == rights;

		public void Handle(Request r, Response res)
		{
			var node = store.Get(r.Path);
			switch (r.Method)
			{
				case "PUT": Put(r, res, node); return;
				case "MKCOL": MakeCollection(r, res, node); return;
				case "GUIDTOURL": GuidToUrl(r, res); return;
				case "BPROPFIND": BatchPropertyFind(r, res); return;
				case "VERSION-CONTROL" when r.Body.Length > 0: DeepCopy(r, res, node); return;
			}
			if (node == null)
			{
				res.Text(404, "Not found: " + r.Path);
				return;
			}
			if (!Can(r.User, node.Path, Rights.Read))
			{
				res.Text(403, "No read permission on " + node.Path);
				return;
			}
			switch (r.Method)
			{
				case "GET":
				case "HEAD": Get(r, res, node); break;
				case "DELETE": Delete(r, res, node); break;
				case "COPY":
				case "MOVE": CopyOrMove(r, res, node); break;
				case "RENAME": Rename(r, res, node); break;
				case "TRASH": Trash(r, res, node); break;
				case "COMBINE": Combine(r, res, node); break;
				case "PROPFIND": PropertyFind(r, res, node); break;
				case "PROPPATCH": PropertyPatch(r, res, node); break;
				case "VERSION-CONTROL": VersionControl(r, res, node); break;
				case "CHECKOUT":
				case "CHECKIN":
				case "UNCHECKOUT": CheckOutOrIn(r, res, node); break;
				case "REPORT": VersionTree(r, res, node); break;
				default: res.Text(405, "Method not allowed: " + r.Method); break;
			}
		}

		private void Get(Request r, Response res, Node node)
		{
			if (node.IsFolder)
			{
				res.Status = r.Method == "HEAD" ? 200 : 405;
				return;
			}
			var version = r.Version;
			if (version.HasValue && node.Versions.All(v => v.Number != version.Value))
			{
				res.Text(404, "No version " + version + " of " + node.Path);
				return;
			}
			if (r.Method == "GET" && store.OverLimit(r.User) is string reason)
			{
				res.Text(403, reason);
				return;
			}
			if (r.Method == "GET" && !string.IsNullOrEmpty(r.User.Restrictions))
			{
				r.User.Downloads.Add(DateTime.UtcNow);
			}
			res.Status = 200;
			res.ContentType = "application/octet-stream";
			res.Body = File.ReadAllBytes(store.ContentFile(node, version));
		}

		private void Put(Request r, Response res, Node node)
		{
			string parent = Store.Parent(r.Path);
			if (node != null && node.IsFolder || r.Path.EndsWith("/"))
			{
				res.Text(405, "A folder has no content");
				return;
			}
			if (store.Get(parent)?.IsFolder != true)
			{
				res.Text(409, "No folder " + parent);
				return;
			}
			if (!Can(r.User, node?.Path ?? parent, Rights.Write))
			{
				res.Text(403, "No write permission on " + (node?.Path ?? parent));
				return;
			}
			if (node != null && LockedByOther(r, res, node))
			{
				return;
			}
			if (node != null && node.Versions.Any() && node.CheckedOutBy == null)
			{
				res.Text(409, node.Path + " is checked in: check it out first");
				return;
			}
			res.Status = node == null ? 201 : 204;
			store.WriteContent(node ?? store.Add(r.Path, false, r.User.Login), r.Body);
		}

		private void MakeCollection(Request r, Response res, Node node)
		{
			string parent = Store.Parent(r.Path);
			if (node != null)
			{
				res.Text(405, r.Path + " exists");
			}
			else if (store.Get(parent)?.IsFolder != true)
			{
				res.Text(409, "No folder " + parent);
			}
			else if (!Can(r.User, parent, Rights.Write))
			{
				res.Text(403, "No write permission on " + parent);
			}
			else
			{
				store.Add(r.Path, true, r.User.Login);
				res.Status = 201;
			}
		}

		private bool LockedByOther(Request r, Response res, Node node)
		{
			var locked = new[] { node }.Concat(store.Children(node, true)).FirstOrDefault(n => n.CheckedOutBy != null && n.CheckedOutBy != r.User.Login);
			if (locked != null)
			{
				res.Text(423, Uri.EscapeDataString(locked.Path + " is checked out by " + locked.CheckedOutBy));
			}
			return locked != null;
		}

		/// <summary>Removing needs the remove right, and system folders are never removed.</summary>
		private bool MayRemove(Request r, Response res, Node node)
		{
			if (SystemFolders.Contains(node.Path) || !Can(r.User, node.Path, Rights.Remove))
			{
				res.Text(403, Uri.EscapeDataString("No permission to remove " + node.Path));
				return false;
			}
			return !LockedByOther(r, res, node);
		}

		private void Delete(Request r, Response res, Node node)
		{
			if (MayRemove(r, res, node))
			{
				store.Remove(node);
				res.Status = 204;
			}
		}

		private static string Destination(Request r)
		{
			string destination = r.Headers["Destination"] ?? string.Empty;
			if (Uri.TryCreate(destination, UriKind.Absolute, out var uri) && uri.Scheme.StartsWith("http"))
			{
				destination = uri.AbsolutePath;
			}
			return Uri.UnescapeDataString(destination);
		}

		/// <summary>
		/// Checks a target path for a copy, move or rename: a folder to write in, no clash unless overwriting. A move into or
		/// out of the trash, which keeps whole former paths, makes the folders that are missing.
		/// </summary>
		private bool TargetFree(Request r, Response res, Node node, string target, bool overwrite)
		{
			var existing = store.Get(target);
			string parent = Store.Parent(target);
			bool makeParents = r.Method == "MOVE" && (node.Path.StartsWith("/Trash/") || target.StartsWith("/Trash/"));
			if (string.IsNullOrEmpty(target) || parent == null || node.IsFolder && target.TrimEnd('/').StartsWith(node.Path, StringComparison.Ordinal))
			{
				res.Text(403, "Cannot put " + node.Path + " at " + target);
				return false;
			}
			if (existing != null && !overwrite)
			{
				res.Text(412, target + " exists");
				return false;
			}
			if (store.Get(parent) == null ? !makeParents : !store.Get(parent).IsFolder)
			{
				res.Text(409, "No folder " + parent);
				return false;
			}
			if (!Can(r.User, parent, Rights.Write))
			{
				res.Text(403, "No write permission on " + parent);
				return false;
			}
			if (existing != null && existing != node)
			{
				if (!MayRemove(r, res, existing))
				{
					return false;
				}
				store.Remove(existing);
			}
			store.EnsureFolder(parent, r.User.Login);
			return true;
		}

		private void CopyOrMove(Request r, Response res, Node node)
		{
			string target = Destination(r);
			bool overwrite = !string.Equals(r.Headers["Overwrite"], "F", StringComparison.OrdinalIgnoreCase);
			bool existed = store.Get(target) != null;
			if (r.Method == "MOVE" && !MayRemove(r, res, node) || !TargetFree(r, res, node, target, overwrite))
			{
				return;
			}
			if (r.Method == "MOVE")
			{
				store.Move(node, target);
			}
			else
			{
				store.Copy(node, target, r.User.Login, false);
			}
			res.Status = existed ? 204 : 201;
		}

		private void Rename(Request r, Response res, Node node)
		{
			if (RenameTo(r, res, node, Uri.UnescapeDataString(r.Headers["x-brasario-rename_NewName"] ?? string.Empty)))
			{
				res.Status = 200;
			}
		}

		/// <summary>
		/// Renames the object in its folder, as the rename request and a PROPPATCH of DAV:displayname do, or, when not now,
		/// keeps the checked name as the document's NewName for its CHECKIN; false when refused.
		/// </summary>
		private bool RenameTo(Request r, Response res, Node node, string name, bool now = true)
		{
			name = name.Trim('/');
			if (!now && name == Store.Name(node.Path))
			{
				node.NewName = null;
				return true;
			}
			if (name.Length == 0 || name.Contains("/"))
			{
				res.Text(400, "Not a name: " + name);
			}
			else if (MayRemove(r, res, node) && TargetFree(r, res, node, Store.Parent(node.Path) + name + (node.IsFolder ? "/" : string.Empty), false))
			{
				if (now)
				{
					store.Move(node, Store.Parent(node.Path) + name);
				}
				node.NewName = now ? null : name;
				return true;
			}
			return false;
		}

		/// <summary>Moves the object to /Trash/&lt;user&gt;/ under its whole former path, replacing what the trash holds there.</summary>
		private void Trash(Request r, Response res, Node node)
		{
			if (node.Path.StartsWith("/Trash/"))
			{
				res.Text(403, node.Path + " is in the trash");
				return;
			}
			if (MayRemove(r, res, node))
			{
				string target = "/Trash/" + r.User.Login + node.Path;
				store.EnsureFolder(Store.Parent(target), r.User.Login);
				var existing = store.Get(target);
				if (existing != null)
				{
					store.Remove(existing);
				}
				store.Move(node, target);
				res.Status = 200;
			}
		}

		/// <summary>Joins the source into an existing destination: a document becomes its next version, a folder's children are joined one by one.</summary>
		private void Combine(Request r, Response res, Node node)
		{
			var target = store.Get(Destination(r));
			if (target == null || target.IsFolder != node.IsFolder)
			{
				res.Text(409, "Nothing to combine with at " + Destination(r));
			}
			else if (!Can(r.User, target.Path, Rights.Write))
			{
				res.Text(403, "No write permission on " + target.Path);
			}
			else if (!LockedByOther(r, res, target))
			{
				Combine(node, target, r.User.Login);
				res.Status = 204;
			}
		}

		private void Combine(Node source, Node target, string user)
		{
			if (!source.IsFolder)
			{
				store.WriteContent(target, File.ReadAllBytes(store.ContentFile(source, null)));
				foreach (var prop in source.Props)
				{
					target.Props[prop.Key] = prop.Value;
				}
				if (target.Versions.Any() && target.CheckedOutBy == null)
				{
					store.NewVersion(target, user);
				}
				return;
			}
			foreach (var child in store.Children(source, false))
			{
				string path = target.Path + Store.Name(child.Path) + (child.IsFolder ? "/" : string.Empty);
				var existing = store.Get(path);
				if (existing != null && existing.IsFolder == child.IsFolder)
				{
					Combine(child, existing, user);
				}
				else if (existing == null)
				{
					store.Copy(child, path, user, true);
				}
			}
		}

		private void GuidToUrl(Request r, Response res)
		{
			var node = store.ByGuid(r.Text.Trim());
			if (node == null || !Can(r.User, node.Path, Rights.Read))
			{
				res.Text(404, string.Empty);
				return;
			}
			res.Text(200, node.Path);
		}

		private static List<XName> RequestedProperties(XElement root) =>
			root?.Element(D + "prop")?.Elements().Select(e => e.Name).ToList();

		private void PropertyFind(Request r, Response res, Node node)
		{
			var names = RequestedProperties(r.Xml()?.Root);
			var responses = new List<XElement>();
			if (r.Version.HasValue)
			{
				var version = node.Versions.FirstOrDefault(v => v.Number == r.Version.Value);
				if (version == null)
				{
					res.Text(404, "No version " + r.Version + " of " + node.Path);
					return;
				}
				responses.Add(ResponseFor(node, version, names, r.User));
			}
			else
			{
				string depth = r.Headers["Depth"] ?? "infinity";
				responses.Add(ResponseFor(node, null, names, r.User));
				if (depth != "0")
				{
					responses.AddRange(store.Children(node, depth != "1").Where(c => Can(r.User, c.Path, Rights.Read)).Select(c => ResponseFor(c, null, names, r.User)));
				}
			}
			res.Xml(207, Multistatus(responses));
		}

		private void BatchPropertyFind(Request r, Response res)
		{
			var root = r.Xml()?.Root;
			var names = RequestedProperties(root);
			var responses = new List<XElement>();
			foreach (var href in root?.Element(D + "target")?.Elements(D + "href") ?? Enumerable.Empty<XElement>())
			{
				string[] parts = href.Value.Split(new[] { "?version=" }, StringSplitOptions.None);
				var node = store.Get(Uri.UnescapeDataString(parts[0]));
				var version = parts.Length > 1 ? node?.Versions.FirstOrDefault(v => v.Number.ToString() == parts[1]) : null;
				if (node != null && Can(r.User, node.Path, Rights.Read) && (parts.Length == 1 || version != null))
				{
					responses.Add(ResponseFor(node, version, names, r.User));
				}
			}
			if (responses.Any())
			{
				res.Xml(207, Multistatus(responses));
			}
			else
			{
				res.Status = 204;
			}
		}

		/// <summary>
		/// Sets and removes dead properties in the body's order. A live property set to the value it has, or removed, stays as it is;
		/// set to another value it is refused, except each user's own EmailNotification and DAV:displayname, which renames the object
		/// (a document checked out by the caller when it is checked in).
		/// Template_Name set on a folder builds the template in it.
		/// </summary>
		private void PropertyPatch(Request r, Response res, Node node)
		{
			var changes = r.Xml()?.Root?.Elements().Where(e => e.Name == D + "set" || e.Name == D + "remove")
				.SelectMany(e => e.Elements(D + "prop").Elements().Select(p => new { Set = e.Name == D + "set", Prop = p })).ToList();
			if (changes == null)
			{
				res.Text(400, "Expected a propertyupdate");
				return;
			}
			var refused = changes.FirstOrDefault(c => c.Prop.Name != B + "EmailNotification" && c.Prop.Name != D + "displayname" && LiveNames.Contains(c.Prop.Name)
				&& c.Set && Property(node, null, c.Prop.Name, r.User)?.Value != c.Prop.Value);
			if (refused != null)
			{
				res.Text(403, refused.Prop.Name + " cannot be changed");
				return;
			}
			var template = node.IsFolder ? changes.LastOrDefault(c => c.Set && c.Prop.Name == "Template_Name") : null;
			var templateRoot = template == null ? null : TemplateRoot(r.User, template.Prop.Value);
			if (template != null && templateRoot == null)
			{
				res.Text(409, "No readable template " + template.Prop.Value);
				return;
			}
			if (changes.Any(c => c.Prop.Name != B + "EmailNotification") && (!Can(r.User, node.Path, Rights.Write) || LockedByOther(r, res, node)))
			{
				if (res.Status != 423)
				{
					res.Text(403, "No write permission on " + node.Path);
				}
				return;
			}
			var rename = changes.LastOrDefault(c => c.Set && c.Prop.Name == D + "displayname");
			bool atCheckIn = !node.IsFolder && node.CheckedOutBy == r.User.Login;
			if (rename != null && (atCheckIn || rename.Prop.Value != Store.Name(node.Path)) && !RenameTo(r, res, node, rename.Prop.Value, !atCheckIn))
			{
				return;
			}
			foreach (var change in changes.Where(c => c.Prop.Name == B + "EmailNotification" || !LiveNames.Contains(c.Prop.Name)))
			{
				if (change.Prop.Name == B + "EmailNotification")
				{
					node.Subscriptions.Remove(r.User.Login);
					if (change.Set && int.TryParse(change.Prop.Value, out var type) && type != 0)
					{
						node.Subscriptions[r.User.Login] = type;
					}
				}
				else if (change.Set)
				{
					node.Props[change.Prop.Name.ToString()] = string.Concat(change.Prop.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
				}
				else
				{
					node.Props.Remove(change.Prop.Name.ToString());
				}
			}
			if (templateRoot != null)
			{
				Expand(r.User, node, templateRoot);
			}
			res.Xml(207, Multistatus(new[]
			{
				new XElement(D + "response", new XElement(D + "href", Href(node, null)),
					Propstat(changes.Select(c => Element(c.Prop.Name, null)), "HTTP/1.1 200 OK"))
			}));
		}

		/// <summary>The root of a readable template file (the client sends its path escaped); null when there is none.</summary>
		private XElement TemplateRoot(User user, string path)
		{
			var file = store.Get(Uri.UnescapeDataString(path));
			if (file == null || file.IsFolder || !Can(user, file.Path, Rights.Read))
			{
				return null;
			}
			try
			{
				return XDocument.Load(store.ContentFile(file, null)).Root;
			}
			catch (XmlException)
			{
				return null;
			}
		}

		/// <summary>
		/// Gives a folder or document what a template element describes, as the client's template manager writes it: its &lt;properties&gt;
		/// but the empty lists it writes for no columns, document tags or tag order, its &lt;permissions&gt; (a principal and r, w, d, a letters
		/// per &lt;set&gt;), then each &lt;Collection&gt; as a new folder and each &lt;Document&gt; as a copy of its source; a name that is taken is left as it is.
		/// </summary>
		private void Expand(User user, Node node, XElement element)
		{
			foreach (var property in element.Element("properties")?.Elements().Where(p => p.Value.Trim().Length > 0 || p.Descendants().Any(d => d.HasAttributes)) ?? Enumerable.Empty<XElement>())
			{
				node.Props[property.Name.ToString()] = string.Concat(property.Nodes().Select(n => n.ToString(SaveOptions.DisableFormatting)));
			}
			foreach (var set in element.Element("permissions")?.Elements("set") ?? Enumerable.Empty<XElement>())
			{
				string principal = set.Attribute("principal")?.Value, letters = set.Attribute("permission")?.Value ?? string.Empty;
				if (principal == "*" || store.State.Groups.Any(g => g.Name == principal))
				{
					node.Permissions[principal] = (letters.Contains("r") ? Rights.Read : Rights.None) | (letters.Contains("w") ? Rights.Write : Rights.None)
						| (letters.Contains("d") ? Rights.Remove : Rights.None) | (letters.Contains("a") ? Rights.Admin : Rights.None);
				}
			}
			foreach (var child in element.Elements().Where(e => e.Name == "Collection" || e.Name == "Document"))
			{
				string name = child.Attribute("name")?.Value ?? string.Empty;
				string path = node.Path + name + (child.Name == "Collection" ? "/" : string.Empty);
				var source = child.Name == "Document" ? store.Get(Uri.UnescapeDataString(child.Attribute("source")?.Value ?? string.Empty)) : null;
				if (name.Length == 0 || name.Contains("/") || store.Get(path) != null || child.Name == "Document" && (source == null || source.IsFolder || !Can(user, source.Path, Rights.Read)))
				{
					continue;
				}
				Expand(user, source == null ? store.Add(path, true, user.Login) : store.Copy(source, path, user.Login, false), child);
			}
		}

		private void VersionControl(Request r, Response res, Node node)
		{
			if (node.IsFolder)
			{
				res.Text(405, "Folders have no versions");
			}
			else if (!Can(r.User, node.Path, Rights.Write))
			{
				res.Text(403, "No write permission on " + node.Path);
			}
			else
			{
				if (!node.Versions.Any())
				{
					store.NewVersion(node, r.User.Login);
				}
				res.Status = 200;
			}
		}

		/// <summary>VERSION-CONTROL with a version href: makes the request path a copy of that document or folder with all its versions.</summary>
		private void DeepCopy(Request r, Response res, Node node)
		{
			string href = r.Xml()?.Root?.Descendants(D + "href").FirstOrDefault()?.Value;
			var source = href == null ? null : store.Get(Uri.UnescapeDataString(href));
			if (source == null)
			{
				res.Text(404, "No source " + href);
			}
			else if (!Can(r.User, source.Path, Rights.Read))
			{
				res.Text(403, "No read permission on " + source.Path);
			}
			else if (TargetFree(r, res, source, r.Path, false))
			{
				store.Copy(source, r.Path, r.User.Login, true);
				res.Status = 201;
			}
		}

		private void CheckOutOrIn(Request r, Response res, Node node)
		{
			if (!Can(r.User, node.Path, Rights.Write))
			{
				res.Text(403, "No write permission on " + node.Path);
			}
			else if (r.Method == "CHECKOUT")
			{
				if (node.CheckedOutBy != null)
				{
					res.Text(412, node.Path + " is checked out by " + node.CheckedOutBy);
					return;
				}
				node.CheckedOutBy = r.User.Login;
				node.CheckedOutAt = DateTime.UtcNow;
				res.Status = 200;
			}
			else if (node.CheckedOutBy == null)
			{
				res.Text(412, node.Path + " is not checked out");
			}
			else if (node.CheckedOutBy != r.User.Login && !(r.Method == "UNCHECKOUT" && store.IsAdmin(r.User)))
			{
				res.Text(403, node.Path + " is checked out by " + node.CheckedOutBy);
			}
			else
			{
				if (!node.IsFolder && r.Method == "CHECKIN")
				{
					if (node.NewName != null && !RenameTo(r, res, node, node.NewName))
					{
						return;
					}
					store.NewVersion(node, r.User.Login);
				}
				else if (!node.IsFolder)
				{
					store.Revert(node);
					node.NewName = null;
				}
				node.CheckedOutBy = null;
				node.CheckedOutAt = null;
				res.Status = r.Method == "CHECKIN" ? 201 : 200;
			}
		}

		private void VersionTree(Request r, Response res, Node node)
		{
			var root = r.Xml()?.Root;
			if (root?.Name != D + "version-tree")
			{
				res.Text(400, "Only the version-tree report is known");
				return;
			}
			var names = RequestedProperties(root);
			res.Xml(207, Multistatus(node.Versions.Select(v => ResponseFor(node, v, names, r.User))));
		}

		public static XElement Multistatus(IEnumerable<XElement> responses) =>
			new XElement(D + "multistatus", new XAttribute("xmlns", D.NamespaceName), responses);

		private static XElement Propstat(IEnumerable<XElement> properties, string status) =>
			new XElement(D + "propstat", new XElement(D + "prop", properties), new XElement(D + "status", status));

		/// <summary>DAV properties sit in the default namespace; every other one carries its own xmlns.</summary>
		private static XElement Element(XName name, object content) =>
			name.Namespace == D ? new XElement(name, content) : new XElement(name, new XAttribute("xmlns", name.NamespaceName), content);

		public static string Href(Node node, Version version) =>
			string.Join("/", node.Path.Split('/').Select(Uri.EscapeDataString)) + (version == null ? string.Empty : "?version=" + version.Number);

		/// <summary>One response with the asked properties (all of them when names is null): those found with 200, the others with 404.</summary>
		public XElement ResponseFor(Node node, Version version, List<XName> names, User user)
		{
			var all = names ?? LiveNames.Concat((version?.Props ?? node.Props).Keys.Select(k => XName.Get(k))).ToList();
			var values = all.Select(n => new { Name = n, Value = Property(node, version, n, user) }).ToList();
			var response = new XElement(D + "response", new XElement(D + "href", Href(node, version)));
			if (values.Any(v => v.Value != null))
			{
				response.Add(Propstat(values.Where(v => v.Value != null).Select(v => v.Value), "HTTP/1.1 200 OK"));
			}
			if (names != null && values.Any(v => v.Value == null))
			{
				response.Add(Propstat(values.Where(v => v.Value == null).Select(v => Element(v.Name, null)), "HTTP/1.1 404 Not Found"));
			}
			return response;
		}

		/// <summary>A live property computed from the object (or one of its versions), else a dead one stored with it; null when it has none.</summary>
		public XElement Property(Node node, Version version, XName name, User user)
		{
			var last = node.Versions.LastOrDefault();
			object value = null;
			switch (name.NamespaceName + name.LocalName)
			{
				case "DAV:displayname": value = Store.Name(node.Path); break;
				case "DAV:creationdate": value = Iso(node.Created); break;
				case "DAV:getlastmodified": value = (version?.Date ?? node.Modified).ToString("r"); break;
				case "DAV:getcontentlength": value = node.IsFolder ? null : (object)(version?.Length ?? node.Length); break;
				case "DAV:resourcetype": value = node.IsFolder ? new XElement(D + "collection") : (object)string.Empty; break;
				case "DAV:current-user-privilege-set":
					var rights = store.RightsOf(user, node.Path);
					value = new[] { Rights.Read, Rights.Write, Rights.Remove, Rights.Admin }.Where(p => rights.HasFlag(p))
						.Select(p => new XElement(D + "privilege", new XElement(D + (p == Rights.Remove ? "delete" : p.ToString().ToLowerInvariant())))).ToList();
					break;
				case "DAV:version-name": value = version?.Number ?? last?.Number; break;
				case "DAV:checked-out": value = version == null && node.CheckedOutBy != null ? new XElement(D + "href", Href(node, last)) : null; break;
				case "DAV:checked-in": value = version == null && node.CheckedOutBy == null && last != null ? new XElement(D + "href", Href(node, last)) : null; break;
				case "DAV:creator-displayname": value = version?.User ?? node.Creator; break;
				case "DAV:checked-in-user": value = version?.User ?? last?.User; break;
				case "BRASARIO:checked-out-user": value = version == null ? node.CheckedOutBy : null; break;
				case "BRASARIO:checked-out-date": value = version == null && node.CheckedOutAt.HasValue ? Iso(node.CheckedOutAt.Value) : null; break;
				case "BRASARIO:documentid": value = node.IsFolder ? null : node.Guid; break;
				case "BRASARIO:folderid": value = node.IsFolder ? node.Guid : null; break;
				case "BRASARIO:file-name": value = node.IsFolder ? null : Store.Name(node.Path); break;
				case "BRASARIO:folder-name": value = node.IsFolder ? Store.Name(node.Path) : null; break;
				case "BRASARIO:EmailNotification": value = node.Subscriptions.TryGetValue(user.Login, out var type) ? (object)type : null; break;
				default:
					if ((version?.Props ?? node.Props).TryGetValue(name.ToString(), out var inner))
					{
						value = XElement.Parse("<v>" + inner + "</v>").Nodes().ToList();
					}
					break;
			}
			return value == null ? null : Element(name, value);
		}

		public static string Iso(DateTime utc) => utc.ToString("yyyy-MM-ddTHH:mm:ssZ");
	}
}
