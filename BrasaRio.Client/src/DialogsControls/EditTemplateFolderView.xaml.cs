/*
 * Hosts the template-folder editing view and keeps keyboard focus on its folder name box. Focus is
 * queued at Render priority when the control's Visibility becomes Visible and after each text
 * change.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	/// <summary>
	/// EditTemplateFolderView.xaml 的交互逻辑
	/// </summary>
	public partial class EditTemplateFolderView : UserControl
	{
		public EditTemplateFolderView() => InitializeComponent();

		private void EditTemplateFolderView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Visibility == Visibility.Visible)
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Keyboard.Focus(FolderNameTextBox)));
		}

		/// <summary>
		/// Every change to the text queues another focus request. This includes changes pushed in
		/// by code or binding, so focus returns to this box after them.
		/// </summary>
		private void FolderNameTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
		{
			this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Keyboard.Focus(FolderNameTextBox)));
		}
	}
}
