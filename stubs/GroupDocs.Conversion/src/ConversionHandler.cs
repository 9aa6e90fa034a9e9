// Stand-in of GroupDocs.Conversion's ConversionHandler for building and running the BrasaRio client without
// the vendor's library. It is a plain converter to PDF: a PDF passes through, a text file (by its name) is
// laid out on A4 pages by PDFsharp, and anything else is refused with NotSupportedException.
using System;
using System.IO;
using System.Linq;
using GroupDocs.Conversion.Config;
using GroupDocs.Conversion.Options.Load;
using GroupDocs.Conversion.Options.Save;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace GroupDocs.Conversion.Handler
{
    public class ConversionHandler
    {
        private static readonly string[] textExtensions = { ".txt", ".text", ".log", ".csv", ".xml", ".json", ".ini", ".md" };

        static ConversionHandler()
        {
            // Where the system has no fonts PDFsharp can find, the Segoe WP faces PDFsharp carries are used.
            if (GlobalFontSettings.FontResolver == null && GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new CarriedFontResolver();
        }

        /// <summary>
        /// The config, UseCache included, is ignored in this stub, unlike GroupDocs.Conversion,
        /// which takes its cache and storage settings from it.
        /// </summary>
        public ConversionHandler(ConversionConfig config)
        {
        }

        /// <summary>
        /// This stub handles only two kinds of input: PDF, passed through unchanged, and text
        /// files, picked by their extension and laid out as PDF. It also ignores the load and save
        /// options. GroupDocs.Conversion converts many more formats, such as Word documents and
        /// spreadsheets, and follows the options it is given.
        /// </summary>
        public ConvertedDocument Convert(Stream stream, string fileName, LoadOptions loadOptions, SaveOptions saveOptions)
        {
            var bytes = ReadAll(stream);
            if (IsPdf(bytes))
                return new ConvertedDocument(bytes);
            if (textExtensions.Contains(Path.GetExtension(fileName)?.ToLowerInvariant()))
                return new ConvertedDocument(TextToPdf(bytes));
            throw new NotSupportedException("The stand-in converter turns only PDF and text files into PDF: " + fileName);
        }

        public ConvertedDocument Convert(Stream stream, string fileName, SaveOptions saveOptions) =>
            Convert(stream, fileName, null, saveOptions);

        public ConvertedDocument Convert(Stream stream, SaveOptions saveOptions)
        {
            var bytes = ReadAll(stream);
            if (IsPdf(bytes))
                return new ConvertedDocument(bytes);
            throw new NotSupportedException("The stand-in converter recognises only PDF content without a file name.");
        }

        private static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        private static bool IsPdf(byte[] bytes) =>
            bytes.Length >= 5 && bytes[0] == '%' && bytes[1] == 'P' && bytes[2] == 'D' && bytes[3] == 'F' && bytes[4] == '-';

        private static byte[] TextToPdf(byte[] bytes)
        {
            string text;
            using (var reader = new StreamReader(new MemoryStream(bytes), true))
                text = reader.ReadToEnd();

            const double margin = 50;
            var font = new XFont("Courier New", 10);
            using (var document = new PdfDocument())
            {
                XGraphics graphics = null;
                var y = 0.0;
                var width = 0.0;
                var bottom = 0.0;
                var lineHeight = 0.0;
                foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
                {
                    var rest = line.Replace("\t", "    ");
                    do
                    {
                        if (graphics == null || y + lineHeight > bottom)
                        {
                            graphics?.Dispose();
                            var page = document.AddPage();
                            page.Size = PageSize.A4;
                            graphics = XGraphics.FromPdfPage(page);
                            lineHeight = font.GetHeight();
                            width = page.Width.Point - 2 * margin;
                            bottom = page.Height.Point - margin;
                            y = margin;
                        }

                        var take = FittingLength(graphics, font, rest, width);
                        graphics.DrawString(rest.Substring(0, take), font, XBrushes.Black, new XPoint(margin, y + lineHeight), XStringFormats.BaseLineLeft);
                        rest = rest.Substring(take);
                        y += lineHeight;
                    }
                    while (rest.Length > 0);
                }

                graphics?.Dispose();
                using (var output = new MemoryStream())
                {
                    document.Save(output, false);
                    return output.ToArray();
                }
            }
        }

        /// <summary>
        /// The longest start of the text that fits the width, at least one character.
        /// </summary>
        private static int FittingLength(XGraphics graphics, XFont font, string text, double width)
        {
            int low = 1, high = text.Length;
            if (high == 0 || graphics.MeasureString(text, font).Width <= width)
                return high;
            while (low < high)
            {
                var middle = (low + high + 1) / 2;
                if (graphics.MeasureString(text.Substring(0, middle), font).Width <= width)
                    low = middle;
                else
                    high = middle - 1;
            }

            return low;
        }

        private class CarriedFontResolver : IFontResolver
        {
            public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic) =>
                new FontResolverInfo(bold ? "SegoeWPBold" : "SegoeWP", false, italic);

            public byte[] GetFont(string faceName) =>
                faceName == "SegoeWPBold" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
        }
    }
}
