/*
 * Turns each question raised during check-in or undo-lock into a dialog and returns the user's
 * answer. Each method opens a dialog through the dialogs service with callbacks that set a local
 * result, then returns that local after Open returns, so only callbacks run before Open returns
 * affect the result. ActionToAll and SkipAllNotLocallyFoundFiles carry "to all" and "skip all"
 * choices across calls. SetTags reads ActionToAll, set earlier by AskIfSetTags or
 * AskIfDiscardChanges, to decide whether to offer apply-to-all.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Tags;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Models.Tags;
using BrasaRio.Services.Models.Version;

namespace BrasaRio.Client.Core.Concrete.Helpers
{
    public class UploadHelper : IUploadCallback
    {
        private readonly IDialogsService dialogsService;
        private readonly IFileSystemHelper fileSystemHelper;

        /// <summary>
        /// Set only when the user ticks a "to all" option and never reset here, so one choice keeps
        /// applying to later calls on the same instance.
        /// </summary>
        public ActionOnUncheckout ActionToAll { get; private set; }
        /// <summary>
        /// Overwritten on every skip with the dialog's skipAll flag, so a later single skip clears
        /// an earlier skip-all.
        /// </summary>
        public bool SkipAllNotLocallyFoundFiles { get; private set; }

        public UploadHelper(IDialogsService dialogsService,
            IFileSystemHelper fileSystemHelper)
        {
            this.dialogsService = dialogsService;
            this.fileSystemHelper = fileSystemHelper;
        }

        /// <summary>
        /// Returns true when the user forces the action, or retries and the local file is writable.
        /// Force is offered only when the local copy can be read. Cancel or closing the dialog
        /// without a callback leaves false.
        /// </summary>
        public bool AskIfDoForLockedObject(ObjectDescriptor fileInUse, string fileName, bool checkIn)
        {
            bool doAction = false;

            dialogsService.Open(Dialog.FileInUseWarning, new FileInUseParameters
            {
                FileName = fileName,
                CanDoForce = !fileSystemHelper.CannotReadFrom(fileSystemHelper.LocalName(fileInUse)),
                ForceActionTitle = checkIn
                    ? CoreTerms.UploadHelper_Text_ForceCheckIn
                    : CoreTerms.UploadHelper_Text_ForceUndoLock,
                OnCancel = () =>
                {
                    doAction = false;
                },
                OnTryAgain = () =>
                {
                    string path = fileSystemHelper.LocalName(fileInUse);
                    // If the file is writable, the result is true and the dialog is not reopened.
                    // Otherwise the method calls itself to reopen it, so repeated retries nest,
                    // and the innermost answer becomes the result.
                    doAction = !fileSystemHelper.CannotWriteTo(path) || AskIfDoForLockedObject(fileInUse, fileName, checkIn);
                },
                OnForceCheckIn = () =>
                {
                    doAction = true;
                }
            });

            return doAction;
        }

        /// <summary>
        /// Returns true only for undo checkout; skip and abandon leave false. Abandon also cancels
        /// the progress when one is given, so the caller sees both false and a cancelled operation.
        /// </summary>
        public bool AskIfDiscardChanges(ObjectDescriptor changedDocument, IProgress progress)
        {
            bool discardChanges = false;

            dialogsService.Open(Dialog.UndoLockOfChanged, new UndoLockOfChangedParameters
            {
                FileName = changedDocument.Path.ToString(),
                SkipDocument = (toAll) =>
                {
                    if (toAll)
                    {
                        ActionToAll = ActionOnUncheckout.Skip;
                    }
                },
                UndoCheckout = (toAll) =>
                {
                    if (toAll)
                    {
                        ActionToAll = ActionOnUncheckout.DiscardChanges;
                    }
                    discardChanges = true;
                },
                AbandonRequest = () =>
                {
                    progress?.Cancel();
                }
            }
            );
            return discardChanges;
        }

        /// <summary>
        /// Returns true only when the user chooses to set tags. Undo checkout with forAll records
        /// DiscardChanges for later calls but still returns false.
        /// </summary>
        public bool AskIfSetTags(ObjectDescriptor unchangedDocument)
        {
            bool setTags = false;

            dialogsService.Open(Dialog.CheckInUnchanged, new CheckInUnchangedParameters
            {
                FileName = unchangedDocument.Path.ToString(),
                SetTags = (forAll) =>
                {
                    if (forAll)
                    {
                        ActionToAll = ActionOnUncheckout.SetTags;
                    }

                    setTags = true;
                },
                UndoCheckout = (forAll) =>
                {
                    if (forAll)
                    {
                        ActionToAll = ActionOnUncheckout.DiscardChanges;
                    }
                }
            });

            return setTags;
        }

        /// <summary>
        /// Opens the tag dialog once and gathers every UpdateObjectTags that OnUpdate reports. The
        /// out flag takes the dialog's last apply choice. If OnUpdate never runs, it stays at its
        /// starting value: true in the SetTags branch and false otherwise.
        /// </summary>
        public List<UpdateObjectTags> SetTags(List<ObjectDescriptor> documents, IProgress progress, CheckInPreparedResult preparedResult,
                                                        bool firstCheckIn, bool displayApplyToAll, out bool applyToAll, List<ObjectDescriptor> initialDocuments = null)
        {
            List<UpdateObjectTags> updatedTags = new List<UpdateObjectTags>();
            bool tmpApplyToAll = false;
            List<ObjectDescriptor> documentsDiff = new List<ObjectDescriptor>();

            // Both inputs are needed, or the list stays empty. It holds the initial documents
            // whose tags the prepared result has not yet updated. For example, with 5 initial
            // documents of which 2 are already updated, ApplyToFilesNumber is 3.
            if (preparedResult != null && initialDocuments != null)
                documentsDiff.AddRange(initialDocuments.Where(item => !preparedResult.IsTagUpdatedForObject(item)));

            // Only after an earlier "for all" choice of SetTags does the dialog offer apply-to-all
            // and receive the remaining documents and their count.
            if (ActionToAll == ActionOnUncheckout.SetTags)
            {
                tmpApplyToAll = true;

                dialogsService.Open(Dialog.UpdateDocumentTags, new UpdateTagsParameters
                {
                    Documents = documents,
                    AllDocuments = documentsDiff,
                    ApplyToFilesNumber = documentsDiff.Count(),
                    UpdateTagsAction = firstCheckIn ? UpdateTagsActionType.NewFiles : UpdateTagsActionType.CheckingIn,
                    DisplayApplyToAll = tmpApplyToAll,
                    TagValues = preparedResult?.TagValues?.Values.ToList(),
                    OnUpdate = (actionUpdateTags, applyDlg) =>
                    {
                        tmpApplyToAll = applyDlg;
                        updatedTags.AddRange(actionUpdateTags.UpdateObjectTags);
                    },
                    OnCancel = () =>
                    {
                        progress?.Cancel();
                    }
                });
            }
            else
            {
                dialogsService.Open(Dialog.UpdateDocumentTags, new UpdateTagsParameters
                {
                    Documents = documents,
                    UpdateTagsAction = firstCheckIn ? UpdateTagsActionType.NewFiles : UpdateTagsActionType.CheckingIn,
                    DisplayApplyToAll = false,
                    TagValues = preparedResult?.TagValues?.Values.ToList(),
                    OnUpdate = (actionUpdateTags, applyDlg) =>
                    {
                        tmpApplyToAll = applyDlg;
                        updatedTags.AddRange(actionUpdateTags.UpdateObjectTags);
                    },
                    OnCancel = () =>
                    {
                        progress?.Cancel();
                    }
                });
            }

            applyToAll = tmpApplyToAll;
            return updatedTags;
        }

        /// <summary>
        /// Returns true when the user chooses to search for the missing local file. Skipping
        /// returns false and records whether to skip all further files not found locally.
        /// </summary>
        public bool AskIfCheckInSearchedFile(ObjectDescriptor document)
        {
            bool checkIn = false;

            dialogsService.Open(Dialog.SearchFile, new SearchFileParameters
            {
                Document = document,
                OnSkip = skipAll =>
                {
                    SkipAllNotLocallyFoundFiles = skipAll;
                    checkIn = false;
                },
                OnSearch = () =>
                {
                    checkIn = true;
                }
            });

            return checkIn;
        }
    }
}
