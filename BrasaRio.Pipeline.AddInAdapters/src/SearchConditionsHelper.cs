/*
 * Turns the search conditions an add-in builds on its view types into contract types, which the
 * host-side SearchConditionsHelper then maps into host view types. The condition Convert tries
 * each concrete view type with an `as` cast. It builds the contract condition of the same name and
 * hands the operator, tag and unit to the private Convert overloads, which C# picks by the
 * argument's static type. The two public enum overloads convert settings of a whole search. No
 * state is kept between calls, so the overloads can be called in any order.
 */
using System;
using BrasaRio.Pipeline.AddInContracts.Models;
using BrasaRio.Pipeline.AddInContracts.Models.Search;

namespace BrasaRio.Pipeline.AddInAdapters
{
	/// <summary>
	/// Maps host view search models and enums to their contract equivalents, member by member.
	/// </summary>
	public static class SearchConditionsHelper
	{
		/// <summary>
		/// Converts search condition from host view into the add-in contract.
		/// </summary>
		/// <param name="condition">Search condition from the host view.</param>
		/// <returns>Search conditions in the contract equivalent type.</returns>
		public static ISearchCondition Convert(AddInViews.Models.Search.ISearchCondition condition)
		{
			// Each concrete condition type is tried in turn; operator, tag and unit enums go
			// through the matching Convert overload below.
			var content = condition as AddInViews.Models.Search.ContentSearchCondition;
			// An `as` cast gives null both for a different condition type and for a null input, so
			// null passes every test and falls through to the throw. The first type that matches
			// wins, so if one view condition type derived from another, the later branch would
			// never run.
			if (content != null)
			{
				// If the operator has no case, ArgumentOutOfRangeException escapes from inside the
				// object initializer and no contract condition is returned at all.
				return new ContentSearchCondition { Operator = Convert(content.Operator), PropertyName = content.PropertyName, Tag = Convert(content.Tag), Value = content.Value };
			}

			var date = condition as AddInViews.Models.Search.DateSearchCondition;
			if (date != null)
			{
				return new DateSearchCondition { Operator = Convert(date.Operator), PropertyName = date.PropertyName, Tag = Convert(date.Tag), Value = date.Value };
			}

			var @decimal = condition as AddInViews.Models.Search.DecimalSearchCondition;
			if (@decimal != null)
			{
				return new DecimalSearchCondition { Operator = Convert(@decimal.Operator), PropertyName = @decimal.PropertyName, Tag = Convert(@decimal.Tag), Value = @decimal.Value };
			}

			var fileSize = condition as AddInViews.Models.Search.FileSizeSearchCondition;
			if (fileSize != null)
			{
				// Value and Unit are copied side by side without any scaling, so a view condition
				// of Less, 10, MB becomes a contract condition of Less, 10, MB.
				return new FileSizeSearchCondition { Operator = Convert(fileSize.Operator), PropertyName = fileSize.PropertyName, Tag = Convert(fileSize.Tag), Value = fileSize.Value, Unit = Convert(fileSize.Unit) };
			}

			var integer = condition as AddInViews.Models.Search.IntegerSearchCondition;
			if (integer != null)
			{
				return new IntegerSearchCondition { Operator = Convert(integer.Operator), PropertyName = integer.PropertyName, Tag = Convert(integer.Tag), Value = integer.Value };
			}

			var picklist = condition as AddInViews.Models.Search.PicklistSearchCondition;
			if (picklist != null)
			{
				// Picklist and user conditions have no operator, so only property, tag and value
				// are copied.
				return new PicklistSearchCondition { PropertyName = picklist.PropertyName, Tag = Convert(picklist.Tag), Value = picklist.Value };
			}

			var quick = condition as AddInViews.Models.Search.QuickSearchCondition;
			if (quick != null)
			{
				// A quick search carries only its text and has no property or tag.
				return new QuickSearchCondition { Text = quick.Text };
			}

			var stringCondition = condition as AddInViews.Models.Search.StringSearchCondition;
			if (stringCondition != null)
			{
				return new StringSearchCondition { Operator = Convert(stringCondition.Operator), PropertyName = stringCondition.PropertyName, Tag = Convert(stringCondition.Tag), Value = stringCondition.Value };
			}

			var user = condition as AddInViews.Models.Search.UserSearchCondition;
			if (user != null)
			{
				return new UserSearchCondition { PropertyName = user.PropertyName, Tag = Convert(user.Tag), Value = user.Value };
			}

			// A null condition also ends here, reported with an empty type name.
			throw new NotSupportedException(string.Format("Condition type {0} not supported", condition?.GetType()));
		}

		static Tag Convert(AddInViews.Models.Tag tag)
		{
			// A missing tag stays null rather than becoming an empty Tag.
			if (tag != null)
			{
				return new Tag { DisplayName = tag.DisplayName, Id = tag.Id, Name = tag.Name, Namespace = tag.Namespace };
			}

			return null;
		}

		/// <summary>
		/// Cases match by member name, not by numeric value, so the view and contract enums only
		/// need the same names. The switch has no default and falls out to the throw below.
		/// </summary>
		static ContentSearchOperator Convert(AddInViews.Models.Search.ContentSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case AddInViews.Models.Search.ContentSearchOperator.AnyWord:
					return ContentSearchOperator.AnyWord;
				case AddInViews.Models.Search.ContentSearchOperator.AllWords:
					return ContentSearchOperator.AllWords;
				case AddInViews.Models.Search.ContentSearchOperator.Phrase:
					return ContentSearchOperator.Phrase;
				case AddInViews.Models.Search.ContentSearchOperator.Advanced:
					return ContentSearchOperator.Advanced;
				case AddInViews.Models.Search.ContentSearchOperator.QuickSearch:
					return ContentSearchOperator.QuickSearch;
			}

