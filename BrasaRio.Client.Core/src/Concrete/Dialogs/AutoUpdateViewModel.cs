/*
 * Backs the dialog that offers a new build, with update now, remind later and skip this version as
 * choices. The constructor does all the work. It fills the title and message from localized format
 * strings and version data, checks the changelog URL over HTTP, and builds the four commands. Each
 * closing command closes the dialog through the dialogs service. Update also opens the download
 * dialog and then asks the helper to exit the process, and SkipThisVersion has the helper save the
 * skip first. The details command only toggles view state.
 */
using System;
using System.Net;
using System.Reflection;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers.Updater;
using BrasaRio.Client.Core.Models;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
    {
    public class AutoUpdateViewModel : BaseDialogViewModel
        {
        private readonly AutoUpdateHelper autoUpdateHelper;
        private string title;
        private string updatesInfo;
        private string url;
        private string showHideDetails;
        private bool hideDetails;
        /// <summary>
        /// Bound to whether the details action can be used; it is set once in the constructor,
        /// after the changelog check.
        /// </summary>
        private bool isActionDetailsEnaible;

        public string Title
            {
            get { return title; }
            set
                {
                title = value;
                OnNotifyPropertyChanged(nameof(Title));
                }
            }

        public string UpdatesInfo
            {
            get { return updatesInfo; }
            set
                {
                updatesInfo = value;
                OnNotifyPropertyChanged(nameof(UpdatesInfo));
                }
            }

        public string Url
            {
            get { return url; }
            set
                {
                url = value;
                OnNotifyPropertyChanged(nameof(Url));
                }
            }

        public string ShowHideDetails
            {
            get { return showHideDetails; }
            set
                {
                showHideDetails = value;
                OnNotifyPropertyChanged(nameof(ShowHideDetails));
                }
            }

        public bool HideDetails
            {
            get { return hideDetails; }
            set
                {
                hideDetails = value;
                OnNotifyPropertyChanged(nameof(HideDetails));
                }
            }

        public bool IsActionDetailsEnaible
            {
            get { return isActionDetailsEnaible; }
            set
                {
                isActionDetailsEnaible = value;
                OnNotifyPropertyChanged(nameof(IsActionDetailsEnaible));
                }
            }

        public ICommand RemindMeLater { get; }
        public ICommand SkipThisVersion { get; }
        public ICommand Update { get; }
        public ICommand ActionDetails { get; }

        public AutoUpdateViewModel(ICommandProvider commandProvider, IDialogsService dialogsService, AutoUpdateHelper autoUpdateHelper)
            {
            this.autoUpdateHelper = autoUpdateHelper;
            // The version of the running entry assembly, or null when there is no managed entry
            // assembly; string.Format renders null as empty text.
            var currentVersion = Assembly.GetEntryAssembly()?.GetName().Version;

            Title = string.Format(CoreTerms.AutoUpdate_Title_BrasaRioIsAvailable, autoUpdateHelper.CurrentVersion);
            // The helper's CurrentVersion fills the first placeholder and the running assembly's
            // version fills the second.
            UpdatesInfo = string.Format(CoreTerms.AutoUpdate_Label_BrasaRioIsNowAvailable, autoUpdateHelper.CurrentVersion, currentVersion);
            Url = autoUpdateHelper.ChangelogURL;
            RemindMeLater = commandProvider.CreateRelayCommand(o =>
            {
                    dialogsService.CloseDialog(this);
                });
            Update = commandProvider.CreateRelayCommand(o =>
            {
                    // Opens the download dialog before closing this one, and only then calls
                    // ExitProcess, so the helper's exit comes last.
                    dialogsService.Open(Models.Dialog.DownloadUpdate);
                    dialogsService.CloseDialog(this);
                    autoUpdateHelper.ExitProcess();
                });
            SkipThisVersion = commandProvider.CreateRelayCommand(o =>
            {
                    // Saves the skip before the dialog closes, so the choice is recorded even if
                    // closing fails.
                    autoUpdateHelper.SaveSkipVersion();
                    dialogsService.CloseDialog(this);
                });

            // Details start collapsed, so the button starts with the "show" text.
            HideDetails = false;
            ShowHideDetails = CoreTerms.AutoUpdate_Button_ShowDetails;
            if (Url != null)
                try
                    {
                    // A synchronous request made inside the constructor, so the dialog is not
                    // built until it answers or fails. GetResponse throws WebException for error
                    // statuses and network failures, and the catch below handles those. Any
                    // non-200 answer that does not throw also clears Url.
                    if (((HttpWebResponse)WebRequest.Create(Url).GetResponse()).StatusCode != HttpStatusCode.OK)
                        {
                        Url = null;
                        }
                    }
                catch (Exception)
                    {
                    Url = null;
                    }

            // Enabled only when a changelog URL was given and answered 200 OK.
            IsActionDetailsEnaible = Url != null;
            ActionDetails = commandProvider.CreateRelayCommand(o =>
            {
                    // Each call flips HideDetails and picks the label to match: true gives the
                    // "hide" text, false the "show" text.
                    HideDetails = !HideDetails;
                    ShowHideDetails = HideDetails ? CoreTerms.AutoUpdate_Button_HideDetails : CoreTerms.AutoUpdate_Button_ShowDetails;
                });
            }
        }
    }
