using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using BrasaRio.Client.Core.Concrete.Dialogs;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	public class DialogTests : CoreTestBase
	{
		[Fact]
		public async Task TagsSavedInTheUpdateTagsDialogGoOnEachDocument()
		{
			Seed("/Contents/A/a.txt", "a");
			Seed("/Contents/A/b.txt", "b");
			await Connect();
			// The folder lists its own document tags; the comment row follows them.
			await Get<IFoldersService>().Save(new FolderProperties { ObjectToUpdate = D("/Contents/A/"), DocumentTags = new List<Services.Models.Tags.FileMetatag> { new Services.Models.Tags.FileMetatag { Namespace = "BRASARIO:", Name = "Client" } } });
			// Builds the parameters for the given paths, opens the dialog and sets the row's
			// value, or removes the row when value is null. It then saves and waits for the close,
			// and returns the parameters so the caller can reuse their Documents list.
			async Task<UpdateTagsParameters> Save(string tag, string value, params string[] paths)
			{
				var parameters = new UpdateTagsParameters { Documents = paths.Select(D).ToList(), UpdateTagsAction = UpdateTagsActionType.UpdateDocument };
				var dialog = View<UpdateDocumentTagsViewModel>(new NamedParameter("parameters", parameters));
				var tags = dialog.UpdateTagsControlModel;
				// The rows load asynchronously; without this wait the Single calls below would
				// throw while the row is still missing.
				await WaitFor(() => !tags.SpinnerModel.IsBusy && tags.UpdateTagValuesControl.Tags.Any(t => t.Id == tag));
				if (value != null)
				{
					tags.UpdateTagValuesControl.Tags.Single(t => t.Id == tag).Value = value;
				}
				else
				{
					// RemoveTag acts on the selected row, so the row is selected first.
					tags.UpdateTagValuesControl.SelectedItem = tags.UpdateTagValuesControl.Tags.Single(t => t.Id == tag);
					tags.UpdateTagValuesControl.RemoveTag.Execute(null);
				}
				// The view pushes its validity into IsViewValid.
				tags.UpdateTagValuesControl.IsViewValid = true;
				tags.Save.Execute(null);
				// Save runs asynchronously, so checking right after Execute could see the old
				// server state; the close marks that the save is over.
				await WaitFor(() => Dialogs.Closed.Contains(dialog));
				return parameters;
			}

			// One dialog covers both documents; the result is keyed per document, and every
			// document's comment must read "signed".
			var values = await Get<IDocumentsService>().DocumentsTagValues((await Save("DAV:comment", "signed", "/Contents/A/a.txt", "/Contents/A/b.txt")).Documents);
			Assert.All(values.Values, v => Assert.Equal("signed", v.Single(t => t.Id == "DAV:comment").Value));
			// Deleting a row removes the value the document holds.
			await Save("DAV:comment", null, "/Contents/A/b.txt");
			Assert.DoesNotContain(await Get<IDocumentsService>().DocumentTagValues(D("/Contents/A/b.txt")), t => t.Id == "DAV:comment" && t.Value != null);

			// The name row renames a document as it is checked in after its tags.
			var versions = Server.Store.Get("/Contents/A/a.txt").Versions.Count;
			// The rename must add exactly one version and leave the document under its new name,
			// no longer checked out.
			await Save("DAV:displayname", "c.txt", "/Contents/A/a.txt");
			var renamed = Server.Store.Get("/Contents/A/c.txt");
			Assert.Null(Server.Store.Get("/Contents/A/a.txt"));
			Assert.Null(renamed.CheckedOutBy);
			Assert.Equal(versions + 1, renamed.Versions.Count);
		}

		[Fact]
		public async Task FolderNameAndColumnsChangedInTheFolderDialogAreSaved()
		{
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			var folder = new NamedObjectDescriptor { Path = P("/Contents/A/"), Name = "A" };
			var dialog = View<EditFolderViewModel>(new NamedParameter("parameters", new EditFolderParameters { Folders = new List<NamedObjectDescriptor> { folder } }));
			// Save becomes executable only once the dialog has loaded, and the column list and
			// name row arrive separately, so all three are awaited.
			await WaitFor(() => dialog.Save.CanExecute(null) && dialog.Columns.Any() && dialog.FolderTagValuesControl.Tags.Any(t => t.Id == "DAV:displayname"));

			dialog.FolderTagValuesControl.Tags.Single(t => t.Id == "DAV:displayname").Value = "B";
			// The content length column is dropped; the four left keep their order, as the
			// assertion below expects.
			dialog.Columns.Remove(dialog.Columns.Single(c => c.Id == "DAV:getcontentlength"));
			dialog.Save.Execute(null);
			await WaitFor(() => Dialogs.Closed.Contains(dialog));

			// Renaming the folder moves its contents: the old path is gone and the document sits
			// under the new one.
			Assert.Null(Server.Store.Get("/Contents/A/"));
			Assert.NotNull(Server.Store.Get("/Contents/B/x.txt"));
			Assert.Equal(new[] { "DAV:displayname", "DAV:getlastmodified", "DAV:creator-displayname", "DAV:comment" }, (await Get<IFoldersService>().Columns(D("/Contents/B/"))).Select(c => c.Id));
		}
	}
}
