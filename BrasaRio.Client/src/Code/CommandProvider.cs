/*
 * Supplies commands through ICommandProvider: clipboard and select-all map to WPF's built-in
 * routed ApplicationCommands, while the factory methods wrap caller delegates in RelayCommand,
 * with or without an execution guard.
 */
using BrasaRio.Client.Core.Abstracts;
using System;
using System.Windows.Input;

namespace BrasaRio.Client.Code;

public class CommandProvider : ICommandProvider
   {
   public ICommand Copy => ApplicationCommands.Copy;
   public ICommand Cut => ApplicationCommands.Cut;
   public ICommand Paste => ApplicationCommands.Paste;
   public ICommand SelectAll => ApplicationCommands.SelectAll;

   public IRelayCommand CreateRelayCommand(Action<object> execute)
      {
      return new RelayCommand(execute);
      }

   public IRelayCommand CreateRelayCommand(Predicate<object> canExecute, Action<object> execute)
      {
      return new RelayCommand(canExecute, execute);
      }
   }
