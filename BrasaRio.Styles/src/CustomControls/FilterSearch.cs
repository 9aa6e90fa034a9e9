using System.Windows.Controls;

namespace BrasaRio.Styles.CustomControls
{
	/// <summary>
	/// A search box whose Value is the text typed to filter a list.
	/// </summary>
	public class FilterSearch : TextBox
	{
		public string Value => Text;
	}
}
