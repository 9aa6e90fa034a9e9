/*
 * Display option that supplies a panel element and its desired width.
 */
using System.Windows;

namespace BrasaRio.Pipeline.AddInViews.Display
{
    public interface IPanelOption : IOption
    {
        double DesiredWidth { get; }

        FrameworkElement GetPanel();
    }
}
