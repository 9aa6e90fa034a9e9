/*
 * Flags that a plugin ORs together to say where it appears; for example, Panel | Toolbar gives
 * 0x5.
 */
using System;

namespace BrasaRio.Pipeline.HostViews.Display
{
    [Flags]
    public enum DisplayOptions
    {
        None = 0x00000000,
        Panel = 0x00000001,
        Settings = 0x00000002,
        Toolbar = 0x00000004,
        MainMenu = 0x00000008,
        ContextMenu = 0x00000010
    }
}
