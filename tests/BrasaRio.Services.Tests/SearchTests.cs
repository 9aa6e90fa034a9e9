/*
 * Runs the search and saved-view services over documents seeded under /Contents/A/, with BRASARIO
 * properties set directly in the store. Tag looks up a condition's descriptor by id in the
 * server's tag list. SeedCases adds acme.txt and other.txt with Client values and then connects,
 * so the second case seeds big.txt before calling it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Tags;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Search;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class SearchTests : ServiceTestBase
	{
		/// <summary>
		/// Fails the test unless exactly one tag has the id.
		/// </summary>
		private async Task<ITagDescriptor> Tag(string id) => (await Get<ITagsService>().AllTags()).Single(t => t.Descriptor.Id == id).Descriptor;

		private async Task SeedCases()
		{
			Seed("/Contents/A/acme.txt", "alpha");
			Seed("/Contents/A/other.txt", "beta");
			// Store properties are keyed as "{namespace}name", so the tag BRASARIO:Client reads
			// "{BRASARIO:}Client".
			Server.Store.Get("/Contents/A/acme.txt").Props["{BRASARIO:}Client"] = "ACME Ltd";
			Server.Store.Get("/Contents/A/other.txt").Props["{BRASARIO:}Client"] = "Globex";
			await Connect();
		}

		[Fact]
		public async Task NameConditionsOfTheTopBarFindADocumentOrAFolderByItsName()
		{
			await SeedCases();
			// Searches /Contents/ with one string condition and no extra columns, expects a single
			// hit, and returns its path.
			async Task<string> Find(string id, StringSearchOperator op, string value) => Assert.Single((await Get<ISearchService>().Search(new SearchCriteria
			{
				Scope = D("/Contents/"), Columns = new List<ITagDescriptor>(), Conditions = new List<ISearchCondition> { new StringSearchCondition { Tag = await Tag(id), Operator = op, Value = value } },
			})).SearchResults.Items).Path.ToString();
			Assert.Equal("/Contents/A/acme.txt", await Find("BRASARIO:file-name", StringSearchOperator.Contains, "acm"));
			// The folder-name condition returns folder A itself, with its trailing slash.
			Assert.Equal("/Contents/A/", await Find("BRASARIO:folder-name", StringSearchOperator.Is, "A"));
		}

		[Fact]
		public async Task EachKindOfConditionBecomesAServerConditionThatSelects()
		{
			Seed("/Contents/A/big.txt", new string('x', 2048));
			Server.Store.Get("/Contents/A/big.txt").Props["{BRASARIO:}Pages"] = "12";
			Server.Store.Get("/Contents/A/big.txt").Props["{BRASARIO:}Status"] = "C";
			Server.Store.Get("/Contents/A/big.txt").Props["{BRASARIO:}Due"] = "2024-01-10T00:00:00Z";
			Server.Store.Get("/Contents/A/big.txt").CheckedOutBy = "admin";
			await SeedCases();
			// Cuts the first 12 characters, exactly "/Contents/A/", so "/Contents/A/big.txt"
			// becomes "big.txt". Hits are comma-joined in result order, and no hit gives "".
			async Task<string> Find(ISearchCondition condition) => string.Join(",", (await Get<ISearchService>().Search(new SearchCriteria
			{
				Scope = D("/Contents/"), Type = SearchType.All, ObjectType = SearchedObjectType.Files, Columns = new List<ITagDescriptor>(), Conditions = new List<ISearchCondition> { condition },
			})).SearchResults.Items.Select(i => i.Path.ToString().Substring(12)));
			// Pages is stored as the text "12" yet is compared as a number against 10.
			Assert.Equal("big.txt", await Find(new IntegerSearchCondition { Tag = await Tag("BRASARIO:Pages"), Operator = IntegerSearchOperator.GreaterOrEquals, Value = 10 }));
			Assert.Equal("big.txt", await Find(new PicklistSearchCondition { Tag = await Tag("BRASARIO:Status"), Value = "C" }));
			// A picklist criterion with no tag is dropped, and the search with no conditions left still runs.
			Assert.Equal("", await Find(new PicklistSearchCondition { Value = "C" }));
			Assert.Equal("big.txt", await Find(new DateSearchCondition { Tag = await Tag("BRASARIO:Due"), Operator = DateSearchOperator.Before, Value = new DateTime(2024, 2, 1) }));
			// "This week" starts on Monday at midnight.
			var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
			// One minute after Monday midnight falls inside the current week whatever day the test
			// runs. It is written in UTC in the same text form as big.txt's Due, which lies
			// outside the week.
			Server.Store.Get("/Contents/A/other.txt").Props["{BRASARIO:}Due"] = monday.AddMinutes(1).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
			Assert.Equal("other.txt", await Find(new DateSearchCondition { Tag = await Tag("BRASARIO:Due"), Operator = DateSearchOperator.ThisWeek }));
			// big.txt holds 2048 bytes, at least 2 KB, while acme.txt and other.txt hold five and
			// four bytes.
			Assert.Equal("big.txt", await Find(new FileSizeSearchCondition { Tag = await Tag("DAV:getcontentlength"), Operator = FileSizeSearchOperator.GreaterOrEquals, Value = 2, Unit = FileSizeUnit.KB }));
			// "ltd" finds "ACME Ltd", so the ends-with test ignores case.
			Assert.Equal("acme.txt", await Find(new StringSearchCondition { Tag = await Tag("BRASARIO:Client"), Operator = StringSearchOperator.Ends, Value = "ltd" }));
			// Each word is matched on its own: "alpha" finds acme.txt and "beta" finds other.txt.
			Assert.Equal("acme.txt,other.txt", await Find(new ContentSearchCondition { Operator = ContentSearchOperator.AnyWord, Value = "alpha beta" }));
			// "<ANY>" selects any checked-out document, and only big.txt has CheckedOutBy set.
			Assert.Equal("big.txt", await Find(new UserSearchCondition { Tag = new Models.Administration.Tags.TagDescriptor { Id = "BRASARIO:/checked-out-user" }, Value = "<ANY>" }));
			Assert.Equal("other.txt", await Find(new QuickSearchCondition { Text = "other" }));
			// c?.Id keeps a null entry in the returned list from throwing.
			Assert.Contains(await Get<ISearchService>().GetSearchColumns(), c => c?.Id == "DAV:displayname");
		}

		[Fact]
		public async Task SavedViewComesBackWithItsCriteria()
		{
			// The criteria are stored in one form whatever the culture: here one with a decimal comma.
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			await SeedCases();
			var views = Get<IViewsService>();
			var view = new View
			{
				Id = "cases",
				Name = "ACME cases",
				ViewType = ViewType.Personal,
				SearchCriteria = new SearchCriteria
				{
					Scope = D("/Contents/"),
					Type = SearchType.Any,
					Columns = new List<ITagDescriptor> { await Tag("DAV:displayname"), await Tag("BRASARIO:Client") },
					Conditions = new List<ISearchCondition>
					{
						new StringSearchCondition { Tag = await Tag("BRASARIO:Client"), Operator = StringSearchOperator.Contains, Value = "ACME" },
						new DecimalSearchCondition { Tag = await Tag("BRASARIO:Amount"), Operator = IntegerSearchOperator.GreaterOrEquals, Value = 1.5m },
					},
				},
			};
			await views.Save(view);
			var item = Assert.Single(await views.List(), v => v.Name == "ACME cases");
			Assert.Equal(ViewType.Personal, item.ViewType);
			// Load takes the listed item's path, not the view's Id.
			var loaded = await views.Load(item.Path.ToString());
			Assert.Equal(SearchType.Any, loaded.SearchCriteria.Type);
			Assert.Equal(new[] { "DAV:displayname", "BRASARIO:Client" }, loaded.SearchCriteria.Columns.Select(c => c.Id));
			var condition = Assert.IsType<StringSearchCondition>(loaded.SearchCriteria.Conditions[0]);
			Assert.Equal(StringSearchOperator.Contains, condition.Operator);
			Assert.Equal("ACME", condition.Value);
			// 1.5 survives the round trip although de-DE would print it as 1,5.
			Assert.Equal(1.5m, Assert.IsType<DecimalSearchCondition>(loaded.SearchCriteria.Conditions[1]).Value);
			loaded.SearchCriteria.Scope = D("/Contents/");
			// With Type Any either condition suffices: only acme.txt has a Client containing ACME,
			// and no document has an Amount, so there is one hit.
			Assert.Single((await Get<ISearchService>().Search(loaded.SearchCriteria)).SearchResults.Items);
			await views.Remove(item);
			// Remove takes the listed item, and afterwards the name no longer appears.
			Assert.DoesNotContain(await views.List(), v => v.Name == "ACME cases");
		}
	}
}
