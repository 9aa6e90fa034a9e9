/*
 * Wraps plugin delegates as a command in two forms: object[]-based plugin delegates for direct
 * calls, and single-object delegates handed to the RelayCommand base for UI binding. The first
 * constructor feeds both forms from one pair by packing the command parameter into a one-element
 * array. The second constructor sets only the base delegates.
 */
using System;
using System.Reflection;
using BrasaRio.Client.Code;
using BrasaRio.Client.Core.Abstracts;
using BrasaRio.Client.Core.Models;
using BrasaRio.Pipeline.HostViews.PluginResults;
using BrasaRio.Services.Abstracts;
using Serilog;
using Localization = BrasaRio.Localizations.Properties.Client;

namespace BrasaRio.Client.Plugins
{
   public class PluginCommand : RelayCommand, IPluginCommand
   {
      protected Func<object[], PluginResult> executePlugin;
      protected Func<object[], bool> canExecutePlugin;

      public string Id { get; protected set; }

      public string Content { get; set; }

      public string Tooltip { get; set; }

      public AssemblyName PluginAssembly { get; internal set; }

      /// <summary>
      /// With no predicate, as after the object-based constructor or Dispose, any arguments are
      /// accepted.
      /// </summary>
      public bool CanExecutePlugin(object[] args = null)
      {
         if (canExecutePlugin != null)
         {
            return canExecutePlugin(args);
         }

         return true;
      }

      /// <summary>
      /// A refused run returns a PluginResult built with false. If the execute delegate is missing,
      /// the result is null.
      /// </summary>
      public PluginResult ExecutePlugin(object[] args = null)
      {
         if (!CanExecutePlugin(args))
         {
            return new PluginResult(false);
         }

         return executePlugin?.Invoke(args);
      }

      public PluginCommand(Func<object[], bool> canExecutePlugin, Func<object[], PluginResult> executePlugin)
         : base(o => canExecutePlugin(new object[] { o }), o => executePlugin(new object[] { o }))
      {
         this.canExecutePlugin = canExecutePlugin;
         this.executePlugin = executePlugin;
      }

      public PluginCommand(Predicate<object> canExecute, Action<object> execute) : base(canExecute, execute)
      {

      }

      /// <summary>
      /// Clears both delegate pairs. Afterwards ExecutePlugin returns null, because the check
      /// passes and nothing is invoked.
      /// </summary>
      public void Dispose()
      {
         canExecute = null;
         execute = null;
         canExecutePlugin = null;
         executePlugin = null;
      }
   }
}
