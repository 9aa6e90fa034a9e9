using System.Windows.Controls;

namespace BrasaRio.Client.Components.TopBar
{
	public partial class TopBarView : UserControl
	{
		/// <summary>
		/// Generated XAML initialization must run before the control is used.
		/// </summary>
		public TopBarView()
		{
			InitializeComponent();
		}
	}
}
