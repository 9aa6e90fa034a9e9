/*
 * Builds DAV:searchrequest XML bodies from SearchParameters and parses tabular search responses
 * into RunReportResult. CreateSearchQuery writes a fixed sequence inside basicsearch: namespace
 * declarations, select, from (scope href and depth), where, limit and orderby. Condition writers
 * share WriteProperties and WriteLiteral. Dates are formatted by the injected DateConverter, and
 * depth strings come from PropertyFindHelper. ParseFoundObjects reads columns and rows by local
 * name, so any namespace matches, and it fills the result only when no error was recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Constants;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using BrasaRio.WebDavClient.Models.Search;

namespace BrasaRio.WebDavClient.Concrete.Internal
{
	public class SearchHelper
	{
		/// <summary>
		/// Fixed DAV:displayname property that quick search matches with a like pattern, next to
		/// the content contains test.
		/// </summary>
		private static readonly PropertyToFind DisplayNameProperty = new PropertyToFind { Name = "displayname", Namespace = "DAV:" };
		private readonly PropertyFindHelper propertyFindHelper;
		private readonly DateConverter dateConverter;

		public SearchHelper(PropertyFindHelper propertyFindHelper, DateConverter dateConverter)
		{
			this.propertyFindHelper = propertyFindHelper;
			this.dateConverter = dateConverter;
		}

		/// <summary>
		/// Produces an XML fragment with no declaration. PropertiesToFind needs at least one entry
		/// because the first one becomes the sort key. SearchCriteria and its Conditions must be
		/// non-null, since SetNamespaces and WriteWhere read them directly.
		/// </summary>
		internal string CreateSearchQuery(SearchParameters parameters)
		{
			var builder = new StringBuilder();
			var settings = new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Fragment
			};

			// Disposing the writer flushes pending output into the builder, so the string is read
			// only after the using block.
			using (XmlWriter xmlWriter = XmlWriter.Create(builder, settings))
			{
				// The xmlns attributes written next must follow directly, because XmlWriter
				// accepts attributes only while this start tag is still open.
				xmlWriter.WriteStartElement("DAV", "searchrequest", "DAV:");

				// Set namespaces
				SetNamespaces(parameters, xmlWriter);

				xmlWriter.WriteStartElement("basicsearch", "DAV:");

				WriteSelect(parameters.PropertiesToFind, xmlWriter);
				WriteFrom(parameters.ScopePath, parameters.Depth, xmlWriter);

				WriteWhere(parameters.SearchCriteria, xmlWriter);

				WriteLimit(parameters.Limit, xmlWriter);

				// seems it's necessary to have it
				WriteOrderBy(parameters.PropertiesToFind[0], true, xmlWriter);

				// Closes basicsearch, then searchrequest.
				xmlWriter.WriteEndElement();
				xmlWriter.WriteEndElement();
			}

			var xmlString = builder.ToString();
			return xmlString;
		}

		/// <summary>
		/// Declares an xmlns prefix for each non-DAV namespace used by selected or condition
		/// properties. The prefix is the namespace with its colons trimmed, e.g. "ns:" gets prefix
		/// "ns". Distinct removes duplicates inside the property list, which the condition filter
		/// alone does not.
		/// </summary>
		private void SetNamespaces(SearchParameters parameters, XmlWriter xmlWriter)
		{
			var parametersNamespaces = parameters.PropertiesToFind
				.Where(p => !string.IsNullOrEmpty(p.Namespace) && p.Namespace != "DAV:")
				.Select(p => p.Namespace)
				.ToList();

			var conditionsNamespaces = parameters.SearchCriteria.Conditions
				.Where(c => !string.IsNullOrEmpty(c.Property?.Namespace) &&
				            c.Property?.Namespace != "DAV:" &&
				            !parametersNamespaces.Contains(c.Property?.Namespace))
				.Select(c => c.Property?.Namespace)
				.ToList();

			// An alias, not a copy: AddRange extends the property namespace list itself.
			var namespaces = parametersNamespaces;
			namespaces.AddRange(conditionsNamespaces);

			foreach (var ns in namespaces.Distinct().ToList())
				xmlWriter.WriteAttributeString("xmlns", ns.Trim(':'), string.Empty, ns);
		}

		private void WriteSelect(List<PropertyToFind> properties, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("select", "DAV:");
			WriteProperties(xmlWriter, properties);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes from/scope with the scope href and the depth string from PropertyFindHelper,
		/// three elements deep.
		/// </summary>
		private void WriteFrom(string path, Depth depth, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("from", "DAV:");

			xmlWriter.WriteStartElement("scope", "DAV:");

			xmlWriter.WriteStartElement("href", "DAV:");
			xmlWriter.WriteString(path);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("depth", "DAV:");
			xmlWriter.WriteString(propertyFindHelper.CreateDepthValue(depth));
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Adds an is-collection test when only files or only folders are searched. With Or
		/// criteria that test must not become one of the alternatives, so an outer and holds the
		/// test next to the or group. With And criteria the test simply joins the and group.
		/// Example: Files with Or and conditions A, B gives and(not(is-collection), or(A, B)).
		/// </summary>
		private void WriteWhere(SearchCriteria criteria, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("where", "DAV:");

			if (criteria.ObjectType != SearchedObjectType.Both &&
			    criteria.SearchType == SearchType.Or)
			{
				xmlWriter.WriteStartElement("and", "DAV:"); // start and

				WriteIsCollection(criteria.ObjectType, xmlWriter);
			}

			xmlWriter.WriteStartElement(criteria.SearchType == SearchType.Or ? "or" : "and",
				"DAV:"); // start and/or

			if (criteria.ObjectType != SearchedObjectType.Both &&
			    criteria.SearchType == SearchType.And)
				WriteIsCollection(criteria.ObjectType, xmlWriter);

			WriteConditions(criteria.Conditions, xmlWriter);

			xmlWriter.WriteEndElement(); // end and/or

			// Closes the outer and, which was opened only under this same condition, keeping
			// elements balanced.
			if (criteria.ObjectType != SearchedObjectType.Both &&
			    criteria.SearchType == SearchType.Or)
				xmlWriter.WriteEndElement(); // end and

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Folders map to a bare is-collection, and Files wrap it in not; Both never reaches here.
		/// </summary>
		private static void WriteIsCollection(SearchedObjectType objectType, XmlWriter xmlWriter)
		{
			if (objectType == SearchedObjectType.Files)
				xmlWriter.WriteStartElement("not", "DAV:");

			xmlWriter.WriteStartElement("is-collection", "DAV:");
			xmlWriter.WriteEndElement();

			if (objectType == SearchedObjectType.Files)
				xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// A null limit falls back to Defaults.NumberSearchResults, so nresults is always written.
		/// </summary>
		private static void WriteLimit(int? limit, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("limit", "DAV:");
			xmlWriter.WriteStartElement("nresults", "DAV:");

			xmlWriter.WriteString((limit?.ToString()) ?? Defaults.NumberSearchResults);

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Writes one case-sensitive order key followed by an empty ascending or descending marker
		/// element.
		/// </summary>
		private void WriteOrderBy(PropertyToFind property, bool asc, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("orderby", "DAV:");
			xmlWriter.WriteStartElement("order", "DAV:");

			xmlWriter.WriteAttributeString("caseless", "no");
			WriteProperties(xmlWriter, new List<PropertyToFind> { property });

			xmlWriter.WriteStartElement(asc ? "ascending" : "descending", "DAV:");
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Date range operators and quick search get compound elements. Every other operator goes
		/// through the standard writer, which drops operators it has no element for.
		/// </summary>
		private void WriteConditions(List<SearchCondition> conditions, XmlWriter xmlWriter)
		{
			foreach (var condition in conditions)
			{
				switch (condition.Operator)
				{
					case SearchOperator.ContentQuickSearch:
						WriteQuickSearchCondition(condition, xmlWriter);
						break;

					case SearchOperator.DateThisWeek:
					case SearchOperator.DateLastWeek:
					case SearchOperator.DateThisMonth:
					case SearchOperator.DateLastMonth:
						WriteDateWeekMonthCondition(condition, xmlWriter);
						break;

					default:
						// when is standard criteria
						WriteStandardCondition(condition, xmlWriter);
						break;
				}
			}
		}

		/// <summary>
		/// Matches either content or display name: contains with the raw value, or a caseless like
		/// on displayname with the value wrapped in %. A null value gives empty contains text and
		/// the pattern %%.
		/// </summary>
		private void WriteQuickSearchCondition(SearchCondition condition, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("or", "DAV:");

			xmlWriter.WriteStartElement("contains", "DAV:");
			xmlWriter.WriteAttributeString("caseless", "yes");
			xmlWriter.WriteString(condition.Value?.ToString() ?? string.Empty);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("like", "DAV:");
			xmlWriter.WriteAttributeString("caseless", "yes");

			WriteProperties(xmlWriter, new List<PropertyToFind> { DisplayNameProperty });
			xmlWriter.WriteStartElement("typed-literal", "DAV:");
			xmlWriter.WriteAttributeString("type", LiteralTypes.String);
			xmlWriter.WriteString($"%{condition.Value}%");

			xmlWriter.WriteEndElement();
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Week and month operators ignore condition.Value and compute an inclusive range from the
		/// current local date.
		/// </summary>
		private void WriteDateWeekMonthCondition(SearchCondition condition, XmlWriter xmlWriter)
		{
			// use start and end date
			xmlWriter.WriteStartElement("and", "DAV:");

			xmlWriter.WriteStartElement("gte", "DAV:");
			WriteProperties(xmlWriter, new List<PropertyToFind> { condition.Property });
			var startDate = GetStartDate(condition);
			WriteLiteral(dateConverter.ConvertToString(startDate), LiteralTypes.Date, xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteStartElement("lte", "DAV:");
			WriteProperties(xmlWriter, new List<PropertyToFind> { condition.Property });
			var endDate = GetEndDate(condition, startDate);
			WriteLiteral(dateConverter.ConvertToString(endDate), LiteralTypes.Date, xmlWriter);
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Shifting DayOfWeek makes Monday 0 and Sunday 6, so weeks start on Monday. Example: on
		/// Wednesday nowDay is 2, so this week starts 2 days back and last week starts 2+1+6 = 9
		/// days back, the previous Monday. Months start on day 1, and last month starts one month
		/// earlier.
		/// </summary>
		private DateTime GetStartDate(SearchCondition condition)
		{
			var today = DateTime.Today;
			var nowDay = ((int)today.DayOfWeek + 6) % 7; // on rest api monday is 0

			switch (condition.Operator)
			{
				case SearchOperator.DateThisWeek:
					return today.AddDays(-nowDay);
				case SearchOperator.DateLastWeek:
					return today.AddDays(-nowDay - 1).AddDays(-6);
				case SearchOperator.DateThisMonth:
					return new DateTime(today.Year, today.Month, 1);
				case SearchOperator.DateLastMonth:
					return new DateTime(today.Year, today.Month, 1).AddMonths(-1);
			}

			// Fallback for operators outside the four date ranges; a Value that is not a DateTime
			// gives DateTime.MinValue.
			return condition.Value as DateTime? ?? new DateTime();
		}

		/// <summary>
		/// End dates are inclusive. Six days after a Monday is Sunday, and a month after the first
		/// minus one day is the month's last day, e.g. 1 Feb gives 28 or 29 Feb.
		/// </summary>
		private DateTime GetEndDate(SearchCondition condition, DateTime startDate)
		{
			switch (condition.Operator)
			{
				case SearchOperator.DateThisWeek:
				case SearchOperator.DateLastWeek:
					return startDate.AddDays(6);
				case SearchOperator.DateThisMonth:
				case SearchOperator.DateLastMonth:
					return startDate.AddMonths(1).AddDays(-1);
			}

			return (condition.Value as DateTime?) ?? new DateTime();
		}

		/// <summary>
		/// Writes one comparison element. String comparisons get a caseless attribute that is
		/// case-sensitive only for UserName properties, and a missing property type counts as
		/// string. Contains elements carry the value as plain text after the optional prop, with no
		/// typed-literal.
		/// </summary>
		private void WriteStandardCondition(SearchCondition condition, XmlWriter xmlWriter)
		{
			var operatorElement = GetOperatorElement(condition.Operator);

			if (!string.IsNullOrEmpty(operatorElement))
			{
				xmlWriter.WriteStartElement(operatorElement, "DAV:");

				var literalType = GetLiteralType(condition.Property?.Type);

				if (literalType == LiteralTypes.String)
				{
					var value = condition.Property?.Type == PropertyValueType.UserName ? "no" : "yes";
					xmlWriter.WriteAttributeString("caseless", value);
				}

				if (condition.Property != null)
					WriteProperties(xmlWriter, new List<PropertyToFind> { condition.Property });

				if (operatorElement != "contains")
				{
					WriteLiteral(condition, literalType, xmlWriter);
				}
				else
				{
					xmlWriter.WriteString(condition.Value != null ? GetContentCompareValue(condition.Operator, condition.Value?.ToString()) : string.Empty);
				}

				xmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// The four string operators share like and differ only in % placement from GetStringValue.
		/// The four content operators share contains. Unlisted operators return empty, so their
		/// condition is dropped.
		/// </summary>
		private string GetOperatorElement(SearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case SearchOperator.GreaterOrEquals: return "gte";
				case SearchOperator.LessThan: return "lt";
				case SearchOperator.StringContains:
				case SearchOperator.Begins:
				case SearchOperator.Ends:
				case SearchOperator.Is: return "like";
				case SearchOperator.ContentAllWords:
				case SearchOperator.ContentAnyWord:
				case SearchOperator.ContentPhrase:
				case SearchOperator.ContentAdvanced: return "contains";
				case SearchOperator.Equals: return "eq";
				case SearchOperator.LessOrEquals: return "lte";
				case SearchOperator.GreaterThan: return "gt";
			}

			return string.Empty;
		}

		/// <summary>
		/// Formats by property type unless the property is missing, string-typed, or a UserName
		/// with an empty value. Those cases go through GetStringValue, which builds like patterns
		/// and throws for operators that are not string operators.
		/// </summary>
		private void WriteLiteral(SearchCondition condition, string literalType, XmlWriter xmlWriter)
		{
			string value;

			// Login is string type for server, but actually is type = username
			if (condition.Property != null && !(condition.Property?.Type == PropertyValueType.String)
			                               && !(condition.Property?.Type == PropertyValueType.UserName &&
			                                    string.IsNullOrEmpty(condition.Value?.ToString())))
				value = FormatToString(condition.Property.Type, condition.Value);
			else
				value = GetStringValue(condition);

			WriteLiteral(value, literalType, xmlWriter);
		}

		private void WriteLiteral(string value, string literalType, XmlWriter xmlWriter)
		{
			xmlWriter.WriteStartElement("typed-literal", "DAV:");
			xmlWriter.WriteAttributeString("type", literalType);

			xmlWriter.WriteString(value);
			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Null gives empty text. DateTime properties need Value to be a DateTime, otherwise the
		/// cast throws InvalidCastException.
		/// </summary>
		private string FormatToString(PropertyValueType type, object value)
		{
			if (value == null)
				return string.Empty;

			string result;

			if (type == PropertyValueType.DateTime)
				result = dateConverter.ConvertToString((DateTime)value);
			else
				result = value.ToString();

			return result;
		}

		/// <summary>
		/// ContentPhrase wraps the value in double quotes. ContentAnyWord replaces each space with
		/// |, so "red blue" gives "red|blue". Other content operators pass the value unchanged.
		/// </summary>
		private string GetContentCompareValue(SearchOperator searchOperator, string value)
		{
			if (searchOperator == SearchOperator.ContentPhrase) return "\"" + value + "\"";

			if (searchOperator == SearchOperator.ContentAnyWord) return value.Replace(' ', '|');

			return value;
		}

		/// <summary>
		/// Missing or unlisted types, including UserName, are written as strings.
		/// </summary>
		private string GetLiteralType(PropertyValueType? type)
		{
			if (!type.HasValue)
				return LiteralTypes.String;

			if (type.HasValue)
				switch (type.Value)
				{
					case PropertyValueType.String:
						return LiteralTypes.String;
					case PropertyValueType.Boolean:
						return LiteralTypes.Boolean;
					case PropertyValueType.DateTime:
						return LiteralTypes.Date;
					case PropertyValueType.Integer:
						return LiteralTypes.Integer;
					case PropertyValueType.Float:
						return LiteralTypes.Float;
				}

			return LiteralTypes.String;
		}

		/// <summary>
		/// StringContains lowercases and wraps in %, so "Abc" gives %abc% and an empty value gives
		/// a lone %. Begins appends %, Ends prepends it, and Is uses the value as it is.
		/// </summary>
		private string GetStringValue(SearchCondition condition)
		{
			if (condition.Value == null)
				return string.Empty;

			string result;

			switch (condition.Operator)
			{
				case SearchOperator.StringContains:
					var conditionValue = condition.Value.ToString().ToLowerInvariant();
					result = conditionValue == string.Empty ? "%" : "%" + conditionValue + "%";
					break;
				case SearchOperator.Begins:
					result = $"{condition.Value}%";
					break;
				case SearchOperator.Ends:
					result = $"%{condition.Value}";
					break;
				case SearchOperator.Is:
					result = condition.Value.ToString();
					break;
				default:
					throw new Exception("Operator " + condition.Operator + " could not support string comparison");
			}

			return result;
		}

		/// <summary>
		/// Wraps the given properties in one DAV:prop; each child is an empty element in its own
		/// namespace.
		/// </summary>
		private void WriteProperties(XmlWriter xmlWriter, List<PropertyToFind> properties)
		{
			xmlWriter.WriteStartElement("prop", "DAV:");

			foreach (var prop in properties)
			{
				xmlWriter.WriteStartElement(prop.Name, prop.Namespace);
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>
		/// Fills result from a tabular response. Each column element gives a name and type, and
		/// each row element gives one list of strings taken by position from children F1..Fn, with
		/// empty text for missing cells. Malformed XML, or a column named SQL Error, marks the
		/// result unsuccessful and leaves Columns and FoundItems unset. Success must be true on
		/// entry, because only failures are written here.
		/// </summary>
		internal void ParseFoundObjects(string responseXmlString, RunReportResult result)
		{
			XDocument xDoc = null;
			try
			{
				xDoc = XDocument.Parse(responseXmlString);
			}
			catch (XmlException)
			{
				result.ErrorCode = RunReportErrorCode.WrongResponseXmlFormat;
				result.Success = false;
			}

			if (xDoc != null)
			{
				var columns = xDoc.Descendants()
					.Where(e => e.Name.LocalName == "column")
					.Select(e => new ReportColumn
					{
						Name = e.Attribute("name")?.Value,
						Type = MapColumnType(e.Attribute("type")?.Value)
					})
					.ToList();

				if (columns.Any(c => c.Name == "SQL Error"))
				{
					result.ErrorCode = RunReportErrorCode.SqlError;
					result.Success = false;
				}

				if (result.Success)
				{
					var foundItems = new List<List<string>>();

					var rows = xDoc.Descendants()
						.Where(e => e.Name.LocalName == "row").ToList();

					foreach (var row in rows)
					{
						var rowResult = new List<string>();

						// With three columns, cells come from F1, F2 and F3; extra Fn children are
						// ignored.
						for (var i = 0; i < columns.Count; i++)
						{
							var value = row.Elements()
								.FirstOrDefault(e => e.Name.LocalName == $"F{(i + 1)}")?.Value ??
							            string.Empty;
							rowResult.Add(value);
						}

						foundItems.Add(rowResult);
					}

					// An ErrorCode already set before this call discards the parsed data.
					if (!result.ErrorCode.HasValue)
					{
						result.Columns = columns;
						result.FoundItems = foundItems;
					}
				}
			}
		}

		/// <summary>
		/// Unrecognised or missing type strings fall back to Text.
		/// </summary>
		private ColumnType MapColumnType(string type)
		{
			switch (type)
			{
				case "datetime":
					return ColumnType.DateTime;
				case "int":
					return ColumnType.Integer;
				case "float":
					return ColumnType.Float;
				case "bool":
					return ColumnType.Boolean;
				default:
					return ColumnType.Text;
			}
		}
	}
}