			// Any operator value without a case, including a value newly added to the view enum,
			// is rejected rather than given a default.
			throw new ArgumentOutOfRangeException(nameof(searchOperator), searchOperator, null);
		}

		/// <summary>
		/// Relative operators such as ThisWeek or LastMonth cross only as names; no date range is
		/// worked out here, and the condition's Value is copied as it is.
		/// </summary>
		static DateSearchOperator Convert(AddInViews.Models.Search.DateSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case AddInViews.Models.Search.DateSearchOperator.After:
					return DateSearchOperator.After;
				case AddInViews.Models.Search.DateSearchOperator.Before:
					return DateSearchOperator.Before;
				case AddInViews.Models.Search.DateSearchOperator.Exactly:
					return DateSearchOperator.Exactly;
				case AddInViews.Models.Search.DateSearchOperator.ThisWeek:
					return DateSearchOperator.ThisWeek;
				case AddInViews.Models.Search.DateSearchOperator.LastWeek:
					return DateSearchOperator.LastWeek;
				case AddInViews.Models.Search.DateSearchOperator.ThisMonth:
					return DateSearchOperator.ThisMonth;
				case AddInViews.Models.Search.DateSearchOperator.LastMonth:
					return DateSearchOperator.LastMonth;
			}

			throw new ArgumentOutOfRangeException(nameof(searchOperator), searchOperator, null);
		}

		static FileSizeSearchOperator Convert(AddInViews.Models.Search.FileSizeSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case AddInViews.Models.Search.FileSizeSearchOperator.Less:
					return FileSizeSearchOperator.Less;
				case AddInViews.Models.Search.FileSizeSearchOperator.GreaterOrEquals:
					return FileSizeSearchOperator.GreaterOrEquals;
			}

			throw new ArgumentOutOfRangeException(nameof(searchOperator), searchOperator, null);
		}

		/// <summary>
		/// Only the unit's name is converted and the number is left alone, so 2 with GB stays 2
		/// with GB on the contract side.
		/// </summary>
		static FileSizeUnit Convert(AddInViews.Models.Search.FileSizeUnit unit)
		{
			switch (unit)
			{
				case AddInViews.Models.Search.FileSizeUnit.Bytes:
					return FileSizeUnit.Bytes;
				case AddInViews.Models.Search.FileSizeUnit.KB:
					return FileSizeUnit.KB;
				case AddInViews.Models.Search.FileSizeUnit.MB:
					return FileSizeUnit.MB;
				case AddInViews.Models.Search.FileSizeUnit.GB:
					return FileSizeUnit.GB;
			}

			// Reached for any unit value without a case, such as an integer cast to the enum, and
			// that value is attached to the exception.
			throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
		}

		static IntegerSearchOperator Convert(AddInViews.Models.Search.IntegerSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case AddInViews.Models.Search.IntegerSearchOperator.Equals:
					return IntegerSearchOperator.Equals;
				case AddInViews.Models.Search.IntegerSearchOperator.LessOrEquals:
					return IntegerSearchOperator.LessOrEquals;
				case AddInViews.Models.Search.IntegerSearchOperator.GreaterOrEquals:
					return IntegerSearchOperator.GreaterOrEquals;
			}

			throw new ArgumentOutOfRangeException(nameof(searchOperator), searchOperator, null);
		}

		/// <summary>
		/// Public, unlike the operator overloads, so a caller can convert this whole-search setting
		/// with no condition involved.
		/// </summary>
		public static SearchedObjectType Convert(AddInViews.Models.Search.SearchedObjectType objectType)
		{
			switch (objectType)
			{
				case AddInViews.Models.Search.SearchedObjectType.Files:
					return SearchedObjectType.Files;
				case AddInViews.Models.Search.SearchedObjectType.Folders:
					return SearchedObjectType.Folders;
				case AddInViews.Models.Search.SearchedObjectType.Both:
					return SearchedObjectType.Both;
			}

			throw new ArgumentOutOfRangeException(nameof(objectType), objectType, null);
		}

		/// <summary>
		/// Only All and Any have cases; any other value throws.
		/// </summary>
		public static SearchType Convert(AddInViews.Models.Search.SearchType searchType)
		{
			switch (searchType)
			{
				case AddInViews.Models.Search.SearchType.All:
					return SearchType.All;
				case AddInViews.Models.Search.SearchType.Any:
					return SearchType.Any;
			}

			throw new ArgumentOutOfRangeException(nameof(searchType), searchType, null);
		}

		/// <summary>
		/// Is, Contains, Begins and Ends map one to one. A member added to the view enum throws at
		/// run time until it gets a case here.
		/// </summary>
		static StringSearchOperator Convert(AddInViews.Models.Search.StringSearchOperator searchOperator)
		{
			switch (searchOperator)
			{
				case AddInViews.Models.Search.StringSearchOperator.Is:
					return StringSearchOperator.Is;
				case AddInViews.Models.Search.StringSearchOperator.Contains:
					return StringSearchOperator.Contains;
				case AddInViews.Models.Search.StringSearchOperator.Begins:
					return StringSearchOperator.Begins;
				case AddInViews.Models.Search.StringSearchOperator.Ends:
					return StringSearchOperator.Ends;
			}

			throw new ArgumentOutOfRangeException(nameof(searchOperator), searchOperator, null);
		}
	}
}
