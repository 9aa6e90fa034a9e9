/*
 * Wraps a FolderDetails record for binding and exposes its checked-out flag, name and
 * last-modified tag value. Assigning Folder raises change notifications for all three derived
 * properties, so bound views refresh together.
 */
using System.Linq;
using BrasaRio.Client.Core.Concrete.Base;
using BrasaRio.Services.Constants;
using BrasaRio.Services.Models;

namespace BrasaRio.Client.Core.Concrete.Components.FolderViewer
{
  public class FolderViewerViewModel : BaseViewModel
  {
    private FolderDetails folder;

    public FolderDetails Folder
    {
      get { return folder; }
      set
      {
        folder = value;
        OnNotifyPropertyChanged("IsCheckOut");
        OnNotifyPropertyChanged("FolderName");
        OnNotifyPropertyChanged("LastModified");
      }
    }

    public bool IsCheckOut { get { return folder.IsCheckedOut; } }
    public string FolderName { get { return folder.Name; } }

    /// <summary>
    /// Returns null when no tag has the last-modified id or when the matching tag's value is null.
    /// </summary>
    public object LastModified { get { return folder.Tags.FirstOrDefault(t => t.Tag?.Id == DetailsProperties.Folder.GetLastModifiedId)?.Value; } }
  }
}
