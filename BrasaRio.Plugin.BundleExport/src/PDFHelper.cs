/*
 * Helpers that check whether a PDF opens and that print plain text as a PDF log. CreateLogFile
 * lays lines out from top to bottom, wrapping long ones. It starts a new page whenever the next
 * line would pass the bottom limit. CountWrappedLines estimates how tall a wrapped line is.
 */
using System;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BrasaRio.Plugin.BundleExport
{
    public class PDFHelper
    {
        private const double HorizontalMargin = 40;
        private const double VerticalMargin = 50;
        private const double ParagraphOffset = 20;
        private const string FontFamilyName = "Arial";

        public PDFHelper()
        {
            // Turns on per-domain resource monitoring for the whole process; once set it cannot be
            // switched off.
            AppDomain.MonitoringIsEnabled = true;
            FontResolver.Register();
        }

        /// <summary>
        /// Opens and closes the file only to test it. On failure the path, message and stack trace
        /// go to log and false is returned, so log is touched only on failure.
        /// </summary>
        public bool TryToLoad(string documentPath, PdfDocumentOpenMode mode, StringBuilder log)
        {
            try
            {
                PdfDocument doc = PdfReader.Open(documentPath, mode);
                doc.Close();
                doc.Dispose();
            }
            catch (Exception ex)
            {
                log.AppendLine("PDFHelper.TryToLoad: fail " + documentPath + " " + ex.Message + " " + ex.StackTrace);
                return false;
            }
            return true;
        }

        public void CreateLogFile(string filePath, string contents)
        {
            PdfDocument document = new PdfDocument();
            int pagesCount = 0;
            PdfPage page = document.InsertPage(pagesCount, new PdfPage());
            double verticalOffset = VerticalMargin;
            double horizontalOffset = HorizontalMargin;
            double maxTextWidth = (double)page.Width - horizontalOffset - ParagraphOffset;
            double maxTextHeight = (double)page.Height - 100;

            // Only Environment.NewLine separates lines, so on Windows a lone "\n" stays inside a
            // line.
            string[] lines = contents.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);

            XGraphics gfx = XGraphics.FromPdfPage(page);
            var tf = new XTextFormatter(gfx);
            var font = new XFont(FontFamilyName, 14);


            foreach (var line in lines)
            {
                XSize size = gfx.MeasureString(line, font);
                if (size.Width > maxTextWidth)
                {
                    // The line height is scaled by the number of lines the text wraps to at word boundaries.
                    double ratio = CountWrappedLines(gfx, line, font, maxTextWidth);
                    size = new XSize(maxTextWidth, Math.Ceiling(size.Height * ratio));
                }

                // Starts a new page when the line would pass the bottom limit of page height minus
                // 100, measured from the top margin.
                if (size.Height + verticalOffset - VerticalMargin > maxTextHeight)
                {
                    page = document.InsertPage(++pagesCount, new PdfPage());
                    gfx = XGraphics.FromPdfPage(page);
                    tf = new XTextFormatter(gfx);
                    verticalOffset = VerticalMargin;
                }

                XPoint start = new XPoint(horizontalOffset, verticalOffset);
                tf.DrawString(line, font, XBrushes.Black, new XRect(start, size));
                // Each line moves the cursor down by its height plus ParagraphOffset.
                verticalOffset += ParagraphOffset + size.Height;
            }
            document.Save(filePath);
        }

        /// <summary>
        /// Greedy word wrap: words are added while the line fits, and a new line starts when the
        /// next word would not fit. A single word wider than maxWidth still counts as one line. For
        /// example, "a b c" where only two words fit gives 2.
        /// </summary>
        private static int CountWrappedLines(XGraphics gfx, string text, XFont font, double maxWidth)
        {
            string[] words = text.Split(' ');
            int count = 1;
            string current = "";
            foreach (var word in words)
            {
                string candidate = current.Length == 0 ? word : current + " " + word;
                if (current.Length > 0 && gfx.MeasureString(candidate, font).Width > maxWidth)
                {
                    count++;
                    current = word;
                }
                else
                {
                    current = candidate;
                }
            }
            return count;
        }
    }
}
