using System;

namespace BrasaRio.Client.Helpers.DragDropFramework
{
    /// <summary>
    /// The drag source events a data provider handles besides starting the drag.
    /// </summary>
    [Flags]
    public enum DataProviderActions
    {
        None = 0x00,
        QueryContinueDrag = 0x01,
        GiveFeedback = 0x02
    }

    /// <summary>
    /// The drop target events a data consumer handles.
    /// </summary>
    [Flags]
    public enum DataConsumerActions
    {
        None = 0x00,
        DragEnter = 0x01,
        DragOver = 0x02,
        Drop = 0x04,
        DragLeave = 0x08,
        AllowDropMask = DragEnter | DragOver | Drop | DragLeave
    }
}
