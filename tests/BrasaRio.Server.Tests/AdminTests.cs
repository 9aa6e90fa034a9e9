/*
 * Checks through the WebDAV client that group permissions on folders bind the users in that group.
 * A new user in the group can read but not write or delete in a read-only folder, does not see a
 * folder its group is denied, and cannot change permissions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Users;
using Xunit;

namespace BrasaRio.Server.Tests
{
	public class AdminTests : ServerTestBase
	{
		/// <summary>
		/// The default password matches the one the test logs in with later.
		/// </summary>
		private static UserInformation Ann(string password = "pw") => new UserInformation { Login = "ann", Password = password, FullName = "Ann", Email = "ann@example.com" };

		[Fact]
		public async Task FolderPermissionsOfAGroupBindItsUsers()
		{
			var admin = await LoggedIn();
			await admin.CreateUserGroup("Staff", null);
			await admin.CreateUser("Staff", Ann());
			await admin.MakeCollection(new DavPath("/Contents/P/"));
			await Put(admin, "/Contents/P/x.txt", "x");
			await admin.MakeCollection(new DavPath("/Contents/Q/"));
			// The "*" entry sets no access for every group not listed, so only Staff can read the
			// folder.
			Assert.True((await admin.SetPermissions(new DavPath("/Contents/P/"), new List<GroupPermission>
			{
				new GroupPermission { GroupName = "Staff", Permissions = Permissions.Read },
				new GroupPermission { GroupName = "*", Permissions = Permissions.NoAccess },
			})).Success);
			// Denying Staff on Q is what keeps Q out of the user's listing below.
			Assert.True((await admin.SetPermissions(new DavPath("/Contents/Q/"), new List<GroupPermission> { new GroupPermission { GroupName = "Staff", Permissions = Permissions.NoAccess } })).Success);
			var staff = (await admin.GetPermissions(new DavPath("/Contents/P/"))).GroupPermissions.Single(p => p.GroupName == "Staff");
			Assert.Equal(Permissions.Read, staff.Permissions);
			var ann = await LoggedIn("ann", "pw");
			Assert.Equal("x", await Get(ann, "/Contents/P/x.txt"));
			// Read permission alone refuses a PUT of a new file.
			Assert.False((await ann.Put(new DavPath("/Contents/P/y.txt"), new System.IO.MemoryStream(new byte[1]), null)).Success);
			Assert.False((await ann.Delete(new DavPath("/Contents/P/x.txt"))).Success);
			var contents = await ann.PropertyFind(new DavPath("/Contents/"), Depth.Children, new List<PropertyToFind> { DisplayName });
			// Listing the children returns the parent itself plus P. Q is hidden because access is
			// denied there.
			Assert.Equal(new[] { "/Contents/", "/Contents/P/" }, contents.FoundObjects.Select(o => o.Path.ToString()));
			// A user who is not an admin cannot change permissions, even on a folder it can read.
			Assert.False((await ann.SetPermissions(new DavPath("/Contents/P/"), new List<GroupPermission> { new GroupPermission { GroupName = "Staff", Permissions = Permissions.Write } })).Success);
		}
	}
}
