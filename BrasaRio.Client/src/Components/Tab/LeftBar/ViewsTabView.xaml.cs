/*
 * Scrolls this tab's scroller by the raw wheel delta and marks the event handled, so inner
 * controls don't scroll a second time.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace BrasaRio.Client.Components.Tab.LeftBar
{
	public partial class ViewsTabView : UserControl
	{
		public ViewsTabView()
		{
			InitializeComponent();
		}

		private void Scroller_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer)sender;
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			e.Handled = true;
		}
	}
}
