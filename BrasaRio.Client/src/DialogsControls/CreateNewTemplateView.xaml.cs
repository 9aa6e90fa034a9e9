/*
 * Hosts the new-template dialog view. Its name text box is focused once right after the XAML
 * loads. Keyboard focus is queued again at Render priority each time the control's Visibility
 * becomes Visible.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	/// <summary>
	/// CreateNewTemplateView.xaml 的交互逻辑
	/// </summary>
	public partial class CreateNewTemplateView : UserControl
	{
		public CreateNewTemplateView()
		{
			InitializeComponent();
			// This runs before the control is shown; the handler below repeats the focus once it
			// appears.
			NameTextBox.Focus();
		}

		private void CreateNewTemplateView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Visibility == Visibility.Visible)
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Keyboard.Focus(NameTextBox)));
		}
	}
}
