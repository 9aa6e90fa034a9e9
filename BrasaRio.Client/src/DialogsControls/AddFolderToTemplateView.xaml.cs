/*
 * Hosts a dialog view whose name text box gets keyboard focus whenever the control's Visibility is
 * set to Visible, so the user can type at once.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	/// <summary>
	/// AddFolderToTemplateView.xaml 的交互逻辑
	/// </summary>
	public partial class AddFolderToTemplateView : UserControl
	{
		public AddFolderToTemplateView() => InitializeComponent();

		private void AddFolderToTemplateView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Focus is queued at Render priority rather than set here, so it runs after this
			// visibility-change handler returns.
			if (Visibility == Visibility.Visible)
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Keyboard.Focus(NameTextBox)));
		}
	}
}
