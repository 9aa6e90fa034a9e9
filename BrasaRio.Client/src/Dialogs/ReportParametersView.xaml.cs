/*
 * Tracks the validation errors the view reports and writes a single validity flag to the view
 * model's IsViewValid property through a OneWayToSource binding.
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
public partial class ReportParametersView
{
    /// <summary>
    /// Holds each error currently reported; empty means valid.
    /// </summary>
    private readonly List<ValidationError> errors = [];

    /// <inheritdoc />
    public ReportParametersView()
    {
        InitializeComponent();
        ResizeMode = ResizeMode.CanResizeWithGrip;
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

        // SetCurrentValue keeps the binding in place. Example: one error added then removed leaves
        // zero, so the flag becomes true.
        SetCurrentValue(ValidationHelper.IsValidProperty, errors.Count == 0);
    }
}
