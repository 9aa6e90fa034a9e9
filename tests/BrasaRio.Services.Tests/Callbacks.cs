/*
 * Records what the services report through the progress and dialog callbacks, so tests can assert
 * on it. Progress messages go into Steps, exceptions passed to HandleException go into Errors, and
 * the check-in tag dialog returns whatever Tags list the test has set. Questions are answered
 * without user input: locked objects are processed, changes are discarded, overwrites are accepted
 * and searched files are checked in.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Services.Tests
{
	/// <summary>What the client's progress bar and dialogs answer, recorded.</summary>
	public class Progress : IProgress, IFileOperationCallback, IUploadCallback, IDownloadCallback
	{
		/// <summary>
		/// Messages are kept in call order, and a null is kept when a step is reported without a
		/// message, which is why tests filter with s?.StartsWith.
		/// </summary>
		public readonly List<string> Steps = new List<string>();
		/// <summary>
		/// Tests expect this to be empty after a clean run and non-empty when a local folder could
		/// not be made.
		/// </summary>
		public readonly List<Exception> Errors = new List<Exception>();
		/// <summary>
		/// Public and settable, so a test can choose the tag updates that a check-in receives.
		/// </summary>
		public List<UpdateObjectTags> Tags = new List<UpdateObjectTags>();
		public void Complete() => Steps.Add("complete");
		public void Cancel() => Steps.Add("cancel");
		public void UpdateTotal(int total, string message, bool clearStep = false) => Steps.Add(message);
		public void UpdateTotal(string message, long totalFileSize, bool clearStep = false) => Steps.Add(message);
		public void Step(string message = null) => Steps.Add(message);
		public void Step(int step, string message = null) => Steps.Add(message);
		public void Step(long fileSizeStep, string message = null) => Steps.Add(message);
		public void UpdateMessage(string message) => Steps.Add(message);
		public CancellationToken CancellationToken => CancellationToken.None;
		public int MessageMaxLenght => 200;

		public void HandleSuccess(int numberOfFiles = 1)
		{
		}
		public bool HandleException(Exception e, ObjectDescriptor objectDescriptor)
		{
			Errors.Add(e);
			return true;
		}
		public void FinalizeOperation()
		{
		}
		public void FinalizeOperation(bool displayDialog)
		{
		}

		public ActionOnUncheckout ActionToAll => ActionOnUncheckout.None;
		public bool SkipAllNotLocallyFoundFiles => false;
		public bool AskIfDoForLockedObject(ObjectDescriptor fileInUse, string fileName, bool checkIn) => true;
		public bool AskIfDiscardChanges(ObjectDescriptor changedDocument, IProgress progress) => true;
		public bool AskIfSetTags(ObjectDescriptor unchangedDocument) => false;
		/// <summary>
		/// Sets applyToAll so a single answer serves every document, and records the paths asked
		/// about as "tags for " followed by the comma-joined paths. Tests use this record to see
		/// which documents a check-in treats as needing tags.
		/// </summary>
		public List<UpdateObjectTags> SetTags(List<ObjectDescriptor> documents, IProgress progress, CheckInPreparedResult preparedResult, bool firstCheckIn, bool diaplyApplyToAll, out bool applyToAll, List<ObjectDescriptor> initialDocuments = null)
		{
			applyToAll = true;
			Steps.Add("tags for " + string.Join(", ", documents.ConvertAll(d => d.Path.ToString())));
			return Tags;
		}
		public bool AskIfCheckInSearchedFile(ObjectDescriptor document) => true;

		public bool AskOnOverwrite => false;
		/// <summary>
		/// An explicit implementation is needed because IDownloadCallback declares ActionToAll with
		/// a different type from the public one above.
		/// </summary>
		ActionOnOverwrite IDownloadCallback.ActionToAll => ActionOnOverwrite.Overwrite;
		public ActionOnOverwrite ShowDialog(OverwriteFileParameters parameters) => ActionOnOverwrite.Overwrite;
		public void ClearAppliedToAll()
		{
		}
		/// <summary>
		/// Hands back the given document and never reads the stream.
		/// </summary>
		public ObjectDescriptor SaveDocumentAs(System.IO.Stream content, string fileName, ObjectDescriptor document) => document;
		public void ShowFileIsInaccessibleMessage(string documentName) => Steps.Add("inaccessible " + documentName);
	}
}
