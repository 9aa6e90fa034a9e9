using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Controls
{
    /// <summary>
    /// Lists the validation errors of its data context (INotifyDataErrorInfo), kept up to date as
    /// the errors change.
    /// </summary>
    public class ValidationSummary : ItemsControl
    {
        private readonly ObservableCollection<object> errors = new ObservableCollection<object>();
        private readonly Dictionary<string, IEnumerable> errorsByProperty = new Dictionary<string, IEnumerable>();

        public ValidationSummary()
        {
            ItemsSource = errors;
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyDataErrorInfo oldInfo)
                oldInfo.ErrorsChanged -= OnErrorsChanged;
            errorsByProperty.Clear();
            errors.Clear();
            if (e.NewValue is INotifyDataErrorInfo newInfo)
                newInfo.ErrorsChanged += OnErrorsChanged;
        }

        private void OnErrorsChanged(object sender, DataErrorsChangedEventArgs e)
        {
            errorsByProperty[e.PropertyName ?? string.Empty] = ((INotifyDataErrorInfo)sender).GetErrors(e.PropertyName);
            errors.Clear();
            foreach (var error in errorsByProperty.Values.Where(v => v != null).SelectMany(v => v.Cast<object>()))
                errors.Add(error);
        }
    }
}
