using BrasaRio.Services.Models.Administration.Tags;
using BrasaRio.Services.Models.Tags;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace BrasaRio.Client.Core.Models.Tags
{
    /// <summary>
    /// Object containing data of tag
    /// </summary>
    public class ObjectTagValue : TagDescriptor
    {
        /// <summary>
        /// Indicates if the tag is required
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Indicates if the tag is a pick list
        /// </summary>
        public bool IsPickList { get; set; }

        /// <summary>
        /// Indicates if the tag is a text field
        /// </summary>
        public bool IsTextField { get; set; }

        /// <summary>
        /// Indicates if the tag is a date
        /// </summary>
        public bool IsDate { get; set; }

        /// <summary>
        /// Indicates if the IsPickList changes value text is not empty
        /// </summary>
        public bool IsNotEmpty { get; set; }

        /// <summary>
        /// Indicates if the tag value is multiline
        /// </summary>
        public bool IsMultiline { get; set; }

        /// <summary>
        /// Indicates if the tag value is singleline
        /// </summary>
        public bool IsSingleLine { get; set; }

        /// <summary>
        /// Possible values for pick list
        /// </summary>
        public ObservableCollection<PickListValue> PossibleValues { get; set; }

        /// <summary>
        /// Value of the tag
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// The default value of tag
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Selected pick list value
        /// </summary>
        public object PickValue { get; set; }

        /// <summary>
        /// The date value of tag
        /// </summary>
        public DateTime DateValue { get; set; }

        /// <summary>
        /// Multiline height of comment tag
        /// </summary>
        public int MultilineHeight { get; set; }

        /// <summary>
        /// The Tag type
        /// </summary>
        public TagType TagType { get; set; }

        /// <summary>
        /// Tag ToolTip
        /// </summary>
        public string ToolTip { get; set; }

        /// <summary>
        /// Is new added to tag
        /// </summary>
        public bool IsAdded { get; set; }

        /// <summary>
        /// If tag value if inherited
        /// </summary>
        public bool IsInherited { get; set; }

        /// <summary>
        /// Command to notify when validation error is occured
        /// </summary>
        public ICommand ValidationErrorCommand { get; set; }

        /// <summary>
        /// Command to notify when tag value changed
        /// </summary>
        public ICommand PickValueSelectionChanged { get; set; }

        /// <summary>
        /// Selected pick list value
        /// </summary>
        public PickListValue SelectedItem { get; set; }
    }
}
