/*
 * Tracks the validation errors raised in the dialog and passes whether any remain to the bound
 * IsViewValid property through a one-way-to-source binding.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Helpers;

namespace BrasaRio.Client.Dialogs
{
    [UsedImplicitly]
    public partial class EditShareView
    {
        /// <summary>
        /// Errors currently active in the view; the view counts as valid only while this is empty.
        /// </summary>
        readonly List<ValidationError> errors = new List<ValidationError>();

        public EditShareView()
        {
            InitializeComponent();
            NameOfShare.Focus();

            this.SetBinding(ValidationHelper.IsValidProperty, new System.Windows.Data.Binding("IsViewValid") { Mode = System.Windows.Data.BindingMode.OneWayToSource });
        }

        private void EditShareView_OnError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                errors.Add(e.Error);
            }
            else
            {
                errors.Remove(e.Error);
            }

            // Any action other than Added removes the error. For example, two Added events and one
            // removal leave one error, so false is pushed.
            this.SetCurrentValue(ValidationHelper.IsValidProperty, errors.Count == 0);
        }
    }
}
