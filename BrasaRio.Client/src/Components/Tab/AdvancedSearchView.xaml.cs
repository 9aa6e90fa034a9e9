/*
 * Tracks the validation errors raised inside this view and sends whether none remain to the view
 * model's IsViewValid property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrasaRio.Client.Helpers;

namespace BrasaRio.Client.Components.Tab
{
    public partial class AdvancedSearchView
    {
        private readonly List<ValidationError> errors = new List<ValidationError>();

        public AdvancedSearchView()
        {
            InitializeComponent();
            // The OneWayToSource binding only pushes the flag out to IsViewValid; changes to that
            // property never flow back into the view.
            SetBinding(ValidationHelper.IsValidProperty, new Binding("IsViewValid") { Mode = BindingMode.OneWayToSource });
        }

        private void Validation_OnError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                errors.Add(e.Error);
            }
            else
            {
                errors.Remove(e.Error);
            }

            // SetCurrentValue keeps the constructor's binding in place, which a plain SetValue
            // could replace; for example, one Added then one Removed leaves the list empty and
            // yields true.
            SetCurrentValue(ValidationHelper.IsValidProperty, errors.Count == 0);
        }
    }
}
