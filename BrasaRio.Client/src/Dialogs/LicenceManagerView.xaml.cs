/*
 * Keeps a running list of the validation errors the view reports and turns it into a single
 * validity flag that a binding writes out to the view model's IsViewValid property.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Helpers;

namespace BrasaRio.Client.Dialogs;

/// <inheritdoc />
[UsedImplicitly]
public partial class LicenceManagerView
{
    /// <summary>
    /// Holds each error currently reported, so the view counts as valid only when the list is
    /// empty.
    /// </summary>
    private readonly List<ValidationError> errors = [];

    /// <inheritdoc />
    public LicenceManagerView()
    {
        InitializeComponent();
        // OneWayToSource makes the view only write IsViewValid, never read it.
        SetBinding(ValidationHelper.IsValidProperty, new Binding("IsViewValid") { Mode = BindingMode.OneWayToSource });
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

        // SetCurrentValue keeps the binding; SetValue would replace it. Example: two errors added,
        // one removed, leaves a count of one, so the flag is false.
        SetCurrentValue(ValidationHelper.IsValidProperty, errors.Count == 0);
    }
}
