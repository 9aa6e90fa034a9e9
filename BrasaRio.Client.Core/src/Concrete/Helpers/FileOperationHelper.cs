/*
 * Collects the per-file outcomes of a batch file operation and reports them at the end. The
 * operation calls HandleSuccess and HandleException for each file. Each error shows a dialog until
 * the user chooses to continue with logging, and after that errors are recorded silently.
 * Declining the dialog stops the batch. FinalizeOperation runs after the batch: it writes logged
 * errors to a CSV file in the application data Logs folder and shows a summary dialog unless the
 * user cancelled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Exceptions;
using BrasaRio.Services.Models;
using Serilog;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
	public class FileOperationHelper : IFileOperationCallback
	{
		private readonly IDialogsService dialogsService;

		private readonly IFileSystemHelper fileSystemHelper;

		private readonly string operationName;

		private readonly List<string> errorFilesList = new List<string>();

		/// <summary>
		/// Null until the user answers an error dialog; true stops further error dialogs.
		/// </summary>
		private bool? logErrors;

		/// <summary>
		/// Only ever increased by HandleSuccess, and shown as the success count in the summary
		/// dialog.
		/// </summary>
		private int successFiles;

		private bool cancelOperation;

		public int ErrorFiles => errorFilesList.Count;

		public string ErrorDialogTitle { get; set; }

		public string ErrorDialogMessage { get; set; }

		public string OperationCompletedMessage { get; set; }

		public string LogFilePath { get; private set; }

		public FileOperationHelper(IDialogsService dialogsService, IFileSystemHelper fileSystemHelper, string operationName)
		{
			this.dialogsService = dialogsService;
			this.fileSystemHelper = fileSystemHelper;
			this.operationName = operationName?.ToLower();
		}

		public void HandleSuccess(int numberOfFiles = 1)
		{
			successFiles += numberOfFiles;
		}

		public bool HandleException(Exception e, ObjectDescriptor objectDescriptor)
		{
			// Illegal-character and too-long-path errors show their own message. Other errors show
			// ErrorDialogMessage, or, when that is empty, the exception message under a default
			// title.
			string errorMessage = ((!(e is IllegalCharactersException) && !(e is PathTooLongException)) ? ErrorDialogMessage : e.Message);
			string log = e.Message;
			if (string.IsNullOrEmpty(errorMessage))
			{
				ErrorDialogTitle = (string.IsNullOrEmpty(ErrorDialogTitle) ? "Internal error" : ErrorDialogTitle);
				errorMessage = e.Message;
			}
			if (!logErrors.HasValue || !logErrors.Value)
			{
				LoadErrorParamerters handleErrorParamerters = new LoadErrorParamerters
				{
					Title = ErrorDialogTitle,
					Text = $"{errorMessage.TrimEnd()}: {objectDescriptor.Path}."
				};
				dialogsService.Open(global::BrasaRio.Client.Core.Models.Dialog.LoadError, handleErrorParamerters);
				// An unanswered or declined dialog cancels the operation. The error is not
				// recorded, false is returned, and the final summary is suppressed.
				if (!handleErrorParamerters.ContinueLoading.HasValue || !handleErrorParamerters.ContinueLoading.Value)
				{
					cancelOperation = true;
					return false;
				}
				logErrors = handleErrorParamerters.LogErrors.HasValue && handleErrorParamerters.LogErrors.Value;
			}
			// The raw exception message is recorded rather than the dialog text, so the log keeps
			// the underlying cause.
			errorFilesList.Add($"{log}: {objectDescriptor.Path}");
			return true;
		}

		public void FinalizeOperation()
		{
			// This overload shows the summary only when at least one error was recorded.
			FinalizeOperation(errorFilesList.Count > 0);
		}

		public void FinalizeOperation(bool displayDialog)
		{
			if (logErrors.HasValue && logErrors.Value && errorFilesList.Count > 0)
			{
				try
				{
					// Example: operation "Check Out" was lowered to "check out" and becomes
					// brasario-check_out-errors-20240102030405.csv. Write failures are swallowed,
					// which leaves LogFilePath set even though the file may not exist.
					string fileName = $"brasario-{operationName.Replace(' ', '_')}-errors-{DateTime.Now:yyyyMMddHHmmss}.csv";
					LogFilePath = Path.Combine(fileSystemHelper.ApplicationDataFolder, "Logs", fileName);
					File.WriteAllLines(LogFilePath, errorFilesList);
				}
				catch
				{
				}
			}
			if (!cancelOperation && displayDialog)
			{
				// Errors are counted in the summary only when logging was chosen. Otherwise 0 is
				// shown, even though errors were recorded when the user continued without logging.
				dialogsService.Open(global::BrasaRio.Client.Core.Models.Dialog.LoadResult, new LoadResultParamerters
				{
					ErrorFiles = ((logErrors.HasValue && logErrors.Value) ? errorFilesList.Count : 0),
					LogFilePath = LogFilePath,
					Operation = operationName,
					SuccessFiles = successFiles,
					Title = OperationCompletedMessage
				});
			}
		}
	}
}
