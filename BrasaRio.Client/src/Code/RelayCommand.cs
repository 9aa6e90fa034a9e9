/*
 * Wraps delegates as a WPF command: Execute runs the action only when CanExecute allows it, which
 * defaults to true without a predicate, and change notifications come both from WPF's requery
 * cycle and from explicit RaiseCanExecuteChanged calls.
 */
using BrasaRio.Client.Core.Abstracts;
using System;
using System.Windows.Input;

namespace BrasaRio.Client.Code;

public class RelayCommand : IRelayCommand, ICommand
   {
   protected Predicate<object> canExecute;
   protected Action<object> execute;

   public RelayCommand(Action<object> execute)
      {
      this.execute = execute;
      }

   public RelayCommand(Predicate<object> canExecute, Action<object> execute)
      {
      this.canExecute = canExecute;
      this.execute = execute;
      }

   public bool CanExecute(object parameter)
      {
      if (canExecute == null)
         return true;

      return canExecute(parameter);
      }

   public void Execute(object parameter)
      {
      if (CanExecute(parameter))
         execute?.Invoke(parameter);
      }

   private EventHandler canExecuteChanged;

   /// <summary>
   /// Each handler joins CommandManager.RequerySuggested and a private list, so
   /// RaiseCanExecuteChanged can refresh this command alone without a global requery.
   /// </summary>
   public event EventHandler CanExecuteChanged
      {
      add
         {
         CommandManager.RequerySuggested += value;
         canExecuteChanged += value;
         }

      remove
         {
         CommandManager.RequerySuggested -= value;
         canExecuteChanged -= value;
         }
      }

   public void RaiseCanExecuteChanged()
      {
      canExecuteChanged?.Invoke(this, EventArgs.Empty);
      }
   }
