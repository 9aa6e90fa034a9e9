/*
 * Sends every kind of search condition from the add-in view, through the add-in adapter and then
 * the host adapter, and checks that it comes out as the same kind of object with the same data.
 * Each enum value of every operator is tried, and the two sides are compared as JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Xunit;
using A = BrasaRio.Pipeline.AddInAdapters;
using H = BrasaRio.Pipeline.HostAdapters;
using V = BrasaRio.Pipeline.AddInViews.Models.Search;

namespace BrasaRio.Pipeline.Tests
{
	public class SearchConditionsCrossingTests
	{
		static readonly AddInViews.Models.Tag Tag = new AddInViews.Models.Tag { Id = "t1", Name = "client", Namespace = "ns", DisplayName = "Client" };

		/// <summary>
		/// Lists every declared value of an enum, so the cases grow on their own when an operator
		/// is added.
		/// </summary>
		static IEnumerable<T> All<T>() => (T[])Enum.GetValues(typeof(T));

		/// <summary>
		/// Yields one condition for each operator value. File size conditions get one for each
		/// operator and unit pair. Picklist, user and quick search have no operator, so each gets a
		/// single case.
		/// </summary>
		public static IEnumerable<object[]> Conditions()
		{
			foreach (var o in All<V.ContentSearchOperator>())
				yield return new object[] { new V.ContentSearchCondition { Operator = o, Tag = Tag, PropertyName = "content", Value = "annual report" } };
			foreach (var o in All<V.DateSearchOperator>())
				yield return new object[] { new V.DateSearchCondition { Operator = o, Tag = Tag, Value = new DateTime(2021, 3, 4) } };
			foreach (var o in All<V.IntegerSearchOperator>())
			{
				yield return new object[] { new V.IntegerSearchCondition { Operator = o, Tag = Tag, Value = 42 } };
				// Decimal conditions reuse the integer operators, so both kinds are built in the
				// same loop.
				yield return new object[] { new V.DecimalSearchCondition { Operator = o, Tag = Tag, Value = 4.25m } };
			}
			foreach (var o in All<V.FileSizeSearchOperator>())
				foreach (var u in All<V.FileSizeUnit>())
					yield return new object[] { new V.FileSizeSearchCondition { Operator = o, Unit = u, PropertyName = "size", Value = 7 } };
			foreach (var o in All<V.StringSearchOperator>())
				yield return new object[] { new V.StringSearchCondition { Operator = o, Tag = Tag, Value = "Smith" } };
			yield return new object[] { new V.PicklistSearchCondition { Tag = Tag, Value = "open" } };
			yield return new object[] { new V.UserSearchCondition { PropertyName = "author", Value = "jdoe" } };
			yield return new object[] { new V.QuickSearchCondition { Text = "contract 2021" } };
		}

		/// <summary>
		/// Enums are written by name, so a view enum and a host enum compare equal when their
		/// member names match, even though they are different types.
		/// </summary>
		static JObject Json(object o) => JObject.FromObject(o, JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } }));

		[Theory]
		[MemberData(nameof(Conditions))]
		public void Condition_CrossesFromAddInViewToHostViewUnchanged(V.ISearchCondition condition)
		{
			// The inner Convert turns the add-in view into the contract form, and the outer one
			// turns that into the host view.
			var host = H.SearchConditionsHelper.Convert(A.SearchConditionsHelper.Convert(condition));

			// The view and host types live in different namespaces, so only the simple type names
			// are compared.
			Assert.Equal(condition.GetType().Name, host.GetType().Name);
			Assert.True(JToken.DeepEquals(Json(condition), Json(host)), $"{Json(condition)} became {Json(host)}");
		}

		[Fact]
		public void SearchTypeAndObjectType_CrossUnchanged()
		{
			foreach (var t in All<V.SearchType>())
				Assert.Equal(t.ToString(), H.SearchConditionsHelper.Convert(A.SearchConditionsHelper.Convert(t)).ToString());
			foreach (var t in All<V.SearchedObjectType>())
				Assert.Equal(t.ToString(), H.SearchConditionsHelper.Convert(A.SearchConditionsHelper.Convert(t)).ToString());
		}
	}
}
