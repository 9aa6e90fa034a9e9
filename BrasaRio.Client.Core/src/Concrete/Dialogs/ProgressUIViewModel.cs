using System;
using System.Reactive.Linq;
using System.Windows.Input;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Localizations.Properties.Core;

namespace BrasaRio.Client.Core.Concrete.Dialogs
{
    /// <summary>
    /// Dialog model that mirrors a running ProgressHelper.Progress. It closes itself when the
    /// status stream completes or when the user cancels.
    /// </summary>
    public class ProgressUIViewModel : BaseDialogViewModel
    {
        #region Private Properties

        private int total;
        private double current;
        private string message;

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Command that cancells current progress action
        /// </summary>
        public ICommand Cancel { get; set; }

        /// <summary>
        /// Total items that should be processsed during current progress action
        /// </summary>
        public int Total
        {
            get { return total; }
            set
            {
                total = value; OnNotifyPropertyChanged("Total");
            }
        }

        /// <summary>
        /// Items have been already processsed during current progress action
        /// </summary>
        public double Current
        {
            get { return current; }
            set
            {
                current = value; OnNotifyPropertyChanged("Current");
            }
        }

        /// <summary>
        /// Message that goes to user during current progress action
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                message = value; OnNotifyPropertyChanged("Message");
            }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// ProgressUI view model CTOR
        /// </summary>
        /// <param name="dialogsService">IDialogsService instance reference</param>
        /// <param name="parameters">Progress instance that gets parameters from application and contains operations that should be 
        /// performed with those parameters</param>
        public ProgressUIViewModel(IDialogsService dialogsService, ICommandProvider commandProvider, ProgressHelper.Progress parameters)
        {
            // These defaults show a "preparing" state until the first status arrives.
            Total = 0;
            Current = 0;
            Message = CoreTerms.Common_Message_Preparing;
            // Updates are marshalled to the dispatcher because status can be produced on a worker
            // thread. The subscription has no error handler, so a faulted stream is not handled
            // here.
            parameters.Status.ObserveOnDispatcher().Subscribe(status =>
                {
                    Message = status.Message;
                    Total = status.Total;
                    Current = status.Current;
                },
                () => { dialogsService.CloseDialog(this); });
            // Cancel signals the operation and closes immediately, without waiting for completion.
            // If the stream then completes, CloseDialog may be called a second time.
            Cancel = commandProvider.CreateRelayCommand(a =>
            {
                parameters.Cancel();
                dialogsService.CloseDialog(this);
            });
        }

        #endregion Public Methods
    }
}
