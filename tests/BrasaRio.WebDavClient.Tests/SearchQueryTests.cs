/*
 * Builds a DAV basicsearch query from search parameters and checks its XML: scope href and depth,
 * the where clause, the result limit, the selected properties and the ordering.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BrasaRio.WebDavClient.Concrete.Converters;
using BrasaRio.WebDavClient.Concrete.Internal;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Search;
using Xunit;

namespace BrasaRio.WebDavClient.Tests
{
	public class SearchQueryTests
	{
		/// <summary>
		/// DAV: namespace used to reach each element of the generated query.
		/// </summary>
		private static readonly XNamespace D = "DAV:";

		[Fact]
		public void CreateSearchQuery_WritesScopeFilterConditionsLimitAndOrder()
		{
			var displayName = new PropertyToFind { Name = "displayname", Namespace = "DAV:" };
			var parameters = new SearchParameters
			{
				ScopePath = "/Contents/",
				Depth = Depth.Infinity,
				PropertiesToFind = new List<PropertyToFind> { displayName, new PropertyToFind { Name = "checksum", Namespace = "BRASARIO:" } },
				SearchCriteria = new SearchCriteria
				{
					SearchType = SearchType.Or,
					ObjectType = SearchedObjectType.Files,
					Conditions = new List<SearchCondition>
					{
						new SearchCondition { Property = displayName, Operator = SearchOperator.StringContains, Value = "Report" },
						new SearchCondition { Operator = SearchOperator.ContentPhrase, Value = "due date" },
						new SearchCondition { Operator = SearchOperator.ContentAnyWord, Value = "tax fee" }
					}
				}
			};
			var helper = new SearchHelper(new PropertyFindHelper(), new DateConverter());

			var basicsearch = XElement.Parse(helper.CreateSearchQuery(parameters)).Element(D + "basicsearch");

			var scope = basicsearch.Element(D + "from").Element(D + "scope");
			Assert.Equal("/Contents/", scope.Element(D + "href").Value);
			Assert.Equal("infinity", scope.Element(D + "depth").Value);
			// With "or", the files-only filter stays outside the alternatives.
			var and = basicsearch.Element(D + "where").Element(D + "and");
			Assert.NotNull(and.Element(D + "not").Element(D + "is-collection"));
			var or = and.Element(D + "or");
			var like = or.Element(D + "like");
			// A string-contains condition becomes a caseless like with the value lower-cased and
			// wrapped in %, so Report becomes %report%.
			Assert.Equal("yes", (string)like.Attribute("caseless"));
			Assert.NotNull(like.Element(D + "prop").Element(D + "displayname"));
			Assert.Equal("%report%", like.Element(D + "typed-literal").Value);
			// A phrase search quotes the whole value; an any-word search joins its words with '|',
			// so tax fee becomes tax|fee.
			Assert.Equal(new[] { "\"due date\"", "tax|fee" }, or.Elements(D + "contains").Select(c => c.Value));
			// No limit is given in the parameters, so 50 comes from the helper itself.
			Assert.Equal("50", basicsearch.Element(D + "limit").Element(D + "nresults").Value);
			Assert.NotNull(basicsearch.Element(D + "select").Element(D + "prop").Element(XName.Get("checksum", "BRASARIO:")));
			// Results are ordered by display name even though the parameters request no order.
			Assert.NotNull(basicsearch.Element(D + "orderby").Element(D + "order").Element(D + "prop").Element(D + "displayname"));
		}
	}
}
