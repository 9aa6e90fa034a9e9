// Stand-in of Patagames' Pdfium.Net SDK page for building and running the BrasaRio client without the
// vendor's library: the page's size is read through PDFsharp.
namespace Patagames.Pdf.Net
{
    public class PdfPage
    {
        private readonly PdfSharp.Pdf.PdfPage page;

        internal PdfPage(PdfSharp.Pdf.PdfPage page)
        {
            this.page = page;
        }

        /// <summary>Width of the page in points.</summary>
        public double Width => page.Width.Point;
    }
}
