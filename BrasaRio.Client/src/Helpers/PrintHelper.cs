/*
 * Prints a file by letting the user pick a printer and then handing the file to the shell's
 * "PrintTo" action for that printer.
 */
using System.Diagnostics;
using System.Windows.Controls;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Helpers
{
  public class PrintHelper : IPrintHelper
  {
    public void Print(string fileName)
    {
      // Cancelling the dialog gives null, and then nothing is printed.
      string printerName = GetSelectedPrinter();
      if (!string.IsNullOrEmpty(printerName))
      {
        Print(printerName,fileName);
      }
    }

    public string GetSelectedPrinter()
    {
      var pd = new PrintDialog();
      if (pd.ShowDialog() == true)
      {
        return pd.PrintQueue.FullName;
      }

      return null;
    }

    public void Print(string printerName, string filePath)
    {
      // A shell verb only takes effect with UseShellExecute set. The printer name is quoted
      // because queue names can contain spaces. The program that does the printing is whichever
      // handler is registered for the file type.
      ProcessStartInfo info = new ProcessStartInfo(filePath)
                              {
                                  Arguments = "\"" + printerName + "\"",
                                  CreateNoWindow = true,
                                  WindowStyle = ProcessWindowStyle.Hidden,
                                  UseShellExecute = true,
                                  Verb = "PrintTo"
                              };
      Process.Start(info);
    }
  }
}
