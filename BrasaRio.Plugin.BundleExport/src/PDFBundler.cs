/*
 * Joins many PDF files into one or more bundle files, each opening with a table of contents.
 * Bundle sums the file sizes to choose between a single output and size-limited partitions.
 * ConcatDocuments builds each output in memory through InsertPagesAndNumber, which appends a
 * source in batches and stamps Bates labels. DrawTableOfContents then fills the reserved first
 * pages. One Status object and the cancel flag pass through all of these, and ProgressChanged
 * reports each page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.IO;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace BrasaRio.Plugin.BundleExport
{
    internal class ProgressChangesEventargs : EventArgs
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Progress counters shared through one run: DocumentNumber counts across all bundles, while
    /// PageNumber and PagesCount describe the current source file.
    /// </summary>
    internal class Status
    {
        public int PageNumber;
        public int PagesCount;
        public int DocumentNumber;
        public int DocumentsCount;
    }

    internal class PDFBundler : PDFBase
    {
        private const string StatusFormat = "page {0} of {1} (document {2} of {3})";
        private const double HorizontalMargin = 40;
        private const double VerticalMargin = 50;
        private const double ParagraphOffset = 20;
        private const string FontFamilyName = "Arial";
        private const int PagesPerIteration = 100;

        /// <summary>
        /// Reset at the start of Bundle and checked before every batch and page, so Cancel stops at
        /// the next page rather than at once.
        /// </summary>
        private bool cancelBundling;

        internal event ProgressChangesEventHandler ProgressChanged;

        public void Cancel()
        {
            this.cancelBundling = true;
        }

        public BundleSummary Bundle(BundleParameters parameters) {
            cancelBundling = false;
            var summary = new BundleSummary {
                Success = false
            };
            try
            {
                // ToDictionary throws on a duplicate path, and FileInfo.Length on a missing file;
                // both end up in ErrorMessage.
                var documentSizes = parameters.Files.ToDictionary(x => x, x => new FileInfo(x).Length);
                var status = new Status {
                    DocumentsCount = parameters.Files.Count
                };
                // The comparison is strict, so a total exactly equal to the limit takes the
                // partitioned path.
                if (documentSizes.Sum(x => x.Value) < parameters.BundleMaxSize)
                {
                    ConcatDocuments(documentSizes.Keys.ToList(), parameters.OutputFileName, parameters.BatesNumbering, parameters.LinkTOC, null, null, status);
                    if (cancelBundling)
                    {
                        summary.Cancelled = true;
                    }
                    else
                    {
                        summary.Success = true;
                        summary.SingleFile = true;
                        summary.OutputPath = parameters.OutputFileName;
                    }
                }
                else
                {
                    var documentsChunk = new List<string>();
                    long currentSize = 0;
                    // Bates numbering continues across bundles, starting from StartingNumber or 1.
                    var currentPageNumber = parameters.BatesNumbering?.StartingNumber ?? 1;
                    int countOfBundles = 1;
                    for (var i = 0; i < documentSizes.Count; i++)
                    {
                        if (cancelBundling)
                        {
                            break;
                        }
                        var currentDocument = documentSizes.ElementAt(i);
                        documentsChunk.Add(currentDocument.Key);
                        currentSize += currentDocument.Value;
                        // Closes the chunk at the last file or when the next file would push it
                        // past the limit. With limit 10 and sizes 6, 3, 5, after the second file 9
                        // + 5 > 10 flushes the first two, and the last file forms its own bundle.
                        // A file larger than the limit also becomes a bundle on its own.
                        if (i == documentSizes.Count - 1 || currentSize + documentSizes.ElementAt(i + 1).Value > parameters.BundleMaxSize)
                        {
                            currentPageNumber = ConcatDocuments(documentsChunk, parameters.OutputFileName, parameters.BatesNumbering, parameters.LinkTOC, currentPageNumber, countOfBundles, status);
                            // ConcatDocuments returns the last number it stamped, so the next
                            // bundle starts one higher.
                            currentPageNumber++;
                            documentsChunk.Clear();
                            currentSize = 0;
                            countOfBundles++;
                        }
                    }
                    if (cancelBundling)
                    {
                        summary.Cancelled = true;
                    }
                    else
                    {
                        summary.Success = true;
                        summary.SingleFile = false;
                        summary.OutputPath = Path.GetDirectoryName(parameters.OutputFileName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a per-file error rewrapped by ConcatDocuments, ends the
                // run with Success false and only this message.
                summary.ErrorMessage = ex.Message;
            }
            return summary;
        }

        /// <summary>
        /// Builds one bundle. It writes a one-page file as the table-of-contents placeholder, loads
        /// it into memory, appends every document batch by batch, draws the contents and writes the
        /// result to disk. The starting Bates number comes from the partition value when given,
        /// otherwise from parameters or 1.
        /// </summary>
        private int ConcatDocuments(List<string> documents, string outputDocumentPath, BatesNumberingParameters parameters, bool linkTOC, int? partitionStartPageNumber,int? partitionBundleNumber, Status status) {
            int startPageNumber = parameters?.StartingNumber ?? 1;

            if (partitionStartPageNumber != null)
            {
                startPageNumber = partitionStartPageNumber.Value;
            }

            int lastDocumentPageNumber = 0;

            // The blank first page becomes page 1 of the bundle, which is why bundle page numbers
            // and contents links for content start at 2.
            var inputDocument = new PdfDocument();
            inputDocument.InsertPage(0);
            inputDocument.Save(outputDocumentPath);
            inputDocument.Close();
            inputDocument.Dispose();

            var outputStream = rmsManager.GetStream();

            var innerDocuments = new Dictionary<string, int>();
            using (FileStream fs = new FileStream(outputDocumentPath, FileMode.Open, FileAccess.Read)) {
                fs.CopyTo(outputStream);
            }
            foreach (var documentPath in documents) {
                status.DocumentNumber++;
                int pageCount = 0;
                int nextPageIndex = 0;
                while (nextPageIndex >= 0) {
                    if (cancelBundling)
                        return lastDocumentPageNumber;

                    try {
                        nextPageIndex = InsertPagesAndNumber(documentPath, nextPageIndex, outputStream, parameters, startPageNumber, partitionBundleNumber, status, out lastDocumentPageNumber,
                            out pageCount);
                        GC.Collect();
                    }
                    catch (Exception exception) {
                        // Adds the file name to the message so Bundle's ErrorMessage shows which
                        // source failed.
                        throw new Exception($"'{exception.Message}' in file '{Path.GetFileName(documentPath)}'");
                    }

                    if (cancelBundling)
                        return lastDocumentPageNumber;
                }
                // pageCount holds the source's full page count from the last batch; paths are
                // unique because Bundle first built them into a dictionary.
                innerDocuments.Add(documentPath, pageCount); 
            }

            DrawTableOfContents(outputStream, innerDocuments, linkTOC);

            // In partitioned mode the placeholder at the shared output name is removed, and each
            // bundle is named from its start number. For "out.pdf" starting at 101 the name is
            // "out_p000101_000101.pdf", because startPageNumber was set from the same value.
            if (partitionStartPageNumber.HasValue)
            {
                try
                {
                    File.Delete(outputDocumentPath);
                }
                catch { }
                string directory = Path.GetDirectoryName(outputDocumentPath);
                string file = Path.GetFileNameWithoutExtension(outputDocumentPath);
                outputDocumentPath = Path.Combine(directory, file + "_p" + partitionStartPageNumber.Value.ToString().PadLeft(6, '0') + "_" + startPageNumber.ToString().PadLeft(6, '0') + ".pdf");
            }

            using (FileStream fs = new FileStream(outputDocumentPath, FileMode.Create, FileAccess.Write)) {
                outputStream.CopyTo(fs);
            }
            outputStream.Close();
            outputStream.Dispose();

            // returns last document page number
            return lastDocumentPageNumber;
        }

        /// <summary>
        /// Appends up to PagesPerIteration pages of the file named by `documentPath`, starting at
        /// `index`. Returns the next index, or -1 when the file is done or the run is cancelled.
        /// </summary>
        private int InsertPagesAndNumber(
            string documentPath,
            int index,
            MemoryStream outputStream,
            BatesNumberingParameters parameters,
            int startPageNumber,
            int? partitionBundleNumber,
            Status status,
            out int lastPageNumber,
            out int sourcePagesCount) {

            var pdfBatesNumbering = new PDFBatesNumbering();

            // The source is reopened on every call and only up to PagesPerIteration of its pages
            // are copied per call.
            PdfDocument innerDocument = PdfReader.Open(documentPath, PdfDocumentOpenMode.Import);

            status.PagesCount = innerDocument.PageCount;

            sourcePagesCount = innerDocument.PageCount;
            int batchSize = PagesPerIteration;
            if (index + batchSize >= innerDocument.PageCount) {
                batchSize = innerDocument.PageCount - index;
            }

            PdfDocument outputDocument = PdfReader.Open(outputStream, PdfDocumentOpenMode.Modify);
            var documentPagesCount = outputDocument.PageCount;
            outputDocument.Pages.InsertRange(documentPagesCount, innerDocument, index, batchSize);
            // The last number stamped: the placeholder page is not numbered, so the caller's next
            // bundle starts one after it.
            lastPageNumber = outputDocument.PageCount + startPageNumber - 2;

            for (int i = 0; i < batchSize; i++) {
                // Cancelling here returns before saving, so the pages inserted in this call are
                // not written to the stream.
                if (cancelBundling)
                    return -1;
                // Example: with start 1 and only the placeholder present, documentPagesCount is 1,
                // so the first appended page gets number 1; after three pages lastPageNumber is 4
                // + 1 - 2 = 3.
                var pageNumber = documentPagesCount + i + startPageNumber - 1;
                status.PageNumber = index + i + 1;
                PublishProgress(status);
                                                          
                // bundlePageNumber counts the placeholder as page 1, so it matches the page
                // numbers shown in the contents.
                if (parameters != null)
                    pdfBatesNumbering.DrawBatesNumberPerPage(
                        outputDocument.Pages[documentPagesCount + i], parameters, pageNumber, documentPagesCount + i + 1, partitionBundleNumber);
            }

            outputStream.Position = 0;
            outputDocument.Save(outputStream, false);
            outputDocument.Close();
            outputDocument.Dispose();

            innerDocument.Close();
            innerDocument.Dispose();

            return index + batchSize == sourcePagesCount ? -1 : index + batchSize;
        }

        /// <summary>
        /// Writes the contents onto the placeholder page, adds pages after it when entries
        /// overflow, and saves back over the same stream. Each entry shows the file name and the
        /// page on which its document starts.
        /// </summary>
        private static void DrawTableOfContents(MemoryStream stream, Dictionary<string, int> innerDocuments, bool linkTOC) {
            if (stream == null || innerDocuments.Count == 0)
                return;

            PdfDocument document = PdfReader.Open(stream, PdfDocumentOpenMode.Modify);
            int pagesCount = 0;
            PdfPage page = document.Pages[0];
            double verticalOffset = VerticalMargin;
            double horizontalOffset = HorizontalMargin;

            XGraphics gfx = XGraphics.FromPdfPage(page);
            var tf = new XTextFormatter(gfx);

            var titleFont = new XFont(FontFamilyName, 14, XFontStyleEx.Bold);
            const string title = "Table of contents";
            var titleSize = gfx.MeasureString(title, titleFont);
            gfx.DrawString(title, titleFont, XBrushes.Black, horizontalOffset, verticalOffset, XStringFormats.TopLeft);
            verticalOffset += (ParagraphOffset + titleSize.Height);
            horizontalOffset += ParagraphOffset;

            double maxTextWidth = (double)page.Width - horizontalOffset - ParagraphOffset;
            double maxTextHeight = (double)page.Height - 100;

            var linkFont = new XFont(FontFamilyName, 12);
            // Page numbers start at 2 for one contents page, plus one for each further page the
            // estimated contents height needs. With a height limit of 742 and an estimate of 1600,
            // for example, the loop runs twice and numbering starts at 4.
            var pageNumber = 2;
            var linkLineSize = gfx.MeasureString("temp", linkFont);
            for (double tocSize = (ParagraphOffset + linkLineSize.Height) * innerDocuments.Count + (ParagraphOffset + titleSize.Height); tocSize > maxTextHeight; tocSize -= maxTextHeight)
            {
                pageNumber++;
            }
            foreach (var tocEntry in innerDocuments)
            {
                var text = Path.GetFileNameWithoutExtension(tocEntry.Key) ?? "";

                XSize textSize = gfx.MeasureString(text, linkFont);
                string stringPageNumber = $" {pageNumber}";
                XSize numberSize = gfx.MeasureString(stringPageNumber, linkFont);
                // A name too wide for the line is given ceil(width / available width) lines of
                // height; a name 700 wide with 350 available gets two lines.
                if (textSize.Width + numberSize.Width > maxTextWidth)
                {
                    double ratio = Math.Ceiling(textSize.Width / (maxTextWidth - numberSize.Width));
                    textSize = new XSize(maxTextWidth - numberSize.Width, Math.Ceiling(textSize.Height * ratio));
                }

                // An overflowing entry starts a new page inserted right after the earlier contents
                // pages, pushing content pages down as the estimate above assumed.
                if (textSize.Height + verticalOffset - VerticalMargin > maxTextHeight)
                {
                    page = document.InsertPage(++pagesCount, new PdfPage());
                    gfx = XGraphics.FromPdfPage(page);
                    tf = new XTextFormatter(gfx);
                    verticalOffset = VerticalMargin;
                }

                XPoint start = new XPoint(horizontalOffset, verticalOffset);
                tf.DrawString(text, linkFont, XBrushes.Black, new XRect(start, textSize));

                XRect rect = new XRect(start, new XSize(page.Width.Value - HorizontalMargin - horizontalOffset, textSize.Height));
                gfx.DrawString(stringPageNumber, linkFont, XBrushes.Black, rect, XStringFormats.TopRight);
                if (linkTOC)
                {
                    // The link rectangle is converted from drawing coordinates to page coordinates
                    // and points to the entry's starting page.
                    XRect rectLink = gfx.Transformer.WorldToDefaultPage(rect);
                    page.AddDocumentLink(new PdfRectangle(rectLink), pageNumber);
                }

                verticalOffset += ParagraphOffset + textSize.Height;
                // The next document starts right after this one; documents of 5 and 3 pages start
                // on pages 2 and 7.
                pageNumber += tocEntry.Value;
            }

            stream.Position = 0;
            document.Save(stream);
            document.Close();
            document.Dispose();
        }

        /// <summary>
        /// Copies the handler before invoking it; the text reads like "page 3 of 10 (document 2 of
        /// 5)".
        /// </summary>
        private void PublishProgress(Status status) {
            var tempHandler = ProgressChanged;
            tempHandler?.Invoke(this, new ProgressChangesEventargs {
                Text = string.Format(StatusFormat, status.PageNumber, status.PagesCount, status.DocumentNumber, status.DocumentsCount)
            });
        }
    }
}
