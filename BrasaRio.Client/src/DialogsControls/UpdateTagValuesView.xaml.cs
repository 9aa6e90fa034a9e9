/*
 * Collects the binding validation errors raised in the tag-values view and reports whether any
 * remain. The constructor binds ValidationHelper.IsValid one-way-to-source onto IsViewValid of the
 * data context. The error handler then refreshes IsValid after each change, so the view model sees
 * the current validity.
 */
namespace BrasaRio.Client.DialogsControls
{
    /// <summary>
    /// Logic for UpdateTagValuesView.xaml
    /// </summary>
    public partial class UpdateTagValuesView
    {
        #region members

        /// <summary>
        /// Holds the errors currently reported, so validity depends on the full set rather than the
        /// latest event.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Windows.Controls.ValidationError> errors = new System.Collections.Generic.List<System.Windows.Controls.ValidationError>();

        #endregion members

        public UpdateTagValuesView()
        {
            InitializeComponent();
            // The second column takes all remaining width, so the grid must define at least two
            // columns.
            TagsGrid.Columns[1].Width = new System.Windows.Controls.DataGridLength(1, System.Windows.Controls.DataGridLengthUnitType.Star);
            SetBinding(Helpers.ValidationHelper.IsValidProperty, new System.Windows.Data.Binding("IsViewValid") { Mode = System.Windows.Data.BindingMode.OneWayToSource });
        }

        private void Validation_OnError(object sender, System.Windows.Controls.ValidationErrorEventArgs e)
        {
            if (e.Action == System.Windows.Controls.ValidationErrorEventAction.Added)
            {
                errors.Add(e.Error);
            }
            else
            {
                // Any action other than Added is handled as a removal of that error.
                errors.Remove(e.Error);
            }
            // SetCurrentValue changes the value without replacing the binding set in the
            // constructor, so the new validity still flows to IsViewValid.
            SetCurrentValue(Helpers.ValidationHelper.IsValidProperty, errors.Count == 0);
        }
    }
}
