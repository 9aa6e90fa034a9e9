/*
 * Extends PluginCommand with an identifier and an icon path, passing the can-execute and execute
 * delegates to the base constructor.
 */
using System;
using System.Windows;

namespace BrasaRio.Client.Plugins
{
    public class IconPluginCommand : PluginCommand
    {
        public string IconPath { get; set; }

        public IconPluginCommand(
            string id,
            Predicate<object> canExecute,
            System.Action<object> execute) : base(canExecute, execute)
        {
            Id = id;
        }
    }
}
