using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.ErrorCodes;
using Xunit;

namespace BrasaRio.Server.Tests
{
	public class DocumentTests : ServerTestBase
	{
		private static readonly PropertyToFind Checksum = new PropertyToFind { Name = "checksum", Namespace = "BRASARIO:" };
		private static readonly PropertyToFind DocumentId = new PropertyToFind { Name = "documentid", Namespace = "BRASARIO:" };
		private static readonly PropertyToFind VersionName = new PropertyToFind { Name = "version-name", Namespace = "DAV:" };

		private static object Value(PropertyFindResult result, string name) =>
			result.FoundObjects.Single().FoundProperties.FirstOrDefault(p => p.Name == name)?.Value;

		[Fact]
		public async Task BrowseListsTheFirstStartFoldersAndBatchSkipsMissingPaths()
		{
			var client = await LoggedIn();
			var root = await client.PropertyFind(DavPath.CreateRootPath(), Depth.Children, new List<PropertyToFind> { DisplayName });
			Assert.Equal(new[] { "/", "/BrasaRioConfig/", "/Contents/", "/Home/", "/Trash/" }, root.FoundObjects.Select(o => o.Path.ToString()));
			Assert.Equal("Contents", root.FoundObjects[2].FoundProperties.Single().Value);
			var all = await client.PropertyFind(new DavPath("/Home/"), Depth.Infinity, new List<PropertyToFind> { DisplayName });
			Assert.Contains(all.FoundObjects, o => o.Path.ToString() == "/Home/admin/.views/");
			var batch = await client.BatchPropertyFind(new List<DavPath> { new DavPath("/BrasaRioConfig/Client Extensions/Windows/"), new DavPath("/Nowhere/") }, new List<PropertyToFind> { DisplayName });
			Assert.Equal("/BrasaRioConfig/Client Extensions/Windows/", batch.FoundObjects.Single().Path.ToString());
		}

		[Fact]
		public async Task PutThenGetGivesBackTheBytesAndTheirChecksumStays()
		{
			var client = await LoggedIn();
			var path = new DavPath("/Contents/a b+c.txt");
			var put = await client.Put(path, new MemoryStream(Encoding.UTF8.GetBytes("hello")), null);
			Assert.True(put.Success);
			Assert.Equal("hello", await Get(client, path.ToString()));
			Assert.True((await client.Head(path)).Success);
			Assert.Equal(GetErrorCode.NotFound, (await client.Get(new DavPath("/Contents/none.txt"), null)).ErrorCode);
			Assert.True((await client.PropertyPatch(path, new List<PropertyToUpdate> { new PropertyToUpdate { Name = "checksum", Namespace = "BRASARIO:", Value = put.Checksum } })).Success);
			var found = await client.PropertyFind(path, Depth.CurrentOnly, new List<PropertyToFind> { Checksum, VersionName });
			Assert.Equal(put.Checksum, Value(found, "checksum"));
			Assert.Equal("version-name", found.FoundObjects.Single().MissedProperties.Single().Name);
		}

		[Fact]
		public async Task FolderOperationsMoveCopyRenameCombineTrashAndDelete()
		{
			var client = await LoggedIn();
			Assert.True((await client.MakeCollection(new DavPath("/Contents/F/"))).Success);
			Assert.Equal(MakeCollectionErrorCode.MethodNotAllowed, (await client.MakeCollection(new DavPath("/Contents/F/"))).ErrorCode);
			await Put(client, "/Contents/F/d.txt", "d");
			Assert.True((await client.Copy(new DavPath("/Contents/F/"), new DavPath("/Contents/G/"), false)).Success);
			Assert.False((await client.Copy(new DavPath("/Contents/F/"), new DavPath("/Contents/G/"), false)).Success);
			Assert.True((await client.Move(new DavPath("/Contents/G/"), new DavPath("/Contents/H/"))).Success);
			Assert.NotEmpty((await client.Move(new DavPath("/Contents/F/"), new DavPath("/Contents/H/"))).ErrorMessage);
			Assert.True((await client.Rename(new DavPath("/Contents/H/d.txt"), new DavPath("e 1.txt"))).Success);
			var id = Value(await client.PropertyFind(new DavPath("/Contents/H/e 1.txt"), Depth.CurrentOnly, new List<PropertyToFind> { DocumentId }), "documentid");
			Assert.Equal("/Contents/H/e 1.txt", (await client.GetPathFromGuid((string)id)).Path);
			Assert.True((await client.Combine(new DavPath("/Contents/F/"), new DavPath("/Contents/H/"))).Success);
			Assert.Equal("d", await Get(client, "/Contents/H/d.txt"));
			Assert.True((await client.Trash(new DavPath("/Contents/F/"))).Success);
			Assert.Equal("d", await Get(client, "/Trash/admin/Contents/F/d.txt"));
			Assert.True((await client.Move(new DavPath("/Contents/H/d.txt"), new DavPath("/Trash/admin/Contents/H/d.txt"))).Success);
			Assert.True((await client.Delete(new DavPath("/Contents/H/"))).Success);
			Assert.True((await client.Move(new DavPath("/Trash/admin/Contents/H/d.txt"), new DavPath("/Contents/H/d.txt"))).Success);
			Assert.True((await client.Delete(new DavPath("/Contents/H/"))).Success);
			Assert.Equal(DeleteErrorCode.NotFound, (await client.Delete(new DavPath("/Contents/H/"))).ErrorCode);
			Assert.False((await client.Delete(new DavPath("/Contents/"))).Success);
		}

		[Fact]
		public async Task CheckInMakesVersionsThatStayReadable()
		{
			var client = await LoggedIn();
			var path = new DavPath("/Contents/v.txt");
			await Put(client, path.ToString(), "one");
			Assert.True((await client.VersionControl(path)).Success);
			Assert.False((await client.Put(path, new MemoryStream(new byte[1]), null)).Success);
			Assert.True((await client.CheckOut(path)).Success);
			Assert.Equal(CheckOutErrorCode.RepeatedActionAttempt, (await client.CheckOut(path)).ErrorCode);
			await Put(client, path.ToString(), "two");
			Assert.True((await client.CheckIn(path)).Success);
			Assert.Equal(CheckInErrorCode.RepeatedActionAttempt, (await client.CheckIn(path)).ErrorCode);
			var tree = await client.VersionTree(path, new List<PropertyToFind> { VersionName }, null);
			Assert.Equal(new[] { "/Contents/v.txt?version=1", "/Contents/v.txt?version=2" }, tree.FoundObjects.Select(o => o.Path.ToString()));
			Assert.Equal("one", await Get(client, "/Contents/v.txt?version=1"));
			Assert.True((await client.CheckOut(path)).Success);
			await Put(client, path.ToString(), "three");
			Assert.True((await client.UndoCheckOut(path)).Success);
			Assert.Equal("two", await Get(client, path.ToString()));
			Assert.True((await client.Copy(path, new DavPath("/Contents/w.txt"), true)).Success);
			Assert.Equal(2, (await client.VersionTree(new DavPath("/Contents/w.txt"), new List<PropertyToFind> { VersionName }, null)).FoundObjects.Count);
		}
	}
}
