/*
 * Backs the summary shown after a checkout or download. It counts the documents among the
 * processed items and builds singular or plural messages. It also offers opening the single file,
 * revealing the files in Explorer, or opening an error log. The open-folder command picks the
 * folder to reveal by walking up from the items' paths to a shared ancestor, using plain substring
 * tests on path strings. Error text and the log link are shown only when the parameters report
 * failures or a log path.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Utils;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class CheckOutViewModel : BaseDialogViewModel
        {
        public ICommand Cancel { get; set; }
        public ICommand OpenFolder { get; set; }
        public ICommand OpenFile { get; set; }
        public ICommand OpenErrorLog { get; set; }

        /// <summary>
        /// True only when at least one file failed.
        /// </summary>
        public bool DisplayErrorFilesInfo { get; set; }

        public bool DisplayLogLink { get; set; }

        public string Title { get; }

        private int filesCount;

        public int FilesCount
            {
            get
                { return filesCount; }
            set
                {
                filesCount = value;
                OnNotifyPropertyChanged(nameof(FilesCount));
                // ShowOpenFile depends on the count, so the view is told to re-read it too.
                OnNotifyPropertyChanged(nameof(ShowOpenFile));
                }
            }

        private string openFolderStyleButton;
        private string filesText;
        private string errorFilesText;
        private string openToViewText;

        public string FilesText
            {
            get
                { return filesText; }
            set
                {
                filesText = value;
                OnNotifyPropertyChanged(nameof(FilesText));
                }
            }

        public string ErrorFilesText
            {
            get
                { return errorFilesText; }
            set
                {
                errorFilesText = value;
                OnNotifyPropertyChanged(nameof(ErrorFilesText));
                }
            }

        public string OpenFolderStyleButton
            {
            get
                { return openFolderStyleButton; }
            set
                {
                openFolderStyleButton = value;
                OnNotifyPropertyChanged(nameof(OpenFolderStyleButton));
                }
            }

        public string OpenToViewText
            {
            get
                { return openToViewText; }
            set
                {
                openToViewText = value;
                OnNotifyPropertyChanged(nameof(OpenToViewText));
                }
            }

        /// <summary>
        /// The open-file button applies only when exactly one document was processed.
        /// </summary>
        public bool ShowOpenFile => filesCount == 1;

        public CheckOutViewModel(IDialogsService dialogsService,
            ICommandProvider commandProvider,
            IFileSystemHelper fileSystemHelper,
            IApplicationService applicationService,
            DownloadFilesParameters parameters)
            {
            Title = parameters.CheckOut ? CoreTerms.CheckOut_Title_CheckOut : CoreTerms.CheckOut_Title_DownloadCompleted;
            // Only documents are counted; folders in the list are ignored, so a lone folder gives
            // zero.
            FilesCount = parameters.ListObjectDescriptor.Count(f => f.Type == ObjectType.Document);

            if (parameters.CheckOut)
                {
                // Picks the singular message for exactly one file and the plural one otherwise,
                // including zero.
                FilesText = FilesCount == 1
                    ? string.Format(CoreTerms.CheckOut_Message_FileWasCheckedOut, FilesCount)
                    : string.Format(CoreTerms.CheckOut_Message_FilesWereCheckedOut, FilesCount);
                }
            else
                {
                if (FilesCount == 1)
                    {
                    var desc = parameters.ListObjectDescriptor.FirstOrDefault(f => f.Type == ObjectType.Document);
                    // FilesCount is 1 here, so a document exists; the empty-name fallback is kept
                    // for a null result.
                    var fileName = desc != null ? fileSystemHelper.DocumentName(EncodingHelper.CorrectPath(desc.Path.ToString())) : "";
                    FilesText = string.Format(CoreTerms.CheckOut_Message_FileWasDownloadedSuccessfully, fileName);
                    OpenToViewText = string.Format(CoreTerms.CheckOut_Message_ToViewTheFileChoose);
                    // For an extension no application is registered for, the explorer hint is put
                    // in front of the usual text.
                    if(!applicationService.IsKnowExtension(fileName))
                        {
                        OpenToViewText = CoreTerms.CheckOut_Message_ToViewInExplorerSelect + "  \n\r" + OpenToViewText;
                        }
                    }
                else
                    {
                    FilesText = string.Format(CoreTerms.CheckOut_Message_FilesWereDownload, FilesCount);
                    OpenToViewText = CoreTerms.CheckOut_Message_ToViewInExplorerSelect;
                    }
                }


            // With one file, opening the file is the main action, so the folder button gets the
            // plain style; otherwise the folder button is the main one.
            OpenFolderStyleButton = FilesCount == 1 ? "DefaultButton" : "PrimaryButton";

            Cancel = commandProvider.CreateRelayCommand(a => { dialogsService.CloseDialog(this); });

            OpenFile = commandProvider.CreateRelayCommand(a =>
            {
                    // Uses the first document in the list, the same one the single-file message
                    // names.
                    var desc = parameters.ListObjectDescriptor.FirstOrDefault(f => f.Type == ObjectType.Document);

                    // Known extensions go to OpenFile and unknown ones to OpenFileWith.
                    if (desc != null && applicationService.IsKnowExtension(fileSystemHelper.LocalName(desc)))
                        {
                        applicationService.OpenFile(fileSystemHelper.LocalName(desc));
                        }
                    else
                        {
                        applicationService.OpenFileWith(fileSystemHelper.LocalName(desc));
                        }
                    dialogsService.CloseDialog(this);
                });

            OpenFolder = commandProvider.CreateRelayCommand(a =>
            {
                    // Picks the folder to reveal from all items, documents and folders alike.
                    var descFolder = GetFilesFolder(parameters.ListObjectDescriptor);
                    applicationService.ShowInFolder(fileSystemHelper.LocalName(descFolder));
                    dialogsService.CloseDialog(this);
                });


            // Display information about error in the dialog box
            DisplayErrorFilesInfo = parameters.ErrorFiles > 0;
            // Builds text such as "2 Files …" from the count, the singular or plural word, and the
            // failure phrase. It is built even when there are no errors, but it is hidden then.
            ErrorFilesText = $"{parameters.ErrorFiles} {(parameters.ErrorFiles == 1 ? CoreTerms.CheckOut_Message_File : CoreTerms.CheckOut_Message_Files)} " + CoreTerms.CheckOut_Message_FailedToDownload;
            DisplayLogLink = !string.IsNullOrEmpty(parameters.LogFilePath);
            OpenErrorLog = commandProvider.CreateRelayCommand(a =>
            {
                    // Starts "excel" with the log path in quotes, so a path with spaces stays one
                    // argument.
                    Process.Start("excel", "\"" + parameters.LogFilePath + "\"");
                });
            }


        /// <summary>
        /// Combines the two ancestor guesses. If the files' folder path contains the folders' path
        /// as a substring, the broader folders' result wins. For example, folders "/a" and files
        /// "/a/b" give "/a". Returns null only when the list is empty.
        /// </summary>
        private ObjectDescriptor GetFilesFolder(List<ObjectDescriptor> parameters)
            {
            var folderPath = GetFoldersPath(parameters);
            var filesPath = GetFilesPath(parameters.Where(f => f.Type == ObjectType.Document).ToList());

            ObjectDescriptor result = null;
            if (folderPath != null)
                {
                if (filesPath != null)
                    {
                    result = filesPath.Path.ToString().Contains(folderPath.Path.ToString()) ? folderPath : filesPath;
                    }
                else
                    {
                    result = folderPath;
                    }
                }
            else if (filesPath != null)
                {
                result = filesPath;
                }

            return result;
            }


        /// <summary>
        /// Starts from the first document's parent. For every document whose parent path neither
        /// contains nor is contained by the current candidate, it moves to that document's
        /// grandparent. For example, "/a/x/1" and "/a/y/2" give "/a". Each mismatch climbs just one
        /// level from that document.
        /// </summary>
        private ObjectDescriptor GetFilesPath(List<ObjectDescriptor> objectDescriptors)
            {
            if (objectDescriptors.Count > 0)
                {
                var fatherDesc = objectDescriptors[0].Parent;
                foreach (var desc in objectDescriptors)
                    {
                    if (!desc.Parent.Path.ToString().Contains(fatherDesc.Path.ToString()) && !fatherDesc.Path.ToString().Contains(desc.Parent.Path.ToString()))
                        {
                        fatherDesc = desc.Parent.Parent;
                        }
                    }
                return fatherDesc;
                }
            return null;
            }

        /// <summary>
        /// Same walk over the descriptors themselves: it starts from the first one and moves to a
        /// mismatching item's parent. For example, "/a/x" and "/a/y" give "/a". Returns null for an
        /// empty list.
        /// </summary>
        private ObjectDescriptor GetFoldersPath(List<ObjectDescriptor> objectDescriptors)
            {
            if (objectDescriptors.Count > 0)
                {
                var fatherDesc = objectDescriptors[0];
                foreach (var desc in objectDescriptors)
                    {
                    if (!desc.Path.ToString().Contains(fatherDesc.Path.ToString()) && !fatherDesc.Path.ToString().Contains(desc.Path.ToString()))
                        {
                        fatherDesc = desc.Parent;
                        }
                    }
                return fatherDesc;
                }
            return null;
            }
        }
    }
