/*
 * Reads and sets a PDF viewer's zoom and steps it through fixed preset levels. ZoomValue is a
 * factor where 1.0 means 100%. It comes straight from the viewer in Zoom mode, and otherwise from
 * the rendered page width. Setting it switches the viewer to Zoom mode. ZoomIndex finds the preset
 * nearest the current factor, and ZoomIn and ZoomOut move one preset from there. ZoomChanged fires
 * when the zoom is set, a document loads or the viewer is resized.
 */
using Patagames.Pdf.Net.Controls.Wpf;
using System;
using System.Linq;
using System.Windows;
using SizeModes = Patagames.Pdf.Net.Controls.Wpf.SizeModes;


namespace BrasaRio.Client.Components.PDFViewer.Helpers
{
    public class PDFZoomHelper : IDisposable
    {
        private PdfViewer pdfViewer;

        public event EventHandler ZoomChanged;

        /// <summary>
        /// P0 writes the factor as a whole percentage, so 1.25 shows as 125 with the culture's
        /// percent sign.
        /// </summary>
        public string ZoomString => $"{ZoomValue:P0}";

        public float ZoomValue
        {
            get
            {
                // Without a loaded document there is no page to measure, so the viewer's zoom is
                // used as well.
                if(pdfViewer.SizeMode == SizeModes.Zoom || pdfViewer.Document == null)
                    return pdfViewer.Zoom;

                // Outside Zoom mode, the factor comes from the current page's rendered width. With
                // a page width of 720 points, the divisor is 720 / 72 * 96 = 960, so a rect width of 960
                // gives 1.0.
                return (float)(pdfViewer.CalcActualRect(pdfViewer.CurrentIndex).Width / (pdfViewer.Document.Pages[pdfViewer.CurrentIndex].Width / 72.0 * 96.0));
            }
            set
            {
                pdfViewer.SizeMode = SizeModes.Zoom;
                pdfViewer.Zoom = value;
                ZoomChanged?.Invoke(this, null);
            }
        }

        /// <summary>
        /// The presets are percentages, divided by 100 wherever they are used as factors.
        /// </summary>
        public readonly float[] ZoomValues = { 10, 25, 50, 75, 100, 125, 150, 200, 400, 800, 1600, 2400, 3200, 6400 };

        public int ZoomIndex
        {
            get
            {
                // Example: a factor of 1.1 is 0.1 from 100 and 0.15 from 125, so index 4 is
                // chosen. Because the test is a strict less-than, a tie keeps the earlier preset.
                float oldZoom = ZoomValue;
                int zoomIndex = 0;
                int resultIndex = 0;
                double resultDif = double.MaxValue;

                foreach (var zoomValue in ZoomValues)
                {
                    double dif = Math.Abs(oldZoom - zoomValue / 100f);

                    if (dif < resultDif)
                    {
                        resultDif = dif;
                        resultIndex = zoomIndex;
                    }

                    zoomIndex++;
                }

                return resultIndex;
            }
            set
            {
                // An out-of-range index is ignored, so ZoomIn at 6400 (index 13) or ZoomOut at 10
                // leaves the zoom as it is.
                if (value > -1 && value < ZoomValues.Length)
                    ZoomValue = ZoomValues[value] / 100f;
            }
        }

        public PDFZoomHelper(PdfViewer pdfViewer)
        {
            this.pdfViewer = pdfViewer;
            pdfViewer.DocumentLoaded += pdfViewer_DocumentLoaded;
            pdfViewer.SizeChanged += PdfViewer_SizeChanged; ;
        }

        void PdfViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ZoomChanged?.Invoke(this, null);
        }

        public void ZoomIn()
        {
            // The nearest preset comes first, so a factor of 1.1 zooms in to 125% rather than to
            // the next step above 110%.
            ZoomIndex += 1;
        }

        public void ZoomOut()
        {
            ZoomIndex -= 1;
        }

        public void SetSizeMode(SizeModes mode)
        {
            pdfViewer.SizeMode = mode;
        }

        void pdfViewer_DocumentLoaded(object sender, EventArgs e)
        {
            ZoomChanged?.Invoke(this, null);
        }

        public bool TryParseZoomValueText(string zoomText, out float zoomValue)
        {
            zoomValue = 0f;
            // The text is parsed as given, then with dots as commas, then with commas as dots, so
            // either decimal separator can work. For example, "150 %" becomes "150".
            var numText = zoomText.Replace("%", "").Replace(" ", "");

            if (!double.TryParse(numText, out double newValue) &&
                !double.TryParse(numText.Replace(".", ","), out newValue) &&
                !double.TryParse(numText.Replace(",", "."), out newValue))
                return false;

            // Values are clamped to the preset range, so "5" gives 0.1 and "9000" gives 64.
            if (newValue < ZoomValues.First())
                newValue = ZoomValues.First();
            else if (newValue > ZoomValues.Last())
                newValue = ZoomValues.Last();

            zoomValue = (float)(newValue / 100);
            return true;
        }


        public void Dispose()
        {
            if(pdfViewer != null)
            {
                pdfViewer.DocumentLoaded -= pdfViewer_DocumentLoaded;
                pdfViewer.SizeChanged -= PdfViewer_SizeChanged;
                pdfViewer = null;
            }
        }
    }
}
