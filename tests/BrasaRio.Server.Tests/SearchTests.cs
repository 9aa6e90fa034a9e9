using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Abstracts;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Search;
using Xunit;

namespace BrasaRio.Server.Tests
{
	public class SearchTests : ServerTestBase
	{
		private static SearchParameters Query(SearchType type, int? limit, params SearchCondition[] conditions) => new SearchParameters
		{
			PropertiesToFind = new List<PropertyToFind> { DisplayName },
			ScopePath = "/Contents/",
			Depth = Depth.Infinity,
			Limit = limit,
			SearchCriteria = new SearchCriteria { SearchType = type, ObjectType = SearchedObjectType.Files, Conditions = conditions.ToList() },
		};

		private static async Task<IClient> WithDocuments(IClient client)
		{
			Assert.True((await client.MakeCollection(new DavPath("/Contents/s/"))).Success);
			await Put(client, "/Contents/s/Report.txt", "quarterly numbers rose");
			await Put(client, "/Contents/s/notes.txt", "meeting about numbers");
			await Put(client, "/Contents/other.txt", "nothing here");
			return client;
		}

		[Fact]
		public async Task SearchMatchesNamesAndContentInScopeAndPages()
		{
			var client = await WithDocuments(await LoggedIn());
			var phrase = await client.Search(new DavPath("/Contents/"), Query(SearchType.And, null, new SearchCondition { Operator = SearchOperator.ContentPhrase, Value = "quarterly numbers" }));
			Assert.Equal("/Contents/s/Report.txt", phrase.FoundObjects.Single().Path.ToString());
			var name = await client.Search(new DavPath("/Contents/"), Query(SearchType.And, null, new SearchCondition { Property = DisplayName, Operator = SearchOperator.StringContains, Value = "REPORT" }));
			Assert.Equal("Report.txt", name.FoundObjects.Single().FoundProperties.Single().Value);
			var anyWord = await client.Search(new DavPath("/Contents/"), Query(SearchType.Or, 2, new SearchCondition { Operator = SearchOperator.ContentAnyWord, Value = "numbers nothing" }));
			Assert.Equal(new[] { "Report.txt", "notes.txt" }, anyWord.FoundObjects.Select(o => o.FoundProperties.Single().Value));
			Assert.True(anyWord.CanLoadMore);
			var none = await client.Search(new DavPath("/Contents/"), Query(SearchType.And, null, new SearchCondition { Operator = SearchOperator.ContentAllWords, Value = "numbers nothing" }));
			Assert.True(none.Success);
			Assert.Empty(none.FoundObjects);
		}
	}
}
