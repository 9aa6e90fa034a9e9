/*
 * Exposes two command lists: AllCommandsList for every command and ToolbarCommands for the
 * toolbar's own set.
 */
using System.Collections.Generic;

namespace BrasaRio.Client.Core.Abstracts
{
    public interface IToolbarCommandsProvider
    {
        List<IBaseToolbarCommand> AllCommandsList { get; }
        List<IBaseToolbarCommand> ToolbarCommands { get; }
    }
}
