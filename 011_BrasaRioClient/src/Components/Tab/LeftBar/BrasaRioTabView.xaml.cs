using System.Windows.Controls;
using System.Windows.Input;

namespace BrasaRio.Client.Components.Tab.LeftBar
{
	public partial class BrasaRioTabView : UserControl
	{
		public BrasaRioTabView()
		{
			InitializeComponent();
		}

		private void Scroller_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer)sender;
			// Scrolls by the raw wheel delta, 120 per notch gives 120 pixels, and marks it handled
			// so inner lists don't swallow the wheel.
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			e.Handled = true;
		}

		private void DetailsSpinnerView_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{

		}
	}
}
