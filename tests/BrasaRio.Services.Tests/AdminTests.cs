/*
 * Drives the client services against a test server: user and group management, folder permissions,
 * templates, email settings and the licence. Each test connects first, gets a service through Get,
 * and checks the result through the service and, where shown, directly in the server's store.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Administration.Email;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.UsersAndGroups;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class AdminTests : ServiceTestBase
	{
		[Fact]
		public async Task UsersAndGroupsAreCreatedChangedAndDeleted()
		{
			// Services are used only after Connect has signed in.
			await Connect();
			var admin = Get<IUsersAndGroupsService>();
			await admin.SaveGroup(new Group { Name = "Staff" });
			// The group is saved first, so the user can be placed in it.
			await admin.SaveUser(new User { Login = "ann", RealName = "Ann", Password = "pw", Email = "ann@example.com", Level = LevelType.WebUser, Licenced = LicencedType.FloatingUser, ListGroups = new List<string> { "Staff" } });
			Assert.Contains("ann", await admin.AllUsers());
			Assert.Contains("Staff", await admin.AllGroups());
			var ann = await admin.LoadUser("ann");
			Assert.Equal("Ann", ann.RealName);
			Assert.Equal(LevelType.WebUser, ann.Level);
			Assert.Equal(LicencedType.FloatingUser, ann.Licenced);
			Assert.Equal(new[] { "Staff" }, ann.ListGroups);
			ann.RealName = "Ann Smith";
			// Password is cleared before saving. The save still succeeds, and the new name reaches
			// both the service and the server's store.
			ann.Password = null;
			await admin.SaveUser(ann);
			Assert.Equal("Ann Smith", (await admin.LoadUser("ann")).RealName);
			// Reads the server's store directly, so the change is known to have reached the server
			// and not just a local copy.
			Assert.Equal("Ann Smith", Server.Store.FindUser("ann").FullName);
			await admin.DeleteUser("ann");
			await admin.DeleteGroup("Staff");
			// The group is deleted after its only member.
			Assert.DoesNotContain("ann", await admin.AllUsers());
		}

		[Fact]
		public async Task PermissionsOfAFolderAreReadAndWrittenPerGroup()
		{
			// The file is seeded before Connect, so the folder exists when permissions are read.
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			await Get<IUsersAndGroupsService>().SaveGroup(new Group { Name = "Staff" });
			var permissions = Get<IPermissionsService>();
			var current = await permissions.GetPermissions("/Contents/A/");
			// The default permission and the group list are changed on the loaded object and then
			// saved back whole.
			current.DefaultPermission = DefaultPermission.ReadOnly;
			current.GroupPermissions = new List<GroupPermission> { new GroupPermission { Name = "Staff", Permissions = Permission.ReadWriteDelete } };
			await permissions.SetPermissions(current);
			var read = await permissions.GetPermissions("/Contents/A/");
			Assert.Equal(DefaultPermission.ReadOnly, read.DefaultPermission);
			// Both values are read back through a fresh GetPermissions call.
			Assert.Equal(Permission.ReadWriteDelete, read.GroupPermissions.Single(g => g.Name == "Staff").Permissions);
		}

		[Fact]
		public async Task TemplateIsCreatedEditedCheckedInAndOfferedForFolders()
		{
			await Connect();
			var templates = Get<ITemplateService>();
			await templates.Create("Matter", null);
			// Create leaves the new template file checked out to the creating user.
			Assert.Equal("admin", Server.Store.Get("/BrasaRioConfig/Templates/Matter.template.xml").CheckedOutBy);
			Assert.Contains(await templates.List(), t => t.Title == "Matter");
			var template = await templates.Load("Matter");
			// The first two default columns are the ones checked after reload.
			template.Columns = (await Get<IFoldersService>().DefaultColumnDescriptors()).Take(2).ToList();
			template.RequestedTags = new List<Models.Tags.FileMetatag> { new Models.Tags.FileMetatag { Namespace = "BRASARIO:", Name = "Client", IsRequired = true } };
			Assert.True((await templates.Save(template)).Success);
			var progress = new Tests.Progress();
			// The same Progress object serves both progress arguments. No tags are updated on
			// check-in.
			await Get<IVersionService>().CheckIn(new[] { D("/BrasaRioConfig/Templates/Matter.template.xml") }, false, progress, progress, new List<Models.Version.UpdateObjectTags>());
			// Syncing after check-in makes the next Load read the checked-in content.
			await Get<IVersionService>().SyncDocument(D("/BrasaRioConfig/Templates/Matter.template.xml"));
			var loaded = await templates.Load("Matter");
			// Column ids are the namespace followed by the property name.
			Assert.Equal(new[] { "DAV:displayname", "DAV:getcontentlength" }, loaded.Columns.Select(c => c.Id));
			Assert.True(Assert.Single(loaded.RequestedTags).IsRequired);
			// The template is offered for the contents root.
			Assert.Contains(await Get<IFoldersService>().TemplatesForFolder(D("/Contents/")), t => t.DisplayName == "Matter");
		}

		[Fact]
		public async Task EmailConfigurationIsSavedAndTheLicenceStaysRefused()
		{
			await Connect();
			var email = Get<IEmailConfigurationService>();
			var configuration = await email.Load();
			configuration.EnableEmailNotifications = true;
			configuration.SmtpServer = "smtp.example.com";
			// The edited settings are saved, then loaded again to show they persist.
			configuration.Port = 587;
			configuration.Encryption = EncryptionType.Ssl;
			configuration.EmailAddress = "dms@example.com";
			await email.Save(configuration);
			var loaded = await email.Load();
			Assert.Equal("smtp.example.com", loaded.SmtpServer);
			Assert.Equal(587, loaded.Port);
			Assert.Equal(EncryptionType.Ssl, loaded.Encryption);
			var licences = Get<ILicenceService>();
			var licence = await licences.Load();
			// A new server has no licence key.
			Assert.True(string.IsNullOrEmpty(licence.Key));
			licence.Key = "ANY-KEY";
			// Saving any key is refused with a ValidationException.
			await Assert.ThrowsAsync<ValidationException>(() => licences.Save(licence));
		}
	}
}
