// Stand-in of Patagames' Pdfium.Net SDK page collection for building and running the BrasaRio client
// without the vendor's library: pages are counted and imported through PDFsharp.
using System;
using System.Collections.Generic;

namespace Patagames.Pdf.Net
{
    public class PdfPageCollection
    {
        private readonly PdfDocument owner;

        internal PdfPageCollection(PdfDocument owner)
        {
            this.owner = owner;
        }

        public int Count => owner.Document.PageCount;

        public PdfPage this[int index] => new PdfPage(owner.Document.Pages[index]);

        /// <summary>
        /// Appends the source's pages named by a 1-based range such as "1-5" or "1,3,7-9"; an empty
        /// range such as "1-0" imports nothing.
        /// </summary>
        public void ImportPages(PdfDocument sourceDocument, string pageRange)
        {
            var pages = PageNumbers(pageRange);
            if (pages.Count == 0)
                return;

            using (var import = sourceDocument.OpenForImport())
                foreach (var page in pages)
                {
                    if (page < 1 || page > import.PageCount)
                        throw new ArgumentOutOfRangeException(nameof(pageRange), pageRange, "No page " + page + " in the source document.");
                    owner.Document.AddPage(import.Pages[page - 1]);
                }
        }

        private static List<int> PageNumbers(string pageRange)
        {
            var pages = new List<int>();
            foreach (var part in pageRange.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var bounds = part.Split('-');
                var first = int.Parse(bounds[0].Trim());
                var last = bounds.Length > 1 ? int.Parse(bounds[1].Trim()) : first;
                for (var page = first; page <= last; page++)
                    pages.Add(page);
            }

            return pages;
        }
    }
}
