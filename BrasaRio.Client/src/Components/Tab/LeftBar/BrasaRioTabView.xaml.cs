/*
 * Sets up a left-bar tab in which the RootFolders and Favourites lists share one drop consumer,
 * and the tab's scroller moves by the raw mouse-wheel delta.
 */
using System.Windows.Controls;
using System.Windows.Input;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.Client.Helpers.DragDropFrameworkData;

namespace BrasaRio.Client.Components.Tab.LeftBar
{
	public partial class BrasaRioTabView : UserControl
	{
		public BrasaRioTabView()
		{
			InitializeComponent();
			// List rows dropped on Trash go to the trash, dropped on the favourites become favourites.
			var consumer = new ListViewDataConsumer<ListView, ListViewItem>(new[] { "PersistentObject" });
			DragDropHelper.AddDataConsumer(RootFolders, consumer);
			DragDropHelper.AddDataConsumer(Favourites, consumer);
		}

		private void Scroller_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var scrollViewer = (ScrollViewer)sender;
			// Example: at offset 300, one wheel notch up gives a delta of 120, so the new offset
			// is 180.
			scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
			// Marking the tunnelling preview event handled stops inner controls from scrolling by
			// the same wheel turn a second time.
			e.Handled = true;
		}

		private void DetailsSpinnerView_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{

		}
	}
}
