/*
 * Hosts the template-document editing view, declared as EditTemplateDocumentView. Whenever its
 * Visibility turns Visible, keyboard focus on the name text box is queued at Render priority.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	/// <summary>
	/// EditTemplateDocumentView.xaml 的交互逻辑
	/// </summary>
	public partial class EditTemplateDocumentView : UserControl
	{
		public EditTemplateDocumentView() => InitializeComponent();

		private void EditTemplateDocumentView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Visibility == Visibility.Visible)
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Keyboard.Focus(NameTextBox)));
		}
	}
}
