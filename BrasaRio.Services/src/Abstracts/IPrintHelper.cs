/*
 * Prints a file, optionally on a named printer, and reports the selected printer.
 */
using Serilog;

namespace BrasaRio.Services.Abstracts
{
    public interface IPrintHelper
    {
        void Print(string fileName);

        string GetSelectedPrinter();

        void Print(string printerName, string filePath);
    }
}
