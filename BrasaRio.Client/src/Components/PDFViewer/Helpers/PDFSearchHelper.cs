/*
 * Connects a search bar to a PDF viewer's text search. The bar's NeedSearch event starts a
 * PdfSearch that reports matches one by one, and its CurrentRecordChanged event scrolls the viewer
 * to the chosen match. Matches go into two lists under a lock. A 50 ms dispatcher timer highlights
 * the new matches and posts the running total to the bar. A new PdfSearch is built on each
 * AfterDocumentChanged and detached on DocumentClosing, and Dispose stops any search and unhooks
 * the viewer and bar.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.Controls.Wpf;
using Patagames.Pdf.Net.EventArguments;
using DispatcherPriority = System.Windows.Threading.DispatcherPriority;

namespace BrasaRio.Client.Components.PDFViewer.Helpers
{
    public class PDFSearchHelper : IDisposable
    {
        private PdfViewer pdfViewer;
        private PDFSearchBar searchBar;
        private PdfSearch search;
        private DispatcherTimer foundTextTimer;

        /// <summary>
        /// Holds every match in the order found. Record n, counted from 1, is at index n - 1.
        /// </summary>
        private readonly List<PdfSearch.FoundText> foundText = new List<PdfSearch.FoundText>();
        /// <summary>
        /// Holds matches not yet highlighted. Each timer tick empties it.
        /// </summary>
        private readonly List<PdfSearch.FoundText> forHighlight = new List<PdfSearch.FoundText>();
        /// <summary>
        /// Search_FoundTextAdded adds to both lists under this lock, while the timer tick and
        /// ScrollToRecord read under it.
        /// </summary>
        private readonly object syncFoundText = new object();

        /// <summary>
        /// Counts matches since the last pause. At the 100th, the handler resets it and sleeps for
        /// 10 ms.
        /// </summary>
        private int sleepCount;

        #region Properties

        public Color HighlightColor { get; set; }

        public String SearchText
        {
            get => searchBar.SearchText;
            set => searchBar.SearchText = value;
        }

        public FindFlags SearchFlags
        {
            get => searchBar.FindFlags;
            set => searchBar.FindFlags = value;
        }

        public int CurrentRecord
        {
            get => searchBar.CurrentRecord;
            set => searchBar.CurrentRecord = value;
        }

        public int TotalRecords => searchBar.TotalRecords;

        #endregion

        #region Constructor
        public PDFSearchHelper(PdfViewer pdfViewer, PDFSearchBar searchBar)
        {
            foundTextTimer = new DispatcherTimer();
            foundTextTimer.Interval = TimeSpan.FromMilliseconds(50);
            foundTextTimer.Tick += FoundTextTimer_Tick;

            // An alpha of 90 out of 255 gives a yellow that is about 35% opaque, so the text stays
            // readable.
            HighlightColor = Color.FromArgb(90, 255, 255, 0);

            this.pdfViewer = pdfViewer;
            this.searchBar = searchBar;
            this.searchBar.CurrentRecordChanged += SearchBar_CurrentRecordChanged;
            this.searchBar.NeedSearch += SearchBar_NeedSearch;
            this.searchBar.TotalRecords = 0;
            this.searchBar.SearchText = "";

            this.pdfViewer.AfterDocumentChanged += PdfViewer_AfterDocumentChanged;
            this.pdfViewer.DocumentClosing += PdfViewer_DocumentClosing;
        }

        #endregion

        #region Methods

        private void PdfViewer_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            if (search is null) return;

            UpdateButtons();
            search.FoundTextAdded -= Search_FoundTextAdded;
            search.SearchCompleted -= Search_SearchCompleted;
            StopSearch();
        }

        private void PdfViewer_AfterDocumentChanged(object sender, EventArgs e)
        {
            UpdateButtons();

            // One PdfSearch is used per document. The one for the previous document was unhooked
            // in PdfViewer_DocumentClosing.
            search = new PdfSearch(pdfViewer.Document);
            search.FoundTextAdded += Search_FoundTextAdded;
            search.SearchCompleted += Search_SearchCompleted;
        }

        void Search_SearchCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            foundTextTimer.Stop();
            // Running the tick once after stopping the timer highlights and counts the matches
            // that arrived after the last tick.
            FoundTextTimer_Tick(foundTextTimer, EventArgs.Empty);
        }

        void Search_FoundTextAdded(object sender, FoundTextAddedEventArgs e)
        {
            lock (syncFoundText)
            {
                foundText.Add(e.FoundText);
                forHighlight.Add(e.FoundText);
            }

            sleepCount++;
            if (sleepCount >= 100)
            {
                sleepCount = 0;
                // Every 100 matches, this pauses the thread that raises FoundTextAdded for 10 ms.
                Thread.Sleep(10);
            }
        }

        void SearchBar_NeedSearch(object sender, EventArgs e) => OnNeedSearch(SearchFlags, SearchText);

        void SearchBar_CurrentRecordChanged(object sender, EventArgs e) => OnCurrentRecordChanged(CurrentRecord, TotalRecords);

        protected virtual void OnCurrentRecordChanged(int currentRecord, int totalRecords) => ScrollToRecord(currentRecord);

        protected virtual void OnNeedSearch(FindFlags searchFlags, string searchText)
        {
            StartSearch(searchFlags, searchText);
        }

        void UpdateButtons()
        {
            searchBar.TotalRecords = 0;
            searchBar.SearchText = "";
        }

        void StartSearch(FindFlags searchFlags, string searchText)
        {
            StopSearch();

            // StopSearch runs first even when no new search starts, so an empty text still clears
            // the old results and highlights.
            if (searchText == "" || search == null) return;

            search.Start(searchText, searchFlags);
            foundTextTimer.Start();
        }

        void StopSearch()
        {
            foundTextTimer.Stop();
            if (search != null)
            {
                search.End();

                // End only asks the search to stop. DoEvents lets queued dispatcher work run
                // between checks until IsBusy turns false.
                while (search.IsBusy)
                    DoEvents();
            }
            lock (syncFoundText)
                foundText.Clear();

            forHighlight.Clear();
            pdfViewer.RemoveHighlightFromText();
        }

        void ScrollToRecord(int currentRecord)
        {
            PdfSearch.FoundText found;

            lock (syncFoundText)
            {
                // An out-of-range record returns without scrolling. This includes 0 when there are
                // no matches.
                if (currentRecord < 1 || currentRecord > foundText.Count)
                    return;

                found = foundText[currentRecord - 1];
            }

            pdfViewer.CurrentIndex = found.PageIndex;
            pdfViewer.ScrollToPage(found.PageIndex);
            pdfViewer.ScrollToChar(found.CharIndex);
        }

        void FoundTextTimer_Tick(object sender, EventArgs e)
        {
            if (searchBar == null) return;

            lock (syncFoundText)
            {
                // The total counts all matches so far, but only the ones added since the last tick
                // are highlighted, so each match is highlighted once.
                searchBar.TotalRecords = foundText.Count;
                foreach (var found in forHighlight)
                    pdfViewer.HighlightText(found.PageIndex, found.CharIndex, found.CharsCount, HighlightColor);

                forHighlight.Clear();
            }
        }

        delegate void EmptyDelegate();

        /// <summary>
        /// Invoke at Background priority waits until the dispatcher has handled the higher-priority
        /// work in its queue, then runs the empty delegate.
        /// </summary>
        static void DoEvents()
        {
            EmptyDelegate d = DoEventsInternal;
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, d);
        }

        static void DoEventsInternal()
        {
        }


        public void Dispose()
        {
            // StopSearch runs first because it still needs the timer, the search and the viewer,
            // which are set to null below.
            StopSearch();

            if (foundTextTimer != null)
            {
                foundTextTimer.Tick -= FoundTextTimer_Tick;
                foundTextTimer = null;
                search = null;
            }

            if (pdfViewer != null)
            {
                pdfViewer.AfterDocumentChanged -= PdfViewer_AfterDocumentChanged;
                pdfViewer.DocumentClosing -= PdfViewer_DocumentClosing;
                pdfViewer = null;
            }

            if (searchBar != null)
            {
                searchBar.CurrentRecordChanged -= SearchBar_CurrentRecordChanged;
                searchBar.NeedSearch -= SearchBar_NeedSearch;
                searchBar.CurrentRecordChanged -= SearchBar_CurrentRecordChanged;
                searchBar.NeedSearch -= SearchBar_NeedSearch;
                searchBar = null;
            }
        }

        #endregion
    }
}
