/*
 * Code-behind for the merge tag settings. Its Add and Remove buttons call the view model directly
 * rather than through commands.
 */
using System.Windows;
using System.Windows.Controls;

namespace BrasaRio.Plugin.MergeTags.SettingUI
{
    /// <summary>
    /// Interaction logic for MergeTagsSettingsView.xaml; expects a MergeTagsSettingsViewModel as
    /// its DataContext.
    /// </summary>
    public partial class MergeTagsSettingsView : UserControl
    {
        public MergeTagsSettingsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both handlers throw if DataContext is null or is not a MergeTagsSettingsViewModel.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            ((MergeTagsSettingsViewModel)DataContext).AddTags();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            ((MergeTagsSettingsViewModel)DataContext).RemoveSelectedTag();
        }
    }
}
