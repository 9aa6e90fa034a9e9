/*
 * Bindable state for a viewer shown when content cannot be rendered: the error type, plus two
 * flags for a short and a full error message, both visible until changed.
 */
using BrasaRio.Client.Core.Annotations;
using BrasaRio.Client.Core.Concrete.Base;

namespace BrasaRio.Client.Core.Concrete.Components.NonRenderableViewer
{
  public class NonRenderableViewerViewModel: BaseViewModel
  {
    private ErrorType renderErrorType;
    private bool isShortErrorVisible = true;
    private bool isFullErrorVisible = true;

    /// <summary>
    /// Marked as used implicitly, so code analysis does not report the property as unused when
    /// nothing calls it directly.
    /// </summary>
    [UsedImplicitly]
    public ErrorType RenderErrorType
    {
      get { return this.renderErrorType; }
      set
      {
        this.renderErrorType = value;
        this.OnNotifyPropertyChanged("RenderErrorType");
      }
    }

    public bool IsShortErrorVisible
    {
      get { return isShortErrorVisible; }
      set
      {
        isShortErrorVisible = value;
        this.OnNotifyPropertyChanged("IsShortErrorVisible");
      }
    }

    public bool IsFullErrorVisible
    {
      get { return isFullErrorVisible; }
      set
      {
        isFullErrorVisible = value;
        this.OnNotifyPropertyChanged("IsFullErrorVisible");  
      }
    }
  }
}
