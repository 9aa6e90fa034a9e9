/*
 * Chooses a DataGrid row style for each ReportRow from its color strings, building a new style on
 * top of DefaultStyle with brushes converted by ColorsHelper.
 */
namespace BrasaRio.Client.Selectors;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autofac;
using Code;
using Core.Models.Reports;
using Helpers;

public class ColoredReportRowStyleSelector : StyleSelector
{
    private readonly ColorsHelper colorsHelper;

    public ColoredReportRowStyleSelector()
    {
        // The helper is resolved from the static Autofac container, so that container must be
        // built before this selector is created.
        colorsHelper = ServiceProviders.Container.Resolve<ColorsHelper>()!;
    }

    public Style? DefaultStyle { get; set; }

    public Style? ReportBoldDataGrid { get; set; }

    public override Style SelectStyle(object item, DependencyObject container)
    {
        // Items must be ReportRow values; the cast throws for anything else.
        var reportRow = (ReportRow)item;
        if (!string.IsNullOrEmpty(reportRow.ForegroundColor) || !string.IsNullOrEmpty(reportRow.BackgroundColor))
        {
            var newStyle = new Style(typeof(DataGridRow), DefaultStyle);
            if (!string.IsNullOrEmpty(reportRow.BackgroundColor))
            {
                newStyle.Setters.Add(new Setter(Control.BackgroundProperty,
                    new SolidColorBrush(colorsHelper.ConvertColor(reportRow.BackgroundColor!, true))));
            }

            if (!string.IsNullOrEmpty(reportRow.ForegroundColor))
            {
                // "BoldBlack" replaces the whole style with ReportBoldDataGrid, discarding any
                // background setter added above.
                if (reportRow.ForegroundColor == "BoldBlack")
                {
                    newStyle = ReportBoldDataGrid!;
                }
                else
                {
                    // The foreground uses full opacity with a black fallback, unlike the
                    // translucent background with its white fallback.
                    newStyle.Setters.Add(new Setter(Control.ForegroundProperty,
                        new SolidColorBrush(colorsHelper.ConvertColor(reportRow.ForegroundColor, false))));
                }
            }

            return newStyle;
        }

        return DefaultStyle!;
    }
}
