/*
 * Code-behind for a tag editing view that only loads its XAML.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System.Windows.Controls;

	/// <summary>
	/// EditTagView.xaml 的交互逻辑
	/// </summary>
	public partial class EditTagView : UserControl
	{
		public EditTagView()
		{
			InitializeComponent();
		}
	}
}
