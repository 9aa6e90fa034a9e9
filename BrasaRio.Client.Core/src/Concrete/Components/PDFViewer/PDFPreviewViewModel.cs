/*
 * Exposes a PDF file path for a preview pane together with a quick-look command. The command is
 * taken from the shared CommandHelper rather than built here.
 */
namespace BrasaRio.Client.Core.Concrete.Components.PDFViewer
{
  using Base;
  using Helpers;
  using System.Windows.Input;

  public class PDFPreviewViewModel : BaseViewModel
  {
    private string pdfFilePath;

    public ICommand OpenQuickLookWindow { get; }

    public string PDFFilePath
    {
      get
      {
        return this.pdfFilePath;
      }

      set
      {
        this.pdfFilePath = value;
        this.OnNotifyPropertyChanged(nameof(this.PDFFilePath));
      }
    }

    public PDFPreviewViewModel(CommandHelper commandHelper)
    {
      this.OpenQuickLookWindow = commandHelper.QuickLookCommand;
    }
  }
}
