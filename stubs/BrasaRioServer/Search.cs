// Stand-in of the BrasaRio document server for development and tests: SEARCH (WebDAV basicsearch) and run-report ($simplesearch$ and the report files' small SQL).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace BrasaRioServer
{
	public class Search
	{
		private static readonly XNamespace D = Dav.D;
		private readonly Store store;
		private readonly Dav dav;
		private readonly Func<string, string> userOfNonce;

		public Search(Store store, Dav dav, Func<string, string> userOfNonce)
		{
			this.store = store;
			this.dav = dav;
			this.userOfNonce = userOfNonce;
		}

		public void Find(Request r, Response res)
		{
			var search = r.Xml()?.Root?.Element(D + "basicsearch");
			if (search == null)
			{
				res.Text(400, "Expected a basicsearch");
				return;
			}
			var names = search.Element(D + "select")?.Element(D + "prop")?.Elements().Select(e => e.Name).ToList();
			var scope = search.Element(D + "from")?.Element(D + "scope");
			string href = scope?.Element(D + "href")?.Value;
			var folder = store.Get(string.IsNullOrEmpty(href) ? r.Path : Uri.UnescapeDataString(href));
			if (folder == null || !dav.Can(r.User, folder.Path, Rights.Read))
			{
				res.Text(folder == null ? 404 : 403, "No readable scope " + href);
				return;
			}
			string depth = scope?.Element(D + "depth")?.Value ?? "infinity";
			List<Node> found;
			try
			{
				var where = search.Element(D + "where")?.Elements().FirstOrDefault();
				found = (depth == "0" ? new List<Node> { folder } : store.Children(folder, depth != "1"))
					.Where(n => dav.Can(r.User, n.Path, Rights.Read) && (where == null || Match(where, n, r.User))).ToList();
			}
			catch (FormatException e)
			{
				res.Text(400, e.Message);
				return;
			}
			IOrderedEnumerable<Node> ordered = null;
			foreach (var order in search.Element(D + "orderby")?.Elements(D + "order") ?? Enumerable.Empty<XElement>())
			{
				var name = order.Element(D + "prop")?.Elements().FirstOrDefault()?.Name;
				var comparer = Comparer<string>.Create((a, b) => Compare(null, a, b, order.Attribute("caseless")?.Value != "no") ?? 0);
				Func<Node, string> key = n => name == null ? null : dav.Property(n, null, name, r.User)?.Value;
				bool descending = order.Element(D + "descending") != null;
				ordered = ordered == null
					? descending ? found.OrderByDescending(key, comparer) : found.OrderBy(key, comparer)
					: descending ? ordered.ThenByDescending(key, comparer) : ordered.ThenBy(key, comparer);
			}
			found = ordered?.ToList() ?? found;
			if (!found.Any())
			{
				res.Status = 204;
				return;
			}
			var responses = found.Select(n => dav.ResponseFor(n, null, names, r.User)).ToList();
			if (int.TryParse(search.Element(D + "limit")?.Element(D + "nresults")?.Value, out var limit) && limit < responses.Count)
			{
				// The root with no properties after the results tells the client there are more.
				responses = responses.Take(limit).Concat(new[] { new XElement(D + "response", new XElement(D + "href", "/")) }).ToList();
			}
			res.Xml(207, Dav.Multistatus(responses));
		}

		private bool Match(XElement condition, Node node, User user)
		{
			string Value() => dav.Property(node, null, condition.Element(D + "prop")?.Elements().FirstOrDefault()?.Name ?? D + "displayname", user)?.Value;
			var literal = condition.Element(D + "literal") ?? condition.Element(D + "typed-literal");
			bool caseless = condition.Attribute("caseless")?.Value != "no";
			switch (condition.Name.LocalName)
			{
				case "and": return condition.Elements().All(c => Match(c, node, user));
				case "or": return condition.Elements().Any(c => Match(c, node, user));
				case "not": return !condition.Elements().All(c => Match(c, node, user));
				case "is-collection": return node.IsFolder;
				case "is-defined": return Value() != null;
				case "contains": return Contains(node, condition.Value);
				case "like": return Value() != null && Like(Value(), literal?.Value ?? string.Empty, caseless);
				case "eq": return Compare(literal?.Attribute("type")?.Value, Value(), literal?.Value, caseless) == 0;
				case "gt": return Compare(literal?.Attribute("type")?.Value, Value(), literal?.Value, caseless) > 0;
				case "gte": return Compare(literal?.Attribute("type")?.Value, Value(), literal?.Value, caseless) >= 0;
				case "lt": return Compare(literal?.Attribute("type")?.Value, Value(), literal?.Value, caseless) < 0;
				case "lte": return Compare(literal?.Attribute("type")?.Value, Value(), literal?.Value, caseless) <= 0;
				default: throw new FormatException("Unknown search operator " + condition.Name.LocalName);
			}
		}

		public static bool Like(string value, string pattern, bool caseless) =>
			Regex.IsMatch(value, "^" + Regex.Escape(pattern).Replace("%", ".*").Replace("_", ".") + "$", (caseless ? RegexOptions.IgnoreCase : RegexOptions.None) | RegexOptions.Singleline);

		/// <summary>Compares as the literal's type says (numbers, dates, booleans, text), or as numbers, then dates, then text when it names none; null when a side does not read as that type.</summary>
		private static int? Compare(string type, string a, string b, bool caseless)
		{
			if (a == null || b == null)
			{
				return null;
			}
			bool any = string.IsNullOrEmpty(type);
			if (type == "int" || type == "float" || any)
			{
				if (decimal.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && decimal.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
				{
					return x.CompareTo(y);
				}
				if (!any)
				{
					return null;
				}
			}
			if (type == "dateTime" || any)
			{
				if (Date(a, out var x) && Date(b, out var y))
				{
					return x.CompareTo(y);
				}
				if (!any)
				{
					return null;
				}
			}
			if (type == "boolean")
			{
				return Bool(a).CompareTo(Bool(b));
			}
			return string.Compare(a, b, caseless ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		private static bool Bool(string value) => value == "1" || value == "t" || value.Equals("true", StringComparison.OrdinalIgnoreCase);

		private static bool Date(string value, out DateTime date) =>
			DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date);

		/// <summary>Content search over the name and the text of a document: "a phrase", any|word, or all words.</summary>
		private bool Contains(Node node, string query)
		{
			query = query.Trim();
			string text = Store.Name(node.Path);
			if (!node.IsFolder && node.Length < 10 * 1024 * 1024)
			{
				var bytes = File.ReadAllBytes(store.ContentFile(node, null));
				if (!bytes.Take(8000).Contains((byte)0))
				{
					text += "\n" + Encoding.UTF8.GetString(bytes);
				}
			}
			bool Has(string term) => text.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;
			if (query.Length > 1 && query.StartsWith("\"") && query.EndsWith("\""))
			{
				return Has(query.Trim('"'));
			}
			if (query.Contains("|"))
			{
				return query.Split('|').Where(t => t.Trim().Length > 0).Any(t => Has(t.Trim()));
			}
			return query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).All(Has);
		}

		private class Column
		{
			public string Name, Type;
			public Func<Node, object> Value;
		}

		private static readonly Column[] Columns =
		{
			new Column { Name = "name", Type = "text", Value = n => Store.Name(n.Path) },
			new Column { Name = "type", Type = "text", Value = n => n.IsFolder ? "folder" : "document" },
			new Column { Name = "path", Type = "text", Value = n => n.Path },
			new Column { Name = "size", Type = "int", Value = n => n.IsFolder ? (object)null : n.Length },
			new Column { Name = "created", Type = "datetime", Value = n => n.Created },
			new Column { Name = "modified", Type = "datetime", Value = n => n.Modified },
			new Column { Name = "creator", Type = "text", Value = n => n.Creator },
			new Column { Name = "version", Type = "int", Value = n => n.Versions.Count == 0 ? (object)null : n.Versions.Count },
			new Column { Name = "checkedout", Type = "bool", Value = n => n.CheckedOutBy != null },
			new Column { Name = "checkedoutby", Type = "text", Value = n => n.CheckedOutBy },
			new Column { Name = "guid", Type = "text", Value = n => n.Guid },
		};

		/// <summary>
		/// Body: &lt;runreport name nonce&gt;&lt;parameters&gt;&lt;parameter id value/&gt;... "$simplesearch$" lists the children of @{selectedpath} whose
		/// name is like @{pattern}; any other name runs the &lt;sql&gt; of /BrasaRioConfig/Reports/&lt;name&gt;.dmReport.xml with @{id} replaced by the values.
		/// </summary>
		public void RunReport(Request r, Response res)
		{
			var root = r.Xml()?.Root;
			string name = root?.Attribute("name")?.Value;
			if (root?.Name != "runreport" || string.IsNullOrEmpty(name) || userOfNonce(root.Attribute("nonce")?.Value) != r.User.Login)
			{
				res.Text(400, "Expected a runreport with a name and this session's nonce");
				return;
			}
			var parameters = (root.Element("parameters")?.Elements("parameter") ?? Enumerable.Empty<XElement>())
				.ToDictionary(p => (string)p.Attribute("id") ?? string.Empty, p => (string)p.Attribute("value") ?? string.Empty);
			var report = new XElement("report");
			if (name == "$simplesearch$")
			{
				parameters.TryGetValue("@{selectedpath}", out var path);
				parameters.TryGetValue("@{pattern}", out var pattern);
				var folder = store.Get(path);
				if (folder == null || !dav.Can(r.User, folder.Path, Rights.Read))
				{
					res.Text(400, "No readable folder " + path);
					return;
				}
				var found = store.Children(folder, false).Where(n => dav.Can(r.User, n.Path, Rights.Read) && Like(Store.Name(n.Path), pattern ?? "%", true));
				Write(report, Columns.Take(3).ToList(), found);
			}
			else
			{
				var file = store.Get("/BrasaRioConfig/Reports/" + name + ".dmReport.xml");
				if (file == null || !dav.Can(r.User, file.Path, Rights.Read))
				{
					res.Text(404, "No report " + name);
					return;
				}
				string sql;
				try
				{
					sql = XDocument.Load(store.ContentFile(file, null)).Root?.Element("sql")?.Value ?? string.Empty;
				}
				catch (Exception e)
				{
					res.Text(400, "Report " + name + " is not XML: " + e.Message);
					return;
				}
				foreach (var p in parameters)
				{
					sql = sql.Replace(p.Key.StartsWith("@{") ? p.Key : "@{" + p.Key + "}", p.Value.Replace("'", "''"));
				}
				try
				{
					var query = new Query(sql);
					var rows = store.All.Where(n => n.Path != "/" && dav.Can(r.User, n.Path, Rights.Read) && query.Matches(n));
					Write(report, query.Select, query.Order(rows).Take(query.Limit));
				}
				catch (FormatException e)
				{
					report.Add(new XElement("column", new XAttribute("name", "SQL Error"), new XAttribute("type", "text")), new XElement("row", new XElement("F1", e.Message)));
				}
			}
			res.Xml(200, report);
		}

		private static void Write(XElement report, List<Column> columns, IEnumerable<Node> rows)
		{
			report.Add(columns.Select(c => new XElement("column", new XAttribute("name", c.Name), new XAttribute("type", c.Type))));
			report.Add(rows.Select(n => new XElement("row", columns.Select((c, i) => new XElement("F" + (i + 1), Text(c.Value(n)))))));
		}

		private static string Text(object value) =>
			value is DateTime d ? Dav.Iso(d) : value is bool b ? (b ? "t" : "f") : Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;

		/// <summary>
		/// The reports' SQL, over one table of objects: SELECT *|col,... FROM documents|folders|objects [WHERE col op value [AND|OR ...]]
		/// [ORDER BY col [ASC|DESC]] [LIMIT n]; op is =, &lt;&gt;, !=, &lt;, &lt;=, &gt;, &gt;=, LIKE, ILIKE or IS [NOT] NULL; AND binds before OR.
		/// </summary>
		private class Query
		{
			public List<Column> Select = new List<Column>();
			public int Limit = int.MaxValue;
			private readonly List<string> tokens;
			private readonly List<List<Func<Node, bool>>> where = new List<List<Func<Node, bool>>> { new List<Func<Node, bool>>() };
			private string from;
			private Column orderBy;
			private bool descending;
			private int at;

			public Query(string sql)
			{
				var matches = Regex.Matches(sql, @"\s*('(?:[^']|'')*'|\d+(?:\.\d+)?|<=|>=|<>|!=|[=<>,*;]|[A-Za-z_]\w*)\s*");
				if (matches.Cast<Match>().Sum(m => m.Length) != sql.Length)
				{
					throw new FormatException("Cannot read the SQL: " + sql.Trim());
				}
				tokens = matches.Cast<Match>().Select(m => m.Groups[1].Value).Where(t => t != ";").ToList();
				Expect("SELECT");
				do
				{
					if (Next() == "*")
					{
						Select.AddRange(Columns);
					}
					else
					{
						Select.Add(ColumnOf(tokens[at - 1]));
					}
				}
				while (Take(","));
				Expect("FROM");
				from = Next().ToLowerInvariant();
				if (from != "documents" && from != "folders" && from != "objects")
				{
					throw new FormatException("No table " + from + " (documents, folders or objects)");
				}
				if (Take("WHERE"))
				{
					where.Last().Add(Condition());
					while (true)
					{
						if (Take("AND"))
						{
							where.Last().Add(Condition());
						}
						else if (Take("OR"))
						{
							where.Add(new List<Func<Node, bool>> { Condition() });
						}
						else
						{
							break;
						}
					}
				}
				if (Take("ORDER"))
				{
					Expect("BY");
					orderBy = ColumnOf(Next());
					descending = Take("DESC");
					Take("ASC");
				}
				if (Take("LIMIT") && !int.TryParse(Next(), out Limit))
				{
					throw new FormatException("LIMIT takes a number");
				}
				if (at < tokens.Count)
				{
					throw new FormatException("Unexpected " + tokens[at]);
				}
			}

			public bool Matches(Node node) =>
				(from == "objects" || node.IsFolder == (from == "folders")) && where.Any(all => all.All(c => c(node)));

			public IEnumerable<Node> Order(IEnumerable<Node> rows)
			{
				if (orderBy == null)
				{
					return rows.OrderBy(n => n.Path, StringComparer.Ordinal);
				}
				Func<Node, object> key = n => orderBy.Value(n);
				return descending ? rows.OrderByDescending(key) : rows.OrderBy(key);
			}

			private Func<Node, bool> Condition()
			{
				var column = ColumnOf(Next());
				string op = Next().ToUpperInvariant();
				if (op == "IS")
				{
					bool not = Take("NOT");
					Expect("NULL");
					return n => (column.Value(n) == null) != not;
				}
				string raw = Next();
				bool quoted = raw.StartsWith("'");
				string literal = quoted ? raw.Substring(1, raw.Length - 2).Replace("''", "'") : raw;
				if (op == "LIKE" || op == "ILIKE")
				{
					return n => column.Value(n) != null && Like(Text(column.Value(n)), literal, op == "ILIKE");
				}
				if (!new[] { "=", "<>", "!=", "<", "<=", ">", ">=" }.Contains(op))
				{
					throw new FormatException("Unknown operator " + op);
				}
				string type = column.Type == "datetime" ? "dateTime" : column.Type == "bool" ? "boolean" : column.Type == "int" ? "int" : "string";
				return n =>
				{
					var c = Compare(type, column.Value(n) == null ? null : Text(column.Value(n)), literal, false);
					return c.HasValue && (op == "=" ? c == 0 : op == "<>" || op == "!=" ? c != 0 : op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : c >= 0);
				};
			}

			private static Column ColumnOf(string name) =>
				Columns.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? throw new FormatException("No column " + name);

			private string Next() => at < tokens.Count ? tokens[at++] : throw new FormatException("The SQL ends too soon");

			private bool Take(string word)
			{
				if (at < tokens.Count && tokens[at].Equals(word, StringComparison.OrdinalIgnoreCase))
				{
					at++;
					return true;
				}
				return false;
			}

			private void Expect(string word)
			{
				if (!Take(word))
				{
					throw new FormatException("Expected " + word + (at < tokens.Count ? " at " + tokens[at] : " at the end"));
				}
			}
		}
	}
}
