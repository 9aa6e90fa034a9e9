/*
 * Selects which panel to refresh; Both covers the left bar and list view together.
 */
namespace BrasaRio.Client.Core.Messages
{
  public enum RefreshPanels
  {
    LeftBarPanel,
    ListView,
    Both
  }
}
