// Stand-in of Patagames' WPF PdfViewer control for building and running the BrasaRio client without the
// vendor's library. It is plain: it holds the document, its zoom, current page and highlights and raises
// the document events, and shows each page as a blank sheet of the page's size (no PDF rendering).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Patagames.Pdf.Net.EventArguments;

namespace Patagames.Pdf.Net.Controls.Wpf
{
    public enum SizeModes
    {
        FitToSize,
        FitToWidth,
        FitToHeight,
        Zoom
    }

    public class PdfViewer : Control
    {
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register(nameof(Document), typeof(PdfDocument), typeof(PdfViewer), new PropertyMetadata(null, OnDocumentChanged));

        private readonly List<Tuple<int, int, int, Color>> highlights = new List<Tuple<int, int, int, Color>>();
        private SizeModes sizeMode = SizeModes.FitToWidth;
        private float zoom = 1f;

        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        public event EventHandler AfterDocumentChanged;

        public event EventHandler DocumentLoaded;

        public PdfDocument Document
        {
            get => (PdfDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        public SizeModes SizeMode
        {
            get => sizeMode;
            set { sizeMode = value; InvalidateMeasure(); InvalidateVisual(); }
        }

        public float Zoom
        {
            get => zoom;
            set { zoom = value; InvalidateMeasure(); InvalidateVisual(); }
        }

        public int CurrentIndex { get; set; }

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var viewer = (PdfViewer)d;
            if (e.OldValue != null)
                viewer.DocumentClosing?.Invoke(viewer, new DocumentClosingEventArgs());
            viewer.highlights.Clear();
            viewer.CurrentIndex = 0;
            viewer.AfterDocumentChanged?.Invoke(viewer, EventArgs.Empty);
            if (e.NewValue != null)
                viewer.DocumentLoaded?.Invoke(viewer, EventArgs.Empty);
            viewer.InvalidateMeasure();
            viewer.InvalidateVisual();
        }

        /// <summary>
        /// The page's place in device-independent pixels: its size in points at the current scale,
        /// below the pages before it.
        /// </summary>
        public Rect CalcActualRect(int index)
        {
            var top = 0.0;
            for (var page = 0; page < index; page++)
                top += PageSize(page).Height;
            return new Rect(new Point(0, top), PageSize(index));
        }

        private Size PageSize(int index)
        {
            var page = Document?.Document.Pages[index];
            if (page == null)
                return Size.Empty;

            var width = page.Width.Point / 72.0 * 96.0;
            var height = page.Height.Point / 72.0 * 96.0;
            // FitToSize falls to the last branch and is scaled by width alone, like FitToWidth,
            // whereas Patagames' viewer fits the whole page into the view in that mode.
            var scale = sizeMode == SizeModes.Zoom ? zoom
                : sizeMode == SizeModes.FitToHeight ? ActualHeight / height
                : ActualWidth / width;
            return new Size(width * scale, height * scale);
        }

        public void ScrollToPage(int index)
        {
            CurrentIndex = index;
            BringIntoView(CalcActualRect(index));
        }

        /// <summary>
        /// Does nothing in this stub, whereas Patagames' viewer scrolls the view to the given
        /// character.
        /// </summary>
        public void ScrollToChar(int charIndex)
        {
        }

        public void HighlightText(int pageIndex, int charIndex, int charsCount, Color color)
        {
            // Highlights are only kept in this list, and OnRender never draws them, whereas
            // Patagames' viewer paints them over the page's text.
            highlights.Add(Tuple.Create(pageIndex, charIndex, charsCount, color));
        }

        public void RemoveHighlightFromText()
        {
            highlights.Clear();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (Document == null || Document.Pages.Count == 0 || sizeMode != SizeModes.Zoom)
                return base.MeasureOverride(constraint);
            var last = CalcActualRect(Document.Pages.Count - 1);
            return new Size(last.Width, last.Bottom);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Document == null || ActualWidth <= 0)
                return;
            for (var page = 0; page < Document.Pages.Count; page++)
                drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), CalcActualRect(page));
        }
    }
}
