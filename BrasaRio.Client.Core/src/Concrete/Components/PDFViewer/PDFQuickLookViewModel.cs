/*
 * Bindable state for a quick-look PDF window: the file path to display and a check-out command
 * taken from the shared CommandHelper.
 */
namespace BrasaRio.Client.Core.Concrete.Components.PDFViewer
{
  using Base;
  using Helpers;
  using System.Windows.Input;

  public class PDFQuickLookViewModel : BaseViewModel
  {
    private string pdfFilePath;

    public ICommand CheckOut { get; }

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

    public PDFQuickLookViewModel(CommandHelper commandHelper)
    {
      this.CheckOut = commandHelper.CheckOutCommand;
    }
  }
}
