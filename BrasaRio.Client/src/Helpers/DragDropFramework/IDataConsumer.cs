using System.Windows;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// A drop target's handler: DragDropHelper.AddDataConsumer wires the events its actions name.
    /// </summary>
    public interface IDataConsumer
    {
        DataConsumerActions DataConsumerActions { get; }

        void DropTarget_DragEnter(object sender, DragEventArgs e);

        void DropTarget_DragOver(object sender, DragEventArgs e);

        void DropTarget_Drop(object sender, DragEventArgs e);

        void DropTarget_DragLeave(object sender, DragEventArgs e);
    }
}
