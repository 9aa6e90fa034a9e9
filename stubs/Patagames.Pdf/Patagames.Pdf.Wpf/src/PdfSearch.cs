// Stand-in of Patagames' PDF text search for building and running the BrasaRio client without the vendor's
// library: a background search over the text each page's content stream writes (as PDFsharp reads it).
using System;
using System.ComponentModel;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net.EventArguments;

namespace Patagames.Pdf.Net.Controls.Wpf
{
    public class PdfSearch
    {
        private readonly PdfDocument document;
        private BackgroundWorker worker;

        public PdfSearch(PdfDocument document)
        {
            this.document = document;
        }

        public event EventHandler<FoundTextAddedEventArgs> FoundTextAdded;

        public event RunWorkerCompletedEventHandler SearchCompleted;

        public bool IsBusy => worker != null && worker.IsBusy;

        /// <summary>
        /// Hits are reported from the background thread as they are found.
        /// </summary>
        public void Start(string text, FindFlags flags)
        {
            End();
            worker = new BackgroundWorker { WorkerSupportsCancellation = true };
            worker.DoWork += (sender, e) => Search((BackgroundWorker)sender, text, flags, e);
            worker.RunWorkerCompleted += (sender, e) => SearchCompleted?.Invoke(this, e);
            worker.RunWorkerAsync();
        }

        public void End() => worker?.CancelAsync();

        private void Search(BackgroundWorker self, string text, FindFlags flags, DoWorkEventArgs e)
        {
            if (text.Length == 0)
                return;

            var comparison = flags.HasFlag(FindFlags.MatchCase) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (var page = 0; page < document.Pages.Count; page++)
            {
                var pageText = document.PageText(page);
                for (var at = pageText.IndexOf(text, comparison); at >= 0; at = pageText.IndexOf(text, at + 1, comparison))
                {
                    if (self.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }

                    if (flags.HasFlag(FindFlags.MatchWholeWord) && !IsWholeWord(pageText, at, text.Length))
                        continue;
                    // CharIndex here is a position in the string PageText builds from the content
                    // stream's text operands, so it matches the SDK's character index on the page
                    // only where those strings hold the page's characters one for one.
                    FoundTextAdded?.Invoke(this, new FoundTextAddedEventArgs(new FoundText(page, at, text.Length)));
                }
            }
        }

        private static bool IsWholeWord(string text, int start, int length) =>
            (start == 0 || !char.IsLetterOrDigit(text[start - 1])) &&
            (start + length == text.Length || !char.IsLetterOrDigit(text[start + length]));

        public class FoundText
        {
            public FoundText(int pageIndex, int charIndex, int charsCount)
            {
                PageIndex = pageIndex;
                CharIndex = charIndex;
                CharsCount = charsCount;
            }

            public int PageIndex { get; }

            public int CharIndex { get; }

            public int CharsCount { get; }
        }
    }
}
