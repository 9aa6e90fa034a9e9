/*
 * Builds the data objects used to drag list items and to copy them to the clipboard, picking one
 * of two formats from the "ShowDrive" app setting. When that setting is true, the items go out as
 * a file drop list of local drive paths taken from the file system helper. Otherwise a
 * VirtualFileDataObject carries the payload and the file descriptors. Drags also attach
 * application data under "PersistentObject", and clipboard copies attach it under "ServerPaths".
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Windows;
using BrasaRio.Client.Core.Concrete.Components.Tab;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Helpers.DragDropFramework;
using BrasaRio.Services.Abstracts;

namespace BrasaRio.Client.Helpers
{
  public class DataObjectHelper
  {
    private readonly IFileSystemHelper fileSystemHelper;

    public DataObjectHelper(IFileSystemHelper fileSystemHelper)
    {
      this.fileSystemHelper = fileSystemHelper;
    }

    public DataObject CreateDragDataObject(IList<ListViewItemElement> items, ListViewViewModel listViewModel)
    {
      DataObject dataObject;
      // The payload records the source tab id and a new collection holding the dragged items, so
      // later changes to the passed list do not alter it.
      ListViewViewModelDrag data = new ListViewViewModelDrag
                                   {
                                       TabId = listViewModel.TabId,
                                       SelectedItems = new ObservableCollection<ListViewItemElement>(items)
                                   };
      if (IsDriveEnabled())
      {
        StringCollection sc = new StringCollection();
        foreach (var item in items)
        {
          sc.Add(fileSystemHelper.LocalDriveName(item));
        }
         
        dataObject = new DataObject();
        dataObject.SetFileDropList(sc);
        dataObject.SetData("PersistentObject", data);
      }
      else
      {
        var virtualData = new VirtualFileDataObject();
        virtualData.SetProviderData("PersistentObject", data);
        // File descriptors are added only when the list allows file drops. Without them the
        // virtual object carries only the in-app payload.
        if (listViewModel.AllowFileDrop)
        {
          virtualData.SetFileDescriptors(listViewModel);
        }
        dataObject = new DataObject(virtualData);
      }

      return dataObject;
    }

    /// <summary>
    /// In drive mode this returns a WPF DataObject, and otherwise the VirtualFileDataObject itself,
    /// which is why the return type is object. Unlike a drag, the file descriptors are always set
    /// here.
    /// </summary>
    public object CreateClipboardDataObject(ListViewViewModel listViewModel)
    {
      if (IsDriveEnabled())
      {
        var doc = new DataObject();
        StringCollection sc = new StringCollection();
        foreach (var item in listViewModel.SelectedItems)
        {
          sc.Add(fileSystemHelper.LocalDriveName(item));
        }

        doc.SetFileDropList(sc);
        // The drive branch stores the Path values as they are, while the virtual branch stores
        // their string forms.
        doc.SetData("ServerPaths", listViewModel.SelectedItems.Select(item => item.Path).ToList());
        return doc;
      }
      var virtualData = new VirtualFileDataObject();
      virtualData.SetOriginalData("ServerPaths", listViewModel.SelectedItems.Select(item => item.Path.ToString()).ToList());
      virtualData.SetFileDescriptors(listViewModel);
      return virtualData;
    }

    /// <summary>
    /// A missing setting, or any value bool.TryParse rejects such as "yes", leaves isEnabled false,
    /// so the virtual-file format is the default.
    /// </summary>
    private static bool IsDriveEnabled()
    {
      bool isEnabled;
      bool.TryParse(ConfigurationManager.AppSettings["ShowDrive"], out isEnabled);
      return isEnabled;
    }
  }
}
