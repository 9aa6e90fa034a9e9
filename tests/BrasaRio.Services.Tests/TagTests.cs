/*
 * Tests tag definitions, typed tag values and tag administration against seeded definition files.
 * The first test adds a multiline field to the definitions and reads groups, types and picklists.
 * The second stores a value of each type with a new document and reads them back typed, then
 * updates them. The third checks out a definition file, adds a tag and a group through the admin
 * service, checks in and inspects the saved XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class TagTests : ServiceTestBase
	{
		[Fact]
		public async Task TagDefinitionsGiveGroupsTypesAndPicklists()
		{
			// A multiline field of the named type leaves the other fields of that type single-line.
			Seed("/BrasaRioConfig/MetaTags/_Test.xml", MetaTags.Replace("</metatags>", @"<metatag tag=""BRASARIO:/Notes"" displayname=""Notes"" type=""Status"" numberoflines=""3"" parentgroups=""BRASARIO:Case""/></metatags>"));
			await Connect();
			var tags = Get<ITagsService>();
			Assert.Contains(await tags.AllGroups(), g => g.Descriptor.Id == "BRASARIO:Case");
			var all = await tags.AllTags();
			Assert.Equal(TagType.Decimal, all.Single(t => t.Descriptor.Id == "BRASARIO:Amount").TypeDefinition.Type);
			var status = all.Single(t => t.Descriptor.Id == "BRASARIO:Status").TypeDefinition;
			Assert.True(status.IsPicklist);
			// Picklist values keep their defined order.
			Assert.Equal(new[] { "Open", "C" }, status.Values.Select(v => v.Value));
			Assert.False(status.IsMultiline);
			Assert.True(all.Single(t => t.Descriptor.Id == "BRASARIO:Notes").TypeDefinition.IsMultiline);
			// Live properties such as the last-modified date are not editable.
			Assert.False(all.Single(t => t.Descriptor.Id == "DAV:getlastmodified").IsEditable);
		}

		[Fact]
		public async Task TagValuesOfEachTypeComeBackAsTheirTypeAndUpdate()
		{
			await Connect();
			var file = Path.Combine(FileSystemHelperRoot, "a.txt");
			File.WriteAllText(file, "a");
			// The value read back is converted to UTC before comparing, so it may return in
			// another kind as long as the instant matches.
			var due = new DateTime(2024, 5, 17, 10, 30, 0, DateTimeKind.Utc);
			// One value per type: string, decimal, integer, date and a picklist entry.
			var values = new List<TagValue>
			{
				new TagValue { Id = "BRASARIO:Client", Value = "ACME" }, new TagValue { Id = "BRASARIO:Amount", Value = 1.25m },
				new TagValue { Id = "BRASARIO:Pages", Value = 12 }, new TagValue { Id = "BRASARIO:Due", Value = due }, new TagValue { Id = "BRASARIO:Status", Value = "C" },
			};
			var document = (await Get<IDocumentsService>().AddExistingFiles(new List<string> { file }, D("/Contents/"), values, new Progress())).Single();
			var read = (await Get<IDocumentsService>().DocumentTagValues(document)).ToDictionary(v => v.Id, v => v.Value);
			Assert.Equal("ACME", read["BRASARIO:Client"]);
			// Assert.Equal compares as object here, so the value must come back as a decimal, and
			// below as an int, not as a string.
			Assert.Equal(1.25m, read["BRASARIO:Amount"]);
			Assert.Equal(12, read["BRASARIO:Pages"]);
			Assert.Equal(due, ((DateTime)read["BRASARIO:Due"]).ToUniversalTime());
			Assert.Equal("C", read["BRASARIO:Status"]);
			await Get<IVersionService>().UpdateTags(new List<UpdateObjectTags>
			{
				new UpdateObjectTags { ObjectToUpdate = document, SetTags = new List<TagValue> { new TagValue { Id = "BRASARIO:Pages", Value = 13 } }, RemoveTags = new List<string> { "BRASARIO:Client" } },
			}, new Progress());
			read = (await Get<IDocumentsService>().DocumentTagValues(document)).ToDictionary(v => v.Id, v => v.Value);
			Assert.Equal(13, read["BRASARIO:Pages"]);
			Assert.False(read.ContainsKey("BRASARIO:Client"));
		}

		[Fact]
		public async Task AdministratorAddsATagToACheckedOutDefinitionFile()
		{
			await Connect();
			var definitions = D("/BrasaRioConfig/MetaTags/_Test.xml");
			var progress = new Progress();
			await Get<IVersionService>().CheckOut(new[] { definitions }, progress, progress, progress);
			var admin = Get<ITagsAdminService>();
			// The id has a '/' after its namespace, yet the listing is expected to show
			// BRASARIO:Matter while the saved file keeps BRASARIO:/Matter.
			var tag = new Tag { TagDescriptor = new TagDescriptor { Id = "BRASARIO:/Matter", DisplayName = "Matter", FilePath = "/BrasaRioConfig/MetaTags/_Test.xml" }, ParentGroupName = "Case" };
			tag.TypeDefinitionModel.Type = TagType.String;
			Assert.True((await admin.SaveTag(tag)).Success);
			// A tag can sit at the top level or under a group, so both levels are searched.
			Assert.Contains((await admin.List()).SelectMany(i => new[] { i }.Concat(i.Children ?? new List<TagTreeItem>())), i => i.TagDescriptor.Id == "BRASARIO:Matter");
			// A new group goes into the file's root, which here is not a MetaTagDefinition element.
			var group = new TagGroup { TagDescriptor = new TagDescriptor { Id = "BRASARIO:/Billing", DisplayName = "Billing", FilePath = "/BrasaRioConfig/MetaTags/_Test.xml" } };
			Assert.True((await admin.SaveGroup(group)).Success);
			await Get<IVersionService>().CheckIn(new[] { definitions }, false, progress, progress, new List<UpdateObjectTags>());
			// Saved content is read from the server store after check-in.
			var saved = File.ReadAllText(Server.Store.ContentFile(Server.Store.Get("/BrasaRioConfig/MetaTags/_Test.xml"), null));
			Assert.Contains("BRASARIO:/Matter", saved);
			Assert.Contains("BRASARIO:/Billing", saved);
		}
	}
}
