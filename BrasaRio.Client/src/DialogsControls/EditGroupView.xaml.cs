namespace BrasaRio.Client.DialogsControls
{
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Input;

	/// <summary>
	/// EditGroupView.xaml 的交互逻辑
	/// </summary>
	public partial class EditGroupView
	{
		public EditGroupView() => InitializeComponent();

		/// <summary>
		/// Re-runs Users_OnFilter over the non-members list with the current search text.
		/// </summary>
		private void FilterSearch_OnTextInput(object sender, TextCompositionEventArgs? e)
		{
			// here filter is applied whenever text is typed in the search box
			CollectionViewSource.GetDefaultView(NotMembersListView.ItemsSource).Refresh();
		}

		/// <summary>
		/// Items must be strings. Matching is case-sensitive, and a null or empty search accepts
		/// every item.
		/// </summary>
		private void Users_OnFilter(object sender, FilterEventArgs e)
		{
			if (FilterSearch.Value != null && FilterSearch.Value != "")
			{
				e.Accepted = (e.Item as string).Contains(FilterSearch.Value);
			}
			else e.Accepted = true;
		}
	}
}
