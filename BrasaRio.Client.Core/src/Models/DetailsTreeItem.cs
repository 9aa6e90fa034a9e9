/*
 * A details tree entry with a name, an untyped value and tooltip, check-in, check-out, IsIntend
 * and attachment flags, a tag type, and an attachment selection command. None of its properties
 * raise change notifications.
 */
namespace BrasaRio.Client.Core.Models
{
    using System.Windows.Input;
    using BrasaRio.Services.Models.Tags;

    public class DetailsTreeItem
    {
        public string Name { get; set; }

        public object Value { get; set; }

        public object ToolTip { get; set; }

        public bool IsCheckedIn { get; set; }

        public bool IsCheckedOut { get; set; }

        public bool IsIntend { get; set; }

        public bool IsAttachment { get; set; }

        public TagType Type { get; set; }

        public ICommand AttachmentSelectedItemChanged { get; set; }
    }
}
