/*
 * Tab-level actions with implicit values 0–14, covering selection, navigation history, left bar,
 * details panes and shading.
 */
namespace BrasaRio.Client.Core.Models
{
    public enum TabAction
    {
        DetailsToggled,
        SelectionChanged,
        NavigationHistoryChanged,
        NavigationForwardHistoryChanged,
        RemoveSelected,
        LeftBarToggled,
        OpenLeftBarRequested,
        OpenEditDetailsRequested,
        OpenViewDetailsRequested,
        OpenDetailsRequested,
        RefreshDetailsRequested,
        ShadeTabRequested,
        RemoveShadeTabRequested,
        SetSelectedTabRequested,
        /// <summary>
        /// Distinct from OpenTabAction.ClearSearch; the two enums share the name but not a type or
        /// value.
        /// </summary>
        ClearSearch
    }
}
