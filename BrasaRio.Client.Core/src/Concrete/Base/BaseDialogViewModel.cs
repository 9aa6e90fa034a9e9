using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using BrasaRio.Client.Core.Abstracts;

namespace BrasaRio.Client.Core.Concrete.Base
{
    /// <summary>
    /// Base of the dialogs' view models: validation errors per property (INotifyDataErrorInfo)
    /// and the help link the dialog's help button opens.
    /// </summary>
    public class BaseDialogViewModel : BaseViewModel, INotifyDataErrorInfo
    {
        protected readonly ICommandProvider commandProvider;

        protected readonly Dictionary<string, List<string>> _validationErrors = new Dictionary<string, List<string>>();

        private string helpLink;

        public BaseDialogViewModel()
        {
        }

        public BaseDialogViewModel(ICommandProvider commandProvider)
        {
            this.commandProvider = commandProvider;
        }

        public string HelpLink
        {
            get => helpLink;
            set
            {
                helpLink = value;
                OnNotifyPropertyChanged();
            }
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public bool HasErrors => _validationErrors.Any(e => e.Value != null && e.Value.Count > 0);

        /// <summary>
        /// The errors of one property; a null or empty name gives the errors of every property.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return _validationErrors.Values.Where(e => e != null).SelectMany(e => e).ToList();
            }

            return _validationErrors.TryGetValue(propertyName, out var errors) ? errors : null;
        }

        protected void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
