/*
 * Exercises the folder services: column lists and browsing, a server holding only its seeded tag
 * definitions, folder create, rename, copy, move and duplicate, folders built from a template, and
 * folder properties. Each case connects, seeds the store directly where it needs content, and
 * checks results both through the services and in Server.Store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class FolderTests : ServiceTestBase
	{
		[Fact]
		public async Task BrowseListsTheChildrenWithTheFolderColumns()
		{
			Seed("/Contents/Case 1/letter.txt", "dear");
			await Connect();
			var folders = Get<IFoldersService>();
			var columns = await folders.Columns(D("/Contents/Case 1/"));
			// Nothing has been saved for Case 1, and exactly these five DAV columns come back in
			// this order.
			Assert.Equal(new[] { "DAV:displayname", "DAV:getcontentlength", "DAV:getlastmodified", "DAV:creator-displayname", "DAV:comment" }, columns.Select(c => c.Id));
			var view = await folders.Browse(new BrowseCriteria { Path = P("/Contents/"), Columns = columns });
			// Browsing /Contents/ names the view Contents and lists Case 1 as its only child.
			Assert.Equal("Contents", view.DisplayName);
			var item = Assert.Single(view.Items);
			Assert.Equal("/Contents/Case 1/", item.Path.ToString());
			Assert.Equal("Case 1", item.Name);
			Assert.Equal("Case 1", item.Tags.First(t => t.Id == "DAV:displayname").Value);
			var files = await folders.Browse(new BrowseCriteria { Path = P("/Contents/Case 1/"), Columns = columns });
			// Compares equal only as a boxed int for the 4 bytes of "dear". Below, 3L << 30 =
			// 3,221,225,472 is past int range and compares as a long, so the value's type follows
			// its size.
			Assert.Equal(4, files.Items.Single().Tags.First(t => t.Id == "DAV:getcontentlength").Value);
			// Only the stored length is changed, not the content, so only the reported size
			// differs.
			Server.Store.Get("/Contents/Case 1/letter.txt").Length = 3L << 30;
			var large = await folders.Browse(new BrowseCriteria { Path = P("/Contents/Case 1/"), Columns = columns });
			Assert.Equal(3L << 30, large.Items.Single().Tags.First(t => t.Id == "DAV:getcontentlength").Value);
			// The list binds column i to each row's Tags[i].
			Assert.Equal(files.Columns.Select(c => c.Id), files.Items.Single().Tags.Take(files.Columns.Count).Select(t => t.Id));
		}

		[Fact]
		public async Task ServerWithOnlyItsSeededDefinitionsBrowsesAndTakesANewTag()
		{
			// Removes the extra definition file, leaving only the definitions the server seeds.
			Server.Store.Remove(Server.Store.Get("/BrasaRioConfig/MetaTags/_Test.xml"));
			Seed("/Contents/A/letter.txt", "dear");
			await Connect();
			var folders = Get<IFoldersService>();
			var view = await folders.Browse(new BrowseCriteria { Path = P("/Contents/A/"), Columns = await folders.Columns(D("/Contents/A/")) });
			var tags = Assert.Single(view.Items).Tags;
			Assert.Equal(4, tags.Single(t => t.Id == "DAV:getcontentlength").Value);
			Assert.Equal("admin", tags.Single(t => t.Id == "DAV:creator-displayname").Value);
			// Saving a new tag through the admin service must succeed with only those seeded
			// definitions present.
			var tag = new Models.Administration.Tags.Tag { TagDescriptor = new Models.Administration.Tags.TagDescriptor { Id = "BRASARIO:/Matter", DisplayName = "Matter" } };
			Assert.True((await Get<Abstracts.Administration.ITagsAdminService>().SaveTag(tag)).Success);
		}

		[Fact]
		public async Task FolderIsCreatedRenamedCopiedMovedAndDuplicated()
		{
			await Connect();
			var folders = Get<IFoldersService>();
			await folders.Create(D("/Contents/A/"));
			// The lower-case "a" still finds the folder made as "A", so the existence check
			// ignores case.
			Assert.True(await folders.FolderAlreadyExists(D("/Contents/a/")));
			await folders.Rename(D("/Contents/A/"), "B", null);
			Seed("/Contents/B/x.txt", "x");
			await folders.Create(D("/Contents/C/"));
			// The copy lands under C as C/B with its content.
			await folders.DeepCopy(new List<NamedObjectDescriptor> { new NamedObjectDescriptor { Path = P("/Contents/B/"), Name = "B" } }, new List<string>(), D("/Contents/C/"), new Progress());
			Assert.NotNull(Server.Store.Get("/Contents/C/B/x.txt"));
			await folders.Move(new List<NamedObjectDescriptor> { new NamedObjectDescriptor { Path = P("/Contents/B/x.txt"), Name = "x.txt" } }, new List<string>(), D("/Contents/C/"), new Progress());
			Assert.NotNull(Server.Store.Get("/Contents/C/x.txt"));
			// The move leaves nothing at the source.
			Assert.Null(Server.Store.Get("/Contents/B/x.txt"));
			await folders.Duplicate(new List<NamedObjectDescriptor> { new NamedObjectDescriptor { Path = P("/Contents/C/x.txt"), Name = "x.txt" } });
			// The second duplicate gets " copy 2" because " copy" is already taken by the first.
			await folders.Duplicate(new List<NamedObjectDescriptor> { new NamedObjectDescriptor { Path = P("/Contents/C/x.txt"), Name = "x.txt" } });
			Assert.NotNull(Server.Store.Get("/Contents/C/x copy.txt"));
			Assert.NotNull(Server.Store.Get("/Contents/C/x copy 2.txt"));
			Assert.True(await folders.FolderIsAccessible(D("/Contents/C/")));
			// A folder that was never created reports false rather than throwing.
			Assert.False(await folders.FolderIsAccessible(D("/Contents/Z/")));
		}

		[Fact]
		public async Task FolderFromATemplateHoldsItsFoldersAndDocumentsWithTheirTagsAndPermissions()
		{
			Seed("/BrasaRioConfig/MasterDocuments/Letter.txt", "Dear client");
			await Connect();
			var templates = Get<ITemplateService>();
			// Its folders and documents are then addressed by paths that start with Matter/.
			await templates.Create("Matter", null);
			var readOnly = new ObjectPermissions { DefaultPermission = DefaultPermission.ReadOnly, GroupPermissions = new List<GroupPermission>() };
			await templates.SaveFolder(new Folder { Path = "Matter/Mail/", Name = "Mail", TagValues = new List<TagValue> { new TagValue { Id = "BRASARIO:Client", Value = "ACME" } }, Permissions = readOnly }, "Mail");
			// Source is the seeded master, whose text becomes the document's content and is
			// checked at the end.
			await templates.SaveDocument(new Document { Path = "Matter/Mail/Letter.txt", Name = "Letter.txt", Source = "/BrasaRioConfig/MasterDocuments/Letter.txt" }, "Letter.txt", false);
			var progress = new Progress();
			// The template is checked in before the folder refers to it by path.
			await Get<IVersionService>().CheckIn(new[] { D("/BrasaRioConfig/Templates/Matter.template.xml") }, false, progress, progress, new List<UpdateObjectTags>());
			var folders = Get<IFoldersService>();
			await folders.Create(D("/Contents/Case/"));
			// Setting TemplatePath on an existing folder builds the template's folders and
			// documents inside it, with their tags and permissions.
			await folders.Save(new FolderProperties { ObjectToUpdate = D("/Contents/Case/"), TemplatePath = "/BrasaRioConfig/Templates/Matter.template.xml" });

			Assert.Equal("ACME", (await folders.FolderTagValues(D("/Contents/Case/Mail/"))).Single(t => t.Id == "BRASARIO:Client").Value);
			Assert.Equal(DefaultPermission.ReadOnly, (await Get<IPermissionsService>().GetPermissions("/Contents/Case/Mail/")).DefaultPermission);
			var mail = await folders.Browse(new BrowseCriteria { Path = P("/Contents/Case/Mail/"), Columns = await folders.DefaultColumnDescriptors() });
			// 11 is the byte length of "Dear client".
			Assert.Equal(11, Assert.Single(mail.Items).Tags.Single(t => t.Id == "DAV:getcontentlength").Value);
		}

		[Fact]
		public async Task FolderPropertiesSetItsTagsColumnsAndDocumentTags()
		{
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			var folders = Get<IFoldersService>();
			// A single Save sets the folder's tags, its column ids and its document tag
			// definitions together.
			await folders.Save(new FolderProperties
			{
				ObjectToUpdate = D("/Contents/A/"),
				SetTags = new List<TagValue> { new TagValue { Id = "BRASARIO:Client", Value = "ACME" } },
				ColumnIds = new List<string> { "DAV:displayname", "BRASARIO:Client" },
				DocumentTags = new List<FileMetatag> { new FileMetatag { Namespace = "BRASARIO:", Name = "Client", IsRequired = true } },
			});
			Assert.Equal("ACME", (await folders.FolderTagValues(D("/Contents/A/"))).Single(t => t.Id == "BRASARIO:Client").Value);
			Assert.Equal(new[] { "DAV:displayname", "BRASARIO:Client" }, (await folders.Columns(D("/Contents/A/"))).Select(c => c.Id));
			Assert.True(Assert.Single(await folders.DocumentTags(D("/Contents/A/"))).IsRequired);
			// A folder under BrasaRioConfig counts as admin and one under Contents does not.
			Assert.True(await folders.FolderIsAdmin(D("/BrasaRioConfig/Reports/")));
			Assert.False(await folders.FolderIsAdmin(D("/Contents/A/")));
		}
	}
}
