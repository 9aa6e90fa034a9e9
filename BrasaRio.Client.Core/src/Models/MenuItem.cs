/*
 * A menu entry with a name, a command, a template name, gesture text and a selection flag.
 * MenuItems nests submenu entries recursively.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Models
{
    public class MenuItem
    {
        public string Name { get; set; }
        public ICommand Action { get; set; }
        public string DynamicTemplate { get; set; }
        public string GestureTextString { get; set; }
        public bool IsSelected { get; set; }
        public ObservableCollection<MenuItem> MenuItems { get; set; }
    }
}
