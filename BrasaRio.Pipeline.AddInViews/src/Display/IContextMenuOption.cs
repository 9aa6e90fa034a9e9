/*
 * Display option that supplies the text for a context menu entry.
 */
using System.Windows.Controls;

namespace BrasaRio.Pipeline.AddInViews.Display
{
    public interface IContextMenuOption : IOption
    {
        string ContextMenuText { get; }
    }
}
