/*
 * A pick list value extended with default, type-property, non-empty and selectable flags, a tag
 * type, icon file names, a highlight string, a validation command and a new-user flag.
 * IsSelectable starts as true.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using BrasaRio.Services.Models.Tags;

namespace BrasaRio.Client.Core.Models.Tags
{
    public class IconPickListValue : PickListValue
    {
        public bool IsDefault { get; set; }
        public bool TypeProperty { get; set; }
        public bool IsNotEmpty { get; set; }
        public TagType TagType { get; set; }
        public bool IsSelectable { get; set; } = true;
        public ObservableCollection<string> IconFiles { get; set; }
        private ICommand EventToCommand { get; set; }
        public string HighlightAppended { get; set; }
        public ICommand ValidationErrorCommand { get; set; }
        public bool NewUserSelected { get; set; }
    }
}
