/*
 * Stamps Bates labels onto PDF pages. DrawBatesNumber numbers a whole file in place with a running
 * counter. DrawBatesNumberPerPage builds and draws one label, and the bundler also calls it for
 * each page it appends.
 */
using System;
using System.IO;
using Microsoft.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BrasaRio.Plugin.BundleExport
{
    public class PDFBatesNumbering : PDFBase
    {
        private const double ParagraphOffset = 20;
        private const int PagesPerIteration = 100;

        /// <summary>
        /// Stamps the document in memory in batches of PagesPerIteration pages, reopening and
        /// resaving the stream after each batch, then writes the stamped result back to
        /// documentPath.
        /// </summary>
        public void DrawBatesNumber(string documentPath, BatesNumberingParameters parameters) {
            var outputStream = rmsManager.GetStream();
            using (FileStream fs = new FileStream(documentPath, FileMode.Open, FileAccess.Read)) {
                fs.CopyTo(outputStream);
            }

            // The counter is not reset between batches, so numbering runs on across the whole
            // document.
            int pageNumber = parameters.StartingNumber;
            for (int startingPageIndex = 0; startingPageIndex >= 0;)
            {
                // The document is reopened from the stream on each pass because the previous pass
                // saved over it.
                PdfDocument inputDocument = PdfReader.Open(outputStream, PdfDocumentOpenMode.Modify);
                int pageCount = inputDocument.PageCount;
                int batchSize = PagesPerIteration;
                // Clamps the last batch: with 250 pages the passes stamp 0–99 and 100–199, then
                // 200 + 100 >= 250 gives batchSize 50.
                if (startingPageIndex + batchSize >= inputDocument.PageCount)
                {
                    batchSize = inputDocument.PageCount - startingPageIndex;
                }
                for (int pageIndex = 0; pageIndex < batchSize; pageIndex++)
                {
                    PdfPage page = inputDocument.Pages[pageIndex + startingPageIndex];
                    DrawBatesNumberPerPage(page, parameters, pageNumber++, 0);
                }
                outputStream.Position = 0;
                inputDocument.Save(outputStream, false);
                inputDocument.Close();
                inputDocument.Dispose();
                // Ends the loop with -1 once the clamped batch reaches the page count; an empty
                // document gives batchSize 0 and ends after one pass.
                startingPageIndex = startingPageIndex + batchSize == pageCount ? -1 : startingPageIndex + batchSize;
            }
            outputStream.Position = 0;
            using (FileStream fs = new FileStream(documentPath, FileMode.Create, FileAccess.Write)) {
                outputStream.CopyTo(fs);
            }
            outputStream.Close();
            outputStream.Dispose();
        }

        public void DrawBatesNumberPerPage(PdfPage page, BatesNumberingParameters parameters, int pageNumber, int bundlePageNumber, int? bundleNumber = null) {
            // For example, prefix "ABC", six digits, number 42 and an empty suffix give
            // "ABC000042"; with PagesNumbering, bundle 3 and bundle page 7 the label becomes
            // "ABC000042 (Bundle 3 - Page 7)".
            var formattedNumber = parameters.Prefix + FormatNumber(pageNumber, parameters.NumberOfDigits) +
                                 parameters.Suffix;

            if (parameters.PagesNumbering) {
                formattedNumber += " (Bundle ";
                if (bundleNumber.HasValue) {
                    formattedNumber += $"{bundleNumber.Value} - ";
                }

                formattedNumber += $"Page {bundlePageNumber})";
            }

            using (XGraphics gfx = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append)) {
                var font = new XFont(parameters.FontFamily, parameters.FontSize);
                var size = gfx.MeasureString(formattedNumber, font);
                double x;
                // Left positions sit ParagraphOffset from the left edge, right ones end
                // ParagraphOffset from the right edge, and any other location is centred.
                if (parameters.Location == BatesLocation.FooterLeft || parameters.Location == BatesLocation.HeaderLeft) {
                    x = ParagraphOffset;
                }
                else if (parameters.Location == BatesLocation.FooterRight || parameters.Location == BatesLocation.HeaderRight) {
                    x = page.Width - size.Width - ParagraphOffset;
                }
                else {
                    x = (page.Width - size.Width) / 2;
                }

                double y;
                if (parameters.Location == BatesLocation.HeaderCenter || parameters.Location == BatesLocation.HeaderLeft || parameters.Location == BatesLocation.HeaderRight) {
                    y = ParagraphOffset;
                }
                else {
                    // Any non-header location puts the label's top ParagraphOffset plus its height
                    // above the bottom edge.
                    y = page.Height - size.Height - ParagraphOffset;
                }

                if (parameters.HasBackground) {
                    // The white box extends two points past the measured text on each side.
                    gfx.DrawRectangle(XBrushes.White, x - 2, y - 2, size.Width + 4, size.Height + 4);
                }
                // Near/Near alignment makes (x, y) the top-left corner of the text, matching the
                // measured box above.
                gfx.DrawString(formattedNumber, font, XBrushes.Black, x, y, new XStringFormat() { Alignment = XStringAlignment.Near, LineAlignment = XLineAlignment.Near});
            }
        }


        /// <summary>
        /// Pads only: 42 with 6 digits gives "000042", but 1234567 stays "1234567" because PadLeft
        /// never truncates.
        /// </summary>
        private static string FormatNumber(int number, int digitsCount) {
            return number.ToString().PadLeft(digitsCount, '0');
        }
    }
}
