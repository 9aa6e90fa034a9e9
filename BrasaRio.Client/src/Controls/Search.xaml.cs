/*
 * Code-behind for the Search control; it only loads its markup.
 */
using System.Windows.Controls;

namespace BrasaRio.Client.Controls
{
    public partial class Search
    {
        public Search()
        {
            InitializeComponent();
        }
    }
}
