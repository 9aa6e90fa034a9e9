/*
 * Bit flags for where a plugin appears. Values combine, for example Panel | Toolbar = 5.
 */
using System;

namespace BrasaRio.Pipeline.AddInViews.Display
{
    [Flags]
    public enum DisplayOptions
    {
        None = 0,
        Panel = 1,
        Settings = 2,
        Toolbar = 4,
        MainMenu = 8,
        ContextMenu = 16
    }
}
