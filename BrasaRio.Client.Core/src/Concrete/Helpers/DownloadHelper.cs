/*
 * Answers download prompts for the version service by opening client dialogs and turning the
 * user's choice into return values. ShowDialog and SaveDocumentAs pass delegates to the dialog,
 * and each delegate writes into a captured local that the method returns after Open. A choice made
 * "to all" is kept in ActionToAll until ClearAppliedToAll resets it. AskOnOverwrite is set once at
 * construction and exposed to callers.
 */
using System.IO;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.WebDavClient.Models;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public class DownloadHelper : IDownloadCallback
	{
		private readonly IDialogsService dialogsService;

		private readonly IFileSystemHelper fileSystemHelper;

		public bool AskOnOverwrite { get; }

		public ActionOnOverwrite ActionToAll { get; private set; }

		public DownloadHelper(IDialogsService dialogsService, IFileSystemHelper fileSystemHelper, bool askOnOverwrite)
		{
			this.dialogsService = dialogsService;
			this.fileSystemHelper = fileSystemHelper;
			AskOnOverwrite = askOnOverwrite;
		}

		/// <summary>
		/// The dialog is expected to call one of the delegates before Open returns. If it calls
		/// none, the result is None.
		/// </summary>
		public ActionOnOverwrite ShowDialog(Services.Models.OverwriteFileParameters parameters)
		{
			var action = ActionOnOverwrite.None;
			var clientParameters = new Models.OverwriteFileParameters
			{
				FileName = parameters.FileName,
				CheckOut = parameters.CheckOut,
				SkipDocument = delegate(bool toAll)
				{
					if (toAll)
					{
						// Choosing "to all" also stores the action in ActionToAll, where it stays
						// until ClearAppliedToAll.
						ActionToAll = ActionOnOverwrite.Skip;
					}
					action = ActionOnOverwrite.Skip;
				},
				Overwrite = delegate(bool toAll)
				{
					if (toAll)
					{
						ActionToAll = ActionOnOverwrite.Overwrite;
					}
					action = ActionOnOverwrite.Overwrite;
				}
			};
			// During a check-out the SaveAs delegate stays null, so ShowDialog cannot return
			// SaveAs then.
			if (!parameters.CheckOut)
			{
				clientParameters.SaveAs = delegate(bool toAll)
				{
					if (toAll)
					{
						ActionToAll = ActionOnOverwrite.SaveAs;
					}
					action = ActionOnOverwrite.SaveAs;
				};
			}
			dialogsService.Open(Models.Dialog.OverwriteFile, clientParameters);
			return action;
		}

		public void ClearAppliedToAll()
		{
			ActionToAll = ActionOnOverwrite.None;
		}

		public ObjectDescriptor SaveDocumentAs(Stream content, string fileName, ObjectDescriptor document)
		{
			// Returns null when the dialog never calls OnSave.
			ObjectDescriptor newObjectDescriptor = null;
			dialogsService.Open(Models.Dialog.SaveAs, new Models.SaveDocumentParameters
			{
				FileName = fileName,
				Content = content,
				Document = document,
				OnSave = delegate(string newLocalPath)
				{
					// Only Path is filled in, from the server name mapped from the chosen local
					// path; the other descriptor fields keep their defaults.
					newObjectDescriptor = new ObjectDescriptor
					{
						Path = new DavPath(fileSystemHelper.ServerName(newLocalPath))
					};
				}
			});
			return newObjectDescriptor;
		}

		public void ShowFileIsInaccessibleMessage(string documentName)
		{
			dialogsService.Open(Models.Dialog.LogoInformation, new Models.InformationParameters
			{
				Title = CoreTerms.DownloadHelper_Title_FileIsOpen,
				Text = string.Format(CoreTerms.DownloadHelper_Text_BrasaRioCannotAccessItOpenInAnotherApp, documentName),
				ButtonText = CoreTerms.Common_Button_OK
			});
		}
	}
}
