using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Models;
using BrasaRio.WebDavClient.Models.Administration.Email;
using BrasaRio.WebDavClient.Models.Administration.License;
using BrasaRio.WebDavClient.Models.Administration.Users;
using BrasaRio.WebDavClient.Models.Subscriptions;
using Xunit;

namespace BrasaRio.Server.Tests
{
	public class AdminTests : ServerTestBase
	{
		private static UserInformation Ann(string password = "pw") => new UserInformation { Login = "ann", Password = password, FullName = "Ann", Email = "ann@example.com" };

		[Fact]
		public async Task UsersAndGroupsAreListedChangedAndRemoved()
		{
			var admin = await LoggedIn();
			Assert.True((await admin.CreateUserGroup("Staff", null)).Success);
			Assert.True((await admin.CreateUserGroup("Lawyers", "Staff")).Success);
			Assert.True((await admin.CreateUser("Staff", Ann())).Success);
			Assert.False((await admin.CreateUser("Staff", Ann())).Success);
			Assert.True((await admin.ModifyUserGroups("ann", new List<string> { "Lawyers" }, new List<string> { "Staff" })).Success);
			var list = await admin.UsersAndGroups();
			Assert.Equal(new[] { "Administrators", "Staff", "Lawyers" }, list.Groups.Select(g => g.Name));
			Assert.Equal(new[] { "Lawyers" }, list.Users.Single(u => u.Login == "ann").Groups);
			var ann = await LoggedIn("ann", "pw");
			Assert.Equal("ann", (await ann.UsersAndGroups()).Users.Single().Login);
			Assert.False((await ann.CreateUserGroup("Mine", null)).Success);
			Assert.True((await ann.ModifyUser("ann", Ann("new"))).Success);
			await LoggedIn("ann", "new");
			Assert.False((await admin.DeleteUserGroup("Administrators")).Success);
			Assert.True((await admin.DeleteUserGroup("Lawyers")).Success);
			Assert.True((await admin.DeleteUser("ann")).Success);
			Assert.False((await Client("ann", "new").Options()).Success);
		}

		[Fact]
		public async Task FolderPermissionsOfAGroupBindItsUsers()
		{
			var admin = await LoggedIn();
			await admin.CreateUserGroup("Staff", null);
			await admin.CreateUser("Staff", Ann());
			await admin.MakeCollection(new DavPath("/Contents/P/"));
			await Put(admin, "/Contents/P/x.txt", "x");
			await admin.MakeCollection(new DavPath("/Contents/Q/"));
			Assert.True((await admin.SetPermissions(new DavPath("/Contents/P/"), new List<GroupPermission>
			{
				new GroupPermission { GroupName = "Staff", Permissions = Permissions.Read },
				new GroupPermission { GroupName = "*", Permissions = Permissions.NoAccess },
			})).Success);
			Assert.True((await admin.SetPermissions(new DavPath("/Contents/Q/"), new List<GroupPermission> { new GroupPermission { GroupName = "Staff", Permissions = Permissions.NoAccess } })).Success);
			var staff = (await admin.GetPermissions(new DavPath("/Contents/P/"))).GroupPermissions.Single(p => p.GroupName == "Staff");
			Assert.Equal(Permissions.Read, staff.Permissions);
			var ann = await LoggedIn("ann", "pw");
			Assert.Equal("x", await Get(ann, "/Contents/P/x.txt"));
			Assert.False((await ann.Put(new DavPath("/Contents/P/y.txt"), new System.IO.MemoryStream(new byte[1]), null)).Success);
			Assert.False((await ann.Delete(new DavPath("/Contents/P/x.txt"))).Success);
			var contents = await ann.PropertyFind(new DavPath("/Contents/"), Depth.Children, new List<PropertyToFind> { DisplayName });
			Assert.Equal(new[] { "/Contents/", "/Contents/P/" }, contents.FoundObjects.Select(o => o.Path.ToString()));
			Assert.False((await ann.SetPermissions(new DavPath("/Contents/P/"), new List<GroupPermission> { new GroupPermission { GroupName = "Staff", Permissions = Permissions.Write } })).Success);
		}

