/*
 * Backs the dialog that asks how to open a file when it is double-clicked. The constructor bundles
 * its dependencies into a HandlerContext. It then picks a handler by the DoubleClickType
 * preference and copies the handler's text, button visibility, defaults and styles into the view
 * model. OpenEdit and OpenView delegate to that handler, which runs the matching commands on the
 * CommandHelper and closes the dialog. Cancel closes the dialog directly.
 */
using System;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Models;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models.Preferences;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    public class OpenFileConfirmationViewModel : BaseDialogViewModel
    {
        private bool isOpenEditDefault;
        private bool isOpenViewDefault;
        private bool isOpenEditVisible;
        private string openFolderStyleButton;
        private string editFileStyleButton;

        public string Title { get; }

        public string Text { get; }

        public ICommand OpenView { get; }

        public ICommand OpenEdit { get; }

        public ICommand Cancel { get; }
        
        /// <summary>
        /// Read by the OpenEdit CanExecute delegate at query time, so assigning it at the end of
        /// the constructor still takes effect before the command is first queried.
        /// </summary>
        private bool IsReadOnly { get; set; }

        public bool IsOpenEditDefault
        {
            get => isOpenEditDefault;
            set
            {
                isOpenEditDefault = value;
                OnNotifyPropertyChanged("IsOpenEditDefault");
            }
        }

        public bool IsOpenViewDefault
        {
            get => isOpenViewDefault;
            set
            {
                isOpenViewDefault = value;
                OnNotifyPropertyChanged("IsOpenViewDefault");
            }
        }

        public bool IsOpenEditVisible
        {
            get => isOpenEditVisible;
            set
            {
                isOpenEditVisible = value;
                OnNotifyPropertyChanged("IsOpenEditVisible");
            }
        }

        public string OpenFolderStyleButton
        {
            get => openFolderStyleButton;
            set
            {
                openFolderStyleButton = value;
                OnNotifyPropertyChanged("OpenFolderStyleButton");
            }
        }

        public string EditFileStyleButton
        {
            get => editFileStyleButton;
            set
            {
                editFileStyleButton = value;
                OnNotifyPropertyChanged("EditFileStyleButton");
            }
        }

        #region View model constructors

        /// <summary>
        /// Carries everything a handler needs, including this dialog as DialogModel, so a handler
        /// can run commands and close its own dialog without a reference back to the view model
        /// type.
        /// </summary>
        private class HandlerContext
        {
            public BaseDialogViewModel DialogModel { get; set; }
            public OpenFileParameters Parameters { get; set; }
            public IDialogsService DialogsService { get; set; }
            public CommandHelper CommandHelper { get; set; }

            public IContext ContextLogin { get; set; }
        }

        public OpenFileConfirmationViewModel(ICommandProvider commandProvider,
            IDialogsService dialogsService,
            CommandHelper commandHelper,
            IContext contextLogin,
            OpenFileParameters parameters)
        {
            Title = CoreTerms.OpenFileConfirmation_Title_OpenFile;
            var handlerContext = new HandlerContext
            {
                CommandHelper = commandHelper,
                ContextLogin = contextLogin,
                Parameters = parameters,
                DialogModel = this,
                DialogsService = dialogsService
            };

            // Throws ArgumentOutOfRangeException for any DoubleClickType other than the two
            // ask-default values, so the dialog cannot be built for any other preference.
            var handler = DoubleClickActionHandler.Create(handlerContext);
            Text = handler.Text;

            IsOpenEditVisible = handler.IsOpenEditVisible;
            OpenFolderStyleButton = handler.OpenFolderStyleButton;
            EditFileStyleButton = handler.EditFileStyleButton;
            IsOpenEditDefault = handler.IsOpenEditDefault;
            IsOpenViewDefault = handler.IsOpenViewDefault;

            // Edit stays disabled while the logged-in context is read-only, whichever handler was
            // chosen.
            OpenEdit = commandProvider.CreateRelayCommand(
                _ => !IsReadOnly,
                o => handler.OpenEdit(o));
            OpenView = commandProvider.CreateRelayCommand(o => handler.OpenView(o));
            Cancel = commandProvider.CreateRelayCommand(_ => dialogsService.CloseDialog(this));

            IsReadOnly = contextLogin.IsReadOnly;
        }

        /// <summary>
        /// Each subclass fixes the presentation in its constructor and defines what the two open
        /// actions run. The properties have protected setters, so they are effectively fixed once
        /// construction ends.
        /// </summary>
        abstract class DoubleClickActionHandler
        {
            protected HandlerContext Context { get; private set; }

            public abstract void OpenEdit(object o);

            public abstract void OpenView(object o);

            public DoubleClickActionHandler(HandlerContext handlerContext)
            {
                Context = handlerContext;
            }

            public virtual void Cancel(object o)
            {
                Context.DialogsService.CloseDialog(Context.DialogModel);
            }

            public string Title { get; protected set; }

            public string Text { get; protected set; }

            public bool IsOpenEditVisible { get; protected set; }

            public bool IsOpenEditDefault { get; protected set; }

            public bool IsOpenViewDefault { get; protected set; }

            public string OpenFolderStyleButton { get; protected set; }

            public string EditFileStyleButton { get; protected set; }

            /// <summary>
            /// Chooses the subclass from the parameters' DoubleClickType: AskDefaultCheckout gives
            /// the check-out variant and AskDefaultDownload gives the download variant.
            /// </summary>
            public static DoubleClickActionHandler Create(HandlerContext handlerContext)
            {
                DoubleClickActionHandler instance;
                switch (handlerContext.Parameters.DoubleClickType)
                {
                    case ActionOnFileDoubleClickType.AskDefaultCheckout:
                        instance = new AskDefaultCheckoutHandler(handlerContext);
                        break;
                    case ActionOnFileDoubleClickType.AskDefaultDownload:
                        instance = new AskDefaultDownloadHandler(handlerContext);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                return instance;
            }
        }

        class AskDefaultCheckoutHandler : DoubleClickActionHandler
        {
            public AskDefaultCheckoutHandler(HandlerContext handlerContext) : base(handlerContext)
            {
                // True only when CheckedOutBy is non-empty and differs from the login user name
                // under a case-sensitive invariant-culture comparison. For example, "UserA"
                // against "usera" counts as another user, while an empty CheckedOutBy never does.
                var isCheckedOutByOtherUser = !string.IsNullOrEmpty(Context.Parameters.CheckedOutBy) &&
                                              string.Compare(Context.Parameters.CheckedOutBy,
                                                  Context.ContextLogin.UserName,
                                                  StringComparison.InvariantCulture) != 0;

                // text
                Text = isCheckedOutByOtherUser
                    ? string.Format(CoreTerms.OpenFileConfirmation_Text_ChekedByUser, Context.Parameters.CheckedOutBy)
                    : CoreTerms.OpenFileConfirmation_Text_EdidtBrasaRio;

                // When someone else holds the file, Edit is hidden and View becomes the default.
                // IsOpenEditDefault stays true regardless, so the view must combine it with
                // visibility.
                IsOpenEditVisible = !isCheckedOutByOtherUser;
                IsOpenEditDefault = true;
                IsOpenViewDefault = isCheckedOutByOtherUser;

                // default button color
                OpenFolderStyleButton = isCheckedOutByOtherUser
                    ? CoreTerms.OpenFileConfirmation_Button_PrimaryButton
                    : CoreTerms.OpenFileConfirmation_Button_DefaultButton;
                EditFileStyleButton = CoreTerms.OpenFileConfirmation_Button_PrimaryButton;
            }

            public override void OpenEdit(object o)
            {
                // Checks the file out before opening it for editing; both commands are run with a
                // null parameter.
                Context.CommandHelper.CheckOutCommand.Execute(null);
                Context.CommandHelper.OpenEditCommand.Execute(null);

                Context.DialogsService.CloseDialog(Context.DialogModel);
            }

            /// <summary>
            /// View opens the file through OpenViewCommand without checking it out.
            /// </summary>
            public override void OpenView(object o)
            {
                Context.CommandHelper.OpenViewCommand.Execute(null);
                Context.DialogsService.CloseDialog(Context.DialogModel);
            }
        }

        class AskDefaultDownloadHandler : DoubleClickActionHandler
        {
            public AskDefaultDownloadHandler(HandlerContext handlerContext) : base(handlerContext)
            {
                // Uses the same other-user test as the check-out variant, so Edit is hidden in the
                // same cases.
                var isCheckedOutByOtherUser = !string.IsNullOrEmpty(Context.Parameters.CheckedOutBy) &&
                                              string.Compare(Context.Parameters.CheckedOutBy,
                                                  Context.ContextLogin.UserName,
                                                  StringComparison.InvariantCulture) != 0;

                // text
                Text = isCheckedOutByOtherUser
                    ? string.Format(CoreTerms.OpenFileConfirmation_Text_ChekedByUser, Context.Parameters.CheckedOutBy)
                    : CoreTerms.OpenFileConfirmation_Text_EdidtBrasaRio;

                IsOpenEditVisible = !isCheckedOutByOtherUser;
                // Unlike the check-out variant, View is always the default here and the View
                // button always gets the primary style, whoever holds the file.
                IsOpenEditDefault = false;
                IsOpenViewDefault = true;

                // default button color
                OpenFolderStyleButton = CoreTerms.OpenFileConfirmation_Button_PrimaryButton;
                EditFileStyleButton = CoreTerms.OpenFileConfirmation_Button_DefaultButton;
            }

            public override void OpenEdit(object o)
            {
                Context.CommandHelper.CheckOutCommand.Execute(null);
                Context.CommandHelper.OpenEditCommand.Execute(null);
                Context.DialogsService.CloseDialog(Context.DialogModel);
            }

            public override void OpenView(object o)
            {
                // In this variant, the View action downloads the file instead of opening it for
                // viewing.
                Context.CommandHelper.DownloadFilesCommand.Execute(null);
                Context.DialogsService.CloseDialog(Context.DialogModel);
            }
        }

        #endregion //View model constructors
    }
}
