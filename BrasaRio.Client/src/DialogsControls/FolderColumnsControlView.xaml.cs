/*
 * Code-behind for a folder columns view; it only loads its XAML markup.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System.Windows.Controls;

	/// <summary>
	/// FolderColumnsControlView.xaml 的交互逻辑
	/// </summary>
	public partial class FolderColumnsControlView : UserControl
	{
		public FolderColumnsControlView() => InitializeComponent();
	}
}
