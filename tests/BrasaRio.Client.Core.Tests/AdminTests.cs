using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Messages;
using BrasaRio.Client.Core.Models.Reports;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Reports;
using BrasaRio.Services.Models.Tags;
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
			var secret = editor.TotpSecret;
			var groups = editor.UserGroups.ToList();
			Assert.True(await editor.Save());

			var jane = Server.Store.FindUser("jane");
			Assert.True(jane.TotpEnabled);
			Assert.Equal(secret, jane.TotpSecret);
			Assert.Equal(20, SecretEncodingHelper.Decode(jane.TotpSecret).Length);
			Assert.Equal(groups, Server.Store.GroupsOf(jane));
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
			Get<IMessageHub>().Publish(new ReportParametersChanged { Parameters = new List<ReportParameterValue> { new ReportParameterValue { Id = "min", Type = TagType.Integer, Value = 5 } } });

			await WaitFor(() => dialog.Items?.Count > 0 && dialog.Refresh.CanExecute(null));
			Assert.Equal(new object[] { "big.txt", 10 }, Assert.Single(dialog.Items).Values);
			Assert.Equal(ReportGridColumnType.Integer, dialog.Columns.Single(c => c.Name == "size").Type);
		}
	}
}
