using System;
using System.Threading.Tasks;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Models;

namespace BrasaRio.Client.Core.Abstracts
{
    /// <summary>
    /// Opens and closes the application's dialogs and runs actions on the UI thread.
    /// </summary>
    public interface IDialogsService
    {
        bool HasOpenedDialogs { get; }

        void Open(Dialog dialog);

        void Open<T>(Dialog dialog, T parameters);

        void CloseDialog(BaseDialogViewModel dialogViewModel);

        void Notification(NotificationParameters parameters);

        void Confirmation(ConfirmationParameters parameters);

        void Information(InformationParameters parameters);

        Task ExecuteInUIContextAsync(Action action);

        void ExecuteInUIContext(Action action);
    }
}
