/*
 * Drives the client's administration view models against a test server. Each test seeds files
 * where it needs them, then connects, resolves view models and services through Get, and polls
 * with WaitFor until asynchronous loads settle before acting. The areas covered are users and
 * their TOTP secrets, restriction profiles, reports with and without parameters, template tag
 * values, tag groups and permission reverts. Assertions check both the view model and what the
 * server then holds, read through Server.Store or a service.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Reports;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Abstracts.Administration;
using BrasaRio.Services.Models.Administration.Templates;
using BrasaRio.Services.Models.Permissions;
using BrasaRio.Services.Models.Reports;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.UsersAndGroups;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	public class AdminTests : CoreTestBase
	{
		[Fact]
		public async Task UsersAndGroupsLoadAndANewUserIsSavedWithAGeneratedTotpSecret()
		{
			await Connect();
			var dialog = Get<UsersAndGroupsViewModel>();
			// "New user" is enabled (IsAddUserEnabled) once the first group's details have loaded into the group editor.
			await WaitFor(() => dialog.Groups.Any(g => g.Children.Any(u => u.Name == "admin")) && dialog.IsAddUserEnabled);

			dialog.AddUser.Execute(null);
			var editor = dialog.EditUserControl;
			await WaitFor(() => editor.SelectedUser != null && editor.IsNewUser);
			editor.Login = "jane";
			editor.SelectedUser.Email = "jane@example.com";
			editor.NewPassword = editor.VerifyPassword = "Pa55word!";
			editor.TotpEnabled = true;
			// The secret and groups are read before Save, so the checks below show that the store
			// keeps exactly what the editor showed.
			var secret = editor.TotpSecret;
			var groups = editor.UserGroups.ToList();
			Assert.True(await editor.Save());

			var jane = Server.Store.FindUser("jane");
			Assert.True(jane.TotpEnabled);
			Assert.Equal(secret, jane.TotpSecret);
			// The stored secret must decode to 20 bytes, which rules out a secret that is present
			// but empty or cut short.
			Assert.Equal(20, SecretEncodingHelper.Decode(jane.TotpSecret).Length);
			Assert.Equal(groups, Server.Store.GroupsOf(jane));
			// The dialog's tree picks up the new user only after Save returns and a later reload,
			// so it is polled for.
			await WaitFor(() => dialog.Groups.Any(g => g.Children.Any(u => u.Name == "jane")));
		}

		[Fact]
		public async Task UserEditorOffersTheServersRestrictionProfilesToAnAdministrator()
		{
			await Connect();
			Assert.Equal(new[] { "LICENSE", "INSTANCE" }, Get<Concrete.DialogsControls.EditUserViewModel>().RestrictionsList);
		}

		[Fact]
		public async Task ReportRunsWithTheValuesTheParametersDialogSends()
		{
			Seed("/Contents/big.txt", "0123456789");
			Seed("/Contents/small.txt", "0");
			// The SQL has the placeholder @{min} with a default of 5, and autorun="no" keeps the
			// report from running on open, which is why Items is still empty below. Items may
			// still be null, hence the empty fallback.
			Seed("/BrasaRioConfig/Reports/Big files.dmReport.xml", "<dmReport><description>Big files</description>"
				+ "<sql autorun=\"no\">SELECT name, size FROM documents WHERE size >= @{min} AND path LIKE '/Contents/%' ORDER BY name</sql>"
				+ "<parameters><parameter id=\"min\" prompt=\"Smallest size\" default=\"5\"/></parameters></dmReport>");
			await Connect();
			await WaitFor(() => Synced("/BrasaRioConfig/Reports/Big files.dmReport.xml"));
			var report = (await Get<IReportsService>().List()).Single();
			var dialog = Get<ReportViewModel>(new NamedParameter("parameters", new ReportDialogParameters { Report = report }));
			await WaitFor(() => dialog.OpenParameters.CanExecute(null));
			Assert.Empty(dialog.Items ?? new System.Collections.ObjectModel.ObservableCollection<ReportRow>());

			dialog.OpenParameters.Execute(null);
			Assert.Contains(Dialogs.Opened, o => o.Dialog == Models.Dialog.ReportParameters);
			// Publishing ReportParametersChanged stands in for the parameters dialog sending its
			// values. With min = 5, big.txt (10 characters) passes size >= 5 and small.txt (1
			// character) does not, so exactly one row is expected.
			Get<IMessageHub>().Publish(new ReportParametersChanged { Parameters = new List<ReportParameterValue> { new ReportParameterValue { Id = "min", Type = TagType.Integer, Value = 5 } } });

			await WaitFor(() => dialog.Items?.Count > 0 && dialog.Refresh.CanExecute(null));
			Assert.Equal(new object[] { "big.txt", 10 }, Assert.Single(dialog.Items).Values);
			// The size column's type is taken from the integer values the query returns.
			Assert.Equal(ReportGridColumnType.Integer, dialog.Columns.Single(c => c.Name == "size").Type);
		}

		[Fact]
		public async Task AReportWithNoParametersThatDoesNotRunByItselfRunsOnRefresh()
		{
			Seed("/Contents/a.txt", "a");
			Seed("/BrasaRioConfig/Reports/All.dmReport.xml", "<dmReport><description>All</description>"
				+ "<sql autorun=\"no\">SELECT name FROM documents WHERE path LIKE '/Contents/%' ORDER BY name</sql></dmReport>");
			await Connect();
			await WaitFor(() => Synced("/BrasaRioConfig/Reports/All.dmReport.xml"));
			var report = (await Get<IReportsService>().List()).Single();
			var dialog = Get<ReportViewModel>(new NamedParameter("parameters", new ReportDialogParameters { Report = report }));

			// With no parameters and autorun off, nothing runs until Refresh, so the test waits
			// for it to be enabled and invokes it.
			await WaitFor(() => dialog.Refresh.CanExecute(null));
			dialog.Refresh.Execute(null);
			await WaitFor(() => dialog.Items?.Count > 0);
			Assert.Equal(new object[] { "a.txt" }, Assert.Single(dialog.Items).Values);
		}

		[Fact]
		public async Task TemplateManagerShowsADocumentsTagValuesAndKeepsThemOnLeavingIt()
		{
			Seed("/Contents/c.txt", "c");
			await Connect();
			var templates = Get<ITemplateService>();
			await templates.Create("Matter", null);
			// The document's Path sits under the "Matter" template created above, which makes it
			// that template's single child in the tree.
			await templates.SaveDocument(new Document { Path = "Matter/c.txt", Name = "c.txt", Source = "/Contents/c.txt", TagValues = new List<TagValue> { new TagValue { Id = "BRASARIO:Client", Value = "ACME" } },
				Permissions = new ObjectPermissions { GroupPermissions = new List<GroupPermission>() } }, "c.txt", false);
			var manager = Get<TemplateManagerViewModel>();
			await WaitFor(() => manager.TemplateTree != null && manager.EditTemplateFolderViewModel.FolderTagValuesControl.AllTags != null);

			manager.ChangeCurrentSelection.Execute(manager.TemplateTree.Single().Children.Single());
			await WaitFor(() => manager.IsDocumentSelected && !manager.SpinnerModel.IsBusy);
			Assert.Equal("ACME", manager.EditTemplateDocumentViewModel.UpdateTagValuesViewModel.Tags.Single().Value);
			// Selecting the folder leaves the document. The service load below confirms that
			// leaving kept the tag value rather than dropping it.
			manager.ChangeCurrentSelection.Execute(manager.TemplateTree.Single());
			await WaitFor(() => manager.IsFolderSelected && !manager.SpinnerModel.IsBusy);
			Assert.Equal("ACME", (await templates.LoadDocument("Matter/c.txt")).TagValues.Single().Value);

			// With a document selected, a new folder has no place to go, so its Save stays off.
			manager.ChangeCurrentSelection.Execute(manager.TemplateTree.Single().Children.Single());
			await WaitFor(() => manager.IsDocumentSelected && !manager.SpinnerModel.IsBusy);
			manager.CreateFolder.Execute(null);
			manager.AddFolderToTemplateViewModel.NewFolderName = "Drafts";
			Assert.False(manager.Save.CanExecute(null));
		}

		[Fact]
		public async Task ANewTopLevelTagGroupIsInTheTreeOnReopening()
		{
			// An empty tag definition is seeded so the tag tree has a root to add the new group
			// under.
			Seed("/BrasaRioConfig/MetaTags/UserTags.xml", "<MetaTagDefinition/>");
			await Connect();
			await WaitFor(() => Synced("/BrasaRioConfig/MetaTags/UserTags.xml"));
			var manager = Get<TagManagerViewModel>();
			await WaitFor(() => manager.TagTree != null && manager.EditTagGroupControl.Groups != null);
			manager.AddTagGroup.Execute(null);
			var editor = manager.EditTagGroupControl;
			editor.GroupName = "Billing";
			editor.Save.Execute(null);
			await WaitFor(() => editor.Groups.Contains("Billing"));

			// A second resolved view model loads fresh, standing in for reopening the manager. It
			// must show the group that the first one saved.
			var reopened = Get<TagManagerViewModel>();
			await WaitFor(() => reopened.TagTree != null);
			Assert.Contains(((TagRootItem)reopened.TagTree.Single()).Children, c => c.TagDescriptor.DisplayName == "Billing");
		}

		[Fact]
		public async Task PermissionsRevertShowsTheSavedGroupsAlone()
		{
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			await Get<IUsersAndGroupsService>().SaveGroup(new Group { Name = "Staff" });
			var permissions = await Get<IPermissionsService>().GetPermissions("/Contents/A/");
			permissions.GroupPermissions = new List<GroupPermission> { new GroupPermission { Name = "Staff", Permissions = Permission.ReadWriteDelete } };
			await Get<IPermissionsService>().SetPermissions(permissions);
			var dialog = Get<PermissionsViewModel>(new NamedParameter("parameters", new ListViewItemElement("/Contents/A/")));
			var rows = dialog.UpdatePermissionsViewModel.GroupPermissions;
			// A load ends by selecting the first row; its default permission is set once the rows are filled.
			await WaitFor(() => rows.Count > 0 && rows[0].IsSelected);
			// The task completes on the first DefaultPermission change, which marks the revert's
			// reload of the rows as done.
			var reverted = new TaskCompletionSource<bool>();
			dialog.UpdatePermissionsViewModel.PropertyChanged += (_, e) => { if (e.PropertyName == "DefaultPermission") reverted.TrySetResult(true); };

			// This edit is only local and is never saved, so Revert must bring back the
			// ReadWriteDelete stored above.
			rows.Single(g => g.Name == "Staff").Permissions = DisplayPermission.ReadOnly;
			dialog.Revert.Execute(null);

			await reverted.Task;
			Assert.Equal(DisplayPermission.ReadWriteDelete, rows.Single(g => g.Name == "Staff").Permissions);
		}
	}
}
