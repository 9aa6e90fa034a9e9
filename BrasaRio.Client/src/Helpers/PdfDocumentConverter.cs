/*
 * One-way WPF binding converter that loads a PDF from a file path string.
 */
namespace BrasaRio.Client.Helpers;

using Patagames.Pdf.Net;
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;

internal class PdfDocumentConverter : IValueConverter
{
    public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, non-string or empty values and any open or load exception all give null. The file
        // is opened read-only while others may still write to it.
        if (value is string { Length: > 0 } path)
            try
            {
                return PdfDocument.Load(File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), null);
            }
            catch (Exception)
            {
                return null;
            }

        return null;
    }

    public object? ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
