using System.Windows.Controls;
using BrasaRio.Client.Components.PDFViewer.Helpers;

namespace BrasaRio.Client.Components.PDFViewer
{
	public partial class PDFQuickLookView : UserControl
	{
		static PDFQuickLookView()
		{
			// As for PDFPreviewView: the library is set up before the first viewer is made.
			PDFInitializer.initialize();
		}

		public PDFQuickLookView()
		{
			InitializeComponent();
		}
	}
}
