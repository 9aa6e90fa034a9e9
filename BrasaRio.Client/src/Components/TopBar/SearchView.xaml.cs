/*
 * Code-behind for the search view that loads its XAML-defined content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Client.Components.TopBar
{
	public partial class SearchView : UserControl
	{
		public SearchView()
		{
			InitializeComponent();
		}

		private void Search_Loaded(object sender, RoutedEventArgs e)
		{
		}
	}
}
