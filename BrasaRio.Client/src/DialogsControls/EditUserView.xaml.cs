/*
 * Code-behind for a user editing view; only loads its XAML.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// EditUserView.xaml 的交互逻辑
	/// </summary>
	public partial class EditUserView : UserControl
	{
		public EditUserView() => InitializeComponent();
	}
}