		[Fact]
		public async Task SharesAreMadeWithAHashedPasswordListedAndDeleted()
		{
			var admin = await LoggedIn();
			await Put(admin, "/Contents/sh.txt", "s");
			var share = new Share
			{
				Path = "/Contents/sh.txt", Title = "For Bob", Recipient = "bob@example.com", HasPassword = true, RawPassword = "open sesame",
				ExpiryDateString = DateTime.Now.AddDays(5).ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture),
			};
			var made = await admin.SetShare(share);
			Assert.True(made.Success);
			Assert.StartsWith(Server.RootUrl, made.Share.Url);
			Assert.StartsWith("DM01", made.Share.SecurePassword);
			Assert.Equal("For Bob", (await admin.ListShares()).Shares.Single().Title);
			share.ExpiryDateString = DateTime.Now.AddDays(200).ToString("yyyy-MMM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			Assert.False((await admin.SetShare(share)).Success);
			Assert.True((await admin.DeleteShare(made.Share)).Success);
			Assert.Empty((await admin.ListShares()).Shares);
		}

		[Fact]
		public async Task SubscriptionsFollowTheEmailNotificationProperty()
		{
			var admin = await LoggedIn();
			var notify = new PropertyToUpdate { Name = "EmailNotification", Namespace = "BRASARIO:", Value = (int)(SubscriptionType.DocumentAdded | SubscriptionType.FolderAdded) };
			Assert.True((await admin.PropertyPatch(new DavPath("/Contents/"), new List<PropertyToUpdate> { notify })).Success);
			var subscription = (await admin.ListSubscriptions()).Subscriptions.Single();
			Assert.Equal(("/Contents/", "Contents", SubscriptionType.DocumentAdded | SubscriptionType.FolderAdded), (subscription.Path, subscription.Name, subscription.SubscriptionType));
			notify.Remove = true;
			await admin.PropertyPatch(new DavPath("/Contents/"), new List<PropertyToUpdate> { notify });
			Assert.Empty((await admin.ListSubscriptions()).Subscriptions);
		}

		[Fact]
		public async Task SmtpSettingsAreStoredAndTestedWithoutSending()
		{
			var admin = await LoggedIn();
			var settings = new EmailConfiguration { EnableEmailNotifications = true, SmtpServer = "mail.example.com", Port = 587, Encryption = EncryptionType.Ssl, EmailAddress = "dm@example.com", Name = "DM", TestEmailAddress = "me@example.com" };
			Assert.True((await admin.SetEmailConfiguration(settings)).Success);
			var stored = (await admin.GetEmailConfiguration()).Configuration;
			Assert.Equal(("mail.example.com", 587, EncryptionType.Ssl, true), (stored.SmtpServer, stored.Port, stored.Encryption, stored.EnableEmailNotifications));
			Assert.True((await admin.TestEmailConfiguration(settings)).Success);
			settings.Port = 0;
			var test = await admin.TestEmailConfiguration(settings);
			Assert.False(test.Success);
			Assert.Contains("port", test.Message);
		}

		[Fact]
		public async Task TheLicenceServerHoldsNoKeyAndRefusesAnyChange()
		{
			var admin = await LoggedIn();
			var licence = await admin.GetLicense();
			Assert.True(licence.Success);
			Assert.Equal(string.Empty, licence.License.Key);
			var change = await admin.SetLicense(new License { Key = "ANY-KEY", ExpiryDate = DateTime.Today.AddYears(1), FullUsersNamed = 10 });
			Assert.False(change.Success);
			Assert.Equal(SetLicenseErrorCode.OperationError, change.ErrorCode);
			Assert.Equal(string.Empty, (await admin.GetLicense()).License.Key);
		}
	}
}
