/*
 * Code-behind for a tag group view; it only loads the XAML markup.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System.Windows.Controls;

	/// <summary>
	/// EditTagGroupView.xaml 的交互逻辑
	/// </summary>
	public partial class EditTagGroupView
	{
		public EditTagGroupView() => InitializeComponent();
	}
}
