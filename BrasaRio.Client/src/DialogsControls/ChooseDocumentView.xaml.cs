/*
 * Hosts a dialog view that focuses its name text box twice. It focuses the box once right after
 * the XAML loads. It focuses it again, deferred, each time the control's Visibility becomes
 * Visible.
 */
namespace BrasaRio.Client.DialogsControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Threading;

	/// <summary>
	/// ChooseDocumentView.xaml 的交互逻辑
	/// </summary>
	public partial class ChooseDocumentView : UserControl
	{
		public ChooseDocumentView()
		{
			InitializeComponent();
			// This sets focus during construction only; reopening the view relies on the
			// visibility handler below.
			NameTextBox.Focus();
		}

		private void ChooseDocumentView_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (Visibility == Visibility.Visible)
				this.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => Keyboard.Focus(NameTextBox)));
		}
	}
}
