namespace BrasaRio.Plugin.DocumentProfiler
{
   using System;
   using System.Windows.Input;

   /// <summary>
   /// Command bound from the panel view; runs its action with the command parameter.
   /// </summary>
   public class Command : ICommand
   {
      private readonly Action<object> execute;
      private readonly bool canExecute;

      public Command(Action<object> execute, bool canExecute)
      {
         this.execute = execute;
         this.canExecute = canExecute;
      }

      public event EventHandler CanExecuteChanged
      {
         add { }
         remove { }
      }

      public bool CanExecute(object parameter) => canExecute;

      public void Execute(object parameter) => execute(parameter);
   }
}
