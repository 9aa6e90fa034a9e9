using System.Windows.Controls;

namespace BrasaRio.PluginControls.TagValuesEditor
{
    /// <summary>
    /// Lists the TagValue items of its DataContext with a text box for each value.
    /// </summary>
    public partial class TagValuesEditor : UserControl
    {
        public TagValuesEditor()
        {
            this.InitializeComponent();
        }
    }
}
