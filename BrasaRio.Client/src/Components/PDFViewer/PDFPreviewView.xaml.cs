/*
 * Shows a PDF document with a zoom slider, a zoom text and zoom-in/zoom-out buttons, all kept in
 * step through a PDFZoomHelper. On Loaded it refreshes the document binding, creates the helper,
 * subscribes to its zoom changes, copies the current zoom into the controls and sizes the slider
 * to the helper's zoom list. On Unloaded it unsubscribes, then disposes the helper and the
 * document. The slider position is an index into the helper's zoom values. A flag stops slider
 * moves made by the helper from being written back to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BrasaRio.Client.Components.PDFViewer.Helpers;
using BrasaRio.Client.Core.Annotations;

namespace BrasaRio.Client.Components.PDFViewer
{
	[UsedImplicitly]
	public partial class PDFPreviewView : UserControl
	{
		static PDFPreviewView()
		{
			PDFInitializer.initialize();
		}

		private bool isSettingSlider;
		private PDFZoomHelper pdfZoomHelper;

		public PDFPreviewView()
		{
			InitializeComponent();
			Unloaded += PDFPreviewView_Unloaded;
			Loaded += PDFPreviewView_Loaded;
		}

        private void PDFPreviewView_Loaded(object sender, RoutedEventArgs e)
        {
            var binding = PdfViewer.GetBindingExpression(Patagames.Pdf.Net.Controls.Wpf.PdfViewer.DocumentProperty);
            binding?.UpdateTarget();
            pdfZoomHelper = new PDFZoomHelper(PdfViewer);
            pdfZoomHelper.ZoomChanged += PdfZoomHelper_ZoomChangedEvent;
            // Called directly once, with null arguments, which the handler never reads, so the
            // text and slider show the starting zoom before any change event fires.
            PdfZoomHelper_ZoomChangedEvent(null, null);
            InitializeSlider();
        }

        private void PDFPreviewView_Unloaded(object sender, RoutedEventArgs e)
        {
            pdfZoomHelper.ZoomChanged -= PdfZoomHelper_ZoomChangedEvent;
            // A new helper is built on every Loaded, so disposing this one here leaves a later
            // reload unaffected.
            pdfZoomHelper.Dispose();
            PdfViewer.Document?.Dispose();
        }
        private void PdfViewer_OnLoaded(object sender, RoutedEventArgs e)
		{
			PdfView.ScrollToHome();
		}

		private void InitializeSlider()
		{
			ZoomSlider.Minimum = 0;
			// With five zoom values the slider runs 0 to 4 and snaps to whole steps, so each stop
			// matches one index.
			ZoomSlider.Maximum = pdfZoomHelper.ZoomValues.Length - 1;
			ZoomSlider.IsSnapToTickEnabled = true;
			ZoomSlider.TickFrequency = 1;
		}

		private void PdfZoomHelper_ZoomChangedEvent(object sender, EventArgs e)
		{
			ZoomText.Text = pdfZoomHelper.ZoomString;

			isSettingSlider = true;  //Do not let the changing slider reset the zoom to the same
			ZoomSlider.Value = pdfZoomHelper.ZoomIndex;
			isSettingSlider = false;
		}

		private void ZoomSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> args)
		{
			// Without this return, the slider value set by the helper would be assigned back to
			// ZoomIndex.
			if (isSettingSlider) return;

			//Mimic slider-jump to value, rather then dragging the marker.
			var newZoom = (int)args.NewValue;
			// The cast truncates, but tick snapping at step 1 already keeps the value whole.
			pdfZoomHelper.ZoomIndex = newZoom;
		}

		private void ZoomIn_OnClick(object sender, EventArgs e)
		{
			pdfZoomHelper.ZoomIn();
		}

		private void ZoomOut_OnClick(object sender, EventArgs e)
		{
			pdfZoomHelper.ZoomOut();
		}
	}
}
