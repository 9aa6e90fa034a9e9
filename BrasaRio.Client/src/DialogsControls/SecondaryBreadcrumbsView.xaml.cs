/*
 * Code-behind for the secondary breadcrumbs view; it only loads its XAML.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System.Windows.Controls;

	/// <summary>
	/// SecondaryBreadcrumbsView.xaml 的交互逻辑
	/// </summary>
	public partial class SecondaryBreadCrumbsView : UserControl
	{
		public SecondaryBreadCrumbsView() => InitializeComponent();
	}
}
