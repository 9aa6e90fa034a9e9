/*
 * Builds the search requests sent through the WebDAV client that WebDavHelper exposes, using the
 * current user name from IContext. Two async methods run checkout searches over the whole tree or
 * below a given object and throw a localized exception when the client reports failure.
 * GetSearchConditions sends each incoming condition, by its runtime type, to an AddSearchCondition
 * overload, which maps the operator through a GetSearchOperator overload and picks the property
 * value type. The Convert methods map operator enums and file size units to string tokens or
 * multipliers, and the Back methods parse those tokens into enums again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BrasaRio.Localizations.Properties.Services;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Search;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Search;
using SearchCriteria = BrasaRio.WebDavClient.Models.Search.SearchCriteria;
using SearchType = BrasaRio.WebDavClient.Models.Search.SearchType;

namespace BrasaRio.Services.Concrete.Internal
{
	/// <summary>
	/// Keeps only the two references passed to the constructor in readonly fields; every method
	/// reads them and none reassigns them.
	/// </summary>
	public class SearchHelper
	{
		#region Constructors

		public SearchHelper(WebDavHelper webDavHelper, IContext context)
		{
			this.webDavHelper = webDavHelper;
			this.context = context;
		}

		#endregion

		#region Internal

		/// <summary>
		/// Searches from the root path over the whole tree at infinite depth for objects whose
		/// checked-out-user equals the current user name. Limit is set to int.MaxValue so the
		/// result is not capped by a smaller default.
		/// </summary>
		internal async Task<List<ObjectDescriptor>> GetCheckoutToMeObjects()
		{
			var result = await webDavHelper.Client.Search(
				ObjectDescriptors.Root.Path,
				new SearchParameters
				{
					ScopePath = "/",
					Depth = Depth.Infinity,
					PropertiesToFind = new List<PropertyToFind>
					{
						PropertiesToFind.DisplayName,
						PropertiesToFind.CheckedOut,
						PropertiesToFind.AdminFolder
					},
					SearchCriteria = new SearchCriteria
					{
						SearchType = SearchType.And,
						Conditions = new List<SearchCondition>
						{
							new SearchCondition
							{
								Operator = SearchOperator.Equals,
								Property = new PropertyToFind
								{
									Name = "checked-out-user",
									Namespace = "BRASARIO:",
									Type = PropertyValueType.UserName
								},
								Value = context.UserName
							}
						}
					},
					Limit = int.MaxValue
				});
			// A failed search raises a plain Exception carrying a localized message, so callers
			// cannot tell it apart from other failures by exception type.
			if (!result.Success)
				throw new Exception(ServicesTerms.Search_Exception_SearchFailed);

			// Only the path of each found object is kept; the display name, checked-out and
			// admin-folder properties requested above are dropped here.
			return result.FoundObjects.Select(
				o =>
				{
					return new ObjectDescriptor
					{
						Path = o.Path
					};
				}).ToList();
		}

		/// <summary>
		/// Unlike GetCheckoutToMeObjects, the scope is rootObject.Path and the found objects are
		/// returned whole. No Limit is set, so the property keeps its default value.
		/// </summary>
		internal async Task<List<FoundObject>> FindCheckoutObjects(ObjectDescriptor rootObject, bool toAnyUser = false)
		{
			var condition = new SearchCondition();
			// With toAnyUser false the match is an equality test on the current user name. With
			// true it becomes a contains test with an empty value, the same form
			// AddSearchCondition uses for the user sentinel "<ANY>".
			if (!toAnyUser)
			{
				condition.Operator = SearchOperator.Equals;
				condition.Property = new PropertyToFind
				{
					Name = "checked-out-user",
					Namespace = "BRASARIO:",
					Type = PropertyValueType.UserName
				};
				condition.Value = context.UserName;
			}
			else
			{
				condition.Operator = SearchOperator.StringContains;
				condition.Property = new PropertyToFind
				{
					Name = "checked-out-user",
					Namespace = "BRASARIO:",
					Type = PropertyValueType.UserName
				};
				condition.Value = string.Empty;
			}


			// The root path is used both as the request target and, as a string, as the scope. The
			// requested properties include checksum, size and both modified dates, so callers can
			// read them from the returned objects.
			var result = await webDavHelper.Client.Search(
				rootObject.Path,
				new SearchParameters
				{
					ScopePath = rootObject.Path.ToString(),
					Depth = Depth.Infinity,
					PropertiesToFind = new List<PropertyToFind>
					{
						PropertiesToFind.CheckedOut,
						PropertiesToFind.CheckOutUserName,
						PropertiesToFind.FileModified,
						PropertiesToFind.LastModified,
						PropertiesToFind.CompositeFileType,
						PropertiesToFind.ContentLength,
						PropertiesToFind.Checksum,
						PropertiesToFind.DisplayName
					},
					SearchCriteria = new SearchCriteria
					{
						SearchType = SearchType.And,
						Conditions = new List<SearchCondition>
						{
							condition
						}
					}
				});
			if (!result.Success)
				throw new Exception(ServicesTerms.Search_Exception_SearchFailed);

			return result.FoundObjects.ToList();
		}

		/// <summary>
		/// Turns UI conditions into WebDAV conditions in input order. Each type check is
		/// independent, and an entry that matches none of the listed types adds nothing. allTags is
		/// only used for picklist conditions.
		/// </summary>
		internal List<SearchCondition> GetSearchConditions(List<ISearchCondition> conditions, List<Tag> allTags)
		{
			var searchConditions = new List<SearchCondition>();

			foreach (var searchCondition in conditions)
			{
				// A null entry ends the loop with break rather than continue, so no condition
				// after it is converted.
				if (searchCondition == null)
					break;

				if (searchCondition is StringSearchCondition stringSearchCondition)
					AddSearchCondition(stringSearchCondition, searchConditions);

				if (searchCondition is IntegerSearchCondition integerSearchCondition)
					AddSearchCondition(integerSearchCondition, searchConditions);

				if (searchCondition is DecimalSearchCondition decimalSearchCondition)
					AddSearchCondition(decimalSearchCondition, searchConditions);

				if (searchCondition is PicklistSearchCondition picklistSearchCondition)
					AddSearchCondition(picklistSearchCondition, allTags, searchConditions);

				if (searchCondition is ContentSearchCondition contentSearchCondition)
					AddSearchCondition(contentSearchCondition, searchConditions);

				if (searchCondition is QuickSearchCondition quickSearchCondition)
					AddSearchCondition(quickSearchCondition, searchConditions);

				if (searchCondition is DateSearchCondition dateSearchCondition)
					AddSearchCondition(dateSearchCondition, searchConditions);

				if (searchCondition is FileSizeSearchCondition fileSizeSearchCondition)
					AddSearchCondition(fileSizeSearchCondition, searchConditions);

				if (searchCondition is UserSearchCondition userSearchCondition)
					AddSearchCondition(userSearchCondition, searchConditions);
			}

			return searchConditions;
		}

		/// <summary>
		/// Skipped when the condition or its tag is null. The operator map throws for any operator
		/// it does not list, which aborts the whole GetSearchConditions call.
		/// </summary>
		private void AddSearchCondition(StringSearchCondition condition, List<SearchCondition> searchConditions)
		{
			if (condition?.Tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = GetSearchOperator(condition.Operator),
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = PropertyValueType.String
				},
				Value = condition.Value,
			});
		}

		/// <summary>
		/// The value "&lt;ANY&gt;" is a sentinel: it becomes a contains test with an empty value.
		/// Any other value is an exact match on the user name. The condition's own operator is
		/// never read.
		/// </summary>
		private void AddSearchCondition(UserSearchCondition condition, List<SearchCondition> searchConditions)
		{
			bool isAny = condition.Value == "<ANY>";

			if (condition.Tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = isAny ? SearchOperator.StringContains : SearchOperator.Equals,
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = PropertyValueType.UserName
				},
				Value = isAny ? string.Empty : condition.Value,
			});
		}

		/// <summary>
		/// Same shape as the string overload, but the property is typed Float and the operator
		/// comes from the integer map.
		/// </summary>
		private void AddSearchCondition(DecimalSearchCondition condition, List<SearchCondition> searchConditions)
		{
			if (condition?.Tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = GetSearchOperator(condition.Operator),
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = PropertyValueType.Float
				},
				Value = condition.Value
			});
		}

		/// <summary>
		/// Same as the decimal overload with an Integer property type.
		/// </summary>
		private void AddSearchCondition(IntegerSearchCondition condition, List<SearchCondition> searchConditions)
		{
			if (condition?.Tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = GetSearchOperator(condition.Operator),
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = PropertyValueType.Integer
				},
				Value = condition.Value
			});
		}

		private void AddSearchCondition(
			PicklistSearchCondition condition,
			List<Tag> allTags,
			List<SearchCondition> searchConditions)
		{
			// The picklist tag is looked up among allTags by id so its declared type decides the
			// property type. If the tag is not set or not found, the condition is skipped.
			if (condition?.Tag == null)
				return;

			// The tag is matched on Descriptor.Id. Only its TypeDefinition.Type is used; the name
			// and namespace still come from condition.Tag, and the operator is always Is.
			var tag = allTags.FirstOrDefault(t => t.Descriptor.Id == condition.Tag.Id);
			if (tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = SearchOperator.Is,
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = GetPropertyValueType(tag.TypeDefinition.Type)
				},
				Value = condition.Value
			});
		}

		/// <summary>
		/// No Property is set, so the condition applies to content rather than to a tag. The
		/// condition is not null-checked, unlike the tag-based overloads.
		/// </summary>
		private void AddSearchCondition(ContentSearchCondition condition, List<SearchCondition> searchConditions)
		{
			searchConditions.Add(new SearchCondition
			{
				Operator = GetSearchOperator(condition.Operator),
				Value = condition.Value
			});
		}

		/// <summary>
		/// The operator is fixed to ContentQuickSearch and the condition's Text becomes the value.
		/// No property is attached.
		/// </summary>
		private void AddSearchCondition(QuickSearchCondition condition, List<SearchCondition> searchConditions)
		{
			searchConditions.Add(new SearchCondition
			{
				Operator = SearchOperator.ContentQuickSearch,
				Value = condition.Text
			});
		}

		/// <summary>
		/// Date conditions carry a DateTime-typed property. Relative operators such as ThisWeek
		/// still pass the condition's value through unchanged.
		/// </summary>
		private void AddSearchCondition(DateSearchCondition condition, List<SearchCondition> searchConditions)
		{
			if (condition?.Tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = GetSearchOperator(condition.Operator),
				Value = condition.Value,
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = PropertyValueType.DateTime
				}
			});
		}

		/// <summary>
		/// The value is scaled to bytes by the unit multiplier before sending. For example, 5 with
		/// MB gives 5 * 1048576 = 5242880, compared as an Integer property.
		/// </summary>
		private void AddSearchCondition(FileSizeSearchCondition condition, List<SearchCondition> searchConditions)
		{
			if (condition?.Tag == null)
				return;

			searchConditions.Add(new SearchCondition
			{
				Operator = GetSearchOperator(condition.Operator),
				Property = new PropertyToFind
				{
					Name = condition.Tag.Name,
					Namespace = condition.Tag.Namespace,
					Type = PropertyValueType.Integer
				},
				Value = condition.Value * ConvertFileSizeUnit(condition.Unit)
			});
		}

		/// <summary>
		/// Before and After map to inclusive comparisons, so a date equal to the given one matches
		/// both. Unknown values throw ArgumentOutOfRangeException, while the other operator maps
		/// throw a plain Exception with a localized message.
		/// </summary>
		private SearchOperator GetSearchOperator(DateSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case DateSearchOperator.Exactly:
					return SearchOperator.Equals;
				case DateSearchOperator.Before:
					return SearchOperator.LessOrEquals;
				case DateSearchOperator.After:
					return SearchOperator.GreaterOrEquals;
				case DateSearchOperator.ThisWeek:
					return SearchOperator.DateThisWeek;
				case DateSearchOperator.LastWeek:
					return SearchOperator.DateLastWeek;
				case DateSearchOperator.ThisMonth:
					return SearchOperator.DateThisMonth;
				case DateSearchOperator.LastMonth:
					return SearchOperator.DateLastMonth;
				default:
					throw new ArgumentOutOfRangeException(nameof(searchOperator), searchOperator, null);
			}
		}

		/// <summary>
		/// Is maps to SearchOperator.Is, not Equals. Contains maps to StringContains, the same
		/// operator used for the "any user" checks.
		/// </summary>
		private SearchOperator GetSearchOperator(StringSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case StringSearchOperator.Begins:
					return SearchOperator.Begins;
				case StringSearchOperator.Ends:
					return SearchOperator.Ends;
				case StringSearchOperator.Is:
					return SearchOperator.Is;
				case StringSearchOperator.Contains:
					return SearchOperator.StringContains;
				default:
					throw new Exception(
						string.Format(ServicesTerms.Search_Message_SearchOperatorIsNotSupported, searchOperator.ToString()));
			}
		}

		/// <summary>
		/// Only equality and the two inclusive comparisons exist. Strict less-than is available
		/// only through the file size map.
		/// </summary>
		private SearchOperator GetSearchOperator(IntegerSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case IntegerSearchOperator.Equals:
					return SearchOperator.Equals;
				case IntegerSearchOperator.GreaterOrEquals:
					return SearchOperator.GreaterOrEquals;
				case IntegerSearchOperator.LessOrEquals:
					return SearchOperator.LessOrEquals;

				default:
					throw new Exception(
						string.Format(ServicesTerms.Search_Message_SearchOperatorIsNotSupported, searchOperator.ToString()));
			}
		}

		/// <summary>
		/// Less maps to the strict LessThan, while GreaterOrEquals stays inclusive. For example,
		/// Less with 1 MB matches sizes up to 1048575 bytes.
		/// </summary>
		private SearchOperator GetSearchOperator(FileSizeSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case FileSizeSearchOperator.GreaterOrEquals:
					return SearchOperator.GreaterOrEquals;
				case FileSizeSearchOperator.Less:
					return SearchOperator.LessThan;
				default:
					throw new Exception(
						string.Format(ServicesTerms.Search_Message_SearchOperatorIsNotSupported, searchOperator.ToString()));
			}
		}

		/// <summary>
		/// Both Advanced and QuickSearch are content operators; Advanced maps to ContentAdvanced.
		/// </summary>
		private SearchOperator GetSearchOperator(ContentSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case ContentSearchOperator.AllWords:
					return SearchOperator.ContentAllWords;
				case ContentSearchOperator.AnyWord:
					return SearchOperator.ContentAnyWord;
				case ContentSearchOperator.Advanced:
					return SearchOperator.ContentAdvanced;
				case ContentSearchOperator.Phrase:
					return SearchOperator.ContentPhrase;
				case ContentSearchOperator.QuickSearch:
					return SearchOperator.ContentQuickSearch;
				default:
					throw new Exception(
						string.Format(ServicesTerms.Search_Message_SearchOperatorIsNotSupported, searchOperator.ToString()));
			}
		}

		/// <summary>
		/// FileSize tags are treated as Integer like plain integers. Any tag type other than Date,
		/// Decimal, Integer and FileSize falls back to String.
		/// </summary>
		private PropertyValueType GetPropertyValueType(TagType tagType)
		{
			if (tagType == TagType.Date)
				return PropertyValueType.DateTime;

			if (tagType == TagType.Decimal)
				return PropertyValueType.Float;

			if (tagType == TagType.Integer || tagType == TagType.FileSize)
				return PropertyValueType.Integer;

			return PropertyValueType.String;
		}

		/// <summary>
		/// Returns binary multipliers: KB 1024, MB 1048576, GB 1073741824. All of them fit in int,
		/// and Math.Pow gives exact doubles for powers of two, so the casts lose nothing.
		/// </summary>
		public int ConvertFileSizeUnit(FileSizeUnit value)
		{
			switch (value)
			{
				case FileSizeUnit.Bytes:
					return 1;
				case FileSizeUnit.KB:
					return (int)Math.Pow(2, 10);
				case FileSizeUnit.MB:
					return (int)Math.Pow(2, 20);
				case FileSizeUnit.GB:
					return (int)Math.Pow(2, 30);
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// Token names used for content operators. ConvertContentSearchConditionBack parses exactly
		/// these five strings.
		/// </summary>
		public string ConvertContentSearchCondition(ContentSearchOperator contentSearchOperator)
		{
			switch (contentSearchOperator)
			{
				case ContentSearchOperator.AnyWord:
					return "content-any";
				case ContentSearchOperator.AllWords:
					return "content-all";
				case ContentSearchOperator.Phrase:
					return "content-phrase";
				case ContentSearchOperator.Advanced:
					return "content-advanced";
				case ContentSearchOperator.QuickSearch:
					return "quicksearch";
				default:
					throw new ArgumentOutOfRangeException(nameof(contentSearchOperator), contentSearchOperator, null);
			}
		}

		/// <summary>
		/// The Before and After tokens say "on", matching the inclusive comparisons chosen in
		/// GetSearchOperator.
		/// </summary>
		public string ConvertDateSearchCondition(DateSearchOperator dateSearchOperator)
		{
			switch (dateSearchOperator)
			{
				case DateSearchOperator.Exactly:
					return "date-equals";
				case DateSearchOperator.Before:
					return "date-on-before";
				case DateSearchOperator.After:
					return "date-on-after";
				case DateSearchOperator.ThisWeek:
					return "date-this-week";
				case DateSearchOperator.LastWeek:
					return "date-last-week";
				case DateSearchOperator.ThisMonth:
					return "date-this-month";
				case DateSearchOperator.LastMonth:
					return "date-last-month";
				default:
					throw new ArgumentOutOfRangeException(nameof(dateSearchOperator), dateSearchOperator, null);
			}
		}

		/// <summary>
		/// Is is written as "equals" and Begins and Ends as "startswith" and "endswith", which
		/// differ from the enum names.
		/// </summary>
		public string ConvertStringSearchCondition(StringSearchOperator stringSearchOperator)
		{
			switch (stringSearchOperator)
			{
				case StringSearchOperator.Contains:
					return "contains";
				case StringSearchOperator.Begins:
					return "startswith";
				case StringSearchOperator.Ends:
					return "endswith";
				case StringSearchOperator.Is:
					return "equals";
				default:
					throw new ArgumentOutOfRangeException(nameof(stringSearchOperator), stringSearchOperator, null);
			}
		}

		public string ConvertIntegerSearchCondition(IntegerSearchOperator operatorValue)
		{
			switch (operatorValue)
			{
				case IntegerSearchOperator.Equals:
					return "int-equals";
				case IntegerSearchOperator.GreaterOrEquals:
					return "int-greater-equal";
				case IntegerSearchOperator.LessOrEquals:
					return "int-less-equal";
				default:
					throw new ArgumentOutOfRangeException(nameof(operatorValue), operatorValue, null);
			}
		}

		/// <summary>
		/// GreaterOrEquals shares the token "int-greater-equal" with the integer map, while
		/// "int-less" exists only here. Parsing a stored token therefore needs to know which kind
		/// of condition it belongs to.
		/// </summary>
		public string ConvertFileSizeSearchCondition(FileSizeSearchOperator operatorValue)
		{
			switch (operatorValue)
			{
				case FileSizeSearchOperator.GreaterOrEquals:
					return "int-greater-equal";
				case FileSizeSearchOperator.Less:
					return "int-less";
				default:
					throw new ArgumentOutOfRangeException(nameof(operatorValue), operatorValue, null);
			}
		}

		/// <summary>
		/// Parses the stored multiplier as an int and maps it to a unit. For example, "1048576"
		/// gives MB. A non-numeric or out-of-range string makes int.Parse throw, and any other
		/// number throws ArgumentOutOfRangeException.
		/// </summary>
		public FileSizeUnit ConvertFileSizeUnitBack(string value)
		{
			switch (int.Parse(value))
			{
				case 1:
					return FileSizeUnit.Bytes;
				case 1024:
					return FileSizeUnit.KB;
				case 1048576:
					return FileSizeUnit.MB;
				case 1073741824:
					return FileSizeUnit.GB;
				default:
					throw new ArgumentOutOfRangeException(nameof(value), value, null);
			}
		}

		/// <summary>
		/// Only the two file size tokens are accepted, and an integer-only token such as
		/// "int-equals" throws.
		/// </summary>
		public FileSizeSearchOperator ConvertFileSizeSearchConditionBack(string operatorValue)
		{
			switch (operatorValue)
			{
				case "int-greater-equal":
					return FileSizeSearchOperator.GreaterOrEquals;
				case "int-less":
					return FileSizeSearchOperator.Less;
				default:
					throw new ArgumentOutOfRangeException(nameof(operatorValue), operatorValue, null);
			}
		}

		/// <summary>
		/// Unknown tokens throw, including the file-size-only "int-less".
		/// </summary>
		public IntegerSearchOperator ConvertIntegerSearchConditionBack(string operatorValue)
		{
			switch (operatorValue)
			{
				case "int-equals":
					return IntegerSearchOperator.Equals;
				case "int-greater-equal":
					return IntegerSearchOperator.GreaterOrEquals;
				case "int-less-equal":
					return IntegerSearchOperator.LessOrEquals;
				default:
					throw new ArgumentOutOfRangeException(nameof(operatorValue), operatorValue, null);
			}
		}

		/// <summary>
		/// An unrecognized token falls back to Contains instead of throwing, unlike the file size
		/// and integer parsers.
		/// </summary>
		public StringSearchOperator ConvertStringSearchConditionBack(string operatorValue)
		{

			switch (operatorValue)
			{
				case "contains":
					return StringSearchOperator.Contains;
				case "startswith":
					return StringSearchOperator.Begins;
				case "endswith":
					return StringSearchOperator.Ends;
				case "equals":
					return StringSearchOperator.Is;

				default:
					return StringSearchOperator.Contains;
			}
		}

		/// <summary>
		/// An unrecognized token falls back to AllWords.
		/// </summary>
		public ContentSearchOperator ConvertContentSearchConditionBack(string operatorValue)
		{
			switch (operatorValue)
			{
				case "content-any":
					return ContentSearchOperator.AnyWord;
				case "content-all":
					return ContentSearchOperator.AllWords;
				case "content-phrase":
					return ContentSearchOperator.Phrase;
				case "content-advanced":
					return ContentSearchOperator.Advanced;
				case "quicksearch":
					return ContentSearchOperator.QuickSearch;
				default:
					return ContentSearchOperator.AllWords;
			}
		}

		/// <summary>
		/// An unrecognized token falls back to Exactly.
		/// </summary>
		public DateSearchOperator ConvertDateSearchConditionBack(string operatorValue)
		{
			switch (operatorValue)
			{
				case "date-equals":
					return DateSearchOperator.Exactly;
				case "date-on-before":
					return DateSearchOperator.Before;
				case "date-on-after":
					return DateSearchOperator.After;
				case "date-this-week":
					return DateSearchOperator.ThisWeek;
				case "date-last-week":
					return DateSearchOperator.LastWeek;
				case "date-this-month":
					return DateSearchOperator.ThisMonth;
				case "date-last-month":
					return DateSearchOperator.LastMonth;
				default:
					return DateSearchOperator.Exactly;
			}
		}
		#endregion


		#region Private Variables

		/// <summary>
		/// Supplies the client used by both checkout searches.
		/// </summary>
		private readonly WebDavHelper webDavHelper;
		/// <summary>
		/// Supplies the user name matched by the checkout searches.
		/// </summary>
		private readonly IContext context;

		#endregion

	}
}
